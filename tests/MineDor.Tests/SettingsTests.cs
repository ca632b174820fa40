/*
 * Headless UI tests that start the real app, drive its controls and view models, and check what
 * reaches the device, the settings files, the audio endpoint and the system. StartMain saves the
 * settings before each start so that the main window comes up; the first-run test deletes them to
 * get the first-run dialog instead. WaitFor, OpenDialog and Answer keep the test's UI thread
 * pumping, because dialogs and property updates only appear once the dispatcher runs queued work.
 * Dispose calls TestApp.Stop after each test, so polling and timers started by one test do not run
 * into the next.
 */
using Avalonia;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using HidLibrary;
using MineDor.Desktop;
using MineDor.Enums;
using MineDor.Services;
using MineDor.ViewModels;
using MineDor.Views;
using SkiaSharp;

namespace MineDor.Tests;

/// <summary>Screen React, PC volume, app settings, developer gate, logs, encryption, first run, uninstall.</summary>
public sealed class SettingsTests : IDisposable
{
    /// <summary>
    /// Runs after every test, whether it passed or failed, so the device services and timers
    /// started by StartMain are stopped before the next test builds its app.
    /// </summary>
    public void Dispose() => TestApp.Stop();

    /// <summary>
    /// The folder that holds TestApp.SettingsFile, the Logs folder and the encrypted stores, inside
    /// the run's own config folder.
    /// </summary>
    static string ConfigDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MineDor");

    static MainWindow StartMain()
    {
        // Writing a settings file first makes Start open MainWindow and not the first-run dialog,
        // which appears when no settings file exists.
        SettingsManager.Save(SettingsManager.Load());
        // Fails the test if the first window is of another type, and otherwise returns it as a
        // MainWindow.
        return Assert.IsType<MainWindow>(TestApp.Start());
    }

