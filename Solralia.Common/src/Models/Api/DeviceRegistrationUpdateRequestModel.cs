/*
 * Carries the JSON body for updating a device registration, allowing only firmware and friendly
 * name to change; TargetEnvironment stays out of JSON.
 */
using System.ComponentModel.DataAnnotations;
using static Solralia.Common.Enums;
using Newtonsoft.Json;

namespace Solralia.Common.Models.Api
{
    public class DeviceRegistrationUpdateRequestModel
    {
        [Required]
        [JsonProperty("registrationCompositeKey")]
        public string DeviceRegistrationUuid { get; set; }

        [Required]
        [JsonProperty("deviceFirmware")]
        public string DeviceFirmware { get; set; }

        [Required]
        [JsonProperty("friendlyName")]
        public string FriendlyName { get; set; }
        
        [JsonIgnore]
        public TargetEnvironmentEnum TargetEnvironment { get; set; }
    }
}
