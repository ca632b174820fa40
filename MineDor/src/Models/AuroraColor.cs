/*
 * Holds one named color choice with a description and a 60×60 preview bitmap. The constructor
 * paints that preview as a diagonal blend from the primary color to the secondary color. The
 * preview is built from the two colors alone; ImagePath is only stored.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace MineDor.Models;

public class AuroraColor
{
    public string Name { get; set; }
    public string ImagePath { get; set; }
    public Bitmap ImageBitmap { get; set; }
    public string Description { get; set; }

    public Color PrimaryColor { get; set; }
    public Color SecondaryColor { get; set; }

    public AuroraColor(string name, string imagePath, string description, Color primaryColor, Color secondaryColor)
    {
        Name = name;
        ImagePath = imagePath;
        Description = description;
        PrimaryColor = primaryColor;
        SecondaryColor = secondaryColor;
        ImageBitmap = CreateColorPreviewBitmap(PrimaryColor, SecondaryColor);
    }

    private static WriteableBitmap CreateColorPreviewBitmap(Color primary, Color secondary)
    {
        int width = 60;
        int height = 60;

        var bitmap = new WriteableBitmap(
            new PixelSize(width, height),
            new Avalonia.Vector(96, 96),
            PixelFormat.Bgra8888);

        using (var fb = bitmap.Lock())
        {
            unsafe
            {
                var ptr = (uint*)fb.Address;
                int stride = fb.RowBytes / 4; // stride is in 4-byte pixels

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Linear blend factor based on distance from top-left
                        float t = (x + y) / (float)(width + height);

                        // With t = (x + y) / 120, the top-left pixel is pure primary (t = 0). The
                        // bottom-right pixel (59, 59) gets t = 118/120, about 0.98, so it stops
                        // just short of pure secondary. The byte cast truncates each channel.
                        byte r = (byte)(primary.R * (1 - t) + secondary.R * t);
                        byte g = (byte)(primary.G * (1 - t) + secondary.G * t);
                        byte b = (byte)(primary.B * (1 - t) + secondary.B * t);

                        var color = Color.FromRgb(r, g, b);
                        // The value is packed as alpha, red, green, blue from high to low bits. On
                        // a little-endian machine the bytes then lie in memory as B, G, R, A, the
                        // order Bgra8888 expects.
                        uint rgba = (uint)(color.A << 24 | color.R << 16 | color.G << 8 | color.B);
                        ptr[y * stride + x] = rgba;
                    }
                }
            }
        }

        return bitmap;
    }

}
