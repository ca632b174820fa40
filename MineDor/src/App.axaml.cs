using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using MineDor.Interface;
using MineDor.Models;
using MineDor.Services;
using MineDor.ViewModels;
using MineDor.Views;
using Velopack;

namespace MineDor;

/// <summary>
/// The application and the services its windows and view models share, created in the order their
/// users need them: logging, preferences, then the device services before the main view model.
/// </summary>
public partial class App : Application
{
    public static ILoggingService LoggingService { get; private set; } = null!;
    public static UserPreferences UserPreferences { get; private set; } = null!;
    public static IDialogService DialogService { get; } = new AppDialogService();
    public static CdcService CdcService { get; private set; } = null!;
    public static HidService HidService { get; private set; } = null!;
    public static DeviceMonitorService DeviceMonitorService { get; private set; } = null!;

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override async void OnFrameworkInitializationCompleted()
    {
        LoggingService = new EncryptedLoggingService();
        UserPreferences = SettingsManager.Load();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // "--uninstall" (the uninstaller's hook) asks whether to remove the app's data.
            if (desktop.Args?.Contains("--uninstall") == true)
            {
                desktop.MainWindow = new UninstallDialogView();
            }
            // The first start (no saved settings yet) asks the first-run questions; its Continue
            // saves the settings and opens the main window.
            else if (!SettingsManager.Exists)
            {
                desktop.MainWindow = new FirstRunDialogView();
            }
            else
            {
                await InitializeMainApplication();
                desktop.MainWindow = new MainWindow { DataContext = new MainWindowViewModel() };
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Creates the device services once; the main view model subscribes to them.</summary>
    public static Task InitializeMainApplication()
    {
        if (HidService == null)
        {
            CdcService = new CdcService(LoggingService);
            HidService = new HidService();
            HidService.StartMonitoring();
            DeviceMonitorService = new DeviceMonitorService(LoggingService, CdcService);
        }
        return Task.CompletedTask;
    }

    private void TrayIcon_Open(object? sender, EventArgs e)
    {
        GetMainWindow()?.Show();
        GetMainWindow()?.Activate();
    }

    private void TrayIcon_Exit(object? sender, EventArgs e) =>
        (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();

    public static Window? GetMainWindow() =>
        (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    /// <summary>Checks the update feed (SecureAppSettings.AppUpdateUrl), then downloads, applies and restarts.</summary>
    public static async Task UpdateMyApp(bool userInitiated)
    {
        var manager = new UpdateManager(SecureAppSettings.AppUpdateUrl);
        if (!manager.IsInstalled)
        {
            LoggingService.LogInfo("[UpdateMyApp] Not an installed build; app updates are skipped");
            if (userInitiated) await DialogService.ShowOkBox("App Update", "App updates are available for the installed app only.");
            return;
        }

        var update = await manager.CheckForUpdatesAsync();
        if (update == null)
        {
            if (userInitiated) await DialogService.ShowOkBox("App Update", "MineDor is up to date.");
            return;
        }

        await manager.DownloadUpdatesAsync(update);
        manager.ApplyUpdatesAndRestart(update);
    }
}
