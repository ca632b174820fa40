/*
 * Carries the JSON body for registering a device under a user registration; every JSON property is
 * required, and TargetEnvironment is kept out of JSON.
 */
using System.ComponentModel.DataAnnotations;
using static Solralia.Common.Enums;
using Newtonsoft.Json;

namespace Solralia.Common.Models.Api
{
    public class DeviceRegistrationCreateRequestModel
    {
        [Required]
        [JsonProperty("registrationUuid")]
        public string UserRegistrationUuid { get; set; }

        [Required]
        [JsonProperty("deviceFirmware")]
        public string DeviceFirmware { get; set; }

        [Required]
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [Required]
        [JsonProperty("friendlyName")]
        public string FriendlyName { get; set; }

        [Required]
        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonIgnore]
        public TargetEnvironmentEnum TargetEnvironment { get; set; }
    }
}
