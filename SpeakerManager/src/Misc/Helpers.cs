/*
 * Small helpers the views and view models call: text filters for input boxes, IPv4 text and bytes,
 * name checks, the in-app clipboard, file picker types, the preset grid's columns and the knob's
 * value scale.
 */
using System.Net;
using Avalonia.Platform.Storage;

namespace SpeakerManager.Misc
{
    public static class StringHelper
    {
        public static bool IsAllAscii(this string text) => text != null && text.All(c => c < 128);

        public static string RemoveNonAsciiCharacters(this string text) => new string(text.Where(c => c < 128).ToArray());

        public static bool IsAllNumber(this string text) => text != null && text.All(char.IsAsciiDigit);

        public static string RemoveNonNumberCharacters(this string text) => new string(text.Where(char.IsAsciiDigit).ToArray());

        /// <summary>Digits, one leading minus sign and one decimal point.</summary>
        public static bool IsAllMathChar(this string text) => text != null && RemoveNonMathCharacters(text) == text;

        public static string RemoveNonMathCharacters(this string text)
        {
            var kept = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (char.IsAsciiDigit(c) || (c == '-' && kept.Length == 0) || (c == '.' && !kept.ToString().Contains('.')))
                    kept.Append(c);
            }
            return kept.ToString();
        }
    }

    public static class NetHelper
    {
        public static bool IsValidIP(string ip) =>
            ip != null && ip.Split('.').Length == 4 && IPAddress.TryParse(ip, out var address)
            && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;

        public static string IPBytesToString(byte[] ip) => ip == null ? "" : string.Join(".", ip.Take(4));

        public static void StringCopyToIPBytes(string ip, byte[] target) =>
            IPAddress.Parse(ip).GetAddressBytes().CopyTo(target, 0);

        public static bool AreInSameSubnet(string ip1, string ip2, string mask)
        {
            var a = IPAddress.Parse(ip1).GetAddressBytes();
            var b = IPAddress.Parse(ip2).GetAddressBytes();
            var m = IPAddress.Parse(mask).GetAddressBytes();
            for (int i = 0; i < 4; i++)
            {
                if ((a[i] & m[i]) != (b[i] & m[i]))
                    return false;
            }
            return true;
        }
    }

    public static class VerificationHelper
    {
        /// <summary>A name is non-blank ASCII shorter than maxLength bytes (the device's name fields).</summary>
        public static bool IsValidName(string name, int maxLength = 64) =>
            !string.IsNullOrWhiteSpace(name) && name.IsAllAscii() && name.Length < maxLength;
    }

    /// <summary>The app's own clipboard for channels, modules and text.</summary>
    public static class AppClipboard
    {
        private static object _data;

        public static void SetData(object data) => _data = data;

        public static object GetData() => _data;
    }

    public static class AppFilePickerFileTypes
    {
        public static FilePickerFileType PresetFile { get; } = new("Preset File") { Patterns = new[] { "*.preset" } };

        public static FilePickerFileType OtaFile { get; } = new("Firmware File") { Patterns = new[] { "*.bin" } };
    }

    /// <summary>Column order of the preset grid (DisplayIndex), its hidden select column first.</summary>
    public enum PresetDataColumns
    {
        Select, ID, PresetName, Input, Mixer, Output, Description
    }

    public static class ValueConverter
    {
        /// <summary>Position of a value on the knob's scale: logarithmic when unusual (frequency knobs).</summary>
        public static float RelativeValue(float value, bool unusual) =>
            unusual ? (float)Math.Log10(Math.Max(value, 1e-6f)) : value;
    }
}
