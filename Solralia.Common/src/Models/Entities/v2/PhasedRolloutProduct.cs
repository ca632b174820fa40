/*
 * Enrols one user product in a phased rollout with its own AvailableDate and a flag for whether
 * the device requested the update. Its dates mix DateTimeOffset and DateTime.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class PhasedRolloutProduct
{
    public int Id { get; set; }
    public int PhasedRolloutId { get; set; }
    public int UserProductId { get; set; }
    public bool UpdateRequestedByDevice { get; set; }
    public DateTimeOffset AvailableDate { get; set; }
    public DateTime DateCreated { get; set; }

    public virtual PhasedRollout PhasedRollout { get; set; }
    public virtual UserProduct UserProduct { get; set; }
}
