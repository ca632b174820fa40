/*
 * Stores the release notes text of one firmware update for one locale, each referenced by id, with
 * creation and modification times.
 */
namespace Solralia.Common.Models.DTO.v3;
public class FirmwareUpdateReleaseNoteModel
{
    public int Id { get; set; }
    public int FirmwareUpdateId { get; set; }
    public int LocaleId { get; set; }
    public string ReleaseNotes { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    public DateTimeOffset? DateModified { get; set; }
}
