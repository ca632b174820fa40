using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Solralia.Common.Models.DTO.v3.Firmware.Responses;
using MineDor.Models;
using MineDor.Services;
using Serilog;
using Enums = MineDor.Enums;
using System.Diagnostics;
using MineDor.Data;
using Version = System.Version;
using System.Net.NetworkInformation;
using System.Linq;
using System.Runtime.InteropServices.ObjectiveC;
using System.Security.Cryptography.X509Certificates;
using Avalonia.Controls.ApplicationLifetimes;
using SkiaSharp;
using System.IO.Compression;
using System.Windows.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using LiveChartsCore;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Velopack;
using Velopack.Sources;

namespace MineDor.ViewModels;

/// <summary>
///     Defines the <see cref="MainWindowViewModel" />
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Sets the light mode. Takes parameter light mode. 
        /// </summary>
        /// <param name="mode"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        [RelayCommand]
        public async Task SetLightMode(string mode)
        {
            // Replace spaces before parsing
            if (!Enum.TryParse<Enums.LightMode>(mode.Replace(" ", ""), true, out var lightMode))
            {
                // Unknown mode strings throw instead of falling back, unlike ChangeInput, which
                // defaults to BT.
                throw new ArgumentOutOfRangeException(nameof(mode));
            }
            
            // Send light mode to the device.
            var value = (byte)lightMode;
            // The raw enum value is the wire byte, so reordering or renumbering Enums.LightMode
            // changes what the device receives.
            CurrentDevice.WriteReport(Commands.LightMode, [value]);
            
            // Handle the light mode setting.
            switch (lightMode)
            {
                case Enums.LightMode.ScreenReact:
                    PrimaryColorVisible = false;
                    SecondaryColorVisible = false;
                    MusicReactColorSelectionVisible = false;
                    BrightnessEnabled = true;
                    // The polling will be started by the SetLightMode method
                    // after the device has had time to switch modes
                    break;
                case Enums.LightMode.MusicReact:
                    PrimaryColorVisible = false;
                    SecondaryColorVisible = false;
                    MusicReactColorSelectionVisible = true;
                    BrightnessEnabled = true;
                    ScreenSamplerService?.Stop();
                    ScreenSamplerServiceRunning = false;
                    // Apply the selected music react color when switching to music react mode
                    if (SelectedMusicReactColor != null)
                    {
                        // Re-sends the stored music-react colour because the device does not keep
                        // it across a mode change from this method's point of view; it runs before
                        // any ScreenReact polling check.
                        await SetMusicReactColorCommand.ExecuteAsync(SelectedMusicReactColor);
                    }
                    break;
                case Enums.LightMode.Rainbow:
                    PrimaryColorVisible = false;
                    SecondaryColorVisible = false;
                    MusicReactColorSelectionVisible = false;
                    BrightnessEnabled = true;
                    ScreenSamplerService?.Stop();
                    ScreenSamplerServiceRunning = false;
                    break;
                case Enums.LightMode.Aurora:
                    PrimaryColorVisible = false;
                    SecondaryColorVisible = false;
                    MusicReactColorSelectionVisible = false;
                    BrightnessEnabled = true;
                    ScreenSamplerService?.Stop();
                    ScreenSamplerServiceRunning = false;
                    // Sync the aurora state with the device
                    await SyncAuroraStateWithDevice();
                    break;
                case Enums.LightMode.DynamicLightingFB:
                case Enums.LightMode.DynamicLighting:
                    PrimaryColorVisible = false;
                    SecondaryColorVisible = false;
                    MusicReactColorSelectionVisible = false;
                    BrightnessEnabled = false;
                    break;
                default:
                    PrimaryColorVisible = true;
                    SecondaryColorVisible = false;
                    MusicReactColorSelectionVisible = false;
                    BrightnessEnabled = true;
                    ScreenSamplerService?.Stop();
                    ScreenSamplerServiceRunning = false;
                    break;
            }
            
            // Start polling after all UI state changes are complete
            if (lightMode == Enums.LightMode.ScreenReact)
            {
                // ScreenReact is the only case that does not stop the screen sampler; polling is
                // restarted here, 500 ms after the mode report, rather than inside the switch, so
                // the visibility flags are final before sampling begins.
                await Task.Delay(500); // Give device time to switch modes
                await StartScreenPollingCommand.ExecuteAsync(null);
            }
            
            // Auto-apply colors after UI has been updated
            // This ensures the ViewModel's color properties are synchronized
            if (PrimaryColorVisible && 
                CurrentDevice.DevicePreferences?.PrimaryColor is { A: > 0 } savedPrimary && savedPrimary != Avalonia.Media.Colors.Black)
            {
                // Black, an unset (transparent) colour and missing preferences count as "no saved
                // colour" and are never re-sent.
                await SetPrimaryColorCommand.ExecuteAsync(CurrentDevice.DevicePreferences.PrimaryColor);
            }
            
            // No case in the switch sets SecondaryColorVisible to true, so this branch only runs
            // if that flag is set elsewhere.
            if (SecondaryColorVisible && 
                CurrentDevice.DevicePreferences?.SecondaryColor is { A: > 0 } savedSecondary && savedSecondary != Avalonia.Media.Colors.Black)
            {
                await SetSecondaryColorCommand.ExecuteAsync(CurrentDevice.DevicePreferences.SecondaryColor);
            }
        }
        
        /// <summary>
        /// Gets the Y-axis values for a given sound mode index.
        /// 0 = Movie, 1 = Music, 2 = Virtual Surround
        /// </summary>
        private double[] GetSoundModeValues(int soundModeIndex)
        {
            // Six points per mode; these must match the arrays in SetSoundMode, which duplicates
            // them by enum rather than by index.
            return soundModeIndex switch
            {
                0 => [9, 9, 6, 6, 9, 9],    // Movie
                1 => [6, 6, 6, 6, 6, 6],    // Music
                2 => [6, 9, 9, 9, 9, 9],    // Virtual Surround
                _ => [6, 6, 6, 6, 6, 6]     // Default
            };
        }
        
        private void UpdateSoundModeSeries(double[] soundModeValues)
        {
            // Only update if the values are actually different
            if (SoundModeSeries?.Length > 0 && SoundModeSeries[0] is LineSeries<double> existingSeries)
            {
                var currentValues = existingSeries.Values?.ToArray();
                // Skipping an identical update avoids replacing the chart series and restarting
                // its animation when the same mode is chosen again.
                if (currentValues != null && currentValues.SequenceEqual(soundModeValues))
                {
                    return; // No need to update, values are the same
                }
            }
            
            // The whole array is replaced rather than mutating Values so the bound property raises
            // a change notification.
            SoundModeSeries =
            [
                new LineSeries<double>
                {
                    Values = soundModeValues,
                    Fill = new SolidColorPaint(SKColor.Parse("#cf423c").WithAlpha(30)),
                    Stroke = new SolidColorPaint(SKColor.Parse("#cf423c"), 2),
                    GeometryStroke = null, // Remove markers
                    GeometryFill = new SolidColorPaint(SKColors.Transparent),
                    GeometrySize = 0,
                    LineSmoothness = 0 // Sharp lines instead of curves
                }
            ];
        }
        
        /// <summary>
        /// Commands a selected sound mode to the device.
        /// </summary>
        /// <param name="mode"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        [RelayCommand]
        public async Task SetSoundMode(string mode)
        {
            if (mode == "Virtual Surround")
            {
                // Only this exact spelling is rewritten; other spaced variants fail TryParse and
                // throw.
                mode = "VirtualSurround"; // Handle the space in the name
            }
            // Try to parse the string into the enum
            if (!Enum.TryParse<Enums.SoundMode>(mode, true, out var soundMode))
            {
                throw new ArgumentOutOfRangeException(nameof(mode));
            }
        
            double[] graphValues;
            
            switch (soundMode)
            {
                case Enums.SoundMode.Movie:
                    graphValues =
                    [
                            9, 9, 6, 6, 9, 9
                        ];
                        break;
                        
                case Enums.SoundMode.Music:
                    graphValues =
                    [
                            6, 6, 6, 6, 6, 6
                        ];
                        break;
                        
                case Enums.SoundMode.VirtualSurround:
                    graphValues =
                    [
                        6, 9, 9, 9, 9, 9
                    ];
                    break;
                    
                default:
                    // If the input string is not recognized, throw an error.
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }

            // Update graph representation.
            UpdateSoundModeSeries(graphValues);

            // Unlike the other setters this one tolerates a null CurrentDevice, after the graph
            // has already been updated.
            CurrentDevice?.WriteReport(Commands.SoundMode, [(byte)soundMode]);
        }

        /// <summary>
        /// Commands the selected auto standby timer value to the device.
        /// </summary>
        /// <param name="time"></param>
        [RelayCommand]
        public async Task SetAutoStandbyTimer(int time)
        {
            // Sent little-endian, low byte first; e.g. 300 becomes [0x2C, 0x01]. Values above
            // 65535 lose their upper bits and negatives wrap.
            var lowerByte = (byte)(time & 0xFF);          // Extract lower byte
            var higherByte = (byte)((time >> 8) & 0xFF);  // Extract higher byte
            CurrentDevice.WriteReport(Commands.AutoStandbyTimeout, [lowerByte, higherByte]);
        }

        /// <summary>
        /// Commands the selected EQ preset to the device.
        /// </summary>
        [RelayCommand]
        public async Task SetEQPreset()
        {
            var eqValues = new List<EQBand>();
            
            // Index 6 is Custom, matching GetPresetName and TryMatchPreset; it has no entry in
            // EqPresets.Presets as used here.
            if (SelectedEqPresetIndex == 6) // Custom preset
            {
                // Load custom values from saved preferences first
                if (UserPreferences.CustomPeqValues != null && UserPreferences.CustomPeqValues.Count > 0 && !_isUpdatingFromSliderAdjustment)
                {
                    // Load the user's custom values from preferences
                    eqValues = UserPreferences.CustomPeqValues.Select(b => new EQBand 
                    {
                        Index = b.Index,
                        Fc = b.Fc,
                        Gain = b.Gain,
                        Q = b.Q,
                        Type = b.Type
                    }).ToList();
                    
                    // Update CurrentPeqValues to reflect the loaded custom values
                    CurrentPeqValues = new ObservableCollection<EQBand>(eqValues);
                    // The base preset index is restored together with the bands so later
                    // comparisons use the same original values as when they were saved.
                    CustomBasePresetIndex = UserPreferences.CustomPeqBasePresetIndex;
                    
                    // Get original preset values for comparison
                    if (CustomBasePresetIndex >= 0 && EqPresets.Presets.TryGetValue(CustomBasePresetIndex, out var originalPreset))
                    {
                        // Copies are made so edits to CurrentPeqValues never alter the shared
                        // preset tables.
                        _originalPresetValues = originalPreset.Select(b => new EQBand 
                        {
                            Index = b.Index,
                            Fc = b.Fc,
                            Gain = b.Gain,
                            Q = b.Q,
                            Type = b.Type
                        }).ToList();
                    }
                    
                    App.LoggingService.LogInfo(
                        $"Custom preset - restored saved custom values (base preset: {CustomBasePresetIndex})", null);
                }
                else
                {
                    // Use current CurrentPeqValues if no custom preset is saved
                    eqValues = CurrentPeqValues?.ToList() ?? new List<EQBand>();
                    App.LoggingService.LogInfo("Custom preset - using current values", null);
                }
                
                // Always ensure fixed frequencies for custom preset
                if (eqValues.Count >= 6)
                {
                    // Band centre frequencies are pinned for the custom preset so a saved or
                    // edited list cannot move them; with fewer than six bands nothing is pinned
                    // and the list is sent as is.
                    eqValues[0].Fc = 50;    // Low Shelf
                    eqValues[1].Fc = 150;   // Peaking
                    eqValues[2].Fc = 400;   // Peaking
                    eqValues[3].Fc = 1000;  // Peaking
                    eqValues[4].Fc = 3500;  // Peaking
                    eqValues[5].Fc = 8000;  // High Shelf
                }
            }
            else // Original preset
            {
                // Always perform complete reset to selected original preset
                CustomBasePresetIndex = SelectedEqPresetIndex;
                
                // If the index has no preset, eqValues becomes null from TryGetValue and the
                // SelectMany below throws.
                if (EqPresets.Presets.TryGetValue(SelectedEqPresetIndex, out eqValues))
                {
                    // Store the ORIGINAL preset values for comparison
                    _originalPresetValues = EqPresets.Presets[SelectedEqPresetIndex].Select(b => new EQBand 
                    {
                        Index = b.Index,
                        Fc = b.Fc,
                        Gain = b.Gain,
                        Q = b.Q,
                        Type = b.Type
                    }).ToList();
                    
                    // Update CurrentPeqValues for UI display and future adjustments
                    var freshPresetValues = EqPresets.Presets[SelectedEqPresetIndex].Select(b => new EQBand 
                    {
                        Index = b.Index,
                        Fc = b.Fc,
                        Gain = b.Gain,
                        Q = b.Q,
                        Type = b.Type
                    }).ToList();
                    // A fresh copy separate from _originalPresetValues, so adjusting sliders
                    // cannot change the comparison baseline.
                    CurrentPeqValues = new ObservableCollection<EQBand>(freshPresetValues);
                    
                    App.LoggingService.LogInfo(
                        $"Applied original preset {SelectedEqPresetIndex} - ready for custom adjustments", null);
                }
            }
            
            // Bands are concatenated in list order; the device payload is each band's ToBytes
            // output back to back.
            var bytes = eqValues.SelectMany(b => b.ToBytes()).ToArray();
            CurrentDevice.WriteReport(Commands.ParametricEq, bytes);
        }
        
        /// <summary>
        /// Save current EQ values to user preferences for persistence across app restarts
        /// </summary>
        public void SaveCustomPeqValues()
        {
            if (CurrentPeqValues != null && CurrentPeqValues.Count > 0)
            {
                // Save the custom PEQ values to user preferences
                var eqBands = CurrentPeqValues.Select(b => new EQBand 
                {
                    Index = b.Index,
                    Fc = b.Fc,
                    Gain = b.Gain,
                    Q = b.Q,
                    Type = b.Type
                }).ToList();
                
                UserPreferences.CustomPeqValues = eqBands;
                UserPreferences.CustomPeqBasePresetIndex = CustomBasePresetIndex;
                // Only persists when there is at least one band; an empty or null list leaves the
                // previous saved values untouched.
                Services.SettingsManager.Save(UserPreferences);
                
                App.LoggingService.LogInfo(
                    $"Saved custom EQ values (base preset: {CustomBasePresetIndex})", null);
            }
        }
        
        [RelayCommand]
        public async Task ApplyCurrentEqValuesToDevice()
        {
            // Send exactly what's in CurrentPeqValues - just like SetEQPreset but using current UI values
            if (CurrentPeqValues == null || CurrentPeqValues.Count == 0 || CurrentDevice == null)
                return;
                
            var bytes = CurrentPeqValues.SelectMany(b => b.ToBytes()).ToArray();
            CurrentDevice.WriteReport(Commands.ParametricEq, bytes);
            
            App.LoggingService.LogInfo(
                $"Applied current EQ values to device", null);
        }
        
        /// <summary>
        /// Check if the current EQ values match any original preset
        /// </summary>
        public void TryMatchPreset()
        {
            if (CurrentPeqValues == null || CurrentPeqValues.Count == 0)
                return;
                
            // Get current gain values with proper rounding for comparison
            var currentGains = CurrentPeqValues.Select(f => (float)Math.Round(f.Gain, 1)).ToList();
            
            // Check against each original preset
            foreach (var presetKvp in EqPresets.Presets)
            {
                var presetKey = presetKvp.Key;
                var presetValues = presetKvp.Value;
                var presetName = GetPresetName(presetKey);
                
                bool matches = true;
                
                // Compare each band's gain value with small tolerance for floating point differences
                for (int i = 0; i < presetValues.Count && i < currentGains.Count; i++)
                {
                    var presetGain = (float)Math.Round(presetValues[i].Gain, 1);
                    var currentGain = currentGains[i];
                    
                    // Use small tolerance (0.5 dB) for matching to account for slider precision
                    if (Math.Abs(presetGain - currentGain) > 0.5f)
                    {
                        matches = false;
                        break;
                    }
                }
                
                // The first matching preset in dictionary order wins, so overlapping presets
                // within tolerance resolve to whichever is enumerated first.
                if (matches)
                {
                    // Found a matching preset, update the dropdown
                    SelectedEqPresetIndex = presetKey;
                    return;
                }
            }
            
            // No matching preset found, should be custom
            SelectedEqPresetIndex = 6;
        }
        
        /// <summary>
        /// Get the display name for an EQ preset key
        /// </summary>
        public string GetPresetName(int presetKey)
        {
            return presetKey switch
            {
                0 => "Flat",
                1 => "Vocal Boost", 
                2 => "Bass Boost",
                3 => "Treble Boost",
                4 => "Rock",
                5 => "HipHop",
                6 => "Custom",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Sets the brightness of the LED lights.
        /// </summary>
        [RelayCommand]
        public async Task SetBrightness()
        {
            if (CurrentDevice == null)
            {
                return;
            }

            App.LoggingService.LogInfo($"SetBrightness - Setting brightness to {BrightnessLevel}%", null);
            
            // Convert percentage to device value (0-100 range)
            var deviceValue = (byte)Math.Clamp(BrightnessLevel, 0, 100);
            CurrentDevice.WriteReport(Commands.LedLevel, [0x02, deviceValue]);
        }

        /// <summary>
        /// Commands a new LED level to the device.
        /// </summary>
        [RelayCommand]
        public void SetLedLevel()
        {
            // Ensure level is between 0-100
            LedLevel = Math.Clamp(LedLevel, 0, 100);

            // Same command and payload as SetBrightness: 0x02, then the level.
            byte[] ledArray = { 0x02, (byte)LedLevel };
            CurrentDevice.WriteReport(Commands.LedLevel, ledArray);
        }

        /// <summary>
        /// Commands a new Subwooferlevel to the device.
        /// </summary>
        /// <param name="value"></param>
        [RelayCommand]
        public async Task SetSubLevel(double value)
        {
            // Temporarily ignore state updates to prevent bouncing
            IgnoreSubwooferLevel = true;
            
            // Convert UI value (-18 to +6) to device value (2 to 26)
            double deviceValue = value + 20;
            
            App.LoggingService.LogInfo($"SetSubLevel: UI value {value} -> device value {deviceValue} (byte: {(byte)deviceValue})", null);
            App.LoggingService.LogInfo($"SetSubLevel: Current SubwooferLevel before command: {SubwooferLevel}", null);
            
            // Send command to the device
            CurrentDevice.WriteReport(Commands.SubwooferLevel, [(byte)deviceValue]);
            
            // Wait a bit for device to apply the change before re-enabling state updates
            await Task.Delay(100);
            IgnoreSubwooferLevel = false;
            
            App.LoggingService.LogInfo($"SetSubLevel: Command completed, IgnoreSubwooferLevel set to false", null);
        }
        
        /// <summary>
        /// Sends a new master volume level to the device.
        /// </summary>
        [RelayCommand]
        public void SetMasterVolume()
        {
            VolumeService.SetDeviceVolume(MasterVolume);
        }
        
        [RelayCommand]
        public void ToggleMute()
        {
            VolumeService.ToggleMute();
        }

        /// <summary>
        /// Changes the device input.
        /// </summary>
        /// <param name="input"></param>
        [RelayCommand]
        public async Task ChangeInput(string input)
        {
            if (!Enum.TryParse<Enums.InputSource>(input, true, out var inputSource))
            {
                // Default to BT.
                inputSource = Enums.InputSource.BT;
            }

            var command = Commands.InputSource;
            CurrentDevice.WriteReport(command, [(byte)inputSource]);
        }

        /// <summary>
        /// Commands a custom EQ value.
        /// </summary>
        /// <param name="band"></param>
        [RelayCommand]
        public async Task SetCustomEqValue(string band)
        {
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        [RelayCommand]
        public async Task ManualCheckFirmwareUpdate()
        {
            try
            {
                if (CurrentDevice == null || string.IsNullOrEmpty(CurrentDevice.BTMacAddress))
                {
                    DialogService.ShowOkBox("No Device Connected", 
                        "Please connect a device to check for firmware updates.");
                    return;
                }

                // The service expects the MAC in upper case with hyphens, e.g. aa:bb:cc becomes
                // AA-BB-CC.
                var macAddress = CurrentDevice.BTMacAddress.ToUpper().Replace(':', '-');
                var request = CreateFirmwareUpdateRequest();
                
                var firmware = await SolraliaApiService.GetLatestFirmwareUpdate(
                    macAddress, request);
                
                if (firmware == null)
                {
                    App.LoggingService.LogInfo($"[CheckFirmwareUpdate] No firmware update available for this device.", null);
                    await DialogService.ShowOkBox("Firmware Update", "Your device is already up to date.");
                    return;
                }
                
                // Check if the version is newer than the current version
                var deviceFirmwareVersion = Version.Parse(CurrentDevice.FirmwareVersion);
                var newFirmwareVersion = Version.Parse(firmware.Version);
                // The server answer alone is not trusted to be newer; equal or older versions are
                // reported as up to date.
                if (deviceFirmwareVersion >= newFirmwareVersion)
                {
                    App.LoggingService.LogInfo($"[CheckFirmwareUpdate] Device firmware version is up to date.", null);
                    await DialogService.ShowOkBox("Firmware Update", "Your device is already up to date.");
                    return;
                }

                App.LoggingService.LogInfo(
                    $"[CheckFirmwareUpdate] Firmware update available: Version: {firmware.Version}. URL: {firmware.Files[0].DownloadUrl}",
                    null);

                var confirmationDialog = new FAContentDialog
                {
                    Title = "Firmware Update Available",
                    Content =
                        $"A new firmware update is available for your device.\nVersion: {firmware.Version}\n\nDo you want to proceed with the update?",
                    PrimaryButtonText = "Yes",
                    SecondaryButtonText = "Cancel",
                    IsPrimaryButtonEnabled = true,
                    IsSecondaryButtonEnabled = true,
                    DefaultButton = FAContentDialogButton.Primary,
                    FullSizeDesired = false,
                };
                
                var confirmDialog = await confirmationDialog.ShowAsync();
                if (confirmDialog != FAContentDialogResult.Primary)
                {
                    // User canceled the update, exit the method.
                    return;
                }
                
                // Checked only after the user confirms, so the confirmation dialog still appears
                // when the update is going to be refused.
                if (IsDynamicLightingReadOnly)
                {
                    DialogService.ShowOkBox("Disable Dynamic Lighting", "To check for a firmware update, please first disable Dynamic Lighting in Windows settings.");
                    return;
                }
                
                // Attempt to download the firmware file.
                var filePath = await DownloadFirmware(firmware);
                if (string.IsNullOrEmpty(filePath))
                {
                    // Error when downloading firmware
                    return;
                }
                
                if (await UpdateCurrentDevice(filePath))
                {
                    // Firmware update successful.
                    DialogService.ShowWaitIndicator("Firmware Update Successful!", "Device will now reboot.");
                    await Task.Delay(5000);
                    DialogService.CloseCurrentDialog();
                }
                else
                {
                    DialogService.CloseCurrentDialog();
                    // The short pause lets the closing dialog finish before another is shown,
                    // since only one FAContentDialog can be open at a time.
                    await Task.Delay(200);
                    DialogService.ShowOkBoxNonBlocking("Firmware Update Interrupted", "It appears that your product was disconnected during the update process.\n\nPlease ensure your USB cable is connected and the update will resume automatically.\n\nIf you believe everything is connected properly and are still experiencing issues, please contact Solralia customer support:\nhttps://support.speakermaker.example/requests/new");
                }

                return;
            }
            catch (Exception ex)
            {
                App.LoggingService.LogError("[CheckFirmwareUpdate] - Error", ex, null);
                DialogService.CloseCurrentDialog();
                await Task.Delay(200);
                await DialogService.ShowOkBox($"Firmware Update Error", "An error occurred while checking for firmware updates. Please try again later.");
                return;
            }
        }
        
        [RelayCommand]
        public async Task ManualCheckAppUpdate()
        {
            try
            {
                App.LoggingService.LogInfo("[CheckAppUpdate] Starting manual app update check", null);
                await App.UpdateMyApp(true);
            }
            catch (Exception ex)
            {
                App.LoggingService.LogError("[CheckAppUpdate] - Error", ex, null);
                await DialogService.ShowOkBox("App Update Error", "An error occurred while checking for app updates. Please try again later.");
            }
        }

        [RelayCommand]
        public async Task FactoryReset()
        {
            var resetDialog = new FAContentDialog
            {
                Title = "Factory Reset",
                Content = "This will restore your speaker to its original factory settings. All paired devices and custom configurations will be lost.\nAre you sure you want to continue?",
                PrimaryButtonText = "Yes",
                SecondaryButtonText = "No",
                IsPrimaryButtonEnabled = true,
                IsSecondaryButtonEnabled = true,
                DefaultButton = FAContentDialogButton.Primary,
                FullSizeDesired = false,
            };
            var result = await resetDialog.ShowAsync();
            if (result is not FAContentDialogResult.Primary)
            {
                return;
            }
            
            // No null check on CurrentDevice; the reset is sent only after the user picks the
            // primary button.
            CurrentDevice.WriteReport(Commands.FactoryReset, [1]);
        }

        [RelayCommand]
        public void OpenDynamicLightingSettings()
        {
            try
            {
                // Launch Windows Settings app with specific URI
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "ms-settings:personalization-lighting",
                    UseShellExecute = true
                };
                
                Process.Start(startInfo);
                App.LoggingService.LogInfo("Opened Windows Dynamic Lighting settings", null);
            }
            catch (Exception ex)
            {
                App.LoggingService.LogError("Failed to open Dynamic Lighting settings: " + ex.Message, null, null);
            }
        }
    }