    static void WaitFor(Func<bool> done, int ms = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(ms);
        // Checks the condition before each wait, so a condition that is already true returns at
        // once without sleeping.
        while (!done() && DateTime.UtcNow < end)
        {
            // The test holds the UI thread, so posted work such as dialogs, binding updates and
            // command continuations only runs here.
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
        // Checks once more after the loop, so running out of time fails the test rather than
        // returning quietly.
        Assert.True(done());
    }

    /// <summary>The content dialog now open over the window, if any.</summary>
    static FAContentDialog? OpenDialog(TopLevel top)
    {
        // Runs queued jobs first, so a dialog that was just shown is already in the visual tree.
        Dispatcher.UIThread.RunJobs();
        return top.GetVisualDescendants().OfType<FAContentDialog>().LastOrDefault();
    }

    /// <summary>Waits for the dialog of that title, answers it, and waits until it has gone.</summary>
    static void Answer(TopLevel top, FAContentDialogResult result, string? title = null)
    {
        FAContentDialog? dialog = null;
        // The lambda stores the match in dialog as it searches. A null title accepts any dialog,
        // and Equals is used because Title is an object.
        WaitFor(() => (dialog = OpenDialogs(top).LastOrDefault(d => title == null || Equals(d.Title, title))) != null);
        // Hide with a result closes the dialog as if the user had pressed that button, so the
        // app's code waiting on the dialog continues with it.
        dialog!.Hide(result);
        // Waits until this dialog has left the tree, so a following Answer cannot find it again.
        WaitFor(() => !OpenDialogs(top).Contains(dialog));
    }

    static List<FAContentDialog> OpenDialogs(TopLevel top)
    {
        Dispatcher.UIThread.RunJobs();
        return top.GetVisualDescendants().OfType<FAContentDialog>().ToList();
    }

    // --- Screen React ---

    /// <summary>A speaker that records the frames written to it.</summary>
    sealed class RecordingDevice : IHidDevice
    {
        /// <summary>
        /// Copies of every report written. The list is locked on each access because writes may
        /// arrive on a thread other than the test's.
        /// </summary>
        public readonly List<byte[]> Frames = new();
        public string DevicePath => "recording";
        public HidDeviceAttributes Attributes { get; } = new() { VendorId = 0x18B5, ProductId = 0x0070 };
        public HidDeviceCapabilities Capabilities { get; } = new() { InputReportByteLength = 257 };
        /// <summary>
        /// Reports itself open and connected, unlike NoHidDevice, which reports neither.
        /// </summary>
        public bool IsOpen => true;
        public bool IsConnected => true;
        public bool MonitorDeviceEvents { get; set; }
        public void OpenDevice(DeviceMode readMode, DeviceMode writeMode, ShareMode shareMode) { }
        public HidReport CreateReport() => new(65);
        /// <summary>
        /// ToArray stores a copy of the bytes as they were written.
        /// </summary>
        public bool WriteReport(HidReport report, int timeout) { lock (Frames) Frames.Add(report.Data.ToArray()); return true; }
        public bool Write(byte[] data) => true;
        public bool Write(byte[] data, int timeout) => true;
        public bool GetInputReport(byte[] buffer) => false;
        public bool SetFeature(byte[] buffer) => false;
        public bool GetFeature(byte[] buffer) => false;
        public void Dispose() { }

        /// <summary>The 12 RGB slots of the newest CustomLightingMode frame, once one arrived.</summary>
        public byte[][]? LastScreenFrame()
        {
            lock (Frames)
            {
                // Byte 3 equal to 0x11 marks a CustomLightingMode frame, and the newest one is
                // taken.
                var f = Frames.LastOrDefault(f => f[3] == 0x11);
                // Slot i is bytes 6+3i to 8+3i: slot 0 is f[6..9], which holds bytes 6, 7 and 8,
                // and slot 11 is f[39..42]. Slots 0 to 5 are the left side and 6 to 11 the right.
                return f == null ? null : Enumerable.Range(0, 12).Select(i => f[(6 + i * 3)..(9 + i * 3)]).ToArray();
            }
        }
    }

    /// <summary>
    /// A screen the size of the window's: its left half green above the line 175 px from the bottom
    /// and red below it, its right half blue.
    /// </summary>
    static void PaintScreen(Window window)
    {
        // Uses the screen size the window reports, so the zone boundaries fall where the sampler
        // expects them.
        var bounds = window.Screens.Primary!.Bounds;
        using var bitmap = new SKBitmap(bounds.Width, bounds.Height);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Blue);
            using var green = new SKPaint { Color = new SKColor(0, 255, 0) };
            using var red = new SKPaint { Color = new SKColor(255, 0, 0) };
            // DrawRect takes x, y, width and height. On a 1920 by 1080 screen, green covers
            // columns 0 to 959 and rows 0 to 904.
            canvas.DrawRect(0, 0, bounds.Width / 2, bounds.Height - 175, green);
            // The red band is the bottom 175 rows of the left half, rows 905 to 1079 on a
            // 1080-high screen. Everything else stays blue from the Clear.
            canvas.DrawRect(0, bounds.Height - 175, bounds.Width / 2, 175, red);
        }
        // A new name on each call, so two runs never overwrite each other's image.
        var path = Path.Combine(Path.GetTempPath(), $"minedor-screen-{Guid.NewGuid():N}.png");
        using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        // Sets the variable named by ImageScreen.Setting to the PNG's path, so the screen the
        // sampler reads is this image.
        Environment.SetEnvironmentVariable(ImageScreen.Setting, path);
    }

    /// <summary>
    /// The slot values the tests expect for a fully green, red or blue zone.
    /// </summary>
    static readonly byte[] Green = [0, 63, 0], Red = [63, 0, 0], Blue = [0, 0, 63];

    [AvaloniaFact]
    public async Task ScreenReactSendsTheScreensZoneColoursInEachPerformanceModeAndStopsToStatic()
    {
        var window = StartMain();
        var vm = (MainWindowViewModel)window.DataContext!;
        PaintScreen(window);
        var device = new RecordingDevice();
        // As the app's Initialize leaves a connected speaker.
        vm.CurrentDevice = new HidDeviceWrapper(device) { DevicePreferences = new MineDor.Models.DevicePreferences() };

        // The write counts reach the view model on the UI thread.
        var offUiThread = false;
        // |= keeps the flag set once any HidSuccessCount change arrives off the UI thread. It is
        // checked only at the end, so every run below counts.
        vm.PropertyChanged += (_, e) => offUiThread |= e.PropertyName == nameof(vm.HidSuccessCount) && !Dispatcher.UIThread.CheckAccess();

        // Quality: six sub-zones a side, slots 1,2,3 are the left zone's top row.
        vm.SelectedPerformanceMode = PerformanceMode.Quality;
        // The same command starts Screen React and, on the next call, stops it, so the calls below
        // come in start and stop pairs.
        await vm.StartScreenPollingCommand.ExecuteAsync(null);
        // More than one successful write is awaited, so the frame comes from the running sampler
        // rather than from a single write.
        WaitFor(() => device.LastScreenFrame() != null && vm.HidSuccessCount > 1);
        var slots = device.LastScreenFrame()!;
        Assert.Equal([Green, Green, Green], slots[..3]);
        // Slots 6 to 11 are the right half, which is blue in every mode.
        Assert.All(slots[6..], s => Assert.Equal(Blue, s));

        // A new base rate moves the sampler that runs at the old one.
        vm.ScreenSamplerService!.UpdateBasePollingRate(50);
        // The rate is read straight back from the running sampler.
        Assert.Equal(50, vm.ScreenSamplerService.CurrentPollingRate);

        // Stopping falls back to Static, with the sampler gone.
        await vm.StartScreenPollingCommand.ExecuteAsync(null);
        Assert.False(vm.ScreenSamplerServiceRunning);
        Assert.Null(vm.ScreenSamplerService);
        // A frame whose first seven bytes match this header, ending in LightMode.Static, shows
        // that stopping wrote the Static fallback.
        Assert.Contains(device.Frames, f => f[..7].SequenceEqual(new byte[] { 0xA5, 0x5A, 0x70, 0x0B, 0x08, 0x00, (byte)LightMode.Static }));

        // Performance: top and bottom of each side, three slots each.
        lock (device.Frames) device.Frames.Clear();
        vm.SelectedPerformanceMode = PerformanceMode.Performance;
        await vm.StartScreenPollingCommand.ExecuteAsync(null);
        WaitFor(() => device.LastScreenFrame() != null);
        slots = device.LastScreenFrame()!;
        // The top three slots of the left side see the green area and the bottom three the red
        // band.
        Assert.Equal([Green, Green, Green, Red, Red, Red], slots[..6]);
        Assert.All(slots[6..], s => Assert.Equal(Blue, s));
        await vm.StartScreenPollingCommand.ExecuteAsync(null);

        // Default: one colour a side, six slots each.
        lock (device.Frames) device.Frames.Clear();
        vm.SelectedPerformanceMode = PerformanceMode.Default;
        await vm.StartScreenPollingCommand.ExecuteAsync(null);
        WaitFor(() => device.LastScreenFrame() != null);
        // In Default the left side blends green and red into one colour, so only the right side
        // has a fixed value to check.
        Assert.All(device.LastScreenFrame()![6..], s => Assert.Equal(Blue, s));
        await vm.StartScreenPollingCommand.ExecuteAsync(null);

        // The Vibrancy slider's value is saved and used when Screen React starts again.
        window.FindControl<Slider>("VibrancySlider")!.Value = 10;
        Assert.Contains("\"Vibrancy\": 10", File.ReadAllText(TestApp.SettingsFile));
        lock (device.Frames) device.Frames.Clear();
        await vm.StartScreenPollingCommand.ExecuteAsync(null);
        WaitFor(() => device.LastScreenFrame() != null);
        // With Vibrancy at 10, the right side no longer comes out as pure Blue.
        Assert.All(device.LastScreenFrame()![6..], s => Assert.NotEqual(Blue, s)); // washed out
        await vm.StartScreenPollingCommand.ExecuteAsync(null);
        Assert.False(offUiThread);
    }

    // --- PC volume ---

    [AvaloniaFact]
    public void ThePcVolumeAndMuteFollowTheSpeakersAudioEndpointBothWays()
    {
        var vm = (MainWindowViewModel)StartMain().DataContext!;
        // The system audio endpoint of the speaker, looked up by its name.
        var endpoint = AudioEndpoint.Find("ProMedia Lumina");

        vm.MasterVolume = 30;
        vm.SetMasterVolumeCommand.Execute(null);
        // Volume 30 on the 0 to 100 scale becomes a scalar of 0.3, compared to three decimal
        // places.
        Assert.Equal(0.3f, endpoint.MasterVolumeLevelScalar, 3);

        vm.ToggleMuteCommand.Execute(null);
        Assert.True(endpoint.Mute);
        Assert.True(vm.Muted);

        // A change made elsewhere in the system reaches the view model.
        endpoint.MasterVolumeLevelScalar = 0.8f;
        endpoint.Mute = false;
        // A scalar of 0.8 set on the endpoint shows up as 80 in the view model, with no command
        // run.
        Assert.Equal(80, vm.MasterVolume);
        Assert.False(vm.Muted);

        vm.MasterVolume = 150;
        vm.SetMasterVolumeCommand.Execute(null);
        // 150 is above the scale and ends up as the endpoint's maximum of 1.
        Assert.Equal(1f, endpoint.MasterVolumeLevelScalar);
    }

    // --- App settings ---

    [AvaloniaFact]
    public void TheStartWithSystemSwitchKeepsTheSignInEntryAndThePreferenceInStep()
    {
        var window = StartMain();
        var vm = (MainWindowViewModel)window.DataContext!;
        vm.ActiveTab = "AppSettings";
        // Lets the tab switch build AppSettingsView before it is searched for.
        Dispatcher.UIThread.RunJobs();
        var view = TestApp.Find<AppSettingsView>(window);
        var startSwitch = view.FindControl<ToggleSwitch>("StartWindowsSwitch")!;

        startSwitch.IsChecked = false;
        // Switching off leaves no "MineDor" value in RunKey and a false preference.
        Assert.Null(RunKey.GetValue("MineDor"));
        Assert.False(SettingsManager.Load().StartWithWindows);

        startSwitch.IsChecked = true;
        // The entry is the app's own executable path in double quotes.
        Assert.Equal($"\"{Environment.ProcessPath}\"", RunKey.GetValue("MineDor"));
        Assert.True(SettingsManager.Load().StartWithWindows);
        Assert.Contains("\"StartWithWindows\": true", File.ReadAllText(TestApp.SettingsFile));
    }

    [AvaloniaFact]
    public void TurningCloseToTrayOffAsksFirstAndCancelKeepsItOn()
    {
        // Set before StartMain, whose save writes the settings the app then starts with.
        SettingsManager.Load().CloseToTray = true;
        var window = StartMain();
        ((MainWindowViewModel)window.DataContext!).ActiveTab = "AppSettings";
        Dispatcher.UIThread.RunJobs();
        var traySwitch = TestApp.Find<AppSettingsView>(window).FindControl<ToggleSwitch>("CloseTraySwitch")!;

        traySwitch.IsChecked = false;
        // Switching off opens the confirmation right away; the switch change is not applied until
        // the answer.
        Assert.Equal("Disable Close to Tray?", OpenDialog(window)!.Title);
        Answer(window, FAContentDialogResult.None);
        // Cancelling puts the switch back on through the dispatcher, hence the wait.
        WaitFor(() => traySwitch.IsChecked == true);
        Assert.True(App.UserPreferences.CloseToTray);

        traySwitch.IsChecked = false;
        // Confirming turns the preference off and saves it to the settings file.
        Answer(window, FAContentDialogResult.Primary);
        Assert.False(App.UserPreferences.CloseToTray);
        Assert.Contains("\"CloseToTray\": false", File.ReadAllText(TestApp.SettingsFile));
    }

    [AvaloniaFact]
    public void ClosingTheWindowHidesItToTheTrayWhileCloseToTrayIsOnAndClosesItOtherwise()
    {
        var window = StartMain();
        var closed = false;
        window.Closed += (_, _) => closed = true;

        App.UserPreferences.CloseToTray = true;
        window.Close();
        // With CloseToTray on, Close hides the window and Closed is not raised.
        Assert.False(closed);
        Assert.False(window.IsVisible);

        window.Show();
        App.UserPreferences.CloseToTray = false;
        window.Close();
        // With CloseToTray off, the same Close really closes the window.
        Assert.True(closed);
    }

    [AvaloniaFact]
    public void AppSettingsShowTheVersionAndTheUpdateButtonAnswersForAnUninstalledBuild()
    {
        var window = StartMain();
        ((MainWindowViewModel)window.DataContext!).ActiveTab = "AppSettings";
        Dispatcher.UIThread.RunJobs();
        var view = TestApp.Find<AppSettingsView>(window);
        // Runs the Velopack set-up as the app's start does, before the update check.
        Velopack.VelopackApp.Build().Run(); // as Program starts
        // The expected text comes from the assembly's file version attribute.
        var version = typeof(App).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false)
            .Cast<System.Reflection.AssemblyFileVersionAttribute>().Single().Version;
        Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == $"App Version: {version}");

        TestApp.Find<Button>(view, b => b.Content as string == "Check for Update").Command!.Execute(null);
        WaitFor(() => OpenDialog(window) != null);
        // This test build is not installed, so the check answers with this message rather than
        // looking for updates.
        Assert.Equal("App updates are available for the installed app only.", OpenDialog(window)!.Content);
        Answer(window, FAContentDialogResult.Primary);
    }

    // --- Developer mode gate ---

    [AvaloniaFact]
    public void SevenLogoClicksAskForThePasswordAWrongOneIsDeniedAndCancelDoesNothing()
    {
        var window = StartMain();
        var logo = TestApp.Find<TextBlock>(window, t => t.Text == "MineDor");
        // A point 10 px into the logo, in window coordinates, where the headless mouse events are
        // sent.
        var at = logo.TranslatePoint(new Point(10, 10), window)!.Value;
        void SevenClicks()
        {
            // Seven press and release pairs on the logo open the password prompt.
            for (int i = 0; i < 7; i++)
            {
                window.MouseDown(at, MouseButton.Left);
                window.MouseUp(at, MouseButton.Left);
            }
        }

        SevenClicks();
        var ask = OpenDialog(window)!;
        Assert.Equal("Developer Access", ask.Title);
        ((TextBox)ask.Content!).Text = "not the password";
        Answer(window, FAContentDialogResult.Primary);
        // A wrong password is answered with a second dialog, titled "Access Denied".
        Answer(window, FAContentDialogResult.Primary, "Access Denied");

        SevenClicks();
        Answer(window, FAContentDialogResult.None, "Developer Access");
        // Gives a prompt opened late by cancelling time to appear before checking that none is
        // open.
        Thread.Sleep(200);
        Assert.Empty(OpenDialogs(window));
        Assert.False(App.UserPreferences.DeveloperMode);
    }

    // --- Logs ---

    [AvaloniaFact]
    public async Task TheLogViewerListsTheEncryptedLogsDecryptsThemLineForLineAndSearches()
    {
        StartMain();
        // A token of its own, so the test finds only its own lines and can check that the file
        // does not hold them in plain text.
        var token = Guid.NewGuid().ToString("N");
        App.LoggingService.LogInfo($"first {token}");
        App.LoggingService.LogError($"second {token}");
        var logFile = Path.Combine(ConfigDir, "Logs", $"log-{DateTime.Now:yyyyMMdd}.log");
        // The token is absent from the raw file, so the entries are stored encrypted.
        Assert.DoesNotContain(token, File.ReadAllText(logFile));

        var viewer = new LogViewerWindow();
        var vm = (LogViewerViewModel)viewer.DataContext!;
        Assert.Contains(logFile, vm.LogFiles);
        vm.SelectedLogFile = logFile;
        WaitFor(() => vm.DecryptedContent.Contains(token));
        // The entries come back in the order they were logged, each marked with its level.
        var lines = vm.DecryptedContent.Split('\n').Where(l => l.Contains(token)).ToList();
        Assert.Equal(2, lines.Count);
        Assert.Contains($"[INF] \"first {token}\"", lines[0]);
        Assert.Contains($"[ERR] \"second {token}\"", lines[1]);
        Assert.Equal("Selected: " + Path.GetFileName(logFile), vm.SelectedFileText);

        vm.SearchText = "second " + token;
        await vm.SearchCommand.ExecuteAsync(null);
        Assert.Equal("Found 1 matching lines", vm.StatusMessage);
        // Search results are prefixed with the file name and a colon, and hold only the matching
        // lines.
        Assert.StartsWith(Path.GetFileName(logFile) + ":", vm.DecryptedContent);
        Assert.DoesNotContain("first " + token, vm.DecryptedContent);
    }

    /// <summary>The system's save picker over one window: it answers with one file.</summary>
    public class SavePicker : DispatchProxy
    {
        IStorageFile _file = null!;

        public static void Over(TopLevel window, IStorageFile file)
        {
            // DispatchProxy.Create returns the proxy typed as the interface. The cast through
            // object reaches the SavePicker instance, which holds the file.
            var picker = DispatchProxy.Create<IStorageProvider, SavePicker>();
            ((SavePicker)(object)picker)._file = file;
            // Replaces the TopLevel's private provider field, so that window's StorageProvider
            // returns this proxy.
            typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, picker);
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.Name == nameof(IStorageProvider.SaveFilePickerAsync) ? Task.FromResult<IStorageFile?>(_file) : throw new NotSupportedException(method.Name);
    }

    [AvaloniaFact]
    public void ExportDecryptedSavesTheDecryptedLogThroughAPickerOverTheViewerAgainAndAgain()
    {
        var window = StartMain();
        var token = Guid.NewGuid().ToString("N");
        App.LoggingService.LogInfo($"exported {token}");
        var saved = Path.Combine(Path.GetTempPath(), $"minedor-export-{token}.log");
        // Creates the file first, so there is a file at that path to look up below.
        File.WriteAllText(saved, "");
        // Clicking Log Viewer opens the viewer as a window owned by the main window.
        TestApp.Find<Button>(window, b => b.Content as string == "Log Viewer").RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        var viewer = window.OwnedWindows.OfType<LogViewerWindow>().Single();
        // The file is looked up through the main window's own provider, because the viewer's
        // provider is replaced by the proxy.
        SavePicker.Over(viewer, window.StorageProvider.TryGetFileFromPathAsync(new Uri(saved)).Result!);
        var vm = (LogViewerViewModel)viewer.DataContext!;
        vm.SelectedLogFile = Path.Combine(ConfigDir, "Logs", $"log-{DateTime.Now:yyyyMMdd}.log");
        WaitFor(() => vm.DecryptedContent.Contains($"exported {token}"));
        for (int i = 0; i < 2; i++)
        {
            // Emptied before each export, so matching text shows that this export wrote it.
            File.WriteAllText(saved, "");
            // Not awaited: the export waits on its "Success" dialog, which has to be answered
            // first.
            var export = vm.ExportDecryptedCommand.ExecuteAsync(null);
            Answer(viewer, FAContentDialogResult.Primary, "Success");
            WaitFor(() => export.IsCompleted);
            Assert.Equal(vm.DecryptedContent, File.ReadAllText(saved));
        }
        viewer.Close();
        File.Delete(saved);
    }

    [AvaloniaFact]
    public void ThePasswordLogArchiveOpensOnlyWithItsPassword()
    {
        StartMain();
        App.LoggingService.LogInfo("zipped");
        // Returns the path of the archive it wrote.
        var zip = App.LoggingService.ZipLogsWithPassword("zip-secret");
        try
        {
            using var archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip);
            var entry = archive.GetEntry($"log-{DateTime.Now:yyyyMMdd}.log");
            Assert.True(entry.IsCrypted);
            // Reading the encrypted entry without a password throws.
            Assert.Throws<ICSharpCode.SharpZipLib.Zip.ZipException>(() => archive.GetInputStream(entry).ReadByte());
            archive.Password = "zip-secret";
            using var reader = new StreamReader(archive.GetInputStream(entry));
            // The log file may have grown since zipping, so its text only has to start with the
            // archived text.
            Assert.StartsWith(reader.ReadToEnd(), File.ReadAllText(Path.Combine(ConfigDir, "Logs", entry.Name)));
        }
        finally
        {
            File.Delete(zip);
        }
    }

    [AvaloniaFact]
    public void SentryStaysOffWithThePlaceholderDsn()
    {
        StartMain();
        // The placeholder DSN counts as no DSN, so error reporting stays off.
        Assert.False(SecureAppSettings.SentryEnabled);
        // The encryption screen stores the placeholder back when it saves other settings.
        SecureAppSettings.UpdateSecureConfiguration(sentryDsn: "YOUR_SENTRY_DSN");
        Assert.False(SecureAppSettings.SentryEnabled);
        // Resets the secure settings, so later tests start from the defaults.
        SecureAppSettings.ClearSecureConfiguration();
    }

    // --- Encryption settings ---

    static EncryptionSettingsViewModel EncryptionTab(MainWindow window)
    {
        // The Encryption tab is found by its Tag and has to be visible, as it is in developer
        // mode.
        var tab = window.GetLogicalDescendants().OfType<TabItem>().Single(t => Equals(t.Tag, "Encryption"));
        Assert.True(tab.IsVisible);
        // The tab's view model is the DataContext of the tab's content.
        return (EncryptionSettingsViewModel)((Control)tab.Content!).DataContext!;
    }

    [AvaloniaFact]
    public async Task TheEncryptionTabSavesTheServiceSettingsEncryptedAndMigratesThePreferencesToOneStore()
    {
        // Developer mode is set from behind the gate.
        SettingsManager.Load().DeveloperMode = true;
        var window = StartMain();
        var plain = TestApp.SettingsFile;
        var encrypted = Path.Combine(ConfigDir, "encrypted_settings.json");
        try
        {
            var vm = EncryptionTab(window);
            vm.ApiKey = "key-123";
            vm.ApiUrl = "http://127.0.0.1:5999/api/";
            vm.SentryDsn = "http://public@127.0.0.1:5998/1";
            // Not awaited yet: the save shows its result dialog, which is answered before the save
            // completes.
            var saving = vm.SaveSettingsCommand.ExecuteAsync(null);
            Assert.Equal("Settings saved successfully!", OpenDialog(window)!.Content);
            Answer(window, FAContentDialogResult.Primary);
            await saving;

            var stored = File.ReadAllText(Path.Combine(ConfigDir, "secure_config.json"));
            // The key is not stored in plain text, yet reading it back returns it.
            Assert.DoesNotContain("key-123", stored);
            Assert.Equal("key-123", SecureAppSettings.SolraliaApiKey);
            Assert.Equal("http://127.0.0.1:5999/api/", SecureAppSettings.SolraliaApiUrl);
            Assert.True(SecureAppSettings.SentryEnabled);

            // The preferences moved to the encrypted file, and the writers follow them there.
            Assert.False(File.Exists(plain));
            Assert.True(SettingsManager.Exists);
            ((MainWindowViewModel)window.DataContext!).UIToneToggleCommand.Execute(false);
            Assert.False(File.Exists(plain));
            // A later preference change is written to the encrypted file, not to a new plain one.
            Assert.Contains("\"UITone\": false", EncryptionService.Decrypt(File.ReadAllText(encrypted)));
        }
        finally
        {
            SecureAppSettings.ClearSecureConfiguration();
            App.UserPreferences.DeveloperMode = false;
            App.UserPreferences.UITone = true;
            File.Delete(encrypted);
            // Restores the plain file from its backup when one exists, and then saves the
            // preferences, so later tests find plain settings again.
            if (File.Exists(plain + ".backup")) File.Move(plain + ".backup", plain, true);
            SettingsManager.Save(App.UserPreferences);
        }
    }

    [AvaloniaFact]
    public async Task TheSecureConfigurationExportsAndImportsStillEncrypted()
    {
        StartMain();
        var file = Path.Combine(Path.GetTempPath(), $"minedor-secure-{Guid.NewGuid():N}.json");
        try
        {
            SecureAppSettings.UpdateSecureConfiguration("exported-key");
            await SecureAppSettings.ExportSecureConfigurationAsync(file);
            // The exported file does not hold the key in plain text.
            Assert.DoesNotContain("exported-key", File.ReadAllText(file));

            SecureAppSettings.ClearSecureConfiguration();
            // After clearing, the key reads as its placeholder until the import.
            Assert.Equal("YOUR_API_KEY", SecureAppSettings.SolraliaApiKey);
            await SecureAppSettings.ImportSecureConfigurationAsync(file);
            Assert.Equal("exported-key", SecureAppSettings.SolraliaApiKey);
        }
        finally
        {
            SecureAppSettings.ClearSecureConfiguration();
        }
    }

    // --- First run and uninstall ---

    [AvaloniaFact]
    public void TheFirstRunAnswersWriteTheSignInEntryTheShortcutAndTheDontLaunchFlag()
    {
        // No settings file makes Start open the first-run dialog.
        File.Delete(TestApp.SettingsFile);
        var dialog = Assert.IsType<FirstRunDialogView>(TestApp.Start());
        var vm = dialog.ViewModel!;
        vm.StartWithWindows = true;
        vm.CreateDesktopShortcut = true;
        // LaunchNow off is what writes the DoNotLaunch flag checked below.
        vm.LaunchNow = false;
        var closed = false;
        dialog.Closed += (_, _) => closed = true;

        vm.ContinueCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.True(closed);
        Assert.NotNull(RunKey.GetValue("MineDor"));
        var shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "MineDor.desktop");
        // The desktop shortcut's Exec line is the quoted path of the running executable.
        Assert.Equal($"\"{Environment.ProcessPath}\"", DesktopEntry.ReadExec(shortcut));
        Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MineDor", "DoNotLaunch.flag")));

        // A second first run with both options off has to remove the entry and the shortcut that
        // the first run made.
        File.Delete(TestApp.SettingsFile);
        dialog = Assert.IsType<FirstRunDialogView>(TestApp.Start());
        dialog.ViewModel!.StartWithWindows = false;
        dialog.ViewModel.CreateDesktopShortcut = false;
        dialog.ViewModel.ContinueCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Null(RunKey.GetValue("MineDor"));
        Assert.False(File.Exists(shortcut));
        // With LaunchNow left as the new view model has it, the main window follows the dialog.
        Assert.IsType<MainWindow>(App.GetMainWindow());
    }

    [AvaloniaFact]
    public void TheUninstallDialogRemovesTheDataFoldersOrKeepsThem()
    {
        // Writes settings first, so "Keep settings" has a file to keep.
        SettingsManager.Save(SettingsManager.Load());
        var local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MineDor");
        Directory.CreateDirectory(local);
        try
        {
            // The --uninstall argument makes Start open the uninstall dialog.
            var dialog = Assert.IsType<UninstallDialogView>(TestApp.Start("--uninstall"));
            TestApp.Find<Button>(dialog, b => b.Content as string == "Keep settings").Command!.Execute(null);
            Dispatcher.UIThread.RunJobs();
            Assert.True(File.Exists(TestApp.SettingsFile));

            dialog = Assert.IsType<UninstallDialogView>(TestApp.Start("--uninstall"));
            TestApp.Find<Button>(dialog, b => b.Content as string == "Remove all data").Command!.Execute(null);
            Dispatcher.UIThread.RunJobs();
            // Removing all data deletes both the config folder and the local data folder.
            Assert.False(Directory.Exists(ConfigDir));
            Assert.False(Directory.Exists(local));
        }
        finally
        {
            // Recreates the config folder, its Logs folder and the settings, so later tests find
            // them.
            Directory.CreateDirectory(Path.Combine(ConfigDir, "Logs"));
            SettingsManager.Save(SettingsManager.Load());
        }
    }

    // --- Info dialogs ---

    [AvaloniaFact]
    public void TheFourInfoIconsEachOpenTheirDialog()
    {
        var window = StartMain();
        // The info icons are the FASymbolIcons whose Symbol is Help.
        var icons = window.GetLogicalDescendants().OfType<FASymbolIcon>().Where(i => i.Symbol.ToString() == "Help").ToList();
        var titles = new List<string>();
        foreach (var icon in icons)
        {
            // Raises Tapped directly; no pointer event is passed with it.
            icon.RaiseEvent(new TappedEventArgs(InputElement.TappedEvent, null!));
            // Exactly one dialog must be open, so no earlier dialog is still shown.
            WaitFor(() => OpenDialogs(window).Count == 1);
            titles.Add((string)OpenDialog(window)!.Title!);
            Answer(window, FAContentDialogResult.Primary);
        }
        // The titles follow the order in which the icons appear in the window.
        Assert.Equal(["Dynamic Lighting", "Screen React Performance Modes", "Sound Mode", "Equalizer"], titles);
    }
}
