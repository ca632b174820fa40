/*
 * Targets one firmware update at a list of devices named by MAC address. By default it is enabled
 * and available from the moment of construction.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.RequestAndResponse.v2.Requests
{
    public class CreateTargetedDeviceUpdateRequest
    {
        [Required]
        public int FirmwareUpdateId { get; set; }
        [Required]
        public List<string> TargetedDevicesMACs { get; set; } = new List<string>();
        [Required]
        public DateTime? AvailableDate { get; set; } = DateTime.UtcNow;
        public bool Enabled { get; set; } = true;
        public DateTime DateCreated { get; set; } = DateTime.UtcNow;
    }
}
