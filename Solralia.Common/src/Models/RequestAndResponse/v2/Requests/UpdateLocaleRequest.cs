/*
 * Partial locale edit; both fields are nullable strings with no validation attributes.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

public class UpdateLocaleRequest
{
    public string? Description { get; set; }
    
    public string? LocaleCode { get; set; }
}
