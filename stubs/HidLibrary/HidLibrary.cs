// Stand-in for the HidLibrary package, which is not served: only the members MineDor calls,
// handing real devices on to HidSharp. With no device attached, Enumerate returns none. When the
// MINEDOR_SPEAKER setting names an address (e.g. 127.0.0.1:47070), the stand-in speaker served
// there (stubs/MineDorSpeaker) is listed too, while it is plugged in. GetInputReport, SetFeature
// and GetFeature do off Windows what MineDor does with hid.dll on Windows.
using System.Net.Sockets;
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
    bool GetInputReport(byte[] buffer);
    bool SetFeature(byte[] buffer);
    bool GetFeature(byte[] buffer);
}

public static class HidDevices
{
    public static IEnumerable<IHidDevice> Enumerate()
    {
        var devices = DeviceList.Local.GetHidDevices().Select(d => (IHidDevice)new HidSharpDevice(d)).ToList();
        if (Environment.GetEnvironmentVariable("MINEDOR_SPEAKER") is { Length: > 0 } address && SpeakerDevice.Find(address) is { } speaker)
            devices.Add(speaker);
        return devices;
    }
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

    /// <summary>HidSharp has no GET_REPORT(Input): the next input report the device sends.</summary>
    public bool GetInputReport(byte[] buffer) => Try(s =>
    {
        s.ReadTimeout = 1000;
        s.Read(buffer, 0, buffer.Length);
    });

    public bool SetFeature(byte[] buffer) => Try(s => s.SetFeature(buffer));

    public bool GetFeature(byte[] buffer) => Try(s => s.GetFeature(buffer));

    bool Try(Action<HidStream> action)
    {
        OpenDevice(DeviceMode.Overlapped, DeviceMode.Overlapped, ShareMode.ShareRead | ShareMode.ShareWrite);
        if (_stream == null) return false;
        try
        {
            action(_stream);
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

/// <summary>
/// The stand-in speaker (stubs/MineDorSpeaker) on its TCP address: one text line a request, report
/// bytes as hex. A handle belongs to one plug-in, as a real one does: after an unplug it fails for good.
/// </summary>
public sealed class SpeakerDevice : IHidDevice
{
    private readonly string _address;
    private readonly int _generation;
    private readonly object _gate = new();
    private TcpClient? _client;
    private StreamReader? _reader;
    private StreamWriter? _writer;

    private SpeakerDevice(string address, string[] info)
    {
        _address = address;
        _generation = int.Parse(info[1]);
        DevicePath = $"speaker://{address}/{_generation}";
        Attributes = new() { VendorId = Convert.ToInt32(info[2], 16), ProductId = Convert.ToInt32(info[3], 16) };
        Capabilities = new() { InputReportByteLength = short.Parse(info[4]), OutputReportByteLength = short.Parse(info[5]), FeatureReportByteLength = short.Parse(info[6]) };
    }

    /// <summary>The speaker served at the address, or null when none answers or it is unplugged.</summary>
    public static SpeakerDevice? Find(string address)
    {
        try
        {
            var probe = new SpeakerDevice(address, ["DEVICE", "0", "0", "0", "0", "0", "0"]);
            var info = probe.Request("INFO")?.Split(' ');
            probe.Dispose();
            return info is ["DEVICE", ..] ? new SpeakerDevice(address, info) : null;
        }
        catch (Exception) { return null; }
    }

    public string DevicePath { get; }
    public HidDeviceAttributes Attributes { get; }
    public HidDeviceCapabilities Capabilities { get; }
    public bool IsOpen => _client != null;
    public bool IsConnected => Find(_address)?.DevicePath == DevicePath;
    public bool MonitorDeviceEvents { get; set; }

    public void OpenDevice(DeviceMode readMode, DeviceMode writeMode, ShareMode shareMode)
    {
        lock (_gate)
        {
            if (_client != null) return;
            var client = new TcpClient();
            try
            {
                // A speaker that is gone refuses or closes at once; the waits are only room for a
                // loaded machine, where a shorter one would show the speaker unplugged.
                var endPoint = System.Net.IPEndPoint.Parse(_address);
                if (!client.ConnectAsync(endPoint).Wait(30000)) throw new TimeoutException();
                var stream = client.GetStream();
                stream.ReadTimeout = stream.WriteTimeout = 30000;
                (_client, _reader, _writer) = (client, new StreamReader(stream), new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" });
            }
            catch (Exception) { client.Dispose(); }
        }
    }

    public HidReport CreateReport() => new(Capabilities.OutputReportByteLength);

    public bool WriteReport(HidReport report, int timeout) => Write([report.ReportId, .. report.Data], timeout);

    public bool Write(byte[] data) => Write(data, Timeout.Infinite);

    public bool Write(byte[] data, int timeout)
    {
        var report = new byte[Math.Max(data.Length, Capabilities.OutputReportByteLength)];
        data.CopyTo(report, 0);
        return Request($"WRITE {_generation} {Convert.ToHexString(report)}") == "OK";
    }

    public bool GetInputReport(byte[] buffer) => Fill(Request($"INPUT {_generation}"), buffer);

    public bool SetFeature(byte[] buffer) => Request($"SETFEATURE {_generation} {Convert.ToHexString(buffer)}") == "OK";

    public bool GetFeature(byte[] buffer) => Fill(Request($"GETFEATURE {_generation} {Convert.ToHexString(buffer)}"), buffer);

    private static bool Fill(string? reply, byte[] buffer)
    {
        if (reply == null || reply.StartsWith("ERR")) return false;
        var bytes = Convert.FromHexString(reply);
        Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length));
        return true;
    }

    /// <summary>One request line and its reply; null when the speaker cannot be reached.</summary>
    private string? Request(string line)
    {
        OpenDevice(DeviceMode.Overlapped, DeviceMode.Overlapped, ShareMode.ShareRead | ShareMode.ShareWrite);
        lock (_gate)
        {
            try
            {
                _writer!.WriteLine(line);
                return _reader!.ReadLine() ?? throw new IOException("closed");
            }
            catch (Exception)
            {
                Dispose();
                return null;
            }
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _client?.Dispose();
            (_client, _reader, _writer) = (null, null, null);
        }
    }
}
