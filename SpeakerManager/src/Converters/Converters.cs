/*
 * Value converters behind the resource keys the views use (App.axaml registers one of each).
 * Filter-type indexes follow DataProvider.PEQTypeStrings.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using SpeakerManager.Assets;
using SpeakerManager.ViewModels;

namespace SpeakerManager.Converters
{
    /// <summary>
    /// One shared inverse converter, reachable as a static property.
    /// </summary>
    public static class Converts
    {
        public static InverseBooleanValueConverter InverseBooleanValueConverter { get; } = new();
    }

    public class InverseBooleanValueConverter : IValueConverter
    {
        /// <summary>
        /// Non-bool values, null included, pass through unchanged in both directions.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b ? !b : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b ? !b : value;
    }

    /// <summary>A zero-based index as a one-based label: parameter 1 channel, 2 input, 3 output; none the number.</summary>
    public class IndexToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not int index)
                return value?.ToString();
            // Non-int values come back as their text. Index 0 with parameter "1" gives CH1; with
            // parameter "3" it gives the Output text followed by 1; any other parameter gives 1.
            string number = (index + 1).ToString();
            return parameter?.ToString() switch
            {
                "1" => $"CH{number}",
                "2" => $"{Resources.Input} {number}",
                "3" => $"{Resources.Output} {number}",
                _ => number,
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Index and name of a channel as "1 name".</summary>
    public class IndexToStringMultiValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Needs at least two values with an int first, so (0, "Main") gives "1 Main"; otherwise
        /// all values are joined with spaces.
        /// </summary>
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture) =>
            values.Count > 1 && values[0] is int index ? $"{index + 1} {values[1]}" : string.Join(" ", values);
    }

    /// <summary>A GEQ band index as its centre frequency.</summary>
    public class IndexToFreqStringConverter : IValueConverter
    {
        private static readonly double[] Frequencies = { 20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000 };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The table has 31 entries, so indexes outside 0 to 30 fall back to the raw value as
            // text.
            if (value is not int index || index < 0 || index >= Frequencies.Length)
                return value?.ToString();
            double f = Frequencies[index];
            // From 1000 up the value is divided by 1000 with at most two decimals, so 1250 gives
            // 1.25k (current-culture decimal mark) and 10000 gives 10k; below 1000 the invariant
            // culture keeps 31.5 with a point.
            return f >= 1000 ? $"{f / 1000:0.##}k" : f.ToString(CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A number with as many decimals as the parameter says; text back to a number.</summary>
    public class DoubleToStringConverter : IValueConverter
    {
        /// <summary>
        /// The parameter is the decimal count, default 1, so 12.3456 with parameter 2 shows 12.35;
        /// non-numeric values pass through.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IConvertible number ? System.Convert.ToDouble(number).ToString("F" + (parameter ?? "1")) : value;

        /// <summary>
        /// Parses with the binding's culture; text that doesn't parse returns DoNothing, so the
        /// source keeps its value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            double.TryParse(value?.ToString(), NumberStyles.Float, culture, out var d) ? d : Avalonia.Data.BindingOperations.DoNothing;
    }

    /// <summary>A DSP value (meter, level) with one decimal.</summary>
    public class DSPValueToStringConverter : IValueConverter
    {
        /// <summary>
        /// Always one decimal, whatever the parameter: 3 shows as 3.0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IConvertible number ? System.Convert.ToDouble(number).ToString("F1") : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Whether a filter type has a Q: parametric, vari-Q shelves and passes, all-pass 12 and band-pass.</summary>
    public class IsQVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Only the listed type indexes show a Q field; every other index and any non-int hides it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int type && type is 0 or 3 or 6 or 8 or 9 or 12 or 15;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Whether a filter type has a gain: parametric and the shelves.</summary>
    public class IsGainVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Indexes 0 through 6 inclusive show a gain field; non-int values give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int type && type is >= 0 and <= 6;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class PeqTypeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Out-of-range or non-int values show their own text instead of throwing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int type && type >= 0 && type < DataProvider.PEQTypeStrings.Length ? DataProvider.PEQTypeStrings[type] : value?.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A resource key (or enum name) as text of the current language.</summary>
    public class LocalizationStringConverter : IValueConverter
    {
        /// <summary>
        /// Null gives null; when the resource lookup finds nothing, the key text itself is shown.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? null : Resources.GetString(value.ToString()) ?? value.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Bright text for true, dimmed for false.</summary>
    public class BooleanValueToForegroundConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed true is bright; false, null and any other value get the dimmed brush, which
        /// is created anew on each call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is true ? Brushes.White : new SolidColorBrush(Color.Parse("#5DFEFEFE"));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
