using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solralia.Common;
using MineDor.Interface;

namespace MineDor.Services
{
    public partial class CdcService
    {
        private readonly ILoggingService _loggingService;
        private SerialPort _serialPort;
        private bool _deviceConnected = false;
        private bool _isInNormalUpdateProcess = false; // Flag to track if we're in normal update process
        private bool _isFirmwareUpdateInProgress = false; // Flag to track if firmware update is actively happening
        private bool _isFirmwareUpdateCompleted = false; // Flag to track if firmware update was successful

        // CDC device constants for firmware update
        private const int CDC_VENDOR_ID = 0;
        private const int CDC_PRODUCT_ID = 0x2244;

        // CDC device detection with caching
        private DateTime _lastCdcCheck = DateTime.MinValue;
        private readonly TimeSpan _cdcCheckInterval = TimeSpan.FromSeconds(5); // Check every 5 seconds
        private List<string> _cachedCdcPorts = new List<string>();
        private DateTime _lastPortScan = DateTime.MinValue;
        private readonly TimeSpan _portScanInterval = TimeSpan.FromSeconds(10); // Scan ports every 10 seconds

        // Event to notify when CDC device status changes
        public event EventHandler<bool> DeviceStatusChanged;

        // Event to notify when CDC device is detected for firmware update
        public event EventHandler CdcDeviceDetectedForUpdate;
        
        // Public method to check if a CDC device is currently connected
        public bool IsDeviceConnected => _deviceConnected;
        
        // Public method to check if firmware update is actively in progress
        public bool IsFirmwareUpdateInProgress => _isFirmwareUpdateInProgress;
        
        // Public method to check if firmware update was successful
        public bool IsFirmwareUpdateCompleted => _isFirmwareUpdateCompleted;

        // Public method to set normal update process flag
        public void SetNormalUpdateProcess(bool isInNormalUpdate)
        {
            _isInNormalUpdateProcess = isInNormalUpdate;
            _loggingService?.LogInfo($"[CdcService] Normal update process flag set to: {isInNormalUpdate}");
        }
        
        // Public method to reset firmware update flags (called on startup)
        public void ResetFirmwareUpdateFlags()
        {
            _isFirmwareUpdateInProgress = false;
            _isFirmwareUpdateCompleted = false;
            _loggingService?.LogInfo("[CdcService] Firmware update flags reset");
        }
        
        // Public method to check if app can exit (firmware update not in progress)
        public bool CanAppExit()
        {
            return !_isFirmwareUpdateInProgress;
        }

