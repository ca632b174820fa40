/*
 * Holds an integer error code and a message text under snake_case property names.
 */
namespace Solralia.Common.Models.Api;
public class ApiFailureResponse
{
    public int error_code { get; set; }
    public string error_message { get; set; }
}
