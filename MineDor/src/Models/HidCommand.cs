namespace MineDor.Models;

/// <summary>
/// Represents a HID command to be sent to a device.
/// </summary>
public class HidCommand
{
    /// <summary>
    /// Number of data bytes (default: 1).
    /// </summary>
    public int DataLength { get; set; } = 1;

    /// <summary>
    /// Command identifier byte.
    /// </summary>
    public byte CommandId { get; set; }

    /// <summary>
    /// Default high byte for length field (usually 8, but may vary).
    /// </summary>
    public byte LengthByte1 { get; set; } = 8;

    /// <summary>
    /// Indicates whether a checksum should be appended.
    /// </summary>
    public bool RequiresChecksum { get; set; } = true;

    /// <summary>
    /// Builds the final command array.
    /// </summary>
    public byte[] Build(params byte[] data)
    {
        if (data.Length != DataLength)
            throw new ArgumentException($"Expected {DataLength} bytes, got {data.Length}");

        // Prefix (6 bytes) + data + optional checksum
        byte[] command = new byte[6 + data.Length + (RequiresChecksum ? 1 : 0)];
        command[0] = 0xA5;
        command[1] = 0x5A;
        command[2] = 0x70;
        command[3] = CommandId;
        command[4] = LengthByte1;
        command[5] = 0x00;

        for (int i = 0; i < data.Length; i++)
            command[6 + i] = data[i];

        if (RequiresChecksum)
        {
            // The checksum covers every byte before it, so the whole frame sums to 0 mod 256.
            command[command.Length - 1] = CalculateChecksum(command, command.Length - 1);
        }

        return command;
    }

    /// <summary>
    /// Computes checksum as 0x100 - (sum of bytes) & 0xFF
    /// </summary>
    public static byte CalculateChecksum(byte[] buffer, int length)
    {
        int sum = 0;
        for (int i = 0; i < length; i++)
            sum += buffer[i];
        // Example: a sum of 0x1F3 keeps 0xF3, giving 0x100 - 0xF3 = 0x0D.
        return (byte)((0x100 - (sum & 0xFF)) & 0xFF);
    }
}
