/*
 * Describes one registered device by serial, firmware, model and friendly name, and links it to a
 * user registration by Guid and by a composite key string.
 */
using System;

namespace Solralia.Common.Models.DTO.v1
{
    public class DeviceRegistration
    {
        public string DeviceFirmware { get; set; }
        public string DeviceSerial { get; set; }
        public Guid DeviceUuid { get; set; }
        public string FriendlyName { get; set; }
        public string Model { get; set; }
        public string RegistrationCompositeKey { get; set; }
        public Guid UserRegistrationUuid { get; set; }
    }
}
