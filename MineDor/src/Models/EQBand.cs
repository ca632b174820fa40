using CommunityToolkit.Mvvm.ComponentModel;

namespace MineDor.Models;


public partial class EQBand : ObservableObject, IEquatable<EQBand>
{
    [ObservableProperty]
    private int index;

    [ObservableProperty]
    private int type;

    [ObservableProperty]
    private ushort fc;

    [ObservableProperty]
    private float gain;

    [ObservableProperty]
    private float q;

    /// <summary>
    /// Compares EQ bands for equality based on index, frequency, and gain.
    /// </summary>
    public bool Equals(EQBand? other)
    {
        // Ignores Type and Q, and gains within 0.01 count as equal. The hash leaves gain out to
        // stay consistent with this.
        if (other is null) return false;
        return Index == other.Index &&
               Fc == other.Fc &&
               Math.Abs(Gain - other.Gain) < 0.01f;
    }

    public override bool Equals(object? obj) => Equals(obj as EQBand);

    public override int GetHashCode() => HashCode.Combine(Index, Fc);


    /// <summary>
    /// Layout: index, type, Fc as uint16, Q as uint16/1024, gain as int16/256, with BitConverter in
    /// machine byte order. For example, a gain of 768 reads as 3.0 and a Q of 1024 reads as 1.0.
    /// </summary>
    public static EQBand Parse(ReadOnlySpan<byte> data)
    {
        if (data.Length != 8)
            throw new ArgumentException("Each EQ band must be exactly 8 bytes");

        return new EQBand
        {
            Index = data[0],
            Type = data[1],
            Fc = BitConverter.ToUInt16(data.Slice(2, 2)),
            Q = BitConverter.ToUInt16(data.Slice(4, 2)) / 1024f,
            Gain = BitConverter.ToInt16(data.Slice(6, 2)) / 256f
        };
    }

    public byte[] ToBytes()
    {
        byte[] result = new byte[8];

        result[0] = (byte)Index;
        result[1] = (byte)Type;

        // Fc is clamped to 20–20000 only when writing, so a parsed value outside that range does
        // not survive a round trip. Bytes are written low-then-high.
        ushort fc = (ushort)Math.Clamp((int)Fc, 20, 20000);
        result[2] = (byte)(fc & 0xFF);
        result[3] = (byte)((fc >> 8) & 0xFF);

        int q = (int)Math.Round(Q * 1024);
        q = Math.Clamp(q, 0, 65535);
        result[4] = (byte)(q & 0xFF);
        result[5] = (byte)((q >> 8) & 0xFF);

        int gain = (int)Math.Round(Gain * 256);
        gain = Math.Clamp(gain, short.MinValue, short.MaxValue);
        result[6] = (byte)(gain & 0xFF);
        result[7] = (byte)((gain >> 8) & 0xFF);

        return result;
    }


    /// <summary>
    /// Compares EQ bands for equality. Only includes properties relevant to the device for comparing respective bands.
    /// </summary>
    public bool EqualsTo(EQBand other) =>
    Index == other.Index &&
    Type == other.Type &&
    Fc == other.Fc &&
    Math.Abs(Gain - other.Gain) < 0.01f &&
    Math.Abs(Q - other.Q) < 0.001f;

    /// <summary>
    /// Index is not copied. Small gain and Q differences are skipped to avoid change notifications.
    /// </summary>
    public void UpdateFrom(EQBand other)
    {
        if (Type != other.Type) Type = other.Type;
        if (Fc != other.Fc) Fc = other.Fc;
        if (Math.Abs(Gain - other.Gain) > 0.01f) Gain = other.Gain;
        if (Math.Abs(Q - other.Q) > 0.001f) Q = other.Q;
    }
}
