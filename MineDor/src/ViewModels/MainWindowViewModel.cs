using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MineDor.Data;
using MineDor.Enums;
using MineDor.Interface;
using MineDor.Models;
using MineDor.Services;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ISeries = LiveChartsCore.ISeries;

namespace MineDor.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    // Constants
    private const int ANONYMOUS_USER_ID = -1;

    [ObservableProperty] public HidDeviceWrapper currentDevice;

    // Flag to prevent circular updates when adjusting SecondaryColor from primary slider changes
    private bool _isUpdatingFromSliderAdjustment = false;

    [ObservableProperty] public Color listBoxColor;

    [ObservableProperty] public HsvColor sliderColor;
    [ObservableProperty] public ISeries[] soundModeSeries;
    [ObservableProperty] public int ledLevel;
    [ObservableProperty] public int masterVolume;
    [ObservableProperty] public int hidErrorCount;
    [ObservableProperty] public int hidSuccessCount;
    [ObservableProperty] public double subwooferLevel;
    [ObservableProperty] public PerformanceMode selectedPerformanceMode;
    [ObservableProperty] public int selectedEqPresetIndex;

    [ObservableProperty] public int selectedLightModeIndex;

    [ObservableProperty] public int selectedSoundModeIndex;
    [ObservableProperty] public int selectedAutoStandbyIndex;
    [ObservableProperty] public KeyValuePair<string, int>? selectedLightModeItem;
    [ObservableProperty] public KeyValuePair<string, int>? selectedSoundModeItem;
    [ObservableProperty] public KeyValuePair<string, int>? selectedAutoStandbyItem;
    [ObservableProperty] public bool brightnessEnabled;
    [ObservableProperty] public bool muted;
    [ObservableProperty] public bool lightsOn;
    [ObservableProperty] public bool nightMode;
    [ObservableProperty] public bool autoStandby;
    [ObservableProperty] public bool screenSamplerServiceRunning;
    [ObservableProperty] public bool ignoreSubwooferLevel;

    [ObservableProperty] public bool secondaryColorVisible;

    [ObservableProperty] public bool primaryColorVisible;
    [ObservableProperty] public bool isDynamicLightingEnabled;

    [ObservableProperty] public CustomColor customColor;

    [ObservableProperty] public bool selectedUITones;
    [ObservableProperty] public ObservableCollection<MusicReactColor> musicReactColors;

    [ObservableProperty] public ObservableCollection<MusicReactPresetViewModel> musicReactPresets;

    [ObservableProperty] public MusicReactPresetViewModel selectedMusicReactPreset;

    [ObservableProperty] public MusicReactColor selectedMusicReactColor;
    [ObservableProperty] public bool musicReactColorSelectionVisible;
    [ObservableProperty] public bool showAdvancedSettings;

    // Dynamic Lighting fields
    [ObservableProperty]
    private bool _dynamicLightingActive;
    
    // Method to set the last changed band index (called from view)
    public void SetLastChangedBand(int bandIndex)
    {
        // Stored only. The view calls this and the field is read elsewhere in the class.
        _lastChangedBandIndex = bandIndex;
    }

    // Method to set the updating from slider adjustment flag (called from view)
    public void SetUpdatingFromSliderAdjustment(bool isUpdating)
    {
        // The view sets this around slider-driven SecondaryColor changes to stop property handlers
        // feeding back into each other. It must be reset to false afterwards.
        _isUpdatingFromSliderAdjustment = isUpdating;
    }

    [ObservableProperty] public bool breatheDefaultCustomToggle;
    
    [ObservableProperty] public bool staticDefaultCustomToggle;
    
    [ObservableProperty] public bool cdcDeviceConnected;

    // Predefined colors for the ListView
    public List<Avalonia.Media.Color> PredefinedColors { get; set; }
    
    // Property to track if dynamic lighting is read-only (for FB devices)
    public bool IsDynamicLightingReadOnly => SelectedLightModeIndex == 6; // 6 = Dynamic Lighting
    
    // Property to track if the ComboBox should be enabled
    public bool IsComboBoxEnabled => SelectedLightModeIndex != 6; // 6 = Dynamic Lighting
    
    // Property to track if dynamic lighting is inactive (for control enablement)
    public bool DynamicLightingInactive => !DynamicLightingActive;
    
    // Properties to track if preset options should be shown
    public bool ShowPrimaryColorOption => SelectedLightModeIndex == 1 || SelectedLightModeIndex == 2; // 1 = Breathe, 2 = Static
    /// <summary>
    /// Presets show only in Music React's custom state. This must be re-raised whenever
    /// MusicReactDefaultCustomToggle changes.
    /// </summary>
    public bool ShowMusicReactPresets => SelectedLightModeIndex == 4 && !MusicReactDefaultCustomToggle; // 4 = Music React and custom mode
    
    // Properties to track which toggles should be shown for each mode
    public bool ShowRainbowToggle => SelectedLightModeIndex == 0; // 0 = Rainbow
    public bool ShowBreatheToggle => SelectedLightModeIndex == 1; // 1 = Breathe
    public bool ShowStaticToggle => SelectedLightModeIndex == 2; // 2 = Static
    public bool ShowAuroraToggle => SelectedLightModeIndex == 3; // 3 = Aurora
    public bool ShowAuroraPresets => SelectedLightModeIndex == 3 && AuroraCoolWarmToggle; // 3 = Aurora with custom mode
    public bool ShowMusicReactToggle => SelectedLightModeIndex == 4; // 4 = Music React
    /// <summary>
    /// Hidden for Screen React (5) and Dynamic Lighting (6).
    /// </summary>
    public bool ShowBrightnessSlider => SelectedLightModeIndex != 6 && SelectedLightModeIndex != 5; // 6 = Dynamic Lighting, 5 = Screen React
    
    // Description of the currently selected light mode
    public string SelectedLightModeDescription =>
        LightModeDescriptions.TryGetValue(SelectedLightModeIndex, out var description) ? description : "";

    public UserPreferences UserPreferences => App.UserPreferences;
    
    
    
    // Property to show/hide navigation menu
    [ObservableProperty] public bool showNavMenu = false;
    
    // Property to show/hide log viewer
    [ObservableProperty] public bool showLogViewer = false;

    [RelayCommand]
    public Task SendDefaultCommand()
    {
        // Returns a completed task instead of throwing when no device is attached.
        if (CurrentDevice == null)
            return Task.CompletedTask;

        try
        {
            // Six zero bytes sent as the CustomRGB payload.
            byte[] defaultCommand = new byte[6];
            
            
            CurrentDevice.WriteReport(Commands.CustomRGB, defaultCommand);
            
        }
        catch (Exception ex)
        {
            // Write failures are only logged; the command still completes normally.
            App.LoggingService.LogError("SendDefaultCommand - Failed to send default CustomRGB command", ex);
        }
        
        return Task.CompletedTask;
    }
    
    
    /// <summary>
    /// Manually refresh the device state and sync it with the UI
    /// </summary>
    [RelayCommand]
    public async Task RefreshDeviceStateCommand()
    {
        if (CurrentDevice != null)
        {
            App.LoggingService.LogInfo("RefreshDeviceStateCommand - Manual refresh requested");
            // Not an app load, so a device already in ScreenReact does not restart the screen
            // react service here.
            await RefreshDeviceState();
        }
    }

    /// <summary>
    /// Force refresh the UI dropdowns to prevent them from becoming out of sync
    /// This method is called when the UI might have become out of sync with the ListView
    /// </summary>
    public void ForceDropdownRefresh()
    {
        App.LoggingService.LogInfo("ForceDropdownRefresh - Forcing UI refresh for dropdowns");
        
        // Force refresh of the bound properties
        OnPropertyChanged(nameof(SelectedLightModeIndex));
        // Only raises notifications; no backing value changes, so the bindings just re-read what
        // they already hold.
        OnPropertyChanged(nameof(SelectedLightModeItem));
        OnPropertyChanged(nameof(LightModeOptions));
        OnPropertyChanged(nameof(SelectedSoundModeIndex));
        OnPropertyChanged(nameof(SelectedSoundModeItem));
        OnPropertyChanged(nameof(SoundModeOptions));
        
        App.LoggingService.LogInfo("ForceDropdownRefresh - UI refresh completed");
    }

    /// <summary>
    /// Force refresh the UI dropdowns when external devices change settings
    /// </summary>
    public void ForceExternalDeviceRefresh()
    {
        
        // Multiple refresh cycles to ensure UI updates properly
        for (int i = 0; i < 3; i++)
        {
            // Force refresh of the bound properties
            OnPropertyChanged(nameof(SelectedLightModeIndex));
            OnPropertyChanged(nameof(SelectedLightModeItem));
            OnPropertyChanged(nameof(LightModeOptions));
            OnPropertyChanged(nameof(SelectedSoundModeIndex));
            OnPropertyChanged(nameof(SelectedSoundModeItem));
            OnPropertyChanged(nameof(SoundModeOptions));

            // Force collection refresh for dropdowns - create new collections to trigger proper updates
            var tempLightModeOptions = lightModeOptions.ToList();
            var tempSoundModeOptions = soundModeOptions.ToList();

            // Clear and re-add to force ComboBox refresh
            lightModeOptions.Clear();
            soundModeOptions.Clear();
            
            OnPropertyChanged(nameof(LightModeOptions));
            OnPropertyChanged(nameof(SoundModeOptions));

            // Re-add the items
            lightModeOptions.AddRange(tempLightModeOptions);
            soundModeOptions.AddRange(tempSoundModeOptions);

            OnPropertyChanged(nameof(LightModeOptions));
            OnPropertyChanged(nameof(SoundModeOptions));

            // Refresh the selections after the collections were rebuilt
            OnPropertyChanged(nameof(SelectedLightModeIndex));
            OnPropertyChanged(nameof(SelectedSoundModeIndex));
            OnPropertyChanged(nameof(SelectedLightModeItem));
            OnPropertyChanged(nameof(SelectedSoundModeItem));
        }
    }
    
    
    /// <summary>
    /// Read device RGB state and update toggle states to reflect current device state
    /// </summary>
    public void ReadDeviceRGBStateAndUpdateToggles()
    {
        // Returns quietly when there is no device or no colour data, so the toggles keep their
        // last state.
        if (CurrentDevice?.CustomRGB == null)
            return;

        try
        {
            var currentRGB = CurrentDevice.CustomRGB;
            
            // Update toggle states based on current device RGB
            UpdateToggleStatesFromDeviceState(currentRGB);
        }
        catch (Exception ex)
        {
            // Only the exception message is logged; the stack trace is dropped.
            App.LoggingService.LogError($"Failed to read device RGB state: {ex.Message}", null);
        }
    }
    
    /// <summary>
    /// Check if the given RGB values match a default state
    /// </summary>
    private bool IsDefaultRGBState(CustomColor rgbValues)
    {
        if (rgbValues == null)
            return false;

        return rgbValues.IsDefaultState();
    }
    

    /// <summary>
    /// Read current device RGB values and update UI controls accordingly
    /// </summary>
    private void SyncDeviceStateWithUI()
    {
        if (CurrentDevice == null)
            return;

        try
        {
            // Read the current device RGB state and update toggles
            ReadDeviceRGBStateAndUpdateToggles();

        }
        catch (Exception ex)
        {
            App.LoggingService.LogError($"Failed to sync device state with UI: {ex.Message}", null);
        }
    }

    private void UpdateToggleStatesFromDeviceState(CustomColor currentRGB)
    {
        // A null colour set counts as not default, so Music React shows custom for it.
        bool isDefaultState = IsDefaultRGBState(currentRGB);

        switch (SelectedLightModeIndex)
        {
            case 1: // Breathe
                BreatheDefaultCustomToggle = false; // Always custom for Breathe
                break;
            case 2: // Static
                StaticDefaultCustomToggle = false; // Always custom for Static
                break;
            case 3: // Aurora
                // Read the actual colors set on the device
                if (currentRGB != null)
                {
                    var primaryColor = currentRGB.Primary;
                    var secondaryColor = currentRGB.Secondary;
                    
                    // Only these exact colour pairs count as a preset. Cool is primary (0,0,255)
                    // with secondary (0,255,255); warm is primary (255,0,0) with secondary
                    // (255,127,0). An off-by-one channel falls into the unknown branch.
                    bool isCoolAurora = primaryColor.R == 0 && primaryColor.G == 0 && primaryColor.B == 255 && 
                                       secondaryColor.R == 0 && secondaryColor.G == 255 && secondaryColor.B == 255;
                    bool isWarmAurora = primaryColor.R == 255 && primaryColor.G == 0 && primaryColor.B == 0 && 
                                       secondaryColor.R == 255 && secondaryColor.G == 127 && secondaryColor.B == 0;
                    
                    if (isCoolAurora)
                    {
                        AuroraCoolWarmToggle = true; // Cool
                        App.LoggingService.LogInfo("UpdateToggleStatesFromDeviceState - Aurora detected as Cool");
                    }
                    else if (isWarmAurora)
                    {
                        AuroraCoolWarmToggle = false; // Warm
                        App.LoggingService.LogInfo("UpdateToggleStatesFromDeviceState - Aurora detected as Warm");
                    }
                    else
                    {
                        // Unknown colors, default to Cool
                        AuroraCoolWarmToggle = true;
                        App.LoggingService.LogInfo("UpdateToggleStatesFromDeviceState - Aurora unknown colors, defaulting to Cool");
                    }
                }
                break;
            case 4: // Music React
                // Music React is the only mode whose toggle follows the device colours. Breathe
                // and Static are forced to custom no matter what isDefaultState says.
                MusicReactDefaultCustomToggle = isDefaultState;
                break;
        }

        // Update computed properties
        OnPropertyChanged(nameof(ShowPrimaryColorOption));
        OnPropertyChanged(nameof(ShowMusicReactPresets));
        OnPropertyChanged(nameof(ShowAuroraPresets));
    }

    /// <summary>
    /// Sync device state and read current RGB values to update local state and UI
    /// </summary>
    private async Task RefreshDeviceState(bool isAppLoad = false)
    {
        if (CurrentDevice == null)
            return;

        try
        {
            App.LoggingService.LogInfo("RefreshDeviceState - Starting device state refresh");
            
            // Refresh the device state from hardware
            CurrentDevice.RefreshState();
            
            // Small delay to ensure state is properly updated
            await Task.Delay(200);
            
            // Get the current device state
            var deviceLightMode = CurrentDevice.LightMode;
            var currentUIMode = SelectedLightModeIndex;
            
            App.LoggingService.LogInfo($"RefreshDeviceState - Device LightMode: {deviceLightMode}, UI LightMode: {currentUIMode}");
            // The first report raises no event for a zero byte (Rainbow), so on load the light
            // mode is handed to the handler as a device change.
            if (isAppLoad) CurrentDeviceOnValueChanged(CurrentDevice, new ValueChangedArgs("LightMode", (byte)deviceLightMode));
            
            // Map device LightMode to UI index
            int deviceUIMode = deviceLightMode switch
            {
                Enums.LightMode.Rainbow => 0, // Rainbow
                Enums.LightMode.Breathe => 1, // Breathe
                Enums.LightMode.Static => 2, // Static
                Enums.LightMode.Aurora => 3, // Aurora
                Enums.LightMode.MusicReact => 4, // Music React
                Enums.LightMode.ScreenReact => 5, // Screen React ("Stream React" in UI)
                Enums.LightMode.DynamicLighting => 6, // Dynamic Lighting
                Enums.LightMode.DynamicLightingFB => 6, // Dynamic Lighting
                _ => 2 // Default to Static
            };
            
            // Update lighting mode if it's different from UI
            if (currentUIMode != deviceUIMode)
            {
                App.LoggingService.LogInfo($"RefreshDeviceState - Lighting mode mismatch detected! Device: {deviceLightMode}, UI: {currentUIMode}, Updating UI to: {deviceUIMode}");
                
                // The UI should only be updated to match what the device already has
                SelectedLightModeIndex = deviceUIMode;
                // Indexes lightModeOptions by the mapped mode (0 to 6), so the list must hold at
                // least seven entries in that order or this throws and the catch below only logs
                // it.
                SelectedLightModeItem = lightModeOptions[deviceUIMode];
                App.LoggingService.LogInfo($"RefreshDeviceState - SelectedLightModeItem set to: {SelectedLightModeItem?.Key}");
                
                OnPropertyChanged(nameof(SelectedLightModeIndex));
                OnPropertyChanged(nameof(SelectedLightModeItem));
                
                // Force a delayed refresh to ensure UI updates properly
                _ = Task.Run(async () =>
                {
                    await Task.Delay(50);
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // Temporarily remove and re-add items to force ComboBox refresh
                        var tempOptions = lightModeOptions.ToList();
                        lightModeOptions.Clear();
                        OnPropertyChanged(nameof(LightModeOptions));
                        
                        // Small delay to ensure the UI processes the clear operation
                        _ = Task.Delay(10).ContinueWith(_ =>
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                lightModeOptions.AddRange(tempOptions);
                                // The index is raised again after the items return, so the
                                // ComboBox selects against the repopulated list rather than the
                                // empty one.
                                OnPropertyChanged(nameof(LightModeOptions));
                                OnPropertyChanged(nameof(SelectedLightModeIndex));
                                App.LoggingService.LogInfo("RefreshDeviceState - Forced UI refresh completed for LightMode");
                            });
                        });
                    });
                });
            }
            
            // Get the current sound mode
            var deviceSoundMode = CurrentDevice.SoundMode;
            var currentSoundUIMode = SelectedSoundModeIndex;
            
            // Map device SoundMode to UI index (device uses 1-based, UI uses 0-based)
            int deviceSoundUIMode = (byte)deviceSoundMode - 1;
            
            // Update sound mode if it's different from UI
            if (deviceSoundUIMode >= 0 && deviceSoundUIMode < soundModeOptions.Count && currentSoundUIMode != deviceSoundUIMode)
            {
                App.LoggingService.LogInfo($"RefreshDeviceState - Sound mode mismatch detected! Device: {deviceSoundMode}, UI: {currentSoundUIMode}, Updating UI to: {deviceSoundUIMode}");
                
                // The UI should only be updated to match what the device already has
                SelectedSoundModeIndex = deviceSoundUIMode;
                SelectedSoundModeItem = soundModeOptions[deviceSoundUIMode];
                OnPropertyChanged(nameof(SelectedSoundModeIndex));
                OnPropertyChanged(nameof(SelectedSoundModeItem));
                
                // Force a delayed refresh to ensure UI updates properly
                _ = Task.Run(async () =>
                {
                    await Task.Delay(50);
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // Temporarily remove and re-add items to force ComboBox refresh
                        var tempSoundOptions = soundModeOptions.ToList();
                        soundModeOptions.Clear();
                        OnPropertyChanged(nameof(SoundModeOptions));
                        
                        // Small delay to ensure the UI processes the clear operation
                        _ = Task.Delay(10).ContinueWith(_ =>
                        {
                            Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                soundModeOptions.AddRange(tempSoundOptions);
                                OnPropertyChanged(nameof(SoundModeOptions));
                                OnPropertyChanged(nameof(SelectedSoundModeIndex));
                            });
                        });
                    });
                });
            }
            
            // Check if screen react is enabled on device load (light mode 7)
            if (isAppLoad && deviceLightMode == Enums.LightMode.ScreenReact)
            {
                App.LoggingService.LogInfo("RefreshDeviceState - Light mode 7 (ScreenReact) detected on app load, restarting screen react service");
                await RestartScreenReactService();
            }
            
            // Read the current device RGB state and update toggles
            SyncDeviceStateWithUI();
            
            // For Aurora mode, ensure proper state synchronization with delay
            if (SelectedLightModeIndex == 3) // Aurora
            {
                await SyncAuroraStateWithDevice();
            }
            
            App.LoggingService.LogInfo("RefreshDeviceState - Device state refresh completed");
        }
        catch (Exception ex)
        {
            App.LoggingService.LogError($"RefreshDeviceState - Error: {ex.Message}", null);
        }
    }

    // CDC recovery state to prevent endless loops
    private bool _isCdcRecoveryInProgress = false;
    
    // Cached device connection
    private HidDeviceWrapper _cachedDevice;
    
    // Cached firmware check scheduled off the constructor path
    private System.Threading.Timer _firmwareCheckTimer;

    // Debounce timer for automatic AURORA state sync
    private System.Threading.Timer _auroraStateSyncTimer;

}
