/*
 * Plain data carrier for a device registration: it ties a user, MAC address and serial number to a
 * product, store, OS id and firmware-check details. Its strings default to empty.
 */
namespace MineDor.Models;

public class DeviceRegistrationRequest
{
    public int UserId { get; set; }
      
    public string MacAddress { get; set; } = string.Empty;

    public string SerialNumber { get; set; } = string.Empty;

    public int ProductId { get; set; }

    public string PurchaseStore { get; set; } = string.Empty;

    public int RegisteredOnDeviceOsId { get; set; }

    public DateTimeOffset LastCheckedForFirmwareUpdates { get; set; }

    public string LastDetectedPrimaryFirmwareVersion { get; set; } = string.Empty;
}
