/*
 * One firmware release for a product, with status, release track, per-platform app requirements,
 * install-time estimates and redirect URLs. It owns release notes, files and phased rollouts.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.Entities.v2;

public partial class FirmwareUpdate
{
    /// <summary>
    /// Starts the three child collections empty so callers can add to them without null checks;
    /// AppRedirectUrls is not set here and stays null.
    /// </summary>
    public FirmwareUpdate()
    {
        FirmwareReleaseNotes = new HashSet<FirmwareReleaseNote>();
        FirmwareUpdateFiles = new HashSet<FirmwareUpdateFile>();
        PhasedRollouts = new HashSet<PhasedRollout>();
    }

    public int Id { get; set; }
    public int ProductId { get; set; }
    public int FirmwareUpdateStatusId { get; set; }
    public bool RequiresSpecificAppVersion { get; set; }
    public string RequiredAppVersionAndroid { get; set; }
    public string RequiredAppVersioniOs { get; set; }
    public string ReleaseNotesInternal { get; set; }
    public string Title { get; set; }
    public string Version { get; set; }
    public int ReleaseTrackId { get; set; }
    public int CreatedByUserId { get; set; }
    public DateTimeOffset DateAvailable { get; set; }
    /// <summary>
    /// Takes the UTC time at which the object is built, not the time at which it is saved.
    /// </summary>
    public DateTimeOffset DateCreated { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? DateModified { get; set; }
    
    [Required]
    public string UpdateType { get; set; }
    
    public int EstimatedOtaInstallTime { get; set; }
    public int EstimatedManualInstallTime { get; set; }
    
    /// <summary>
    /// Null or empty passes. Any other value must match the whole pattern; for example, example.com
    /// matches as a host run, a dot and the two-to-six-letter com.
    /// </summary>
    [RegularExpression(@"[(http(s)?):\/\/(www\.)?a-zA-Z0-9@:%._\+~#=]{2,256}\.[a-z]{2,6}\b([-a-zA-Z0-9@:%_\+.~#?&//=]*)")]
    public string ManualUpdateRedirectUrl { get; set; }
    
    public List<AppRedirectUrl> AppRedirectUrls { get; set; }

    public virtual User CreatedByUser { get; set; }
    public virtual FirmwareUpdateStatus FirmwareUpdateStatus { get; set; }
    public virtual Product Product { get; set; }
    public virtual ICollection<FirmwareReleaseNote> FirmwareReleaseNotes { get; set; }
    public virtual ICollection<FirmwareUpdateFile> FirmwareUpdateFiles { get; set; }
    public virtual ICollection<PhasedRollout> PhasedRollouts { get; set; }
}
