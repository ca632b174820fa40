using MineDor.Models;

namespace MineDor.Data;

/// <summary>
/// Command identifiers sent to the speakers over HID. Each entry is a shared static instance, so
/// changing one of its properties at runtime changes it for every caller. Identifiers must stay
/// unique, and the declaration order here does not follow the numeric order.
/// </summary>
public static class Commands
{
    public static readonly HidCommand InputSource = new() { CommandId = 0x01 };
    public static readonly HidCommand BtPairing = new() { CommandId = 0x02 };
    public static readonly HidCommand MasterVolume = new() { CommandId = 0x03 };
    public static readonly HidCommand SubwooferLevel = new() { CommandId = 0x04 };

    public static readonly HidCommand LightMode = new() { CommandId = 0x0B };
    public static readonly HidCommand Mute = new() { CommandId = 0x0C };
    public static readonly HidCommand NightMode = new() { CommandId = 0x0D };

    public static readonly HidCommand SoundMode = new() { CommandId = 0x08 };
    public static readonly HidCommand EQPreset = new() { CommandId = 0x09 };
    /// <summary>
    /// Carries 48 data bytes, which is 6 bands at 8 bytes each. LengthByte1 is 7 more than
    /// DataLength (the frame's whole length), and CustomRGB (6 to 13), LedLevel and
    /// AutoStandbyTimeout (2 to 9) and CustomLightingMode (36 to 43) set the pair to match each other
    /// the same way, so DataLength and LengthByte1 must change together.
    /// </summary>
    public static readonly HidCommand ParametricEq = new() { CommandId = 0x0A, DataLength = 48, LengthByte1 = 55 };
    public static readonly HidCommand LedLevel = new() { CommandId = 0x0F, DataLength = 2, LengthByte1 = 9 };
    public static readonly HidCommand UiTones = new() { CommandId = 0x10, DataLength = 1 };
    public static readonly HidCommand AutoStandby = new() { CommandId = 0x14 };
    public static readonly HidCommand PowerState = new() { CommandId = 0x16 };
    public static readonly HidCommand FactoryReset = new() { CommandId = 0x19 };
    public static readonly HidCommand CustomRGB = new() { CommandId = 0x1A, DataLength = 6, LengthByte1 = 13 };
    public static readonly HidCommand AutoStandbyTimeout = new() { CommandId = 0x18, DataLength = 2, LengthByte1 = 9 };
    public static readonly HidCommand CustomLightingMode = new() { CommandId = 0x11, DataLength = 36, LengthByte1 = 43};

    /// <summary>
    /// Track controls use identifiers 0x05 to 0x07, in the gap between the volume and sound mode
    /// commands above.
    /// </summary>
    public static class TrackControls
    {
        public static readonly HidCommand PlayPause = new() { CommandId = 0x05 };
        public static readonly HidCommand PreviousTrack = new() { CommandId = 0x07 };
        public static readonly HidCommand NextTrack = new() { CommandId = 0x06 };
    }
}
