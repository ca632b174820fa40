/*
 * Holds the brand, model identifier, name, product type and deleted flag for a new product, plus
 * an Id.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests
{
    public class CreateProductRequest
    {
        public int Id { get; set; }
        public int PacBrandId { get; set; }
        public string ModelIdentifier { get; set; }
        public string Name { get; set; }
        public int ProductTypeId { get; set; }
        public bool Deleted { get; set; }
    }
}
