/*
 * One report row holding an email address, a product ID and an opt-in flag, each tagged with a
 * Description attribute that gives a readable label.
 */
using System.ComponentModel;

namespace Solralia.Common.Models.RequestAndResponse
{
	public class UserEmailAndProductReportResponseModel
	{
		[Description("Email Address")]
		public string EmailAddress { get; set; }
		[Description("Product ID")]
		public string ProductId { get; set; }
		[Description("Opt In?")]
		public bool OptIn { get; set; } = false;
	}
}
