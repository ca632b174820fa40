namespace MineDor.Services;

/// <summary>
/// The serial bootloader's command packets and the HID feature reports that switch the speaker to it.
/// Bootloader frames are <c>A5 5A 12 &lt;cmd&gt; &lt;len LE16&gt; &lt;payload&gt; &lt;chk&gt;</c> (len = payload + 3, the
/// frame sums to 0), as FirmwareHelpers.BuildRDataPacket builds the data answer. The bootloader sends
/// 16-byte packets (len 12), matched by their first six bytes: Cmd_Read carries offset u32 LE at [6..9]
/// and length u16 LE at [10..11]; Cmd_Notify the flash status at [6] (6 = done). The app sends
/// Cmd_Protocol (start the transfer) and Cmd_Remind (result received) as whole frames.
/// The feature reports use the HID frame of HidCommand (command 0x1E): Set_First follows the report ID,
/// Set_Second holds its own report ID 0 at [0].
/// </summary>
public static class FlashBootCommands
{
    public static byte[] Cmd_Protocol { get; } = [0xA5, 0x5A, 0x12, 0x50, 0x03, 0x00, 0x9C];
    public static byte[] Cmd_Version { get; } = [0xA5, 0x5A, 0x12, 0x56, 0x0C, 0x00];
    public static byte[] Cmd_Read { get; } = [0xA5, 0x5A, 0x12, 0x51, 0x0C, 0x00];
    public static byte[] Cmd_Notify { get; } = [0xA5, 0x5A, 0x12, 0x4E, 0x0C, 0x00];
    public static byte[] Cmd_Remind { get; } = [0xA5, 0x5A, 0x12, 0x52, 0x03, 0x00, 0x9A];
    public static byte[] UpdateMode_Set_First { get; } = [0xA5, 0x5A, 0x70, 0x1E, 0x08, 0x00, 0x01, 0x6A];
    public static byte[] UpdateMode_Set_Second { get; } = [0x00, 0xA5, 0x5A, 0x70, 0x1E, 0x08, 0x00, 0x02, 0x69];
}
