/*
 * One report row: a product's name and ID, both "n/a" until set, and its registration count, zero
 * by default.
 */
namespace Solralia.Common.Models.RequestAndResponse
{
	public class RegisteredDeviceCountReportResponseModel
	{ 
		public string ProductName { get; set; } = "n/a";
		public string ProductId { get; set; } = "n/a";
		public int TotalRegistrations { get; set; } = default;
    }
}
