/*
 * Holds a new firmware update's metadata along with its files, app redirect URLs and release
 * notes. Data annotations check the title, the product, the version strings, two numeric ranges
 * and the manual redirect URL.
 */
using Solralia.Common.Models.Entities.v2;
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.RequestAndResponse.v3.Requests
{
    public class CreateFirmwareUpdateRequest
    {
        [Required]
        public string Title { get; set; }
        [Required]
        public int ProductId { get; set; }
        [Required]
        [RegularExpression("\\d{1,2}\\.\\d{1,2}\\.\\d{1,3}$", ErrorMessage = "Version number must be in the following format: x.x.x")]
        public string Version { get; set; }
        public DateTimeOffset DateAvailable { get; set; }
        /// <summary>
        /// Set to the UTC time at which the object is constructed.
        /// </summary>
        public DateTimeOffset DateCreated { get; set; } = DateTimeOffset.UtcNow;
        public int FirmwareUpdateStatusId { get; set; }
        public bool RequiresSpecificAppVersion { get; set; }
        /// <summary>
        /// Range only checks a value that is present, so null passes and this field is optional.
        /// </summary>
        [Range(1, 99999, ErrorMessage = "Only positive number allowed")]
        public int? RequiredAppVersionAndroid { get; set; }
        /// <summary>
        /// Not Required, so a null or empty value passes; any other value must match the whole
        /// x.y.z pattern.
        /// </summary>
        [RegularExpression("\\d{1,2}\\.\\d{1,2}\\.\\d{1,3}$", ErrorMessage = "Version number must be in the following format: 1.x.x")]
        public string RequiredAppVersioniOs { get; set; }
        public string ReleaseNotesInternal { get; set; }
        /// <summary>
        /// Not nullable, so an unset value of 0 falls outside 1 to 99999 and fails.
        /// </summary>
        [Range(1, 99999, ErrorMessage = "Only positive number allowed")]
        public int ReleaseTrackId { get; set; }
        public int CreatedByUserId { get; set; }

        public string UpdateType { get; set; }
        public int EstimatedOtaInstallTime { get; set; }
        public int EstimatedManualInstallTime  { get; set; }
        /// <summary>
        /// Not Required, so null or empty passes; any other value must fully match the pattern.
        /// </summary>
        [RegularExpression(@"[(http(s)?):\/\/(www\.)?a-zA-Z0-9@:%._\+~#=]{2,256}\.[a-z]{2,6}\b([-a-zA-Z0-9@:%_\+.~#?&//=]*)")]
        public string ManualUpdateRedirectUrl { get; set; }

		public List<AppRedirectUrl> AppRedirectUrls { get; set; }
        public List<FirmwareUpdateFile> FirmwareUpdateFiles { get; set; }
        public List<FirmwareReleaseNote> FirmwareReleaseNotes { get; set; }
    }
}
