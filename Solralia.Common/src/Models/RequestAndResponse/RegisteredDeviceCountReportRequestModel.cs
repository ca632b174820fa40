/*
 * Holds optional begin and end bounds for a registered device count report; either may be null.
 */
namespace Solralia.Common.Models.RequestAndResponse
{
	public class RegisteredDeviceCountReportRequestModel
	{
        public DateTimeOffset? BeginReportRange { get; set; } 
        public DateTimeOffset? EndReportRange { get; set; }
    }
}
