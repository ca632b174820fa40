/*
 * Maps a product registration keyed by a string Uuid, with contact, address, purchase, device
 * serial and submission fields. It has the same columns as Devregistration. The two differences
 * are that OptInToEmailList is a Boolean here and SubmissionDate is a DateTimeOffset.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class Registration
    {
        /// <summary>
        /// The Key attribute makes this string the primary key; Registereddevice refers back to it
        /// through a RegistrationUUID string and a Registration navigation.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public String Uuid { get; set; }
        public String CompositeKey { get; set; }
        public String Zip { get; set; }
        public Boolean OptInToEmailList { get; set; }
        public String LastName { get; set; }
        public String PurchasePrice { get; set; }
        public String CountryOfOrigin { get; set; }
        public String Email { get; set; }
        public String Country { get; set; }
        public String FirstName { get; set; }
        public String City { get; set; }
        public DateTimeOffset SubmissionDate { get; set; }
        public String DeviceSerials { get; set; }
        public String Phone { get; set; }
        public String PackageSerial { get; set; }
        public String Address1 { get; set; }
        public String Address2 { get; set; }
        public String StateOfResidence { get; set; }
        public String Source { get; set; }
        public String PurchaseLocale { get; set; }
        public String DatePurchased { get; set; }
        public String CreatedOn { get; set; }
        public String RegistrationOs { get; set; }
        public String PurchaseLocation { get; set; }
        public String SubmittingIp { get; set; }
        public String ProductID { get; set; }
    }
}
