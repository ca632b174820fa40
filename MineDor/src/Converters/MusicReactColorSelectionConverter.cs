using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using MineDor.Models;

namespace MineDor.Converters;

/// <summary>
/// Chooses the border brush for a music-react colour swatch. The bound value is the selected colour
/// and the converter parameter is the swatch's own colour, and the two are matched by Name rather
/// than by reference.
/// </summary>
public class MusicReactColorSelectionConverter : IValueConverter
{
    /// <summary>
    /// Any value or parameter that is not a MusicReactColor, null included, gives a transparent
    /// brush, so the converter never throws.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Check if the value and parameter are both MusicReactColor objects
        if (value is MusicReactColor selectedColor && parameter is MusicReactColor currentColor)
        {
            // Return a visible orange border for the selected color
            return currentColor.Name == selectedColor.Name
                ? new SolidColorBrush(Color.FromRgb(255, 133, 0))
                : new SolidColorBrush(Colors.Transparent);
        }

        // If no color is selected or it doesn't match, return a transparent brush
        return value == null
            ? new SolidColorBrush(Colors.Transparent)
            : new SolidColorBrush(Colors.Transparent);
    }

    /// <summary>
    /// This converter only works one way, and a two-way binding that pushes a value back will throw
    /// here.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
