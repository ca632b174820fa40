/*
 * Links one customer and one registered product to a ticket in another system through non-nullable
 * int ids and matching navigations. ExternalTicketId and TicketHash are free strings with no
 * enforced format.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class CustomerSupportTicket
{
    public int Id { get; set; }
    public int CustomerId { get; set; }
    public int ProductRegistrationId { get; set; }
    public string ExternalTicketId { get; set; }
    public int TicketTypeId { get; set; }
    public DateTime DateCreated { get; set; }
    public string TicketHash { get; set; }

    public virtual User Customer { get; set; }
    public virtual UserProduct ProductRegistration { get; set; }
    public virtual SupportTicketType TicketType { get; set; }
}
