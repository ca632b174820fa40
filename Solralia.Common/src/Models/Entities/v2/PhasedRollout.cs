/*
 * Staged release of one firmware update for one product, with an availability date, a Disabled
 * switch and the enrolled user products. No constructor fills that collection, so it starts null.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class PhasedRollout
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public int FirmwareUpdateId { get; set; }
    public DateTime FirmwareAvailableDate { get; set; }
    public bool Disabled { get; set; }
    public DateTime DateCreated { get; set; }

    public virtual ICollection<PhasedRolloutProduct> PhasedRolloutProducts { get; set; }
    public virtual FirmwareUpdate FirmwareUpdate { get; set; }
    public virtual Product Product { get; set; }
}
