/*
 * Wraps one HID device as an observable model of its state. A background polling loop
 * (StartPolling) or a one-off read (RefreshState) fetches input reports and passes them to
 * ParseStateBuffer. ParseStateBuffer decodes fixed byte offsets into the observable properties and
 * raises ValueChanged for what differs from the previously parsed report, which is kept in
 * _lastBuffer, _lastEqBands and _lastPersonalizedName. WriteReport sends commands built by
 * HidCommand. UpdateFirmware pushes the device into a bootloader through feature reports, disposes
 * Device, and hands the image to a newly appeared serial port. On Windows all reads go through
 * hid.dll on a FileStream handle opened from Device.DevicePath; elsewhere they go through the
 * IHidDevice methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;                      
using System.IO.Ports;               
using System.Runtime.InteropServices; 
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using HidLibrary;
using MineDor.Data;
using MineDor.Models;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;


namespace MineDor.Services
{
    public partial class HidDeviceWrapper : ObservableObject
    {
        #region Imports

        /// <summary>
        /// These hid.dll entry points are called only when OperatingSystem.IsWindows() is true,
        /// each time with the handle of a FileStream freshly opened on Device.DevicePath.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        private static extern bool HidD_GetInputReport(SafeFileHandle hidDeviceObject, [Out] byte[] reportBuffer, int reportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern bool HidD_GetFeature(SafeFileHandle HidDeviceObject, [Out] byte[] ReportBuffer, int ReportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern bool HidD_SetFeature(SafeHandle HidDeviceObject, byte[] ReportBuffer, int ReportBufferLength);

        #endregion

        /// <summary>
        /// Null until StartPolling creates it; StopListening cancels it to end the polling loop.
        /// </summary>
        CancellationTokenSource _readCts;

        /// <summary>
        /// Previous parsed report, used as the baseline for per-byte change events. It starts all
        /// zero, so the first parse reports every mapped offset whose byte is nonzero; it is
        /// reallocated whenever a report of a different length arrives.
        /// </summary>
        byte[] _lastBuffer = new byte[257];
        /// <summary>
        /// Bands from the last report whose PEQ data counted as changed. It starts empty, so the
        /// first report that yields six bands always counts as a PEQ change.
        /// </summary>
        private readonly List<EQBand> _lastEqBands = new List<EQBand>(6);

        #region Properties

        [ObservableProperty]
        bool dataLoaded;

        [ObservableProperty]
        private Enums.InputSource inputSource;

        [ObservableProperty]
        private Enums.BtPairing btPairingStatus;

        [ObservableProperty]
        public int masterVolume;

        /// <summary>
        /// Holds the raw byte at offset 9 minus 20, so raw 20 reads as 0 and raw 12 as -8.
        /// </summary>
        [ObservableProperty]
        private double subVolume;

        [ObservableProperty]
        private Enums.PlayPauseState playPause;

        [ObservableProperty]
        private Enums.SoundMode soundMode;

        [ObservableProperty]
        private Enums.EQPreset presetEQ;

        [ObservableProperty]
        private Enums.LightMode lightMode;

        [ObservableProperty]
        private ObservableCollection<EQBand> eqBands = new ObservableCollection<EQBand>();

        [ObservableProperty]
        private bool mute;

        [ObservableProperty]
        private bool nightMode;

        [ObservableProperty]
        private bool subToggle;

        [ObservableProperty]
        private int numberOfPEQFilters;

        [ObservableProperty]
        private byte peqMode;

        [ObservableProperty]
        private byte powerModeAutoStandby;

        [ObservableProperty]
        private byte powerState;

        [ObservableProperty]
        private byte operatingMode;

        [ObservableProperty]
        private int autoStandbyTimeout;

        [ObservableProperty]
        private int ledLevel;

        [ObservableProperty]
        private bool uITones;

        [ObservableProperty]
        private bool newLightModeToggle;

        [ObservableProperty]
        public string serialNumber = "";

        [ObservableProperty]
        public string serialNumber2 = "";

        [ObservableProperty]
        public string serialNumber3 = "";

        [ObservableProperty]
        public string bTMacAddress = "";

        [ObservableProperty]
        public string firmwareVersion = "";

        [ObservableProperty]
        public string personalizedName = "";

        /// <summary>
        /// Last decoded name; PersonalizedName is assigned and its event raised only when the
        /// decoded text differs from this.
        /// </summary>
        private string _lastPersonalizedName = string.Empty;

        [ObservableProperty]
        private int autoStandbyTimer;

        [ObservableProperty]
        private bool isCurrentDevice;

        [ObservableProperty]
        private CustomColor customRGB;

        [ObservableProperty]
        public MineDor.Models.DevicePreferences devicePreferences;

        // dynamic‐lighting flags
        [ObservableProperty]
        public bool isDynamicLightingEnabled;

        [ObservableProperty]
        public bool dynamicLightingActive;

        #endregion
        private bool DynamicLightingMode = false;

        /// <summary>
        /// Stores the device only; nothing is opened or read until StartPolling or RefreshState is
        /// called.
        /// </summary>
        public HidDeviceWrapper(IHidDevice device)
        {
            Device = device;
        }

        public IHidDevice Device { get; }

        /// <summary>
        /// Raised from ParseStateBuffer with a property name and value; when StartPolling drives
        /// parsing, handlers run on that thread-pool task, not the UI thread.
        /// </summary>
        public event EventHandler<ValueChangedArgs> ValueChanged;

        /// <summary>
        /// Set true at the start of the property assignments in ParseStateBuffer and false at its
        /// end, so anything reacting to these property changes can tell device-driven updates from
        /// user edits.
        /// </summary>
        public bool SuppressWrite = false;
        public int _lastOffset = -1;

        #region HID Methods        

        
        /// <summary>
        /// Starts a task that reads an input report every 500 ms and parses each successful read,
        /// returning to the caller immediately. The buffer size comes from the device's input
        /// report length. The FileStream (Windows only) stays open for the life of the loop and is
        /// disposed when cancellation ends it.
        /// </summary>
        public void StartPolling()
        {
            _readCts = new CancellationTokenSource();
            var token = _readCts.Token;
            _ = Task.Run(() =>
            {
                // Off Windows there is no hid.dll: the device reads its own input reports.
                using var fs = OperatingSystem.IsWindows() ? new System.IO.FileStream(Device.DevicePath, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite) : null;
                // Off Windows fs is null, so safeHandle is null too, but that branch never uses
                // it.
                SafeFileHandle safeHandle = fs?.SafeFileHandle;

                byte[] buffer = new byte[Device.Capabilities.InputReportByteLength];
                
                while (!token.IsCancellationRequested)
                {
                    // Zeroing before each read keeps a failed or partial read from leaving the
                    // previous report's bytes in place.
                    Array.Clear(buffer, 0, buffer.Length);
                    if (OperatingSystem.IsWindows() ? HidD_GetInputReport(safeHandle, buffer, buffer.Length) : Device.GetInputReport(buffer))
                    {
                        // Only reads that report success are parsed; failed reads are skipped
                        // silently until the next tick.
                        ParseStateBuffer(buffer);
                    }
                    // The interval can stretch: ParseStateBuffer itself blocks for 5 s when it
                    // sees an all-zero report.
                    Thread.Sleep(500);
                }
            },token);

            return;
        }        

        /// <summary>
        /// Safe to call before StartPolling (no-op). The loop notices cancellation only at its next
        /// check, so one more read and parse can follow the call.
        /// </summary>
        public void StopListening() => _readCts?.Cancel();

        /// <summary>
        /// Performs one synchronous read and parse. It returns the parsed buffer on success, an
        /// empty array when the read call returns false, and null when anything throws (for
        /// example, opening the device path). ParseStateBuffer also calls this after a wake-up.
        /// </summary>
        public byte[] RefreshState()
        {
            try
            {
                using var fs = OperatingSystem.IsWindows() ? new System.IO.FileStream(Device.DevicePath, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite) : null;
                SafeFileHandle safeHandle = fs?.SafeFileHandle;
                byte[] buffer = new byte[Device.Capabilities.InputReportByteLength];
                
                if (OperatingSystem.IsWindows() ? HidD_GetInputReport(safeHandle, buffer, buffer.Length) : Device.GetInputReport(buffer))
                {
                    // Logs the raw sub-volume byte before parsing, for comparison with the
                    // SubVolume event logged later.
                    App.LoggingService.LogInfo($"RefreshState: Initial buffer[9] = {buffer[9]} (before parsing)");
                    ParseStateBuffer(buffer);
                    return buffer;
                }
            }
            catch (Exception ex) 
            {
                Console.WriteLine($"Error in RefreshState: {ex.Message}");
                return null;
            }
            // An empty array, unlike null, means the device answered the call but reported
            // failure.
            return new byte[0];
        }

        /// <summary>
        /// Checks that exactly command.DataLength values were given (ArgumentException otherwise)
        /// and builds the bytes with command.Build. If they do not fit the report's Data it throws.
        /// It then copies them into a report with ID 0, logs the command name and hex, and writes
        /// with a timeout of 100. A write that throws returns false instead of propagating.
        /// </summary>
        public bool WriteReport(HidCommand command, params byte[] values)
        {
            if (values.Length != command.DataLength)
            {
                throw new ArgumentException($"Command expects {command.DataLength} data bytes, but got {values.Length}");
            }

            byte[] buffer = command.Build(values);
            HidReport report = Device.CreateReport();

            if (buffer.Length > report.Data.Length)
            {
                throw new Exception("Output Report Length Exceeded");
            }

            // Built bytes fill Data from index 0; any Data bytes past buffer.Length stay as
            // CreateReport left them.
            report.ReportId = 0x00;
            Array.Copy(buffer, report.Data, buffer.Length);

            // Log the actual HID command for debugging dynamic lighting issues
            var hexString = BitConverter.ToString(report.Data.Take(buffer.Length).ToArray()).Replace("-", " ");
            // The name comes from a reflection search over Commands, falling back to the hex
            // command id.
            var commandName = GetCommandName(command);
            App.LoggingService.LogInfo($"WriteReport: {commandName} - {hexString}");

            try
            {
                return Device.WriteReport(report,100);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteReport Failedd: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Decodes one input report and raises change events. Its order is: resize the baseline,
        /// handle the all-zero sleep case, assign every property, work out RGB, PEQ and name
        /// changes, raise DataLoaded, raise per-byte events, raise the RGB, PEQ and name events,
        /// then copy the buffer into _lastBuffer. The buffer must be at least 108 bytes, or the PEQ
        /// hex and name decoding throw. Because the baseline is updated only at the end, an
        /// exception earlier leaves _lastBuffer and SuppressWrite unchanged.
        /// </summary>
        public void ParseStateBuffer(byte[] buffer)
        {
            // Reallocation discards the old contents, so after a length change every byte is
            // compared against zero.
            if (_lastBuffer.Length != buffer.Length)
            {
                _lastBuffer = new byte[buffer.Length];
            }

            // Check for 0's, indicates sleep
            if (buffer.Take(4).ToArray().SequenceEqual(new byte[4]))
            {
                // When the first four bytes are zero, this writes a fixed four-byte sequence
                // straight through Device.Write and sets both dynamic-lighting flags. It then
                // blocks the caller for 5 s and returns without touching _lastBuffer,
                // SuppressWrite or any state property.
                var bytes = new byte[] { 0x00, 0xA5, 0x5A, 0x70 };
                this.Device.Write(bytes);
                // These flags double as the marker that makes the next non-zero report run the
                // reset branch below.
                DynamicLightingActive = true;             
                IsDynamicLightingEnabled = true;
                App.LoggingService.LogInfo("0s detected, attempting wakeup");
                // Sleep for 5 seconds before next
                Thread.Sleep(5000);
                return; // DO NOT PARSE THIS
            }

            // Reset dynamic lighting as device comes online
            if(IsDynamicLightingEnabled == true)
            {
                // On the first non-zero report after a wake-up, this clears the flags and calls
                // RefreshState. That reads a fresh report and parses it recursively; the flags are
                // now false, so no deeper recursion happens. The outer call then continues parsing
                // its own, older buffer, whose events are computed against the baseline the inner
                // parse just stored.
                DynamicLightingActive = false;
                IsDynamicLightingEnabled = false;
                RefreshState();
            }




            // Everything from here to the end runs with SuppressWrite true.
            SuppressWrite = true;

            // Offsets 0–5 are not decoded; properties start at offset 6 and follow fixed
            // positions.
            InputSource = (Enums.InputSource)buffer[6];
            BtPairingStatus = (Enums.BtPairing)buffer[7];
            MasterVolume = buffer[8];
            byte subVol = buffer[9];
            SubVolume = (double)subVol - 20;


            PlayPause = (Enums.PlayPauseState)buffer[10];
            SoundMode = (Enums.SoundMode)buffer[11];
            PresetEQ = (Enums.EQPreset)buffer[12];
            LightMode = (Enums.LightMode)buffer[13];
            // The serial number arrives as three 5-byte UTF-8 chunks at offsets 14, 19 and 24,
            // each with trailing NULs removed.
            SerialNumber = Encoding.UTF8.GetString(buffer, 14, 5).TrimEnd('\0');
            SerialNumber2 = Encoding.UTF8.GetString(buffer, 19, 5).TrimEnd('\0');
            SerialNumber3 = Encoding.UTF8.GetString(buffer, 24, 5).TrimEnd('\0');
            var macBytes = buffer.Skip(29).Take(6).ToArray();
            // Bytes 29–34 become uppercase hex pairs joined by colons, e.g. 0A 1B 2C 3D 4E 5F
            // gives "0A:1B:2C:3D:4E:5F".
            BTMacAddress = string.Join(":", macBytes.Select(b => b.ToString("X2")));
            // Bytes 35–39 are decoded, trailing NULs are trimmed and then trailing dots, so
            // "1.20." with padding becomes "1.20".
            FirmwareVersion = Encoding.UTF8.GetString(buffer, 35, 5).TrimEnd('\0').TrimEnd('.');
            // These flags are true only for a byte of exactly 1; any other value, such as 2, reads
            // as false.
            Mute = buffer[40] == 1;
            NightMode = buffer[41] == 1;
            SubToggle = buffer[42] == 1;
            NumberOfPEQFilters = buffer[43];
            PeqMode = buffer[44];
            PowerModeAutoStandby = buffer[45];
            PowerState = buffer[46];
            OperatingMode = buffer[47];
            // Byte 48 is the timer. Bytes 49–50 are read as one little-endian 16-bit value. For
            // example, 0x2C 0x01 gives 300.
            AutoStandbyTimer = buffer[48];
            AutoStandbyTimeout = BitConverter.ToUInt16(buffer, 49);
            LedLevel = buffer[51];
            UITones = buffer[52] == 1;
            NewLightModeToggle = buffer[53] == 1;


            // Update the custom RGB values
            byte[] currentRGB = buffer.Skip(54).Take(6).ToArray();
            // Compares bytes 54–59 with the previous report; on the first parse the baseline is
            // zeros, so any nonzero colour counts as changed.
            bool rgbChanged = !currentRGB.SequenceEqual(_lastBuffer.Skip(54).Take(6));
            // CustomRGB is reassigned on every parse, but its ValueChanged event is raised only
            // when rgbChanged.
            CustomRGB = new CustomColor(currentRGB);

            // PEQ parse
            string peqString = BitConverter.ToString(buffer, 60, 48).Replace("-", "");
            // Bytes 60–107 hold six 8-byte bands; peqString, their hex form, is only used for
            // logging.
            var newBands = ParsePeqBands(buffer);

            // Ensure newBands is not null
            if (newBands == null)
            {
                App.LoggingService?.LogError("[ParseStateBuffer] newBands is null, skipping EQ band comparison");
                newBands = new List<EQBand>();
            }

            // A change is either a different band count or any index present in both lists whose
            // bands are not EqualsTo. For example, a failed parse yielding zero bands after six
            // stored bands counts as a change and empties EqBands.
            bool hasPeqChanged = newBands.Count != _lastEqBands.Count
                                 || (newBands.Count > 0 && _lastEqBands.Count > 0 &&
                                     newBands.Where((t, i) => i < _lastEqBands.Count && i < newBands.Count && !_lastEqBands[i].EqualsTo(t)).Any());
            
            if (hasPeqChanged)
            {
                // Logs the 48 PEQ bytes as one continuous hex string under the "PEQ" key.
                var properties = new Dictionary<string, string> { { "Property", "PEQ" }, { "Value", peqString } };
                App.LoggingService.LogInfo("ValueReceived", properties);

                // Returning a new observabe collection of eq bands different from the original observable collection to let the subscribers know EQ Bands changed
                EqBands = new ObservableCollection<EQBand>(newBands);
            }

            // Personalized name (UTF-8 at end of buffer)
            int nameOffset = 60 + 48;                      // byte 108
            // The name spans from byte 108 to the end, e.g. 149 bytes for a 257-byte report.
            // Trailing NULs and U+FFFD replacement characters, which UTF-8 decoding produces for
            // invalid bytes, are trimmed.
            int nameLength = buffer.Length - nameOffset;    // however many bytes until the end
            var namePerson = Encoding.UTF8.GetString(buffer, nameOffset, nameLength)
                             .TrimEnd('\0', '�');
            
            bool nameChanged = namePerson != _lastPersonalizedName;
            if (nameChanged)
            {
                PersonalizedName = namePerson;
                _lastPersonalizedName = namePerson;
            }

            // DataLoaded and its event fire on every parsed report, not only on the first.
            DataLoaded = true;
            ValueChanged?.Invoke(this, new ValueChangedArgs("DataLoaded", true));

            // Each byte that differs from the previous report is mapped to a property name by
            // offset. Offsets outside the switch (serial, MAC, firmware, RGB, PEQ, name) map to
            // null and are reported by the separate checks below instead.
            for (int i = 0; i < buffer.Length; i++)
            {
                // Only fire events for actual device-side changes, not UI-driven changes
                if (buffer[i] != _lastBuffer[i])
                {
                    string propName = i switch
                    {
                        6 => "InputSource",
                        7 => "BtPairingStatus",
                        8 => "MasterVolume",
                        9 => "SubVolume",
                        10 => "PlayPause",
                        11 => "SoundMode",
                        12 => "PresetEQ",
                        13 => "LightMode",
                        40 => "Mute",
                        41 => "NightMode",
                        42 => "SubToggle",
                        43 => "NumberOfPEQFilters",
                        44 => "PeqMode",
                        45 => "PowerModeAutoStandby",
                        46 => "PowerState",
                        47 => "OperatingMode",
                        48 => "AutoStandbyTimer",
                        49 or 50 => "AutoStandbyTimeout",
                        51 => "LedLevel",
                        52 => "UITones",
                        53 => "NewLightModeToggle",
                        _ => null
                    };

                    // Offsets 49 and 50 both map to AutoStandbyTimeout; 50 is skipped so the
                    // 16-bit value is reported through offset 49 rather than twice when both bytes
                    // change.
                    if (i != 50 && propName != null)
                    {
                        // Converted properties report their decoded value (bools, ints, SubVolume
                        // with its -20 offset). Every other mapped offset reports the raw byte, so
                        // InputSource, for example, arrives as a byte rather than an enum.
                        var val = propName switch
                        {
                            "Mute" => (object)Mute,
                            "NightMode" => NightMode,
                            "SubToggle" => SubToggle,
                            "UITones" => UITones,
                            "NewLightModeToggle" => NewLightModeToggle,
                            "AutoStandbyTimeout" => AutoStandbyTimeout,
                            "AutoStandbyTimer" => AutoStandbyTimer,
                            "LedLevel" => LedLevel,
                            "SubVolume" => SubVolume,
                            "MasterVolume" => MasterVolume,
                            _ => buffer[i]
                        };
                        
                        if (propName == "SubVolume")
                        {
                            App.LoggingService.LogInfo($"ValueChanged: Firing SubVolume event with value {val} (raw buffer[9] = {buffer[9]})");
                        }
                        
                        // Per-byte events are raised in ascending offset order, before the RGB,
                        // PEQ and name events.
                        ValueChanged?.Invoke(this, new ValueChangedArgs(propName, val));
                    }
                }
            }





            if (rgbChanged)
            {
                ValueChanged?.Invoke(this, new ValueChangedArgs("CustomRGB", CustomRGB));
            }

            if (hasPeqChanged)
            {
                try
                {
                    // The baseline is replaced before the event is raised. If serialization or a
                    // handler throws, the catch still leaves _lastEqBands holding newBands, so the
                    // same change is not reported again on the next parse.
                    _lastEqBands.Clear();
                    _lastEqBands.AddRange(newBands);
                // Subscribers receive EqBands as a JSON string, not as the collection.
                ValueChanged?.Invoke(this, new ValueChangedArgs("EqBands", JsonConvert.SerializeObject(EqBands)));
                }
                catch (Exception ex)
                {
                    App.LoggingService?.LogError($"[ParseStateBuffer] Error updating EQ bands: {ex.Message}", ex);
                    _lastEqBands.Clear();
                    if (newBands != null && newBands.Count > 0)
                    {
                        _lastEqBands.AddRange(newBands);
                    }
                }
            }

            if (nameChanged)
            {
                ValueChanged?.Invoke(this, new ValueChangedArgs("PersonalizedName", PersonalizedName));
            }

            // Only after every event has fired does the current report become the baseline, and
            // SuppressWrite is released.
            Buffer.BlockCopy(buffer, 0, _lastBuffer, 0, buffer.Length);
            SuppressWrite = false;
        }

        /// <summary>
        /// Parses the PEQ bands from the HID buffer
        /// </summary>
        /// <param name="buffer">HID buffer containing PEQ data</param>
        /// <returns>List of parsed EQ bands</returns>
        private List<EQBand> ParsePeqBands(byte[] buffer)
        {
            // Band i is read from the 8 bytes starting at 60 + 8·i, e.g. band 2 from bytes 76–83.
            // The result holds either all six bands or none: a short buffer or any EQBand.Parse
            // exception returns an empty list.
            var bands = new List<EQBand>(6);
            
            try
            {
                if (buffer == null || buffer.Length < 60 + 48) // 60 is start offset + 48 bytes for 6 bands (8 bytes each)
                {
                    App.LoggingService?.LogError($"[ParsePeqBands] Buffer too short: {buffer?.Length ?? 0} bytes, need at least {60 + 48} bytes");
                    return bands;
                }

                for (int i = 0; i < 6; i++)
                {
                    var band = EQBand.Parse(buffer.AsSpan(60 + i * 8, 8));
                    bands.Add(band);
                }
            }
            catch (Exception ex)
            {
                App.LoggingService?.LogError($"[ParsePeqBands] Error parsing EQ bands: {ex.Message}", ex);
                bands.Clear(); // Clear any partial results on error
            }
            
            return bands;
        }

        /// <summary>
        /// Makes up to three attempts. Each one reads the image file, sends the upgrade-mode
        /// feature report, pauses 2 s, and reads a feature report back up to five times. It then
        /// disposes Device, waits up to 10 s for a new serial port, opens it at 512000 baud and
        /// hands the image to App.CdcService. Failures before the final attempt wait 2 s and
        /// restart from the file read; success deletes the file and returns true.
        /// </summary>
        public async Task<bool> UpdateFirmware(string filePath)
        {
            int maxRetries = 3;
            int retryCount = 0;
            


            while (retryCount < maxRetries)
            {
                retryCount++;
                Console.WriteLine($"=== EnterUpgradeMode Start (Attempt {retryCount}/{maxRetries}) ===");
                
                try
                {
                    // 1. Read the firmware binary
                    byte[] firmwareImage = await File.ReadAllBytesAsync(filePath);

                    // 2. Ask the device for the Feature report size
                    int featSize = Device.Capabilities.FeatureReportByteLength;

                    
                    
                    // 3. Prepare the first (upgrade mode) feature report
                    byte[] firstReport = new byte[featSize];
                    // Index 0 is the report ID, so the command bytes start at index 1 and the rest
                    // of the featSize buffer stays zero. A command longer than featSize − 1 makes
                    // Array.Copy throw, which the outer catch turns into a retry.
                    firstReport[0] = 0x00;               // report ID
                    Array.Copy(FlashBootCommands.UpdateMode_Set_First, 0,
                               firstReport, 1,
                               FlashBootCommands.UpdateMode_Set_First.Length);

                    // 4. Send it directly with SetFeature
                    bool okSet;
                    using (var fs = OperatingSystem.IsWindows() ? new System.IO.FileStream(
                        Device.DevicePath, System.IO.FileMode.Open,
                        System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite) : null)
                    {
                        // Off Windows fs is null and the feature report goes through
                        // Device.SetFeature instead.
                        okSet = OperatingSystem.IsWindows() ? HidD_SetFeature(fs.SafeFileHandle, firstReport, firstReport.Length) : Device.SetFeature(firstReport);
                    }

                    Console.WriteLine(okSet
                        ? "[Feature] Sent: " + BitConverter.ToString(firstReport)
                        : "[Feature] Failed to send upgrade setup");

                    if (!okSet)
                    {
                        Console.WriteLine($"[HidService] Failed to send upgrade setup on attempt {retryCount}");
                        if (retryCount < maxRetries)
                        {
                            Console.WriteLine($"[HidService] Will retry in 2 seconds... (Attempt {retryCount + 1}/{maxRetries})");
                            await Task.Delay(2000);
                            continue;
                        }
                        return false;
                    }
                    // Give the device time to switch modes
                    Thread.Sleep(2000);



                    // 5. Immediately read back with GetFeature
                    bool okGet = false;
                    // Unlike the first report, this command is copied from index 0, so its own
                    // first byte occupies the report ID slot.
                    byte[] checkReport = new byte[featSize];
                    Array.Copy(FlashBootCommands.UpdateMode_Set_Second, 0,
                               checkReport, 0,
                               FlashBootCommands.UpdateMode_Set_Second.Length);

                    try
                    {
                        using (var fs = OperatingSystem.IsWindows() ? new System.IO.FileStream(
                            Device.DevicePath, System.IO.FileMode.Open,
                            System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite) : null)
                        {
                            SafeFileHandle safeHandle = fs?.SafeFileHandle;
                            // Up to five reads, 500 ms apart. Win32 error 0x48F counts as success
                            // because, per the comment below, the device has already detached to
                            // reboot.
                            for (int i = 0; i < 5; i++)
                            {
                                okGet = OperatingSystem.IsWindows() ? HidD_GetFeature(safeHandle, checkReport, checkReport.Length) : Device.GetFeature(checkReport);
                                if (okGet)
                                {
                                    Console.WriteLine($"[GetReport Attempt {i + 1}] Success: {BitConverter.ToString(checkReport)}");
                                    break;
                                }
                                else
                                {
                                    int err = Marshal.GetLastWin32Error();
                                    Console.WriteLine($"[GetReport Attempt {i + 1}] Failed (Win32Error={err})");

                                    // Check if this is the expected reboot error        
                                    if (err == 0x48F) // ERROR_DEVICE_NOT_CONNECTED
                                    {
                                        //Looks like it's performing a reboot, thus this error is expected;
                                        //Set the flag to bypass the error    
                                        Console.WriteLine($"Device transitioned to CDC mode before GetFeature could complete.");
                                        okGet = true;
                                        break;
                                    }

                                    Thread.Sleep(500); // slight delay between retries
                                }
                            }
                        }
                    }
                    catch (Exception gex)
                    {
                        // Any exception here is only logged; okGet keeps its last value, and if
                        // that is false the retry branch below runs.
                        Console.WriteLine("Exception during GetReport: " + gex.Message);
                    }

                    if (!okGet)
                    {
                        Console.WriteLine($"[HidService] GetFeature failed on attempt {retryCount}");
                        if (retryCount < maxRetries)
                        {
                            Console.WriteLine($"[HidService] Will retry in 2 seconds... (Attempt {retryCount + 1}/{maxRetries})");
                            await Task.Delay(2000);
                            continue;
                        }
                        return false;
                    }
                    // ------------------------------------------------------------
                    // 6. Release the HID handle and look for the CDC (COM) port
                    //    that the bootloader created after it jumped into "CDC mode".
                    // ------------------------------------------------------------
                    Device.Dispose();

                    // 7. Snapshot existing COM ports before reboot
                    string[] existingPorts = CdcService.GetPortNames();
                    // This list, taken after Device is released, is the baseline: the first port
                    // name not in it is taken as the bootloader's port.
                    Console.WriteLine("Existing COM Ports: " + string.Join(", ", existingPorts));

                    // 8. Wait for new COM port to appear
                    Console.WriteLine("Waiting for CDC device...");
                    string cdcPortFound = null;
                    TimeSpan cdcTimeout = TimeSpan.FromSeconds(10);
                    DateTime startTime = DateTime.Now;

                    // Polls every 500 ms for up to 10 s; if several new ports appear in the same
                    // poll, the first one returned wins.
                    while (DateTime.Now - startTime < cdcTimeout)
                    {
                        Thread.Sleep(500);
                        var currentPorts = CdcService.GetPortNames();
                        var newPorts = currentPorts.Except(existingPorts).ToArray();
                        if (newPorts.Length > 0)
                        {
                            cdcPortFound = newPorts[0];
                            Console.WriteLine("CDC device appeared: " + cdcPortFound);
                            break;
                        }
                    }

                    if (cdcPortFound == null)
                    {
                        Console.WriteLine($"CDC device did not appear in time on attempt {retryCount}");
                        if (retryCount < maxRetries)
                        {
                            Console.WriteLine($"[HidService] Will retry in 2 seconds... (Attempt {retryCount + 1}/{maxRetries})");
                            await Task.Delay(2000);
                            continue;
                        }
                        return false;
                    }

                    Console.WriteLine("=== EnterUpgradeMode Complete ===");

                    // ------------------------------------------------------------
                    // 9. Open the CDC port which “kicks” the bootloader into YMODEM RX
                    // ------------------------------------------------------------
                    SerialPort port = new SerialPort(cdcPortFound, 512000, Parity.None, 8, StopBits.One)
                    {
                        DtrEnable = CdcService.HasModemLines(cdcPortFound),
                        RtsEnable = CdcService.HasModemLines(cdcPortFound),
                        ReadTimeout = 2000,
                        WriteTimeout = 2000
                    };

                    // The port is configured 8-N-1 with 2 s timeouts, with DTR and RTS raised only
                    // when CdcService.HasModemLines reports them. The using block disposes it on
                    // every path out, including each continue for a retry.
                    using (port)
                    {
                        // TryOpenPort is given 3 tries, 250 ms apart.
                        if (FirmwareHelpers.TryOpenPort(port, maxRetries: 3, retryDelayMs: 250))
                        {
                            Console.WriteLine("CDC port opened successfully: " + cdcPortFound);

                            // A null App.CdcService counts as a failed update rather than
                            // throwing.
                            bool ok = App.CdcService?.PerformCdcFirmwareUpdateOnPort(port, firmwareImage) ?? false;

                            if (ok)
                            {
                                // clean up the firmware file after success
                                try
                                {
                                    // Failing to delete the file is only logged; the update still
                                    // returns true.
                                    if (File.Exists(filePath))
                                    {
                                        File.Delete(filePath);
                                        Console.WriteLine($"[HidService] Firmware file cleaned up after successful update: {filePath}");
                                    }
                                }
                                catch (Exception cleanupEx)
                                {
                                    Console.WriteLine($"[HidService] Failed to clean up firmware file after successful update: {cleanupEx.Message}");
                                }

                                Console.WriteLine($"[HidService] Firmware update successful on attempt {retryCount}");
                                return true;
                            }
                            else
                            {
                                Console.WriteLine($"[HidService] Firmware update failed on attempt {retryCount}");
                                // On the last attempt neither failure branch continues, so control
                                // leaves the loop and reaches the final false.
                                if (retryCount < maxRetries)
                                {
                                    Console.WriteLine($"[HidService] Will retry in 2 seconds... (Attempt {retryCount + 1}/{maxRetries})");
                                    await Task.Delay(2000);
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine($"Failed to open CDC port: {cdcPortFound} on attempt {retryCount}");
                            if (retryCount < maxRetries)
                            {
                                Console.WriteLine($"[HidService] Will retry in 2 seconds... (Attempt {retryCount + 1}/{maxRetries})");
                                await Task.Delay(2000);
                                continue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This covers anything thrown outside the inner GetFeature block, such as the
                    // file read, the feature-report copy or the serial port setup.
                    Console.WriteLine($"[HidService] Exception during firmware update on attempt {retryCount}: {ex.Message}");
                    if (retryCount < maxRetries)
                    {
                        Console.WriteLine($"[HidService] Will retry in 2 seconds... (Attempt {retryCount + 1}/{maxRetries})");
                        await Task.Delay(2000);
                        continue;
                    }
                }
            }
            
            // Reached only after all three attempts have failed.
            Console.WriteLine($"[HidService] Firmware update failed after {maxRetries} attempts");
            return false;
        }
        #endregion HID

        #region Utilities
        /*
         * Calculates the required checksum for successful communication
         * Takes a byte buffer and a length as arguments
         */
        public static byte CalculateChecksum(byte[] buffer, int length)
        {
            // Adds the first length bytes and returns the two's complement of the low byte, so
            // those bytes plus the checksum sum to 0 mod 256. For example, 0x10 and 0x20 sum to
            // 0x30 and give 0xD0; a low byte of 0 gives 0x100, which casts to 0. A length beyond
            // the buffer throws IndexOutOfRangeException.
            int sum = 0;

            for (int i = 0; i < length; i++)
            {
                sum += buffer[i];
            }

            return (byte)(0x100 - (sum & 0xFF));

        }

        /*
         * Returns the name of the command to be used for logging
         * Takes a HidCommand as an argument
         */
        public static string GetCommandName(HidCommand command)
        {
            // Searches Commands and its public nested types for a public static HidCommand field
            // holding this exact instance; with no match it falls back to the id in hex, e.g. 42
            // gives "0x2A".
            return GetCommandNameRecursive(typeof(Commands), command) ?? $"0x{command.CommandId:X2}";
        }

        private static string GetCommandNameRecursive(Type type, HidCommand target)
        {
            // Search fields directly in this type
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                // The cast to object makes this a reference comparison, so an equal but separately
                // built HidCommand does not match.
                if (field.FieldType == typeof(HidCommand) && field.GetValue(null) == (object)target)
                {
                    var declaringType = field.DeclaringType;
                    // Only the immediate declaring type is prefixed, so a field in Outer.Inner is
                    // named "Inner.Field"; fields declared directly in Commands get their bare
                    // name.
                    if (declaringType != null && declaringType != typeof(Commands))
                        return $"{declaringType.Name}.{field.Name}";
                    return field.Name;
                }
            }

            // Recursively search nested types
            foreach (var nested in type.GetNestedTypes(System.Reflection.BindingFlags.Public))
            {
                var result = GetCommandNameRecursive(nested, target);
                if (result != null)
                    return result;
            }

            return null;
        }
        #endregion

    }
}
