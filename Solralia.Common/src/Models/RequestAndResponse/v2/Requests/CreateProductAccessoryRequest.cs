/*
 * Input for a new accessory: a product id that is zero when unset, plus a nullable title, purchase
 * link and image URL.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

public class CreateProductAccessoryRequest
{
    public int ProductId { get; set; }
    
    public string? Title { get; set; }
    
    public string? PurchaseLink { get; set; }
    
    public string? ImageUrl { get; set; }
}
