/*
 * Starts the desktop application.
 */
using Avalonia;

namespace SpeakerManager;

internal static class Program
{
    /// <summary>
    /// Marks the main thread as a single-threaded COM apartment, which Windows file dialogs and the
    /// system clipboard need.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
}
