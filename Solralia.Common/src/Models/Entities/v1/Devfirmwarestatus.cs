/*
 * One row of reported firmware state per device serial, with current and target versions, app
 * details and the submitting IP. The timestamp is a string property named DateTime, so inside this
 * class that name means the property, not System.DateTime.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v1;

public partial class Devfirmwarestatus
{
    public string DateTime { get; set; }
    public string DeviceSerial { get; set; }
    public string TargetVersion { get; set; }
    public string MobileAppPlatform { get; set; }
    public int? Status { get; set; }
    public string MacAddress { get; set; }
    public string MobileAppVersion { get; set; }
    public string SubmittingIP { get; set; }
    public string CurrentVersion { get; set; }
    public string ProductID { get; set; }
}
