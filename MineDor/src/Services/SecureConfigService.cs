using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace MineDor.Services;

/// <summary>
/// Secure configuration service that manages encrypted storage of sensitive settings
/// </summary>
public static class SecureConfigService
{
    #region Constants & Fields

    private static readonly string ConfigPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "MineDor",
        "secure_config.json"
    );

    private static readonly object _lock = new();
    /// <summary>
    /// Null until first use, then filled from disk once. Every read and write of this field happens
    /// under _lock.
    /// </summary>
    private static Dictionary<string, string> _cachedConfig;

    #endregion

    #region Secure Value Management

    /// <summary>
    /// Get a securely stored configuration value
    /// </summary>
    /// <param name="key">Configuration key</param>
    /// <param name="defaultValue">Default value if key doesn't exist</param>
    /// <returns>Decrypted configuration value</returns>
    public static string GetSecureValue(string key, string defaultValue = "")
    {
        lock (_lock)
        {
            _cachedConfig ??= LoadSecureConfig();

            // Values are kept encrypted both in memory and on disk, and are decrypted only when
            // read.
            if (_cachedConfig.TryGetValue(key, out string encryptedValue))
            {
                return EncryptionService.Decrypt(encryptedValue);
            }

            // Callers rely on the empty-string default to mean the key is missing.
            return defaultValue;
        }
    }

    /// <summary>
    /// Set a securely stored configuration value
    /// </summary>
    /// <param name="key">Configuration key</param>
    /// <param name="value">Value to store (will be encrypted)</param>
    public static void SetSecureValue(string key, string value)
    {
        lock (_lock)
        {
            _cachedConfig ??= LoadSecureConfig();
            
            var encryptedValue = EncryptionService.Encrypt(value);
            _cachedConfig[key] = encryptedValue;
            
            // Every change rewrites the whole file with all entries.
            SaveSecureConfig(_cachedConfig);
        }
    }

    /// <summary>
    /// Remove a securely stored configuration value
    /// </summary>
    /// <param name="key">Configuration key to remove</param>
    public static void RemoveSecureValue(string key)
    {
        lock (_lock)
        {
            _cachedConfig ??= LoadSecureConfig();
            
            // The file is rewritten only when a key was actually removed.
            if (_cachedConfig.Remove(key))
            {
                SaveSecureConfig(_cachedConfig);
            }
        }
    }

    /// <summary>
    /// Check if a secure configuration key exists
    /// </summary>
    /// <param name="key">Configuration key</param>
    /// <returns>True if the key exists</returns>
    public static bool HasSecureValue(string key)
    {
        lock (_lock)
        {
            _cachedConfig ??= LoadSecureConfig();
            return _cachedConfig.ContainsKey(key);
        }
    }

    /// <summary>
    /// Get all secure configuration keys
    /// </summary>
    /// <returns>Array of configuration keys</returns>
    public static string[] GetSecureKeys()
    {
        lock (_lock)
        {
            _cachedConfig ??= LoadSecureConfig();
            var keys = new string[_cachedConfig.Count];
            _cachedConfig.Keys.CopyTo(keys, 0);
            return keys;
        }
    }

    /// <summary>
    /// Clear all secure configuration values
    /// </summary>
    public static void ClearSecureConfig()
    {
        lock (_lock)
        {
            _cachedConfig = new Dictionary<string, string>();
            SaveSecureConfig(_cachedConfig);
        }
    }

    #endregion

    #region Migration Support

    /// <summary>
    /// Export secure configuration to a backup file
    /// </summary>
    /// <param name="filePath">Path to export file</param>
    public static async Task ExportSecureConfigAsync(string filePath)
    {
        string json;
        lock (_lock)
        {
            // The load and the serialization of the stored, still-encrypted values happen under
            // the lock. Only the file write happens outside it.
            _cachedConfig ??= LoadSecureConfig();
            json = JsonSerializer.Serialize(_cachedConfig, new JsonSerializerOptions { WriteIndented = true });
        }

        await File.WriteAllTextAsync(filePath, json);
    }

    /// <summary>
    /// Import secure configuration from a backup file
    /// </summary>
    /// <param name="filePath">Path to import file</param>
    public static async Task ImportSecureConfigAsync(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("Configuration file not found", filePath);
        }

        var json = await File.ReadAllTextAsync(filePath);
        var importedConfig = JsonSerializer.Deserialize<Dictionary<string, string>>(json);

        if (importedConfig != null)
        {
            lock (_lock)
            {
                // Imported entries replace the whole cache as-is. GetSecureValue decrypts them on
                // read, so the file must hold encrypted values in the same form Export writes.
                _cachedConfig = importedConfig;
                SaveSecureConfig(_cachedConfig);
            }
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Load secure configuration from file
    /// </summary>
    private static Dictionary<string, string> LoadSecureConfig()
    {
        try
        {
            // A missing file counts as an empty configuration.
            if (!File.Exists(ConfigPath))
                return new Dictionary<string, string>();

            var json = File.ReadAllText(ConfigPath);
            return JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
        }
        catch (Exception ex)
        {
            // An unreadable or invalid file is treated as empty, and the next save overwrites it.
            App.LoggingService?.LogError("Failed to load secure configuration", ex);
            return new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Save secure configuration to file
    /// </summary>
    private static void SaveSecureConfig(Dictionary<string, string> config)
    {
        try
        {
            var directory = Path.GetDirectoryName(ConfigPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var json = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(ConfigPath, json);
        }
        catch (Exception ex)
        {
            // Write failures are only logged. The in-memory cache keeps the new values even though
            // the disk does not.
            App.LoggingService?.LogError("Failed to save secure configuration", ex);
        }
    }

    #endregion
}
