/*
 * Product category lookup with a description; its product collection starts empty.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class ProductType
{
    public ProductType()
    {
        Products = new HashSet<Product>();
    }

    public int Id { get; set; }
    public string Description { get; set; }

    public virtual ICollection<Product> Products { get; set; }
}
