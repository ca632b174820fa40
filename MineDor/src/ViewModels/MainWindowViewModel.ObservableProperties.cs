/*
 * Holds the main window's bindable state as private backing fields. The CommunityToolkit source
 * generator turns each [ObservableProperty] field into a public property named without the
 * underscore and with a capital first letter (for example _lightsOn becomes LightsOn). That
 * property raises PropertyChanged only when it is set to a different value.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Avalonia.Collections;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using HidLibrary;
using MineDor.Models;
using MineDor.Services;
using Color = Avalonia.Media.Color;
using Ellipse = Avalonia.Controls.Shapes.Ellipse;

namespace MineDor.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    #region Observable Properties

    /// <summary>
    /// Nullable, so having no auto-standby choice selected is represented as null.
    /// </summary>
    [ObservableProperty] private KeyValuePair<string, int>? _selectedAutoStandbyItem;
    [ObservableProperty] private bool _brightnessEnabled;
    [ObservableProperty] private bool _muted;
    [ObservableProperty] private bool _lightsOn;
    [ObservableProperty] private bool _nightMode;
    [ObservableProperty] private bool _autoStandby;
    [ObservableProperty] private bool _screenSamplerServiceRunning;
    [ObservableProperty] private bool _ignoreSubwooferLevel;
    [ObservableProperty] private bool _secondaryColorVisible;
    [ObservableProperty] private bool _primaryColorVisible;
    [ObservableProperty] private bool _isDynamicLightingEnabled;
    [ObservableProperty] private CustomColor _customColor;
    /// <summary>
    /// The only field here with an initial value. Because the field is set directly rather than
    /// through the generated property, this starting true raises no change notification.
    /// </summary>
    [ObservableProperty] private bool _selectedUITones = true;
    /// <summary>
    /// Assigning a new collection notifies through the property. Adding or removing items notifies
    /// only through the collection's own CollectionChanged.
    /// </summary>
    [ObservableProperty] private ObservableCollection<MusicReactColor> _musicReactColors;
    [ObservableProperty] private ObservableCollection<MusicReactPresetViewModel> _musicReactPresets;
    [ObservableProperty] private MusicReactPresetViewModel _selectedMusicReactPreset;
    [ObservableProperty] private MusicReactColor _selectedMusicReactColor;
    [ObservableProperty] private bool _musicReactColorSelectionVisible;
    [ObservableProperty] private bool _showAdvancedSettings;
    [ObservableProperty] private bool _dynamicLightingActive;
    [ObservableProperty] private bool _rainbowDefaultCustomToggle;
    [ObservableProperty] private bool _breatheDefaultCustomToggle;
    [ObservableProperty] private bool _staticDefaultCustomToggle;
    [ObservableProperty] private bool _musicReactDefaultCustomToggle;
    [ObservableProperty] private bool _auroraCoolWarmToggle;
    [ObservableProperty] private bool _firstLaunch;
    [ObservableProperty] private bool _cdcDeviceConnected;
    [ObservableProperty] private string _productName;
    [ObservableProperty] private string _fullSerialNumber;
    [ObservableProperty] private string _macAddress;
    [ObservableProperty] private string _currentVersion;
    [ObservableProperty] private string _firmwareVersion;
    /// <summary>
    /// Works the same way as the music-react collections: replacing the collection and editing its
    /// items notify through separate events.
    /// </summary>
    [ObservableProperty] private ObservableCollection<EQBand> _currentPeqValues;
    /// <summary>
    /// A plain List does not report item changes, so bindings refresh only when the whole list is
    /// reassigned.
    /// </summary>
    [ObservableProperty] private List<KeyValuePair<string, int>> _autoStandbyOptions;

    #endregion
}
