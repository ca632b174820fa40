using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using SpeakerManager;
using SpeakerManager.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpeakerManager.Tests;

public static class TestApp
{
    /// <summary>The app as Program builds it, headless, with its cache folder in a fresh place.</summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("SPEAKERMANAGER_DATA", Directory.CreateTempSubdirectory("speakermanager").FullName);
        return AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }

    public static App App => (App)Application.Current!;

    /// <summary>Runs App's start with a desktop lifetime, as Program does, and shows the main window.</summary>
    public static Window Start()
    {
        // The desktop lifetime that Program's StartWithClassicDesktopLifetime installs; the headless
        // setup leaves none, and the setter refuses once set up.
        typeof(Application).GetField("_applicationLifetime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime());
        Application.Current!.OnFrameworkInitializationCompleted();
        var window = ((IClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime!).MainWindow!;
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }
}
