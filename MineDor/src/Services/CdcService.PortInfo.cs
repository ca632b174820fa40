using System.IO.Ports;
using System.Management;

namespace MineDor.Services
{
    public partial class CdcService
    {
        /// <summary>
        /// Off Windows, the folder of named serial links that udev keeps (/dev/serial/by-id), or the
        /// one MINEDOR_SERIAL_BY_ID names (the stand-in bootloader puts its pty's link there).
        /// </summary>
        private static string SerialByIdFolder =>
            Environment.GetEnvironmentVariable("MINEDOR_SERIAL_BY_ID") is { Length: > 0 } folder ? folder : "/dev/serial/by-id";

        /// <summary>
        /// The system's serial ports and, off Windows, the links in the by-id folder, which
        /// SerialPort.GetPortNames leaves out.
        /// </summary>
        public static string[] GetPortNames()
        {
            var ports = SerialPort.GetPortNames();
            if (OperatingSystem.IsWindows() || !Directory.Exists(SerialByIdFolder)) return ports;
            return ports.Concat(Directory.GetFileSystemEntries(SerialByIdFolder).Order()).ToArray();
        }

        /// <summary>
        /// A pseudo-terminal (the stand-in bootloader's port) has no modem lines, so DTR and RTS can't be set on it.
        /// </summary>
        public static bool HasModemLines(string portName) =>
            OperatingSystem.IsWindows() || !(new FileInfo(portName).ResolveLinkTarget(true)?.FullName ?? portName).StartsWith("/dev/pts/");

        /// <summary>
        /// The serial port's PnP device ID and description (WMI) on Windows; off Windows the name of
        /// its by-id link (udev names it after the USB vendor, product and interface); null where
        /// there is none.
        /// </summary>
        private string GetSerialPortDeviceInfo(string portName)
        {
            if (!OperatingSystem.IsWindows())
                return Path.GetDirectoryName(portName) == Path.TrimEndingDirectorySeparator(SerialByIdFolder) ? Path.GetFileName(portName) : null;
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
