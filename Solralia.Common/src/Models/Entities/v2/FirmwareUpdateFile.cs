/*
 * One downloadable file within a firmware update, typed by component and file type, with its
 * SHA-256 hash, size, URL, install position and OTA flag. Its dependency list starts empty.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class FirmwareUpdateFile
{
    public FirmwareUpdateFile()
    {
        FirmwareUpdateFileComponentDependencies = new HashSet<FirmwareUpdateFileComponentDependency>();
    }

    public int Id { get; set; }
    public int FirmwareUpdateId { get; set; }
    public int ComponentTypeId { get; set; }
    public int FirmwareUpdateFileTypeId { get; set; }
    public string VersionIdentifier { get; set; }
    /// <summary>
    /// Null means no prior version is required; no navigation property accompanies this id in the
    /// class.
    /// </summary>
    public int? PreviousVersionRequired { get; set; }
    public string Sha256Hash { get; set; }
    public int Filesize { get; set; }
    public string DownloadUrl { get; set; }
    public DateTimeOffset ReleaseDate { get; set; }
    /// <summary>
    /// Position among the update's files; nothing here enforces uniqueness within one update.
    /// </summary>
    public int InstallOrder { get; set; }
    public bool CanOta { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    public DateTimeOffset? DateModified { get; set; }

    public virtual FirmwareUpdate FirmwareUpdate { get; set; }
    public virtual FirmwareUpdateComponentType ComponentType { get; set; }
    public virtual FirmwareUpdateFileType FirmwareUpdateFileType { get; set; }
    public virtual ICollection<FirmwareUpdateFileComponentDependency> FirmwareUpdateFileComponentDependencies { get; set; }
}
