/*
 * The device wire layer the part names but did not hold: the payload contract, the frame, the
 * byte converter, the shared audio-data and audio-processing services, the multicast client, COBS,
 * the USB watcher and the event argument types. This issue gives each the members its callers use;
 * discovery, sending and audio processing are filled in by the wire-layer issue (10).
 */
using System.Runtime.InteropServices;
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

        /// <summary>Starts discovery (wire-layer issue).</summary>
        public void Start() { }

        public DataPacket BytesToDataPacket(byte[] data)
        {
            var packet = new DataPacket();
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

        public DataPacket DSPParameterToDataPacket(IDSPParameter parameter)
        {
            var packet = new DspParamPacket();
            packet.AlgorithmTypeIndex = (ushort)((int)parameter.DspParamType * MaxChn + parameter.ChannelIndex);
            packet.PropertyItem = (byte)parameter.DspControlItem;
            packet.ItemLength = parameter.ItemSize;
            packet.ItemValue[0] = Convert.ToInt32(parameter.DSPValue);
            return new DataPacket(DspControlType.DSPAudioModuleParamCmd, packet);
        }

        public void DeviceInfoPayloadToDeviceViewModel(DeviceViewModel dvm, DeviceInfoPayload payload)
        {
            dvm.UniqueId = BitConverter.ToString(payload.MAC).Replace("-", "");
            UpdateDeviceViewModel(dvm, payload);
        }

        public void UpdateDeviceViewModel(DeviceViewModel dvm, DeviceInfoPayload payload)
        {
            dvm.Name = System.Text.Encoding.UTF8.GetString(payload.DeviceName).Replace("\0", "");
            dvm.IpAddress = Misc.NetHelper.IPBytesToString(payload.IP);
        }
    }

    /// <summary>Spectrum of audio blocks sent to or from a device (wire-layer issue).</summary>
    public class AudioProcessService
    {
        public static AudioProcessService Instance { get; } = new AudioProcessService();

        public event EventHandler<FFTEventArgs> OnFFTCalculated;

        public void ProcessBuffs(object buffs) { }

        /// <summary>16-bit little-endian samples to floats in [-1, 1).</summary>
        public float[] ConvertSampleToFloat(byte[] data)
        {
            var samples = new float[data.Length / 2];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = BitConverter.ToInt16(data, i * 2) / 32768f;
            return samples;
        }
    }

    /// <summary>The multicast client shared by all devices (wire-layer issue).</summary>
    public static class UDP
    {
        public static void Start() { }

        public static void ResetMulticastUdpClient() { }
    }

    /// <summary>Consistent overhead byte stuffing of USB frames (wire-layer issue).</summary>
    public static class COBS
    {
        public static int cobs_encode(ref byte[] data, int length, ref byte[] output) => 0;

        public static int cobs_decode(ref byte[] data, int length, ref byte[] output) => 0;
    }

    public class DeviceChangeEventArgs : EventArgs { }

    /// <summary>Raises DeviceChangeEvent when USB hardware changes (wire-layer issue).</summary>
    public class DeviceWatcher
    {
        public event EventHandler<DeviceChangeEventArgs> DeviceChangeEvent;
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
            PortName = deviceId;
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
