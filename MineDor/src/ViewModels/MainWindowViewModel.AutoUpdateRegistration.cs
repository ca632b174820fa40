/*
 * Keeps a connected device current and known to the cloud service. The automatic check passes
 * through several guards (dynamic lighting, the user preference, a device and its MAC), then asks
 * the server for firmware, compares versions, downloads the file to the temp folder and flashes
 * it. Anonymous registration consults the persisted set of registered MACs before any network call
 * and adds to that set once the server knows the MAC. A two-second timer pulls the device's light
 * mode into the UI's mode index and re-syncs Aurora state while that mode is selected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MineDor.Models;
using MineDor.Services;
using MineDor.Views;
using Solralia.Common.Models.DTO.v3.Firmware.Responses;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using SkiaSharp;
using MineDor.Enums;

namespace MineDor.ViewModels
{
	public partial class MainWindowViewModel : ViewModelBase
    {
        private async Task AutoCheckFirmwareUpdate()
        {
            // This returns before anything is logged, so while dynamic lighting is active no check
            // or flash takes place.
            if (DynamicLightingActive) return;
            
            
            App.LoggingService.LogInfo("[AutoCheckFirmwareUpdate] Starting auto-update check");
            
            // The test command calls this method too, so it is also stopped by this preference.
            if (!UserPreferences.AutoProductUpdate)
            {
                App.LoggingService.LogInfo("[AutoCheckFirmwareUpdate] AutoProductUpdate is disabled - stopping");
                return;
            }
            
            if (CurrentDevice == null)
            {
                App.LoggingService.LogInfo("[AutoCheckFirmwareUpdate] No device connected - skipping auto-update");
                return;
            }
            
            try
            {
                App.LoggingService.LogInfo($"[AutoCheckFirmwareUpdate] Checking for firmware updates...");
                
                if (string.IsNullOrEmpty(CurrentDevice.BTMacAddress))
                {
                    App.LoggingService.LogInfo($"[AutoCheckFirmwareUpdate] No MAC address available - skipping auto-update");
                    return;
                }
                
                // For example, "aa:bb:cc:dd:ee:ff" becomes "AA-BB-CC-DD-EE-FF", the same form that
                // registration sends and caches.
                string macAddress = CurrentDevice.BTMacAddress.ToUpper().Replace(':', '-');
                var req = CreateFirmwareUpdateRequest();
                var resp = await SolraliaApiService.GetLatestFirmwareUpdate(macAddress, req);
                // Null here means the server answered with no content or not found; any other
                // failure throws into the catch below.
                if (resp == null)
                {
                    App.LoggingService.LogInfo($"[AutoCheckFirmwareUpdate] No firmware update available for this device.");
                    return;
                }
              
                
                App.LoggingService.LogInfo($"[AutoCheckFirmwareUpdate] Device firmware version: {CurrentDevice.FirmwareVersion}");
                App.LoggingService.LogInfo($"[AutoCheckFirmwareUpdate] Available firmware version: {resp.Version}");

                // Version.Parse throws on a null or malformed string, and the catch below logs it.
                // The comparison is numeric per component, so 1.10.0 counts as newer than 1.2.3.
                Version currentVersion = Version.Parse(CurrentDevice.FirmwareVersion!);
                Version newVersion = Version.Parse(resp.Version);

                // An equal or newer device version ends the check, so an older server version is
                // never flashed.
                if (currentVersion >= newVersion)
                {
                    App.LoggingService.LogInfo($"[AutoCheckFirmwareUpdate] Device firmware version is up to date.");
                    return;
                }

                // Only the first file entry is used, here and in the download; an empty Files list
                // throws and ends in the catch.
                App.LoggingService.LogInfo($"[AutoCheckFirmwareUpdate] Firmware update available: Version: {resp.Version}. URL: {resp.Files[0].DownloadUrl}");
                
                string firmwarePath = await DownloadFirmware(resp);
                if (string.IsNullOrEmpty(firmwarePath)) return;

                // CurrentDevice is checked again because it may have become null during the awaits
                // above; in that case the CDC path is used with the downloaded file.
                bool controlFlag = CurrentDevice == null ? await UpdateDeviceViaCdc(firmwarePath) : await UpdateCurrentDevice(firmwarePath);
                if (!controlFlag) {
                    App.LoggingService.LogError("[AutoCheckFirmwareUpdate] It appears that your product was disconnected during the update process. Please ensure your USB cable is connected and the update will resume automatically.\n\nIf you believe everything is connected properly and are still experiencing issues, please contact Solralia customer support:\nhttps://support.vendor.example/hc/en-us/requests/new");
                }
                else
                {
                    App.LoggingService.LogInfo($"[AutoCheckFirmwareUpdate] Firmware update completed successfully");
                }
            }
            catch (Exception ex)
            {
                // API, parse, download and flashing exceptions all end here, after which the
                // completion line is still logged.
                App.LoggingService.LogError($"[AutoCheckFirmwareUpdate] - Error", ex);
            }
            
            // Early returns skip this line, so it appears only after the update attempt or the
            // catch.
            App.LoggingService.LogInfo("[AutoCheckFirmwareUpdate] Auto-update check completed");
        }

        private async Task<string?> DownloadFirmware(FirmwareUpdateResponseDto firmware)
        {
            // The file keeps the last segment of the download URL as its name in the temp folder,
            // and WriteAllBytesAsync overwrites any earlier file there with the same name.
            string filename = Path.GetFileName(firmware!.Files[0].DownloadUrl);
            string tempPath = Path.Combine(Path.GetTempPath(), filename);

            // This client carries no API key header and has the default timeout, unlike the
            // service's shared client.
            using var httpClient = new HttpClient();
            var httpRespMsg = await httpClient.GetAsync(firmware!.Files[0].DownloadUrl);

            if (!httpRespMsg.IsSuccessStatusCode)
            {
                App.LoggingService.LogInfo($"[DownloadFirmware] - Error:{httpRespMsg.ReasonPhrase}");
                return null;
            }

            // The whole firmware image is held in memory before it is written to disk.
            var contentBytes = await httpRespMsg.Content.ReadAsByteArrayAsync();
            await File.WriteAllBytesAsync(tempPath, contentBytes);

            return tempPath;
        }

        [RelayCommand]
        public void SetAutoProductUpdateTime(TimeSpan time)
        {
            // The new time is saved before the schedule is rebuilt, so it persists even if
            // rescheduling fails.
            UserPreferences.AutoProductUpdateTime = time;
            SettingsManager.Save(UserPreferences);

            ScheduleAutoFirmwareUpdate(time);
        }

   
        /// Test method to manually trigger firmware update
        [RelayCommand]
        public async Task TestAutoFirmwareUpdate()
        {
            App.LoggingService.LogInfo("[TestAutoFirmwareUpdate] Manual test triggered");
            await AutoCheckFirmwareUpdate();
        }


        /// <summary>
        /// BitConverter yields "0A-1B" for {0x0A, 0x1B}; the separator replaces the dashes, giving
        /// "0A1B" by default or "0A 1B" with " ".
        /// </summary>
        private static string ByteArrayToHexString(byte[] bytes, string separator = "") => BitConverter.ToString(bytes).Replace("-", separator);
        private static byte[] HexStringToByteArray(string hexstr)
        {
            // Dashes and spaces are stripped, then each pair of characters from an even index is
            // parsed as base 16, so "0A-1B" gives {0x0A, 0x1B}. An odd length makes the last
            // Substring throw, and non-hex characters throw FormatException.
            hexstr = hexstr.Trim();

            hexstr = hexstr.Replace("-", "");
            hexstr = hexstr.Replace(" ", "");

            return Enumerable.Range(0, hexstr.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hexstr.Substring(x, 2), 16))
                             .ToArray();
        }

        /// Starts a timer to periodically sync the Aurora state with device
        private void StartAuroraStateSyncTimer()
        {
            // Stop existing timer
            _auroraStateSyncTimer?.Dispose();
            
            // Start new timer that checks every 2 seconds
            _auroraStateSyncTimer = new System.Threading.Timer(async _ =>
            {
                // The callback is an async void lambda on a pool thread, so an exception escaping
                // it would not be observed by the timer. Ticks do not wait for the previous one to
                // finish.
                try
                {
                    if (CurrentDevice != null)
                    {
                        // Check lighting mode
                        var deviceMode = CurrentDevice.LightMode;
                        // For example, device mode DynamicLightingFB with a UI index of 6 maps to
                        // 6, so nothing changes.
                        var uiIndex = SelectedLightModeIndex;
                        
                        // Expected mapping: Rainbow=0, Breathe=1, Static=2, Aurora=3, Music=4, Screen=5, DR=6, DR+FB=6
                        int expectedIndex = deviceMode switch
                        {
                            LightMode.Rainbow => 0,
                            LightMode.Breathe => 1,
                            LightMode.Static => 2,
                            LightMode.Aurora => 3,
                            LightMode.MusicReact => 4,
                            LightMode.ScreenReact => 5,
                            LightMode.DynamicLighting => 6,
                            LightMode.DynamicLightingFB => 6, // DR and DR+FB both map to index 6
                            _ => 2 // Default to Static
                        };
                        
                        // The device is the source of truth: a mismatch rewrites the UI index and
                        // never sends a mode to the device.
                        if (uiIndex != expectedIndex)
                        {
                            App.LoggingService.LogInfo($"Periodic sync - Lighting mode mismatch detected! Device: {deviceMode}, UI: {uiIndex}, Updating UI to: {expectedIndex}");
                            SelectedLightModeIndex = expectedIndex;
                        }
                        
                        // Also sync Aurora state if Aurora is active
                        if (SelectedLightModeIndex == 3) // Aurora is active
                        {
                            App.LoggingService.LogInfo("Periodic Aurora state sync - syncing with device");
                            // This runs on every tick while index 3 is selected, after any mode
                            // correction above.
                            await SyncAuroraStateWithDevice();
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.LoggingService.LogError($"Periodic Aurora state sync error: {ex.Message}");
                }
            }, null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
        }
        
        /// Stops the Aurora state sync timer
        private void StopAuroraStateSyncTimer()
        {
            // Clearing the field after disposing means a second stop call finds null and does
            // nothing.
            _auroraStateSyncTimer?.Dispose();
            _auroraStateSyncTimer = null;
        }


        /// Helper function to create a FirmwareUpdateRequest from CurrentDevice
        private FirmwareUpdateRequest CreateFirmwareUpdateRequest()
        {
            // "00.00.00" is the same fallback that registration reports when the device gives no
            // firmware version.
            return new FirmwareUpdateRequest
            {
                MCU = CurrentDevice?.FirmwareVersion ?? "00.00.00"
            };
        }

        private async Task RegisterProductAnonymously()
        {
            if (CurrentDevice == null || string.IsNullOrEmpty(CurrentDevice.BTMacAddress))
            {
                App.LoggingService.LogInfo("[RegisterProductAnonymously] No device or MAC address available");
                return;
            }

            try
            {
                string macAddress = CurrentDevice.BTMacAddress.ToUpper().Replace(':', '-');

                // The set of registered MACs is persisted through SettingsManager, so a MAC seen
                // in an earlier session skips both server calls.
                if (UserPreferences.RegisteredMacAddresses.Contains(macAddress))
                {
                    App.LoggingService.LogInfo($"[RegisterProductAnonymously] MAC {macAddress} already in cache, skipping registration");
                    return;
                }

                // Only a 404 answer yields false; any other error status throws into the catch, so
                // no registration is tried.
                bool isRegistered = await SolraliaApiService.IsProductRegistered(macAddress);
                if (isRegistered)
                {
                    App.LoggingService.LogInfo($"[RegisterProductAnonymously] Product with MAC {macAddress} already registered, adding to cache");
                    // A MAC the server already knows is cached as well, so later calls stop at the
                    // cache check.
                    UserPreferences.RegisteredMacAddresses.Add(macAddress);
                    SettingsManager.Save(UserPreferences);
                    return;
                }

                App.LoggingService.LogInfo($"[RegisterProductAnonymously] Registering product with MAC {macAddress} anonymously");

                string serialPart1 = CurrentDevice.SerialNumber ?? "";
                string serialPart2 = CurrentDevice.SerialNumber2 ?? "";
                string serialPart3 = CurrentDevice.SerialNumber3 ?? "";
                // Only trailing NULs are trimmed: "AB12" + "CD\0\0" + "" becomes "AB12CD", while a
                // NUL inside the string, as in "AB\0" + "CD", is kept.
                string fullSerialNumber = (serialPart1 + serialPart2 + serialPart3).TrimEnd('\0');

                var request = new DeviceRegistrationRequest
                {
                    UserId = ANONYMOUS_USER_ID,  // -1 for anonymous registration (no authenticated user)
                    ProductId = MineDor.Data.Constants.PRODUCT_ID_PROMEDIALUMINA,  // 41 for MineDor
                    MacAddress = macAddress,
                    RegisteredOnDeviceOsId = MineDor.Data.Constants.OPERATINGSYSTEM_ID_WINDOWS,  // 3 for Windows
                    SerialNumber = fullSerialNumber,  // Concatenated serial number from HID strings
                    LastDetectedPrimaryFirmwareVersion = CurrentDevice.FirmwareVersion ?? "00.00.00",  // Use actual firmware version
                    LastCheckedForFirmwareUpdates = DateTimeOffset.Now
                };

                // A non-success status returns false without throwing. The MAC is then not cached,
                // so the next call tries again.
                bool success = await SolraliaApiService.RegisterProduct(request);

                if (success)
                {
                    App.LoggingService.LogInfo($"[RegisterProductAnonymously] Successfully registered product with MAC {macAddress}");
                    
                    // Cache the MAC address to avoid future API calls
                    UserPreferences.RegisteredMacAddresses.Add(macAddress);
                    SettingsManager.Save(UserPreferences);
                }
                else
                {
                    App.LoggingService.LogError($"[RegisterProductAnonymously] Failed to register product with MAC {macAddress}");
                }
            }
            catch (Exception ex)
            {
                App.LoggingService.LogError($"[RegisterProductAnonymously] Error during anonymous registration", ex);
            }
        }
    }
}
