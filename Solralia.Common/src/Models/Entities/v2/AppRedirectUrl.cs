/*
 * A redirect URL for a firmware update and an operating system, with that operating system as a
 * navigation property.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class AppRedirectUrl
{
    public int Id { get; set; }
    public int FirmwareUpdateId { get; set; }
    public int OperatingSystemId { get; set; }
    public string Url { get; set; }

    public virtual OperatingSystem OperatingSystem { get; set; }
}
