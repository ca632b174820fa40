/*
 * Starts the app. Velopack runs first, and its pre-uninstall callback starts the UI with
 * "--uninstall" so App shows its uninstall dialog; otherwise the normal start passes the real
 * command-line arguments.
 */
using Avalonia;
using Velopack;

namespace MineDor;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack's install/update hooks run first and may exit the process.
        VelopackApp.Build()
            .OnBeforeUninstallFastCallback(_ => BuildAvaloniaApp().StartWithClassicDesktopLifetime(["--uninstall"]))
            .Run();
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
