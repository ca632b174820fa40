namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

/// <summary>
/// Takes the same fields as a registration.
/// </summary>
public class UpdateUserProductRequest : CreateUserProductRequest
{
}
