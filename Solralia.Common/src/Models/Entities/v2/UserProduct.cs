/*
 * One registered unit of a product belonging to a user, identified by MAC address and serial
 * number. It records the last seen primary firmware version and check time, purchase store and
 * locale, order id and registration OS. Its ticket, rollout and telemetry collections start empty.
 */
#nullable disable

namespace Solralia.Common.Models.Entities.v2;

public partial class UserProduct
{
    public UserProduct()
    {
        CustomerSupportTickets = new HashSet<CustomerSupportTicket>();
        PhasedRolloutProducts = new HashSet<PhasedRolloutProduct>();
        Telemetries = new HashSet<Telemetry>();
    }

    public int Id { get; set; }
    public int UserId { get; set; }
    public int ProductId { get; set; }
    public string MacAddress { get; set; }
    public string SerialNumber { get; set; }
    public string LastDetectedPrimaryFirmwareVersion { get; set; }
    public DateTimeOffset? LastCheckedForFirmwareUpdates { get; set; }
    public string PurchaseStore { get; set; }
    /// <summary>
    /// Optional foreign key: null leaves PurchaseLocale unset, and RegisteredOnDeviceOsId below
    /// works the same way for RegisteredOnDeviceOs.
    /// </summary>
    public int? PurchaseLocaleId { get; set; }
    public int? RegisteredOnDeviceOsId { get; set; }
    public string SolraliaOrderId { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    public DateTimeOffset? DateModified { get; set; }

    public virtual Product Product { get; set; }
    public virtual Locale PurchaseLocale { get; set; }
    public virtual OperatingSystem RegisteredOnDeviceOs { get; set; }
    public virtual ICollection<CustomerSupportTicket> CustomerSupportTickets { get; set; }
    public virtual ICollection<PhasedRolloutProduct> PhasedRolloutProducts { get; set; }
    public virtual ICollection<Telemetry> Telemetries { get; set; }
}
