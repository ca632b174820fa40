using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using System.Reflection;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using SpeakerManager;
using SpeakerManager.Services;
using SpeakerManager.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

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
        // The assembly's one application outlives each test, where a process would end with its
        // window: the last test's window is hidden (its Closing ends the process) so that its page
        // no longer renders beside this one, and its view model leaves the shared discovery (where
        // each answer would wait for the UI thread once for every earlier test).
        (Application.Current!.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow?.Hide();
        typeof(AudioDataService).GetField(nameof(AudioDataService.OnDeviceDiscovered), BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(AudioDataService.Instance, null);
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

/// <summary>
/// The file pickers the app opens, answered with the file a test names, as a user would pick it
/// (the headless platform has none). Avalonia lets no user code implement its storage interfaces,
/// so the provider and its files are proxies made at run time.
/// </summary>
public class Picker : DispatchProxy, Avalonia.Controls.Platform.IStorageProviderFactory
{
    private static string _chosen;
    private string _path;

    /// <summary>
    /// The file the next open or save picker returns. TopLevel asks the locator for a storage
    /// provider factory first (the assembly's one application shares it; Bind is public only at run time).
    /// </summary>
    public static string Choose(string path)
    {
        var locator = typeof(AvaloniaLocator).GetProperty("CurrentMutable")!.GetValue(null)!;
        var registration = locator.GetType().GetMethod("Bind")!.MakeGenericMethod(typeof(Avalonia.Controls.Platform.IStorageProviderFactory)).Invoke(locator, null)!;
        registration.GetType().GetMethod("ToConstant")!.MakeGenericMethod(typeof(Picker)).Invoke(registration, [new Picker()]);
        return _chosen = path;
    }

    public IStorageProvider CreateProvider(TopLevel topLevel) => Create<IStorageProvider, Picker>();

    private static IStorageFile File(string path)
    {
        var file = Create<IStorageFile, Picker>();
        ((Picker)(object)file)._path = path;
        return file;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>([File(_chosen)]),
        "SaveFilePickerAsync" => Task.FromResult(File(_chosen)),
        "get_Name" => Path.GetFileName(_path),
        "get_Path" => new Uri(_path),
        "OpenReadAsync" => Task.FromResult<Stream>(System.IO.File.OpenRead(_path)),
        "OpenWriteAsync" => Task.FromResult<Stream>(System.IO.File.Create(_path)),
        "Dispose" => null,
        _ => throw new NotSupportedException(method.Name),
    };
}
