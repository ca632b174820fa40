namespace Solralia.Common.Models.RequestAndResponse.v2.Requests;

/// <summary>
/// Registers a product to a user; the fields a client app sends.
/// </summary>
public class CreateUserProductRequest
{
    public int UserId { get; set; }
    public int ProductId { get; set; }
    public string? MacAddress { get; set; }
    public string? SerialNumber { get; set; }
    public string? PurchaseStore { get; set; }
    public int RegisteredOnDeviceOsId { get; set; }
    public DateTimeOffset LastCheckedForFirmwareUpdates { get; set; }
    public string? LastDetectedPrimaryFirmwareVersion { get; set; }
}
