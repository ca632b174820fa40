/*
 * Product edit input holding the same editable fields as the Product entity, including its Deleted
 * flag, with no validation attributes.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

public class UpdateProductRequest
{
    public int PacBrandId { get; set; }
    
    public string? ModelIdentifier { get; set; }
    
    public string? Name { get; set; }
    
    public int ProductTypeId { get; set; }
    
    public bool Deleted { get; set; }
}
