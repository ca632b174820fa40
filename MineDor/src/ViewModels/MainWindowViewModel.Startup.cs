using System;
using System.Reflection;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media;
using MineDor.Data;
using MineDor.Models;
using MineDor.Services;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.IO;
using Solralia.Common.Models.DTO.v3.Firmware.Responses;
using Velopack;
using Velopack.Sources;
using Enums = MineDor.Enums;

namespace MineDor.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
	[ObservableProperty]
	public ObservableCollection<HidDeviceWrapper> connectedDevices = [];
	[ObservableProperty] private int customBasePresetIndex = -1;
	private List<EQBand> _originalPresetValues = new();
	private int _lastChangedBandIndex = -1;
	public string AppVersion
	{
		get
		{
			var assembly = typeof(App).Assembly;
			var fileVersion = assembly.GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>();
			// The file version attribute is used. When it is absent, "?.?.?" is shown.
			return fileVersion?.Version ?? "?.?.?";
		}
	}
	
	[ObservableProperty]
	public ScreenColorViewModel detectedColors = new();
    
	[ObservableProperty]
	public string activeTab = "HomeView";
    
	[ObservableProperty]
	public int screenSyncPollingRate = 25;
    
	[ObservableProperty]
	public int brightnessLevel = 75;
    
	[ObservableProperty]
	public double smoothingFactor = 50;
    
	[ObservableProperty]
	public double vibrancy = 100;
	public ObservableCollection<KeyValuePair<string, Enums.PerformanceMode>> PerformanceModeOptions { get; } = new()
	{
		new KeyValuePair<string, Enums.PerformanceMode>("Default", Enums.PerformanceMode.Default),
		new KeyValuePair<string, Enums.PerformanceMode>("Quality", Enums.PerformanceMode.Quality),
		new KeyValuePair<string, Enums.PerformanceMode>("Performance", Enums.PerformanceMode.Performance)
	};
	/// <summary>
	/// Any mode not listed here gets 32, the same rate as Quality.
	/// </summary>
	public static int GetPollingRateForMode(Enums.PerformanceMode mode)
	{
		return mode switch
		{
			Enums.PerformanceMode.Default => 40,
			Enums.PerformanceMode.Quality => 32,
			Enums.PerformanceMode.Performance => 50,
			_ => 32
		};
	}
	
	/// <summary>
	/// Force immediate reset to base polling rate for the current performance mode.
	/// </summary>
	public void ForceResetToBasePollingRate()
	{
		// Without a sampler these calls do nothing, and the UI rate is left as it is.
		if (ScreenSamplerService != null)
		{
			// Get base polling rate for current mode
			int basePollingRate = GetPollingRateForMode(SelectedPerformanceMode);
			
			// Update service's base rate
			ScreenSamplerService.UpdateBasePollingRate(basePollingRate);
			
			// Force immediate reset to base rate
			ScreenSamplerService.ResetPollingRate();
			
			// Update UI
			ScreenSyncPollingRate = basePollingRate;
			
			// The logged value is the rate in milliseconds, as also pushed to the sampler service
			// and the UI.
			App.LoggingService.LogInfo($"ForceResetToBasePollingRate: Reset to {SelectedPerformanceMode} mode ({basePollingRate}ms)");
		}
	}
	
	/// <summary>
	/// Reset error count and allow faster recovery.
	/// Call this after a sleep/wake cycle or when user manually intervenes.
	/// </summary>
	public void ResetScreenSamplerErrors()
	{
		if (ScreenSamplerService != null)
		{
			ScreenSamplerService.ResetErrorCount();
			App.LoggingService.LogInfo("ResetScreenSamplerErrors: Error count reset, system can recover faster");
		}
	}

	public ScreenSamplerService ScreenSamplerService { get; set; }
	public VolumeService VolumeService { get; set; }
	public DevicePreferenceService DevicePreferenceService { get; set; }
	
	[ObservableProperty]
	public bool rainbowDefaultCustomToggle = true;
	
	[ObservableProperty]
	public bool musicReactDefaultCustomToggle = true;
	
	[ObservableProperty]
	public bool auroraCoolWarmToggle = true;
	
	[ObservableProperty] 
	public bool firstLaunch = true;

	[ObservableProperty]
	public string productName = "Not Connected";

	[ObservableProperty]
	public string fullSerialNumber = "Not Available";
    
	[ObservableProperty]
	public string macAddress = "Not Available";
    
	[ObservableProperty]
	public string currentVersion = "Not Available";
    
	[ObservableProperty]
	public string firmwareVersion = "Not Available";

	private readonly object _hidLock = new object();

	[ObservableProperty]
	public ObservableCollection<EQBand> currentPeqValues = new ObservableCollection<EQBand>(Enumerable.Range(0, 6).Select(i => new EQBand { Index = i }));
	/// <summary>
	/// The values are the labels in seconds, for example 0x78 = 120 s = 2 minutes and 0x384 = 900 s
	/// = 15 minutes.
	/// </summary>
	[ObservableProperty]
	public List<KeyValuePair<string, int>> autoStandbyOptions = new List<KeyValuePair<string, int>>
	{
		new KeyValuePair<string, int>("2 Minutes", 0x78),
		new KeyValuePair<string, int>("5 Minutes", 0x12C),
		new KeyValuePair<string, int>("10 Minutes", 0x258),
		new KeyValuePair<string, int>("15 Minutes", 0x384)
	};

	public Dictionary<int, string> LightModeDescriptions = new Dictionary<int, string>
	{
		{0, ""},
		{1, "Breathe"},
		{2, "Static"},
		{3, "Aurora"},
		{4, "Music React"},
		{5, "Analyzes on-screen colors and generates matching lighting."},
		{6, "Dynamic lighting that adapts to your content and environment."},
	};
	
	[ObservableProperty]
	public List<KeyValuePair<string, int>> lightModeOptions = new List<KeyValuePair<string, int>>
	{
		new KeyValuePair<string, int>("Rainbow", 0),
		new KeyValuePair<string, int>("Breathe", 1),
		new KeyValuePair<string, int>("Static", 2),
		new KeyValuePair<string, int>("Aurora", 3),
		new KeyValuePair<string, int>("Music React", 4),
		new KeyValuePair<string, int>("Screen React", 5),
		new KeyValuePair<string, int>("Dynamic Lighting", 8)
	};

	[ObservableProperty]
	public List<KeyValuePair<string, int>> soundModeOptions = new List<KeyValuePair<string, int>>
	{
		new KeyValuePair<string, int>("Movie", 0),
		new KeyValuePair<string, int>("Music", 1),
		new KeyValuePair<string, int>("Virtual Surround", 2),
	};

	public MainWindowViewModel()
	{
		App.LoggingService.LogInfo($"MainWindowViewModel constructor: Initial SubwooferLevel = {SubwooferLevel}");
		
		// Initialize build configuration settings
		ShowLogViewer = BuildConfiguration.ShowLogViewer;;
		
		ShowAdvancedSettings = UserPreferences.ShowAdvancedSettings;
		
		// Load performance mode settings from user preferences with proper validation
		SelectedPerformanceMode = (Enums.PerformanceMode)UserPreferences.SelectedPerformanceMode;
		SmoothingFactor = UserPreferences.SmoothingFactor;
		Vibrancy = UserPreferences.Vibrancy;
		// The UI polling rate is derived from the mode rather than restored directly, so it always
		// starts at the mode's base rate.
		ScreenSyncPollingRate = GetPollingRateForMode(SelectedPerformanceMode);
        
		ScreenSamplerService = new ScreenSamplerService();
		
		// The sampler gets the saved smoothing, vibrancy and mode before anything can start
		// sampling.
		ScreenSamplerService.SetParameters(SmoothingFactor, Vibrancy);
		ScreenSamplerService.SetPerformanceMode(SelectedPerformanceMode);
			
		if (VolumeService == null)
		{
			// Pass the default device name
			VolumeService = new VolumeService("ProMedia Lumina");
			// The handlers set the properties directly so that changes reported by the system are
			// not echoed back to the service.
			VolumeService.VolumeChanged += (volume) =>
			{
				MasterVolume = volume; // Directly set property instead of calling service
			};
			VolumeService.MuteChanged += (isMuted) =>
			{
				Muted = isMuted; // Directly set property instead of calling service
			};
			// Initialize with current system values
			MasterVolume = VolumeService.GetCurrentVolume();
			Muted = VolumeService.GetIsMuted();
		}
		
		if (DevicePreferenceService == null)
		{
			DevicePreferenceService = new DevicePreferenceService("device_preferences.db");
		}

		// Subscribe to device events
		App.HidService.DeviceConnected += HidServiceOnDeviceConnected;
		// HID events are subscribed before monitoring starts, so devices found during startup
		// still raise the connect handler.
		App.HidService.DeviceDisconnected += HidServiceOnDeviceDisconnected;
		
		// Subscribe to CDC device status changes (defensive programming against recovery bugs)
		if (App.DeviceMonitorService != null)
		{
			App.DeviceMonitorService.CdcDeviceStatusChanged += OnCdcDeviceStatusChanged;
			App.DeviceMonitorService.BootLoopDetected += OnBootLoopDetected;
		}
		
		// Subscribe to CDC device detected for update event
		if (App.CdcService != null)
		{
			App.CdcService.CdcDeviceDetectedForUpdate += OnCdcDeviceDetectedForUpdate;
		}
		
		// Start device monitoring
		App.DeviceMonitorService?.StartMonitoring();
		
		var soundModeValues = GetSoundModeValues(SelectedSoundModeIndex);

		// Update sound mode visual
		UpdateSoundModeSeries(soundModeValues);
		
		// Create list of predefined colors for MusicReact
		PredefinedColors = new List<Color>
		{
			// Red group
			Color.FromRgb(255, 0, 0),    // Pure red
			Color.FromRgb(255, 40, 0),    // Red-orange
			Color.FromRgb(255, 64, 64),   // Light red
			
			// Gold/Orange group
			Color.FromRgb(255, 85, 0),   // Gold
			Color.FromRgb(255, 128, 0),  // Orange
			Color.FromRgb(255, 165, 0),  // Orange-yellow
		
			// Yellow group
			Color.FromRgb(255, 255, 0),  // Yellow
			Color.FromRgb(255, 220, 0),   // Bright yellow
			Color.FromRgb(255, 200, 0),    // Golden yellow
		
			// Green group
			Color.FromRgb(0, 255, 0),    // Green
			Color.FromRgb(0, 255, 64),    // Bright green
			Color.FromRgb(64, 255, 128),   // Light green
		
			// Cyan group
			Color.FromRgb(0, 255, 255),  // Cyan
			Color.FromRgb(0, 200, 255),  // Turquoise
			Color.FromRgb(0, 255, 150),    // Sea green
		
			// Blue group
			Color.FromRgb(0, 0, 255),    // Blue
			Color.FromRgb(0, 100, 255),   // Dodger blue
			Color.FromRgb(0, 64, 255),    // Royal blue
		
			// Purple group
			Color.FromRgb(128, 0, 255),  // Purple
			Color.FromRgb(138, 43, 226),  // Violet
			Color.FromRgb(170, 0, 255),    // Bright purple
		
			// Magenta group
			Color.FromRgb(255, 0, 255),  // Magenta
			Color.FromRgb(255, 0, 128),  // Hot pink
			Color.FromRgb(255, 64, 160),  // Pink
		
			// White and extra colors
			Color.FromRgb(255, 255, 255),
			Color.FromRgb(0, 255, 90),    // Spring green
			Color.FromRgb(255, 0, 64),    // Crimson
			Color.FromRgb(0, 255, 200),   // Mint
			Color.FromRgb(255, 255, 128)  // Light yellow
		};
		
		MusicReactColors = new ObservableCollection<MusicReactColor>
		{
			new MusicReactColor("Default", "avares://MineDor/Assets/Images/Icons/ic_default.png", "000000000000"), // Keep default colors
			new MusicReactColor("Blue Purple", "avares://MineDor/Assets/Images/Icons/ic_blue_purple.png", "0000FFFF00FF"),
			new MusicReactColor("Cyan Blue", "avares://MineDor/Assets/Images/Icons/ic_cyan_blue.png", "00FFFF0000FF"),
			new MusicReactColor("Red Pink", "avares://MineDor/Assets/Images/Icons/ic_red_pink.png", "FF0000FF007F"),
			new MusicReactColor("Yellow Orange", "avares://MineDor/Assets/Images/Icons/ic_yellow_orange.png", "FFFF00FF7F00")
		};
		MusicReactPresets = new ObservableCollection<MusicReactPresetViewModel>(
			MusicReactColors.Select(x => new MusicReactPresetViewModel(x)));
		
		// Initialize color selection visibility flags
		PrimaryColorVisible = true;
		SecondaryColorVisible = false;
		MusicReactColorSelectionVisible = false;
		
		// Auto-schedule update
		if (UserPreferences.AutoProductUpdate)
		{
			// Scheduling happens only when auto update is enabled. Otherwise any existing timer is
			// disposed and cleared.
			ScheduleAutoFirmwareUpdate(UserPreferences.AutoProductUpdateTime);
		}
		else
		{
			// Cancel timer if disabled (when user toggles off)
			_firmwareCheckTimer?.Dispose();
			_firmwareCheckTimer = null;
		}
        
		// Initialize color selection visibility flags
		PrimaryColorVisible = true;
		SecondaryColorVisible = false;
		SyncStartWithWindowsRegistry();
		// Product information loads in the background without being awaited, so the constructor
		// returns before it completes.
		Task.Run(async () => await UpdateProductInformation());
	}

	/// <summary>
	/// This does nothing without a current device. Without a Bluetooth MAC address, empty
	/// preferences are attached and nothing is saved, since preferences are keyed by that address.
	/// </summary>
	public async Task Initialize()
	{
		if (CurrentDevice == null)
			return;
		
		if (string.IsNullOrEmpty(CurrentDevice.BTMacAddress))
		{
			CurrentDevice.DevicePreferences = new DevicePreferences
			{
				LastUpdated = DateTime.Now,
				MacAddress = string.Empty
			};
			return;
		}
		
		// Load mode settings based on current light mode
		if (SelectedLightModeIndex != 0) // Not Rainbow mode
		{
			switch (SelectedLightModeIndex)
			{
				case 3: // Aurora
					AuroraCoolWarmToggle = UserPreferences.AuroraCoolWarmToggle;
					await ApplyAuroraCoolWarmValues(AuroraCoolWarmToggle);
					break;
				case 4: // Music React
					MusicReactDefaultCustomToggle = UserPreferences.MusicReactDefaultCustomToggle;
					// A cached Music React preset is applied only in custom mode and only if its
					// name still matches a known preset.
					if (!MusicReactDefaultCustomToggle)
					{
						string cachedPreset = UserPreferences.MusicReactPreset;
						var matchingPreset = MusicReactPresets.FirstOrDefault(preset => preset.Name == cachedPreset);
						if (matchingPreset != null)
						{
							SelectedMusicReactPreset = matchingPreset;
							await SetMusicReactColorCommand.ExecuteAsync(matchingPreset.Color);
						}
					}
					break;
			}
			
			// Set the color and update LED
			var cachedColor = Avalonia.Controls.Converters.ColorToHexConverter.ParseHexString(UserPreferences.UserPreferedColor, AlphaComponentPosition.Leading);
			SliderColor = cachedColor.HasValue ? cachedColor.Value.ToHsv() : Colors.Red.ToHsv();
			
			// Always send color to device
			SendDeviceColors(cachedColor ?? Colors.Red, Colors.Black);
		}
		
		// Existing preferences are loaded without being written back. New ones are saved once,
		// so the first connection creates the record. This holds in every light mode.
		if (DevicePreferenceService.HasPreferences(CurrentDevice.BTMacAddress))
		{
			CurrentDevice.DevicePreferences = DevicePreferenceService.GetPreferences(CurrentDevice.BTMacAddress) ?? new DevicePreferences();
			// Don't save the preferences back if they were just loaded
		}
		else
		{
			// Only create and save new preferences if they don't exist
			CurrentDevice.DevicePreferences = new DevicePreferences
			{
				LastUpdated = DateTime.Now,
				MacAddress = CurrentDevice.BTMacAddress
			};
			DevicePreferenceService.SavePreferences(CurrentDevice.DevicePreferences);
		}
		
		FirstLaunch = false;
	}
	
	private void HidServiceOnDeviceDisconnected(object sender, HidDeviceWrapper e)
	{
		Dispatcher.UIThread.Post(() =>
		{
			// HID events arrive off the UI thread, so the collection is changed through the
			// dispatcher. The match is by device path because the event may carry a different
			// wrapper instance.
			var device = ConnectedDevices.FirstOrDefault(x => x.Device.DevicePath == e.Device.DevicePath);
			if (device is null)
				return;
			
			ConnectedDevices.Remove(device);
			
			// Handle current device disconnection
			if (CurrentDevice?.Device?.DevicePath == device.Device.DevicePath)
			{
				CurrentDevice = null;
				// Redirect to home screen when device is disconnected
				ActiveTab = "HomeView";
				
				// Stop the AURORA state sync timer
				StopAuroraStateSyncTimer();
			}
		});
	}

	/// <summary>
	/// Handle CDC device status changes - defensive programming against recovery bugs.
	/// Ensures UI remains responsive even if device events fail.
	/// </summary>
	private async void OnCdcDeviceStatusChanged(object sender, bool isConnected)
	{
		App.LoggingService?.LogInfo($"[MainWindowViewModel] CDC device status changed: {(isConnected ? "Connected" : "Disconnected")}");
		
		// Update UI on main thread
		await Dispatcher.UIThread.InvokeAsync(() =>
		{
			// Update connection state immediately (defensive against recovery bugs)
			CdcDeviceConnected = isConnected;
		});
	}

	/// <summary>
	/// Handle CDC device detection for firmware updates.
	/// </summary>
	private async void OnCdcDeviceDetectedForUpdate(object sender, EventArgs e)
	{
		App.LoggingService?.LogInfo("[MainWindowViewModel] CDC device detected for update");
		
		// Prevent multiple concurrent recovery attempts
		if (_isCdcRecoveryInProgress)
		{
			App.LoggingService?.LogInfo("[MainWindowViewModel] CDC recovery already in progress, skipping");
			return;
		}
		
		_isCdcRecoveryInProgress = true;
		
		// Show firmware update resume dialog on main thread
		await Dispatcher.UIThread.InvokeAsync(async () =>
		{
			try
			{
				// Show dialog and immediately start recovery process
				await ShowFirmwareUpdateResumeDialog();
			}
			finally
			{
				// Always reset flag, whether recovery succeeded or failed
				_isCdcRecoveryInProgress = false;
			}
			
			// Immediately start updating product information
			_ = Task.Run(async () => await UpdateProductInformation());
		});
	}

	/// <summary>
	/// Handle boot loop detection - call recovery API and show popup with options.
	/// </summary>
	private async void OnBootLoopDetected(object sender, EventArgs e)
	{
		App.LoggingService?.LogInfo("[MainWindowViewModel] Boot loop detected - starting recovery process");

		// Show boot loop recovery popup on main thread
		await Dispatcher.UIThread.InvokeAsync(async () =>
		{
			await ShowBootLoopRecoveryPopup();
		});
	}

	/// <summary>
	/// Show firmware update resume dialog and attempt to continue firmware update.
	/// </summary>
	private async Task ShowFirmwareUpdateResumeDialog()
	{
		// Close any open dialog first - ensure clean state
		DialogService.CloseCurrentDialog();
		
		// Wait a moment for dialog to fully close
		await Task.Delay(200);
		
		try
		{
			App.LoggingService?.LogInfo("[MainWindowViewModel] Showing firmware update resume dialog");
			
			// Check if firmware file still exists
			var firmwareFilePath = await App.CdcService.GetFirmwareFilePathForRecovery();
			
			// An empty or null path means there is no stored firmware to resume with, and only an
			// informational box is shown.
			if (!string.IsNullOrEmpty(firmwareFilePath))
			{
				var fileName = Path.GetFileName(firmwareFilePath);
				var message = $"Connection with the product has been restored.\n\nClick OK to resume the update process.";
				
				// Show OK dialog
				await DialogService.ShowOkBox("Product Connection Restored", message);
				
				App.LoggingService?.LogInfo("[MainWindowViewModel] Starting automatic firmware update resume");
				// Start automatic firmware update resume process
				await StartFirmwareUpdateResumeProcess();
			}
			else
			{
				// Show info dialog - no firmware file available
				await DialogService.ShowOkBox("Firmware Update Interrupted", 
					"We detected that a firmware update was interrupted and your device is in update mode.\n\nThe firmware file is no longer available.\n\nFor firmware recovery assistance, please contact Northwind customer support:\nhttps://support.vendor.example/hc/en-us/requests/new");
			}
		}
		catch (Exception ex)
		{
			App.LoggingService?.LogError($"[MainWindowViewModel] Error in firmware update resume dialog: {ex.Message}");
			await DialogService.ShowOkBox("Resume Error", $"An error occurred while trying to resume the firmware update: {ex.Message}");
		}
	}

	/// <summary>
	/// Start firmware update resume process - use existing file or download if needed.
	/// </summary>
	private async Task StartFirmwareUpdateResumeProcess()
	{
		try
		{
			App.LoggingService?.LogInfo("[MainWindowViewModel] Starting firmware update resume process");
			
			// First try to get the firmware file path from UpdateApi stored during interrupted update
			var firmwareFilePath = await App.CdcService.GetFirmwareFilePathForRecovery();
			
			// The stored file from the interrupted update is preferred. A download is attempted
			// only when no stored file is reported.
			if (!string.IsNullOrEmpty(firmwareFilePath))
			{
				App.LoggingService?.LogInfo($"[MainWindowViewModel] Resume: Using existing firmware file: {firmwareFilePath}");
				
				bool updateSuccess;
				// With no adopted HID device, the update is sent to whatever CDC device is
				// present. Otherwise it targets the current device.
				if (CurrentDevice == null)
				{
					// No device model - force update via any CDC device
					updateSuccess = await UpdateDeviceViaCdc(firmwareFilePath);
				}
				else
				{
					// Device model exists - update current device via CDC
					updateSuccess = await UpdateCurrentDevice(firmwareFilePath);
				}
				
				if (updateSuccess)
				{
					// Show success indicator then close
					DialogService.ShowWaitIndicator("Firmware Update Successful!", " Device will now reboot.");
					// On this path the success indicator closes itself after 3 seconds. The
					// download path further below leaves an OK box open instead.
					await Task.Delay(3000); // Show success for 3 seconds
					DialogService.CloseCurrentDialog();
					return;
				}
				else
				{
					DialogService.CloseCurrentDialog();
					// Wait a moment for dialog to fully close
					await Task.Delay(200);
					await DialogService.ShowOkBox("Resume Failed", "The resumed firmware update failed after 3 attempts. Something went wrong during the update process.\n\nFor firmware recovery assistance, please contact Northwind customer support:\nhttps://support.vendor.example/hc/en-us/requests/new");
					return;
				}
			}
			
			// No existing file found - download from server
			App.LoggingService?.LogInfo("[MainWindowViewModel] Resume: No existing firmware file found, downloading latest firmware from server");
			
			// This asks for the latest firmware for the product identifier passed here. A null
			// result ends the resume without touching the device.
			var firmwareInfo = await SolraliaApiService.GetLatestFirmwareUpdateByProduct(MineDor.Data.Constants.PRODUCT_ID_PROMEDIALUMINA);
			
			if (firmwareInfo == null)
			{
				App.LoggingService?.LogInfo("[MainWindowViewModel] Resume: No firmware update available for this device.");
				await DialogService.ShowOkBox("Resume Failed", "No firmware update available for this device.");
				return;
			}
			
			// This reads the first file entry. A response with an empty Files list throws here,
			// and the catch below reports it.
			App.LoggingService?.LogInfo($"[MainWindowViewModel] Resume: Firmware update available: Version: {firmwareInfo.Version}. URL: {firmwareInfo.Files[0].DownloadUrl}");
			
			// Download the firmware file
			var downloadedFilePath = await DownloadFirmware(firmwareInfo);
			
			// A null or empty path means the download failed, and the device is not flashed.
			if (string.IsNullOrEmpty(downloadedFilePath))
			{
				App.LoggingService?.LogError("[MainWindowViewModel] Resume: Failed to download firmware file");
				await DialogService.ShowOkBox("Resume Failed", "Failed to download firmware file from server.");
				return;
			}
			
			App.LoggingService?.LogInfo($"[MainWindowViewModel] Resume: Firmware downloaded to {downloadedFilePath}");
			
			bool finalUpdateSuccess;
			if (CurrentDevice == null)
			{
				// No device model - force update via any CDC device
				finalUpdateSuccess = await UpdateDeviceViaCdc(downloadedFilePath);
			}
			else
			{
				// Device model exists - update current device via CDC
				finalUpdateSuccess = await UpdateCurrentDevice(downloadedFilePath);
			}
			
			if (finalUpdateSuccess)
			{
				// Show success message for downloaded firmware - don't close this dialog
				await DialogService.ShowOkBox("Firmware Update Resumed", "Firmware update was successfully resumed and completed! Device will now reboot.");
			}
			else
			{
				DialogService.CloseCurrentDialog();
				// Wait a moment for dialog to fully close
				await Task.Delay(200);
				await DialogService.ShowOkBox("Firmware Update Failed", "The resumed firmware update failed after 3 attempts. Something went wrong during the update process.\n\nFor firmware recovery assistance, please contact Northwind customer support:\nhttps://support.vendor.example/hc/en-us/requests/new");
			}
		}
		catch (Exception ex)
		{
			App.LoggingService?.LogError($"[MainWindowViewModel] Error in firmware update resume process: {ex.Message}");
			await DialogService.ShowOkBox("Resume Error", $"An error occurred during the resume process: {ex.Message}");
		}
	}

	private async void HidServiceOnDeviceConnected(object sender, HidDeviceWrapper e)
	{
		// Devices are de-duplicated by HID device path, so a repeated connect event for the same
		// path is ignored. Only the first device to arrive while none is active is connected
		// automatically.
		if (!ConnectedDevices.Any(x => x.Device.DevicePath == e.Device.DevicePath))
		{
			ConnectedDevices.Add(e);

			if (CurrentDevice == null)
				await ConnectToDevice(e);
			
			// Product information is refreshed for every newly seen device, even when it does not
			// become the current device.
			_ = Task.Run(async () => await UpdateProductInformation());
		}
	}

	[RelayCommand]
	public async Task ConnectToDevice(HidDeviceWrapper device)
	{
		App.LoggingService.LogInfo($"ConnectToDevice - {device.Device.DevicePath}");
		// Selecting the already-active wrapper only switches the tab. The device is not reopened
		// or re-woken.
		if (CurrentDevice == device)
		{
			ActiveTab = "DeviceControl";
			return;
		}
		try
		{
			// The handle is opened with shared read and write so other handles on the same HID
			// path can stay open alongside this one.
			device.Device.OpenDevice(HidLibrary.DeviceMode.Overlapped, HidLibrary.DeviceMode.Overlapped, HidLibrary.ShareMode.ShareRead | HidLibrary.ShareMode.ShareWrite);
                
			// If the handle did not open, the wake-up writes are skipped but the device is still
			// adopted below.
			if (device.Device.IsOpen)
			{
				// Use device abstraction for PowerState command
				if (!device.WriteReport(Commands.PowerState,[0x01])) // 0x01 = wake/power on
				{
					ShowConnectionError("Failed writing wake-up buffer.");
					return;
				}
				
				var buffer = new byte[] { 0x00, 0xA5, 0x5A, 0x70 };
				App.LoggingService.LogInfo($"ConnectToDevice - Writing wake-up buffer ({BitConverter.ToString(buffer).Replace("-", " ")})");
				// This raw report goes straight to the HID handle with a 500 ms write timeout,
				// bypassing the WriteReport abstraction used for the power-state command.
				if (!device.Device.Write(buffer, 500))
				{
					ShowConnectionError("Failed writing wake-up buffer.");
					return;
				}
			}

			// Set the device before attempting to get state
			CurrentDevice = device;
			CurrentDevice.IsCurrentDevice = true;
			CurrentDevice.Device.MonitorDeviceEvents = true;
			// Subscribed before the tab change below, whose refresh may read the first report.
			CurrentDevice.ValueChanged += CurrentDeviceOnValueChanged;
                
			ActiveTab = "DeviceControl";
			
			// Initialize device state and start polling in background
			Task.Run(() =>
			{
				App.LoggingService.LogInfo($"ConnectToDevice: Starting device operations, initial SubwooferLevel = {SubwooferLevel}");
				CurrentDevice.RefreshState();
				CurrentDevice.StartPolling();
			});
			
			// Product information is read about 200 ms after polling starts, so the first state
			// refresh has a chance to run.
			await Task.Delay(200)
				;
			await UpdateProductInformation();
			
			// Initialize device state after all setup is complete
			await Initialize();
			
			// Wait additional time to ensure ProductDetails are fully populated
			await Task.Delay(500);
			
			// Force UI sync after all initialization and delays
			SyncDeviceStateWithUI();
			await Task.Delay(300);
			// A second, forced refresh after the UI sync picks up values that arrived during the
			// delays above.
			await RefreshDeviceState(true);
			
			await RegisterProductAnonymously();
		}
		catch (Exception e)
		{
			// Any exception after CurrentDevice was assigned leaves that device selected, with the
			// tab already switched to DeviceControl.
			App.LoggingService.LogError($"ConnectToDevice - Error", e);
		}
	}
	
	private void ShowConnectionError(string message)
	{
		App.LoggingService.LogInfo($"ConnectToDevice - {message}");
		DialogService.ShowOkBox("Error Connecting", "Unable to connect to that device, please try again later.");
	}
}
