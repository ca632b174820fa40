/*
 * Stand-in DSP speaker for SpeakerManager (not the real device). It answers discovery with a
 * DeviceInfoPayload built from its settings, checks the login password, holds every DSP parameter
 * it is sent and answers a read with them, streams meters (and input 1's audio for the spectrum) to logged-in clients, takes file chunks
 * with an ack (a preset file uploaded into the current scene, 255, is applied to its parameters)
 * and answers the query commands from its state. Frames, payloads and COBS are the app's own
 * (SpeakerManager.Services).
 */
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManagerDevice;

public class DeviceSettings
{
    public string Host { get; set; } = "127.0.0.1";
    public int Port { get; set; } = Net.UDPPort;
    public string Name { get; set; } = "Stand-in X48";
    public string Password { get; set; } = "";
    public int Inputs { get; set; } = 4;
    public int Outputs { get; set; } = 8;
    /// <summary>Dante channels each way (0: not a Dante device).</summary>
    public int Dante { get; set; }
    public string SerialPort { get; set; }
    public byte[] Mac { get; set; } = [0x02, 0x53, 0x4D, 0x00, 0x00, 0x01];

    public static DeviceSettings FromArgs(string[] args)
    {
        var settings = new DeviceSettings();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--host": settings.Host = value; break;
                case "--port": settings.Port = int.Parse(value); break;
                case "--name": settings.Name = value; break;
                case "--password": settings.Password = value; break;
                case "--inputs": settings.Inputs = int.Parse(value); break;
                case "--outputs": settings.Outputs = int.Parse(value); break;
                case "--dante": settings.Dante = int.Parse(value); break;
                case "--serial": settings.SerialPort = value; break;
            }
        }
        return settings;
    }
}

public class Device : IDisposable
{
    private readonly DeviceSettings _settings;
    /// <summary>Held while a frame is handled; hold it to read Parameters or Files.</summary>
    public object Sync { get; } = new();
    /// <summary>Every parameter sent, by its wire key.</summary>
    public Dictionary<string, DspParamPacket> Parameters { get; } = new();
    /// <summary>Files received, by the command that carried them, once complete.</summary>
    public Dictionary<DspControlType, byte[]> Files { get; } = new();
    private readonly Dictionary<DspControlType, byte[]> _partial = new();
    private readonly HashSet<IPEndPoint> _loggedIn = new();
    private bool _serialLoggedIn;
    private UdpClient _udp;
    private SerialPort _serial;
    private volatile bool _running = true;
    private string _name;
    private string _password;
    private ModuleSecurityLockPayload _locks;
    private NetworkSetupParamPayload _network = new() { IP = [127, 0, 0, 1], Netmask = [255, 0, 0, 0], Gateway = [127, 0, 0, 1] };
    private NetworkSetupParamPayload _dante = new();
    private LcdControlParamPayload _lcd;
    private GpioConfigParamPayload _gpio = new();
    private ActivePresetParamPayload _activePreset = new();
    /// <summary>Scene files imported (their first byte names the scene), sent back on export.</summary>
    private readonly Dictionary<byte, byte[]> _scenes = new();

    public Device(DeviceSettings settings)
    {
        _settings = settings;
        _name = settings.Name;
        _password = settings.Password;
        _locks = new ModuleSecurityLockPayload((byte)settings.Inputs, (byte)settings.Outputs);
        new Thread(StreamMeters) { IsBackground = true, Name = "Meters" }.Start();
    }

