/*
 * Product owned by a brand and a product type, with four child collections: firmware updates,
 * phased rollouts, accessories and registered user products. The constructor starts all four
 * empty.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class Product
{
    public Product()
    {
        FirmwareUpdates = new HashSet<FirmwareUpdate>();
        PhasedRollouts = new HashSet<PhasedRollout>();
        ProductAccessories = new HashSet<ProductAccessory>();
        UserProducts = new HashSet<UserProduct>();
    }

    public int Id { get; set; }
    public int PacBrandId { get; set; }
    public string ModelIdentifier { get; set; }
    public string Name { get; set; }
    public int ProductTypeId { get; set; }
    /// <summary>
    /// Stored as a flag rather than by removing the row; readers that should exclude deleted
    /// products must check it.
    /// </summary>
    public bool Deleted { get; set; }

    public virtual PacBrand PacBrand { get; set; }
    public virtual ProductType ProductType { get; set; }
    public virtual ICollection<FirmwareUpdate> FirmwareUpdates { get; set; }
    public virtual ICollection<PhasedRollout> PhasedRollouts { get; set; }
    public virtual ICollection<ProductAccessory> ProductAccessories { get; set; }
    public virtual ICollection<UserProduct> UserProducts { get; set; }
}
