/*
 * Polls a CDC device and the HID device list once per second on an Avalonia dispatcher timer,
 * raising an event whenever either connection flips. Each poll that sees any flip records a
 * timestamp. When five or more timestamps fall within 30 seconds, a boot loop is flagged and
 * BootLoopDetected fires, and the flag clears only after 30 seconds with no flips. A CDC connect
 * while recovery mode is set or a boot loop is flagged fires BootLoopDetected again.
 * StopMonitoring discards the timer, so afterwards only StartMonitoring restarts polling.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using MineDor.Interface;
using MineDor.Services;

namespace MineDor.Services;

public class DeviceMonitorService
{
    private readonly ILoggingService _loggingService;
    private readonly CdcService _cdcService;
    private DispatcherTimer? _monitorTimer;
    /// <summary>
    /// Last observed states; both start false, so a device already present on the first tick counts
    /// as a change, raises its event and adds a timestamp.
    /// </summary>
    private bool _cdcDeviceConnected;
    private bool _isMonitoring;
    private bool _hidDeviceConnected;
    /// <summary>
    /// Times of polls that saw at least one change; a poll where CDC and HID both change adds one
    /// entry, not two.
    /// </summary>
    private readonly System.Collections.Generic.List<DateTime> _deviceStateChanges = new();
    private const int BOOT_LOOP_THRESHOLD = 5;
    private const int BOOT_LOOP_TIME_WINDOW_SECONDS = 30;
    /// <summary>
    /// Latched when the threshold is reached and cleared only when the list empties, so later flips
    /// inside the window don't raise BootLoopDetected again through the threshold path.
    /// </summary>
    private bool _bootLoopDetected;
    private bool _isInRecoveryMode = false;

    public event EventHandler<bool>? CdcDeviceStatusChanged;
    public event EventHandler<bool>? HidDeviceStatusChanged;
    public event EventHandler? BootLoopDetected;

    public DeviceMonitorService(ILoggingService loggingService, CdcService cdcService)
    {
        _loggingService = loggingService;
        _cdcService = cdcService;
    }

    public void StartMonitoring()
    {
        // Checking both fields makes repeated calls do nothing instead of creating a second timer.
        if (_monitorTimer != null || _isMonitoring)
            return;

        _isMonitoring = true;
        _monitorTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _monitorTimer.Tick += async (_, _) => await CheckDeviceStatus();
        _monitorTimer.Start();
        _loggingService?.LogInfo("[DeviceMonitor] Started monitoring for device state changes");
    }

    public void StopMonitoring()
    {
        // Dropping the timer reference leaves ResumeMonitoring nothing to restart; only
        // StartMonitoring brings polling back.
        _isMonitoring = false;
        _monitorTimer?.Stop();
        _monitorTimer = null;
        _loggingService?.LogInfo("[DeviceMonitor] Stopped monitoring for device state changes");
    }

    public void PauseMonitoring()
    {
        // Pausing keeps the timer and leaves _isMonitoring true, so ResumeMonitoring can restart
        // the same timer, and the flags and timestamp history survive the pause.
        if (_monitorTimer != null)
        {
            _monitorTimer.Stop();
            _loggingService?.LogInfo("[DeviceMonitor] Paused monitoring for device state changes");
        }
    }

    public void ResumeMonitoring()
    {
        if (_monitorTimer != null && _isMonitoring)
        {
            _monitorTimer.Start();
            _loggingService?.LogInfo("[DeviceMonitor] Resumed monitoring for device state changes");
        }
    }

    public void SetRecoveryMode(bool isInRecovery)
    {
        // Read only on the CDC connect path below; it does not change how flips are counted.
        _isInRecoveryMode = isInRecovery;
        _loggingService?.LogInfo($"[DeviceMonitor] Recovery mode set to: {isInRecovery}");
    }

    private async Task CheckDeviceStatus()
    {
        try
        {
            bool newCdcDeviceConnected = await _cdcService.CheckCdcDeviceStatus();
            // Any non-empty device list in the shared App.HidService counts as HID connected.
            bool newHidDeviceConnected = App.HidService.ConnectedDevices.Count > 0;
            bool deviceStateChanged = false;

            if (newCdcDeviceConnected != _cdcDeviceConnected)
            {
                _cdcDeviceConnected = newCdcDeviceConnected;
                CdcDeviceStatusChanged?.Invoke(this, newCdcDeviceConnected);
                deviceStateChanged = true;
                
                if (newCdcDeviceConnected)
                {
                    _loggingService?.LogInfo("[DeviceMonitor] CDC device connected");
                    
                    // CRITICAL: When CDC device connects during recovery mode, immediately trigger update
                    if (_isInRecoveryMode || _bootLoopDetected)
                    {
                        _loggingService?.LogInfo("[DeviceMonitor] CDC device detected during recovery mode - triggering immediate update");
                        BootLoopDetected?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    _loggingService?.LogInfo("[DeviceMonitor] CDC device disconnected");
                }
            }
            
            if (newHidDeviceConnected != _hidDeviceConnected)
            {
                _hidDeviceConnected = newHidDeviceConnected;
                HidDeviceStatusChanged?.Invoke(this, newHidDeviceConnected);
                deviceStateChanged = true;
                
                if (newHidDeviceConnected)
                {
                    _loggingService?.LogInfo("[DeviceMonitor] HID device connected");
                }
                else
                {
                    _loggingService?.LogInfo("[DeviceMonitor] HID device disconnected");
                }
            }

            // Remove state changes older than the time window, on every check, so a stable
            // connection empties the list and clears the detection below
            var cutoffTime = DateTime.Now.AddSeconds(-BOOT_LOOP_TIME_WINDOW_SECONDS);
            // Example: flips at 0, 3, 6, 9 and 12 seconds give five entries and trigger detection
            // at 12; the entry from 12 is dropped on the first poll after 42 seconds, which
            // empties the list.
            _deviceStateChanges.RemoveAll(time => time < cutoffTime);

            // Track device state changes for boot loop detection
            if (deviceStateChanged)
            {
                _deviceStateChanges.Add(DateTime.Now);
                
                // Check for boot loop
                if (_deviceStateChanges.Count >= BOOT_LOOP_THRESHOLD && !_bootLoopDetected)
                {
                    _bootLoopDetected = true;
                    _loggingService?.LogInfo($"[DeviceMonitor] Boot loop detected! {_deviceStateChanges.Count} state changes in {BOOT_LOOP_TIME_WINDOW_SECONDS} seconds");
                    BootLoopDetected?.Invoke(this, EventArgs.Empty);
                }
            }

            // Reset boot loop detection if we have a stable connection
            if (_deviceStateChanges.Count == 0 && _bootLoopDetected)
            {
                _bootLoopDetected = false;
                _loggingService?.LogInfo("[DeviceMonitor] Device state stabilized - boot loop cleared");
            }
        }
        catch (Exception ex)
        {
            _loggingService?.LogError($"[DeviceMonitor] Error checking device status: {ex.Message}");
        }
    }
}
