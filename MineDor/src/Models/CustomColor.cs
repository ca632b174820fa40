using Avalonia.Media;

namespace MineDor.Models;

/// <summary>
/// The device's CustomRGB bytes (state report 54-59): primary RGB then secondary RGB.
/// </summary>
public class CustomColor
{
    public CustomColor() : this(new byte[6]) { }

    public CustomColor(byte[] rgb)
    {
        Primary = Color.FromRgb(rgb[0], rgb[1], rgb[2]);
        Secondary = Color.FromRgb(rgb[3], rgb[4], rgb[5]);
    }

    public Color Primary { get; }
    public Color Secondary { get; }

    /// <summary>All six bytes zero: the device's default colours (SendDefaultCommand).</summary>
    public bool IsDefaultState() => Primary == Color.FromRgb(0, 0, 0) && Secondary == Color.FromRgb(0, 0, 0);
}
