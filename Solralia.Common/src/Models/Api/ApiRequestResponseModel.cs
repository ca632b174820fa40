/*
 * Wraps a typed Response payload together with a status code, a success flag and an error message.
 */
namespace Solralia.Common.Models.Api;

public class ApiRequestResponseModel<T>
{
    public int StatusCode { get; set; }
    public bool Success { get; set; }
    public string ErrorMessage { get; set; }

    public T Response { get; set; }
}
