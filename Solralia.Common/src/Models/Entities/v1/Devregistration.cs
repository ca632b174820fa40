/*
 * Maps a registration record whose columns are all strings. These include the opt-in flag, the
 * submission, purchase and creation dates, and the product id.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class Devregistration
    {
        /// <summary>
        /// The Key attribute makes this string Uuid the primary key; it is not a Guid.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public String Uuid { get; set; }
        public String CompositeKey { get; set; }
        public String Zip { get; set; }
        /// <summary>
        /// Text here, whereas Registration holds the same column as a Boolean, so copying between
        /// the two needs a conversion.
        /// </summary>
        public String OptInToEmailList { get; set; }
        public String LastName { get; set; }
        public String PurchasePrice { get; set; }
        public String CountryOfOrigin { get; set; }
        public String Email { get; set; }
        public String Country { get; set; }
        public String FirstName { get; set; }
        public String City { get; set; }
        /// <summary>
        /// Text here, whereas Registration holds the same column as a DateTimeOffset, so copying
        /// between the two needs parsing.
        /// </summary>
        public String SubmissionDate { get; set; }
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
