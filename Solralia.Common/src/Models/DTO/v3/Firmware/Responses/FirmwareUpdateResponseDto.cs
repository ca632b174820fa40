/*
 * Shapes the firmware update answer for a product. It gives the version, status, update type and
 * title, the app version requirements for Android and iOS, and install time estimates. It also
 * carries a manual update URL, per-OS redirect URLs and an availability date. Three lists hold the
 * files, the catch-up files and the localized release notes, built from the v2 AppRedirectUrlDto
 * and the v3 file and note DTOs.
 */
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.DTO.v3.Firmware;

namespace Solralia.Common.Models.DTO.v3.Firmware.Responses;
public class FirmwareUpdateResponseDto
{
    public int ProductId { get; set; }
    public string Version { get; set; }
    public string Status { get; set; }
    public bool RequiresSpecificAppVersion { get; set; }
    public string RequiredAppVersionAndroid { get; set; }
    public string RequiredAppVersioniOs { get; set; }
    public string UpdateType { get; set; }
    public int EstimatedOtaInstallTime { get; set; }
    public int EstimatedManualInstallTime { get; set; }
    public string ManualUpdateRedirectUrl { get; set; }
    public List<AppRedirectUrlDto> AppRedirectUrls { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// Although nullable, this defaults to the UTC construction time; it is null only when set to
    /// null explicitly.
    /// </summary>
    public DateTimeOffset? DateAvailable { get; set; } = DateTimeOffset.UtcNow;
    public List<FirmwareUpdateFileDto> Files { get; set; }
    public List<FirmwareUpdateFileDto> CatchupUpdates { get; set; }
    public List<FirmwareUpdateReleaseNoteDto> ReleaseNotes { get; set; }
}
