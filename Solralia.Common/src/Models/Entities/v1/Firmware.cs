/*
 * Maps a firmware file record with a composite key string, a version and prior version, and a
 * SHA-1 hash. It also holds the required app versions and minimum OS versions, locale and
 * language, status and download path. File size, release date, file type and product id complete
 * the record.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class Firmware
    {
        public String CompositeKey { get; set; }
        public String VersionId { get; set; }
        public String PriorVersionId { get; set; }
        public String ExpirationDate { get; set; }
        public String Sha1 { get; set; }
        public String AndroidAppVersionRequired { get; set; }
        public String Locale { get; set; }
        public String Status { get; set; }
        public String MiniOSVersion { get; set; }
        public String AdkVersion { get; set; }
        public String Language { get; set; }
        public String StepVersionID { get; set; }
        public String IOSAppVersionRequired { get; set; }
        public String DownloadPath { get; set; }
        /// <summary>
        /// FileSize and ReleaseDate are the only nullable, non-string columns here; every other
        /// field is a string.
        /// </summary>
        public Int32? FileSize { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public String FileType { get; set; }
        public String MinAndroidVersion { get; set; }
        public String ProductID { get; set; }
    }
}
