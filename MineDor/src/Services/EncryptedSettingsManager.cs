/*
 * Loads and saves the user's preferences as JSON, either in a plain file or in a second file whose
 * whole text goes through EncryptionService, all under one static lock. The first Load fills an
 * in-memory cache that later Loads return without touching disk, whatever flag they pass; Save
 * replaces the cache only after its write succeeds. MigrateToEncrypted turns a plain-only setup
 * into an encrypted one and renames the plain file to a backup. Export and import go through Load
 * and Save, so they read and update the same cache.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using MineDor.Models;

namespace MineDor.Services
{
    public static class EncryptedSettingsManager
    {
        /// <summary>
        /// Both files sit in one AppData folder; Save creates it from SettingsPath's directory,
        /// which also covers EncryptedSettingsPath.
        /// </summary>
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "MineDor",
            "settings.json");
        
        private static readonly string EncryptedSettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "MineDor",
            "encrypted_settings.json");
        
        /// <summary>
        /// Null until the first Load or Save, and never cleared in this class, so later edits to
        /// the files on disk are not seen.
        /// </summary>
        private static UserPreferences? _cached;

        /// <summary>True once the settings were migrated to the encrypted file.</summary>
        public static bool IsMigrated => File.Exists(EncryptedSettingsPath);
        private static readonly object _lock = new();

        /// <summary>
        /// Lookup order is the encrypted file (only when useEncryption is true and it exists), then
        /// the plain file, then defaults. A read, decrypt or JSON failure is logged and defaults
        /// are cached, so a damaged file gives defaults for the rest of the run instead of an
        /// exception.
        /// </summary>
        public static UserPreferences Load(bool useEncryption = true)
        {
            lock (_lock)
            {
                if (_cached != null)
                    return _cached;

                try
                {
                    if (useEncryption && File.Exists(EncryptedSettingsPath))
                    {
                        _cached = LoadEncryptedSettings();
                    }
                    else if (File.Exists(SettingsPath))
                    {
                        _cached = LoadPlainSettings();
                    }
                    else
                    {
                        _cached = new UserPreferences();
                    }
                }
                catch (Exception ex)
                {
                    App.LoggingService?.LogError("Failed to load settings", ex);
                    _cached = new UserPreferences();
                }

                return _cached;
            }
        }

        /// <summary>
        /// Unlike Load, failures are logged and rethrown, and the cache keeps its previous value.
        /// An encrypted save writes only the encrypted file and leaves any plain file as it was.
        /// </summary>
        public static void Save(UserPreferences prefs, bool useEncryption = true)
        {
            lock (_lock)
            {
                try
                {
                    var dir = Path.GetDirectoryName(SettingsPath);
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    if (useEncryption)
                    {
                        SaveEncryptedSettings(prefs);
                    }
                    else
                    {
                        SavePlainSettings(prefs);
                    }

                    _cached = prefs;
                }
                catch (Exception ex)
                {
                    App.LoggingService?.LogError("Failed to save settings", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Acts only when a plain file exists and no encrypted one does, so a second call does
        /// nothing. The encrypted copy is written before the rename. If the .backup file already
        /// exists, File.Move throws, the error is logged, and both files remain. The cache is not
        /// touched.
        /// </summary>
        public static void MigrateToEncrypted()
        {
            lock (_lock)
            {
                try
                {
                    if (File.Exists(SettingsPath) && !File.Exists(EncryptedSettingsPath))
                    {
                        var plainSettings = LoadPlainSettings();
                        SaveEncryptedSettings(plainSettings);
                        
                        // Backup old settings
                        var backupPath = SettingsPath + ".backup";
                        File.Move(SettingsPath, backupPath);
                        
                        App.LoggingService?.LogInfo("Settings migrated to encrypted format");
                    }
                }
                catch (Exception ex)
                {
                    App.LoggingService?.LogError("Failed to migrate settings to encrypted format", ex);
                }
            }
        }

        /// <summary>
        /// Serializes whatever Load returns, which is the cached copy once one exists; the flag
        /// then only decides whether the text is passed through Encrypt.
        /// </summary>
        public static async Task ExportSettingsAsync(string filePath, bool useEncryption = true)
        {
            var prefs = Load(useEncryption);
            var json = JsonSerializer.Serialize(prefs, new JsonSerializerOptions { WriteIndented = true });
            
            if (useEncryption)
            {
                var encryptedJson = EncryptionService.Encrypt(json);
                await File.WriteAllTextAsync(filePath, encryptedJson);
            }
            else
            {
                await File.WriteAllTextAsync(filePath, json);
            }
        }

        /// <summary>
        /// isEncrypted controls only decryption of the input. The result is always saved with
        /// Save's default useEncryption of true, and a file whose JSON is the literal null is
        /// ignored.
        /// </summary>
        public static async Task ImportSettingsAsync(string filePath, bool isEncrypted = true)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("Settings file not found", filePath);

            var content = await File.ReadAllTextAsync(filePath);
            
            if (isEncrypted)
            {
                content = EncryptionService.Decrypt(content);
            }

            var prefs = JsonSerializer.Deserialize<UserPreferences>(content);
            if (prefs != null)
            {
                Save(prefs);
            }
        }

        private static UserPreferences LoadPlainSettings()
        {
            var json = File.ReadAllText(SettingsPath);
            // Deserialize returns null for a literal null document; defaults replace it here and
            // in LoadEncryptedSettings.
            return JsonSerializer.Deserialize<UserPreferences>(json) ?? new UserPreferences();
        }

        private static UserPreferences LoadEncryptedSettings()
        {
            var encryptedJson = File.ReadAllText(EncryptedSettingsPath);
            var decryptedJson = EncryptionService.Decrypt(encryptedJson);
            return JsonSerializer.Deserialize<UserPreferences>(decryptedJson) ?? new UserPreferences();
        }

        private static void SavePlainSettings(UserPreferences prefs)
        {
            var json = JsonSerializer.Serialize(prefs, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(SettingsPath, json);
        }

        private static void SaveEncryptedSettings(UserPreferences prefs)
        {
            var json = JsonSerializer.Serialize(prefs, new JsonSerializerOptions { WriteIndented = true });
            var encryptedJson = EncryptionService.Encrypt(json);
            File.WriteAllText(EncryptedSettingsPath, encryptedJson);
        }
    }
}
