using Avalonia.Controls;
using MineDor.Converters;  // Для конвертеров, используемых в XAML

namespace MineDor.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Must run before InitializeComponent so that converter lookups in the XAML find these
        // keys.
        AddConverterResources();
        InitializeComponent();
    }

    // Конвертеры, доступные как ресурсы окна
    private void AddConverterResources()
    {
        Resources["BoolToThicknessConverter"] = new BoolToThicknessConverter();
        Resources["BoolToBrushConverter"] = new BoolToBrushConverter();
        // The key differs from the type name, and XAML must use the key.
        Resources["BorderBrushConverter"] = new SelectionBorderBrushConverter();
        Resources["IsEqualConverter"] = new IsEqualConverter();
        Resources["BoolToTextConverter"] = new BoolToTextConverter();
        Resources["AuroraModeToggleConverter"] = new AuroraModeToggleConverter();
        Resources["ImagePathConverter"] = new ImagePathConverter();
        Resources["MusicReactColorSelectionConverter"] = new MusicReactColorSelectionConverter();
    }

    // Подпись усиления в дБ относительно смещения 6 дБ
    private static string FormatGainLabel(double value)
    {
        // Shifts by 6 dB and rounds to whole numbers, e.g. 9 gives "+3dB", 2 gives "-4dB" and 7.6
        // gives "+2dB"; zero uses the first section, so 6 gives "+0dB".
        return $"{value - 6d:+0;-0}dB";
    }
}
