/*
 * Carries the JSON body for updating an app user registration, identified by UserRegistrationUuid,
 * with the same contact, purchase and device fields as creation. Unlike creation, it carries no
 * device UUID or serial number and derives no registration UUID. SubmissionDate and
 * TargetEnvironment stay out of JSON and are set at construction or by code.
 */
using System;
using System.ComponentModel.DataAnnotations;
using static Solralia.Common.Enums;
using Newtonsoft.Json;

namespace Solralia.Common.Models.Api
{
    public class AppUserRegistrationUpdateRequestModel
    {
        [Required]
        [JsonProperty("registrationUUID ")]
        public string UserRegistrationUuid { get; set; }

        [JsonProperty("address1")]
        public string AddressLine1 { get; set; }

        [JsonProperty("address2")]
        public string AddressLine2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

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
        /// Being a non-nullable bool, an absent optInToEmailList becomes false and Required still
        /// passes.
        /// </summary>
        [JsonProperty("optInToEmailList")]
        [System.ComponentModel.DataAnnotations.Required]
        public bool OptInToEmailList { get; set; }

        [JsonProperty("packageSerial")]
        public string PackageSerial { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// A missing productID deserializes to 0.
        /// </summary>
        [JsonProperty("productID")]
        public int ProductId { get; set; }

        [JsonProperty("purchaseLocale")]
        public string PurchaseLocale { get; set; }

        [JsonProperty("purchaseLocation")]
        public string PurchaseLocation { get; set; }

        [JsonProperty("purchasePrice")]
        public string PurchasePrice { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("submittingIp")]
        public string SubmittingIp { get; set; }

        [JsonProperty("zip")]
        public string ZIP { get; set; }

        /// <summary>
        /// No default here, so an absent friendlyName stays null rather than "n/a".
        /// </summary>
        [JsonProperty("friendlyName")]
        public string DeviceFriendlyName { get; set; }

        /// <summary>
        /// Stamped at construction in UTC, not taken from the request.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset SubmissionDate { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Defaults to NotSet (0) until code assigns it.
        /// </summary>
        [JsonIgnore]
        public TargetEnvironmentEnum TargetEnvironment { get; set; }
    }
}
