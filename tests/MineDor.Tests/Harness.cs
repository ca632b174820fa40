using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using HidLibrary;
using MineDor;
using MineDor.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineDor.Tests;

public static class TestApp
{
    /// <summary>The app as Program builds it, headless, with its settings in a fresh folder.</summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("minedor-config").FullName);
        // The local data (LocalApplicationData) and the desktop (shortcuts) in fresh folders too.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("minedor-data").FullName);
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Directory.CreateTempSubdirectory("minedor-desktop").FullName);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    public static string SettingsFile =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MineDor", "settings.json");

    /// <summary>Runs App's start with a desktop lifetime, as Program does, and shows its first window.</summary>
    public static Window Start(params string[] args)
    {
        // The desktop lifetime that Program's StartWithClassicDesktopLifetime installs; the headless
        // setup leaves none, and the setter refuses once set up.
        typeof(Application).GetField("_applicationLifetime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { Args = args });
        Application.Current!.OnFrameworkInitializationCompleted();
        var window = ((IClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime!).MainWindow!;
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    public static T Find<T>(Visual root, Func<T, bool>? match = null) where T : Visual =>
        root.GetVisualDescendants().OfType<T>().First(c => match?.Invoke(c) ?? true);
}

/// <summary>A HID device that holds nothing: enough for HidDeviceWrapper to parse reports.</summary>
public sealed class NoHidDevice : IHidDevice
{
    public string DevicePath => "test";
    public HidDeviceAttributes Attributes { get; } = new() { VendorId = 0x18B5, ProductId = 0x0070 };
    public HidDeviceCapabilities Capabilities { get; } = new() { InputReportByteLength = 257 };
    public bool IsOpen => false;
    public bool IsConnected => false;
    public bool MonitorDeviceEvents { get; set; }
    public void OpenDevice(DeviceMode readMode, DeviceMode writeMode, ShareMode shareMode) { }
    public HidReport CreateReport() => new(64);
    public bool WriteReport(HidReport report, int timeout) => false;
    public bool Write(byte[] data) => false;
    public bool Write(byte[] data, int timeout) => false;
    public bool GetInputReport(byte[] buffer) => false;
    public bool SetFeature(byte[] buffer) => false;
    public bool GetFeature(byte[] buffer) => false;
    public void Dispose() { }
}
