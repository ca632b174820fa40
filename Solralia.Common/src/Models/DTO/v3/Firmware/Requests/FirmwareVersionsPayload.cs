/*
 * Carries a version string for each of six firmware components; FirmwareVersionsPayloadV2 inherits
 * all six and adds Tx and Rx.
 */
namespace Solralia.Common.Models.DTO.v3.Firmware.Requests;
public class FirmwareVersionsPayload
{
    public String Bluetooth { get; set; }
    public String SecondaryBootloader { get; set; }
    public String DSP { get; set; }
    public String MCU { get; set; }
    public String Surround { get; set; }
    public string HDMI { get; set; }

}

/// <summary>
/// Inherits the six base component versions, so it can be used wherever a FirmwareVersionsPayload
/// is expected.
/// </summary>
public class FirmwareVersionsPayloadV2 : FirmwareVersionsPayload
{
    public String Tx { get; set; }
    public String Rx { get; set; }
}
