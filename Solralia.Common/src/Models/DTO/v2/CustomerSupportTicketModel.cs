/*
 * Links a support ticket, given by an external ticket id and a ticket type id, to a customer and a
 * product registration, with a creation time and a ticket hash string.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2
{
    public class CustomerSupportTicketModel
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int ProductRegistrationId { get; set; }
        public string ExternalTicketId { get; set; }
        public int TicketTypeId { get; set; }
        /// <summary>
        /// This is a plain DateTime with no offset, unlike the DateTimeOffset stamps on several
        /// other models.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public string TicketHash { get; set; }
    }
}
