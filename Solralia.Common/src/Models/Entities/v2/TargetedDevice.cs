/*
 * Assigns one user product to a targeted update; DateUpdateRequestedByDevice stays null until a
 * request time is recorded.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class TargetedDevice
{
    public int Id { get; set; }
    public int TargetedDeviceUpdateId { get; set; }
    public int UserProductId { get; set; }
    public DateTime? DateUpdateRequestedByDevice { get; set; }
    public DateTime DateCreated { get; set; }

    public virtual TargetedDeviceUpdate TargetedDeviceUpdate { get; set; }
    public virtual UserProduct UserProduct { get; set; }
}
