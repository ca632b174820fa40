/*
 * Brand edit input; DefaultLocaleId is a plain int, so omitting it yields 0.
 */
namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

public class UpdatePacBrandRequest
{
    public string? Name { get; set; }
    
    public int DefaultLocaleId { get; set; }
}
