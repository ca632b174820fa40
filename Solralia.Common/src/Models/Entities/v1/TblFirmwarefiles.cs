/*
 * Maps a firmware file row. It holds integer ids for locale, status, product, file type and
 * component type, plus a version, download path, release date and file size. It also holds
 * required app and minimum OS versions, prior version, SHA-1 hash, component version, upgrade
 * track, release notes and an OTA flag. Description attributes give readable labels to several
 * columns.
 */
using System;
using System.ComponentModel;

namespace Solralia.Common.Models.Entities.v1
{
    public class TblFirmwarefiles
    {
        [Description("Version ID")]
        public String VersionID { get; set; }
        [Description("Locale")]
        public Int32 LocaleId { get; set; }
        public String CompositeKey { get; set; }
        public Int32 Status { get; set; }
        [Description("Download Path (URL)")]
        public String DownloadPath { get; set; }
        [Description("Release Date")]
        public DateTime ReleaseDate { get; set; }
        /// <summary>
        /// Text here, but a nullable int on Firmware, so moving values between the two needs a
        /// conversion.
        /// </summary>
        [Description("File Size")]
        public String FileSize { get; set; }
        [Description("Product ID")]
        public Int32 ProductID { get; set; }
        /// <summary>
        /// An integer id here, while both view classes expose FileType as a string.
        /// </summary>
        [Description("File Type")]
        public Int32 FileType { get; set; }
        public String IOSAppVersionRequired { get; set; }
        public String AndroidAppVersionRequired { get; set; }
        public String ExpirationDate { get; set; }
        public String MinAndroidVersion { get; set; }
        public String MiniOSVersion { get; set; }
        public String PriorVersionId { get; set; }
        public String Sha1 { get; set; }
        public Int32 ComponentType { get; set; }
        public String ComponentVersion { get; set; }
        public String UpgradeTrack { get; set; }
        public String ReleaseNotes { get; set; }
        /// <summary>
        /// A Boolean here, but a signed byte named Otaable in both view classes.
        /// </summary>
        public Boolean OtaAble { get; set; }
    }
}
