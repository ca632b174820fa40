using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using MineDor.Services;
using MineDor.ViewModels;
using MineDor.Views;
using MineDorBootloader;
using MineDorSpeaker;
using Solralia.Common.Models.DTO.v2;

namespace MineDor.Tests;

/// <summary>
/// The cloud API, registration and firmware jobs, each from the app's start, against the stand-ins:
/// the speaker in-process (MINEDOR_SPEAKER), the API server and the bootloader as processes from the
/// test output, the API reached through the app's own secure configuration, the bootloader's port
/// through the by-id folder that MINEDOR_SERIAL_BY_ID names.
/// </summary>
public sealed class CloudTests : IDisposable
{
    const string Key = "test-key";
    const string SpeakerMac = "00-1A-7D-DA-71-13";
    readonly SpeakerServer _speaker = SpeakerServer.Start(new Speaker(), "127.0.0.1:0");
    readonly string _data = Directory.CreateTempSubdirectory("minedor-api").FullName;
    readonly int _port = FreePort();
    readonly HttpClient _http = new();
    readonly List<Process> _processes = [];
    MainWindow _window = null!;
    string _key = Key;

    public CloudTests()
    {
        Environment.SetEnvironmentVariable("MINEDOR_SPEAKER", _speaker.EndPoint.ToString());
        Environment.SetEnvironmentVariable("MINEDOR_SERIAL_BY_ID", Directory.CreateTempSubdirectory("minedor-by-id").FullName);
        foreach (var stale in Directory.GetFiles(Path.GetTempPath(), "PM21L_*.bin")) File.Delete(stale);
        Release("1.1.0");
        Run("SolraliaApi.dll", "--urls", $"http://127.0.0.1:{_port}", "--ApiKey", Key, "--DataFolder", _data);
        _http.DefaultRequestHeaders.Add(SolraliaApiService.ApiKeyHeader, Key);
        WaitFor(() => { try { return _http.GetAsync(Api("v2/UserProduct")).Result.IsSuccessStatusCode; } catch { return false; } }, 30000);
        // A fresh server knows no speaker: neither does the app.
        var preferences = SettingsManager.Load();
        preferences.RegisteredMacAddresses.Clear();
        SettingsManager.Save(preferences);
    }

    public void Dispose()
    {
        TestApp.Stop();
        Environment.SetEnvironmentVariable("MINEDOR_SPEAKER", null);
        Environment.SetEnvironmentVariable("MINEDOR_SERIAL_BY_ID", null);
        _speaker.Dispose();
        foreach (var process in _processes.Where(p => !p.HasExited)) process.Kill(true);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    string Api(string path) => $"http://127.0.0.1:{_port}/api/{path}";

    /// <summary>A stand-in from the test output, its output lines collected.</summary>
    (Process process, List<string> output) Run(string dll, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        var process = Process.Start(start)!;
        _processes.Add(process);
        var output = new List<string>();
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return (process, output);
    }

    /// <summary>A firmware release in the API's folder, as the bootloader takes it.</summary>
    void Release(string version)
    {
        var folder = Directory.CreateDirectory(Path.Combine(_data, "firmware", "41")).FullName;
        File.WriteAllBytes(Path.Combine(folder, $"PM21L_{version}.bin"), FirmwareImage.Make(version));
    }

    /// <summary>The bootloader alone (a speaker left in it).</summary>
    (Process process, List<string> output) Bootloader(params string[] args)
    {
        var (process, output) = Run("MineDorBootloader.dll", args);
        WaitFor(() => { lock (output) return output.Any(l => l.StartsWith("bootloader on")); });
        return (process, output);
    }

    List<UserProductModel> Registrations() => _http.GetFromJsonAsync<List<UserProductModel>>(Api("v2/UserProduct")).Result!;

    MainWindowViewModel Start(bool waitForSpeaker = true)
    {
        // The Encryption screen's way of pointing the app at its API.
        SecureAppSettings.UpdateSecureConfiguration(apiKey: _key, apiUrl: Api(""));
        _window = (MainWindow)TestApp.Start();
        var vm = (MainWindowViewModel)_window.DataContext!;
        if (waitForSpeaker) WaitFor(() => vm.CurrentDevice?.DataLoaded == true && vm.FirmwareVersion != "Not Available");
        return vm;
    }

    static void WaitFor(Func<bool> condition, int ms = 20000)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        while (!condition())
        {
            if (DateTime.Now > end) throw new TimeoutException("the condition did not hold in time");
            // The dispatcher's own loop for a moment: it runs the timers too, which RunJobs leaves.
            using var moment = new CancellationTokenSource(20);
            Dispatcher.UIThread.MainLoop(moment.Token);
        }
    }

