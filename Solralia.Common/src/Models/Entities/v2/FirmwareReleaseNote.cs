/*
 * Release note text for one firmware update in one locale, joined by two id and navigation pairs;
 * DateModified stays null until something sets it.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class FirmwareReleaseNote
{
    public int Id { get; set; }
    public int FirmwareUpdateId { get; set; }
    public int LocaleId { get; set; }
    public string ReleaseNotes { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    public DateTimeOffset? DateModified { get; set; }

    public virtual FirmwareUpdate FirmwareUpdate { get; set; }
    public virtual Locale Locale { get; set; }
}
