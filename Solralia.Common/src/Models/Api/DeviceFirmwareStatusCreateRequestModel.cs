/*
 * Carries a firmware update status report: current and target versions, device identifiers, mobile
 * app platform and version, product, and upgrade status. MobileAppPlatform and ProductId are
 * marked required, and TargetEnvironment is kept out of JSON.
 */
using System.ComponentModel.DataAnnotations;
using static Solralia.Common.Enums;
using Newtonsoft.Json;

namespace Solralia.Common.Models.Api
{
    public class DeviceFirmwareStatusCreateRequestModel
    {
        [JsonProperty("currentVersion")]
        public string CurrentVersion { get; set; }

        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("deviceUUID")]
        public string DeviceUUID { get; set; }

        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [Required]
        [JsonProperty("mobileAppPlatform")]
        public string MobileAppPlatform { get; set; }

        [JsonProperty("mobileAppVersion")]
        public string MobileAppVersion { get; set; }


        [Required]
        [JsonProperty("productID")]
        public int ProductId { get; set; }

        /// <summary>
        /// An absent status leaves NotProvided (0).
        /// </summary>
        [JsonProperty("status")]
        public FirmwareUpgradeStatusEnum Status { get; set; }

        [JsonProperty("submittingIP")]
        public string SubmittingIP { get; set; }

        [JsonProperty("targetVersion")]
        public string TargetVersion { get; set; }

        [JsonIgnore]
        public TargetEnvironmentEnum TargetEnvironment { get; set; }
    }
}
