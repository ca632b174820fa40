/*
 * Reads a firmware file view row with exactly the same members and types as VwFirmwarefiles.
 * Everything is a string, apart from ReleaseDate as a DateTime and Otaable as a signed byte, so
 * the two can be mapped member by member.
 */
using System;

namespace Solralia.Common.Models.Entities.v1
{
    public class VwProdfirmwarefiles
    {
        public String CompositeKey { get; set; }
        public String Component { get; set; }
        public String FileType { get; set; }
        public String VersionId { get; set; }
        public String Locale { get; set; }
        public String Status { get; set; }
        public String ProductId { get; set; }
        public String ComponentName { get; set; }
        public String DownloadPath { get; set; }
        public String Sha1 { get; set; }
        public String AndroidAppVersionRequired { get; set; }
        public String IOSAppVersionRequired { get; set; }
        public String FileSize { get; set; }
        public DateTime ReleaseDate { get; set; }
        public String ReleaseNotes { get; set; }
        public String PriorVersionId { get; set; }
        /// <summary>
        /// A signed byte rather than a bool, matching VwFirmwarefiles.Otaable.
        /// </summary>
        public SByte Otaable { get; set; }
    }
}
