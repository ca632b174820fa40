/*
 * Holds one release note text together with its locale string.
 */
namespace Solralia.Common.Models.DTO.v3.Firmware;
public class FirmwareUpdateReleaseNoteDto
{
    public string Locale { get; set; }
    public string Note { get; set; }
}
