/*
 * Input for a new ticket: customer, product registration and ticket type ids, plus a nullable
 * external ticket id.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

public class CreateSupportTicketRequest
{
    public int CustomerId { get; set; }
    public int ProductRegistrationId { get; set; }
    public string? ExternalTicketId { get; set; }
    public int TicketTypeId { get; set; }
}
