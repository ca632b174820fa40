/*
 * Pairs a firmware update with a chosen list of devices, an availability date and an Enabled flag.
 * Its TargetedDevices collection is not pre-filled and starts null.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class TargetedDeviceUpdate
{
    public int Id { get; set; }
    public int FirmwareUpdateId { get; set; }
    public DateTime AvailableDate { get; set; }
    public DateTime DateCreated { get; set; }
    public bool Enabled { get; set; }

    public virtual ICollection<TargetedDevice> TargetedDevices { get; set; }
    public virtual FirmwareUpdate FirmwareUpdate { get; set; }
}