        public CdcService(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        // Public method to get list of connected CDC ports
        public async Task<List<string>> GetConnectedCdcPorts()
        {
            return await Task.Run(() => FindCdcDevices());
        }

        // Method to check and update CDC device status
        public async Task<bool> CheckCdcDeviceStatus()
        {
            return await Task.Run(() =>
            {
                try
                {
                    var now = DateTime.Now;
                    
                    // Always scan for ports periodically
                    if (now - _lastPortScan > _portScanInterval)
                    {
                        _cachedCdcPorts = FindCdcDevices();
                        _lastPortScan = now;
                    }
                    
                    // Use cached result if within smaller interval
                    if (now - _lastCdcCheck < _cdcCheckInterval)
                    {
                        return _deviceConnected;
                    }
                    
                    _lastCdcCheck = now;
                    bool wasConnected = _deviceConnected;
                    // Connected means at least one port passed FindCdcDevices' checks in the last
                    // scan.
                    _deviceConnected = _cachedCdcPorts.Count > 0;
                    
                    // Notify if status changed
                    if (_deviceConnected != wasConnected)
                    {
                        DeviceStatusChanged?.Invoke(this, _deviceConnected);
                        if (_deviceConnected)
                        {
                            _loggingService?.LogInfo($"[CdcService] CDC device connected on ports: {string.Join(", ", _cachedCdcPorts)}");
                            
                            // Check if we're not in a normal update process
                            if (!_isInNormalUpdateProcess)
                            {
                                _loggingService?.LogInfo($"[CdcService] CDC device detected outside normal update process - triggering recovery popup");
                                CdcDeviceDetectedForUpdate?.Invoke(this, EventArgs.Empty);
                            }
                            else
                            {
                                _loggingService?.LogInfo($"[CdcService] CDC device detected during normal update process - not showing recovery popup");
                            }
                        }
                        else
                        {
                            _loggingService?.LogInfo("[CdcService] CDC device disconnected");
                        }
                    }

                    return _deviceConnected;
                }
                catch (Exception ex)
                {
                    _loggingService?.LogError($"[CdcService] Error checking CDC device status: {ex.Message}");
                    // An error reports false but leaves _deviceConnected and the timestamps as
                    // they were.
                    return false;
                }
            });
        }

        // Method to find CDC devices using SerialPort APIs
        private List<string> FindCdcDevices()
        {
            List<string> cdcPorts = new List<string>();

            try
            {
                // Get all serial port names
                string[] portNames = GetPortNames();
                
                if (portNames.Length == 0)
                {
                    return cdcPorts;
                }

                foreach (string portName in portNames)
                {
                    try
                    {
                        // Check if this port is a virtual port by examining device info
                        string deviceInfo = GetSerialPortDeviceInfo(portName);
                        // A port with device info is judged by IsCdcDevice alone. The connection
                        // probe runs only when no device info is available.
                        if (deviceInfo != null)
                        {
                            if (IsCdcDevice(portName, deviceInfo))
                            {
                                _loggingService?.LogInfo($"[CdcService] Port {portName} identified as CDC device via WMI");
                                cdcPorts.Add(portName);
                            }
                        }
                        else
                        {
                            // Fallback: Try to identify by connection attempt for MineDor protocol
                            if (!IsLikelyVirtualPort(portName))
                            {
                                bool isCdcDevice = TestPortForCdcDevice(portName);
                                if (isCdcDevice)
                                {
                                    _loggingService?.LogInfo($"[CdcService] Port {portName} identified as CDC device via connection test");
                                    cdcPorts.Add(portName);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Don't log "file not found" errors for virtual ports
                        if (!ex.Message.Contains("Could not find file"))
                        {
                            _loggingService?.LogInfo($"[CdcService] Error checking port {portName}: {ex.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _loggingService?.LogError($"[CdcService] Error finding CDC devices: {ex.Message}");
            }

            return cdcPorts;
        }

        // Helper method to extract vendor and product IDs from device ID
        private (ushort? vendorId, ushort? productId) ExtractVendorProductIds(string pnpDeviceId)
        {
            try
            {
                if (string.IsNullOrEmpty(pnpDeviceId))
                    return (null, null);

                // Look for VID_XXXX and PID_XXXX patterns using regex
                var vidMatch = System.Text.RegularExpressions.Regex.Match(pnpDeviceId, @"VID_([0-9A-Fa-f]{4})");
                var pidMatch = System.Text.RegularExpressions.Regex.Match(pnpDeviceId, @"PID_([0-9A-Fa-f]{4})");

                // Both IDs must be present; a string with only one of them yields (null, null).
                // Example: "VID_1A86&PID_7523" gives 0x1A86 and 0x7523.
                if (vidMatch.Success && pidMatch.Success)
                {
                    var vendorId = Convert.ToUInt16(vidMatch.Groups[1].Value, 16);
                    var productId = Convert.ToUInt16(pidMatch.Groups[1].Value, 16);
                    return (vendorId, productId);
                }
            }
            catch (Exception ex)
            {
                _loggingService?.LogInfo($"[CdcService] Error extracting vendor/product IDs: {ex.Message}");
            }
            
            return (null, null);
        }

        // Helper method to check if a serial port device info indicates a CDC device
        private bool IsCdcDevice(string portName, string deviceInfo)
        {
            // Extract vendor and product IDs from the device info
            var (vendorId, productId) = ExtractVendorProductIds(deviceInfo);
            
            // Check for known CDC vendor/product IDs
            if ((vendorId == CDC_VENDOR_ID && productId == CDC_PRODUCT_ID))
            {
                return true;
            }
            
            // Check for CDC service names or drivers
            if (deviceInfo.Contains("CDC") || deviceInfo.Contains("USB Serial"))
            {
                return true;
            }
            
            return false;
        }

        // Helper method to test if a serial port is actually a CDC device
        private bool TestPortForCdcDevice(string portName)
        {
            try
            {
                // First check if this is a virtual port before attempting connection
                if (IsLikelyVirtualPort(portName))
                {
                    _loggingService?.LogInfo($"[CdcService] Port {portName} identified as virtual port - skipping CDC test");
                    return false;
                }

                using (SerialPort testPort = new SerialPort(portName))
                {
                    // Configure for CDC device communication
                    testPort.BaudRate = 512000;
                    testPort.DataBits = 8;
                    testPort.Parity = Parity.None;
                    testPort.StopBits = StopBits.One;
                    testPort.ReadTimeout = 100; // Short timeout for testing
                    testPort.WriteTimeout = 100;
                    
                    // Try to open the port - virtual ports will fail here
                    testPort.Open();
                    
                    if (testPort.IsOpen)
                    {
                        // Send a simple test command and check for response
                        try
                        {
                            // Send the MineDor protocol header (0x00 0xA5 0x5A 0x70)
                            byte[] testCommand = {0x00, 0xA5, 0x5A, 0x70};
                            testPort.Write(testCommand, 0, testCommand.Length);
                            
                            // Wait briefly for response
                            Thread.Sleep(50);
                            
                            if (testPort.BytesToRead > 0)
                            {
                                byte[] response = new byte[testPort.BytesToRead];
                                int bytesRead = testPort.Read(response, 0, response.Length);
                                
                                // Check if we got a MineDor protocol response
                                if (bytesRead >= 4 && 
                                    response[0] == 0x00 && 
                                    response[1] == 0xA5 && 
                                    response[2] == 0x5A && 
                                    response[3] == 0x70)
                                {
                                    _loggingService?.LogInfo($"[CdcService] Port {portName} responded to CDC test command - confirmed as CDC device");
                                    return true;
                                }
                                else
                                {
                                    _loggingService?.LogInfo($"[CdcService] Port {portName} responded but not with CDC protocol - bytes: {string.Join(" ", response.Take(bytesRead).Select(b => b.ToString("X2")))}");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Errors during the test command mean the port is not treated as a CDC device
                        }
                        finally
                        {
                            testPort.Close();
                        }
                    }
                }
                
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // Port is in use by another application - could be CDC device in CLI mode
                return false;
            }
            catch (ArgumentException)
            {
                // Invalid port name or configuration
                return false;
            }
            catch (Exception)
            {
                // Other errors - port might not exist or be accessible
                return false;
            }
        }

        // Helper method to identify virtual ports
        private bool IsLikelyVirtualPort(string portName)
        {
            try
            {
                // COM30 is always treated as virtual, whatever its device info says.
                if (portName.Equals("COM30", StringComparison.OrdinalIgnoreCase))
                {
                    _loggingService?.LogInfo($"[CdcService] Port {portName} is COM30 - treating as virtual port");
                    return true;
                }

                // Get WMI device info - virtual ports typically don't have this
                string deviceInfo = GetSerialPortDeviceInfo(portName);
                if (deviceInfo != null)
                {
                    _loggingService?.LogInfo($"[CdcService] Port {portName} WMI info: {deviceInfo}");
                    
                    // Check for virtual port indicators in device info
                    string[] virtualPortIndicators = {
                        "Virtual", "VCP", "Virtual COM Port", 
                        "USB Serial Port", "USB-to-Serial", "Prolific", 
                        "FTDI", "CH340", "CP210", "Silicon Labs",
                        "Virtual Serial", "Bridge", "Converter", "Adapter",
                        "Emulator", "Simulator"
                    };
                    
                    foreach (var indicator in virtualPortIndicators)
                    {
                        if (deviceInfo.Contains(indicator, StringComparison.OrdinalIgnoreCase))
                        {
                            _loggingService?.LogInfo($"[CdcService] Port {portName} identified as virtual port due to description: {indicator}");
                            return true;
                        }
                    }
                    
                    // Extract and check vendor/product IDs
                    var (vendorId, productId) = ExtractVendorProductIds(deviceInfo);
                    if (vendorId.HasValue && productId.HasValue)
                    {
                        _loggingService?.LogInfo($"[CdcService] Port {portName} USB IDs: VID=0x{vendorId:X4}, PID=0x{productId:X4}");
                        
                        // Check against known virtual port USB chip IDs
                        var virtualPortIds = new[]
                        {
                            // FTDI chips
                            (0x0403, 0x6001), (0x0403, 0x6010), (0x0403, 0x6011),
                            
                            // PL2303 chips (Prolific)
                            (0x067B, 0x2303),
                            
                            // CP210x chips (Silicon Labs)
                            (0x10C4, 0xEA60), (0x10C4, 0xEA61),
                            
                            // CH340/CH341 chips
                            (0x1A86, 0x7523), (0x1A86, 0x5523),
                        };
                        
                        // Check exact VID/PID matches
                        foreach (var (vid, pid) in virtualPortIds)
                        {
                            if (vendorId == vid && productId == pid)
                            {
                                _loggingService?.LogInfo($"[CdcService] Port {portName} identified as virtual port due to USB chip VID:0x{vid:X4} PID:0x{pid:X4}");
                                return true;
                            }
                        }
                    }
                    
                    _loggingService?.LogInfo($"[CdcService] Port {portName} appears to be a real device based on WMI info");
                    return false;
                }
                
                // No WMI device info available
                _loggingService?.LogInfo($"[CdcService] Port {portName} - no WMI device info available, likely virtual port");
                // No device info, or any error below, counts as virtual, so unknown ports are
                // excluded from the connection probe.
                return true; // No device info = likely virtual port
            }
            catch (Exception ex)
            {
                _loggingService?.LogInfo($"[CdcService] Error checking if port {portName} is virtual: {ex.Message}");
                return true; // Assume virtual port if we can't determine otherwise
            }
        }

        // Method to open CDC connection
        public async Task<bool> OpenCdcConnection()
        {
            // Returns at once if a port object exists and the connected flag is set, without
            // checking that the port is still open.
            if (_deviceConnected && _serialPort != null)
            {
                return true;
            }

            return await Task.Run(() =>
            {
                try
                {
                    var cdcPorts = FindCdcDevices();
                    
                    foreach (string portName in cdcPorts)
                    {
                        try
                        {
                            // The field is replaced for each candidate port. A failed candidate's
                            // port is disposed and the field cleared before the next one is tried.
                            _serialPort = new SerialPort(portName);
                            _serialPort.BaudRate = 512000;
                            _serialPort.DataBits = 8;
                            _serialPort.Parity = Parity.None;
                            _serialPort.StopBits = StopBits.One;
                            _serialPort.ReadTimeout = 1000;
                            _serialPort.WriteTimeout = 1000;
                            
                            _serialPort.Open();
                            
                            if (_serialPort.IsOpen)
                            {
                                _deviceConnected = true;
                                _loggingService?.LogInfo($"[CdcService] Successfully connected to CDC device on {portName}");
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            _loggingService?.LogInfo($"[CdcService] Error connecting to {portName}: {ex.Message}");
                            _serialPort?.Dispose();
                            _serialPort = null;
                        }
                    }

                    _loggingService?.LogInfo("[CdcService] No CDC device found to connect to");
                    return false;
                }
                catch (Exception ex)
                {
                    _loggingService?.LogError($"[CdcService] Error opening CDC connection: {ex.Message}");
                    return false;
                }
            });
        }

        // Method to close CDC connection
        public void CloseCdcConnection()
        {
            try
            {
                if (_serialPort != null)
                {
                    _serialPort.Close();
                    _serialPort.Dispose();
                    _serialPort = null;
                }
                _deviceConnected = false;
                _loggingService?.LogInfo("[CdcService] CDC connection closed");
            }
            catch (Exception ex)
            {
                _loggingService?.LogError($"[CdcService] Error closing CDC connection: {ex.Message}");
            }
        }

        // Method to send data over CDC
        public async Task<byte[]> SendCommand(byte[] command)
        {
            // Checked before the background task starts, so the exception is raised to the caller
            // directly rather than through the returned task.
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                throw new InvalidOperationException("CDC connection not open");
            }

            return await Task.Run(() =>
            {
                try
                {
                    // Send command
                    _serialPort.Write(command, 0, command.Length);
                    
                    // Read response
                    byte[] response = new byte[256];
                    // A single Read returns as soon as any data arrives, so a reply that comes in
                    // pieces can be cut short. A 1-second silence throws a timeout, which is
                    // logged and rethrown.
                    int bytesRead = _serialPort.Read(response, 0, response.Length);
                    
                    // Return only the bytes that were actually read
                    byte[] actualResponse = new byte[bytesRead];
                    Array.Copy(response, actualResponse, bytesRead);
                    
                    _loggingService?.LogInfo($"[CdcService] Sent {command.Length} bytes, received {bytesRead} bytes");
                    return actualResponse;
                }
                catch (Exception ex)
                {
                    _loggingService?.LogError($"[CdcService] Error sending command: {ex.Message}");
                    throw;
                }
            });
        }

        // Method to find firmware file in temp directory
        private string FindFirmwareFileInTemp()
        {
            try
            {
                string tempDir = Path.GetTempPath();
                _loggingService?.LogInfo($"[CdcService] Searching for firmware files in: {tempDir}");
                
                // Look for files with firmware extensions (.mva, .bin) with product names
                var firmwareFiles = Directory.GetFiles(tempDir, "*.mva", SearchOption.TopDirectoryOnly)
                                           .Concat(Directory.GetFiles(tempDir, "*.bin", SearchOption.TopDirectoryOnly))
                                           .ToArray();
                
                foreach (string filePath in firmwareFiles)
                {
                    string fileName = Path.GetFileName(filePath);
                    _loggingService?.LogInfo($"[CdcService] Found firmware file: {fileName}");
                    
                    // Check if this could be our firmware file by looking for product names
                    if (fileName.Contains("PM21L") || fileName.Contains("ProMedia") || fileName.Contains("Lumina"))
                    {
                        _loggingService?.LogInfo($"[CdcService] Using firmware file: {filePath}");
                        return filePath;
                    }
                }
                
                _loggingService?.LogInfo("[CdcService] No suitable firmware file found in temp directory");
                return null;
            }
            catch (Exception ex)
            {
                _loggingService?.LogError($"[CdcService] Error searching for firmware files: {ex.Message}");
                return null;
            }
        }

        // Method to get firmware file path for recovery logic
        public async Task<string> GetFirmwareFilePathForRecovery()
        {
            // Look for existing firmware file in temp directory
            string tempFirmwarePath = FindFirmwareFileInTemp();
            // The existence check repeats the search's result in case the file was removed in
            // between. There is no await, so the method completes synchronously.
            if (!string.IsNullOrEmpty(tempFirmwarePath) && File.Exists(tempFirmwarePath))
            {
                _loggingService?.LogInfo($"[CdcService] Using existing firmware file for recovery: {tempFirmwarePath}");
                return tempFirmwarePath;
            }
            
            _loggingService?.LogInfo("[CdcService] No firmware file found in temp directory - will need to download from server");
            return null; // No firmware file found
        }

        // Simplified method to start firmware update with retry logic
        public async Task<bool> StartFirmwareUpdate(string firmwareFilePath)
        {
            _loggingService?.LogInfo("[CdcService] Starting CDC-only firmware update with file: " + firmwareFilePath);
            
            int maxRetries = 3;
            int retryCount = 0;
            
            // Up to 3 full attempts. Each one re-reads the file, waits again for the device and
            // sends the reset again, with a 2-second pause between failed attempts but none after
            // the last.
            while (retryCount < maxRetries)
            {
                retryCount++;
                
                try
                {
                    // Set firmware update in progress flag
                    _isFirmwareUpdateInProgress = true;
                    // Cleared on every attempt so a success from an earlier call is not reported
                    // for this one.
                    _isFirmwareUpdateCompleted = false; // Reset completion status
                    _loggingService?.LogInfo($"[CdcService] Attempting firmware update (attempt {retryCount}/{maxRetries})");
                    
                    // Perform the firmware update
                    if (await PerformFirmwareUpdateProcess(firmwareFilePath, true))
                    {
                        _isFirmwareUpdateCompleted = true; // Mark as successful
                        _loggingService?.LogInfo($"[CdcService] CDC-only firmware update completed successfully on attempt {retryCount}");
                        
                        // Clean up firmware file after successful update
                        try
                        {
                            // The firmware file is deleted only after a successful flash. After
                            // three failures it stays in place for GetFirmwareFilePathForRecovery
                            // to find.
                            if (File.Exists(firmwareFilePath))
                            {
                                File.Delete(firmwareFilePath);
                                _loggingService?.LogInfo($"[CdcService] Firmware file cleaned up after successful update: {firmwareFilePath}");
                            }
                        }
                        catch (Exception cleanupEx)
                        {
                            _loggingService?.LogError($"[CdcService] Failed to clean up firmware file after successful update: {cleanupEx.Message}");
                            // Don't fail the update process, just log the cleanup failure
                        }
                        
                        return true; // Success - exit retry loop
                    }
                    else
                    {
                        _loggingService?.LogInfo($"[CdcService] CDC-only firmware update failed on attempt {retryCount}");
                        
                        // If this isn't the last attempt, wait a bit before retrying
                        if (retryCount < maxRetries)
                        {
                            _loggingService?.LogInfo($"[CdcService] Will retry in 2 seconds... (Attempt {retryCount + 1}/{maxRetries})");
                            await Task.Delay(2000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _loggingService?.LogError($"[CdcService] Error during CDC-only firmware update on attempt {retryCount}: {ex.Message}");
                    
                    // If this isn't the last attempt, wait a bit before retrying
                    if (retryCount < maxRetries)
                    {
                        _loggingService?.LogInfo($"[CdcService] Will retry in 2 seconds... (Attempt {retryCount + 1}/{maxRetries})");
                        await Task.Delay(2000);
                    }
                }
                finally
                {
                    // Reset firmware update flag on each attempt
                    _isFirmwareUpdateInProgress = false;
                }
            }
            
            // All retries exhausted - firmware update failed
            _loggingService?.LogError($"[CdcService] CDC-only firmware update failed after {maxRetries} attempts - keeping firmware file for recovery");
            return false;
        }

        // Consolidated firmware update process method
        private async Task<bool> PerformFirmwareUpdateProcess(string firmwareFilePath, bool sendResetCommand)
        {
            try
            {
                // Read firmware file bytes
                byte[] fileBytes = await File.ReadAllBytesAsync(firmwareFilePath);
                _loggingService?.LogInfo($"[CdcService] Firmware file loaded: {fileBytes.Length} bytes");
                
                // Wait for CDC device to appear
                List<string> cdcPorts = new();
                const int maxWaitSeconds = 20;
                
                // Polls once per second for up to 20 tries, about 20 seconds plus scan time. Each
                // scan can open ports for testing, so one try can take longer than a second.
                for (int attempt = 1; attempt <= maxWaitSeconds; attempt++)
                {
                    _loggingService?.LogInfo($"[CdcService] Checking for CDC device (attempt {attempt}/{maxWaitSeconds})");
                    
                    // Get the list of CDC ports that are currently available
                    cdcPorts = await GetConnectedCdcPorts();
                    if (cdcPorts.Count > 0)
                    {
                        _loggingService?.LogInfo($"[CdcService] CDC device found on attempt {attempt}: {string.Join(", ", cdcPorts)}");
                        break;
                    }
                    
                    await Task.Delay(1000);
                }
                
                // cdcPorts keeps the last scan's result; an empty list here means no try found a
                // port.
                if (cdcPorts.Count == 0)
                {
                    _loggingService?.LogError($"[CdcService] No CDC device found after {maxWaitSeconds} seconds");
                    return false;
                }
                
                // When several ports qualify, only the first one found is used.
                string portName = cdcPorts[0];
                _loggingService?.LogInfo($"[CdcService] Using CDC port: {portName}");
                
                // Open port and manage its lifecycle
                SerialPort port = null;
                const int maxOpenRetries = 5;
                
                for (int attemptOpen = 1; attemptOpen <= maxOpenRetries; attemptOpen++)
                {
                    try
                    {
                        // DTR and RTS are asserted on this port but not on the probe or on
                        // OpenCdcConnection's port. Timeouts are 2 seconds here against 100 ms in
                        // the probe.
                        port = new SerialPort(portName, 512000, Parity.None, 8, StopBits.One)
                        {
                            DtrEnable = HasModemLines(portName),
                            RtsEnable = HasModemLines(portName),
                            ReadTimeout = 2000,
                            WriteTimeout = 2000
                        };
                        
                        if (FirmwareHelpers.TryOpenPort(port))
                        {
                            _loggingService?.LogInfo($"[CdcService] CDC port opened successfully on attempt {attemptOpen}: {portName}");
                            break;
                        }
                        else
                        {
                            _loggingService?.LogInfo($"[CdcService] Failed to open CDC port on attempt {attemptOpen}/{maxOpenRetries}");
                            port?.Dispose();
                            port = null;
                            
                            // Waits 1 second between open attempts but not after the last, so five
                            // failures take about 4 seconds of waiting in total.
                            if (attemptOpen < maxOpenRetries)
                            {
                                // A blocking sleep inside an async method holds the calling thread
                                // for the full second.
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _loggingService?.LogError($"[CdcService] Error opening port on attempt {attemptOpen}: {ex.Message}");
                        port?.Dispose();
                        port = null;
                        
                        if (attemptOpen < maxOpenRetries)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                }
                
                // Covers both the case where all five attempts failed and the case where
                // TryOpenPort reported success but the port is not open.
                if (port == null || !port.IsOpen)
                {
                    _loggingService?.LogError($"[CdcService] Failed to open CDC port after {maxOpenRetries} attempts: {portName}");
                    return false;
                }
                
                try
                {
                    // Send Reset command first unless in recovery mode
                    if (sendResetCommand)
                    {
                        if (!await SendCdcResetCommandOnPort(port))
                        {
                            _loggingService?.LogError($"[CdcService] Reset command failed - cannot start firmware update");
                            return false;
                        }
                        _loggingService?.LogInfo($"[CdcService] Reset command successful - starting firmware update process");
                        
                        // Give device time to boot into update mode after reset
                        await Task.Delay(2000);
                    }
                    else
                    {
                        _loggingService?.LogInfo($"[CdcService] Recovery mode - skipping reset command");
                    }
                    
                    // Perform firmware update using the SAME port (no modifications)
                    return PerformCdcFirmwareUpdateOnPort(port, fileBytes);
                }
                finally
                {
                    // Clean up port
                    port?.Close();
                    port?.Dispose();
                }
            }
            catch (Exception ex)
            {
                _loggingService?.LogError($"[CdcService] Error during firmware update process: {ex.Message}");
                return false;
            }
        }
        
        // Method to send Reset command on an existing port (no modifications)
        private async Task<bool> SendCdcResetCommandOnPort(SerialPort port)
        {
            _loggingService?.LogInfo($"[CdcService] Sending CDC reset command on existing port...");
            
            try
            {
                byte[] cmdProtocol = FlashBootCommands.Cmd_Protocol;
                port.Write(cmdProtocol, 0, cmdProtocol.Length);
                _loggingService?.LogInfo($"[CdcService] Sending cmd_protocol: {System.BitConverter.ToString(cmdProtocol)}");
                
                byte[] inBuffer = new byte[256];
                // A single Read returns whatever has arrived, up to 256 bytes. Any positive count
                // is taken as acceptance; the content is only logged.
                int resetResponse = port.Read(inBuffer, 0, inBuffer.Length);
                if (resetResponse > 0)
                {
                    _loggingService?.LogInfo($"[CdcService] cmd_protocol response: {System.BitConverter.ToString(inBuffer, 0, resetResponse)}");
                    _loggingService?.LogInfo($"[CdcService] CDC cmd_protocol successful - device ready for firmware update");
                    
                    // Discard anything else from past sessions (no port modifications)
                    while (port.BytesToRead > 0)
                        port.ReadByte();
                    return true;
                }
                else
                {
                    _loggingService?.LogInfo($"[CdcService] No response to CDC reset command");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _loggingService?.LogError($"[CdcService] Error sending CDC reset command: {ex.Message}");
                return false;
            }
        }

        // Simplified CDC firmware update method - just the essential handshake and data transfer
        public bool PerformCdcFirmwareUpdateOnPort(SerialPort port, byte[] fileBytes)
        {
            try
            {
                _loggingService?.LogInfo($"[CdcService] CDC port opened: {port.PortName}");
                
                // Read the next IN packet (response to cmd_protocol or cmd_version)
                byte[] inBuffer = new byte[32];
                // Reads a 16-byte IN packet with a 3-second limit into a 32-byte buffer. Only the
                // bytes actually read are copied to inData, so a short read gives a shorter array
                // to match against.
                int bytesRead = FirmwareHelpers.ReadExact(port, inBuffer, 16, 3); // timeout = 3 seconds
                byte[] inData = new byte[bytesRead];
                Array.Copy(inBuffer, inData, bytesRead);
                _loggingService?.LogInfo($"[CdcService] CDC IN: {System.BitConverter.ToString(inData)}");

                // Step 2: Handle cmd_version case: if bootloader replies with cmd_version, send cmd_protocol and expect cmd_read
                if (FirmwareHelpers.IsPayloadMatch(inData, FlashBootCommands.Cmd_Version))
                {
                    _loggingService?.LogInfo("[CdcService] Received cmd_version → Responding with cmd_protocol");
                    port.Write(FlashBootCommands.Cmd_Protocol, 0, FlashBootCommands.Cmd_Protocol.Length);
                    bytesRead = FirmwareHelpers.ReadExact(port, inBuffer, 16, 3); // Wait for cmd_read
                    inData = new byte[bytesRead];
                    Array.Copy(inBuffer, inData, bytesRead);
                    _loggingService?.LogInfo($"[CdcService] CDC IN: {System.BitConverter.ToString(inData)}");

                    // Step 3: After cmd_protocol, the device should send cmd_read
                    if (FirmwareHelpers.IsPayloadMatch(inData, FlashBootCommands.Cmd_Read))
                    {
                        _loggingService?.LogInfo("[CdcService] Received cmd_read → Starting firmware data transfer");
                        return ProcessFirmwareDataTransfer(port, fileBytes, inData);
                    }
                    else
                    {
                        _loggingService?.LogError($"[CdcService] Unexpected second CDC IN packet. Expected cmd_read ({System.BitConverter.ToString(FlashBootCommands.Cmd_Read)}) but got {System.BitConverter.ToString(inData)}");
                        return false;
                    }
                }
                // Step 4: If we receive cmd_read directly, process the firmware data transfer
                else if (FirmwareHelpers.IsPayloadMatch(inData, FlashBootCommands.Cmd_Read))
                {
                    _loggingService?.LogInfo("[CdcService] Received cmd_read directly → Starting firmware data transfer");
                    return ProcessFirmwareDataTransfer(port, fileBytes, inData);
                }
                else
                {
                    _loggingService?.LogError($"[CdcService] Unexpected first CDC IN packet. Expected cmd_version ({System.BitConverter.ToString(FlashBootCommands.Cmd_Version)}) or cmd_read ({System.BitConverter.ToString(FlashBootCommands.Cmd_Read)}) but got {System.BitConverter.ToString(inData)}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _loggingService?.LogError($"[CdcService] Error during CDC firmware update: {ex.Message}");
                return false;
            }
        }

        // Serves the bootloader's data requests, starting with the cmd_read already received,
        // until it reports the flash result
        private bool ProcessFirmwareDataTransfer(SerialPort port, byte[] fileBytes, byte[] firstPacket)
        {
            // Starts at -1 so the first request is always served, whatever offset the bootloader
            // asks for first, including offset 0.
            int lastOffset = -1;
            byte[] inBuffer = new byte[32];
            Array.Copy(firstPacket, inBuffer, firstPacket.Length);

            while (true)
            {
                if (FirmwareHelpers.IsCommandMatch(inBuffer, FlashBootCommands.Cmd_Read))
                {
                    var (offset, length) = FirmwareHelpers.ParseCmdRead(inBuffer);
                    _loggingService?.LogInfo($"[CdcService] Bootloader requested {length} bytes at offset {offset}");

                    // Only send data for a new offset
                    if (lastOffset != offset)
                    {
                        byte[] dataPacket = FirmwareHelpers.BuildRDataPacket(fileBytes, offset, length);
                        _loggingService?.LogInfo($"[CdcService] Sending {dataPacket.Length} bytes of data");
                        port.Write(dataPacket, 0, dataPacket.Length);
                        lastOffset = offset;
                    }
                }
                else if (FirmwareHelpers.IsCommandMatch(inBuffer, FlashBootCommands.Cmd_Notify))
                {
                    // Byte 6 of the notify packet carries the flash status. Only the value 6
                    // counts as success; any other value ends the transfer as failed.
                    byte status = inBuffer[6];
                    if (status == 6)
                    {
                        _loggingService?.LogInfo("[CdcService] cmd_notify received, flash operation successful.");
                        _loggingService?.LogInfo("[CdcService] Sending cmd_remind");
                        // cmd_remind is written after a successful notify and before returning
                        // true, and no reply to it is read.
                        port.Write(FlashBootCommands.Cmd_Remind, 0, FlashBootCommands.Cmd_Remind.Length);
                        return true;
                    }

                    _loggingService?.LogError($"[CdcService] cmd_notify received with error {status}, flash operation failed.");
                    return false;
                }
                else
                {
                    _loggingService?.LogInfo("[CdcService] Unexpected CDC packet, waiting for cmd_read or cmd_notify...");
                }

                // The return value is not checked, so a short read leaves the previous packet's
                // tail bytes in the buffer. The loop has no exit other than cmd_notify or an
                // exception from the port, so a silent device ends this method only through a read
                // timeout.
                FirmwareHelpers.ReadExact(port, inBuffer, 16, 3);
                _loggingService?.LogInfo($"[CdcService] CDC IN: {System.BitConverter.ToString(inBuffer, 0, 16)}");
            }
        }

        // Utility method to calculate checksum
        private byte CalculateChecksum(byte[] data, int start, int length)
        {
            ushort sum = 0;
            for (int i = start; i < start + length; i++) sum += data[i];
            // Two's-complement checksum of the low byte of the sum. Example: bytes 0x01 and 0x02
            // sum to 0x03 and give 0xFD, so adding it to the data sums to 0 mod 256. The ushort
            // sum wraps past 65535, and that does not change the low byte.
            return (byte)(~sum + 1);
        }
    }
}
