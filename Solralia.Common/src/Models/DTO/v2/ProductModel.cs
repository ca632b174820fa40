/*
 * Defines a product with a required name and model identifier, a brand id, a product type id and a
 * Deleted flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class ProductModel
{
    public int Id { get; set; }

    /// <summary>
    /// With AllowEmptyStrings false, validation rejects null, empty and whitespace-only names;
    /// ModelIdentifier below follows the same rule.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "Name cannot be null or empty.")]
    public string Name { get; set; }

    /// <summary>
    /// An int is never null, so [Required] here still accepts an unset value of 0; the same holds
    /// for ProductTypeId.
    /// </summary>
    [Required]
    public int PacBrandId { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessage = "Model cannot be null or empty.")]
    public string ModelIdentifier { get; set; }

    [Required]
    public int ProductTypeId { get; set; }

    public bool Deleted { get; set; }
}
