/*
 * Runs a firmware update with up to three attempts by one of two routes: the current device's
 * UpdateFirmware on a thread-pool thread, or the CDC service's StartFirmwareUpdate. Both share one
 * flow. The main window enters firmware update mode, and each attempt closes any open dialog and
 * shows a wait indicator. The CDC service's normal-update flag is set and device monitoring paused
 * for the length of the update, then restored whether it returns or throws. A failed, throwing or
 * unready attempt waits two seconds before the next one, and each return path takes the window out
 * of firmware update mode.
 */
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.Styling;
using Solralia.Common;
using MineDor.Models;
using MineDor.Services;
using MineDor.Views;
using Microsoft.Win32;
using SkiaSharp;
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace MineDor.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Update firmware on the current device
    /// </summary>
    /// <param name="filePath">Path to the firmware file</param>
    /// <returns>True if successful</returns>
    public async Task<bool> UpdateCurrentDevice(string filePath)
    {
        // Enable firmware update mode UI
        (App.GetMainWindow() as MainWindow)?.EnableFirmwareUpdateMode();

        // ADD RETRY LOGIC FOR FIRMWARE UPDATES
        const int maxRetries = 3;
        // Holds the outcome of the latest update call; a true value returns at once, so the loop
        // only ends normally after the third attempt reported failure.
        bool success = false;

        // Attempts run from 1 to 3; for example, a failure on attempt 1 waits 2 s, then attempt 2
        // shows "Retrying firmware update... (Attempt 2/3)".
        for (int attempt = 1; attempt <= maxRetries; attempt++)
        {
            // A dialog left open by the previous attempt, such as the wait indicator after a
            // missing-device retry, is closed first so the new indicator replaces it; the 100 ms
            // pause separates the close from the reopen.
            DialogService.CloseCurrentDialog();

            await Task.Delay(100);

            if (attempt == 1)
                DialogService.ShowWaitIndicator("Please wait", "Updating firmware...");
            else
                DialogService.ShowWaitIndicator("Please wait", $"Retrying firmware update... (Attempt {attempt}/{maxRetries})");

            try
            {
                // A missing device skips the update for this attempt before the flag is set or
                // monitoring paused, so nothing needs restoring before the retry or the final
                // false.
                if (CurrentDevice == null)
                {
                    App.LoggingService.LogError($"[UpdateCurrentDevice] No device connected on attempt {attempt}");
                    if (attempt < maxRetries)
                    {
                        App.LoggingService.LogInfo($"[UpdateCurrentDevice] Will retry in 2 seconds... (Attempt {attempt + 1}/{maxRetries})");
                        await Task.Delay(2000);
                        continue;
                    }
                    else
                    {
                        DialogService.CloseCurrentDialog();
                        (App.GetMainWindow() as MainWindow)?.DisableFirmwareUpdateMode();
                        return false;
                    }
                }

                // USE ULTRA-NUCLEAR STRATEGY FOR EXISTING DEVICES
                // This establishes complete dominance over connections before firmware update
                App.CdcService?.SetNormalUpdateProcess(true);
                // The flag is set and monitoring paused before listening stops; both are undone
                // after the update call, or in the catch block if anything from here on throws.
                App.DeviceMonitorService?.PauseMonitoring();

                // Stop listening to the device and let the connection settle
                CurrentDevice.StopListening();
                await Task.Delay(1000);

                // Run the device's firmware update off the UI thread
                success = await Task.Run(() => CurrentDevice.UpdateFirmware(filePath));

                DialogService.CloseCurrentDialog();

                // DISABLE ULTRA-NUCLEAR STRATEGY
                App.CdcService?.SetNormalUpdateProcess(false);
                App.DeviceMonitorService?.ResumeMonitoring();

                if (success)
                {
                    App.LoggingService.LogInfo($"[UpdateCurrentDevice] Firmware update successful on attempt {attempt}");

                    // Disable firmware update mode on successful completion
                    (App.GetMainWindow() as MainWindow)?.DisableFirmwareUpdateMode();
                    return true;
                }
                else
                {
                    App.LoggingService.LogInfo($"[UpdateCurrentDevice] Firmware update failed on attempt {attempt}");
                    // Attempts 1 and 2 retry after two seconds; attempt 3 takes the else branch
                    // and falls through to the code after the loop.
                    if (attempt < maxRetries)
                    {
                        App.LoggingService.LogInfo($"[UpdateCurrentDevice] Will retry in 2 seconds... (Attempt {attempt + 1}/{maxRetries})");
                        await Task.Delay(2000);
                        continue;
                    }
                    else
                    {
                        // Falling through here ends the loop, since attempt becomes 4, and the
                        // code after it logs the exhausted retries and returns false.
                        DialogService.CloseCurrentDialog();
                        // Exit loop to hit the final failure code below
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, including one thrown by UpdateFirmware, skips the restoring steps
                // in the try block, so they are repeated here.
                App.LoggingService.LogError($"[UpdateCurrentDevice] Error on attempt {attempt}: {ex.Message}", ex);

                DialogService.CloseCurrentDialog();

                // DISABLE ULTRA-NUCLEAR STRATEGY ON EXCEPTION
                App.CdcService?.SetNormalUpdateProcess(false);
                App.DeviceMonitorService?.ResumeMonitoring();

                // Unlike the plain failure path, an exception on attempt 3 returns false here
                // without the exhausted-retries log after the loop.
                if (attempt < maxRetries)
                {
                    App.LoggingService.LogInfo($"[UpdateCurrentDevice] Will retry in 2 seconds... (Attempt {attempt + 1}/{maxRetries})");
                    await Task.Delay(2000);
                    continue;
                }
                else
                {
                    (App.GetMainWindow() as MainWindow)?.DisableFirmwareUpdateMode();
                    return false;
                }
            }
        }

        // All retry attempts exhausted
        DialogService.CloseCurrentDialog();
        // Reached only when attempt 3 reported failure without throwing; the other final-attempt
        // outcomes return inside the loop.
        App.LoggingService.LogError($"[UpdateCurrentDevice] Firmware update failed after {maxRetries} attempts");
        (App.GetMainWindow() as MainWindow)?.DisableFirmwareUpdateMode();
        return false;
    }

    /// <summary>
    /// Update device firmware via CDC protocol (Device.Net HID bypass)
    /// </summary>
    /// <param name="filePath">Path to the firmware file</param>
    /// <returns>True if successful</returns>
    public async Task<bool> UpdateDeviceViaCdc(string filePath)
    {
        // Show firmware update UI state
        (App.GetMainWindow() as MainWindow)?.EnableFirmwareUpdateMode();

        // ADD RETRY LOGIC FOR FIRMWARE UPDATES
        const int maxRetries = 3;
        bool success = false;

        // Same three-attempt loop as UpdateCurrentDevice, but the update is awaited on the CDC
        // service directly rather than run on a thread-pool thread, and no device listening is
        // stopped first.
        for (int attempt = 1; attempt <= maxRetries; attempt++)
        {
            DialogService.CloseCurrentDialog();

            await Task.Delay(100);

            if (attempt == 1)
                DialogService.ShowWaitIndicator("Please wait", "Updating firmware...");
            else
                DialogService.ShowWaitIndicator("Please wait", $"Retrying firmware update... (Attempt {attempt}/{maxRetries})");

            try
            {
            // App.CdcService is read again on each attempt, so a non-null value on a later attempt
            // proceeds; while it is null nothing has been paused, so the retry needs no restoring.
            if (App.CdcService == null)
            {
                App.LoggingService.LogError($"[UpdateDeviceViaCdc] CdcService not available on attempt {attempt}");
                if (attempt < maxRetries)
                {
                    App.LoggingService.LogInfo($"[UpdateDeviceViaCdc] Will retry in 2 seconds... (Attempt {attempt + 1}/{maxRetries})");
                    await Task.Delay(2000);
                    continue;
                }
                else
                {
                    DialogService.CloseCurrentDialog();
                    (App.GetMainWindow() as MainWindow)?.DisableFirmwareUpdateMode();
                    return false;
                }
            }

            // ULTRA-NUCLEAR DOMINANCE STRATEGY - Pause device monitoring
            App.CdcService?.SetNormalUpdateProcess(true);

            // Monitoring stays paused and the flag set until the awaited update finishes; the
            // catch block restores both if StartFirmwareUpdate throws.
            App.DeviceMonitorService?.PauseMonitoring();

            // Execute CDC firmware update asynchronously (non-blocking) with NUCLEAR DOMINANCE
            success = await App.CdcService.StartFirmwareUpdate(filePath);

            DialogService.CloseCurrentDialog();

            // DISABLE ULTRA-NUCLEAR STRATEGY
            App.CdcService?.SetNormalUpdateProcess(false);
            App.DeviceMonitorService?.ResumeMonitoring();

            if (success)
            {
                App.LoggingService.LogInfo($"[UpdateDeviceViaCdc] Firmware update successful on attempt {attempt}");

                // Disable firmware update mode on successful completion
                (App.GetMainWindow() as MainWindow)?.DisableFirmwareUpdateMode();
                return true;
            }
            else
            {
                App.LoggingService.LogInfo($"[UpdateDeviceViaCdc] Firmware update failed on attempt {attempt}");
                // As in UpdateCurrentDevice, a reported failure on attempt 3 ends the loop and
                // reaches the exhausted-retries code below.
                if (attempt < maxRetries)
                {
                    App.LoggingService.LogInfo($"[UpdateDeviceViaCdc] Will retry in 2 seconds... (Attempt {attempt + 1}/{maxRetries})");
                    await Task.Delay(2000);
                    continue;
                }
                else
                {
                    DialogService.CloseCurrentDialog();
                    // Exit loop to hit the final failure code below
                }
            }
            }
            catch (Exception ex)
            {
                // An exception on the last attempt returns false here, so the exhausted-retries
                // log below only covers a reported failure on attempt 3.
                App.LoggingService.LogError($"[UpdateDeviceViaCdc] Error on attempt {attempt}: {ex.Message}", ex);

                DialogService.CloseCurrentDialog();

                // DISABLE ULTRA-NUCLEAR STRATEGY ON EXCEPTION
                App.CdcService?.SetNormalUpdateProcess(false);
                App.DeviceMonitorService?.ResumeMonitoring();

                if (attempt < maxRetries)
                {
                    App.LoggingService.LogInfo($"[UpdateDeviceViaCdc] Will retry in 2 seconds... (Attempt {attempt + 1}/{maxRetries})");
                    await Task.Delay(2000);
                    continue;
                }
                else
                {
                    (App.GetMainWindow() as MainWindow)?.DisableFirmwareUpdateMode();
                    return false;
                }
            }
        }

        // All retry attempts exhausted
        DialogService.CloseCurrentDialog();
        App.LoggingService.LogError($"[UpdateDeviceViaCdc] Firmware update failed after {maxRetries} attempts");
        (App.GetMainWindow() as MainWindow)?.DisableFirmwareUpdateMode();
        return false;
    }
}
