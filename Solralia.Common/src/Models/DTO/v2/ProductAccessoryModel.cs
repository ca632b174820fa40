/*
 * Describes an accessory listed under a product. The product id and title are required, and a
 * Deleted flag is kept. The purchase link and the image link are both checked against the same
 * pattern.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class ProductAccessoryModel
{
    public int Id { get; set; }

    [Required]
    public int ProductId { get; set; }

    [Required]
    public string Title { get; set; }

    /// <summary>
    /// The leading bracket is a single character set repeated 2 to 256 times, followed by a dot, 2
    /// to 6 lowercase letters and an optional tail. The whole value must match, but null or empty
    /// passes because the property is not [Required].
    /// </summary>
    [Display(Name = "Purchase Link (URL)")]
    [RegularExpression(@"[(http(s)?):\/\/(www\.)?a-zA-Z0-9@:%._\+~#=]{2,256}\.[a-z]{2,6}\b([-a-zA-Z0-9@:%_\+.~#?&//=]*)", ErrorMessage = "Must be a valid URL.")]
    public string PurchaseLink { get; set; }

    [Display(Name = "Image URL")]
    [RegularExpression(@"[(http(s)?):\/\/(www\.)?a-zA-Z0-9@:%._\+~#=]{2,256}\.[a-z]{2,6}\b([-a-zA-Z0-9@:%_\+.~#?&//=]*)", ErrorMessage = "Must be a valid URL.")]
    public string ImageUrl { get; set; }
    public bool Deleted { get; set; }
}
