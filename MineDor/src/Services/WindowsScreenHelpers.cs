/*
 * Reads the primary display's current refresh rate through user32's EnumDisplaySettings. It falls
 * back to 60 Hz when not on Windows, when the call fails, or when the reported rate is 0 or 1.
 */
using System.Runtime.InteropServices;

namespace MineDor.Services;

/// <summary>The display's refresh rate: the primary display's on Windows, 60 Hz elsewhere.</summary>
public static class WindowsScreenHelpers
{
    /// <summary>
    /// The fields are laid out in sequence with Unicode strings so that they match the
    /// wide-character display mode structure the native call fills in, so their order and sizes
    /// must not change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DevMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
        public ushort dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
        public uint dmFields;
        public int dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
        public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
        public ushort dmLogPixels;
        public uint dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
        public uint dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplaySettings(string? deviceName, int modeNum, ref DevMode devMode);

    /// <summary>
    /// Passing -1 as the mode number asks for the mode currently in use rather than for an entry in
    /// the list of supported modes.
    /// </summary>
    private const int EnumCurrentSettings = -1;
    private const int DefaultRefreshRate = 60;

    public static int GetRefreshRate()
    {
        if (!OperatingSystem.IsWindows()) return DefaultRefreshRate;
        // dmSize must hold the structure's size before the call, because Windows reads it to know
        // how much of the structure it may fill.
        var mode = new DevMode { dmSize = (ushort)Marshal.SizeOf<DevMode>() };
        // A frequency of 0 or 1 stands for the hardware default rather than a rate in Hz, so those
        // values also fall back to 60.
        return EnumDisplaySettings(null, EnumCurrentSettings, ref mode) && mode.dmDisplayFrequency > 1
            ? (int)mode.dmDisplayFrequency
            : DefaultRefreshRate;
    }
}
