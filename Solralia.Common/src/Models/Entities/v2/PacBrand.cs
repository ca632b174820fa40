/*
 * A row holding only an integer Id, with nullable warnings off.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class PacBrand
{
    public int Id { get; set; }
}
