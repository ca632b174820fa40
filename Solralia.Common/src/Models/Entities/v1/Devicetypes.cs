/*
 * Plain mapping from a device id string to a display name.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v1;

public partial class Devicetypes
{
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
}
