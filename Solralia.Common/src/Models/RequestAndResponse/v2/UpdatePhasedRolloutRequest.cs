/*
 * Holds the fields for updating a phased rollout by Id. Unlike the create request, it has no
 * device counts, defaults or validation attributes.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2
{
    public class UpdatePhasedRolloutRequest
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int FirmwareUpdateId { get; set; }
        public DateTime FirmwareAvailableDate { get; set; }
        public bool Disabled { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
