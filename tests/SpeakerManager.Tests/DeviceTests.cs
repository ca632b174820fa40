/*
 * Drives the whole app headless against a Device from SpeakerManagerDevice running in the test
 * process. The app reaches it by UDP discovery on the loopback interface or through a socat serial
 * pair. Each UI test starts the app with TestApp.Start, waits for the device to be listed,
 * connects, and makes edits through view models or simulated mouse and keyboard input. It then
 * checks the result in the device's Parameters or Files, always read inside lock (device.Sync).
 * Held maps a parameter to the device's key and returns the raw integer stored there. The plain
 * Fact tests check COBS framing, the EQ response math and packet parsing without the UI.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.LogicalTree;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Controls;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views;
using SpeakerManagerDevice;
using static SpeakerManager.Services.DataProtocol;
using static SpeakerManager.Tests.PresetDeviceTests;
using static SpeakerManager.Tests.SettingsTests;

namespace SpeakerManager.Tests;

/// <summary>The app from its start against the stand-in device (stubs/SpeakerManagerDevice) on 127.0.0.1.</summary>
public class DeviceTests
{
    /// <summary>
    /// The static constructor runs before the first test of the class, so every app start in these
    /// tests aims discovery at 127.0.0.1.
    /// </summary>
    static DeviceTests() => Environment.SetEnvironmentVariable("SPEAKERMANAGER_DISCOVERY", "127.0.0.1");

    /// <summary>Starts the app, picks lo and waits for the device to be listed.</summary>
    internal static (MainViewModel, DeviceViewModel) Discover()
    {
        TestApp.Start();
        var main = App.MainViewModel;
        main.RefreshNetworkInterface();
        // Single throws unless exactly one interface is named "lo", which is where the device
        // answers.
        main.CurrentNetworkInterface = main.NetworkInterfaceViewModels.Single(n => n.Name == "lo");
        DeviceViewModel dvm = null;
        // The assignment inside the lambda keeps the match, so it can be returned once Until stops
        // polling.
        Until(() => (dvm = main.DeviceViewModelCollection.FirstOrDefault(d => d.IpAddress == "127.0.0.1")) != null);
        return (main, dvm);
    }

    /// <summary>
    /// Returns only after the connect status reports connected, so edits made on the returned view
    /// model go out to the device.
    /// </summary>
    private static DeviceViewModel Connected(Device device)
    {
        var (main, dvm) = Discover();
        main.CurrentDeviceViewModel = dvm;
        main.ConnectCommand.Execute(null);
        Until(() => dvm.ConnectStatusViewModel.IsConnected);
        return dvm;
    }

    /// <summary>
    /// Returns null when the device has never stored the parameter, which tells "nothing arrived"
    /// apart from a stored 0.
    /// </summary>
    internal static int? Held(Device device, DeviceViewModel dvm, IDSPParameter parameter)
    {
        // The 0 passed as a value does not enter the key, which is built from the algorithm index,
        // section and cell (see the parsing test at the end).
        var key = AudioDataService.ParameterKey(AudioDataService.Instance.ToDspParamPacket(parameter, 0));
        lock (device.Sync)
            return device.Parameters.TryGetValue(key, out var packet) ? AudioDataService.ParameterValue(packet) : null;
    }

    [AvaloniaFact]
    public void TheDeviceIsDiscoveredOnLoAndDropsOutWhenItStops()
    {
        var device = new Device(new DeviceSettings { Name = "Hall" });
        device.StartUdp();
        var (main, dvm) = Discover();
        Assert.Equal("Hall", dvm.Name);
        // The device reports 4 inputs and 8 outputs, and the app builds one view model per
        // channel.
        Assert.Equal((4, 8), (dvm.InputViewModelCollection.Count, dvm.OutputViewModelCollection.Count));

        // Once disposed, the device stops answering, and Until waits up to 60 s for the app to
        // drop it from the list.
        device.Dispose();
        Until(() => !main.DeviceViewModelCollection.Contains(dvm));
    }

    [AvaloniaFact]
    public void ConnectingLogsInWithThePasswordAndAWrongOneIsRefused()
    {
        using var device = new Device(new DeviceSettings { Password = "1234" });
        device.StartUdp();
        var (main, dvm) = Discover();
        main.CurrentDeviceViewModel = dvm;

        dvm.Password = "9999";
        main.ConnectCommand.Execute(null);
        // A wrong password sets the refused flag and leaves the connection down.
        Until(() => dvm.IsLoginRefused);
        Assert.False(dvm.ConnectStatusViewModel.IsConnected);

        dvm.Password = "1234";
        main.ConnectCommand.Execute(null);
        Until(() => dvm.ConnectStatusViewModel.IsConnected);

        main.UnConnectCommand.Execute(null);
        Assert.False(dvm.ConnectStatusViewModel.IsConnected);
        // After the disconnect, an edit must not reach the device. No event marks a send that
        // never happens, so a fixed 300 ms wait gives any stray packet time to land before Held
        // must still be null.
        dvm.InputViewModelCollection[0].Gain.Value = 6;
        Thread.Sleep(300);
        Assert.Null(Held(device, dvm, dvm.InputViewModelCollection[0].Gain));
    }

    [AvaloniaFact]
    public void EachBlockEditorWritesToTheDeviceAndReadsItBackAndMetersMove()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var input = dvm.InputViewModelCollection[1];
        var output = dvm.OutputViewModelCollection[1];
        var limiter = output.LimiterViewModel;
        // Each row holds a parameter, an edit of its shown value, and Raw, the integer the device
        // must then store (the shown value times 10^Offset, so -6.5 dB gain gives -65 and a 12.34
        // ms delay gives 1234). It also holds Shown, which reads the view model back, and Read, a
        // different value the device is later made to hold.
        var edits = new (IDSPParameter Parameter, Action Edit, int Raw, Func<object> Shown, object Read)[]
        {
            (input.ExpanderViewModel.Threshold, () => input.ExpanderViewModel.Threshold.Value = -40, -400, () => input.ExpanderViewModel.Threshold.Value, -30.0),
            (input.Gain, () => input.Gain.Value = -6.5, -65, () => input.Gain.Value, 3.0),
            (input.DelayViewModel.Millisecond, () => input.DelayViewModel.Millisecond.Value = 12.34, 1234, () => input.DelayViewModel.Millisecond.Value, 1.5),
            (input.GeqViewModel.SectionCollection[5].Gain, () => input.GeqViewModel.SectionCollection[5].Gain.Value = 4.5, 45, () => input.GeqViewModel.SectionCollection[5].Gain.Value, -2.0),
            (input.PeqViewModel.SectionCollection[3].Frequency, () => input.PeqViewModel.SectionCollection[3].Frequency.Value = 2500, 25000, () => input.PeqViewModel.SectionCollection[3].Frequency.Value, 800.0),
            (input.DeqViewModel.SectionCollection[2].Threshold, () => input.DeqViewModel.SectionCollection[2].Threshold.Value = -20, -200, () => input.DeqViewModel.SectionCollection[2].Threshold.Value, -10.0),
            (input.CompressViewModel.Ratio, () => input.CompressViewModel.Ratio.Value = 4, 40, () => input.CompressViewModel.Ratio.Value, 2.0),
            (dvm.MixerViewModel.InputMixerViewModelCollection[5].MixerModelCollection[1].Gain, () => dvm.MixerViewModel.InputMixerViewModelCollection[5].MixerModelCollection[1].Gain.Value = -10, -100, () => dvm.MixerViewModel.InputMixerViewModelCollection[5].MixerModelCollection[1].Gain.Value, -20.0),
            (output.DelayViewModel.Millisecond, () => output.DelayViewModel.Millisecond.Value = 3, 300, () => output.DelayViewModel.Millisecond.Value, 4.0),
            (output.XOverViewModel.HighPass.Frequency, () => output.XOverViewModel.HighPass.Frequency.Value = 120, 1200, () => output.XOverViewModel.HighPass.Frequency.Value, 90.0),
            (output.XOverViewModel.Enable, () => output.XOverViewModel.Enable.Value = false, 0, () => output.XOverViewModel.Enable.Value, true),
            (output.XOverViewModel.FirViewModel.Enable, () => output.XOverViewModel.FirViewModel.Enable.Value = true, 1, () => output.XOverViewModel.FirViewModel.Enable.Value, false),
            (output.PeqViewModel.SectionCollection[0].Gain, () => output.PeqViewModel.SectionCollection[0].Gain.Value = -3, -30, () => output.PeqViewModel.SectionCollection[0].Gain.Value, 2.0),
            (output.Gain, () => output.Gain.Value = -12, -120, () => output.Gain.Value, -1.0),
            (limiter.PeakLimiterViewModel.Threshold, () => limiter.PeakLimiterViewModel.Threshold.Value = -5, -50, () => limiter.PeakLimiterViewModel.Threshold.Value, -8.0),
            (limiter.RmsLimiterViewModel.Enable, () => limiter.RmsLimiterViewModel.Enable.Value = false, 0, () => limiter.RmsLimiterViewModel.Enable.Value, true),
            (limiter.RmsLimiterViewModel.Threshold, () => limiter.RmsLimiterViewModel.Threshold.Value = -7, -70, () => limiter.RmsLimiterViewModel.Threshold.Value, -9.0),
        };
        // Edits are awaited one at a time, so a row that never arrives times out on its own.
        foreach (var edit in edits)
        {
            edit.Edit();
            Until(() => Held(device, dvm, edit.Parameter) == edit.Raw);
        }

        // The device's values come back on a read.
        lock (device.Sync)
            foreach (var edit in edits)
            {
                // Read is scaled back to raw the same way: for example, a 1.5 ms delay with Offset
                // 2 gives 150, and booleans give 1 or 0. The value is written straight into the
                // device, so only the query below can bring it to the app.
                var packet = AudioDataService.Instance.ToDspParamPacket(edit.Parameter, edit.Read is bool b ? (b ? 1 : 0) : (int)Math.Round((double)edit.Read * Math.Pow(10, edit.Parameter.Offset)));
                device.Parameters[AudioDataService.ParameterKey(packet)] = packet;
            }
        // Asks the device for its audio module parameters; the replies update the view models.
        dvm.DataService.SendQueryCommand(DspControlType.DSPAudioModuleParamCmd);
        // Equals compares boxed values, so each Read must have the same type as its Shown: doubles
        // as -30.0, not -30, and flags as bool.
        Until(() => edits.All(e => e.Shown().Equals(e.Read)));

        var meters = new HashSet<double>();
        // Add returns false for a repeated reading, so this ends only after at least three
        // distinct meter values, proving the levels keep changing.
        Until(() => meters.Add(input.Meter.Value) && meters.Count >= 3);
    }

    /// <summary>The device page, as the main window shows it.</summary>
    internal static DeviceControlView Page() => App.MainView.GetVisualDescendants().OfType<DeviceControlView>().Single();

    /// <summary>A command of the device card's right-click menu.</summary>
    internal static void CardMenu(string label) =>
        ((FACommandBarFlyout)App.MainView.Resources["DeviceCommandBarFlyout"]!).SecondaryCommands.OfType<FACommandBarButton>().Single(b => b.Label == label).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>
    /// IsEffectivelyVisible skips controls inside hidden tabs or views. First throws if none of
    /// type T is visible.
    /// </summary>
    internal static T Shown<T>(Visual parent) where T : Visual => parent.GetVisualDescendants().OfType<T>().First(v => v.IsEffectivelyVisible);

    /// <summary>What the headless renderer (Skia) drew of a control.</summary>
    private static byte[] Pixels(Control control)
    {
        // Headless drawing is off in the test app builder, so Skia renders real pixels that can be
        // captured.
        var window = TopLevel.GetTopLevel(control)!;
        using var frame = window.CaptureRenderedFrame()!;
        // The control's own rectangle is mapped into window coordinates as an axis-aligned box, so
        // a transformed control still yields its full area.
        var box = new Rect(control.Bounds.Size).TransformToAABB(control.TransformToVisual(window)!.Value);
        using var buffer = frame.Lock();
        // Width and height are at least 1, so a zero-size control still gives one pixel rather
        // than an empty array.
        int x = (int)box.X, width = Math.Max(1, (int)box.Width), height = Math.Max(1, (int)box.Height);
        var bytes = new byte[width * 4 * height];
        for (int y = 0; y < height; y++)
            Marshal.Copy(buffer.Address + ((int)box.Y + y) * buffer.RowBytes + x * 4, bytes, y * width * 4, width * 4);
        return bytes;
    }

    [AvaloniaFact]
    public void MetersDrawTheDevicesLevelsAndAKnobShowsAndTurnsAValueOnTheDevice()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var page = Page();
        var meter = Shown<Meter>(page);
        var drawn = Pixels(meter);
        // More than 4 distinct byte values means something beyond a flat fill was drawn.
        Assert.True(drawn.Distinct().Count() > 4);
        // The meter must redraw as the device's levels change.
        Until(() => !Pixels(meter).SequenceEqual(drawn));

        page.GotoInputView(0);
        // Running the jobs lets the input view lay out and render before its knob is looked up.
        Dispatcher.UIThread.RunJobs();
        var knob = Shown<Knob>(Shown<ExpanderView>(page));
        Assert.True(Pixels(knob).Distinct().Count() > 4);
        var window = (Window)TopLevel.GetTopLevel(knob)!;
        // The drag starts a quarter of the way across the knob, at mid height, and moves right by
        // half its width.
        var from = knob.TranslatePoint(new Point(knob.Bounds.Width / 4, knob.Bounds.Height / 2), window)!.Value;
        window.MouseDown(from, MouseButton.Left);
        window.MouseMove(from + new Point(knob.Bounds.Width / 2, 0));
        window.MouseUp(from + new Point(knob.Bounds.Width / 2, 0), MouseButton.Left);
        var threshold = dvm.InputViewModelCollection[0].ExpanderViewModel.Threshold;
        Assert.True(threshold.Value > -80);
        // The device holds the threshold in tenths, so -42.5 must arrive as -425.
        Until(() => Held(device, dvm, threshold) == (int)Math.Round(threshold.Value * 10));
    }

    [AvaloniaFact]
    public void TheInputGainTabShowsEachInputsStripAndItsEditsReachTheDevice()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var page = Page();
        page.GotoView(true, 1, 0);
        Dispatcher.UIThread.RunJobs();

        var strips = Shown<GainView>(page).GetVisualDescendants().OfType<ChannelView>().ToList();
        // One strip per input, in the same order, each bound to its input's view model.
        Assert.Equal(dvm.InputViewModelCollection, strips.Select(s => s.DataContext));
        // The third strip's mute toggle is clicked with the mouse; a muted input is held as 1.
        Click(strips[2].GetVisualDescendants().OfType<ToggleButton>().Single(t => Equals(t.Content, Assets.Resources.Mute)));
        Until(() => Held(device, dvm, dvm.InputViewModelCollection[2].Mute) == 1);
    }

    [AvaloniaFact]
    public void DeqBandsShowTheirNumbersAModeAndFilterTypeTheirNamesAndAPickReachesTheDevice()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var page = Page();
        page.GotoView(true, 5, 0);
        Dispatcher.UIThread.RunJobs();

        var deq = Shown<DEQView>(page);
        var cards = deq.GetVisualDescendants().OfType<ListBoxItem>().ToList();
        // Each band card's first text shows its 1-based number.
        Assert.Equal(cards.Select((_, i) => (i + 1).ToString()), cards.Select(c => c.GetVisualDescendants().OfType<TextBlock>().First().Text));
        // The first two visible combos of the band are its mode and its filter type.
        var lists = deq.GetVisualDescendants().OfType<ComboBox>().Where(c => c.IsEffectivelyVisible).Take(2).ToList();
        lists[0].SelectedIndex = 2;
        lists[1].SelectedIndex = 1;
        Dispatcher.UIThread.RunJobs();
        var band = dvm.InputViewModelCollection[0].DeqViewModel.SectionCollection[0];
        Assert.Contains(lists[0].GetVisualDescendants().OfType<TextBlock>(), t => t.Text == DataProvider.DEQModeCollection[2].StringValue);
        Assert.Contains(lists[1].GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "LS-Q");
        // The picked indexes, 2 and 1, must reach the device for the first input's first band.
        Until(() => Held(device, dvm, band.Mode) == 2 && Held(device, dvm, band.FilterType) == 1);
    }

    [AvaloniaFact]
    public void AFirFileIsImportedIntoAWholeDialogUploadedChunkByChunkAndTheDialogClosesOnEscape()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var page = Page();
        page.GotoView(false, 1, 0);
        Dispatcher.UIThread.RunJobs();
        // The picker will return this .txt file with 128 coefficients i/128. The invariant culture
        // keeps '.' as the decimal point whatever the machine's locale.
        File.WriteAllLines(Picker.Choose(Path.ChangeExtension(Path.GetTempFileName(), ".txt")), Enumerable.Range(0, 128).Select(i => (i / 128.0).ToString(System.Globalization.CultureInfo.InvariantCulture)));

        Shown<XOverView>(page).GetVisualDescendants().OfType<Button>().First(b => b.IsEffectivelyVisible && Equals(b.Content, "\ue67d")).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var dialog = OpenDialog();
        var fir = dialog.GetVisualDescendants().OfType<FIRView>().Single();
        var box = dialog.GetVisualDescendants().OfType<Border>().Single(b => b.Name == "BackgroundElement");
        var edge = fir.TranslatePoint(new Point(fir.Bounds.Width, fir.Bounds.Height), box)!.Value;
        // The FIR editor's bottom-right corner must lie inside the dialog's background, so the
        // editor is not clipped.
        Assert.True(edge.X <= box.Bounds.Width && edge.Y <= box.Bounds.Height, "the editor shows whole");

        fir.FindControl<Button>("uploadButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        byte[] bytes = DataConverter.ToBytes(dvm.OutputViewModelCollection[0].XOverViewModel.FirViewModel.ToFirDataPayload().Payload);
        // The device joins the chunks into one file, which equals the payload only once every
        // chunk has arrived.
        Until(() => { lock (device.Sync) return device.Files.TryGetValue(DspControlType.FirFileDataUploadCmd, out var file) && file.SequenceEqual(bytes); });

        SettingsTests.MainWindow.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        SettingsTests.MainWindow.KeyReleaseQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        // Escape, pressed and released on the main window, must remove the dialog from the visual
        // tree.
        Until(() => !SettingsTests.MainWindow.GetVisualDescendants().Contains(dialog));
    }

    [AvaloniaFact]
    public void CtrlCAndCtrlVPasteEveryChangedValueOfOneInputOntoTheDevicesOther()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var (source, target) = (dvm.InputViewModelCollection[0], dvm.InputViewModelCollection[1]);
        var bands = source.PeqViewModel.SectionCollection.Take(6).ToList();
        source.Gain.Value = -9;
        // Each band gets a frequency from its Id (Id 2 gives 200) and -2 dB, so every copied value
        // differs from input 1's.
        bands.ForEach(b => (b.Frequency.Value, b.Gain.Value) = (100 + b.Id * 50, -2));
        var edited = bands.SelectMany(b => new IDSPParameter[] { b.Frequency, b.Gain }).Append(source.Gain).ToList();
        // The source values must be on the device before copying, so the paste is compared against
        // settled data.
        Until(() => edited.All(p => Held(device, dvm, p) == Convert.ToInt32(p.DSPValue)));

        var page = Page();
        page.GotoInputView(0);
        // Ctrl+C copies the shown input; after switching to input 1, Ctrl+V pastes onto it.
        SettingsTests.MainWindow.KeyPressQwerty(PhysicalKey.C, RawInputModifiers.Control);
        page.GotoInputView(1);
        SettingsTests.MainWindow.KeyPressQwerty(PhysicalKey.V, RawInputModifiers.Control);

        var pasted = target.PeqViewModel.SectionCollection.Take(6).SelectMany(b => new IDSPParameter[] { b.Frequency, b.Gain }).Append(target.Gain).ToList();
        // The pasted -9 dB gain must be stored as -90, and each band as its own DSPValue.
        Until(() => Held(device, dvm, target.Gain) == -90 && pasted.All(p => Held(device, dvm, p) == Convert.ToInt32(p.DSPValue)));
    }

    [AvaloniaFact]
    public void AFactoryResetFromTheCardAfterItsConfirmationClearsTheDeviceAndTheEditors()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var gain = dvm.OutputViewModelCollection[0].Gain;
        gain.Value = -20;
        Until(() => Held(device, dvm, gain) == -200);

        CardMenu(Assets.Resources.Reset);
        // The reset goes out only after its confirmation dialog is closed with the primary button.
        Close(OpenDialog(), FAContentDialogResult.Primary);

        Until(() => gain.Value == 0);
        lock (device.Sync)
            Assert.Empty(device.Parameters);
    }

    [AvaloniaFact]
    public void ToolsUpgradeSendsTheImageChunkByChunkOnTheDevicesAcksUntilItHoldsIt()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        Connected(device);
        // Five full packets plus 17 bytes, so the last chunk is partial; bytes of i * 7 make a
        // misplaced chunk change the result.
        var image = Enumerable.Range(0, 5 * (int)DataProvider.OnePacketSize + 17).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Picker.Choose(Path.GetTempFileName()), image);

        var tools = App.MainView.GetLogicalDescendants().OfType<MenuItem>().Single(m => Equals(m.Header, Assets.Resources.Tools));
        tools.Items.OfType<MenuItem>().Single(m => Equals(m.Header, Assets.Resources.Upgrade)).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        // Each chunk goes only on the device's ack of the one before, so a whole image is every chunk acked.
        Until(() => { lock (device.Sync) return device.Files.TryGetValue(DspControlType.UpgradeCmd, out var file) && file.SequenceEqual(image); });
    }

    [AvaloniaFact]
    public void TheSameDeviceWorksOverTheSerialPath()
    {
        var folder = Directory.CreateTempSubdirectory("speakermanager-pty").FullName;
        // socat links two raw pseudo-terminals; the device opens one end and the app the other, as
        // if over a serial cable.
        using var socat = Process.Start("socat", $"pty,raw,echo=0,link={folder}/app pty,raw,echo=0,link={folder}/device");
        try
        {
            // The links appear only once socat has started, so the device cannot open its end
            // before then.
            Until(() => File.Exists($"{folder}/app") && File.Exists($"{folder}/device"));
            using var device = new Device(new DeviceSettings { Name = "Serial" });
            device.StartSerial($"{folder}/device");
            // Set before the app starts, so its USB list includes this port.
            Environment.SetEnvironmentVariable("SPEAKERMANAGER_SERIAL", $"{folder}/app");
            TestApp.Start();
            var main = App.MainViewModel;
            DeviceViewModel dvm = null;
            Until(() => (dvm = main.USBDeviceViewModelCollection.FirstOrDefault()) != null);
            Assert.Equal("Serial", dvm.Name);

            main.CurrentDeviceViewModel = dvm;
            main.ConnectCommand.Execute(null);
            Until(() => dvm.ConnectStatusViewModel.IsConnected);
            dvm.InputViewModelCollection[2].Mute.Value = true;
            Until(() => Held(device, dvm, dvm.InputViewModelCollection[2].Mute) == 1);
            // A meter moving off -60 shows the device's levels arrive over serial too.
            Until(() => dvm.OutputViewModelCollection[0].Meter.Value != -60);
        }
        finally
        {
            // Runs even if the test fails, so later app starts do not open this port and socat
            // does not outlive the test.
            Environment.SetEnvironmentVariable("SPEAKERMANAGER_SERIAL", null);
            socat.Kill();
        }
    }

    [Fact]
    public void CobsFramesHaveNoZeroAndDecodeBackEvenWithTheStaleByteTheReaderPasses()
    {
        // The first frame has adjacent and trailing zeros. The second has 300 bytes, with a zero
        // at i = 256 and a run longer than 254.
        foreach (var frame in new[] { new byte[] { 0x11, 0, 0, 0x22, 0 }, Enumerable.Range(1, 300).Select(i => (byte)(i % 256)).ToArray() })
        {
            var data = frame;
            // COBS adds at most one byte per 254 plus framing, so 300 bytes need at most 300 + 1 +
            // 2 = 303.
            var encoded = new byte[frame.Length + frame.Length / 254 + 2];
            int length = COBS.cobs_encode(ref data, data.Length, ref encoded);
            Assert.DoesNotContain((byte)0, encoded[..length]);

            // DataService decodes one byte past the frame (a stale one from the buffer).
            var received = encoded[..length].Append((byte)0x37).ToArray();
            var decoded = new byte[length + 1];
            COBS.cobs_decode(ref received, length + 1, ref decoded);
            // Only the frame's length is compared, since the byte past the frame may decode into
            // the tail.
            Assert.Equal(frame, decoded[..frame.Length]);
        }
    }

    [Fact]
    public void AnEqCurvePeaksAtItsFrequencyAtAnyRate()
    {
        var f = new double[] { 500, 1000, 2000 };
        var gain = new double[3];
        var filter = new Filters.FilterT { filter_type = Filters.FilterType.BqEqPeakingEq, freq = 1000, fs = 96000, gain = 6, q = 2, smpl = 3 };
        // The gain is computed at 500, 1000 and 2000 Hz, with the result limited to between -18
        // and 18.
        Filters.Filters_freqz(ref filter, f, gain, 18, -18);
        // A peaking filter at 1000 Hz with 6 dB must give 6 dB at its centre at a 96 kHz rate too.
        Assert.InRange(gain[1], 5.9, 6.1);
    }

    [Fact]
    public void ASerialFrameIsQueuedCobsEncodedAlsoPast254Bytes()
    {
        var usb = new USBInfoViewModel(new UsbDevice("USB\\VID_045B&PID_4010\\(/dev/null-port)"));
        // The queue is private, so it is read by reflection; frames can be checked without any
        // port being opened.
        var queue = (System.Collections.Concurrent.ConcurrentQueue<byte[]>)typeof(USBInfoViewModel)
            .GetField("_serialSendDataQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(usb)!;
        Assert.Equal("/dev/null-port", usb.USBDevice.PortName);

        usb.Send(new byte[] { 1, 0, 2 }, 3);
        usb.Send(Enumerable.Repeat((byte)7, 300).ToArray(), 300);

        Assert.True(queue.TryDequeue(out var sent));
        // {1, 0, 2} encodes as code 2 then 1, and code 2 then 2, between two zero delimiters.
        Assert.Equal(new byte[] { 0, 2, 1, 2, 2, 0 }, sent);
        Assert.True(queue.TryDequeue(out var large));
        // The delimiters are dropped before decoding the 300-byte frame, which spans more than one
        // COBS block.
        var body = large[1..^1];
        var decoded = new byte[300];
        Assert.Equal(300, COBS.cobs_decode(ref body, body.Length, ref decoded));
        Assert.Equal(Enumerable.Repeat((byte)7, 300), decoded);
    }

    [Fact]
    public void PacketsParseByTheirLengthAndParametersAreKeyedBySectionAndCell()
    {
        var frame = DataConverter.ToBytes(new DataPacket(DspControlType.DeviceLoginAckCmd, new DeviceLoginAckPayload { AckState = 1 })).Append((byte)0x99).ToArray();
        // The extra 0x99 is ignored because parsing uses the length from the header, so the
        // payload is just {1}.
        var packet = AudioDataService.Instance.BytesToDataPacket(frame);
        Assert.Equal((byte)DspControlType.DeviceLoginAckCmd, packet.Header.OperatingCmd);
        Assert.Equal(new byte[] { 1 }, packet.Payload);
        // A 4-byte input is too short for a packet, and its result is marked with byte.MaxValue as
        // the command.
        Assert.Equal(byte.MaxValue, AudioDataService.Instance.BytesToDataPacket(new byte[4]).Header.OperatingCmd);

        var band = new SectionViewModel(2, 7, DspParamType.InputGEQ).Gain;
        var sectionPacket = AudioDataService.Instance.ToDspParamPacket(band, -45);
        // The index packs the type and channel as type * 64 + channel, with channel 2 here.
        Assert.Equal((DspParamType.InputGEQ, 2), ((DspParamType)(sectionPacket.AlgorithmTypeIndex / 64), sectionPacket.AlgorithmTypeIndex % 64));
        // The key is the index, then 1, then the section number 7.
        Assert.Equal("" + sectionPacket.AlgorithmTypeIndex + ".1.7", AudioDataService.ParameterKey(sectionPacket));
        Assert.Equal(-45, AudioDataService.ParameterValue(sectionPacket));

        var cell = AudioDataService.Instance.ToDspParamPacket(new MixerModel(3, 5).Gain, -100);
        // A mixer cell's key ends with its row 3 and column 5.
        Assert.Equal($"{7 * 64 + 3}.1.3.5", AudioDataService.ParameterKey(cell));
        Assert.Equal(-100, cell.ItemValue[2]);
    }
}
