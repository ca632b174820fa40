/*
 * Describes one downloadable file of a firmware update by component, file type, version, required
 * previous version, SHA-256 hash, size, URL, install order and OTA flag, plus its dependency list.
 */
namespace Solralia.Common.Models.DTO.v3.Firmware;
public class FirmwareUpdateFileDto
{
    public string Component { get; set; }
    public string FileType { get; set; }
    public string VersionIdentifier { get; set; }
    public int? PreviousVersionRequired { get; set; }
    public string Sha256Hash { get; set; }
    public int Filesize { get; set; }
    public string DownloadUrl { get; set; }
    public int InstallOrder { get; set; }
    public bool CanOta { get; set; }
    public List<FirmwareFileDependencyDto> Dependencies { get; set; }
}
