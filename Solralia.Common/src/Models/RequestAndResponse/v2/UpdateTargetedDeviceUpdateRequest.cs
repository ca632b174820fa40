/*
 * Updates a targeted device update. It takes its devices as TargetedDevice entities rather than
 * MAC strings and has no defaults or validation attributes.
 */
using Solralia.Common.Models.Entities.v2;

namespace Solralia.Common.Models.RequestAndResponse.v2
{
    public class UpdateTargetedDeviceUpdateRequest
    {
        public int FirmwareUpdateId { get; set; }
        public DateTime AvailableDate { get; set; }
        public bool Enabled { get; set; }
        public List<TargetedDevice> TargetedDevices { get; set; }
    }
}
