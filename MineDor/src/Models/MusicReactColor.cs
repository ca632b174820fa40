/*
 * Named color choice whose two colors come from one 12-character hex string. The first six
 * characters give the primary color and the last six give the secondary color.
 */
using Avalonia.Media;

namespace MineDor.Models;

public class MusicReactColor
{
    public string Name { get; set; }
    public string ImagePath { get; set; }
    public string CombinedHex { get; set; }

    public Color PrimaryColor { get; set; }
    public Color SecondaryColor { get; set; }

    public MusicReactColor(string name, string imagePath, string combinedHex)
    {
        Name = name;
        ImagePath = imagePath;
        CombinedHex = combinedHex;

        // Parse 12-char hex string into two colors
        if (combinedHex.Length == 12)
        {
            string first = combinedHex.Substring(0, 6);
            string second = combinedHex.Substring(6, 6);
            PrimaryColor = ParseHexToColor(first);
            SecondaryColor = ParseHexToColor(second);
        }
        else
        {
            // A string of any other length, including an empty one, leaves both colors black
            // instead of throwing.
            PrimaryColor = Colors.Black;
            SecondaryColor = Colors.Black;
        }
    }

    private static Avalonia.Media.Color ParseHexToColor(string hex)
    {
        if (hex.Length == 6)
        {
            // Each pair of hex digits is one channel, so "FF8000" gives red 255, green 128 and
            // blue 0. A non-hex character makes Convert.ToByte throw a FormatException.
            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
            byte b = Convert.ToByte(hex.Substring(4, 2), 16);
            return Avalonia.Media.Color.FromRgb(r, g, b);
        }
        return Avalonia.Media.Colors.Black;
    }
}
