// Stand-in for the HidLibrary package, which is not served: only the members MineDor calls,
// handing real devices on to HidSharp. With no device attached, Enumerate returns none.
using HidSharp;

namespace HidLibrary;

public enum DeviceMode { NonOverlapped = 0, Overlapped = 1 }

[Flags]
public enum ShareMode { Exclusive = 0, ShareRead = 1, ShareWrite = 2 }

public class HidDeviceAttributes
{
    public int VendorId { get; init; }
    public int ProductId { get; init; }
}

public class HidDeviceCapabilities
{
    public short InputReportByteLength { get; init; }
    public short OutputReportByteLength { get; init; }
    public short FeatureReportByteLength { get; init; }
}

public class HidReport
{
    public HidReport(int reportSize) => Data = new byte[Math.Max(0, reportSize - 1)];
    public byte ReportId { get; set; }
    public byte[] Data { get; set; }
}

public interface IHidDevice : IDisposable
{
    string DevicePath { get; }
    HidDeviceAttributes Attributes { get; }
    HidDeviceCapabilities Capabilities { get; }
    bool IsOpen { get; }
    bool IsConnected { get; }
    bool MonitorDeviceEvents { get; set; }
    void OpenDevice(DeviceMode readMode, DeviceMode writeMode, ShareMode shareMode);
    HidReport CreateReport();
    bool WriteReport(HidReport report, int timeout);
    bool Write(byte[] data);
    bool Write(byte[] data, int timeout);
}

public static class HidDevices
{
    public static IEnumerable<IHidDevice> Enumerate() =>
        DeviceList.Local.GetHidDevices().Select(d => (IHidDevice)new HidSharpDevice(d)).ToList();
}

/// <summary>A HID device reached through HidSharp.</summary>
public sealed class HidSharpDevice(HidSharp.HidDevice device) : IHidDevice
{
    private HidStream? _stream;

    public string DevicePath => device.DevicePath;
    public HidDeviceAttributes Attributes { get; } = new() { VendorId = device.VendorID, ProductId = device.ProductID };
    public HidDeviceCapabilities Capabilities { get; } = new()
    {
        InputReportByteLength = (short)device.GetMaxInputReportLength(),
        OutputReportByteLength = (short)device.GetMaxOutputReportLength(),
        FeatureReportByteLength = (short)device.GetMaxFeatureReportLength()
    };
    public bool IsOpen => _stream != null;
    public bool IsConnected => DeviceList.Local.GetHidDevices().Any(d => d.DevicePath == DevicePath);
    public bool MonitorDeviceEvents { get; set; }

    public void OpenDevice(DeviceMode readMode, DeviceMode writeMode, ShareMode shareMode)
    {
        if (_stream == null && device.TryOpen(out var stream)) _stream = stream;
    }

    public HidReport CreateReport() => new(Capabilities.OutputReportByteLength);

    public bool WriteReport(HidReport report, int timeout) => Write([report.ReportId, .. report.Data], timeout);

    public bool Write(byte[] data) => Write(data, Timeout.Infinite);

    public bool Write(byte[] data, int timeout)
    {
        OpenDevice(DeviceMode.Overlapped, DeviceMode.Overlapped, ShareMode.ShareRead | ShareMode.ShareWrite);
        if (_stream == null) return false;
        try
        {
            _stream.WriteTimeout = timeout;
            var report = new byte[Math.Max(data.Length, device.GetMaxOutputReportLength())];
            data.CopyTo(report, 0);
            _stream.Write(report);
            return true;
        }
        catch (Exception) { return false; }
    }

    public void Dispose()
    {
        _stream?.Dispose();
        _stream = null;
    }
}
