/*
 * Holds the description and locale code for creating a locale.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests
{
    public class CreateLocaleRequest
    {
        public string Description { get; set; }
        public string LocaleCode { get; set; }
    }
}
