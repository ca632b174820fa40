/*
 * Filters a user email and product report by optional date bounds and product IDs, and keeps only
 * opted-in users by default.
 */
namespace Solralia.Common.Models.RequestAndResponse
{
	public class UserEmailAndProductReportRequestModel
	{
		public DateTimeOffset? BeginReportRange { get; set; }
		public DateTimeOffset? EndReportRange { get; set; }
		public bool OptInOnly { get; set; } = true;
		public string[] ProductIds { get; set; }
	}
}
