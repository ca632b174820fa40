/*
 * Loads and saves the user's preferences and keeps one cached copy in memory. Until
 * EncryptedSettingsManager reports that it has migrated, preferences live as indented JSON in
 * settings.json under the application data folder. After that, both Load and Save go through
 * EncryptedSettingsManager. Load fills the cache on its first call and returns that same object
 * afterwards, so a later change to the file is not seen until Save replaces the cache.
 */
using System.IO;
using System.Text.Json;

namespace MineDor.Services
{
    public static class SettingsManager
    {
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "MineDor",
            "settings.json"
        );

        private static Models.UserPreferences? _cached;

        /// <summary>False until the settings were saved once (the first run).</summary>
        public static bool Exists => File.Exists(SettingsPath) || EncryptedSettingsManager.IsMigrated;

        public static Models.UserPreferences Load()
        {
            if (_cached != null) return _cached;

            try
            {
                // Once migrated, the encrypted file is the one store.
                if (EncryptedSettingsManager.IsMigrated)
                    return _cached = EncryptedSettingsManager.Load();
                if (!File.Exists(SettingsPath))
                    return _cached = new Models.UserPreferences();

                var json = File.ReadAllText(SettingsPath);
                return _cached = JsonSerializer.Deserialize<Models.UserPreferences>(json) ?? new Models.UserPreferences();
            }
            catch (Exception)
            {
                // A malformed file, a read error or a failed encrypted load all produce default
                // preferences. That default is cached too, so later Load calls do not retry the
                // disk.
                return _cached = new Models.UserPreferences();
            }
        }

        public static void Save(Models.UserPreferences prefs)
        {
            if (EncryptedSettingsManager.IsMigrated)
            {
                EncryptedSettingsManager.Save(prefs);
                _cached = prefs;
                return;
            }
            var directory = Path.GetDirectoryName(SettingsPath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory!);

            var json = JsonSerializer.Serialize(prefs, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(SettingsPath, json);
            _cached = prefs; // Update cache
        }
    }

}
