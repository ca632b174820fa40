/*
 * Input model for creating a user, validated through DataAnnotations. It carries links to external
 * accounts, the Rtbf fields, locale, name, email, address, phone and the communications opt-in.
 * DisplayName supplies the labels used in forms and messages.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

public class CreateUserRequest
{
    [Required]
    [DisplayName("Auth0 User ID")]
    public string? Auth0UserId { get; set; }
    
    [DisplayName("Magento User ID")]
    public string? MagentoUserId { get; set; }
    
    [DisplayName("Zendesk User ID")]
    public string? ZendeskUserId { get; set; }

    /// <summary>
    /// A bool always holds true or false, so Required adds no check here and an omitted value stays
    /// false; the same holds for OptInToComms.
    /// </summary>
    [Required]
    [DisplayName("Rtbf Requested?")]
    public bool RtbfRequested { get; set; }
    
    [DisplayName("Rtbf Requested Date")]
    public DateTimeOffset? RtbfRequestDate { get; set; }
    
    [DisplayName("Rtbf Request Id")]
    public string? RtbfRequestId { get; set; }
    
    /// <summary>
    /// As an int, an omitted LocaleId is 0 rather than null and still satisfies Required.
    /// </summary>
    [Required]
    [DisplayName("Locale")]
    public int LocaleId { get; set; }

    [Required]
    [DisplayName("First Name")]
    public string? FirstName { get; set; }

    [Required]
    [DisplayName("Last Name")]
    public string? LastName { get; set; }
    
    [Required]
    [RegularExpression(@"^[\w\-\.+]+@([\w-]+\.)+[\w-]{2,}$", ErrorMessage = "Please provide a valid Email Address.")]
    [DisplayName("Email Address")]
    public string? Email { get; set; }
    
    [DisplayName("Address Line 1")]
    public string? AddressLine1 { get; set; }
    
    [DisplayName("Address Line 2")]
    public string? AddressLine2 { get; set; }
    
    public string? City { get; set; }
    
    [DisplayName("State or Region")]
    public string? StateOrRegion { get; set; }
    
    [DisplayName("Postal Code")]
    public string? PostalCode { get; set; }
    
    [DisplayName("Phone Number")]
    public string? PhoneNumber { get; set; }
    
    [DisplayName("Country")]
    public string? Country { get; set; }

    [Required]
    [DisplayName("Opt-in to Communications?")]
    public bool OptInToComms { get; set; }
}
