// Stand-in for the MineDor USB speaker (VID 0x18B5 / PID 0x0070), a device that is not here. It
// keeps the speaker's 257-byte state report (report ID, then the A5 5A 70 prefix and the fields at
// the offsets MineDor's HidDeviceWrapper.ParseStateBuffer reads), checks each command frame
// (prefix, length, checksum) and refuses a bad one, applies the good ones to the state, and answers
// input-report reads with that state. It can be plugged, unplugged and put to sleep, and its state
// can be changed from the device side. It is served over TCP by SpeakerServer, one text line a
// request, which the HidLibrary stand-in (stubs/HidLibrary) speaks.
namespace MineDorSpeaker;

public sealed class Speaker
{
    public const int VendorId = 0x18B5, ProductId = 0x0070;
    public const int InputLength = 257, OutputLength = 65, FeatureLength = 65;
    static readonly byte[] Prefix = [0xA5, 0x5A, 0x70];

    /// <summary>Data bytes of each command id; a frame's length byte is its data length + 7.</summary>
    static readonly Dictionary<byte, int> DataLengths = new()
    {
        [0x01] = 1, [0x02] = 1, [0x03] = 1, [0x04] = 1, [0x05] = 1, [0x06] = 1, [0x07] = 1, [0x08] = 1,
        [0x09] = 1, [0x0A] = 48, [0x0B] = 1, [0x0C] = 1, [0x0D] = 1, [0x0F] = 2, [0x10] = 1, [0x11] = 36,
        [0x14] = 1, [0x16] = 1, [0x18] = 2, [0x19] = 1, [0x1A] = 6
    };

    /// <summary>Names for the state bytes a user can change on the device side.</summary>
    public static readonly Dictionary<string, int> Fields = new()
    {
        ["input"] = 6, ["volume"] = 8, ["sub"] = 9, ["play"] = 10, ["sound"] = 11, ["light"] = 13,
        ["mute"] = 40, ["night"] = 41, ["standby"] = 45, ["power"] = 46, ["led"] = 51, ["tones"] = 52
    };

    readonly object _gate = new();
    byte[] _state = Factory();
    byte[] _feature = new byte[FeatureLength];
    bool _asleep;

    public Speaker(bool plugged = true) => Plugged = plugged;

    /// <summary>Counts the plug-ins; a handle opened before an unplug stays dead after a replug.</summary>
    public int Generation { get; private set; } = 1;
    public bool Plugged { get; private set; }
    public event Action<string>? Log;

    public void Plug(bool plugged)
    {
        lock (_gate)
        {
            if (plugged && !Plugged) Generation++;
            Plugged = plugged;
        }
        Log?.Invoke(plugged ? "plugged in" : "unplugged");
    }

    /// <summary>Standby: input reports read all zeros until a wake frame or PowerState 1 arrives.</summary>
    public void Sleep()
    {
        lock (_gate) _asleep = true;
        Log?.Invoke("asleep");
    }

    /// <summary>A change made on the speaker itself (its buttons or remote).</summary>
    public void Set(int offset, byte value)
    {
        lock (_gate) _state[offset] = value;
        Log?.Invoke($"device side: [{offset}] = {value}");
    }

    public byte[] State { get { lock (_gate) return (byte[])_state.Clone(); } }

    public byte[] ReadInput()
    {
        lock (_gate) return _asleep ? new byte[InputLength] : (byte[])_state.Clone();
    }

    public void SetFeature(byte[] report) { lock (_gate) _feature = report; }

    /// <summary>
    /// The feature report read back. Read with UpdateMode_Set_Second after UpdateMode_Set_First was set,
    /// the speaker goes to its bootloader (stubs/MineDorBootloader): it leaves HID, takes the image
    /// sent to it there, and comes back with the version flashed.
    /// </summary>
    public byte[] GetFeature(byte[] request)
    {
        lock (_gate)
        {
            var feature = (byte[])_feature.Clone();
            if (request.AsSpan().StartsWith(MineDor.Services.FlashBootCommands.UpdateMode_Set_Second)
                && feature.AsSpan(1).StartsWith(MineDor.Services.FlashBootCommands.UpdateMode_Set_First))
            {
                _feature = new byte[FeatureLength];
                _ = Task.Run(EnterBootloader);
            }
            return feature;
        }
    }

    void EnterBootloader()
    {
        Plug(false);
        Log?.Invoke("in the bootloader");
        if (MineDorBootloader.Bootloader.Run() is { } version)
            lock (_gate) System.Text.Encoding.ASCII.GetBytes(version.PadRight(5, '\0')[..5]).CopyTo(_state, 35);
        Plug(true);
    }

