namespace MineDor.Services;

/// <summary>
/// The serial bootloader's command packets and the HID feature reports that switch the speaker to it.
/// Their bytes are not in the repo (only the A5 5A prefix and Cmd_Read's 12 51 are named, in
/// FirmwareHelpers); until they are defined (the firmware issue), reading one reports that.
/// </summary>
public static class FlashBootCommands
{
    private static byte[] NotDefined(string name) =>
        throw new NotSupportedException($"The bootloader command {name} is not defined.");

    public static byte[] Cmd_Protocol => NotDefined(nameof(Cmd_Protocol));
    public static byte[] Cmd_Version => NotDefined(nameof(Cmd_Version));
    public static byte[] Cmd_Read => NotDefined(nameof(Cmd_Read));
    public static byte[] Cmd_Notify => NotDefined(nameof(Cmd_Notify));
    public static byte[] Cmd_Remind => NotDefined(nameof(Cmd_Remind));
    public static byte[] UpdateMode_Set_First => NotDefined(nameof(UpdateMode_Set_First));
    public static byte[] UpdateMode_Set_Second => NotDefined(nameof(UpdateMode_Set_Second));
}
