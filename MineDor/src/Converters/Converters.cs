using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace MineDor.Converters;

/// <summary>Base of the one-way converters below.</summary>
public abstract class OneWayConverter : IValueConverter
{
    public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>True gives the parameter's thickness (2 when none), false none.</summary>
public class BoolToThicknessConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Thickness.Parse(parameter?.ToString() ?? "2") : new Thickness(0);
}

/// <summary>True gives the accent (the parameter's colour when given), false transparent.</summary>
public class BoolToBrushConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        new SolidColorBrush(value is true ? Color.Parse(parameter?.ToString() ?? "#FF8500") : Colors.Transparent);
}

/// <summary>An orange border when the bound value equals the parameter (the item's own value).</summary>
public class SelectionBorderBrushConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        new SolidColorBrush(Equals(value?.ToString(), parameter?.ToString()) ? Color.FromRgb(255, 133, 0) : Colors.Transparent);
}

/// <summary>True when the bound value, as text, equals the parameter.</summary>
public class IsEqualConverter : OneWayConverter
{
    public static readonly IsEqualConverter Instance = new();
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Equals(value?.ToString(), parameter?.ToString());
}

/// <summary>Parameter 'A|B': true gives A, false gives B.</summary>
public class BoolToTextConverter : OneWayConverter
{
    public static readonly BoolToTextConverter Instance = new();
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var parts = (parameter?.ToString() ?? "True|False").Split('|');
        return value is true ? parts[0] : parts.ElementAtOrDefault(1) ?? "";
    }
}

/// <summary>The Aurora toggle: true is Cool, false is Warm.</summary>
public class AuroraModeToggleConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Cool" : "Warm";
}

/// <summary>An avares:// image path to a bitmap.</summary>
public class ImagePathConverter : OneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string path || string.IsNullOrEmpty(path)) return null;
        using var stream = AssetLoader.Open(new Uri(path));
        return new Bitmap(stream);
    }
}

/// <summary>Word wrap on or off.</summary>
public class BoolToTextWrappingConverter : OneWayConverter
{
    public static readonly BoolToTextWrappingConverter Instance = new();
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? TextWrapping.Wrap : TextWrapping.NoWrap;
}
