/*
 * Links an accessory row to its product by ProductId and the Product navigation.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class ProductAccessory
{
    public int Id { get; set; }
    public int ProductId { get; set; }

    public virtual Product Product { get; set; }
}
