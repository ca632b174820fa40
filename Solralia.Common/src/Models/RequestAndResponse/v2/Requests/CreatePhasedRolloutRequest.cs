/*
 * Describes a phased rollout of one firmware update for one product, checked by data annotations.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.RequestAndResponse.v2.Requests
{
    public class CreatePhasedRolloutRequest
    {
        [Required]
        public int ProductId { get; set; }
        [Required]
        public int FirmwareUpdateId { get; set; }
        /// <summary>
        /// Defaults to midnight of the current local date.
        /// </summary>
        public DateTime? FirmwareAvailableDate { get; set; } = DateTime.Today;
        [Required]
        [Range(0, int.MaxValue)]
        public int NumberOfDevices { get; set; }
        [Required]
        [Range(1, 500)]
        public int DevicesPerWeek { get; set; }
        public bool Disabled { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.UtcNow;
    }
}
