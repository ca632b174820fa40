/*
 * Flat firmware release record in which nearly every field, including the expiration date and the
 * required app versions, is a string, so comparisons are textual unless callers parse them.
 * FileSize and ReleaseDate are the only typed fields, and both are nullable.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v1;

public partial class Devfirmware
{
    public string CompositeKey { get; set; }
    public string VersionId { get; set; }
    public string PriorVersionId { get; set; }
    public string ExpirationDate { get; set; }
    public string Sha1 { get; set; }
    public string AndroidAppVersionRequired { get; set; }
    public string Locale { get; set; }
    public string Status { get; set; }
    public string MiniOSVersion { get; set; }
    public string AdkVersion { get; set; }
    public string Language { get; set; }
    public string StepVersionID { get; set; }
    public string IOSAppVersionRequired { get; set; }
    public string DownloadPath { get; set; }
    public int? FileSize { get; set; }
    public DateTime? ReleaseDate { get; set; }
    public string FileType { get; set; }
    public string MinAndroidVersion { get; set; }
    public string ProductID { get; set; }
}
