/*
 * Holds a user's account record. It has a required external identity id, optional ids for other
 * services, the Rtbf request flag, date and id, and a required locale id. It also holds name,
 * email, phone, postal address, a communications opt-in flag and creation and modification times.
 * FirstName, LastName and Email carry the PrivateData attribute.
 */
using Solralia.Common.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class UserModel
{
    public int Id { get; set; }

    [Required]
    public string Auth0UserId { get; set; }

    public string MagentoUserId { get; set; }
    public string ZendeskUserId { get; set; }
    public bool RtbfRequested { get; set; }

    public DateTimeOffset? RtbfRequestDate { get; set; }
    public string RtbfRequestId { get; set; }

    /// <summary>
    /// Because an int cannot be null, [Required] accepts a default LocaleId of 0.
    /// </summary>
    [Required]
    public int LocaleId { get; set; }

    [PrivateData]
    public string FirstName { get; set; }

    [PrivateData]
    public string LastName { get; set; }

    /// <summary>
    /// [Required] rejects a null, empty or whitespace-only email during validation.
    /// </summary>
    [PrivateData]
    [Required]
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string City { get; set; }
    public string StateOrRegion { get; set; }
    public string Country { get; set; }
    public string PostalCode { get; set; }
    public bool OptInToComms { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    public DateTimeOffset? DateModified { get; set; }
}
