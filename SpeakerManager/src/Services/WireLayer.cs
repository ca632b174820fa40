/*
 * The device wire layer the part names but did not hold: the payload contract, the frame, the
 * byte converter, the shared audio-data and audio-processing services, the multicast client, COBS,
 * the USB watcher and the event argument types. The frame, the parameter packet and the discovery
 * exchange are defined here once; the stand-in device (stubs/SpeakerManagerDevice) uses them too.
 */
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Avalonia.Threading;
using SpeakerManager.ViewModels;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.Services
{
    /// <summary>A value carried in a frame. Its bytes are those of DataConverter.ToBytes.</summary>
    public interface IPayload
    {
        public byte[] DataToBytes() => DataConverter.ToBytes(this);
    }

    public class DataPacketHeader
    {
        public byte[] UID = new byte[6];
        public byte OperatingCmd;
        public ushort PayloadLength;
    }

    /// <summary>One frame: UID (6 bytes), command (1), payload length (2, little-endian), payload.</summary>
    public class DataPacket
    {
        public const int HeaderSize = 9;
        public DataPacketHeader Header { get; } = new DataPacketHeader();
        public byte[] Payload { get; set; } = [];

        public DataPacket() { }

        public DataPacket(DspControlType cmd)
        {
            Header.OperatingCmd = (byte)cmd;
        }

        public DataPacket(DspControlType cmd, IPayload payload) : this(cmd)
        {
            Payload = payload == null ? [] : DataConverter.ToBytes(payload);
            Header.PayloadLength = (ushort)Payload.Length;
        }
    }

    public static class DataConverter
    {
        public static byte[] ToBytes(object value)
        {
            switch (value)
            {
                case DataPacket packet:
                    var data = new byte[DataPacket.HeaderSize + packet.Payload.Length];
                    Array.Copy(packet.Header.UID, 0, data, 0, Math.Min(6, packet.Header.UID.Length));
                    data[6] = packet.Header.OperatingCmd;
                    BitConverter.GetBytes((ushort)packet.Payload.Length).CopyTo(data, 7);
                    packet.Payload.CopyTo(data, DataPacket.HeaderSize);
                    return data;
                case IStruct structure:
                    return structure.ToBytes();
                default:
                    int size = Marshal.SizeOf(value);
                    var bytes = new byte[size];
                    IntPtr ptr = Marshal.AllocHGlobal(size);
                    try
                    {
                        Marshal.StructureToPtr(value, ptr, false);
                        Marshal.Copy(ptr, bytes, 0, size);
                    }
                    finally { Marshal.FreeHGlobal(ptr); }
                    return bytes;
            }
        }

        public static T ToStruct<T>(byte[] data)
        {
            int position = 0;
            return ToStruct<T>(data, ref position);
        }

        public static T ToStruct<T>(byte[] data, ref int position) => (T)ToStruct(data, typeof(T), ref position);

        public static object ToStruct(byte[] data, Type type)
        {
            int position = 0;
            return ToStruct(data, type, ref position);
        }

        private static object ToStruct(byte[] data, Type type, ref int position)
        {
            if (typeof(IStruct).IsAssignableFrom(type))
            {
                var value = (IStruct)Activator.CreateInstance(type);
                value.FromBytes(data, ref position);
                return value;
            }
            int size = Marshal.SizeOf(type);
            var buffer = new byte[size];
            Array.Copy(data, position, buffer, 0, Math.Min(size, data.Length - position));
            position += size;
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(buffer, 0, ptr, size);
                return Marshal.PtrToStructure(ptr, type);
            }
            finally { Marshal.FreeHGlobal(ptr); }
        }
    }

    /// <summary>Shared service for network devices: discovery and frame (de)coding.</summary>
    public class AudioDataService
    {
        public static AudioDataService Instance { get; } = new AudioDataService();

        /// <summary>Channels per block code: an algorithm index is type * MaxChn + channel.</summary>
        public int MaxChn { get; } = 64;

        public event EventHandler<AudioDataEventArgs> OnDeviceDiscovered;

        private Thread _discoveryThread;

        /// <summary>Starts discovery: a device-info query goes out through the multicast client every second.</summary>
        public void Start()
        {
            if (_discoveryThread != null)
                return;
            _discoveryThread = new Thread(() =>
            {
                var query = DataConverter.ToBytes(new DataPacket(DspControlType.DeviceInfoQueryCmd));
                while (true)
                {
                    UDP.Send(query);
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true, Name = "DiscoveryThread" };
            _discoveryThread.Start();
        }

        /// <summary>A device's answer to the discovery query raises OnDeviceDiscovered with its info.</summary>
        public void ProcessDiscoveryReply(byte[] data)
        {
            var packet = BytesToDataPacket(data);
            if (packet.Header.OperatingCmd == (byte)DspControlType.DeviceInfoAnswerCmd && packet.Payload.Length >= Marshal.SizeOf<DeviceInfoPayload>())
                OnDeviceDiscovered?.Invoke(this, new AudioDataEventArgs(BitConverter.ToString(packet.Header.UID).Replace("-", ""), DataConverter.ToStruct<DeviceInfoPayload>(packet.Payload)));
        }

        /// <summary>A frame shorter than its header gets no command; bytes past the payload length are left out.</summary>
        public DataPacket BytesToDataPacket(byte[] data)
        {
            var packet = new DataPacket();
            if (data.Length < DataPacket.HeaderSize)
            {
                packet.Header.OperatingCmd = byte.MaxValue;
                return packet;
            }
            Array.Copy(data, 0, packet.Header.UID, 0, 6);
            packet.Header.OperatingCmd = data[6];
            packet.Header.PayloadLength = BitConverter.ToUInt16(data, 7);
            packet.Payload = data.Skip(DataPacket.HeaderSize).Take(packet.Header.PayloadLength).ToArray();
            return packet;
        }

        public DSPPayloadHead ParseAlgorithmTypeIndex(ushort algorithmTypeIndex)
        {
            var type = (DspParamType)(algorithmTypeIndex / MaxChn);
            int chn = algorithmTypeIndex % MaxChn;
            return new DSPPayloadHead(type, chn, type < DspParamType.OutputDelay || type == DspParamType.InputSignalSource ? ChannelViewModelType.Input : ChannelViewModelType.Output, type.ToString());
        }

        public DataPacket DSPParameterToDataPacket(IDSPParameter parameter) =>
            new DataPacket(DspControlType.DSPAudioModuleParamCmd, ToDspParamPacket(parameter, Convert.ToInt32(parameter.DSPValue)));

        /// <summary>
        /// One parameter on the wire. ItemSize 1: channel, item, {value}. ItemSize 2 (a section, index
        /// chn*100+section, item (n+1)*100+section): channel, n+1, {section, value}. ItemSize 3 (a mixer
        /// cell, index in*100+out): input, item, {in, out, value}.
        /// </summary>
        public DspParamPacket ToDspParamPacket(IDSPParameter parameter, int value)
        {
            var packet = new DspParamPacket();
            int chn = parameter.ItemSize > 1 ? parameter.ChannelIndex / 100 : parameter.ChannelIndex;
            packet.AlgorithmTypeIndex = (ushort)((int)parameter.DspParamType * MaxChn + chn);
            packet.PropertyItem = (byte)(parameter.ItemSize == 2 ? parameter.DspControlItem / 100 : parameter.DspControlItem);
            packet.ItemLength = Math.Max((byte)1, parameter.ItemSize);
            if (parameter.ItemSize == 2)
                packet.ItemValue[0] = parameter.ChannelIndex % 100;
            else if (parameter.ItemSize == 3)
                (packet.ItemValue[0], packet.ItemValue[1]) = (parameter.ChannelIndex / 100, parameter.ChannelIndex % 100);
            packet.ItemValue[packet.ItemLength - 1] = value;
            return packet;
        }

        /// <summary>What names one parameter of a device: index, item and the sub-indices before the value.</summary>
        public static string ParameterKey(DspParamPacket packet) =>
            string.Join(".", new[] { (int)packet.AlgorithmTypeIndex, packet.PropertyItem }.Concat(packet.ItemValue.Take(Math.Clamp(packet.ItemLength - 1, 0, 2))));

        /// <summary>The value a parameter packet carries (its last item value).</summary>
        public static int ParameterValue(DspParamPacket packet) => packet.ItemValue[Math.Clamp(packet.ItemLength - 1, 0, 2)];

        public void DeviceInfoPayloadToDeviceViewModel(DeviceViewModel dvm, DeviceInfoPayload payload)
        {
            dvm.UniqueId = BitConverter.ToString(payload.MAC).Replace("-", "");
            UpdateDeviceViewModel(dvm, payload);
        }

        public void UpdateDeviceViewModel(DeviceViewModel dvm, DeviceInfoPayload payload)
        {
            dvm.Name = System.Text.Encoding.UTF8.GetString(payload.DeviceName).Replace("\0", "");
            dvm.IpAddress = Misc.NetHelper.IPBytesToString(payload.IP);
            // The setting page's device information.
            dvm.Firmware = string.Join(".", payload.ARMVersion ?? []);
            dvm.DspVersion = string.Join(".", payload.DSPVersion ?? []);
            dvm.DeviceID = payload.DeviceId.ToString();
            dvm.RunTime = payload.RunTime.ToString();
            dvm.HealthStatus = System.Text.Encoding.UTF8.GetString(payload.HealthStatus ?? []).Replace("\0", "");
            dvm.DeviceTypeViewModel.ModelName = System.Text.Encoding.UTF8.GetString(payload.ProductModel ?? []).Replace("\0", "");
            // A device that announces Dante channels shows the Dante network settings and sources.
            dvm.IsDante = dvm.DeviceTypeViewModel.IsDante = payload.DanteInputChannelNum + payload.DanteOutputChannelNum > 0;
        }
    }

    /// <summary>
    /// Spectrum of the channel audio a device uploads: the samples of one algorithm index are put in
    /// order by their timestamps, and each FftSize of them give one spectrum (Hann window, FftSharp)
    /// for the views of that index. A file of 16-bit samples is taken as the in-PEQ test data (index 256).
    /// </summary>
    public class AudioProcessService
    {
        public static AudioProcessService Instance { get; } = new AudioProcessService();

        public const int FftSize = 16384;

        public int SampleRate { get; set; } = 48000;

        public event EventHandler<FFTEventArgs> OnFFTCalculated;

        private readonly CircularBuffer<float> _buffer = new CircularBuffer<float>(4 * FftSize);

        public AudioProcessService() =>
            _buffer.OnBufferEnoughNotice += (s, e) => Calculate(_buffer.AlgorithmTypeIndex, _buffer.Read(FftSize));

        public void ProcessBuffs(object buffs)
        {
            if (buffs is UploadChannelAudioDataPayload payload)
                _buffer.Write(payload.AudioData, payload.Timestamp, payload.AlgorithmTypeIndex);
            else if (buffs is byte[] data && data.Length >= 2 * FftSize)
                Calculate(256, ConvertSampleToFloat(data));
        }

        /// <summary>Amplitudes of the first FftSize samples from 20 Hz to 20 kHz.</summary>
        private void Calculate(int algorithmTypeIndex, float[] samples)
        {
            double[] signal = new FftSharp.Windows.Hanning().Apply(samples.Take(FftSize).Select(v => (double)v).ToArray());
            double[] magnitude = FftSharp.FFT.Magnitude(FftSharp.FFT.Forward(signal));
            var results = Enumerable.Range(1, magnitude.Length - 1)
                .Select(i => new FFTResult { Frequency = (double)i * SampleRate / FftSize, Amplitude = (float)magnitude[i] })
                .Where(r => r.Frequency >= 20 && r.Frequency <= 20000).ToList();
            // Raised on the UI thread, where the views draw it; the data thread goes on receiving.
            Dispatcher.UIThread.Post(() => OnFFTCalculated?.Invoke(this, new FFTEventArgs { AlgorithmTypeIndex = algorithmTypeIndex, Results = results }));
        }

        /// <summary>16-bit little-endian samples to floats in [-1, 1).</summary>
        public float[] ConvertSampleToFloat(byte[] data)
        {
            var samples = new float[data.Length / 2];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = BitConverter.ToInt16(data, i * 2) / 32768f;
            return samples;
        }
    }

    /// <summary>
    /// The discovery client shared by all devices, bound to the chosen interface. Queries go to the
    /// multicast group of Net.cs, or to the host that the SPEAKERMANAGER_DISCOVERY setting names;
    /// answers come back to this socket.
    /// </summary>
    public static class UDP
    {
        private static readonly object _lock = new object();
        private static UdpClient _client;

        public static IPEndPoint DiscoveryEndPoint =>
            new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("SPEAKERMANAGER_DISCOVERY") is { Length: > 0 } host ? host : Net.MultiIP), Net.MultiPort);

        public static void Start()
        {
            if (_client == null)
                ResetMulticastUdpClient();
        }

        public static void ResetMulticastUdpClient()
        {
            lock (_lock)
            {
                _client?.Close();
                _client = null;
                var networkInterface = App.MainViewModel?.CurrentNetworkInterface;
                if (networkInterface == null || !IPAddress.TryParse(networkInterface.IpString, out var address))
                    return;
                try
                {
                    _client = new UdpClient(new IPEndPoint(address, 0));
                    _client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, address.GetAddressBytes());
                    _client.BeginReceive(Receive, _client);
                }
                catch (SocketException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        public static void Send(byte[] data)
        {
            lock (_lock)
            {
                try { _client?.Send(data, data.Length, DiscoveryEndPoint); }
                catch (SocketException) { }
            }
        }

        private static void Receive(IAsyncResult result)
        {
            var client = (UdpClient)result.AsyncState;
            IPEndPoint remote = null;
            byte[] data = null;
            try { data = client.EndReceive(result, ref remote); }
            catch (SocketException) { }
            catch (ObjectDisposedException) { return; }
            try { client.BeginReceive(Receive, client); }
            catch (ObjectDisposedException) { return; }
            // A reply that lands while the UI dispatcher shuts down is dropped.
            try { if (data != null) AudioDataService.Instance.ProcessDiscoveryReply(data); }
            catch (OperationCanceledException) { }
        }
    }

    /// <summary>Consistent overhead byte stuffing of USB frames (no zero inside a frame; zeros delimit frames).</summary>
    public static class COBS
    {
        /// <summary>Encodes length bytes; returns the encoded length, writing only what fits in output.</summary>
        public static int cobs_encode(ref byte[] data, int length, ref byte[] output)
        {
            int codeIndex = 0, write = 1;
            byte code = 1;
            for (int read = 0; read < length; read++)
            {
                if (data[read] != 0)
                {
                    Put(output, write++, data[read]);
                    code++;
                }
                if (data[read] == 0 || code == 0xFF)
                {
                    Put(output, codeIndex, code);
                    codeIndex = write++;
                    code = 1;
                }
            }
            Put(output, codeIndex, code);
            return write;
        }

        /// <summary>Decodes up to length bytes (stopping at a zero); returns the decoded length, writing only what fits in output.</summary>
        public static int cobs_decode(ref byte[] data, int length, ref byte[] output)
        {
            int read = 0, write = 0;
            length = Math.Min(length, data.Length);
            while (read < length)
            {
                byte code = data[read++];
                if (code == 0)
                    break;
                for (int i = 1; i < code && read < length; i++)
                    Put(output, write++, data[read++]);
                if (code != 0xFF && read < length)
                    Put(output, write++, 0);
            }
            return write;
        }

        private static void Put(byte[] output, int index, byte value)
        {
            if (index < output.Length)
                output[index] = value;
        }
    }

    public class DeviceChangeEventArgs : EventArgs { }

    /// <summary>Raises DeviceChangeEvent on the UI thread when the system's list of serial ports changes.</summary>
    public class DeviceWatcher
    {
        public event EventHandler<DeviceChangeEventArgs> DeviceChangeEvent;

        public DeviceWatcher()
        {
            new Thread(() =>
            {
                var ports = Ports();
                while (true)
                {
                    Thread.Sleep(2000);
                    var now = Ports();
                    if (!now.SequenceEqual(ports))
                        Dispatcher.UIThread.Post(() => DeviceChangeEvent?.Invoke(this, new DeviceChangeEventArgs()));
                    ports = now;
                }
            }) { IsBackground = true, Name = "DeviceWatcher" }.Start();
        }

        private static string[] Ports() => SerialPort.GetPortNames().Order().ToArray();
    }

    /// <summary>A USB port from a Plug and Play device id such as USB\VID_045B&amp;PID_4010\...(COM3).</summary>
    public class UsbDevice
    {
        public string PortName { get; }
        public string VID { get; }
        public string PID { get; }

        public UsbDevice(string deviceId)
        {
            VID = Field(deviceId, "VID_");
            PID = Field(deviceId, "PID_");
            int open = deviceId.LastIndexOf('(');
            PortName = open >= 0 && deviceId.EndsWith(')') ? deviceId[(open + 1)..^1] : deviceId;
        }

        /// <summary>Serial ports the SPEAKERMANAGER_SERIAL setting names as the device (paths, ';'-separated).</summary>
        public static string[] SettingPorts() =>
            (Environment.GetEnvironmentVariable("SPEAKERMANAGER_SERIAL") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Off Windows: the system's serial ports with the VID/PID of their USB device (sysfs), and the ports of the setting.</summary>
        public static List<UsbDevice> SystemDevices()
        {
            var devices = new List<UsbDevice>();
            foreach (var port in SerialPort.GetPortNames())
            {
                var usb = Path.Combine("/sys/class/tty", Path.GetFileName(port), "device", "..");
                if (File.Exists(Path.Combine(usb, "idVendor")))
                    devices.Add(new UsbDevice($"USB\\VID_{File.ReadAllText(Path.Combine(usb, "idVendor")).Trim().ToUpperInvariant()}&PID_{File.ReadAllText(Path.Combine(usb, "idProduct")).Trim().ToUpperInvariant()}\\({port})"));
            }
            foreach (var port in SettingPorts().Where(File.Exists))
                devices.Add(new UsbDevice($"USB\\VID_045B&PID_4010\\({port})"));
            return devices;
        }

        private static string Field(string id, string key)
        {
            int i = id.IndexOf(key, StringComparison.OrdinalIgnoreCase);
            return i < 0 || i + key.Length + 4 > id.Length ? "" : id.Substring(i + key.Length, 4);
        }
    }

    public class SendInfo
    {
        public CommunicationDataType CommunicationDataType { get; set; }
        public SendType SendType { get; set; }
    }

    public class AudioData
    {
        public CommunicationDataType CommunicationDataType { get; }
        public byte[] Data { get; }

        public AudioData(CommunicationDataType communicationDataType, byte[] data)
        {
            CommunicationDataType = communicationDataType;
            Data = data;
        }
    }

    public class AudioDataEventArgs : EventArgs
    {
        public string UID { get; }
        public object Payload { get; }

        public AudioDataEventArgs(string uid, object payload)
        {
            UID = uid;
            Payload = payload;
        }
    }

    public class DSPParamEventArgs : EventArgs
    {
        public string UID { get; }
        public List<DspParamPacket> DspParamPackets { get; }

        public DSPParamEventArgs(string uid, List<DspParamPacket> dspParamPackets)
        {
            UID = uid;
            DspParamPackets = dspParamPackets;
        }
    }

    public class DSPMeterEventArgs : EventArgs
    {
        public string UID { get; }
        public List<IPayload> Payloads { get; }

        public DSPMeterEventArgs(string uid, List<IPayload> payloads)
        {
            UID = uid;
            Payloads = payloads;
        }
    }

    public class DataEventArgs : EventArgs
    {
        public byte[] Data { get; set; }
    }

    public class FFTResult
    {
        public double Frequency { get; set; }
        public float Amplitude { get; set; }
    }

    public class FFTEventArgs : EventArgs
    {
        public int AlgorithmTypeIndex { get; set; }
        public List<FFTResult> Results { get; set; }
    }
}
