/*
 * Keeps the view model in step with the connected device and runs screen-synced lighting. Device
 * property notifications arrive in CurrentDeviceOnValueChanged, which turns each named property
 * into UI state such as dropdown selections, visibility flags and EQ bands. For screen sync, the
 * sampler service raises color dictionaries to HandleScreenSamplerColorsUpdated, which picks a
 * zone layout and calls a write method. Each write method builds a twelve-slot color buffer under
 * _hidLock, writes it as a custom-lighting report inside WriteColorsWithTimeout, and the outcome
 * is reported back to the sampler. The sampler's polling rate and counters reach the UI through
 * posted updates and a two-second timer. The sampler service, _cachedDevice and _hidLock are the
 * state these methods share, and the handler is always unsubscribed before a service is stopped
 * and disposed.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Windowing;
using MineDor.Data;
using MineDor.Enums;
using MineDor.Interface;
using MineDor.Models;
using MineDor.Services;
using LiteDB;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
 
 namespace MineDor.ViewModels;
 
 public partial class MainWindowViewModel : ViewModelBase
 {
     /// <summary>
     /// Handles one device property change per call, chosen by e.PropertyName; names that match no
     /// case are ignored. Being async void, any exception thrown here, such as an invalid cast of
     /// e.NewValue, is not observed by the caller.
     /// </summary>
     private async void CurrentDeviceOnValueChanged(object sender, ValueChangedArgs e)
     {
         var properties = new Dictionary<string, string>
         {
             {"Property", e.PropertyName},
             {"Value", e.NewValue.ToString()}
         };
         switch (e.PropertyName)
         {
             case "LedLevel":
                 // BrightnessLevel mirrors the LED level, so both properties always hold the same
                 // device value after this case.
                 LedLevel = Convert.ToInt32(e.NewValue);
                 BrightnessLevel = LedLevel;
                 break;
             case "SubVolume":
                 // Skip updating subwoofer level from device if user is actively using slider - app is master
                 if (IgnoreSubwooferLevel) return;
                 
                 var newSubLevel = Convert.ToDouble(e.NewValue);
                 App.LoggingService.LogInfo($"SubVolume changed: Received value {e.NewValue} (type: {e.NewValue?.GetType()}) -> SubwooferLevel: {newSubLevel}");
                 App.LoggingService.LogInfo($"SubVolume changed: Current SubwooferLevel before update: {this.SubwooferLevel}");
                 this.SubwooferLevel = newSubLevel;
                 App.LoggingService.LogInfo($"SubVolume changed: SubwooferLevel after update: {this.SubwooferLevel}");
                 break;
             case "Mute":
                 // Mute, NightMode and UITones are direct casts, so the notification must carry a
                 // boxed bool or the cast throws InvalidCastException.
                 var muted = (bool)e.NewValue;
                 Muted = muted;
                 break;
             case "NightMode":
                 var nightMode = (bool)e.NewValue;
                 NightMode = nightMode;
                 break;
             case "LightMode":
                 // The value must be a boxed LightMode; the inner switch first sets which color
                 // pickers are visible and whether the sampler is flagged running, then the shared
                 // steps below set power, dropdown index and brightness for every mode.
                 var mode = (LightMode)e.NewValue;
                 App.LoggingService.LogInfo($"LightMode changed: Received value {e.NewValue} -> LightMode: {mode}");
                 switch (mode)
                 {
                     case LightMode.ScreenReact:
                         // Screen React mode: def off second color and show brightness
                         PrimaryColorVisible = false;
                         SecondaryColorVisible = false;
                         MusicReactColorSelectionVisible = false;
                         // Only the running flag is set here; this case does not start or create
                         // the sampler service, unlike StartScreenPolling.
                         ScreenSamplerServiceRunning = true;
                         break;
                     case LightMode.MusicReact:
                         PrimaryColorVisible = false;
                         SecondaryColorVisible = false;
                         MusicReactColorSelectionVisible = true;
                         ScreenSamplerServiceRunning = false;
                         // Leaving screen react stops any existing sampler so it stops pushing
                         // frame colors over the music-react output; the null-conditional makes
                         // this a no-op when no sampler exists.
                         ScreenSamplerService?.Stop();
                         // Send the selected music react color to device
                         if (SelectedMusicReactColor != null)
                         {
                             // The color write runs on the thread pool and is not awaited, so this
                             // notification handler returns without waiting on device I/O.
                             _ = Task.Run(async () => await SetMusicReactColorCommand.ExecuteAsync(SelectedMusicReactColor));
                             if (mode == LightMode.DynamicLighting)
                             {
                                 SelectedLightModeIndex = 6;
                                 IsDynamicLightingEnabled = true;
                             }
                             else if ((byte)mode == 0)
                             {
                                 SelectedLightModeIndex = 6;
                                 IsDynamicLightingEnabled = true;
                             }
                             else
                             {
                                 IsDynamicLightingEnabled = false;
                                 SelectedLightModeIndex = mode switch
                                 {
                                     LightMode.Rainbow => 0,
                                     LightMode.Breathe => 1,
                                     LightMode.Static => 2,
                                     LightMode.Aurora => 3,
                                     LightMode.MusicReact => 4,
                                     LightMode.ScreenReact => 5,
                                     LightMode.DynamicLighting => 6,
                                     LightMode.DynamicLightingFB => 6,
                                     _ => 7
                                 };
                             }
                             IsDynamicLightingEnabled = mode == LightMode.DynamicLighting;
                             IsDynamicLightingEnabled = mode == LightMode.DynamicLightingFB;
                             BrightnessEnabled = mode switch
                             {
                                 LightMode.DynamicLighting => false,
                                 LightMode.DynamicLightingFB => false,
                                 _ => true
                             };
                         }
                         break;
                     // Rainbow and Aurora hide every color picker because these modes take no user
                     // color.
                     case LightMode.Rainbow:
                         PrimaryColorVisible = false;
                         SecondaryColorVisible = false;
                         MusicReactColorSelectionVisible = false;
                         ScreenSamplerServiceRunning = false;
                         ScreenSamplerService?.Stop();
                         break;
                     case LightMode.Aurora:
                         PrimaryColorVisible = false;
                         SecondaryColorVisible = false;
                         MusicReactColorSelectionVisible = false;
                         ScreenSamplerServiceRunning = false;
                         ScreenSamplerService?.Stop();
                         break;
                     // Any other mode, for example Static or Breathe, shows only the primary color
                     // picker.
                     default:
                         PrimaryColorVisible = true;
                         SecondaryColorVisible = false;
                         MusicReactColorSelectionVisible = false;
                         ScreenSamplerServiceRunning = false;
                         ScreenSamplerService?.Stop();
                         break;
                 }
 
                 // Off is the only mode that clears LightsOn.
                 LightsOn = mode != LightMode.Off; // Turn off lighting if mode is Off
                 // This assignment runs after the mode switch, so it is the value that holds on
                 // exit: true only for DynamicLighting and DynamicLightingFB.
                 IsDynamicLightingEnabled = mode is LightMode.DynamicLighting or LightMode.DynamicLightingFB;
                 
                 // Update the LightMode dropdown to reflect the device's current light mode
                 if (mode != LightMode.Off) // Don't update for Off mode as it's not in the dropdown
                 {
                     // Maps the device mode to the dropdown position, for example Aurora to 3 and
                     // DynamicLightingFB to 6, the same slot as DynamicLighting; any other mode
                     // falls back to 2, the Static slot.
                     int modeIndex = mode switch
                     {
                         LightMode.Rainbow => 0,
                         LightMode.Breathe => 1,
                         LightMode.Static => 2,
                         LightMode.Aurora => 3,
                         LightMode.MusicReact => 4,  // Individual music react mode
                         LightMode.ScreenReact => 5,
                         LightMode.DynamicLighting => 6,
                         LightMode.DynamicLightingFB => 6, // Treat DynamicLightingFB same as DynamicLighting for UI
                         _ => 2 // Default to Static for unknown modes
                     };
                     SelectedLightModeIndex = modeIndex;
                     // lightModeOptions must hold at least seven entries, since modeIndex can be
                     // as high as 6.
                     SelectedLightModeItem = lightModeOptions[modeIndex];
                     OnPropertyChanged(nameof(SelectedLightModeIndex));
                     OnPropertyChanged(nameof(SelectedLightModeItem));
                     OnPropertyChanged(nameof(LightModeOptions));
                 }
                 // These notifications are raised again outside the if, so Off also makes bound
                 // controls re-read the selection, which stays at its previous value for Off.
                 OnPropertyChanged(nameof(SelectedLightModeIndex));
                 OnPropertyChanged(nameof(SelectedLightModeItem));
                 OnPropertyChanged(nameof(LightModeOptions));
                 
                 // Schedule external device refresh after 100ms
                 _ = Task.Run(async () => {
                     // The refresh waits 100 ms on a background task and then runs
                     // ForceExternalDeviceRefresh on the UI thread, because it touches UI-bound
                     // state.
                     await Task.Delay(100);
                     await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => {
                         ForceExternalDeviceRefresh();
                     });
                 });
                 
                 // Apply mode-specific settings
                 if (mode == LightMode.MusicReact)
                 {
                     // Music React mode: restore cached preset
                     string cachedPreset = UserPreferences.MusicReactPreset;
                     // The preset is matched by name against the stored preference; when no preset
                     // has that name, the current selection is left as it is.
                     MusicReactPresetViewModel? presetToSelect = MusicReactPresets.FirstOrDefault(preset => preset.Name == cachedPreset);
                     if (presetToSelect != null)
                     {
                         SelectedMusicReactPreset = presetToSelect;
                     }
                 }
                 // This is the final brightness rule for every mode: disabled for Off and both
                 // dynamic-lighting modes, enabled otherwise.
                 BrightnessEnabled = mode switch
                 {
                     LightMode.DynamicLighting => false,  // Preset effects have no custom RGB
                     LightMode.DynamicLightingFB => false, // Firebird effect has no custom RGB
                     LightMode.ScreenReact => true,      // Screen React supports brightness
                     LightMode.Off => false,
                     _ => true                           // All other modes support brightness
                 };
                 break;
             case "UITones":
                 var uiTones = (bool)e.NewValue;
                 SelectedUITones = uiTones;
                 break;
             case "DataLoaded":
                 // Product information is refreshed only when loading reports true; a false value
                 // does nothing.
                 if((bool)e.NewValue)
                     _ = Task.Run(async () => await UpdateProductInformation());
                 break;
             case "FirmwareVersion":
             case "PersonalizedName":
                 // A firmware or name change always triggers a background refresh of product
                 // information, which is not awaited.
                 _ = Task.Run(async () => await UpdateProductInformation());
                 break;
             case "CustomRGB":
                 // Update CustomColor for all color modes, not just static mode
                 CustomColor = e.NewValue as CustomColor ?? new CustomColor();
                 
                 
                 // CustomColor has already been replaced, with a new default CustomColor when the
                 // value is null or not a CustomColor; in Music React (index 4) the picker is
                 // restored locally without writing to the device.
                 if (SelectedLightModeIndex == 4) { // Music React
                     // Restore the selected music react color without applying to device
                     RestoreSelectedMusicReactColor();
                 }
                 
                 // Check if we're in Aurora mode and use a specialized sync approach
                 if (SelectedLightModeIndex == 3) { // Aurora mode is now index 3
                     // For Aurora mode, we need to use GetLightModeAsync to get proper state
                     App.LoggingService.LogInfo("CustomRGB changed while in Aurora mode - syncing Aurora state");
                     // Aurora (index 3) syncs on the thread pool; every other index, Music React
                     // included, falls through to the synchronous SyncDeviceStateWithUI call.
                     _ = Task.Run(async () => await SyncAuroraStateWithDevice());
                 } else {
                     // For other modes, use the standard sync method
                     SyncDeviceStateWithUI();
                 }
                 break;
             case "PowerModeAutoStandby":
                 // Only the value 1 enables auto standby; 0 or any other number disables it.
                 AutoStandby = Convert.ToInt32(e.NewValue) == 1;
                 
                 // Update SelectedAutoStandbyIndex when AutoStandby changes
                 if (AutoStandby)
                 {
                     // If AutoStandby is enabled, update the dropdown based on current timer value
                     int currentTimer = CurrentDevice.AutoStandbyTimeout;
                     // When standby turns on, the dropdown follows the device's stored timeout;
                     // when it turns off, the dropdown keeps its last selection.
                     UpdateSelectedAutoStandbyIndex(currentTimer);
                 }
                 break;
             case "AutoStandbyTimeout":
                 // The timeout selects the dropdown entry whose Value equals it; a value with no
                 // matching entry leaves the selection unchanged.
                 int time = Convert.ToInt32(e.NewValue);
                 UpdateSelectedAutoStandbyIndex(time);
                 
                 break;
             case "SoundMode":
                 // newValue is 1-based from device, convert to 0-based index for UI
                 int soundModeIndex = Convert.ToInt32(e.NewValue) - 1;
                 // The device numbers sound modes from 1 and the UI from 0, so a device value of 3
                 // becomes index 2; nothing below runs when the index already matches, so repeats
                 // cause no refresh.
                 App.LoggingService.LogInfo($"SoundMode changed: Received value {e.NewValue} -> SelectedSoundModeIndex: {soundModeIndex} (current: {SelectedSoundModeIndex})");
                 
                 // Update UI without triggering command
                 if (SelectedSoundModeIndex != soundModeIndex)
                 {
                     // Setting the index directly mirrors the device state in the UI without
                     // invoking the sound-mode command.
                     SelectedSoundModeIndex = soundModeIndex;
                     // Update SelectedSoundModeItem for proper ComboBox display
                     if (soundModeIndex >= 0 && soundModeIndex < soundModeOptions.Count)
                     {
                         // The combo box item is updated only for an index inside the options
                         // list, for example not for a device value of 0, which gives -1.
                         SelectedSoundModeItem = soundModeOptions[soundModeIndex];
                     }
                     
                     // Update sound mode series for visualization
                     var soundModeValues = GetSoundModeValues(soundModeIndex);
                     // The visualization series is rebuilt from the values for the new sound mode.
                     UpdateSoundModeSeries(soundModeValues);
                     
                     OnPropertyChanged(nameof(SelectedSoundModeIndex));
                     OnPropertyChanged(nameof(SelectedSoundModeItem));
                     OnPropertyChanged(nameof(SoundModeOptions));
                     
                     // Schedule external device refresh after 100ms
                     _ = Task.Run(async () => {
                         // Same delayed UI-thread refresh as for light modes, scheduled only when
                         // the sound mode actually changed.
                         await Task.Delay(100);
                         await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => {
                             ForceExternalDeviceRefresh();
                         });
                     });
                 }
                 break;
             case "EqBands":
                 // The bands arrive as a JSON string and are deserialized with Newtonsoft.Json; a
                 // null result leaves both the preset index and the band collection untouched.
                 var v = JsonConvert.DeserializeObject<List<EQBand>>(e.NewValue.ToString());
                 if (v == null) return;
                 var found = false;
                 // The first preset whose band list is sequence-equal wins, compared element by
                 // element with EQBand's equality, and its dictionary key becomes the dropdown
                 // index.
                 foreach (var bandPreset in EqPresets.Presets)
                 {
                     if (v.SequenceEqual(bandPreset.Value))
                     {
                         SelectedEqPresetIndex = bandPreset.Key;
                         found = true;
                         break;
                     }
                 }
                 
                 if (!found)
                 {
                     // Bands that match no preset select index 6, the Custom entry.
                     SelectedEqPresetIndex = 6; // Custom preset index
                 }
                 
                 // Initialize or update the ObservableCollection
                 if (CurrentPeqValues == null)
                 {
                     // The collection is created once from the first band list; later updates
                     // change it in place.
                     CurrentPeqValues = new ObservableCollection<EQBand>(v);
                 }
                 else
                 {
                     // Update existing band properties instead of removing/adding
                     foreach (var band in v)
                     {
                         // Bands are paired by Index, so existing EQBand objects and their
                         // bindings stay alive and only their values change.
                         var existingBand = CurrentPeqValues.FirstOrDefault(x => x.Index == band.Index);
                         if (existingBand != null)
                         {
                             // UpdateFrom copies the received band's values into the band already
                             // in the collection.
                             existingBand.UpdateFrom(band);
                         }
                         else
                         {
                             // A band with a new Index is appended; bands missing from the
                             // received list are left in the collection.
                             CurrentPeqValues.Add(band);
                         }
                     }
                 }
                 break;
         }
     }
     
     /// <summary>
     /// Helper method to update SelectedAutoStandbyIndex and SelectedAutoStandbyItem based on timer value
     /// </summary>
     /// <param name="time">The timer value in seconds</param>
     private void UpdateSelectedAutoStandbyIndex(int time)
     {
         // Find the index that matches the timer value
         int index = AutoStandbyOptions.FindIndex(x => x.Value == time);
         // A timer value with no matching option leaves both the index and the item unchanged.
         if (index >= 0)
         {
             SelectedAutoStandbyIndex = index;
             SelectedAutoStandbyItem = AutoStandbyOptions[index];
             App.LoggingService.LogInfo($"SelectedAutoStandbyItem set to: {SelectedAutoStandbyItem?.Key}");
         }
     }


     /// <summary>
     /// The generated command toggles screen sync: a call while the sampler runs turns it off and
     /// restores Static, any other call turns it on.
     /// </summary>
     [RelayCommand]
     public async Task StartScreenPolling()
     {
         // ScreenSamplerService?.IsRunning == true is false both when there is no service and when
         // it is stopped, so both cases start a new session.
         if(ScreenSamplerService?.IsRunning == true)
         {
             ScreenSamplerServiceRunning = false;
             // Teardown runs on the thread pool: the handler is removed before Stop so no late
             // frame is written, then the service is disposed and cleared.
             await Task.Run(() =>
             {
                ScreenSamplerService.OnColorsUpdated -= HandleScreenSamplerColorsUpdated;
                ScreenSamplerService.Stop();
                ScreenSamplerService.Dispose();
                ScreenSamplerService = null;
                         });
            // Index 2 is the Static dropdown entry, and the command sends Static to the device so
            // lighting does not stay in screen react.
            SelectedLightModeIndex = 2;
            await SetLightModeCommand.ExecuteAsync("Static");
            return;
        }
         
         ScreenSamplerServiceRunning = true;
         // The device is put in screen-react mode before sampling begins, so the first color
         // reports arrive in that mode.
         CurrentDevice.WriteReport(Commands.LightMode, (byte)LightMode.ScreenReact);
         InitializeScreenSamplerService();
     }
 
     /// <summary>
     /// Replaces any existing sampler with a new one configured from the current settings; it does
     /// not check whether a sampler is already running.
     /// </summary>
     private void InitializeScreenSamplerService()
     {
         // The old service is unsubscribed, stopped and disposed before being replaced, so two
         // samplers never feed the device at once.
         if (ScreenSamplerService != null)
         {
             ScreenSamplerService.OnColorsUpdated -= HandleScreenSamplerColorsUpdated;
             ScreenSamplerService.Stop();
             ScreenSamplerService.Dispose();
         }
         
         // Clear cached device when creating new service
         _cachedDevice = null;
 
         // Clearing _cachedDevice makes the first frame of the new service capture the current
         // device in GetOrCreateDevice.
         ScreenSamplerService = new ScreenSamplerService();
         // Pass parameters directly to the service
         ScreenSamplerService.SetParameters( SmoothingFactor, Vibrancy);
         // Smoothing, vibrancy and performance mode are read once here, so later changes need a
         // restart, as in RestartScreenReactService, to take effect.
         ScreenSamplerService.SetPerformanceMode(SelectedPerformanceMode);
         
         // Always start with best polling rate
         ScreenSamplerService.ResetPollingRate();
         // Copying the service's reset rate into ScreenSyncPollingRate here means Start below
         // receives the reset rate rather than a value left from an earlier session.
         UpdateScreenSyncPollingRateUI();
         
         // The handler is attached before Start so the first sampled frame is not missed.
         ScreenSamplerService.OnColorsUpdated += HandleScreenSamplerColorsUpdated;
         // The continuous UI timer is started only after Start, since StartPollingRateUIUpdates
         // does nothing unless the service reports it is running.
         ScreenSamplerService.Start(ScreenSyncPollingRate);
         
         // Start continuous UI updates during screen sync
         StartPollingRateUIUpdates();
     }
     
     
     /// <summary>
     /// This handler is async void and is raised by the sampler, so every exception must be caught
     /// here or it would escape onto the sampler's thread. The first matching branch wins: Quality
     /// needs all twelve keys and Performance needs four, otherwise the Left/Right pair is used. If
     /// none of these key sets is present, the frame is dropped.
     /// </summary>
     private async void HandleScreenSamplerColorsUpdated(Dictionary<string, string> colors)
     {
         try
         {
             // Handle different zone modes based on performance mode and available colors
             if (SelectedPerformanceMode == PerformanceMode.Quality && 
                 colors.ContainsKey("Left1") && colors.ContainsKey("Left2") && colors.ContainsKey("Left3") && colors.ContainsKey("Left4") && colors.ContainsKey("Left5") && colors.ContainsKey("Left6") &&
                 colors.ContainsKey("Right1") && colors.ContainsKey("Right2") && colors.ContainsKey("Right3") && colors.ContainsKey("Right4") && colors.ContainsKey("Right5") && colors.ContainsKey("Right6"))
             {
                 // Quality mode: Send 12 zones to device (6 subzones per side)
                 var left1 = colors["Left1"];
                 var left2 = colors["Left2"];
                 var left3 = colors["Left3"];
                 var left4 = colors["Left4"];
                 var left5 = colors["Left5"];
                 var left6 = colors["Left6"];
                 var right1 = colors["Right1"];
                 var right2 = colors["Right2"];
                 var right3 = colors["Right3"];
                 var right4 = colors["Right4"];
                 var right5 = colors["Right5"];
                 var right6 = colors["Right6"];
                 
                 // Each branch reads the device through GetOrCreateDevice; the write methods check
                 // CurrentDevice and its open and connected state themselves.
                 var device = await GetOrCreateDevice();
                 await WriteCustomColorsWithQualitySubZones(device, left1, left2, left3, left4, left5, left6, right1, right2, right3, right4, right5, right6);
             }
             else if (SelectedPerformanceMode == PerformanceMode.Performance && 
                      colors.ContainsKey("Left1") && colors.ContainsKey("Left2") && colors.ContainsKey("Right1") && colors.ContainsKey("Right2"))
             {
                 // Performance mode: Send 4 zones to device (top and bottom per side)
                 var left1 = colors["Left1"];
                 var left2 = colors["Left2"];
                 var right1 = colors["Right1"];
                 var right2 = colors["Right2"];
                 
                 var device = await GetOrCreateDevice();
                 // Performance mode sends two colors per side, which
                 // WriteCustomColorsWithDefaultSubZones spreads over three slots each.
                 await WriteCustomColorsWithDefaultSubZones(device, left1, left2, right1, right2);
             }
            else if( colors.ContainsKey("Left") && colors.ContainsKey("Right"))
            {
                // Default mode: Send 2 colors to device
                var left = colors["Left"];
                var right = colors["Right"];
                
                var device = await GetOrCreateDevice();
                // The Left/Right pair is used whenever the mode-specific key sets are missing,
                // whatever the performance mode, and each color fills six slots.
                await WriteCustomColorsWithTwoZones(device, left, right);
             }
         }
         catch (Exception ex)
         {
            // Only the message is logged; the frame is dropped and the next frame is handled
            // normally.
            App.LoggingService.LogError("ScreenSampler color processing error: " + ex.Message);
         }
     }
     
     /// <summary>
     /// Gets or creates a cached HID device for ScreenSampler operations
     /// </summary>
     /// <returns>Cached HidDevice instance</returns>
     private async Task<HidDeviceWrapper> GetOrCreateDevice()
     {
         // The first frame after a new sampler service caches the current device.
         if (_cachedDevice == null)
         {
             // The device is captured once per sampler service; InitializeScreenSamplerService
             // resets the cache to null each time it creates a new service.
             _cachedDevice = CurrentDevice;
         }
         
         return _cachedDevice;
     }
     
     /// <summary>
     /// Restarts the screen react service cleanly to apply new performance mode or SMART settings
     /// </summary>
     private async Task RestartScreenReactService()
     {
         // Any failure in stopping or reinitializing is logged and swallowed, so callers always
         // see the restart complete.
         try
         {
             App.LoggingService.LogInfo("RestartScreenReactService - Starting screen react service restart");

             // Stop the current screen sampler service
             if (ScreenSamplerService?.IsRunning == true)
             {
                 App.LoggingService.LogInfo("RestartScreenReactService - Stopping current screen sampler service");
                 ScreenSamplerServiceRunning = false;
                 
                 // Stop service in background
                 await Task.Run(() =>
                 {
                     // Stop runs off the calling thread; disposal and unsubscription of this
                     // service happen inside InitializeScreenSamplerService below.
                     ScreenSamplerService.Stop();
                 });
             }
             
             // Start fresh with current settings
             App.LoggingService.LogInfo("RestartScreenReactService - Starting new screen sampler service");
             // The service is started again even if none was running, so this also begins a fresh
             // screen-react session.
             ScreenSamplerServiceRunning = true;
             CurrentDevice.WriteReport(Commands.LightMode, (byte)LightMode.ScreenReact);
             InitializeScreenSamplerService();
             
             App.LoggingService.LogInfo("RestartScreenReactService - Screen react service restart completed successfully");
         }
         catch (Exception ex)
         {
            App.LoggingService.LogError("RestartScreenReactService - Error restarting screen react service: " + ex.Message);
         }
     }
     
     /// <summary>
     /// Writes colors to device with timeout protection and reports performance feedback to ScreenSampler
     /// </summary>
     /// <param name="writeAction">Action to perform the actual write</param>
     /// <param name="timeoutMs">Timeout in milliseconds for write operation</param>
     /// <returns>True if write succeeded within timeout, false otherwise</returns>
     private async Task<bool> WriteColorsWithTimeout(Func<Task> writeAction, int timeoutMs = 1000)
     {
         // The token source cancels itself after timeoutMs, 1000 ms by default, and the using
         // declaration disposes it when the method returns.
         using var cts = new System.Threading.CancellationTokenSource(timeoutMs);
         
         try
         {
             // WaitAsync stops the waiting when the token fires, but it does not cancel the write
             // itself.
             await writeAction().WaitAsync(cts.Token);
             // Every outcome is reported to the sampler: one success report here, or one error
             // report in either catch, for each write attempt.
             ScreenSamplerService?.ReportWriteSuccess();
             return true;
         }
         catch (OperationCanceledException)
         {
             // Write timed out - report as failure
            App.LoggingService.LogInfo($"Write operation timed out after {timeoutMs}ms");
             
             // A timeout counts as a write error for the sampler, like any other failure.
             ScreenSamplerService?.ReportWriteError();
             return false;
         }
         catch (Exception ex)
         {
             // Other write errors
             App.LoggingService.LogError("Write operation failed: " + ex.Message);
             // This also covers the InvalidOperationException thrown by the write methods when the
             // device is closed, disconnected or was lost during the state check.
             ScreenSamplerService?.ReportWriteError();
             return false;
         }
     }
     
     /// <summary>
     /// Sends four quadrant colors, each repeated into three consecutive slots, giving the
     /// twelve-slot layout of top-left, bottom-left, top-right and bottom-right; the device
     /// parameter is not read.
     /// </summary>
     public async Task WriteCustomColors(HidDeviceWrapper device, string topLeft, string topRight, string bottomLeft, string bottomRight)
     {
         // Without a current device nothing is written and nothing is reported to the sampler.
         if (CurrentDevice == null) return;
         
         await WriteColorsWithTimeout(async () =>
         {
                         byte[] buffer;
             // Under _hidLock the device is checked and the buffer built; the write itself takes
             // the lock again separately below.
             lock (_hidLock)
             {
                bool available;
                try
                {
                    // An access violation while reading the device state is rethrown as
                    // InvalidOperationException so it reaches the sampler as an ordinary write
                    // error.
                    available = CurrentDevice.Device.IsOpen && CurrentDevice.Device.IsConnected;
                }
                catch (AccessViolationException)
                {
                    throw new InvalidOperationException("Device disconnected during write");
                }
                if (!available)
                {
                    throw new InvalidOperationException("Device not available for writing");
                }
                // Slot order is all left slots first, top before bottom, then all right slots, so
                // each color string is converted with HexStringToByteArray in that order.
                buffer = HexStringToByteArray(
                    topLeft + topLeft + topLeft + bottomLeft + bottomLeft + bottomLeft + 
                    topRight + topRight + topRight + bottomRight + bottomRight + bottomRight);
            }
            
            // Do the write
            lock (_hidLock)
            {
                // The UI refresh and log below are reached only when WriteReport returns without
                // throwing.
                CurrentDevice.WriteReport(Commands.CustomLightingMode, buffer);
                
                // Only update UI on successful write
                Avalonia.Threading.Dispatcher.UIThread.Post(UpdateScreenSyncPollingRateUI);
                App.LoggingService.LogInfo($"Screen React: Updated colors - TL:{topLeft} BL:{bottomLeft} TR:{topRight} BR:{bottomRight}");
            }
         });
     }

     /// <summary>
     /// Same flow as WriteCustomColors, but the caller provides all twelve slot colors: three top
     /// and three bottom per side.
     /// </summary>
     public async Task WriteCustomColorsWithSubZones(HidDeviceWrapper device, string topLeft1, string topLeft2, string topLeft3, 
                                        string bottomLeft1, string bottomLeft2, string bottomLeft3,
                                        string topRight1, string topRight2, string topRight3, 
                                        string bottomRight1, string bottomRight2, string bottomRight3)
     {
         if (CurrentDevice == null) return;
         
         await WriteColorsWithTimeout(async () =>
         {
                        byte[] buffer;
             lock (_hidLock)
             {
                bool available;
                try
                {
                    available = CurrentDevice.Device.IsOpen && CurrentDevice.Device.IsConnected;
                }
                catch (AccessViolationException)
                {
                    throw new InvalidOperationException("Device disconnected during write");
                }
                if (!available)
                {
                    throw new InvalidOperationException("Device not available for writing");
                }
                // Colors are joined in parameter order: left top, left bottom, right top, right
                // bottom, three each.
                buffer = HexStringToByteArray(
                    topLeft1 + topLeft2 + topLeft3 + bottomLeft1 + bottomLeft2 + bottomLeft3 + 
                    topRight1 + topRight2 + topRight3 + bottomRight1 + bottomRight2 + bottomRight3);
            }
            
            // Do the write
            lock (_hidLock)
            {
                CurrentDevice.WriteReport(Commands.CustomLightingMode, buffer);
                
                // Only update UI on successful write
                Avalonia.Threading.Dispatcher.UIThread.Post(UpdateScreenSyncPollingRateUI);
                App.LoggingService.LogInfo($"Screen React (Quality): Updated colors - TL1:{topLeft1} TL2:{topLeft2} TL3:{topLeft3} BL1:{bottomLeft1} BL2:{bottomLeft2} BL3:{bottomLeft3} TR1:{topRight1} TR2:{topRight2} TR3:{topRight3} BR1:{bottomRight1} BR2:{bottomRight2} BR3:{bottomRight3}");
            }
         });
     }
     
     /// <summary>
     /// Used by the Quality branch: six colors per side, left then right, all placed in the single
     /// twelve-slot custom-lighting report.
     /// </summary>
     public async Task WriteCustomColorsWithQualitySubZones(HidDeviceWrapper device, string left1, string left2, string left3, string left4, string left5, string left6, string right1, string right2, string right3, string right4, string right5, string right6)
     {
         if (CurrentDevice == null) return;
         
         await WriteColorsWithTimeout(async () =>
         {
            byte[] buffer;
             lock (_hidLock)
             {
                bool available;
                try
                {
                    available = CurrentDevice.Device.IsOpen && CurrentDevice.Device.IsConnected;
                }
                catch (AccessViolationException)
                {
                    throw new InvalidOperationException("Device disconnected during write");
                }
                if (!available)
                {
                    throw new InvalidOperationException("Device not available for writing");
                }
                // The concatenation order shown here is the byte order sent to the device.
                buffer = HexStringToByteArray(left1 + left2 + left3 + left4 + left6 + left5 + right1 + right2 + right3 + right4 + right6 + right5);
            }
            
            // Do the write
            lock (_hidLock)
            {
                CurrentDevice.WriteReport(Commands.CustomLightingMode, buffer);
                
                // Only update UI on successful write
                Avalonia.Threading.Dispatcher.UIThread.Post(UpdateScreenSyncPollingRateUI);
                App.LoggingService.LogInfo($"Screen React (Quality): Updated colors - L1:{left1} L2:{left2} L3:{left3} L4:{left4} L5:{left5} L6:{left6} R1:{right1} R2:{right2} R3:{right3} R4:{right4} R5:{right5} R6:{right6}");
            }
         });
     }
     
     /// <summary>
     /// Used by the Performance branch: each of the four colors fills three slots, so left1 covers
     /// slots 1 to 3 and right2 covers slots 10 to 12.
     /// </summary>
     public async Task WriteCustomColorsWithDefaultSubZones(HidDeviceWrapper device, string left1, string left2, string right1, string right2)
     {
         if (CurrentDevice == null) return;
         
         await WriteColorsWithTimeout(async () =>
         {
            byte[] buffer;
             lock (_hidLock)
             {
                bool available;
                try
                {
                    available = CurrentDevice.Device.IsOpen && CurrentDevice.Device.IsConnected;
                }
                catch (AccessViolationException)
                {
                    throw new InvalidOperationException("Device disconnected during write");
                }
                if (!available)
                {
                    throw new InvalidOperationException("Device not available for writing");
                }
                // The expansion keeps the same twelve-slot layout as the other writers, so the
                // device report has the same shape in every mode.
                buffer = HexStringToByteArray(left1 + left1 + left1 + left2 + left2 + left2 + right1 + right1 + right1 + right2 + right2 + right2);
            }
            
            // Do the write
            lock (_hidLock)
            {
                CurrentDevice.WriteReport(Commands.CustomLightingMode, buffer);
                
                // Only update UI on successful write
                Avalonia.Threading.Dispatcher.UIThread.Post(UpdateScreenSyncPollingRateUI);
                App.LoggingService.LogInfo($"Screen React (Default): Updated colors - L1:{left1} L2:{left2} R1:{right1} R2:{right2}");
            }
         });
     }
     
     /// <summary>
     /// Used by the fallback branch: the left color fills the first six slots and the right color
     /// the last six.
     /// </summary>
     public async Task WriteCustomColorsWithTwoZones(HidDeviceWrapper device, string left, string right)
     {
         if (CurrentDevice == null) return;
         
         await WriteColorsWithTimeout(async () =>
         {
            byte[] buffer;
             lock (_hidLock)
             {
                bool available;
                try
                {
                    available = CurrentDevice.Device.IsOpen && CurrentDevice.Device.IsConnected;
                }
                catch (AccessViolationException)
                {
                    throw new InvalidOperationException("Device disconnected during write");
                }
                if (!available)
                {
                    throw new InvalidOperationException("Device not available for writing");
                }
                // Every slot on one side gets the same color, so each side lights uniformly.
                buffer = HexStringToByteArray(left + left + left + left + left + left + right + right + right + right + right + right);
            }
            
            // Do the write
            lock (_hidLock)
            {
                // The log text below calls this Performance although the two-zone path is the
                // fallback used when the mode-specific keys are missing.
                CurrentDevice.WriteReport(Commands.CustomLightingMode, buffer);
                
                // Only update UI on successful write
                Avalonia.Threading.Dispatcher.UIThread.Post(UpdateScreenSyncPollingRateUI);
                App.LoggingService.LogInfo("Screen React (Performance): Updated colors - L:" + left + " R:" + right);
            }
         });
     }
     

     
     /// <summary>
     /// Update UI properties with current polling rate and error statistics from ScreenSampler
     /// </summary>
     private void UpdateScreenSyncPollingRateUI()
     {
         // With no sampler the UI values keep their last state.
         if (ScreenSamplerService != null)
         {
             var currentRate = ScreenSamplerService.CurrentPollingRate;
             var errorCount = ScreenSamplerService.ErrorCount;
             var successCount = ScreenSamplerService.SuccessCount;
             
             // Only log when polling rate actually changes
             if (ScreenSyncPollingRate != currentRate)
             {
                 // Changed values are the only ones assigned, so unchanged statistics cause no
                 // property writes and the rate is logged only when it moves.
                 ScreenSyncPollingRate = currentRate;
                 App.LoggingService.LogInfo($"ScreenSyncPollingRate UI updated to: {currentRate}ms");
             }
             // The error and success counts come from the sampler's own tallies, which
             // WriteColorsWithTimeout feeds through ReportWriteError and ReportWriteSuccess.
             if (HidErrorCount != errorCount)
             {
                 HidErrorCount = errorCount;
             }
             if (HidSuccessCount != successCount)
             {
                 HidSuccessCount = successCount;
             }
         }
     }
     
     /// <summary>
     /// Start a timer to continuously update UI with latest polling rate and error statistics
     /// </summary>
    private void StartPollingRateUIUpdates()
    {
        // Update more frequently to show error feedback loop in action
        if (ScreenSamplerService?.IsRunning == true)
        {
            // A new timer is created on each call, firing every 2000 ms on a thread-pool thread.
            var timer = new System.Timers.Timer(2000);
            timer.Elapsed += (sender, e) =>
            {
                // Each tick posts the update to the UI thread because the UI-bound properties are
                // set there.
                if (ScreenSamplerService?.IsRunning == true)
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        UpdateScreenSyncPollingRateUI();
                    });
                 }
                else
                 {
                    // Once the sampler is gone or stopped, the timer stops and disposes itself on
                    // its next tick.
                    timer.Stop();
                    timer.Dispose();
                }
            };
             timer.Start();
         }
     }
}
