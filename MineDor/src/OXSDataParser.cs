/*
 * Decodes a fixed-layout byte buffer into an OXSData record of firmware versions, model, headrest
 * state, battery, charging state and serial number. Parse reads fixed offsets 9 through 23 and
 * passes the model and charging bytes to lookup helpers, which return fallback text for unlisted
 * codes.
 */
using System;
using System.Linq;

public class OXSDataParser
{
    public class OXSData
    {
        public string FirmwareSPA { get; set; }
        public string FirmwareEP { get; set; }
        public string FirmwareBT { get; set; }
        public string FirmwareBP { get; set; }
        public string FirmwareHeadrest { get; set; }
        public string DeviceModel { get; set; }
        public bool HeadrestConnected { get; set; }
        public int BatteryPercentage { get; set; }
        public string ChargingStatus { get; set; }
        public string SerialNumber { get; set; }
    }

    public static OXSData Parse(byte[] data)
    {
        // Bytes 0-8 are never read; the check covers indices up to 23.
        if (data == null || data.Length < 24)
        {
            throw new ArgumentException("Invalid data length.");
        }

        // Each firmware byte becomes "v" plus its decimal value, so 3 gives "v3". Only a headrest
        // byte of exactly 1 counts as connected. The battery byte is copied unclamped (0 to 255).
        // Bytes 18 to 23 become twelve uppercase hex digits.
        return new OXSData
        {
            FirmwareSPA = "v" + data[9].ToString(),
            FirmwareEP = "v" + data[10].ToString(),
            FirmwareBT = "v" + data[11].ToString(),
            FirmwareBP = "v" + data[12].ToString(),
            FirmwareHeadrest = "v" + data[13].ToString(),  // Byte 13 for Headrest firmware
            DeviceModel = GetDeviceModel(data[14]),
            HeadrestConnected = (data[15] == 1),
            BatteryPercentage = data[16],
            ChargingStatus = GetChargingStatus(data[17]),
            SerialNumber = BitConverter.ToString(data.Skip(18).Take(6).ToArray()).Replace("-", "")
        };
    }

    private static string GetDeviceModel(byte model)
    {
        switch (model)
        {
            case 0: return "OXS G1";
            case 1: return "OXS G1P";
            default: return "Unknown Model";
        }
    }

    private static string GetChargingStatus(byte status)
    {
        switch (status)
        {
            case 0: return "Not Charging";
            case 1: return "Charging";
            // The full-charge code is 16, not 2.
            case 16: return "Fully Charged";
            default: return "Unknown Status";
        }
    }
}
