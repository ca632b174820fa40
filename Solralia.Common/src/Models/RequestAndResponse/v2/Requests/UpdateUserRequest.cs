/*
 * Input model for editing a user. It has the same fields as the create request but marks fewer of
 * them Required and has no labels on the address and Rtbf date fields. It also adds DateModified,
 * which is filled in when the object is built.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

public class UpdateUserRequest
{
    [Required]
    [Display(Name = "Auth0 User ID")]
    public string? Auth0UserId { get; set; }

    [Display(Name = "Magento User ID")]
    public string? MagentoUserId { get; set; }

    [Display(Name = "Zendesk User ID")]
    public string? ZendeskUserId { get; set; }

    [Display(Name = "Rtbf Requested")]
    public bool RtbfRequested { get; set; }
    
    public DateTimeOffset? RtbfRequestDate { get; set; }
    
    public string? RtbfRequestId { get; set; }
    
    [Required]
    public int LocaleId { get; set; }
    
    [Required]
    [DisplayName("First Name")]
    public string? FirstName { get; set; }

    [Required]
    [DisplayName("Last Name")]
    public string? LastName { get; set; }

    /// <summary>
    /// Same pattern as the create request; for example, user@host fails because the domain needs a
    /// dot before a final part of two or more word characters.
    /// </summary>
    [Required]
    [RegularExpression(@"^[\w\-\.+]+@([\w-]+\.)+[\w-]{2,}$", ErrorMessage = "Please provide a valid Email Address.")]
    [DisplayName("Email Address")]
    public string? Email { get; set; }
    
    public string? AddressLine1 { get; set; }
    
    public string? AddressLine2 { get; set; }
    
    public string? City { get; set; }
    
    public string? StateOrRegion { get; set; }
    
    public string? PostalCode { get; set; }

    [DisplayName("Phone Number")]
    public string? PhoneNumber { get; set; }
    
    [DisplayName("Country")]
    public string? Country { get; set; }
    
    public bool OptInToComms { get; set; }
    
    /// <summary>
    /// Built from the local clock, so the offset is the server's time zone, unlike the UTC defaults
    /// on the entities. A deserializer that sets this property overwrites it, and an explicit null
    /// clears it.
    /// </summary>
    public DateTimeOffset? DateModified { get; set; } = new DateTimeOffset(DateTime.Now);
}
