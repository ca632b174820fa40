using System.Management;

namespace MineDor.Services
{
    public partial class CdcService
    {
        /// <summary>
        /// The serial port's PnP device ID and description (WMI) on Windows; null where there is none.
        /// </summary>
        private string GetSerialPortDeviceInfo(string portName)
        {
            if (!OperatingSystem.IsWindows()) return null;
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    $"SELECT PNPDeviceID, Description FROM Win32_PnPEntity WHERE Name LIKE '%({portName})%'");
                foreach (var device in searcher.Get())
                    return $"{device["PNPDeviceID"]} {device["Description"]}";
            }
            catch (Exception ex)
            {
                _loggingService?.LogError($"[CdcService] WMI query for {portName} failed", ex);
            }
            return null;
        }
    }
}
