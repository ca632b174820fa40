// Stand-in for the Windows screen that MineDor's Screen React captures with GDI (BitBlt / CopyFromScreen):
// the screen is the image file that the MINEDOR_SCREEN_IMAGE setting names, pixel for pixel from its
// top-left corner. Rewriting the file changes what is on the "screen".
using SkiaSharp;

namespace MineDor.Desktop;

public static class ImageScreen
{
    public const string Setting = "MINEDOR_SCREEN_IMAGE";

    private static readonly object Lock = new();
    private static (string Path, DateTime Written, SKBitmap Image)? _screen;

    /// <summary>
    /// The width×height rectangle at (x, y) as 24-bit rows of B, G, R bytes (stride width×3), as GDI
    /// hands them; pixels beyond the image are black. Throws when no image is set or it can't be read.
    /// </summary>
    public static byte[] CaptureBgr24(int x, int y, int width, int height)
    {
        var image = Screen();
        var pixels = new byte[width * height * 3];
        for (int row = 0; row < height; row++)
        for (int col = 0; col < width; col++)
        {
            int px = x + col, py = y + row;
            if (px < 0 || py < 0 || px >= image.Width || py >= image.Height) continue;
            var c = image.GetPixel(px, py);
            int i = (row * width + col) * 3;
            (pixels[i], pixels[i + 1], pixels[i + 2]) = (c.Blue, c.Green, c.Red);
        }
        return pixels;
    }

    private static SKBitmap Screen()
    {
        var path = Environment.GetEnvironmentVariable(Setting);
        if (string.IsNullOrEmpty(path)) throw new InvalidOperationException($"No screen: {Setting} names no image");
        lock (Lock)
        {
            var written = File.GetLastWriteTimeUtc(path);
            if (_screen is not { } s || s.Path != path || s.Written != written)
                _screen = (path, written, SKBitmap.Decode(path) ?? throw new InvalidDataException($"Not an image: {path}"));
            return _screen.Value.Image;
        }
    }
}
