/*
 * Per-device settings stored with LiteDB and keyed by MAC address through BsonId.
 */
using Avalonia.Media;
using LiteDB;


namespace MineDor.Models;

public class DevicePreferences
{
    [BsonId]
    public string MacAddress { get; set; } = string.Empty;
    public string? Nickname { get; set; }
    public Color PrimaryColor { get; set; }
    public Color SecondaryColor { get; set; }
    public DateTime LastUpdated { get; set; }
}
