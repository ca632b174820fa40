using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

/// <summary>
/// Email wrapped in double quotes.
/// </summary>
public class UserEmailParameter
{
    /// <summary>
    /// The pattern requires the literal quote characters at both ends, so an unquoted address
    /// fails.
    /// </summary>
    [RegularExpression(@"^[""][\w\-\.+]+@([\w-]+\.)+[\w-]{2,}[""]$", ErrorMessage = "Email address must be in the correct format.")]
    public string? Email { get; set; }
}
