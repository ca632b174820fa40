/*
 * Carries one firmware version string, MCU, which defaults to zeros.
 */
namespace MineDor.Models;

public class FirmwareUpdateRequest
{
    public string MCU { get; set; } = "00.00.00";
}
