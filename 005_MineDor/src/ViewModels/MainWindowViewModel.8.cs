using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using MineDor.Services;
using MineDor.ViewModels;
using Windows.Win32;
using System.Threading.Channels;
using MineDor.Enums;
using MineDor.Models;
using Microsoft.Win32;
using static Solralia.Common.Helpers.ConstantHelper;
using System.ComponentModel.DataAnnotations;
using System.Collections.Concurrent;
using Avalonia.Styling;
using Avalonia.Svg.Skia;
using MineDor.Views;
using Solralia.Common.Masters;
using Solralia.Common.Models.DTO.v3.Auth.Responses;
using Solralia.Common.Models.DTO.v3.Device.Responses;
using Solralia.Common.Models.DTO.v3.Firmware.Responses;
using Newtonsoft.Json;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Microsoft.Extensions.FileSystemGlobbing;
using NAudio.Utils;
using Avalonia.Skia;
using MineDor.Models;
using DialogHostAvalonia;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using Solralia.Common.Models.DTO.v3.Devices.Common;
using MineDor.Plugins.Aurora;
using MineDor.Plugins.Mixer;
using Device = MineDor.Masters.v3.Device;
using File = System.IO.File;
using Path = System.IO.Path;

namespace MineDor.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private async Task BootLoopRecovery()
    {
        try
        {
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
                FirmwareUpdateResponseDto? firmwareUpdateResponseDto = await SolraliaApiService.GetLatestFirmwareUpdateByProduct(41);
                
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
    private async Task<bool> ApplyAuroraCoolWarmValues(bool poMode)
    {
        // Delegate to the Aurora plugin
        return await AuroraPlugin.ApplyAuroraCoolWarmValues(poMode);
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
    
    [RelayCommand]
    private async Task CheckAppUpdate()
    {
        // The update check runs on a thread-pool thread so it does not block the UI thread.
        await Task.Run(() => MineDorApp.UpdateManager.CheckUpdateApp());
    }

    [RelayCommand]
    public async Task OpenLogFolder()
    {
        // Ignore if we are in playground mode
        if (App.PlaygroundMode)
            return;

        string? directory = Path.GetDirectoryName(App.LogFilePath);

        // The directory is only used as a guard: with no directory part, nothing is opened.
        if (directory == null)
            return;
        
        // Opening the log file itself rather than its folder means it shows in the default viewer
        // for that file type.
        ProcessStartInfo info = new ProcessStartInfo()
        {
            // Selects the logs file
            FileName = App.LogFilePath,
            UseShellExecute = true
        };
        
        Process.Start(info);
    }

    [RelayCommand]
    public async Task ToggleStartWithWindows(bool bToggle)
    {
        App.UserSettings.bStartWithWindows = bToggle;
        await App.SaveSettings.ExecuteAsync(nameof(App.UserSettings.bStartWithWindows));
    }
    [RelayCommand]
    public async Task ToggleCloseToTray(bool bToggle)
    {
        App.UserSettings.bCloseToTray = bToggle;
        await App.SaveSettings.ExecuteAsync(nameof(App.UserSettings.bCloseToTray));
    }

    [RelayCommand]
    public void ToggleAlwaysOnTop(bool bToggle)
    {
        // Update user settings and save
        App.UserSettings.bAlwaysOnTop = bToggle;
        // The window is changed at once; the null-forgiving operator assumes the main window
        // already exists when this command runs.
        MineDorApp.MainWindow!.Topmost = bToggle;
        // The save is not awaited, so the command returns before the settings are written.
        App.SaveSettings.ExecuteAsync(nameof(App.UserSettings.bAlwaysOnTop));
    }
    
    [RelayCommand]
    private async Task ToggleAutoProductUpdate(bool bToggle)
    {
        CurrentDevice.bAutoProductUpdates = bToggle;
        // The timestamp is set together with the flag so both are saved in the same
        // device-settings write.
        CurrentDevice.ProductUpdatedTime = DateTime.Now;
        await App.SaveDeviceSettings.ExecuteAsync(nameof(CurrentDevice.bAutoProductUpdates));
    }
    [RelayCommand]
    private async Task UIToneToggle(bool bToggle)
    {
        // Turn on
        if (bToggle)
        {
            // SoundTestMode.None stops the test tone; any true toggle starts a sine sweep.
            await App.SoundService.TestSound(SoundTestMode.SineSweep);
        }
        else
        {
            await App.SoundService.TestSound(SoundTestMode.None);
        }
    }
    
    [RelayCommand]
    private async Task ManualSetPEQCommand(Uri? ManualLangUri)
    {
        // Disabled for mobile users
        if (OperatingSystem.IsAndroid() || OperatingSystem.IsIOS())
            return;

        // Devices without the PEQ feature are skipped before any download is attempted.
        if (!CurrentDevice.FeatureCheck(PEQ))
            return;

        // Download from remote
        if (await SolraliaApiService.DownloadPEQPreset(CurrentDevice) is { } downloadedPEQPreset)
        {
            //Create Download record
            DownloadHistory preset = new()
            {
                Name = $"{downloadedPEQPreset.Name}",
                URL = "Downloaded from MineDor via API",
                FilePath = downloadedPEQPreset.FilePath,
                DownloadDateTime = DateTime.Now,
                Product = CurrentDevice.Name,
                Language = CurrentDevice.Culture.TwoLetterISOLanguageName,
                Type = "PEQ",
                iPreset = downloadedPEQPreset.iValue,
                Channels = downloadedPEQPreset.ChannelsList,
                NumUsedPresets = downloadedPEQPreset.Gains.Length
            };
                  
            await App.DownloadHistoryService.AddDownload(preset);
            App.Logger!.Information(
                $"[MainWindowViewModel] Downloaded PEQ file from API: {downloadedPEQPreset.FilePath}");

        }
    }
    
    [RelayCommand]
    private async Task ReadAndDumpBuffer()
    {
        await App.CdcService.ReadAndDumpBuffer(CurrentDevice);
    }
    
  
    [RelayCommand]
    private async Task<bool> ManualFirmwareUpdate(string? filePath)
    {
        // The serial port and device name are passed to the firmware service, and the update
        // itself is given as a delegate so the service controls when it runs.
        return await FirmwareService.ManageFirmwareUpdate(CurrentDevice[nameof(Device.sSerialComPort)], CurrentDevice[nameof(Device.Name)],
            () => CurrentDevice.UpdateFirmware(filePath));
    }

    [RelayCommand]
    private void SetAutoProductUpdateTime(TimeSpan time)
    {
        CurrentDevice.AutoProductUpdateTime = time;
        // The save is not awaited, so a save error does not reach this command.
        App.SaveDeviceSettings.ExecuteAsync(nameof(CurrentDevice.AutoProductUpdateTime));
    }
    
    [RelayCommand]
    private async Task TestAutoFirmwareUpdate()
    {
        App.LoggingService?.LogInfo("[ManualFirmwareUpdate] Testing automatic firmware update detection and installation");
        await FirmwareService.TestAutoFirmwareUpdate();
    }
}
