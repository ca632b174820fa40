using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Media;
using Avalonia.Styling;

using CommunityToolkit.Mvvm.ComponentModel;

namespace MineDor.Models;

/// <summary>
/// Marks a preference property as holding private data; it can only be applied to properties, and
/// nothing in this file reads it, so any effect comes from code that inspects properties by
/// reflection.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PrivateDataAttribute : Attribute;

/// <summary>
/// Represents the user preferences for the application.
/// </summary>
public class UserPreferences
{
    #region Properties

    /// <summary>
    /// Determines whether the application should start with Windows.
    /// </summary>
    public bool StartWithWindows { get; set; } = true;

    /// <summary>
    /// Determines whether the application should minimize to the system tray.
    /// </summary>
    public bool CloseToTray { get; set; } = true;

    /// <summary>
    /// Determines whether screen sync is enabled.
    /// </summary>
    public bool EnableScreenSync { get; set; } = true;

    /// <summary>
    /// Determines whether developer mode is enabled.
    /// </summary>
    public bool DeveloperMode { get; set; } = false;

    /// <summary>
    /// Determines whether product should update automatically.
    /// </summary>
    public bool AutoProductUpdate { get; set; } = true;

    /// <summary>
    /// Determines whether product should play sounds during UI interactions.
    /// </summary>
    public bool UITone { get; set; } = true;

    /// <summary>
    /// This is the time for AutoProductUpdate.
    /// It stores the targeted time of the day to check for update.
    /// If this time is lapsed, then App will check for updates on startup.
    /// </summary>
    public TimeSpan AutoProductUpdateTime { get; set; } = new(3, 0, 0); // 3 AM

    /// <summary>
    /// Indicates whether the show advanced settings is enabled.
    /// </summary>
    public bool ShowAdvancedSettings { get; set; } = false;

    /// <summary>
    /// Indicates whether the app should always be in front al all time.
    /// </summary>
    public bool AlwaysOnTop { get; set; } = true;

    /// <summary>
    /// Gets or sets the hex value of the user's preferred color for the app's UI. This is hex value of the color.
    /// </summary>
    public string UserPreferedColor { get; set; } = ColorToHexConverter.ToHexString(Colors.Red, AlphaComponentPosition.Leading, true, false);

    /// <summary>
    /// Gets or sets the performance mode selected by the user. 0 is for performance and 1 is for efficiency.
    /// </summary>
    public int SelectedPerformanceMode { get; set; }

    /// <summary>
    /// Gets or sets the name of the MusicReact color preset.
    /// </summary>
    public string MusicReactPreset { get; set; } = "Default";

    /// <summary>
    /// Gets or sets the custom PEQ values for the speakers.
    /// </summary>
    public List<EQBand> CustomPeqValues { get; set; } = [];

    /// <summary>
    /// Gets or sets the base preset index used to create custom PEQ.
    /// </summary>
    public int CustomPeqBasePresetIndex { get; set; } = -1;

    /// <summary>
    /// Gets or sets whether the Music React Default toggle is enabled or disabled.
    /// </summary>
    public bool MusicReactDefaultCustomToggle { get; set; } = true;

    /// <summary>
    /// Determines whether screen sync is using a cooler or warm like for Aurora preset only.
    /// </summary>
    public bool AuroraCoolWarmToggle { get; set; } = true;

    /// <summary>
    /// Determines the smoothing for screen sync.
    /// </summary>
    public double SmoothingFactor { get; set; } = 50;

    /// <summary>
    /// Determines the vibrancy for screen sync. Unset = 100, Muted = 50, Vibrant = 200.
    /// </summary>
    public double Vibrancy { get; set; } = 100;

    /// <summary>
    /// Contains a collection of the hashed MAC addresses.
    /// Those hashed MAC addresses are suppose to contain device's usage information. 
    /// </summary>
    public HashSet<string> RegisteredMacAddresses { get; set; } = [];

    #endregion
}
