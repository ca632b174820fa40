/*
 * Stores per-device colour and nickname preferences in a LiteDB file, in a "preferences"
 * collection keyed by MAC address. The constructor resolves the file path, creates its folder and
 * opens the database, which stays open until Dispose. Both save methods upsert, so saving a MAC
 * that already has a record replaces it. Reads, existence checks and deletes look up the same MAC.
 * A null or empty MAC makes each MAC-based method do nothing, returning null or false where a
 * result is expected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Media;
using MineDor.Models;
using LiteDB;

namespace MineDor.Services;

public class DevicePreferenceService : IDisposable
{
    private readonly LiteDatabase _db;
    private readonly ILiteCollection<DevicePreferences> _collection;

    public DevicePreferenceService(string dbPath = "device_preferences.db")
    {
        try
        {
            // A relative name, or a blank one, resolves under the user's ApplicationData\MineDor
            // folder.
            var resolvedDbPath = ResolveDbPath(dbPath);
            var dir = Path.GetDirectoryName(resolvedDbPath);
            if (!string.IsNullOrWhiteSpace(dir))
            {
                // CreateDirectory does nothing when the folder already exists, so no separate
                // existence check is needed.
                Directory.CreateDirectory(dir);
            }

            // Use shared connection mode to allow App Data migrations while app is running.
            var connectionString = $"Filename={resolvedDbPath}; Connection=shared";
            _db = new LiteDatabase(connectionString);
            _collection = _db.GetCollection<DevicePreferences>("preferences");
        }
        catch (Exception)
        {
            // Rethrows unchanged, so a failure to open the file reaches the caller and no
            // half-built service is returned.
            throw;
        }
    }

    public void SavePreferences(string macAddress, Color primary, Color secondary, string? nickname = null)
    {
        if (string.IsNullOrEmpty(macAddress)) return;

        try
        {
            // LastUpdated is always stamped with the current UTC time here, while the other
            // overload stores whatever the passed object carries.
            var prefs = new DevicePreferences
            {
                MacAddress = macAddress,
                Nickname = nickname,
                PrimaryColor = primary,
                SecondaryColor = secondary,
                LastUpdated = DateTime.UtcNow
            };

            _collection.Upsert(prefs);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public void SavePreferences(DevicePreferences preferences)
    {
        // A null object throws, but a missing MAC returns silently, matching the other overload.
        if (preferences == null)
            throw new ArgumentNullException(nameof(preferences));
        
        if (string.IsNullOrEmpty(preferences.MacAddress)) return;

        try
        {
            _collection.Upsert(preferences);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public DevicePreferences? GetPreferences(string macAddress)
    {
        if (string.IsNullOrEmpty(macAddress)) return null;
        
        // FindById looks the MAC up as the document id; null means no record was found.
        return _collection.FindById(macAddress);
    }

    public bool HasPreferences(string macAddress)
    {
        if (string.IsNullOrEmpty(macAddress)) 
            return false;
            
        // Unlike the other methods, any database error is caught and reported as false, so a
        // failure looks the same as a missing record.
        try
        {
            // Use indexed query for faster lookup instead of loading all preferences
            var exists = _collection.Exists(x => x.MacAddress == macAddress);
            return exists;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void DeletePreferences(string macAddress)
    {
        if (string.IsNullOrEmpty(macAddress)) return;
        try
        {
            // Deleting a MAC with no record does not throw.
            _collection.Delete(macAddress);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Gets all preferences stored in the database
    /// </summary>
    /// <returns>Enumerable of all DevicePreferences</returns>
    public IEnumerable<DevicePreferences> GetAllPreferences()
    {
        return _collection.FindAll();
    }

    private static string ResolveDbPath(string dbPath)
    {
        // If caller passed a fully qualified path, respect it.
        if (!string.IsNullOrWhiteSpace(dbPath) && Path.IsPathRooted(dbPath))
        {
            return dbPath;
        }

        var basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MineDor");
        // For example, "prefs.db" becomes ApplicationData\MineDor\prefs.db.
        var fileName = string.IsNullOrWhiteSpace(dbPath) ? "device_preferences.db" : dbPath;
        return Path.Combine(basePath, fileName);
    }

    public void Dispose()
    {
        _db?.Dispose();
    }
}