    /// <summary>
    /// Takes one output report (report ID first, then the frame, zero-padded). Returns null when the
    /// frame is applied, or why it is refused.
    /// </summary>
    public string? Write(byte[] report)
    {
        var frame = report.AsSpan(1);
        string? refused = Check(frame);
        if (refused != null)
        {
            Log?.Invoke($"refused ({refused}): {Convert.ToHexString(report)}");
            return refused;
        }
        if (frame[3..].IndexOfAnyExcept((byte)0) < 0)
        {
            Wake();
            return null;
        }
        lock (_gate)
        {
            if (_asleep && frame[3] != 0x16) return "asleep";
            Apply(frame[3], frame.Slice(6, DataLengths[frame[3]]));
        }
        Log?.Invoke($"command 0x{frame[3]:X2}: {Convert.ToHexString(frame.Slice(6, DataLengths[frame[3]]))}");
        return null;
    }

    static string? Check(ReadOnlySpan<byte> frame)
    {
        if (frame.Length < 3 || !frame[..3].SequenceEqual(Prefix)) return "bad prefix";
        if (frame[3..].IndexOfAnyExcept((byte)0) < 0) return null; // the prefix alone: a wake-up call
        if (frame.Length < 7 || !DataLengths.TryGetValue(frame[3], out int dataLength)) return "unknown command";
        int length = frame[4] | frame[5] << 8;
        if (length != dataLength + 7 || length > frame.Length) return "bad length";
        int sum = 0;
        foreach (var b in frame[..length]) sum += b;
        return (sum & 0xFF) == 0 ? null : "bad checksum";
    }

    void Apply(byte command, ReadOnlySpan<byte> data)
    {
        switch (command)
        {
            case 0x05: _state[10] = (byte)(_state[10] == 1 ? 0 : 1); break; // play/pause
            case 0x06: case 0x07: _state[10] = 1; break;                     // next/previous track play
            case 0x0A: data.CopyTo(_state.AsSpan(60)); break;                 // 6 bands × 8 bytes
            case 0x0F: _state[51] = data[1]; break;                           // [02, level]
            case 0x11: break;                                                 // Screen React zones: shown live, not kept
            case 0x16:
                _state[46] = data[0];
                if (data[0] == 1) Wake();
                break;
            case 0x18: data.CopyTo(_state.AsSpan(49)); break;                 // seconds, little-endian
            case 0x19:
                if (data[0] == 1) _state = Factory(keep: _state);
                break;
            case 0x1A: data.CopyTo(_state.AsSpan(54)); break;                 // primary RGB, secondary RGB
            default:
                // One byte straight into its state field.
                int offset = command switch
                {
                    0x01 => 6, 0x02 => 7, 0x03 => 8, 0x04 => 9, 0x08 => 11, 0x09 => 12, 0x0B => 13,
                    0x0C => 40, 0x0D => 41, 0x10 => 52, _ => 45 // 0x14 auto standby
                };
                _state[offset] = data[0];
                break;
        }
    }

    void Wake()
    {
        lock (_gate)
        {
            if (!_asleep) return;
            // A sleeping speaker takes a moment to come back.
            _ = Task.Delay(1000).ContinueWith(_ => { lock (_gate) _asleep = false; Log?.Invoke("awake"); });
        }
    }

    /// <summary>The factory state; a reset keeps the identity (serial, MAC, firmware, name).</summary>
    static byte[] Factory(byte[]? keep = null)
    {
        var s = new byte[InputLength];
        Prefix.CopyTo(s, 1);
        s[9] = 20;  // subwoofer 0 dB (raw - 20)
        s[8] = 30;  // volume
        s[10] = 0;  // paused
        s[11] = 1;  // sound mode Movie (1-based)
        s[13] = 0;  // light mode Rainbow
        s[42] = 1;  // subwoofer on
        s[43] = 6;  // PEQ filters
        s[45] = 1;  // auto standby on
        s[46] = 1;  // powered on
        BitConverter.GetBytes((ushort)600).CopyTo(s, 49); // 10 minutes
        s[51] = 75; // LED level
        s[52] = 1;  // UI tones on
        ushort[] fc = [50, 150, 400, 1000, 3500, 8000];
        for (int i = 0; i < 6; i++)
        {
            // index, type, Fc, Q×1024, gain×256: the flat curve
            s[60 + i * 8] = (byte)i;
            BitConverter.GetBytes(fc[i]).CopyTo(s, 62 + i * 8);
            BitConverter.GetBytes((ushort)(3.5 * 1024)).CopyTo(s, 64 + i * 8);
        }
        if (keep != null) Array.Copy(keep, 14, s, 14, 26);
        else
        {
            "MD070"u8.CopyTo(s.AsSpan(14));
            "24A0B"u8.CopyTo(s.AsSpan(19));
            "00417"u8.CopyTo(s.AsSpan(24));
            new byte[] { 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 }.CopyTo(s, 29);
            "1.02."u8.CopyTo(s.AsSpan(35));
        }
        if (keep != null) Array.Copy(keep, 108, s, 108, InputLength - 108);
        return s;
    }
}
