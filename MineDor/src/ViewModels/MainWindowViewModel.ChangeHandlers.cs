using System.Diagnostics;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MineDor.Data;
using MineDor.Enums;
using MineDor.Models;
using MineDor.Services;
using Solralia.Common.Models.DTO.v3.Firmware.Responses;

namespace MineDor.ViewModels;

/// <summary>
/// The members of the UiControlEvents and SettingsCommands pieces that the window and the other pieces use (their other members
/// stay in those pieces, out of the build), and the members the pieces call that none defines.
/// </summary>
public partial class MainWindowViewModel
{
    // Change handlers of the observable properties (from the UiControlEvents piece).

    partial void OnActiveTabChanged(string? value)
    {
        App.LoggingService.LogInfo($"ActiveTab changed to: {value}");
        
        // Refresh device state when entering a device related tab
        if (CurrentDevice != null && 
            (value == "DeviceControl" || value == "LightingView" || value == "EqualizerView"))
        {
            App.LoggingService.LogInfo($"ActiveTab changed to {value} - refreshing device state");
            // This is fire-and-forget on a pool thread, so exceptions from the refresh are not
            // observed here. The tab change does not wait for the device.
            Task.Run(async () => await RefreshDeviceState(false));

            if (value == "DeviceControl")
            {
                // The dropdown refresh runs 100 ms later and is marshalled back to the UI thread,
                // because ForceDropdownRefresh touches bound controls.
                Task.Run(async () => 
                {
                    // Short delay to ensure UI is ready
                    await Task.Delay(100);
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        ForceDropdownRefresh();
                        App.LoggingService.LogInfo("ActiveTab - Forced UI refresh for DeviceControl tab");
                    });
                });
            }
        }
        
        // Log state after tab change for debugging
        if (value == "DeviceControl")
        {
            App.LoggingService.LogInfo($"ActiveTab changed to DeviceControl: Current SubwooferLevel = {SubwooferLevel}");
        }
    }

    /// <summary>
    /// With no sampler yet, the value only lives in the property. The sampler has to read it when
    /// it is created.
    /// </summary>
    partial void OnScreenSyncPollingRateChanged(int value)
    {
        if (ScreenSamplerService != null)
        {
            // Update the base rate and reset dynamic rate (user choice takes precedence)
            ScreenSamplerService.UpdateBasePollingRate(value);
            
            // Only reset if user is actively adjusting (not during error scenarios)
            if (ScreenSamplerService.ErrorCount == 0)
            {
                ScreenSamplerService.ResetPollingRate(); // Apply new base rate immediately
                App.LoggingService.LogInfo($"OnScreenSyncPollingRateChanged: User updated to {value}ms - reset to base rate");
            }
            else
            {
                App.LoggingService.LogInfo($"OnScreenSyncPollingRateChanged: User updated to {value}ms - keeping current rate due to errors");
            }
        }
    }

    partial void OnBrightnessLevelChanged(int value)
    {
        // Fire and forget - apply setting asynchronously; the level the speaker holds (LedLevel) is not sent again.
        if (value == LedLevel) return;
        LedLevel = value;
        Task.Run(async () => await SetBrightness());
    }

    partial void OnSubwooferLevelChanged(double value)
    {
        App.LoggingService.LogInfo($"OnSubwooferLevelChanged: Property changed to {value} (type: {value.GetType()})");
    }

    partial void OnSmoothingFactorChanged(double value)
    {
        // Each change is written to settings at once, then passed to the sampler together with the
        // current Vibrancy. A null sampler just skips the push.
        UserPreferences.SmoothingFactor = value;
        MineDor.Services.SettingsManager.Save(UserPreferences);
        ScreenSamplerService?.SetParameters(value, Vibrancy);
        App.LoggingService.LogInfo($"OnSmoothingFactorChanged: Updated to {value}");
    }

    partial void OnVibrancyChanged(double value)
    {
        // This is saved immediately and paired with the current SmoothingFactor, because
        // SetParameters always takes both values.
        UserPreferences.Vibrancy = value;
        MineDor.Services.SettingsManager.Save(UserPreferences);
        ScreenSamplerService?.SetParameters(SmoothingFactor, value);
        App.LoggingService.LogInfo($"OnVibrancyChanged: Updated to {value}");
    }

    partial void OnSelectedPerformanceModeChanged(PerformanceMode value)
    {
        // The mode is persisted as its integer value.
        UserPreferences.SelectedPerformanceMode = (int)value;
        MineDor.Services.SettingsManager.Save(UserPreferences);
        
        // Update polling rate based on performance mode
        var newPollingRate = GetPollingRateForMode(value);
        
        // Index 5 is treated as Screen Sync here. A running sampler is restarted so the new mode
        // takes effect, and the rate is not set directly in that case.
        if (ScreenSamplerService?.IsRunning == true && SelectedLightModeIndex == 5)
        {
            // Running Screen Sync mode - restart to apply performance mode change
            App.LoggingService.LogInfo($"OnSelectedPerformanceModeChanged: Restarting screen react service for performance mode change to {value}");
            Task.Run(async () => await RestartScreenReactService());
        }
        else if (ScreenSamplerService != null)
        {
            // Service exists but not running - update service directly
            ScreenSamplerService.SetPerformanceMode(value);
            // The base rate is updated even while errors are counted, so a later reset picks up
            // the new mode's rate.
            ScreenSamplerService.UpdateBasePollingRate(newPollingRate);
            
            // Only reset if no errors are occurring
            if (ScreenSamplerService.ErrorCount == 0)
            {
                ScreenSamplerService.ResetPollingRate();
                // Setting this property also runs OnScreenSyncPollingRateChanged, which pushes the
                // same rate to the sampler again.
                ScreenSyncPollingRate = newPollingRate;
                App.LoggingService.LogInfo($"OnSelectedPerformanceModeChanged: Updated to {value} (polling rate: {newPollingRate}ms) - reset to base rate");
            }
            else
            {
                App.LoggingService.LogInfo($"OnSelectedPerformanceModeChanged: Updated to {value} (base rate: {newPollingRate}ms) - keeping current rate due to errors");
            }
        }
        else
        {
            // No service yet - just update UI
            ScreenSyncPollingRate = newPollingRate;
        }
    }

    /// <summary>
    /// Device RGB state is read before the visibility flags are raised, so the toggles reflect the
    /// device when the dependent properties re-evaluate.
    /// </summary>
    partial void OnSelectedLightModeIndexChanged(int value)
    {
        // Update device state first, then handle UI updates
        ReadDeviceRGBStateAndUpdateToggles();
        
        // Trigger property changes for UI update - using Debug to avoid log spam
        App.LoggingService.LogInfo($"OnSelectedLightModeIndexChanged: {value} - UI should update now");
        
        // Update brightness slider state
        BrightnessEnabled = value switch
        {
            6 => false, // Lights Off
            4 => true,  // Dynamic
            5 => true,  // Screen Sync
            _ => true   // All other modes
        };
        
        // Force UI update for dependent properties
        OnPropertyChanged(nameof(SelectedLightModeDescription));
        OnPropertyChanged(nameof(ShowPrimaryColorOption));
        OnPropertyChanged(nameof(ShowMusicReactPresets));
        OnPropertyChanged(nameof(ShowAuroraPresets));
        OnPropertyChanged(nameof(ShowRainbowToggle));
        OnPropertyChanged(nameof(ShowBreatheToggle));
        OnPropertyChanged(nameof(ShowStaticToggle));
        OnPropertyChanged(nameof(ShowAuroraToggle));
        OnPropertyChanged(nameof(ShowMusicReactToggle));
        OnPropertyChanged(nameof(IsDynamicLightingReadOnly));
        OnPropertyChanged(nameof(IsComboBoxEnabled));
        OnPropertyChanged(nameof(IsDynamicLightingEnabled));
        OnPropertyChanged(nameof(DynamicLightingActive));
        OnPropertyChanged(nameof(BrightnessEnabled));
        OnPropertyChanged(nameof(ShowBrightnessSlider));
        
        // Use SyncDeviceStateWithUI instead to avoid performance issues
        if (DynamicLightingActive)
        { // If the user selects a specific light mode, make sure the dynamic lighting switch (internal device state) is OFF
            DynamicLightingActive = false;
        }
        SyncDeviceStateWithUI();

        // Validate the selected index is within the collection range before accessing
        if (value >= 0 && value < this.lightModeOptions.Count)
        {
            // Additional validation for Screen Sync mode - check if there's a mismatch
            if (value == 5)
            {
                // Ensure SelectedLightModeItem is set to Screen Sync to match SelectedLightModeIndex
                SelectedLightModeItem = this.lightModeOptions[value];
                App.LoggingService.LogInfo($"OnSelectedLightModeIndexChanged - Also set SelectedLightModeItem to: {SelectedLightModeItem?.Key}");
            }
        }
    }

    partial void OnSelectedMusicReactColorChanged(MusicReactColor? value)
    {
        App.LoggingService.LogInfo($"OnSelectedMusicReactColorChanged - New value: {value?.Name ?? "null"}");
        
        // Notify dependent UI elements
        OnPropertyChanged(nameof(SelectedMusicReactColor));
    }

    partial void OnShowAdvancedSettingsChanged(bool value)
    {
        UserPreferences.ShowAdvancedSettings = value;
        MineDor.Services.SettingsManager.Save(UserPreferences);
        App.LoggingService.LogInfo($"ShowAdvancedSettings changed to: {value}");
    }

    partial void OnDynamicLightingActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(DynamicLightingInactive));
    }

    /// <summary>
    /// Only switching the toggle on sends the default command. Switching it off sends nothing.
    /// </summary>
    partial void OnRainbowDefaultCustomToggleChanged(bool value)
    {
        if (value) SendDefaultCommand();
    }

    partial void OnBreatheDefaultCustomToggleChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowPrimaryColorOption));
        // Turning Breathe either on or off clears the Static toggle.
        StaticDefaultCustomToggle = false; // Turn off Static since Breathe doesn't support it on some devices
        if (value) SendDefaultCommand();
    }

    partial void OnStaticDefaultCustomToggleChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowPrimaryColorOption));
        if (value) SendDefaultCommand();
    }

    partial void OnMusicReactDefaultCustomToggleChanged(bool value)
    {
        // Notify UI to update presets visibility when music react toggle changes
        OnPropertyChanged(nameof(ShowMusicReactPresets));
        // As with Rainbow, only the on transition sends the default command.
        if (value) SendDefaultCommand();
    }

    partial void OnAuroraCoolWarmToggleChanged(bool value)
    {
        // Notify UI to update presets visibility when aurora toggle changes
        OnPropertyChanged(nameof(ShowAuroraPresets));
        
        // If aurora mode is currently selected, re-apply as defaults to ensure settings persist
        if (SelectedLightModeIndex == 3)
        {
            App.LoggingService.LogInfo($"OnAuroraCoolWarmToggleChanged - User changed toggle to {(value ? "Cool" : "Warm")}");
            // The toggle value is passed in, so the background task uses the state at change time,
            // not a later one.
            Task.Run(async () => await ApplyAuroraCoolWarmValues(value));
        }
    }

    // Members the pieces call (the SettingsCommands piece's boot-loop recovery, renamed to its callers' name).

    private async Task ShowBootLoopRecoveryPopup()
    {
        try
        {
            // A dialog already open (e.g. the resume dialog) is answered first: this one opens after it.
            await DialogService.WaitForOpenDialogs();
            App.DeviceMonitorService?.SetRecoveryMode(true);
        
            // Recovery mode is switched on before the prompt so it covers the whole flow; every
            // exit path below (decline, failure, exception) switches it back off, so a new return
            // path must do the same.
            bool result = await DialogService.ShowCustomDialog(
                "Device Boot Loop Detected",
                "We have detected that your device is stuck in a boot loop. This usually happens when a firmware update was interrupted. Would you like to attempt recovery with the latest firmware?",
                "Yes, Recover",
                "No");

            if (result)
            {
                await StartBootLoopRecoveryProcess();
            }
            else
            {
                App.DeviceMonitorService?.SetRecoveryMode(false);
            }
        }
        catch (Exception ex)
        {
            App.LoggingService?.LogError($"[MainWindowViewModel] Error in boot loop recovery popup: {ex.Message}", null, null);
            await DialogService.ShowOkBox("Recovery Error", $"An error occurred during the recovery process: {ex.Message}");
            App.DeviceMonitorService?.SetRecoveryMode(false);
        }
    }

    /// <summary>
    /// Prefers a firmware file already on disk and only downloads from the server when none is
    /// found. Each branch clears recovery mode itself, and the catch clears it if anything throws.
    /// </summary>
    private async Task StartBootLoopRecoveryProcess()
    {
        try
        {
            // Step 1: Get firmware file path
            var existingFirmwareFile = await App.CdcService.GetFirmwareFilePathForRecovery();
            
            if (!string.IsNullOrEmpty(existingFirmwareFile))
            {
                // An update file exists, just run it
                App.LoggingService?.LogInfo($"[MainWindowViewModel] Boot loop recovery: Using existing firmware file: {existingFirmwareFile}");
                // With no current device the file is written straight over CDC; otherwise the
                // flash goes through the device's own update path.
                if (CurrentDevice == null)
                {
                    await UpdateDeviceViaCdc(existingFirmwareFile);
                }
                else
                {
                    await UpdateCurrentDevice(existingFirmwareFile);
                }
                // The result of the update is not checked on this branch, so recovery mode is
                // cleared and no success dialog is shown either way.
                App.DeviceMonitorService?.SetRecoveryMode(false);
            }
            else
            {
                // No firmware file exists, fetch from server
                App.LoggingService?.LogInfo("[MainWindowViewModel] Boot loop recovery: No existing firmware file found, downloading latest firmware from server");
                
                // Get latest firmware information for the product from the server
                FirmwareUpdateResponseDto? firmwareUpdateResponseDto = await SolraliaApiService.GetLatestFirmwareUpdateByProduct(MineDor.Data.Constants.PRODUCT_ID_PROMEDIALUMINA);
                
                if (firmwareUpdateResponseDto is null)
                {
                    App.LoggingService?.LogInfo("[MainWindowViewModel] Boot loop recovery: No firmware update available for this device.");
                    await DialogService.ShowOkBox("Recovery Failed", "No firmware update available for this device.");
                    App.DeviceMonitorService?.SetRecoveryMode(false);
                    return;
                }

                // Files[0] is read without a count check, so an empty file list throws here and
                // ends in the catch below.
                App.LoggingService?.LogInfo($"[MainWindowViewModel] Boot loop recovery: Firmware update available: Version: {firmwareUpdateResponseDto.Version}. URL: {firmwareUpdateResponseDto.Files[0].DownloadUrl}");

                // Download the firmware
                string firmwarePath = await DownloadFirmware(firmwareUpdateResponseDto);
                
                // An empty path is treated as a failed download. Recovery mode is cleared before
                // returning so device monitoring resumes.
                if (string.IsNullOrEmpty(firmwarePath))
                {
                    App.LoggingService?.LogError("[MainWindowViewModel] Boot loop recovery: Failed to download firmware file", null, null);
                    await DialogService.ShowOkBox("Recovery Failed", "Failed to download firmware file from server.");
                    App.DeviceMonitorService?.SetRecoveryMode(false);
                    return;
                }

                App.LoggingService?.LogInfo($"[MainWindowViewModel] Boot loop recovery: Firmware downloaded to {firmwarePath}");

                // Run the newly downloaded firmware
                bool updateSuccessful;
          
                if (CurrentDevice == null)
                {
                   updateSuccessful = await UpdateDeviceViaCdc(firmwarePath);
                }
                else
                {
                    updateSuccessful = await UpdateCurrentDevice(firmwarePath);
                }
             
                // A failed update shows no dialog here; recovery mode is still cleared on the next
                // line.
                if (updateSuccessful)
                {
                    await DialogService.ShowOkBox("Firmware Update", "Firmware update was successful! Device will now reboot.");                    
                }
                App.DeviceMonitorService?.SetRecoveryMode(false);
            }
        }
        catch (Exception ex)
        {
            App.LoggingService?.LogError($"[MainWindowViewModel] Error in boot loop recovery process: {ex.Message}", null, null);
            await DialogService.ShowOkBox("Recovery Error", $"An error occurred during the recovery process: {ex.Message}");
            App.DeviceMonitorService?.SetRecoveryMode(false);
        }
    }

    [RelayCommand]
    private void OpenWebsite(string? website)
    {
        // A null website is ignored; any other string is passed to the shell as is.
        if (website == null)
            return;
        
        // UseShellExecute lets the system open a URL in the default browser instead of treating it
        // as an executable.
        ProcessStartInfo info = new ProcessStartInfo()
        {
            FileName = website,
            UseShellExecute = true
        };
        
        Process.Start(info);
    }

    /// <summary>
    /// Fills the product fields from the current device, or resets them when there is none.
    /// </summary>
    private Task UpdateProductInformation() => Dispatcher.UIThread.InvokeAsync(() =>
    {
        var device = CurrentDevice;
        string Or(string? value, string fallback) => string.IsNullOrEmpty(value) ? fallback : value;
        ProductName = device == null ? "Not Connected" : Or(device.PersonalizedName, "ProMedia Lumina");
        FullSerialNumber = Or((device?.SerialNumber + device?.SerialNumber2 + device?.SerialNumber3).TrimEnd('\0'), "Not Available");
        MacAddress = Or(device?.BTMacAddress, "Not Available");
        CurrentVersion = FirmwareVersion = Or(device?.FirmwareVersion, "Not Available");
    }).GetTask();

    /// <summary>Sets the Aurora cool/warm toggle from the colours the device reports.</summary>
    private Task SyncAuroraStateWithDevice()
    {
        Dispatcher.UIThread.Post(ReadDeviceRGBStateAndUpdateToggles);
        return Task.CompletedTask;
    }

    /// <summary>Runs the automatic firmware check every day at the given time of day, on the UI thread, where its dialogs show.</summary>
    private void ScheduleAutoFirmwareUpdate(TimeSpan timeOfDay)
    {
        _firmwareCheckTimer?.Dispose();
        var due = DateTime.Today + timeOfDay - DateTime.Now;
        if (due < TimeSpan.Zero) due += TimeSpan.FromDays(1);
        _firmwareCheckTimer = new System.Threading.Timer(_ => Dispatcher.UIThread.Post(async () => await AutoCheckFirmwareUpdate()), null, due, TimeSpan.FromDays(1));
    }

    /// <summary>Sends the primary and secondary colours in one CustomRGB write.</summary>
    private void SendDeviceColors(Color primary, Color secondary) =>
        CurrentDevice?.WriteReport(Commands.CustomRGB, primary.R, primary.G, primary.B, secondary.R, secondary.G, secondary.B);

    /// <summary>Keeps the Windows sign-in entry (HKCU Run) in step with the StartWithWindows preference.</summary>
    private void SyncStartWithWindowsRegistry()
    {
        try
        {
            if (!OperatingSystem.IsWindows()) // the Run key's stand-in (stubs/MineDorDesktop)
            {
                if (UserPreferences.StartWithWindows) MineDor.Desktop.RunKey.SetValue("MineDor", $"\"{Environment.ProcessPath}\"");
                else MineDor.Desktop.RunKey.DeleteValue("MineDor");
                return;
            }
            using var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            if (UserPreferences.StartWithWindows) key.SetValue("MineDor", $"\"{Environment.ProcessPath}\"");
            else key.DeleteValue("MineDor", false);
        }
        catch (Exception ex)
        {
            App.LoggingService.LogError("SyncStartWithWindowsRegistry failed", ex);
        }
    }

    /// <summary>Reselects the saved Music React preset without writing to the device.</summary>
    private void RestoreSelectedMusicReactColor()
    {
        var preset = MusicReactPresets?.FirstOrDefault(p => p.Name == UserPreferences.MusicReactPreset);
        if (preset == null) return;
        SelectedMusicReactPreset = preset;
        SelectedMusicReactColor = preset.Color;
    }

    // Commands of the UiControlEvents and SettingsCommands pieces that the window calls, on HidDeviceWrapper.WriteReport and the preferences.

    /// <summary>True turns the lights off (LightMode Off); false sends the selected light mode again.</summary>
    [RelayCommand]
    private async Task SetLightsOff(bool isLighted)
    {
        App.LoggingService.LogInfo($"SetLightsOff called with IsLighted: {isLighted}");
        if (CurrentDevice == null) return;
        if (isLighted) CurrentDevice.WriteReport(Commands.LightMode, (byte)LightMode.Off);
        else await SetLightMode((SelectedLightModeItem ?? lightModeOptions[SelectedLightModeIndex]).Key);
    }

    [RelayCommand]
    private async Task SetNightMode(bool isNightModeOn)
    {
        App.LoggingService.LogInfo($"SetNightMode called with IsOn: {isNightModeOn}");
        if (CurrentDevice?.WriteReport(Commands.NightMode, (byte)(isNightModeOn ? 1 : 0)) == true)
            await RefreshDeviceState();
    }

    [RelayCommand]
    private async Task SetAutoStandbyMode(bool isAutoActive)
    {
        App.LoggingService.LogInfo($"SetAutoStandbyMode called with IsAuto: {isAutoActive}");
        if (CurrentDevice?.WriteReport(Commands.AutoStandby, (byte)(isAutoActive ? 1 : 0)) == true)
            await RefreshDeviceState();
    }

    /// <summary>"PlayPause", "Next" or "Previous".</summary>
    [RelayCommand]
    private Task ControlPlayback(string? action)
    {
        App.LoggingService.LogInfo($"ControlPlayback called with action: {action}");
        var command = action switch
        {
            "Next" => Commands.TrackControls.NextTrack,
            "Previous" => Commands.TrackControls.PreviousTrack,
            _ => Commands.TrackControls.PlayPause
        };
        CurrentDevice?.WriteReport(command, 1);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task SetPrimaryColor(Color color)
    {
        App.LoggingService.LogInfo($"SetPrimaryColor called with color: #{color.R:X2}{color.G:X2}{color.B:X2}");
        SendDeviceColors(color, CurrentDevice?.CustomRGB?.Secondary ?? Colors.Black);
        UserPreferences.UserPreferedColor = Avalonia.Controls.Converters.ColorToHexConverter.ToHexString(color, Avalonia.Controls.AlphaComponentPosition.Leading, true, false);
        SettingsManager.Save(UserPreferences);
        SaveDeviceColor(prefs => prefs.PrimaryColor = color);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task SetSecondaryColor(Color color)
    {
        App.LoggingService.LogInfo($"SetSecondaryColor called with color: #{color.R:X2}{color.G:X2}{color.B:X2}");
        SendDeviceColors(CurrentDevice?.CustomRGB?.Primary ?? Colors.Black, color);
        SaveDeviceColor(prefs => prefs.SecondaryColor = color);
        return Task.CompletedTask;
    }

    /// <summary>Keeps a picked colour in the current device's preferences (device_preferences.db), which SetLightMode sends again.</summary>
    private void SaveDeviceColor(Action<DevicePreferences> set)
    {
        if (CurrentDevice?.DevicePreferences is not { } prefs) return;
        set(prefs);
        prefs.LastUpdated = DateTime.Now;
        DevicePreferenceService.SavePreferences(prefs);
    }

    /// <summary>Sends the preset's two colours; the Default preset's zeros restore the device's own colours.</summary>
    [RelayCommand]
    private Task SetMusicReactColor(MusicReactColor? musicReactColor)
    {
        if (musicReactColor == null || CurrentDevice == null) return Task.CompletedTask;
        App.LoggingService.LogInfo($"SetMusicReactColor called with: {musicReactColor.Name}");
        SendDeviceColors(musicReactColor.PrimaryColor, musicReactColor.SecondaryColor);
        UserPreferences.MusicReactPreset = musicReactColor.Name;
        SettingsManager.Save(UserPreferences);
        return Task.CompletedTask;
    }

    /// <summary>Aurora's cool (true) or warm (false) colour pair, as UpdateToggleStatesFromDeviceState reads them back.</summary>
    [RelayCommand]
    private Task<bool> ApplyAuroraCoolWarmValues(bool isCool)
    {
        UserPreferences.AuroraCoolWarmToggle = isCool;
        SettingsManager.Save(UserPreferences);
        var sent = CurrentDevice?.WriteReport(Commands.CustomRGB, isCool
            ? [0x00, 0x00, 0xFF, 0x00, 0xFF, 0xFF]
            : [0xFF, 0x00, 0x00, 0xFF, 0x7F, 0x00]) ?? false;
        return Task.FromResult(sent);
    }

    [RelayCommand]
    private Task ToggleAutoProductUpdate(bool bToggle)
    {
        UserPreferences.AutoProductUpdate = bToggle;
        SettingsManager.Save(UserPreferences);
        if (bToggle) ScheduleAutoFirmwareUpdate(UserPreferences.AutoProductUpdateTime);
        else
        {
            _firmwareCheckTimer?.Dispose();
            _firmwareCheckTimer = null;
        }
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task UIToneToggle(bool bToggle)
    {
        UserPreferences.UITone = bToggle;
        SettingsManager.Save(UserPreferences);
        CurrentDevice?.WriteReport(Commands.UiTones, (byte)(bToggle ? 1 : 0));
        return Task.CompletedTask;
    }

    /// <summary>Developer mode: sends the six PEQ bands of a JSON file (a list of EQBand) to the device.</summary>
    [RelayCommand]
    private async Task ManualSetPEQCommand(Uri? manualPeqUri)
    {
        if (manualPeqUri == null || CurrentDevice == null) return;
        var bands = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EQBand>>(await File.ReadAllTextAsync(manualPeqUri.LocalPath));
        if (bands == null) return;
        CurrentPeqValues = new System.Collections.ObjectModel.ObservableCollection<EQBand>(bands);
        await ApplyCurrentEqValuesToDevice();
    }

    /// <summary>Developer mode: flashes the chosen firmware file.</summary>
    [RelayCommand]
    private Task<bool> ManualFirmwareUpdate(string? filePath) =>
        string.IsNullOrEmpty(filePath) ? Task.FromResult(false) : UpdateCurrentDevice(filePath);
}
