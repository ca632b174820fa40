/*
 * Applies the choices from the first-run setup dialog. Three flags, all defaulting to true, are
 * read when the continue command runs. ContinueAsync saves the startup choice through
 * SettingsManager, then sets or clears the startup entry, then creates or removes the desktop
 * shortcut. Finally it either writes a DoNotLaunch flag file and raises DialogClosed, or
 * initializes the app, shows MainWindow and closes the dialog. Each helper swallows its own
 * exceptions, so a failed registry, shortcut or flag-file step never stops the steps after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MineDor.Services;
using MineDor.Views;
using Serilog;

namespace MineDor.ViewModels
{
    public partial class FirstRunDialogViewModel : ViewModelBase
    {
        [ObservableProperty]
        private bool _startWithWindows = true;

        [ObservableProperty]
        private bool _createDesktopShortcut = true;

        [ObservableProperty]
        private bool _launchNow = true;

        /// <summary>
        /// The argument carries LaunchNow. As raised here, that only happens when LaunchNow is
        /// false, so handlers receive false; the launch path closes the dialog directly instead.
        /// </summary>
        public event EventHandler<bool>? DialogClosed;

        /// <summary>
        /// [RelayCommand] generates a ContinueCommand from this method. The helpers and
        /// LaunchMainApplication catch their own exceptions, so in practice this catch reports
        /// failures of SettingsManager Load or Save, or of a DialogClosed handler.
        /// </summary>
        [RelayCommand]
        private async Task ContinueAsync()
        {
            try
            {
                // Save settings
                var settings = SettingsManager.Load();
                settings.StartWithWindows = StartWithWindows;
                SettingsManager.Save(settings);

                // Registry Run Key for Startup
                SetStartupRegistry(StartWithWindows);

                // Desktop Shortcut
                if (CreateDesktopShortcut)
                {
                    CreateDesktopShortcutLink();
                }
                else
                {
                    RemoveDesktopShortcutFile();
                }

                // Do Not Launch Flag (Opt-out of Autostart entirely)
                if (!LaunchNow)
                {
                    CreateDoNotLaunchFlag();
                }

                if (LaunchNow)
                {
                    await LaunchMainApplication();
                }
                else
                {
                    DialogClosed?.Invoke(this, LaunchNow);
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to save settings: {ex.Message}", "Setup Error");
            }
        }

        private async Task LaunchMainApplication()
        {
            try
            {
                // When the lifetime is not a classic desktop one, nothing happens: no window opens
                // and DialogClosed is not raised.
                if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    // Ensure the application is fully initialized before creating MainWindow
                    await App.InitializeMainApplication();

                    // Create main window
                    var mainWindow = new MainWindow
                    {
                        DataContext = new MainWindowViewModel(),
                    };

                    mainWindow.Show();
                    // The main window is shown and set as the lifetime's MainWindow before the
                    // dialog is closed, so the dialog is never the last open window when it goes.
                    desktop.MainWindow = mainWindow;

                    // Close FirstRunDialog immediately after showing MainWindow
                    // Show() returns immediately (non-blocking), so we can close right away
                    var firstRunDialog = desktop.Windows.OfType<FirstRunDialogView>().FirstOrDefault();
                    firstRunDialog?.Close();
                }
            }
            catch (Exception ex)
            {
                await ShowErrorAsync($"Failed to launch application: {ex.Message}", "Launch Error");
            }
        }

        // --- Helper Methods ---

        private void SetStartupRegistry(bool enabled)
        {
            try
            {
                // ProcessPath can be null, hence the fallback to the assembly location. The path
                // is stored in quotes so a path with spaces reads as one command.
                var exePath = Environment.ProcessPath ?? System.Reflection.Assembly.GetExecutingAssembly().Location;
                if (!OperatingSystem.IsWindows()) // the Run key's stand-in (stubs/MineDorDesktop)
                {
                    if (enabled) MineDor.Desktop.RunKey.SetValue("MineDor", $"\"{exePath}\"");
                    else MineDor.Desktop.RunKey.DeleteValue("MineDor");
                    return;
                }
                // OpenSubKey returns null when the key is absent, so CreateSubKey creates it in
                // that case.
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true)
                             ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (enabled)
                {
                    key?.SetValue("MineDor", $"\"{exePath}\"");
                }
                else
                {
                    // Passing false means no exception when no entry exists, so turning startup
                    // off works even if it was never on.
                    key?.DeleteValue("MineDor", false);
                }
            }
            catch { /* Ignore registry errors on portable or restricted envs */ }
        }

        /// <summary>
        /// Unlike SetStartupRegistry, this has no assembly-path fallback and creates nothing when
        /// ProcessPath is null or empty. It is public static, so it needs no dialog instance.
        /// </summary>
        public static void CreateDesktopShortcutLink()
        {
            try
            {
                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                var shortcutPath = Path.Combine(desktopPath, "MineDor.lnk");
                var exePath = Environment.ProcessPath;

                if (string.IsNullOrEmpty(exePath)) return;

                // Off Windows the shortcut is a desktop entry (stubs/MineDorDesktop).
                if (!OperatingSystem.IsWindows())
                {
                    // The .lnk name becomes MineDor.desktop, the same name
                    // RemoveDesktopShortcutFile deletes off Windows.
                    MineDor.Desktop.DesktopEntry.Write(Path.ChangeExtension(shortcutPath, ".desktop"), "MineDor", $"\"{exePath}\"");
                    return;
                }

                // Use the WScript.Shell COM object to create the shortcut.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                var shortcut = shell.CreateShortcut(shortcutPath);
                shortcut.TargetPath = exePath;
                shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
                shortcut.Description = "MineDor";
                shortcut.Save();
            }
            catch { /* Ignore COM errors */ }
        }

        private void RemoveDesktopShortcutFile()
        {
            try
            {
                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The file name follows the same platform split as CreateDesktopShortcutLink, so
                // removal targets whichever file that method writes.
                var shortcutPath = Path.Combine(desktopPath, OperatingSystem.IsWindows() ? "MineDor.lnk" : "MineDor.desktop");
                if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                }
            }
            catch { }
        }

        private void CreateDoNotLaunchFlag()
        {
            try
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var appFolderPath = Path.Combine(appData, "MineDor");
                if (!Directory.Exists(appFolderPath)) Directory.CreateDirectory(appFolderPath);

                var flagPath = Path.Combine(appFolderPath, "DoNotLaunch.flag");
                // The file's existence is the flag. Its content is just the current UTC time in
                // round-trip ("O") format.
                File.WriteAllText(flagPath, DateTime.UtcNow.ToString("O"));
            }
            catch { }
        }
    }
}
