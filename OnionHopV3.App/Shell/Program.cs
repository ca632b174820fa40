/*
 * Starts the Avalonia desktop app with platform detection, the Inter font and trace logging.
 */
using Avalonia;

namespace OnionHopV3.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
}
