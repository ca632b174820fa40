/*
 * Accessory edit input with no validation attributes; the links are unchecked strings, and an
 * omitted ProductId is 0.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

public class UpdateProductAccessoryRequest
{
    public int ProductId { get; set; }
    
    public string? Title { get; set; }
    
    public string? PurchaseLink { get; set; }
    
    public string? ImageUrl { get; set; }
    
    public bool Deleted { get; set; }
}