    /// <summary>The dialog with this title once it shows; its text and the dialog are returned.</summary>
    FAContentDialog Dialog(string title, int ms = 20000)
    {
        FAContentDialog? found = null;
        WaitFor(() => (found = _window.GetVisualDescendants().OfType<FAContentDialog>().FirstOrDefault(d => Equals(d.Title, title) && d.IsVisible)) != null, ms);
        return found!;
    }

    static void Close(FAContentDialog dialog, FAContentDialogResult result = FAContentDialogResult.Primary)
    {
        dialog.Hide(result);
        Dispatcher.UIThread.RunJobs();
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void AnUnknownSpeakerIsRegisteredOnceWithItsProductAndSerialAndAKnownOneIsNotSentAgain()
    {
        Start();
        WaitFor(() => Registrations().Count == 1);
        var registration = Registrations().Single();
        Assert.Equal((41, SpeakerMac, "MD07024A0B00417", -1), (registration.ProductId, registration.MacAddress, registration.SerialNumber, registration.UserId));
        WaitFor(() => App.UserPreferences.RegisteredMacAddresses.Contains(SpeakerMac));

        // Known to the server but not to this app (a new install): it asks, and does not send it again.
        App.UserPreferences.RegisteredMacAddresses.Clear();
        SettingsManager.Save(App.UserPreferences);
        TestApp.Stop();
        Start();
        WaitFor(() => App.UserPreferences.RegisteredMacAddresses.Contains(SpeakerMac));
        Assert.Single(Registrations());
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void AWrongKeyIsRefusedAndTheCheckReportsAnError()
    {
        _key = "wrong-key";
        var vm = Start();
        vm.ManualCheckFirmwareUpdateCommand.Execute(null);
        Close(Dialog("Firmware Update Error"));
        Assert.Empty(Registrations());
        Assert.DoesNotContain(SpeakerMac, App.UserPreferences.RegisteredMacAddresses);
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void TheFirmwareCheckSaysUpToDateForAnOlderReleaseAndOffersANewerOne()
    {
        var vm = Start();
        WaitFor(() => Registrations().Count == 1);
        vm.ManualCheckFirmwareUpdateCommand.Execute(null);
        Assert.Equal("Your device is already up to date.", Dialog("Firmware Update").Content);
        Close(Dialog("Firmware Update"));
        WaitFor(() => !vm.ManualCheckFirmwareUpdateCommand.IsRunning);

        Release("1.3.0");
        vm.ManualCheckFirmwareUpdateCommand.Execute(null);
        Assert.Contains("Version: 1.3.0", (string)Dialog("Firmware Update Available").Content!);
        Close(Dialog("Firmware Update Available"), FAContentDialogResult.Secondary);
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void AnAcceptedUpdateIsFlashedThroughTheBootloaderAndTheSpeakerComesBackWithIt()
    {
        Release("1.3.0");
        var vm = Start();
        WaitFor(() => Registrations().Count == 1);
        vm.ManualCheckFirmwareUpdateCommand.Execute(null);
        Close(Dialog("Firmware Update Available"));
        Dialog("Firmware Update Successful!", 90000);
        WaitFor(() => vm.CurrentDevice?.FirmwareVersion == "1.3.0", 30000);
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void AnInterruptedUpdateResumesOnTheBootloaderPortAndAStalledTransferIsRetried()
    {
        _speaker.Speaker.Plug(false);
        File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "PM21L_1.3.0.bin"), FirmwareImage.Make("1.3.0"));
        var (bootloader, output) = Bootloader("--stop-after", "4096");
        Start(waitForSpeaker: false);
        Close(Dialog("Product Connection Restored", 30000));
        WaitFor(() => bootloader.HasExited, 90000);
        Assert.Equal(0, bootloader.ExitCode);
        lock (output) Assert.Equal(["stopped answering at offset 4128", "flashed 1.3.0"], output.Where(l => l.StartsWith("stopped") || l.StartsWith("flashed")));
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void TheAutomaticCheckRunsAtItsScheduledTimeOnlyWhileItsToggleIsOnAndFlashesANewerRelease()
    {
        var vm = Start();
        WaitFor(() => Registrations().Count == 1);

        // The server stamps each check on the registration.
        var registered = Registrations().Single().LastCheckedForFirmwareUpdates;

        vm.ToggleAutoProductUpdateCommand.Execute(false);
        vm.SetAutoProductUpdateTimeCommand.Execute(DateTime.Now.TimeOfDay + TimeSpan.FromSeconds(1));
        var end = DateTime.Now.AddSeconds(2.5);
        WaitFor(() => DateTime.Now > end);
        Assert.Equal(registered, Registrations().Single().LastCheckedForFirmwareUpdates);

        Release("1.3.0");
        vm.ToggleAutoProductUpdateCommand.Execute(true);
        vm.SetAutoProductUpdateTimeCommand.Execute(DateTime.Now.TimeOfDay + TimeSpan.FromSeconds(1));
        Assert.True(App.UserPreferences.AutoProductUpdate);
        WaitFor(() => Registrations().Single().LastCheckedForFirmwareUpdates > registered);
        WaitFor(() => vm.CurrentDevice?.FirmwareVersion == "1.3.0", 90000);
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void RepeatedReconnectsOfferBootLoopRecoveryOnceAnOpenDialogClosesAgainAfterAStableSpellAndItFlashesTheLatestFirmware()
    {
        var vm = Start();
        void Pause(double seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            WaitFor(() => DateTime.Now > end, (int)(seconds * 1000) + 20000);
        }
        void Reconnects()
        {
            for (int i = 0; i < 6; i++)
            {
                // Each state is held past the app's one-second HID and monitor ticks, so each one is seen.
                _speaker.Speaker.Plug(i % 2 == 1);
                Pause(2.5);
            }
        }

        // The loop is seen while another dialog is open: the offer waits for it.
        vm.ManualCheckFirmwareUpdateCommand.Execute(null);
        var upToDate = Dialog("Firmware Update");
        Reconnects();
        Assert.DoesNotContain(_window.GetVisualDescendants().OfType<FAContentDialog>(), d => Equals(d.Title, "Device Boot Loop Detected"));
        Close(upToDate);
        Close(Dialog("Device Boot Loop Detected", 30000), FAContentDialogResult.Secondary);

        // A connection stable for the 30-second window clears the detection: a new loop is offered again.
        // The last change is seen up to two ticks after its plug, and cleared on the first check past the window.
        Pause(34);
        Reconnects();
        Close(Dialog("Device Boot Loop Detected", 30000));
        // No firmware file is left, so the product's latest (1.1.0) is downloaded and flashed.
        Assert.Equal("Firmware update was successful! Device will now reboot.", Dialog("Firmware Update", 90000).Content);
        WaitFor(() => System.Text.Encoding.ASCII.GetString(_speaker.Speaker.State, 35, 5) == "1.1.0");
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void DevelopersFirmwareFileAndPeqFileReachTheSpeaker()
    {
        var vm = Start();
        // Behind the developer gate (its password is not here), as its seven logo clicks leave it.
        App.UserPreferences.DeveloperMode = true;
        try
        {
            var peq = Path.Combine(_data, "peq.json");
            File.WriteAllText(peq, """[{"Index":0,"Type":0,"Fc":60,"Gain":4.5,"Q":1.0},{"Index":1,"Type":0,"Fc":150,"Gain":0,"Q":1.0},{"Index":2,"Type":0,"Fc":400,"Gain":0,"Q":1.0},{"Index":3,"Type":0,"Fc":1000,"Gain":-3,"Q":1.0},{"Index":4,"Type":0,"Fc":3500,"Gain":0,"Q":1.0},{"Index":5,"Type":0,"Fc":8000,"Gain":2,"Q":1.0}]""");
            vm.ManualSetPEQCommandCommand.Execute(new Uri(peq));
            WaitFor(() => BitConverter.ToInt16(_speaker.Speaker.State, 66) == (short)(4.5 * 256));

            var image = Path.Combine(_data, "PM21L_1.4.0.bin");
            File.WriteAllBytes(image, FirmwareImage.Make("1.4.0"));
            vm.ManualFirmwareUpdateCommand.Execute(image);
            WaitFor(() => vm.CurrentDevice?.FirmwareVersion == "1.4.0", 90000);
        }
        finally
        {
            App.UserPreferences.DeveloperMode = false;
            SettingsManager.Save(App.UserPreferences);
        }
    }

    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void TheAppUpdateButtonChecksTheFeedThatTheSettingsName()
    {
        // A local feed holding the version this (installed) app runs.
        var feed = Directory.CreateTempSubdirectory("minedor-feed").FullName;
        File.WriteAllText(Path.Combine(feed, "releases.linux.json"),
            """{"Assets":[{"PackageId":"MineDor","Version":"1.0.0","Type":"Full","FileName":"MineDor-1.0.0-full.nupkg","SHA1":"00","SHA256":"00","Size":1}]}""");
        SecureConfigService.SetSecureValue("App_UpdateUrl", feed);
        Velopack.VelopackApp.Build().SetLocator(new Velopack.Locators.TestVelopackLocator("MineDor", "1.0.0", Directory.CreateTempSubdirectory("minedor-packages").FullName, null)).Run();
        try
        {
            var vm = Start(waitForSpeaker: false);
            vm.ManualCheckAppUpdateCommand.Execute(null);
            Assert.Equal("MineDor is up to date.", Dialog("App Update").Content);
        }
        finally
        {
            // Back to this process's own (not installed) state for the tests after this one.
            Velopack.VelopackApp.Build().SetLocator(Velopack.Locators.VelopackLocator.CreateDefaultForPlatform(new Velopack.Locators.DefaultProcessImpl(null), null)).Run();
            SecureConfigService.RemoveSecureValue("App_UpdateUrl");
        }
    }
}
