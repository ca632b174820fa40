using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using MineDor.Controls;
using MineDor.Data;
using MineDor.Enums;
using MineDor.Models;
using MineDor.Services;
using MineDor.ViewModels;
using MineDor.Views;
using MineDorSpeaker;

namespace MineDor.Tests;

/// <summary>
/// The jobs on the speaker, each from the app's start, with the speaker stand-in served in-process
/// on a free 127.0.0.1 port that the MINEDOR_SPEAKER setting names.
/// </summary>
public sealed class DeviceTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port; EndPoint then gives the bound address handed to the
    /// app.
    /// </summary>
    readonly SpeakerServer _server = SpeakerServer.Start(new Speaker(), "127.0.0.1:0");
    Speaker Speaker => _server.Speaker;
    MainWindow _window = null!;
    MainWindowViewModel _vm = null!;

    /// <summary>
    /// Set before any Connect, so the app started by the test finds this server.
    /// </summary>
    public DeviceTests() => Environment.SetEnvironmentVariable("MINEDOR_SPEAKER", _server.EndPoint.ToString());

    public void Dispose()
    {
        TestApp.Stop();
        Environment.SetEnvironmentVariable("MINEDOR_SPEAKER", null);
        _server.Dispose();
    }

    /// <summary>
    /// Starts the app and waits until it has connected to the speaker: ConnectToDevice's last step
    /// hands the speaker's light mode (Rainbow, byte 0, which raises no change event) to the view model.
    /// </summary>
    MainWindowViewModel Connect()
    {
        SettingsManager.Save(SettingsManager.Load());
        _window = (MainWindow)TestApp.Start();
        _vm = (MainWindowViewModel)_window.DataContext!;
        WaitFor(() => _vm.CurrentDevice?.DataLoaded == true && _vm.FirmwareVersion != "Not Available" && _vm.LightsOn);
        return _vm;
    }

    /// <summary>Runs the UI thread until the condition holds. Headless, no dispatcher timer fires, so
    /// HidService's one-second device check is run here at its pace.</summary>
    static void WaitFor(Func<bool> condition, int ms = 15000)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        // Found by name through reflection: if RefreshDevices is renamed, GetMethod returns null
        // and the first Invoke throws NullReferenceException.
        var check = typeof(HidService).GetMethod("RefreshDevices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        // Starting at now makes the first pass run a device check at once.
        var nextCheck = DateTime.Now;
        while (!condition())
        {
            if (DateTime.Now > end) throw new TimeoutException("the condition did not hold in time");
            // HidService can be null before the app has made it; nextCheck is then not advanced,
            // so the check is tried again on the next pass.
            if (DateTime.Now >= nextCheck && App.HidService != null)
            {
                check.Invoke(App.HidService, null);
                nextCheck = DateTime.Now.AddSeconds(1);
            }
            // The 20 ms sleep paces the loop: the condition is polled up to about 50 times a
            // second, and the device check runs about once a second, so the default 15000 ms
            // allows about 15 checks.
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
        // Runs work queued during the final pass before the caller asserts.
        Dispatcher.UIThread.RunJobs();
    }

    static void Wait(int ms)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        // The extra 1000 ms keeps WaitFor's timeout from firing before the wait itself ends:
        // Wait(300) gets a 1300 ms limit.
        WaitFor(() => DateTime.Now > end, ms + 1000);
    }

    byte State(int offset) => Speaker.State[offset];
    /// <summary>
    /// Copies the range out of the live state, so Assert.Equal compares a snapshot of the bytes.
    /// </summary>
    byte[] State(int offset, int count) => Speaker.State.AsSpan(offset, count).ToArray();

    static FAContentDialog Dialog(Window window)
    {
        FAContentDialog? dialog = null;
        // Takes the first content dialog anywhere in the window's visual tree, waiting up to
        // WaitFor's default 15 seconds.
        WaitFor(() => (dialog = window.GetVisualDescendants().OfType<FAContentDialog>().FirstOrDefault()) != null);
        return dialog!;
    }

    /// <summary>
    /// Raises Click straight on the button whose content equals the text; First throws if no such
    /// button is shown.
    /// </summary>
    static void Press(FAContentDialog dialog, string text) =>
        dialog.GetVisualDescendants().OfType<Button>().First(b => Equals(b.Content, text)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public void PluggingInConnectsWakesAndShowsTheStateUnpluggingGoesHome()
    {
        Speaker.Set(46, 0);                   // powered down
        Speaker.Set(Speaker.Fields["sound"], 2);
        Speaker.Set(Speaker.Fields["sub"], 26);
        Speaker.Set(Speaker.Fields["night"], 1);
        var vm = Connect();

        Assert.Equal("DeviceControl", vm.ActiveTab);
        Assert.Equal(1, State(46));           // PowerState 1 sent
        // The raw sound value 2 shows as index 1, and the raw subwoofer value 26 shows as level 6.
        Assert.Equal(1, vm.SelectedSoundModeIndex);
        Assert.Equal(6, vm.SubwooferLevel);
        Assert.True(vm.NightMode);
        Assert.Equal("1.02", vm.FirmwareVersion);
        Assert.Equal("00:1A:7D:DA:71:13", vm.MacAddress);
        Assert.Equal("MD07024A0B00417", vm.FullSerialNumber);

        // The unplug is noticed by a device check that runs inside the WaitFor below.
        Speaker.Plug(false);
        WaitFor(() => vm.ActiveTab == "HomeView");
        Assert.Null(vm.CurrentDevice);
        Assert.Empty(vm.ConnectedDevices);
    }

    [AvaloniaFact]
    public void AChangeMadeOnTheSpeakerShowsInTheApp()
    {
        var vm = Connect();
        var received = new List<string>();
        // Subscribed after Connect, so the log holds only what the app sends after these changes.
        Speaker.Log += line => { lock (received) received.Add(line); };
        Speaker.Set(Speaker.Fields["light"], 3);
        Speaker.Set(Speaker.Fields["sound"], 3);
        Speaker.Set(Speaker.Fields["tones"], 0);
        Speaker.Set(Speaker.Fields["led"], 40);
        WaitFor(() => vm.SelectedLightModeIndex == 3 && vm.SelectedSoundModeIndex == 2 && !vm.SelectedUITones && vm.BrightnessLevel == 40);
        Assert.Equal("Aurora", vm.SelectedLightModeItem?.Key);
        // Leaves 300 ms for any command the app might send back to arrive before the log is
        // checked.
        Wait(300);
        lock (received) Assert.DoesNotContain(received, l => l.StartsWith("command 0x0F")); // the LED level is shown, not sent back

        Speaker.Set(Speaker.Fields["light"], (byte)LightMode.DynamicLighting);
        WaitFor(() => vm.IsDynamicLightingEnabled && vm.SelectedLightModeIndex == 6);
    }

    [AvaloniaFact]
    public async Task LightingControlsReachTheSpeaker()
    {
        var vm = Connect();

        await vm.SetLightModeCommand.ExecuteAsync("Static");
        Assert.Equal(2, State(13));
        WaitFor(() => vm.SelectedLightModeIndex == 2); // the app follows the speaker's report
        await vm.SetLightsOffCommand.ExecuteAsync(true);
        // Lights off is sent as mode 10 at offset 13; turning them on again restores mode 2, the
        // Static mode set above.
        Assert.Equal(10, State(13));
        WaitFor(() => !vm.LightsOn);
        await vm.SetLightsOffCommand.ExecuteAsync(false);
        Assert.Equal(2, State(13));

        vm.BrightnessLevel = 40;              // the slider; LedLevel [02, level]
        WaitFor(() => State(51) == 40);

        await vm.SetPrimaryColorCommand.ExecuteAsync(Color.FromRgb(0, 0x80, 0xFF));
        Assert.Equal(new byte[] { 0, 0x80, 0xFF }, State(54, 3));
        WaitFor(() => vm.CustomColor?.Primary == Color.FromRgb(0, 0x80, 0xFF)); // read back before the next pick
        await vm.SetSecondaryColorCommand.ExecuteAsync(Color.FromRgb(0x11, 0x22, 0x33));
        WaitFor(() => State(57) == 0x11);
        Assert.Equal(new byte[] { 0, 0x80, 0xFF, 0x11, 0x22, 0x33 }, State(54, 6));

        vm.RainbowDefaultCustomToggle = false;
        // Switching the toggle off and then on raises a change, which sends Default and zeroes the
        // six colour bytes at offsets 54 to 59.
        vm.RainbowDefaultCustomToggle = true; // Default: the device's own colours
        Assert.Equal(new byte[6], State(54, 6));
        foreach (var mode in new[] { "Static", "Breathe" })
        {
            await vm.SetLightModeCommand.ExecuteAsync(mode);
            await vm.SetPrimaryColorCommand.ExecuteAsync(Color.FromRgb(0, 0xFF, 1));
            WaitFor(() => vm.SelectedLightModeItem?.Key == mode && vm.CustomColor?.Primary == Color.FromRgb(0, 0xFF, 1));
            var panel = TestApp.Find<TextBlock>(_window, t => t.Text == $"{mode}: Custom" && t.IsEffectivelyVisible);
            // Clicks 2, 2 inside the visible "<mode>: Custom" text, translated into window
            // coordinates; the click resets the colours to zero.
            var at = panel.TranslatePoint(new Point(2, 2), _window)!.Value;
            _window.MouseDown(at, MouseButton.Left);
            _window.MouseUp(at, MouseButton.Left);
            Assert.Equal(new byte[6], State(54, 6));
        }

        await vm.SetLightModeCommand.ExecuteAsync("Aurora");
        WaitFor(() => vm.SelectedLightModeIndex == 3);
        vm.AuroraCoolWarmToggle = false;      // warm
        WaitFor(() => State(54) == 0xFF);
        Assert.Equal(new byte[] { 0xFF, 0, 0, 0xFF, 0x7F, 0 }, State(54, 6));

        await vm.SetLightModeCommand.ExecuteAsync("Music React");
        Assert.Equal(4, State(13));
        await vm.SetMusicReactColorCommand.ExecuteAsync(vm.MusicReactColors.First(c => c.Name == "Cyan Blue"));
        Assert.Equal(new byte[] { 0, 0xFF, 0xFF, 0, 0, 0xFF }, State(54, 6));
        Assert.Equal("Cyan Blue", App.UserPreferences.MusicReactPreset);
    }

    [AvaloniaFact]
    public async Task SoundModeSubwooferInputAndPlaybackReachTheSpeaker()
    {
        var vm = Connect();

        await vm.SetSoundModeCommand.ExecuteAsync("Virtual Surround");
        Assert.Equal(3, State(11));
        // Virtual Surround's curve as the chart's first series: 6 followed by five 9s.
        Assert.Equal([6, 9, 9, 9, 9, 9], ((LiveChartsCore.SkiaSharpView.LineSeries<double>)vm.SoundModeSeries[0]).Values!);

        await vm.SetSubLevelCommand.ExecuteAsync(-6.0);
        // A subwoofer level of -6.0 is stored as 14 at offset 9.
        Assert.Equal(14, State(9));

        // The speaker is put on input 1 first, so a 0 at offset 6 can only come from the BT
        // command.
        Speaker.Set(Speaker.Fields["input"], 1);
        await vm.ChangeInputCommand.ExecuteAsync("BT");
        Assert.Equal(0, State(6));

        await vm.ControlPlaybackCommand.ExecuteAsync("PlayPause");
        Assert.Equal(1, State(10));
        // Each PlayPause flips offset 10 between 1 and 0.
        await vm.ControlPlaybackCommand.ExecuteAsync("PlayPause");
        Assert.Equal(0, State(10));
    }

    [AvaloniaFact]
    public async Task EqPresetsAndDraggedBandsReachTheSpeakerAndACustomCurveIsKept()
    {
        var vm = Connect();
        // Each preset's six bands are concatenated as bytes: 48 bytes from offset 60 gives 8 bytes
        // per band.
        byte[] Bands(int preset) => EqPresets.Presets[preset].SelectMany(b => b.ToBytes()).ToArray();

        vm.SelectedEqPresetIndex = 2;
        await vm.SetEQPresetCommand.ExecuteAsync(null);
        Assert.Equal(Bands(2), State(60, 48));

        // Dragging bands into the Rock curve selects Rock.
        _window.GetVisualDescendants().OfType<TabControl>().First(t => t.Name == null).SelectedIndex = 1; // Sound
        Wait(300);
        var rock = EqPresets.Presets[4];
        // Gains are set on the model directly; the drag-completed event raised on Band3 is what
        // makes the app match and send the curve.
        for (int i = 0; i < 6; i++) vm.CurrentPeqValues[i].Gain = rock[i].Gain;
        var band3 = _window.GetVisualDescendants().OfType<SolraliaSlider>().First(s => s.Name == "Band3Slider");
        band3.RaiseEvent(new UserDragCompletedEventArgs(SolraliaSlider.UserDragCompletedEvent, band3, band3.Value));
        WaitFor(() => State(60, 48).SequenceEqual(Bands(4)));
        Assert.Equal(4, vm.SelectedEqPresetIndex);

        // A curve that matches no preset is Custom, saved to the preferences and sent.
        vm.CurrentPeqValues[2].Gain = 5.5f;
        band3.RaiseEvent(new UserDragCompletedEventArgs(SolraliaSlider.UserDragCompletedEvent, band3, band3.Value));
        // Offset 76 holds band 2: 60 + 2 × 8.
        WaitFor(() => EQBand.Parse(State(76, 8)).Gain == 5.5f);
        // Index 6 is Custom, chosen because the curve matches no preset.
        Assert.Equal(6, vm.SelectedEqPresetIndex);
        Assert.Equal(5.5f, SettingsManager.Load().CustomPeqValues[2].Gain);

        // Custom chosen again after another preset restores the saved curve.
        vm.SelectedEqPresetIndex = 0;
        await vm.SetEQPresetCommand.ExecuteAsync(null);
        vm.SelectedEqPresetIndex = 6;
        await vm.SetEQPresetCommand.ExecuteAsync(null);
        // The curve sent again is the one kept in the preferences.
        Assert.Equal(5.5f, EQBand.Parse(State(76, 8)).Gain);
    }

    [AvaloniaFact]
    public async Task NightModeAutoStandbyAndUiTonesReachTheSpeaker()
    {
        var vm = Connect();

        await vm.SetNightModeCommand.ExecuteAsync(true);
        Assert.Equal(1, State(41));
        await vm.SetAutoStandbyModeCommand.ExecuteAsync(false);
        Assert.Equal(0, State(45));
        WaitFor(() => !vm.AutoStandby);

        await vm.SetAutoStandbyTimerCommand.ExecuteAsync(300);
        // 300 seconds is sent little-endian: 0x2C, 0x01 is 0x012C, which is 300.
        Assert.Equal(new byte[] { 0x2C, 0x01 }, State(49, 2));
        WaitFor(() => vm.SelectedAutoStandbyItem?.Key == "5 Minutes");
        // The timer the view model holds matches the speaker's byte at offset 48.
        Assert.Equal(State(48), vm.CurrentDevice!.AutoStandbyTimer);

        await vm.UIToneToggleCommand.ExecuteAsync(false);
        Assert.Equal(0, State(52));
        // The tone setting is saved to the preferences file as well as sent.
        Assert.False(SettingsManager.Load().UITone);
    }

    [AvaloniaFact]
    public async Task FactoryResetIsSentOnlyAfterTheConfirmation()
    {
        var vm = Connect();
        await vm.SetLightModeCommand.ExecuteAsync("Breathe");
        await vm.SetNightModeCommand.ExecuteAsync(true);

        var declined = vm.FactoryResetCommand.ExecuteAsync(null);
        Press(Dialog(_window), "No");
        WaitFor(() => declined.IsCompleted);
        // Declining leaves the Breathe mode, 1, at offset 13.
        Assert.Equal(1, State(13));

        var confirmed = vm.FactoryResetCommand.ExecuteAsync(null);
        Press(Dialog(_window), "Yes");
        WaitFor(() => confirmed.IsCompleted);
        // The reset zeroes light mode and night mode, while the version bytes from offset 35 stay
        // as they were.
        Assert.Equal(0, State(13));
        Assert.Equal(0, State(41));
        Assert.Equal("1.02."u8.ToArray(), State(35, 5)); // identity kept
        WaitFor(() => !vm.NightMode);
    }

    [AvaloniaFact]
    public async Task APickedColourIsKeptPerDeviceAndRestoredOnReconnect()
    {
        var vm = Connect();
        await vm.SetLightModeCommand.ExecuteAsync("Static");
        await vm.SetPrimaryColorCommand.ExecuteAsync(Color.FromRgb(0x12, 0x34, 0x56));

        Speaker.Plug(false);
        WaitFor(() => vm.CurrentDevice == null);
        // The byte at offset 54 is changed while the device is away, so the colour written below
        // must come from the saved per-device preference.
        Speaker.Set(54, 0xEE);                // the colour changed while away
        Speaker.Plug(true);
        WaitFor(() => vm.CurrentDevice?.DevicePreferences != null);

        await vm.SetLightModeCommand.ExecuteAsync("Breathe");
        Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, State(54, 3));
        // Opens the app's per-device preferences file by name; using disposes it at the end of the
        // test.
        using var db = new DevicePreferenceService("device_preferences.db");
        Assert.Equal(Color.FromRgb(0x12, 0x34, 0x56), db.GetPreferences("00:1A:7D:DA:71:13")!.PrimaryColor);
    }

    [AvaloniaFact]
    public void ASleepingSpeakerIsWokenAndItsStateFollowedAgain()
    {
        var vm = Connect();
        Speaker.Sleep();
        Wait(2500);                           // read asleep, woken, five seconds' pause
        Speaker.Set(Speaker.Fields["light"], 1);
        // The longer limit covers the wake-up pause before state is read again.
        WaitFor(() => vm.SelectedLightModeIndex == 1, 10000);
        Assert.NotNull(vm.CurrentDevice);
    }
}