    public void StartUdp()
    {
        _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(_settings.Host), _settings.Port));
        new Thread(() =>
        {
            while (_running)
            {
                IPEndPoint remote = null;
                byte[] data;
                try { data = _udp.Receive(ref remote); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                foreach (var reply in Handle(data, () => { lock (Sync) _loggedIn.Add(remote); }))
                    try { _udp.Send(reply, reply.Length, remote); } catch (ObjectDisposedException) { return; }
            }
        }) { IsBackground = true, Name = "Udp" }.Start();
    }

    /// <summary>The same device on a serial port: frames are COBS-encoded between zero bytes.</summary>
    public void StartSerial(string portName)
    {
        _serial = new SerialPort(portName) { ReadTimeout = 200 };
        _serial.Open();
        new Thread(() =>
        {
            var frame = new List<byte>();
            var buffer = new byte[4096];
            while (_running)
            {
                int n;
                try { n = _serial.Read(buffer, 0, buffer.Length); }
                catch (TimeoutException) { continue; }
                catch (Exception) { return; }
                for (int i = 0; i < n; i++)
                {
                    if (buffer[i] != 0) { frame.Add(buffer[i]); continue; }
                    if (frame.Count == 0) continue;
                    var encoded = frame.ToArray();
                    var decoded = new byte[encoded.Length];
                    int length = COBS.cobs_decode(ref encoded, encoded.Length, ref decoded);
                    frame.Clear();
                    foreach (var reply in Handle(decoded[..Math.Min(length, decoded.Length)], () => _serialLoggedIn = true))
                        WriteSerial(reply);
                }
            }
        }) { IsBackground = true, Name = "Serial" }.Start();
    }

    private void WriteSerial(byte[] frame)
    {
        var encoded = new byte[frame.Length + frame.Length / 254 + 2];
        int length = COBS.cobs_encode(ref frame, frame.Length, ref encoded);
        var data = new byte[length + 2];
        Array.Copy(encoded, 0, data, 1, length);
        lock (_serial)
            _serial.Write(data, 0, data.Length);
    }

    private byte[] Frame(DspControlType command, object payload)
    {
        var packet = new DataPacket(command);
        packet.Header.UID = _settings.Mac;
        packet.Payload = payload is byte[] bytes ? bytes : DataConverter.ToBytes(payload);
        return DataConverter.ToBytes(packet);
    }

    public DeviceInfoPayload Info() => new()
    {
        AnalogInputChannelNum = (byte)_settings.Inputs,
        AnalogOutputChannelNum = (byte)_settings.Outputs,
        DanteInputChannelNum = (byte)_settings.Dante,
        DanteOutputChannelNum = (byte)_settings.Dante,
        IP = IPAddress.Parse(_settings.Host).GetAddressBytes(),
        Netmask = [255, 0, 0, 0],
        Gateway = IPAddress.Parse(_settings.Host).GetAddressBytes(),
        MAC = _settings.Mac,
        DeviceName = Fixed(_name, 32),
        ARMVersion = [1, 0, 0, 0],
        DSPVersion = [1, 0, 0, 0],
        ProductModel = Fixed("X48", 32),
        HealthStatus = Fixed("OK", 100),
        SampleRate = 1,
        Reserve = new byte[8],
    };

    private static byte[] Fixed(string text, int size)
    {
        var bytes = new byte[size];
        var data = Encoding.UTF8.GetBytes(text);
        Array.Copy(data, bytes, Math.Min(size, data.Length));
        return bytes;
    }

    private static string Text(byte[] bytes) => Encoding.ASCII.GetString(bytes).TrimEnd('\0');

    /// <summary>One received frame; the replies to send back.</summary>
    public List<byte[]> Handle(byte[] data, Action loggedIn)
    {
        var replies = new List<byte[]>();
        var packet = AudioDataService.Instance.BytesToDataPacket(data);
        var payload = packet.Payload;
        var command = (DspControlType)packet.Header.OperatingCmd;
        lock (Sync)
        {
            switch (command)
            {
                case DspControlType.DeviceInfoQueryCmd:
                    replies.Add(Frame(DspControlType.DeviceInfoAnswerCmd, Info()));
                    break;
                case DspControlType.DeviceLoginCmd:
                    var login = DataConverter.ToStruct<DeviceLoginPayload>(payload);
                    bool accepted = _password.Length == 0 || Text(login.Password) == _password;
                    if (accepted)
                        loggedIn();
                    Console.WriteLine($"login {(accepted ? "accepted" : "refused")}");
                    replies.Add(Frame(DspControlType.DeviceLoginAckCmd, new DeviceLoginAckPayload { AckState = (byte)(accepted ? AckState.Accepted : AckState.Refused) }));
                    break;
                case DspControlType.HeartBeatSyncCmd:
                    replies.Add(Frame(command, Array.Empty<byte>()));
                    break;
                case DspControlType.DSPAudioModuleParamCmd:
                    int size = Marshal.SizeOf<DspParamPacket>();
                    if (payload.Length == 0)
                    {
                        foreach (var chunk in Parameters.Values.Chunk(50))
                            replies.Add(Frame(command, chunk.SelectMany(p => DataConverter.ToBytes(p)).ToArray()));
                    }
                    for (int i = 0; i + size <= payload.Length; i += size)
                    {
                        var parameter = DataConverter.ToStruct<DspParamPacket>(payload[i..(i + size)]);
                        Parameters[AudioDataService.ParameterKey(parameter)] = parameter;
                        Console.WriteLine($"{(DspParamType)(parameter.AlgorithmTypeIndex / AudioDataService.Instance.MaxChn)} ch {parameter.AlgorithmTypeIndex % AudioDataService.Instance.MaxChn} item {parameter.PropertyItem} [{string.Join(", ", parameter.ItemValue.Take(parameter.ItemLength))}]");
                    }
                    break;
                case DspControlType.FirFileDataUploadCmd:
                case DspControlType.PcUploadPresetSceneFilePayloadCmd:
                case DspControlType.UpgradeCmd:
                    var chunkPayload = DataConverter.ToStruct<FileTransferParamPayload>(payload);
                    bool fits = chunkPayload.FilePosition + chunkPayload.ValidDataLen <= chunkPayload.FileSize;
                    if (fits)
                    {
                        if (!_partial.TryGetValue(command, out var file) || file.Length != chunkPayload.FileSize || chunkPayload.FilePosition == 0)
                            _partial[command] = file = new byte[chunkPayload.FileSize];
                        Array.Copy(chunkPayload.FileData, 0, file, chunkPayload.FilePosition, chunkPayload.ValidDataLen);
                        if (chunkPayload.FilePosition + chunkPayload.ValidDataLen == chunkPayload.FileSize)
                        {
                            Files[command] = file;
                            if (command == DspControlType.PcUploadPresetSceneFilePayloadCmd && file[0] < _activePreset.ActivePreset.Length)
                            {
                                _scenes[file[0]] = file;
                                _activePreset.ActivePreset[file[0]] = 1;
                            }
                            else if (command == DspControlType.PcUploadPresetSceneFilePayloadCmd && file[0] == 255)
                                ApplyPreset(file);
                            Console.WriteLine($"{command}: {file.Length} bytes received");
                        }
                    }
                    replies.Add(Frame(command, new FileTransferAckParamPayload { FileType = (byte)(command == DspControlType.UpgradeCmd ? 1 : 0), AckFlag = (byte)(fits ? AckState.Accepted : AckState.Refused) }));
                    break;
                case DspControlType.PresetSceneFileClearCmd:
                    if (DataConverter.ToStruct<ClearPresetsSceneParamPayload>(payload).SceneID == 255)
                    {
                        Parameters.Clear();
                        Console.WriteLine("factory reset");
                    }
                    else if (payload[1] < _activePreset.ActivePreset.Length)
                    {
                        _activePreset.ActivePreset[payload[1]] = 0;
                        _scenes.Remove(payload[1]);
                    }
                    replies.Add(Frame(command, payload));
                    break;
                case DspControlType.ModifyDevicePasswordCmd:
                    var modify = DataConverter.ToStruct<PasswordModifyParamPayload>(payload);
                    if (Text(modify.OldPassword) == _password)
                        _password = Text(modify.NewPassword);
                    replies.Add(Frame(command, payload));
                    break;
                case DspControlType.LoginPermissionSettingsCmd:
                    var permission = DataConverter.ToStruct<SecurityParamPayload>(payload);
                    _password = permission.AllowOtherLogin == 1 ? Text(permission.Password) : "";
                    replies.Add(Frame(command, payload));
                    break;
                case DspControlType.SecurityLockConfigCmd:
                    _locks = DataConverter.ToStruct<ModuleSecurityLockPayload>(payload);
                    replies.Add(Frame(command, _locks));
                    break;
                case DspControlType.SecurityLockQueryCmd:
                    replies.Add(Frame(command, _locks));
                    break;
                case DspControlType.DeviceNetworkConfigCmd:
                    _network = DataConverter.ToStruct<NetworkSetupParamPayload>(payload);
                    replies.Add(Frame(command, _network));
                    break;
                case DspControlType.DeviceNetworkQueryCmd:
                    replies.Add(Frame(command, _network));
                    break;
                case DspControlType.DanteNetworkConfigCmd:
                    _dante = DataConverter.ToStruct<NetworkSetupParamPayload>(payload);
                    replies.Add(Frame(command, _dante));
                    break;
                case DspControlType.DanteNetworkQueryCmd:
                    replies.Add(Frame(command, _dante));
                    break;
                case DspControlType.DeviceNameConfigCmd:
                    _name = Encoding.UTF8.GetString(payload).TrimEnd('\0');
                    break;
                case DspControlType.LCDPanelControlCmd:
                    _lcd = DataConverter.ToStruct<LcdControlParamPayload>(payload);
                    break;
                case DspControlType.LcdPanelControlQueryCmd:
                    replies.Add(Frame(command, _lcd));
                    break;
                case DspControlType.GPIOConfigControlCmd:
                    _gpio = DataConverter.ToStruct<GpioConfigParamPayload>(payload);
                    break;
                case DspControlType.GPIOConfigQueryCmd:
                    replies.Add(Frame(command, _gpio));
                    break;
                case DspControlType.PresetSceneRecallCmd:
                    _activePreset.SelectPresetId = payload.FirstOrDefault();
                    replies.Add(Frame(command, payload));
                    break;
                case DspControlType.PresetSceneFilePayloadCmd:
                    if (_scenes.TryGetValue(payload.FirstOrDefault(), out var scene))
                        for (int at = 0; at < scene.Length; at += 500)
                            replies.Add(Frame(command, new FileTransferParamPayload((uint)scene.Length, (uint)at, scene[at..Math.Min(scene.Length, at + 500)])));
                    break;
                case DspControlType.PresetSceneFileActiveCmd:
                    replies.Add(Frame(command, _activePreset));
                    break;
                case DspControlType.PresetSceneSetupCmd:
                    var store = DataConverter.ToStruct<StorePresetsSceneParamPayload>(payload);
                    if (store.SceneID < _activePreset.ActivePreset.Length)
                        _activePreset.ActivePreset[store.SceneID] = 1;
                    replies.Add(Frame(command, payload));
                    break;
                case DspControlType.PresetSceneFileNameCmd:
                case DspControlType.PresetSceneFileDescriptionCmd:
                    replies.Add(Frame(command, payload));
                    break;
            }
        }
        return replies;
    }

    /// <summary>The app's own model of a device of these channels, to read a preset file into parameters.</summary>
    private DeviceViewModel _model;

    /// <summary>A preset file uploaded into the current scene (255) replaces the parameters with its values.</summary>
    private void ApplyPreset(byte[] file)
    {
        _model ??= new DeviceViewModel(new DeviceTypeViewModel(_settings.Inputs, _settings.Outputs));
        _model.SetPresetSceneFilePayloadToDeviceViewModel(DataConverter.ToStruct<PresetSceneFilePayload>(file));
        Parameters.Clear();
        foreach (var parameter in _model.DSPParameters.Where(p => !DataProvider.IsMeterItem(p.DspParamType, (byte)p.DspControlItem)))
        {
            var packet = AudioDataService.Instance.ToDspParamPacket(parameter, Convert.ToInt32(parameter.DSPValue));
            Parameters[AudioDataService.ParameterKey(packet)] = packet;
        }
        Console.WriteLine($"preset applied: {Parameters.Count} parameters");
    }

    /// <summary>Every 200 ms, the channel level meters (item 4 of the gain blocks) move along a wave.</summary>
    private void StreamMeters()
    {
        for (int tick = 0; _running; tick++)
        {
            Thread.Sleep(200);
            byte[] input = Meters<InputModuleMeterSyncParamPayload>(DspParamType.InputGain, _settings.Inputs, tick, (a, i, v) => new() { AlgorithmTypeIndex = a, PropertyItem = i, Value = v });
            byte[] output = Meters<OutputModuleMeterSyncParamPayload>(DspParamType.OutputGain, _settings.Outputs, tick, (a, i, v) => new() { AlgorithmTypeIndex = a, PropertyItem = i, Value = v });
            IPEndPoint[] clients;
            lock (Sync)
                clients = _loggedIn.ToArray();
            var frames = new[] { Frame(DspControlType.InputModuleMeterCmd, input), Frame(DspControlType.OutputModuleMeterCmd, output) };
            foreach (var frame in frames)
            {
                foreach (var client in clients)
                    try { _udp?.Send(frame, frame.Length, client); } catch (Exception) { }
                if (_serialLoggedIn && _serial?.IsOpen == true)
                    try { WriteSerial(frame); } catch (Exception) { }
            }
            foreach (var frame in Audio(tick))
                foreach (var client in clients)
                    try { _udp?.Send(frame, frame.Length, client); } catch (Exception) { }
        }
    }

    /// <summary>
    /// 200 ms of input 1's audio at its PEQ (9 x 1024 samples, consecutive timestamps; network only):
    /// a 1 kHz tone and a quieter 250 Hz one, for the spectrum of the PEQ view.
    /// </summary>
    private IEnumerable<byte[]> Audio(int tick)
    {
        for (int chunk = 0; chunk < 9; chunk++)
        {
            var payload = new UploadChannelAudioDataPayload(1024)
            {
                AlgorithmTypeIndex = (ushort)((int)DspParamType.InputPEQ * AudioDataService.Instance.MaxChn),
                Timestamp = (uint)((tick * 9 + chunk) * 1024),
            };
            for (int i = 0; i < 1024; i++)
            {
                double t = (payload.Timestamp + i) / 48000.0;
                payload.AudioData[i] = (float)(0.5 * Math.Sin(2 * Math.PI * 1000 * t) + 0.1 * Math.Sin(2 * Math.PI * 250 * t));
            }
            yield return Frame(DspControlType.DeviceUploadChannelAudioDataPayloadCmd, payload);
        }
    }

    private static byte[] Meters<T>(DspParamType type, int channels, int tick, Func<ushort, byte, short, T> meter) =>
        Enumerable.Range(0, channels).SelectMany(ch => DataConverter.ToBytes(meter(
            (ushort)((int)type * AudioDataService.Instance.MaxChn + ch), 4, (short)(-300 + 250 * Math.Sin(tick / 5.0 + ch))))).ToArray();

    public void Dispose()
    {
        _running = false;
        _udp?.Close();
        _serial?.Close();
    }
}
