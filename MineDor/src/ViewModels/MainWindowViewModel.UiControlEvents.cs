using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MineDor.Models;
using MineDor.Services;
using MineDor.Enums;
using MineDor.Extensions;
using Solralia.Common;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using MineDor.Interface;
using Microsoft.Win32;
using MineDor.ViewModels;

namespace MineDor.ViewModels;

/// <summary>
///     Main window view model for MineDor application
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    #region UI Control Events & Actions
    /*  =============================
     *      BEGIN UI CONTROL EVENTS & ACTIONS, which for most part should form a noticable "wall of code", when user clicks certain
     *      control. Other logic like "auto powering on/off" etc.. is done in "Core Logic Functions"
     *  =============================
     */
    
    #region UI Observable Properties & Delegate Handlers
    
    [ObservableProperty]
    private List<KeyValuePair<string, int>> lightModeOptions = MineDor.Models.DeviceOptions.LightModeOptions.ToList();

    [ObservableProperty] 
    private List<KeyValuePair<string, int>> soundModeOptions = MineDor.Models.DeviceOptions.SoundModeOptions.ToList();
    [ObservableProperty]
    private bool showNavMenu = true;

    [ObservableProperty]
    private bool showLogViewer;


    /// <summary>
    /// Handle screen sync polling rate changes
    /// </summary>
    [ObservableProperty] 
    private int screenSyncPollingRate;

    /// <summary>
    /// Handle brightness level changes and send to device
    /// </summary>
    [ObservableProperty] 
    private int brightnessLevel = 3;
    

    /// <summary>
    /// Handle subwoofer level changes
    /// </summary>
    [ObservableProperty] 
    private double subwooferLevel = 1.0;
    

    [ObservableProperty] 
    private double smoothingFactor = 0.15;

    [ObservableProperty] 
    private double vibrancy = 1.5;

    [ObservableProperty] 
    private PerformanceMode selectedPerformanceMode = PerformanceMode.Medium;
    #endregion
    #region Button Command Handlers
    /// <summary>
    /// Handle light mode selection and execute corresponding action
    /// </summary>
    [ObservableProperty] 
    private int selectedLightModeIndex = 0;


    [ObservableProperty] 
    private MusicReactColor? selectedMusicReactColor = MusicReactColorList.DefaultColor;
    
    // Add logging to track changes to SelectedMusicReactColor

    [ObservableProperty]
    private bool showAdvancedSettings;
    

    [ObservableProperty] 
    private bool dynamicLightingActive = false;
    

    // Flags that make some of the "one click" operations to happen
    // Default is asynchronous "run in background" :) I am really lazy to put "asych" before all these...
    [ObservableProperty] 
    private bool rainbowDefaultCustomToggle = false;
    
    [ObservableProperty] 
    private bool breatheDefaultCustomToggle = false;

    [ObservableProperty] 
    private bool staticDefaultCustomToggle = false;



    [ObservableProperty]
    private bool musicReactDefaultCustomToggle = true;

    [ObservableProperty]
    private bool auroraCoolWarmToggle = false;
    
    
    #endregion Observable Properties & Delegate Handlers

    #region Relay Commands
    [RelayCommand]
    private async Task SendDefaultCommand()
    {
        App.LoggingService.LogInfo($"SendDefaultCommand called - LightModeIndex: {SelectedLightModeIndex}, RainbowToggle: {RainbowDefaultCustomToggle}, BreatheToggle: {BreatheDefaultCustomToggle}");
        // Handle different light modes
        if (SelectedLightModeIndex >= 0 && SelectedLightModeIndex < (int)DeviceOptions.LIGHTMODE_OPTION.Count)
        {
            // Capture the current selected index to avoid race conditions during long operations
            var selectedIndex = SelectedLightModeIndex;
            await ExecuteLightModeActionForDefaults(selectedIndex);
        }
    }

    [RelayCommand]
    private async Task RefreshDeviceStateCommand()
    {
        await RefreshDeviceState();
    }
    #endregion Relay Commands

    [RelayCommand]
    private void SetLedLevel()
    {
        _ = Task.Run(async () => await SetBrightness());
    }

    /// <summary>
    /// Connect to device command - moved from NavigationView
    /// </summary>
    [RelayCommand]
    private async Task ConnectToDevice(HidDeviceWrapper? device)
    {
        if (device != null)
        {
            await ConnectToDevice(device, CancellationToken.None);
        }
        else
        {
            App.LoggingService.LogWarning("ConnectToDevice called with null device");
        }
    }

    /// <summary>
    /// Start screen polling command - moved from NavigationView
    /// </summary>
    [RelayCommand]
    private async Task StartScreenPolling()
    {
        await StartScreenReactService();
    }

    #region Relay Commands

    /// <summary>
    /// Command: Set light mode based on selected option from dropdown
    /// </summary>
    [RelayCommand]
    private async Task SetLightMode(string? lightModeValue = null)
    {
        if (lightModeValue is not null)
        {
            // Convert.ToInt32 throws on non-numeric text. Null is filtered out just above.
            var lightModeIndex = Convert.ToInt32(lightModeValue);
            App.LoggingService.LogInfo($"SetLightMode called with value: {lightModeValue}, converted to index: {lightModeIndex}");
            
            // Set the UI selection first
            App.LoggingService.LogInfo($"Setting SelectedLightModeIndex from {SelectedLightModeIndex} to {lightModeIndex}");
            // The index is set first. This runs the change handler, which updates the UI and syncs
            // state before the device action runs.
            SelectedLightModeIndex = lightModeIndex;
            
            // SolraliaLightingService will handle the actual device command through ExecuteLightModeAction
            
            await ExecuteLightModeAction(lightModeIndex);
        }
    }

    /// <summary>
    /// Command: Set sound mode from dropdown
    /// </summary>
    [RelayCommand]
    private async Task SetSoundMode(string? soundModeValue = null)
    {
        // Convert.ToInt32 throws on non-numeric text. A null value does nothing.
        await Task.Delay(1); // Minimal async operation to satisfy compiler
        if (soundModeValue is not null)
        {
            var soundModeIndex = Convert.ToInt32(soundModeValue);
            MineDor.Services.SoundService.SetSoundMode(soundModeIndex);
            // Don't refresh - command sheet already validates
        }
    }


    /// <summary>
    /// Handle auto standby timer mode from dropdown
    /// </summary>
    [RelayCommand]
    private async Task SetAutoStandbyTimer(int value)
    {
        await MineDor.Services.SoundService.SetAutoStandbyTimer(value);
        // Don't refresh - command sheet already validates
    }
    
    /// <summary>
    /// Handle EQ preset selection
    /// </summary>
    [RelayCommand]
    private async Task SetEQPreset()
    {
        await EqualizerService.ApplyCurrentEqPresetAsync();
    }
    
    /// <summary>
    /// Apply current EQ values to device by toggling EQ off and on
    /// </summary>
    [RelayCommand]
    private async Task ApplyCurrentEqValuesToDevice()
    {
        App.LoggingService.LogInfo("ApplyCurrentEqValuesToDevice - Applying current EQ values to device");
        
        // Apply the current EQ values (already set on device) by toggling EQ off and on
        await EqualizerService.ApplyCurrentEqValuesToDeviceAsync();
    }
    
    /// <summary>
    /// Handle brightness level changes from slider
    /// </summary>
    [RelayCommand]
    private async Task SetBrightness()
    {
        await MineDor.Services.SolraliaLightingService.SetBrightness(BrightnessLevel);
        // Don't refresh - brightness commands are validated by command sheet
        // Refreshing enabled StaticDefaultCustomToggle interference
    }

    [RelayCommand]
    private async Task SetSubLevel(double level)
    {
        App.LoggingService.LogInfo($"SetSubLevel called with value: {level}");
        // The level is stored as float, so the persisted value may differ slightly from the double
        // sent to the device.
        UserPreferences.SubwooferLevel = (float)level;
        MineDor.Services.SettingsManager.Save(UserPreferences);
        
        if (CurrentDevice != null)
        {
            App.LoggingService.LogInfo("SetSubLevel - CurrentDevice available, sending to hardware");
            // Preferences are saved before the device call. A failed or missing device still keeps
            // the new level.
            var result = await CurrentDevice.SetSubwooferLevelAsync(level);
            if (result.Success)
            {
                App.LoggingService.LogInfo($"Subwoofer level set successfully to {level}");
                // Note: Not calling RefreshDeviceState here to avoid reverting user's slider movement
                // The device state has already been updated by the SetSubwooferLevelAsync call
            }
            else
            {
                App.LoggingService.LogError($"Failed to set subwoofer level: {result.ErrorMessage}");
            }
        }
        else
        {
            App.LoggingService.LogWarning("SetSubLevel - No current device available");
        }
    }

    [RelayCommand]
    private void SetMasterVolume()
    {
        // The volume task is discarded, so its failures are not observed by this command.
        _ = MineDor.Services.SoundService.SetVolumeAsync(MasterVolume);
        // Don't refresh - volume state will sync naturally
    }

    [RelayCommand]
    private void ToggleMute()
    {
        // Mute has three states. If muted but the volume was raised, mute is sent again and the
        // volume goes back to 0. If unmuted with a non-zero volume, that volume is stored and then
        // zeroed. Otherwise the stored volume is restored and mute is cleared.
        if (IsMutualMute && MasterVolume != 0)
        {
            SoundService.SetMute(true);
            MasterVolume = 0;
        }
        else if (MasterVolume != 0)
        {
            // The volume must be stored before MasterVolume is set to 0, or the later unmute would
            // restore 0.
            _lastMasterVolume = MasterVolume;
            MasterVolume = 0;
            SoundService.SetMute(true);
            IsMutualMute = true;
        }
        else
        {
            SoundService.SetMute(false);
            // This restores whatever was stored last. If nothing was stored yet, the field's
            // initial value is used.
            MasterVolume = _lastMasterVolume;
            IsMutualMute = false;
        }
    }
    
    [RelayCommand]
    private async Task ChangeInput(string? input)
    {
        // Convert.ToInt32(null) returns 0, so a null input maps to the SoundInput with value 0.
        // Non-numeric text throws.
        var source = (SoundInput)Convert.ToInt32(input);
        if (MineDor.Services.SoundService.SetInput(source))
        {
            // Don't refresh - input state will sync naturally when user needs it
            await Task.CompletedTask;
        }
    }
    
    /// <summary>
    /// Handle custom EQ value adjustments
    /// </summary>
    [RelayCommand]
    private async Task SetCustomEqValue(string position)
    {
        if (int.TryParse(position, out int pos))
        {
            // Calculate which band type this position represents
            int startingPosition = 13 - (SelectedDeviceType == SolraliaDevice.Type.TheSource ? 3 : 
                                        SelectedDeviceType == SolraliaDevice.Type.TheFives ? 8 : 1);
            // The band offset is relative to the device's first EQ position. An offset outside
            // 0..3, including a negative one, falls through to EQ_TITANIUM below.
            int bandPosition = pos - startingPosition;
            
            // Map position to audio range: 0=EQ_SUB, 1=EQ_WOOFER, 2=EQ_TITANIUM, 3=EQ_TWEET
            string currentBand = bandPosition switch
            {
                0 => MineDor.Services.SolraliaAudioService.EQ_SUB,
                1 => MineDor.Services.SolraliaAudioService.EQ_WOOFER,
                2 => MineDor.Services.SolraliaAudioService.EQ_TITANIUM,
                3 => MineDor.Services.SolraliaAudioService.EQ_TWEET,
                _ => MineDor.Services.SolraliaAudioService.EQ_TITANIUM // Default fallback
            };
            
            // Apply the equalizer using the service which handles the correct parameters
            if (CurrentDevice != null)
            {
                // The device receives the raw position, not the band offset. The band string only
                // picks which band the position applies to.
                var result = await CurrentDevice.SetEqualizerAsync(currentBand, pos);
                if (result.Success)
                {
                    App.LoggingService.LogInfo($"Custom EQ applied successfully: Band={currentBand}, Position={pos}, Value={EQValue}");
                    // Update device state cache to reflect the change immediately
                    UpdateDeviceStateCache();
                    // Notify UI of EQ value change to highlight active card
                    OnPropertyChanged(nameof(EQValue));
                }
                else
                {
                    App.LoggingService.LogWarning($"Failed to apply custom EQ: {result.ErrorMessage}");
                }
            }
        }
    }

    [RelayCommand]
    private async Task ManualCheckFirmwareUpdate()
    {
        try
        {
            // Use Tools menu to check device firmware updates (not app updates)
            var toolsService = GetToolsServiceForFirmware();
            // A null tools service is logged as a warning, and no check runs.
            if (toolsService != null)
            {
                await toolsService.CheckFirmwareUpdateAsync();
            }
            else
            {
                App.LoggingService.LogWarning("FIRMWARE: Could not access device tools service for firmware update check");
            }
        }
        catch (Exception ex)
        {
            App.LoggingService.LogError("FIRMWARE: Firmware update check failed", ex);
        }
    }

    [RelayCommand]
    private async Task ManualCheckAppUpdate()
    {
        // This is for manual app update checking - should use the same Velopack system as startup
        // Since this is already implemented in Velopack handlers, just trigger the same flow
        try
        {
            App.LoggingService.LogInfo("Manual check for app updates requested");
            // The app updates are handled by Velopack automatically - no manual implementation needed
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            App.LoggingService.LogError("Manual app update check failed", ex);
        }
    }

    [RelayCommand]
    private async Task FactoryReset()
    {
        await ExecuteFactoryReset();
    }

    /// <summary>
    /// Open Dynamic Lighting settings (simple system URI approach)
    /// </summary>
    [RelayCommand]
    private void OpenDynamicLightingSettings()
    {
        try
        {
            App.LoggingService.LogInfo("Opening Windows Dynamic Lighting settings");
            
            // Show dynamic lighting indicator in UI
            OnDynamicLightingModeTriggered();
            
            // Simple registry query to check if Dynamic Lighting is installed
            var isDynamicLightingInstalled = CheckDynamicLightingInstalled();
            
            if (isDynamicLightingInstalled)
            {
                // Dynamic Lighting is installed, go straight to its URI
                var process = new Process();
                // UseShellExecute must be true for the ms-settings URI to be resolved by the shell
                // instead of being run as a file.
                process.StartInfo.FileName = "ms-settings:dynamic-lighting";
                process.StartInfo.UseShellExecute = true;
                process.Start();
                App.LoggingService.LogInfo("Opened Windows Dynamic Lighting settings - installed on this system");
            }
            else
            {
                App.LoggingService.LogInfo("Windows Dynamic Lighting not installed on this system");
                // If not installed, show message that they need to install the feature first
                // Note: Not calling DynamicLightingMode() here to avoid resetting indicators
            }
        }
        catch (Exception ex)
        {
            App.LoggingService.LogError($"Failed to open Dynamic Lighting settings: {ex.Message}");
            // Fallback - just open general Windows settings if dynamic lighting fails
            try
            {
                var process = new Process();
                // This is the bare settings URI, which opens the Settings home page.
                process.StartInfo.FileName = "ms-settings:";
                process.StartInfo.UseShellExecute = true;
                process.Start();
                App.LoggingService.LogInfo("Fallback: Opened general Windows Settings app");
            }
            catch (Exception fallbackEx)
            {
                App.LoggingService.LogError($"Failed to open general Windows Settings: {fallbackEx.Message}");
            }
        }
        
        // Note: No DynamicLightingMode() call here - we want to keep "Lights handed to Windows" visible
        // to users so they can control it from Windows Dynamic Lighting settings manually
    }

    /// <summary>
    /// Check if Windows Dynamic Lighting is installed using registry
    /// </summary>
    private bool CheckDynamicLightingInstalled()
    {
        try
        {
            // Check for Dynamic Lighting page availability (Windows 11 24H2 has this as built-in)
            var dynamicLightingKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SystemSettings\SettingsPageVisibility";
            
            using var key = Registry.LocalMachine.OpenSubKey(dynamicLightingKeyPath);
            if (key != null)
            {
                // The value is a semicolon-separated page list. Only a substring match on
                // "dynamic-lighting" is checked.
                var value = key.GetValue("showonly") as string;
                // If dynamic-lighting is in the "showonly" list, it's installed
                if (value?.Contains("dynamic-lighting") == true)
                {
                    App.LoggingService.LogInfo("Windows Dynamic Lighting detected via SettingsPageVisibility");
                    return true;
                }
            }
            
            // Alternative check: Look for the Dynamic Lighting package directory
            var dynamicLightingPath = Environment.ExpandEnvironmentVariables(@"%LocalAppData%\Packages\Microsoft.Windows.DynamicLighting_8wekyb3d8bbwe");
            // The package folder is checked per user under LocalAppData, as a second signal when
            // the registry list does not name the page.
            if (System.IO.Directory.Exists(dynamicLightingPath))
            {
                App.LoggingService.LogInfo("Windows Dynamic Lighting package directory detected");
                return true;
            }
            
            App.LoggingService.LogInfo("Windows Dynamic Lighting not detected on this system");
            return false;
        }
        catch (Exception ex)
        {
            App.LoggingService.LogError($"Error checking Dynamic Lighting installation: {ex.Message}");
            // If we can't detect, assume it might be available - better to try than fail
            return true;
        }
    }

    #endregion Relay Commands

    #region Color Change Event Handlers

    [RelayCommand]
    private async Task SetLightsOff(bool isLighted)
    {
        App.LoggingService.LogInfo($"SetLightsOff called with IsLighted: {isLighted}");
        
        try
        {
            // Use event handler approach to avoid async issues with UI toggles
            await DeviceCommands.SetLightsOff(isLighted);
            
            // Update light mode and LED state immediately - don't refresh device state
            // The device has been set, so we should trust the local state
            if (isLighted)
            {
                // Lights off mode
                App.LoggingService.LogInfo("SetLightsOff - Switching to Lights Off mode");
                // Only the lights-off case changes the mode index. Turning lights back on leaves
                // the index as it was.
                SelectedLightModeIndex = (int)LightEffectMode.Off;
                // Don't directly modify LedState - let the UI handle it based on toggle
                // The SetLend already sent the command to turn lights off
            }
            else
            {
                // Lights back on - let user decide mode via UI
                App.LoggingService.LogInfo("SetLightsOff - User wants to turn lights back on");
                // Don't directly modify LedState - the UI will handle it
                // The SetLend already sent the command to turn lights on
            }
            
            App.LoggingService.LogInfo($"SetLightsOff completed successfully");
        }
        catch (Exception ex)
        {
            // Failures are only logged, at info level. The exception does not reach the caller.
            App.LoggingService.LogInfo($"SetLightsOff failed: {ex.Message}");
        }
    }


    [RelayCommand]
    private async Task SetNightMode(bool isNightModeOn)
    {
        App.LoggingService.LogInfo($"SetNightMode called with IsOn: {isNightModeOn}");
        
        try
        {
            // Use event handler approach to avoid async issues with UI toggles
            await DeviceCommands.SetNightMode(isNightModeOn);
            // A refresh runs only after the night mode command succeeds. On exception it is
            // skipped.
            await RefreshDeviceState();
            
            App.LoggingService.LogInfo("SetNightMode completed successfully");
        }
        catch (Exception ex)
        {
            App.LoggingService.LogInfo($"SetNightMode failed: {ex.Message}");
        }
    }


    [RelayCommand]
    private async Task SetAutoStandbyMode(bool isAutoActive)
    {
        App.LoggingService.LogInfo($"SetAutoStandbyMode called with IsAuto: {isAutoActive}");
        
        try
        {
            // Execute the command through the model
            await DeviceCommands.SetAutoStandbyMode(isAutoActive);
            // This logs the AUTO_STANDBY_SET bytes as space-separated hex pairs.
            App.LoggingService.LogInfo($"SetAutoStandbyMode - Executed command {BitConverter.ToString(SolraliaLightingService.AUTO_STANDBY_SET).Replace("-", " ")} through SolraliaAudio");
            
            // Refresh device state to ensure all toggles are updated
            await RefreshDeviceState();
            
            App.LoggingService.LogInfo("SetAutoStandbyMode completed successfully");
        }
        catch (Exception ex)
        {
            App.LoggingService.LogInfo($"SetAutoStandbyMode failed: {ex.Message}");
        }
    }


    [RelayCommand]
    private async Task ControlPlayback(string? action)
    {
        App.LoggingService.LogInfo($"ControlPlayback called with action: {action}");
        
        // Capture the action parameter to avoid race conditions
        var actionCopy = action;
        
        try
        {
            // Execute the command through the model
            await DeviceCommands.ControlPlayback(actionCopy);
            App.LoggingService.LogInfo($"ControlPlayback - Executed playback command: {actionCopy} through SolraliaAudio");
            
            App.LoggingService.LogInfo("ControlPlayback completed successfully");
        }
        catch (Exception ex)
        {
            App.LoggingService.LogInfo($"ControlPlayback failed: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task SetPrimaryColor(Color color)
    {
        App.LoggingService.LogInfo($"SetPrimaryColor called with color: #{color.R:X2}{color.G:X2}{color.B:X2}");

        // Execute the command through the model
        if (CurrentDevice != null)
        {
            // Each channel is scaled by PrimaryBrightness out of 255 before it is sent, using
            // integer division. For example, R = 200 with PrimaryBrightness = 128 gives 200 * 128
            // / 255 = 100. A brightness of 0 sends black whatever colour was picked.
            await CurrentDevice.SetLightingType(true, 
                (byte)((color.R * PrimaryBrightness) / 255), 
                (byte)((color.G * PrimaryBrightness) / 255), 
                (byte)((color.B * PrimaryBrightness) / 255));
        }
        // Note: Not calling RefreshDeviceState() to avoid device communication errors
        
        App.LoggingService.LogInfo("SetPrimaryColor completed successfully");
    }

    [RelayCommand]
    private async Task SetSecondaryColor(Color color)
    {
        App.LoggingService.LogInfo($"SetSecondaryColor called with color: #{color.R:X2}{color.G:X2}{color.B:X2}");
        
        // Execute the command through the model
        if (CurrentDevice != null)
        {
            // This scales the channels the same way as the primary colour, but by
            // SecondaryBrightness. The first argument false selects the secondary slot instead of
            // the primary one.
            await CurrentDevice.SetLightingType(false, 
                (byte)((color.R * SecondaryBrightness) / 255), 
                (byte)((color.G * SecondaryBrightness) / 255), 
                (byte)((color.B * SecondaryBrightness) / 255));
        }
        // Note: Not calling RefreshDeviceState() to avoid device communication errors
        
        App.LoggingService.LogInfo("SetSecondaryColor completed successfully");
    }
    
    [RelayCommand]
    private async Task SetMusicReactColor(MusicReactColor? musicReactColor)
    {
        // Both the colour and the device must be present. Either one being null ends the command
        // without a device write.
        if (musicReactColor == null || CurrentDevice == null)
        {
            App.LoggingService.LogWarning("SetMusicReactColor called with null color or device");
            return;
        }
        
        App.LoggingService.LogInfo($"SetMusicReactColor called with: {musicReactColor.Name}");
        
        // Execute the command through the model
        await CurrentDevice.SetMusicReactColor(musicReactColor);
        // Note: Not calling RefreshDeviceState() to avoid device communication errors
        
        App.LoggingService.LogInfo($"SetMusicReactColor completed successfully: {musicReactColor.Name}");
    }

    #endregion Event Handlers
    #endregion

}
