/*
 * Carries one user's product registration. It links a user registration Guid to a device Guid and
 * friendly name, and adds contact, address and email opt-in fields. It also holds the product id,
 * purchase locale, location and price, serial and package serial, registration OS, referral source
 * and the submitting IP. PurchasePrice is kept as text, not as a number.
 */
using System;

namespace Solralia.Common.Models.DTO.v1
{
    public class AppUserRegistration
    {
        public Guid UserRegistrationUuid { get; set; }
        public Guid DeviceUuid { get; set; }
        public string DeviceFriendlyName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool OptInToEmailList { get; set; }
        public string PackageSerial { get; set; }
        public string Phone { get; set; }
        public int ProductId { get; set; }
        public string PurchaseLocale { get; set; }
        public string PurchaseLocation { get; set; }
        public string PurchasePrice { get; set; }
        public string RegistrationOs { get; set; }
        public string SerialNumber { get; set; }
        public string ReferralSource { get; set; }
        public string State { get; set; }
        public string SubmittingIpAddress { get; set; }
        public string PostalCode { get; set; }
        /// <summary>
        /// Set to the UTC time when the object is constructed, so a deserialized payload that omits
        /// this field keeps that construction time.
        /// </summary>
        public DateTimeOffset SubmissionDate { get; set; } = DateTimeOffset.UtcNow;
    }
}
