/*
 * Backs an encryption settings screen: every field becomes an observable property bound by the
 * view, and every `[RelayCommand]` method becomes a command the view can invoke. Stored values are
 * read in through `LoadCurrentSettings` and written out through `SaveSettings`.
 * `SecureAppSettings` holds the API and Sentry values, and `SecureConfigService` holds the four
 * encryption toggles as strings. `UpdateEncryptionStatus` fills the four status properties by
 * sending a sample string through `EncryptionService` and back, so it is run again after actions
 * that change keys or stored data. File-based commands get their picker from the main window's
 * `TopLevel` and do nothing when no top level or no file is returned.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MineDor.Services;
using Avalonia.Platform.Storage;

namespace MineDor.ViewModels
{
    public partial class EncryptionSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The toolkit generates a public `ApiKey` property with change notification from this
        /// field, and every `[ObservableProperty]` field below works the same way; `ApiUrl` and
        /// `SentryDsn` follow this pattern and are all loaded from `SecureAppSettings`.
        /// </summary>
        [ObservableProperty]
        private string _apiKey = string.Empty;

        [ObservableProperty]
        private string _apiUrl = string.Empty;

        [ObservableProperty]
        private string _sentryDsn = string.Empty;

        /// <summary>
        /// Filled by `LoadCurrentSettings` from `SecureAppSettings.SentryEnabled`; `SaveSettings`
        /// passes only the key, DSN and URL to `UpdateSecureConfiguration`.
        /// </summary>
        [ObservableProperty]
        private bool _sentryEnabled;

        /// <summary>
        /// The four toggles start as true, which matches the "true" default `LoadCurrentSettings`
        /// passes when a key has no stored value.
        /// </summary>
        [ObservableProperty]
        private bool _enableSensitiveDataEncryption = true;

        [ObservableProperty]
        private bool _encryptLogFiles = true;

        [ObservableProperty]
        private bool _encryptUserPreferences = true;

        [ObservableProperty]
        private bool _useWindowsCredentialManager = true;

        /// <summary>
        /// Shared input for both test commands: plain text for `TestEncrypt`, ciphertext for
        /// `TestDecrypt`.
        /// </summary>
        [ObservableProperty]
        private string _testData = string.Empty;

        [ObservableProperty]
        private string _testResult = string.Empty;

        /// <summary>
        /// These four status properties are always assigned together by `UpdateEncryptionStatus`,
        /// which the constructor calls, so the values written here are replaced before construction
        /// ends.
        /// </summary>
        [ObservableProperty]
        private string _encryptionStatusText = "Unknown";

        [ObservableProperty]
        private string _encryptionStatusColor = "Gray";

        [ObservableProperty]
        private string _encryptionStatusDescription = "Checking encryption status...";

        [ObservableProperty]
        private string _keyStatus = "Unknown";

        /// <summary>
        /// Settings are loaded before the status check so both run against storage as it currently
        /// is.
        /// </summary>
        public EncryptionSettingsViewModel()
        {
            LoadCurrentSettings();
            UpdateEncryptionStatus();
        }

        /// <summary>
        /// Steps run in order and the first exception jumps to the catch, so a failure in a later
        /// write leaves the earlier writes in place and skips the migration and the status refresh.
        /// `bool.ToString()` stores "True"/"False", and `bool.Parse` in `LoadCurrentSettings`
        /// accepts these case-insensitively.
        /// </summary>
        [RelayCommand]
        private async Task SaveSettings()
        {
            try
            {
                // Save secure configuration
                SecureAppSettings.UpdateSecureConfiguration(ApiKey, SentryDsn, ApiUrl);
                
                // Save encryption settings using SecureConfigService
                SecureConfigService.SetSecureValue("EnableSensitiveDataEncryption", EnableSensitiveDataEncryption.ToString());
                SecureConfigService.SetSecureValue("EncryptLogFiles", EncryptLogFiles.ToString());
                SecureConfigService.SetSecureValue("EncryptUserPreferences", EncryptUserPreferences.ToString());
                SecureConfigService.SetSecureValue("UseWindowsCredentialManager", UseWindowsCredentialManager.ToString());

                // Migrate to encrypted settings if needed
                if (EncryptUserPreferences)
                {
                    // Migration runs only when the preferences toggle is on; turning it off stores
                    // the flag but triggers no reverse step here.
                    EncryptedSettingsManager.MigrateToEncrypted();
                }

                await ShowMessageAsync("Settings saved successfully!", "Success");
                // The status is refreshed only after the success message has been awaited.
                UpdateEncryptionStatus();
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to save settings: {ex.Message}", "Error");
            }
        }

        [RelayCommand]
        private async Task ResetToDefaults()
        {
            try
            {
                // The work runs only if the user confirms. Only `SecureAppSettings` is cleared, so
                // the reload that follows still reads the four toggles from whatever
                // `SecureConfigService` holds.
                if (await ShowConfirmationAsync("Are you sure you want to reset all settings to defaults? This will clear all encrypted data.", "Reset to Defaults"))
                {
                    SecureAppSettings.ClearSecureConfiguration();
                    LoadCurrentSettings();
                    UpdateEncryptionStatus();
                    await ShowMessageAsync("Settings reset to defaults", "Success");
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to reset settings: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Discards unsaved edits by overwriting every bound field from storage; the status
        /// properties are left as they are.
        /// </summary>
        [RelayCommand]
        private void Cancel()
        {
            // Reload settings from storage without saving
            LoadCurrentSettings();
        }

        [RelayCommand]
        private async Task GenerateNewKey()
        {
            try
            {
                // Opens the key writable (second argument true); `OpenSubKey` returns null when
                // the key does not exist, and the `?.` then skips the delete while the message is
                // still shown.
                using (var result = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\MineDor\Encryption", true))
                {
                    // Passing false as the second argument means a missing "MasterKey" value is
                    // ignored instead of throwing.
                    result?.DeleteValue("MasterKey", false); // Force regeneration on next start
                    
                    await ShowMessageAsync("New encryption key will be generated on next application restart.", "Key Generated");
                    UpdateEncryptionStatus();
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to generate new key: {ex.Message}", "Error");
            }
        }

        [RelayCommand]
        private async Task ExportKey()
        {
            try
            {
                // The storage provider comes from the main window's top level; if that is null the
                // command ends silently with no message.
                var window = App.GetMainWindow();
                var topLevel = TopLevel.GetTopLevel(window);
                if (topLevel != null)
                {
                    var storageProvider = topLevel.StorageProvider;
                    var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                    {
                        Title = "Export Encryption Key",
                        DefaultExtension = "key",
                        FileTypeChoices = new[]
                        {
                            new FilePickerFileType("Encryption Key Files") { Patterns = new[] { "*.key" } },
                            new FilePickerFileType("All Files") { Patterns = new[] { "*.*" } }
                        }
                    });

                    // A null file means the save dialog was dismissed, so nothing is written.
                    if (file != null)
                    {
                        var content = $"Encryption Key Export\nGenerated: {DateTime.Now}\nApplication: MineDor\n\nNote: This is a placeholder. In a production environment, the actual encryption key would be exported here.";
                        await System.IO.File.WriteAllTextAsync(file.Path.LocalPath, content);
                        await ShowMessageAsync("Key export completed", "Success");
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to export key: {ex.Message}", "Error");
            }
        }

        [RelayCommand]
        private async Task ImportKey()
        {
            try
            {
                var window = App.GetMainWindow();
                var topLevel = TopLevel.GetTopLevel(window);
                if (topLevel != null)
                {
                    var storageProvider = topLevel.StorageProvider;
                    var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                    {
                        Title = "Import Encryption Key",
                        FileTypeFilter = new[]
                        {
                            new FilePickerFileType("Encryption Key Files") { Patterns = new[] { "*.key" } },
                            new FilePickerFileType("All Files") { Patterns = new[] { "*.*" } }
                        }
                    });

                    // The open picker can return an empty list when dismissed, so both null and
                    // zero are checked before reading the first entry.
                    if (files != null && files.Count > 0)
                    {
                        var content = await System.IO.File.ReadAllTextAsync(files[0].Path.LocalPath);
                        await ShowMessageAsync("Key import completed (placeholder)", "Success");
                        UpdateEncryptionStatus();
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to import key: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Same picker pattern as `ExportKey`, but writing is handed to
        /// `SecureAppSettings.ExportSecureConfigurationAsync` with the local path of the chosen
        /// file.
        /// </summary>
        [RelayCommand]
        private async Task ExportConfig()
        {
            try
            {
                var window = App.GetMainWindow();
                var topLevel = TopLevel.GetTopLevel(window);
                if (topLevel != null)
                {
                    var storageProvider = topLevel.StorageProvider;
                    var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                    {
                        Title = "Export Secure Configuration",
                        DefaultExtension = "json",
                        FileTypeChoices = new[]
                        {
                            new FilePickerFileType("JSON Files") { Patterns = new[] { "*.json" } },
                            new FilePickerFileType("All Files") { Patterns = new[] { "*.*" } }
                        }
                    });

                    if (file != null)
                    {
                        // `LocalPath` turns the picker's URI into a file system path for the
                        // export call.
                        await SecureAppSettings.ExportSecureConfigurationAsync(file.Path.LocalPath);
                        await ShowMessageAsync("Configuration exported successfully", "Success");
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to export configuration: {ex.Message}", "Error");
            }
        }

        [RelayCommand]
        private async Task ImportConfig()
        {
            try
            {
                var window = App.GetMainWindow();
                var topLevel = TopLevel.GetTopLevel(window);
                if (topLevel != null)
                {
                    var storageProvider = topLevel.StorageProvider;
                    var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                    {
                        Title = "Import Secure Configuration",
                        FileTypeFilter = new[]
                        {
                            new FilePickerFileType("JSON Files") { Patterns = new[] { "*.json" } },
                            new FilePickerFileType("All Files") { Patterns = new[] { "*.*" } }
                        }
                    });

                    if (files != null && files.Count > 0)
                    {
                        await SecureAppSettings.ImportSecureConfigurationAsync(files[0].Path.LocalPath);
                        // Reloading after the import pushes the imported values into the bound
                        // fields; the encryption status is not re-checked on this path.
                        LoadCurrentSettings();
                        await ShowMessageAsync("Configuration imported successfully", "Success");
                    }
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to import configuration: {ex.Message}", "Error");
            }
        }

        [RelayCommand]
        private async Task ClearAllData()
        {
            try
            {
                // Unlike `ResetToDefaults`, this clears both stores, so the reload falls back to
                // empty strings and the "true" defaults for all toggles.
                if (await ShowConfirmationAsync("Are you sure you want to clear ALL encrypted data? This action cannot be undone and will require complete reconfiguration.", "Clear All Data"))
                {
                    SecureAppSettings.ClearSecureConfiguration();
                    SecureConfigService.ClearSecureConfig();
                    LoadCurrentSettings();
                    UpdateEncryptionStatus();
                    await ShowMessageAsync("All encrypted data cleared", "Success");
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to clear data: {ex.Message}", "Error");
            }
        }

        [RelayCommand]
        private void TestEncrypt()
        {
            try
            {
                // Null or empty input sets a prompt message and returns before any encryption
                // call.
                if (string.IsNullOrEmpty(TestData))
                {
                    TestResult = "Please enter some test data first.";
                    return;
                }

                // The result shows the ciphertext after an "Encrypted: " prefix; only the part
                // after that prefix can be pasted back for `TestDecrypt`.
                var encrypted = EncryptionService.Encrypt(TestData);
                TestResult = $"Encrypted: {encrypted}";
            }
            catch (Exception ex)
            {
                TestResult = $"Encryption failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Any exception from `EncryptionService.Decrypt` is shown in `TestResult` instead of a
        /// dialog, so input that is not valid ciphertext only changes the result text.
        /// </summary>
        [RelayCommand]
        private void TestDecrypt()
        {
            try
            {
                if (string.IsNullOrEmpty(TestData))
                {
                    TestResult = "Please enter some encrypted data first.";
                    return;
                }

                var decrypted = EncryptionService.Decrypt(TestData);
                TestResult = $"Decrypted: {decrypted}";
            }
            catch (Exception ex)
            {
                TestResult = $"Decryption failed: {ex.Message}";
            }
        }

        /// <summary>
        /// Empties both test fields; the stored settings and status are not touched.
        /// </summary>
        [RelayCommand]
        private void ClearTestData()
        {
            TestData = string.Empty;
            TestResult = string.Empty;
        }

        /// <summary>
        /// Missing secure values become empty strings so the bound text boxes never get null. The
        /// four toggles are parsed with `bool.Parse`, so a stored value other than "true"/"false"
        /// (any case) throws `FormatException`. Because one try block wraps everything, that leaves
        /// this and every later field at its previous value, and the error is only logged.
        /// </summary>
        private void LoadCurrentSettings()
        {
            try
            {
                // Load secure configuration
                ApiKey = SecureAppSettings.SolraliaApiKey ?? string.Empty;
                ApiUrl = SecureAppSettings.SolraliaApiUrl ?? string.Empty;
                SentryDsn = SecureAppSettings.SentryDsn ?? string.Empty;
                SentryEnabled = SecureAppSettings.SentryEnabled;

                // Load encryption settings
                EnableSensitiveDataEncryption = bool.Parse(SecureConfigService.GetSecureValue("EnableSensitiveDataEncryption", "true"));
                EncryptLogFiles = bool.Parse(SecureConfigService.GetSecureValue("EncryptLogFiles", "true"));
                EncryptUserPreferences = bool.Parse(SecureConfigService.GetSecureValue("EncryptUserPreferences", "true"));
                UseWindowsCredentialManager = bool.Parse(SecureConfigService.GetSecureValue("UseWindowsCredentialManager", "true"));
            }
            catch (Exception ex)
            {
                // `?.` skips logging when `App.LoggingService` is null, so a load failure can pass
                // without any record.
                App.LoggingService?.LogError("Failed to load current settings", ex);
            }
        }

        /// <summary>
        /// Encrypts "test", decrypts the result, and compares: equal text sets Active/Green/Valid.
        /// A decrypt that returns different text sets Error/Red/Invalid. An exception from either
        /// call sets Error/Red with the exception message and a key status of "Error".
        /// </summary>
        private void UpdateEncryptionStatus()
        {
            try
            {
                // Test encryption to verify it's working
                var testValue = "test";
                var encrypted = EncryptionService.Encrypt(testValue);
                var decrypted = EncryptionService.Decrypt(encrypted);

                if (testValue == decrypted)
                {
                    EncryptionStatusText = "Active";
                    EncryptionStatusColor = "Green";
                    EncryptionStatusDescription = "Encryption is working correctly. Your sensitive data is protected.";
                    KeyStatus = "Valid";
                }
                else
                {
                    EncryptionStatusText = "Error";
                    EncryptionStatusColor = "Red";
                    EncryptionStatusDescription = "Encryption is not working correctly. Please check your configuration.";
                    KeyStatus = "Invalid";
                }
            }
            catch (Exception ex)
            {
                // The catch sets all four status properties, like both branches above, so none of
                // them keeps a value from an earlier check.
                EncryptionStatusText = "Error";
                EncryptionStatusColor = "Red";
                EncryptionStatusDescription = $"Encryption error: {ex.Message}";
                KeyStatus = "Error";
            }
        }
    }
}
