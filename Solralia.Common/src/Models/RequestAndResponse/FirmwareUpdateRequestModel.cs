/*
 * Holds the fields of a firmware update request. Each field carries a Display name and, except
 * Sha1Hash and FileSize, a Required attribute. Most numeric and version fields start from fixed
 * defaults. Both dates are read from the clock when an instance is constructed.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.RequestAndResponse
{
    public class FirmwareUpdateRequestModel
    {
        [Display(Name = "Locale ID")]
        [Required]
        public int LocaleId { get; set; } = 1;

        [Display(Name = "Release Channel")]
        [Required]
        public int ReleaseChannel { get; set; } = 4;

        [Display(Name = "Release Date")]
        [Required]
        public DateTimeOffset ReleaseDate { get; set; } = DateTimeOffset.Now;

        [Display(Name = "Version ID")]
        [Required]
        public string VersionId { get; set; }

        [Display(Name = "Product ID")]
        [Required]
        public int ProductId { get; set; }

        [Display(Name = "File Type")]
        [Required]
        public int FileType { get; set; } = 1;

        [Display(Name = "Download URL")]
        [Required]
        public Uri FileDownloadUrl { get; set; }

        [Display(Name = "iOS App Version Required")]
        [Required]
        public string iOSAppVersionRequired { get; set; } = "1.0";

        [Display(Name = "Android App Version Required")]
        [Required]
        public string AndroidAppVersionRequired { get; set; } = "1.0";

        [Display(Name = "Component Type")]
        [Required]
        public int ComponentType { get; set; }

        [Display(Name = "Component Version")]
        [Required]
        public string ComponentVersion { get; set; }

        [Display(Name = "Expiration Date")]
        [Required]
        public DateTimeOffset ExpirationDate { get; set; } = DateTimeOffset.Now.AddYears(3);

        [Display(Name = "Minimum Android App Version Required")]
        [Required]
        public string MinAndroidVersion { get; set; } = "1.0";

        [Display(Name = "Minimum iOS App Version Required")]
        [Required]
        public string MiniOSVersion { get; set; } = "1.0";

        [Display(Name = "Release Notes")]
        [Required]
        public string ReleaseNotes { get; set; }

        [Display(Name = "Prior Version Number, x.y.z")]
        [Required]
        public string PriorVersionId { get; set; } = "1.0";

        [Display(Name = "Upgrade Track")]
        [Required]
        public string UpgradeTrack { get; set; } = "Track 1";

        [Display(Name = "OTA Enabled?")]
        [Required]
        public bool OtaEnabled { get; set; } = true;

        /// <summary>
        /// Has no attributes, so validation leaves this and FileSize unchecked.
        /// </summary>
        public string Sha1Hash { get; set; }

        public int FileSize { get; set; }
    }
}
