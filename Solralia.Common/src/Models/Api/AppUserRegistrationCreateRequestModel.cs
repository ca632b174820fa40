/*
 * Carries the JSON body for creating an app user registration, mapping camel-case JSON keys onto
 * properties and marking email, names, opt-in and OS as required. Some members stay out of JSON
 * and are filled at construction or by code: a per-instance GUID, a registration UUID built from
 * email and that GUID, the UTC submission time, and the target environment.
 */
using System;
using static Solralia.Common.Enums;
using Newtonsoft.Json;

namespace Solralia.Common.Models.Api
{
    public class AppUserRegistrationCreateRequestModel
    {
        [JsonProperty("address1")]
        public string AddressLine1 { get; set; }

        [JsonProperty("address2")]
        public string AddressLine2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("deviceUUID")]
        public string DeviceUuid { get; set; }

        [JsonProperty("email")]
        [System.ComponentModel.DataAnnotations.Required]
        public string Email { get; set; }

        [JsonProperty("firstName")]
        [System.ComponentModel.DataAnnotations.Required]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        [System.ComponentModel.DataAnnotations.Required]
        public string LastName { get; set; }

        /// <summary>
        /// A bool can't be null, so a missing optInToEmailList reads false and still passes
        /// Required.
        /// </summary>
        [JsonProperty("optInToEmailList")]
        [System.ComponentModel.DataAnnotations.Required]
        public bool OptInToEmailList { get; set; }

        [JsonProperty("packageSerial")]
        public string PackageSerial { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// A missing productID leaves 0.
        /// </summary>
        [JsonProperty("productID")]
        public int ProductId { get; set; }

        [JsonProperty("purchaseLocale")]
        public string PurchaseLocale { get; set; }

        [JsonProperty("purchaseLocation")]
        public string PurchaseLocation { get; set; }

        [JsonProperty("purchasePrice")]
        public string PurchasePrice { get; set; }

        [JsonProperty("registrationOs")]
        [System.ComponentModel.DataAnnotations.Required]
        public string RegistrationOs { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("submittingIp")]
        public string SubmittingIp { get; set; }

        /// <summary>
        /// Stays "n/a" when friendlyName is absent from the JSON; an explicit null overwrites it.
        /// </summary>
        [JsonProperty("friendlyName")]
        public string DeviceFriendlyName { get; set; } = "n/a";

        [JsonProperty("zip")]
        public string ZIP { get; set; }

        /// <summary>
        /// Created once per instance, so RegistrationUuid is stable for one object but differs
        /// between objects.
        /// </summary>
        private readonly Guid _generatedGuid = Guid.NewGuid();

        [JsonIgnore]
        public string RegistrationUuid => $"{Email.Trim().ToLower()}#{_generatedGuid}";

        /// <summary>
        /// Stamped at construction in UTC.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset SubmissionDate { get; set; } = DateTimeOffset.UtcNow;

        [JsonIgnore]
        public TargetEnvironmentEnum TargetEnvironment { get; set; }
    }
}
