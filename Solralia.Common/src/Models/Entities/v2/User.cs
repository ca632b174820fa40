/*
 * A user row with its locale id and the matching Locale navigation.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class User
{
    public int Id { get; set; }
    public int LocaleId { get; set; }

    public virtual Locale Locale { get; set; }
}
