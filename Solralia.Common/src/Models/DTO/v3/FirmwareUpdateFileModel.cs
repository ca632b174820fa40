/*
 * Stores one file of a firmware update. It refers to the update, the component type and the file
 * type by id. It adds the version, required previous version, SHA-256 hash, size, URL, release
 * date, install order, OTA flag, timestamps and a list of dependency rows.
 */
namespace Solralia.Common.Models.DTO.v3;
public class FirmwareUpdateFileModel
{
    public int Id { get; set; }
    public int FirmwareUpdateId { get; set; }
    public int ComponentTypeId { get; set; }
    public int FirmwareUpdateFileTypeId { get; set; }

    public string VersionIdentifier { get; set; }
    public int? PreviousVersionRequired { get; set; }

    public string Sha256Hash { get; set; }
    /// <summary>
    /// As an int, Filesize cannot hold values above 2,147,483,647.
    /// </summary>
    public int Filesize { get; set; }

    public string DownloadUrl { get; set; }
    public DateTimeOffset ReleaseDate { get; set; }
    public int InstallOrder { get; set; }
    public bool CanOta { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    public DateTimeOffset? DateModified { get; set; }

    public List<FirmwareUpdateFileComponentDependencyModel> FirmwareUpdateFileComponentDependencies { get; set; }
}
