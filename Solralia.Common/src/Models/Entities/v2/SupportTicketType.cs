/*
 * A row holding only an integer Id; the nullable context is disabled.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class SupportTicketType
{
    public int Id { get; set; }
}
