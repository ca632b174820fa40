/*
 * Holds support ticket details as plain strings, including priority, subject, description,
 * product, serial number and purchase information, with no validation attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.Api
{
	public class TicketDetails
	{
		public string Priority { get; set; }
		public string Subject { get; set; }
		public string Description { get; set; }
		public string Region { get; set; }
		public string HelpTopic { get; set; }
		public string OtherDescription { get; set; }
		public string Acknowledgements { get; set; }
		public string DetailsToReproduce { get; set; }
		public string Product { get; set; }
		public string SerialNumber { get; set; }
		/// <summary>
		/// Kept as a string, so no date parsing or format check happens here.
		/// </summary>
		public string DatePurchase { get; set; }
		public string PurchasedFrom { get; set; }
		public string DealerNotListed { get; set; }
		public string PartNumber { get; set; }
	}
}
