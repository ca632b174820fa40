using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Threading;
using MineDor.Converters;
using MineDor.Services;
using MineDor.ViewModels;  // Для конвертеров, используемых в XAML

namespace MineDor.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Must run before InitializeComponent so that converter lookups in the XAML find these
        // keys.
        AddConverterResources();
        InitializeComponent();
        DeviceTiles.ItemTemplate = new FuncDataTemplate<HidDeviceWrapper>((_, _) => BuildDeviceTile());
        // Close to tray: closing the window hides it, and the app keeps running (ScreenSync goes on).
        Closing += (_, e) =>
        {
            if (e.CloseReason != WindowCloseReason.WindowClosing || !App.UserPreferences.CloseToTray) return;
            e.Cancel = true;
            Hide();
        };
        DataContextChanged += (_, _) => AppSettingsHost.Content = DataContext is MainWindowViewModel vm ? new AppSettingsView(vm) : null;
    }

    // Developer-mode gate (seven logo clicks). The password is not in the repo: this per-run value
    // matches no entry, so the gate stays shut.
    private int _clickCount;
    private DateTime _lastClickTime = DateTime.MinValue;
    private static readonly string SecretPassword = Guid.NewGuid().ToString();

    /// <summary>Sets the PC's volume when the user lets go of the volume slider.</summary>
    private void PcVolume_DragCompleted(object? sender, MineDor.Controls.UserDragCompletedEventArgs e) =>
        (DataContext as MainWindowViewModel)?.SetMasterVolumeCommand.Execute(null);

    /// <summary>Locks the window's controls while firmware is being written.</summary>
    public void EnableFirmwareUpdateMode() => Dispatcher.UIThread.Post(() => MainContent.IsEnabled = false);

    /// <summary>Unlocks the window's controls after a firmware update.</summary>
    public void DisableFirmwareUpdateMode() => Dispatcher.UIThread.Post(() => MainContent.IsEnabled = true);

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
