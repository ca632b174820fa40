namespace MineDor.Enums;

// Device values: the raw enum value is the byte the device sends and takes (HidDeviceWrapper.ParseStateBuffer,
// MainWindowViewModel.SetLightMode/ChangeInput); the numbers are those the code's comments and state report give.

/// <summary>Light mode, state report byte 13 and the LightMode command's data byte.</summary>
public enum LightMode : byte
{
    Rainbow = 0,
    Breathe = 1,
    Static = 2,
    Aurora = 3,
    MusicReact = 4,
    ScreenReact = 7,
    DynamicLighting = 8,
    DynamicLightingFB = 9,
    Off = 10
}

/// <summary>Sound mode, 1-based on the wire (state report byte 11).</summary>
public enum SoundMode : byte
{
    Movie = 1,
    Music = 2,
    VirtualSurround = 3
}

/// <summary>Input source, state report byte 6.</summary>
public enum InputSource : byte
{
    BT = 0
}

/// <summary>Bluetooth pairing status, state report byte 7.</summary>
public enum BtPairing : byte { }

/// <summary>Play/pause state, state report byte 10.</summary>
public enum PlayPauseState : byte { }

/// <summary>EQ preset, state report byte 12.</summary>
public enum EQPreset : byte { }

/// <summary>Screen React sampling mode, saved as an int in the user preferences.</summary>
public enum PerformanceMode
{
    Default = 0,
    Quality = 1,
    Performance = 2
}
