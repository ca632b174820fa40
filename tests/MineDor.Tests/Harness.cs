using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using HidLibrary;
using MineDor;
using MineDor.Services;
using MineDor.ViewModels;
using MineDor.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineDor.Tests;

public static class TestApp
{
    /// <summary>The app as Program builds it, headless, with its settings in a fresh folder.</summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        // A temp folder of this run's own: the app keeps and looks for firmware files there
        // (PM21L_*.bin), which a test run beside this one would otherwise take or remove.
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateTempSubdirectory("minedor-tests").FullName);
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

    /// <summary>
    /// Stops what the app's start and the test set going, before the headless session makes the
    /// next test's app and dispatcher: work left running reaches for Dispatcher.UIThread from its
    /// own thread, and so runs in the next test or its set-up. Stopped are the device polling, the
    /// one-second device check, the device monitor, the screen sampler and the firmware timer; this
    /// test's dispatcher then runs until the work they had in flight has landed on it, and the next
    /// start makes its own device services.
    /// </summary>
    public static void Stop()
    {
        const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        var vm = App.GetMainWindow()?.DataContext as MainWindowViewModel;
        if (vm != null)
        {
            vm.ScreenSamplerService?.Stop();
            (typeof(MainWindowViewModel).GetField("_firmwareCheckTimer", Private)!.GetValue(vm) as IDisposable)?.Dispose();
        }
        App.DeviceMonitorService?.StopMonitoring();
        var devices = App.HidService?.ConnectedDevices.ToList() ?? [];
        if (vm?.CurrentDevice != null) devices.Add(vm.CurrentDevice);
        if (App.HidService != null) (typeof(HidService).GetField("_timer", Private)!.GetValue(App.HidService) as DispatcherTimer)?.Stop();
        foreach (var device in devices) device.StopListening();
        typeof(App).GetProperty(nameof(App.HidService))!.SetValue(null, null);

        // A poll already reading finishes its report (events, and the tasks they start) before its loop ends.
        var end = DateTime.Now.AddMilliseconds(devices.Count > 0 ? 800 : 200);
        while (DateTime.Now < end)
        {
            using var moment = new CancellationTokenSource(20);
            Dispatcher.UIThread.MainLoop(moment.Token);
        }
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
