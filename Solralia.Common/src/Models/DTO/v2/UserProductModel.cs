/*
 * Records one product a user owns, by user and product id. It holds the device's MAC address and
 * serial number, the last primary firmware version seen and when updates were last checked. It
 * also holds the purchase store, locale and order number, the OS id at registration, and
 * timestamps. Display attributes give labels for several fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class UserProductModel
{
    public int Id { get; set; }

    [Required]
    public int UserId { get; set; }
    [Required]
    public int ProductId { get; set; }

    /// <summary>
    /// The whole value must be six hex pairs joined by hyphens, as in AA-BB-CC-DD-EE-FF, or three
    /// groups of four hex digits joined by dots, as in AABB.CCDD.EEFF. A colon-separated form fails
    /// this check.
    /// </summary>
    [Required]
    [RegularExpression(@"(([0-9A-Fa-f]{2}[-]){5}[0-9A-Fa-f]{2})|(([0-9A-Fa-f]{4}\.){2}[0-9A-Fa-f]{4})", ErrorMessage = "MAC Address must be in the correct format.")]
    public string MacAddress { get; set; }

    [Required]
    public string SerialNumber { get; set; }
    public string? LastDetectedPrimaryFirmwareVersion { get; set; }
    public DateTimeOffset? LastCheckedForFirmwareUpdates { get; set; }

    [Display(Name = "Store")]
    public string PurchaseStore { get; set; }

    /// <summary>
    /// Because the type is nullable, [Required] rejects a missing locale here, unlike on the plain
    /// int ids.
    /// </summary>
    [Required]
    [Display(Name = "Locale")]
    public int? PurchaseLocaleId { get; set; }
    public int RegisteredOnDeviceOsId { get; set; }

    [Display(Name = "Order #")]
    public string SolraliaOrderId { get; set; }

    [Display(Name = "Created")]
    public DateTimeOffset DateCreated { get; set; }

    [Display(Name = "Modified")]
    public DateTimeOffset? DateModified { get; set; }
}
