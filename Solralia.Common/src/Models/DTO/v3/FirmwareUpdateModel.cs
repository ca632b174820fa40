/*
 * Defines a firmware update release for a product. It has a required version, status id and title,
 * and the app version requirements for Android and iOS. It also holds release track and creator
 * ids, timestamps, an update type and install time estimates, with its files and release notes as
 * nested lists.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v3;
public class FirmwareUpdateModel
{
    [Required]
    public int ProductId { get; set; }

    [Required]
    public string Version { get; set; }

    [Required]
    public int FirmwareUpdateStatusId { get; set; }

    public bool RequiresSpecificAppVersion { get; set; }
    public string RequiredAppVersionAndroid { get; set; }
    public string RequiredAppVersioniOs { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessage = "Please specify a title")]
    public String Title { get; set; }
    public int ReleaseTrackId { get; set; }
    public int CreatedByUserId { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    public DateTimeOffset? DateModified { get; set; }
    /// <summary>
    /// Defaults to local midnight of the current day, while the response DTO's DateAvailable
    /// defaults to the current UTC time.
    /// </summary>
    public DateTime? DateAvailable { get; set; } = DateTime.Today;

    public string UpdateType { get; set; }

    /// <summary>
    /// Both estimates must be at least 1 to validate, so a value left at its default of 0 fails;
    /// EstimatedManualInstallTime below has the same range.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int EstimatedOtaInstallTime { get; set; }

    [Range(1, int.MaxValue)]
    public int EstimatedManualInstallTime { get; set; }

    public List<FirmwareUpdateFileModel> FirmwareUpdateFiles { get; set; }
    public List<FirmwareUpdateReleaseNoteModel> FirmwareReleaseNotes { get; set; }
}
