/*
 * Holds the name and default locale ID for creating a PacBrand.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests
{
    public class CreatePacBrandRequest
    {
        public string Name { get; set; }
        public int DefaultLocaleId { get; set; }
    }
}
