using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using OnionHopV3.Core.Models;

namespace OnionHopV3.App.Converters;

/// <summary>Shows an engine option by its name.</summary>
public sealed class OptionDisplayConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is EngineOption option ? option.Name : value?.ToString();

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>Picks a uniform thickness from a "whenTrue|whenFalse" parameter, e.g. 2|1.</summary>
public sealed class BoolToThicknessConverter : IValueConverter
{
    public static BoolToThicknessConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var parts = (parameter as string ?? "1|0").Split('|');
        return new Thickness(double.Parse(value is true ? parts[0] : parts[^1], CultureInfo.InvariantCulture));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
