/*
 * Exposes settings-page actions as CommunityToolkit relay commands on the main window view model,
 * each a thin wrapper that forwards to an app-wide service, a plugin or the current device. Toggle
 * commands follow one pattern: write the new value into App.UserSettings or CurrentDevice, then
 * run the matching save command with the property's name as its argument. Device-facing commands
 * read CurrentDevice, so it must be set when they run. Other commands check for app updates, open
 * the log file, play test tones, download a PEQ preset into download history, dump the device
 * buffer and drive firmware updates.
 */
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


    /// <summary>
    /// The bool result is passed straight through from the Aurora plugin; isCool selects which of
    /// the two value sets is applied.
    /// </summary>
    [RelayCommand]
    private async Task<bool> ApplyAuroraCoolWarmValues(bool isCool)
    {
        // Delegate to the Aurora plugin
        return await AuroraPlugin.ApplyAuroraCoolWarmValues(isCool);
    }

    
    [RelayCommand]
    private async Task CheckAppUpdate()
    {
        // Task.Run moves the update check off the calling thread, and awaiting it keeps the
        // command running until the check finishes.
        await Task.Run(() => MineDorApp.UpdateManager.CheckUpdateApp());
    }

    [RelayCommand]
    public async Task OpenLogFolder()
    {
        // Ignore if we are in playground mode
        if (App.PlaygroundMode)
            return;

        // GetDirectoryName returns null when the log path is null or a root, which ends the
        // command without starting any process.
        string? directory = Path.GetDirectoryName(App.LogFilePath);

        if (directory == null)
            return;
        
        // With UseShellExecute set, the operating system opens the path through its registered
        // handler instead of running it as an executable.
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
        // The flag is written before the save runs, so the save sees the new value; nameof passes
        // the property name string to identify the setting.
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
        // The null-forgiving operator assumes the main window already exists; the change applies
        // to the window at once, not only after a restart.
        MineDorApp.MainWindow!.Topmost = bToggle;
        // The save is started but not awaited, so this method returns before saving completes.
        App.SaveSettings.ExecuteAsync(nameof(App.UserSettings.bAlwaysOnTop));
    }
    
    [RelayCommand]
    private async Task ToggleAutoProductUpdate(bool bToggle)
    {
        CurrentDevice.bAutoProductUpdates = bToggle;
        // The update timestamp is stored together with the flag, before the device settings are
        // saved.
        CurrentDevice.ProductUpdatedTime = DateTime.Now;
        await App.SaveDeviceSettings.ExecuteAsync(nameof(CurrentDevice.bAutoProductUpdates));
    }
    [RelayCommand]
    private async Task UIToneToggle(bool bToggle)
    {
        // Turn on
        if (bToggle)
        {
            // True plays a sine sweep; false passes SoundTestMode.None to the same call.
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

        // PEQ comes from the statically imported ConstantHelper; devices without that feature skip
        // the download.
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
                  
            // This is reached only when the download returned a preset, since the pattern rejects
            // null; NumUsedPresets is the Gains length, so 10 gains record 10.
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
        // The device indexer supplies the serial port and name by property name, and the lambda
        // defers UpdateFirmware so FirmwareService decides when it runs; filePath is forwarded
        // even when null.
        return await FirmwareService.ManageFirmwareUpdate(CurrentDevice[nameof(Device.sSerialComPort)], CurrentDevice[nameof(Device.Name)],
            () => CurrentDevice.UpdateFirmware(filePath));
    }

    [RelayCommand]
    private void SetAutoProductUpdateTime(TimeSpan time)
    {
        CurrentDevice.AutoProductUpdateTime = time;
        // As with the always-on-top toggle, this save is not awaited.
        App.SaveDeviceSettings.ExecuteAsync(nameof(CurrentDevice.AutoProductUpdateTime));
    }
    
    [RelayCommand]
    private async Task TestAutoFirmwareUpdate()
    {
        // The null-conditional call skips logging when no logging service exists, but the test
        // still runs.
        App.LoggingService?.LogInfo("[ManualFirmwareUpdate] Testing automatic firmware update detection and installation");
        await FirmwareService.TestAutoFirmwareUpdate();
    }
}
