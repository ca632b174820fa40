/*
 * Drives the settings, lock, feature and group screens of the running app against a local
 * SpeakerManagerDevice.Device that most tests start on UDP. The tests check both what the UI shows
 * and what the device then holds, by passing query packets straight to the device's Handle and
 * parsing the first reply. Dialogs are found in the main window's visual tree and closed by
 * result. Each close waits for the dialog to leave the tree so that the next lookup finds the next
 * dialog. The group test runs on offline devices, and the circular buffer test needs no app.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views;
using SpeakerManagerDevice;
using static SpeakerManager.Services.DataProtocol;
using static SpeakerManager.Tests.DeviceTests;
using static SpeakerManager.Tests.PresetDeviceTests;

namespace SpeakerManager.Tests;

/// <summary>The settings and lock tabs, feature settings and groups, from the app's start (the device ones against the stand-in).</summary>
public class SettingsTests
{
    /// <summary>
    /// The discovery address is set in the static constructor, so it is in place before any test in
    /// this class runs. It points discovery at the loopback address on the machine where the tests
    /// start their devices.
    /// </summary>
    static SettingsTests() => Environment.SetEnvironmentVariable("SPEAKERMANAGER_DISCOVERY", "127.0.0.1");

    /// <summary>
    /// Assumes the app runs with a classic desktop lifetime; the cast throws if the lifetime is of
    /// another kind.
    /// </summary>
    internal static Window MainWindow => ((IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!).MainWindow!;

    /// <summary>The dialog the app shows now (FluentAvalonia puts it in the main window's overlay).</summary>
    internal static FAContentDialog OpenDialog()
    {
        FAContentDialog dialog = null;
        // The predicate assigns dialog while testing it, so the visible FAContentDialog that ends
        // the wait is the instance returned.
        Until(() => (dialog = MainWindow.GetVisualDescendants().OfType<FAContentDialog>().FirstOrDefault(d => d.IsVisible)) != null);
        return dialog;
    }

    internal static void Close(FAContentDialog dialog, FAContentDialogResult result)
    {
        dialog.Hide(result);
        // Waiting until the dialog has left the visual tree keeps a following OpenDialog from
        // returning this closing dialog again. This matters where one dialog is followed by an
        // error or notice dialog.
        Until(() => !MainWindow.GetVisualDescendants().Contains(dialog));
    }

    /// <summary>
    /// The name comes back as a fixed-size UTF-8 field padded with NUL characters, so the trailing
    /// zeros are trimmed; for example, the bytes of Hall followed by zeros give Hall.
    /// </summary>
    private static string DeviceName(Device device) => System.Text.Encoding.UTF8.GetString(device.Info().DeviceName).TrimEnd('\0');

    [AvaloniaFact]
    public void TheDeviceIsRenamedOnlyToAnAsciiNameAndShowsItOnDiscovery()
    {
        using var device = new Device(new DeviceSettings { Name = "Hall" });
        device.StartUdp();
        var dvm = Connected();
        var view = new SettingView { DataContext = dvm.SettingViewModel };
        MainWindow.Content = view;
        Dispatcher.UIThread.RunJobs();
        // The first visible button in the settings view is taken as the rename button.
        var rename = view.GetVisualDescendants().OfType<Button>().Where(b => b.IsVisible).First();

        rename.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var dialog = OpenDialog();
        // The ü makes the name non-ASCII, so saving it brings up a second dialog instead of
        // renaming, and the device keeps Hall.
        dialog.GetVisualDescendants().OfType<TextBox>().First().Text = "Bühne";
        Close(dialog, FAContentDialogResult.Primary);
        Close(OpenDialog(), FAContentDialogResult.Primary); // InvalidName
        Assert.Equal("Hall", DeviceName(device));

        rename.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        dialog = OpenDialog();
        dialog.GetVisualDescendants().OfType<TextBox>().First().Text = "Stage 2";
        Close(dialog, FAContentDialogResult.Primary);
        // The rename reaches the app asynchronously, so the view model's name is polled rather
        // than asserted once.
        Until(() => dvm.Name == "Stage 2");
    }

    private static string Dante(Device device)
    {
        // Queries the device in-process through Handle rather than over UDP, and reads the IP
        // field of the reply's network payload as dotted text such as 192.168.1.30.
        var reply = device.Handle(DataConverter.ToBytes(new DataPacket(DspControlType.DanteNetworkQueryCmd)), () => { })[0];
        return Misc.NetHelper.IPBytesToString(DataConverter.ToStruct<NetworkSetupParamPayload>(AudioDataService.Instance.BytesToDataPacket(reply).Payload).IP);
    }

    [AvaloniaFact]
    public void AnInvalidNetworkAddressIsRefusedAndAValidOneReachesTheDevice()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        var view = new SettingView { DataContext = dvm.SettingViewModel };
        MainWindow.Content = view;
        Dispatcher.UIThread.RunJobs();
        // Several buttons read Edit; the last one is taken as the one whose dialog sets the
        // address that the Dante query reports.
        var edit = view.GetVisualDescendants().OfType<Button>().Last(b => Equals(b.Content, Assets.Resources.Edit));
        void Enter(string ip)
        {
            edit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var dialog = OpenDialog();
            var network = dialog.GetVisualDescendants().OfType<NetworkDialog>().Single();
            network.FindControl<RadioButton>("StaticRadioButton").IsChecked = true;
            network.FindControl<TextBox>("IpAddressTextBox").Text = ip;
            network.FindControl<TextBox>("MaskTextBox").Text = "255.255.255.0";
            network.FindControl<TextBox>("GatewayTextBox").Text = "192.168.1.1";
            Close(dialog, FAContentDialogResult.Primary);
            Close(OpenDialog(), FAContentDialogResult.Primary); // InvalidIP, or DisconnectedTip once sent
        }

        // The last octet, 300, is above 255, so the address is refused and the device still
        // reports 0.0.0.0.
        Enter("192.168.1.300");
        Assert.Equal("0.0.0.0", Dante(device));
        Enter("192.168.1.30");
        // The valid address is sent asynchronously, so the Dante query is repeated until it
        // reports the new address.
        Until(() => Dante(device) == "192.168.1.30");
    }

    [AvaloniaFact]
    public void TheDevicesPanelAndNetworkSettingsAreReadBackAtLogin()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        // GPIO, LCD and network state is written straight into the device before the app connects,
        // so only a read at login can bring these values into the settings view model.
        var gpio = new GpioConfigParamPayload();
        (gpio.GpioFunction[0], gpio.GpioPresetIndex[0]) = (3, 4);
        var network = new NetworkSetupParamPayload { IP = [10, 0, 0, 9], Netmask = [255, 0, 0, 0], Gateway = [10, 0, 0, 1] };
        foreach (var (command, payload) in new (DspControlType, IPayload)[] { (DspControlType.GPIOConfigControlCmd, gpio),
            (DspControlType.LCDPanelControlCmd, new LcdControlParamPayload { LcdBrightness = 7, LcdOffTime = 5 }), (DspControlType.DeviceNetworkConfigCmd, network) })
            device.Handle(DataConverter.ToBytes(new DataPacket(command, payload)), () => { });

        var settings = Connected().SettingViewModel;
        // All three values are waited for in one condition, with no order of arrival assumed.
        Until(() => settings.GpioSettingModel.PresetIndex1 == 4 && settings.LcdSettingModel.BackLight == 7 && settings.NetworkModel.IpAddress == "10.0.0.9");
        Assert.True(settings.GpioSettingModel.IsPresetVisible1);
        Assert.True(settings.LcdSettingModel.Is5Minute);
    }

    [AvaloniaFact]
    public void TheLockGridAndTheFeatureSettingsGoToTheDeviceAndComeBack()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        // The lock item at index 5 of input 1 is the one the device records as LockInputPeq, as
        // the final assertion shows.
        var peq = dvm.LockViewModel.InputLockView[1].LockModelCollection[5];
        peq.IsLocked = true;

        // Feature settings (opened from behind the admin gate): the compressor is taken off; OK sends the locks.
        var features = new FeatureSettingDialog { DataContext = dvm };
        // Init fills the dialog's boxes from the device view model before one box is changed, and
        // SetValues then applies them to the device type view model.
        features.Init();
        features.FindControl<CheckBox>("compCheckBox")!.IsChecked = false;
        features.SetValues(dvm.DeviceTypeViewModel);

        // Clearing the lock only locally and then querying the device proves the lock was stored
        // there, because the device's reply sets it back.
        peq.IsLocked = false;
        dvm.DataService.SendQueryCommand(DspControlType.SecurityLockQueryCmd);
        Until(() => peq.IsLocked);
        // With the compressor taken off, its lock item at index 7 is hidden.
        Assert.False(dvm.LockViewModel.InputLockView[1].LockModelCollection[7].IsShow);
        var reply = device.Handle(DataConverter.ToBytes(new DataPacket(DspControlType.SecurityLockQueryCmd)), () => { })[0];
        var locks = DataConverter.ToStruct<ModuleSecurityLockPayload>(AudioDataService.Instance.BytesToDataPacket(reply).Payload);
        // The device's own record holds 1 for the locked PEQ and 2 for the compressor that was
        // taken off.
        Assert.Equal((1, 2), (locks.InputLock[1].LockInputPeq, locks.InputLock[1].LockInputCompressor));
    }

    [AvaloniaFact]
    public void AGroupEditReachesEachMemberChannelAndAnUnnamedGroupIsRefused()
    {
        TestApp.Start();
        var main = App.MainViewModel;
        var x24 = main.DeviceTypeViewModelCollection.First(d => d.ModelName == "X24");
        main.AddDeviceCommand.Execute(x24);
        main.AddDeviceCommand.Execute(x24);
        var (a, b) = (main.DeviceViewModelCollection[^2], main.DeviceViewModelCollection[^1]);
        // With b's input 1 unticked, the group takes a's inputs 0 and 1 and b's input 0. These are
        // the three members counted and checked below.
        b.InputViewModelCollection[1].IsGroupSelected = false;

        var dialog = new AddGroupDialog { DataContext = main };
        // Without a group name GetGroup returns null, so no group is made.
        Assert.Null(dialog.GetGroup());
        Assert.True(a.InputViewModelCollection[0].IsCanAddGroup);
        dialog.FindControl<TextBox>("groupNameTextBox")!.Text = "Front";
        var group = (InputGroupViewModel)dialog.GetGroup();
        main.GroupViewModelCollection.Add(group);
        Assert.Equal(3, group.ControlChannels.Count);

        // Edits on the group's own input view model are copied to every member, so each shows a
        // gain of -10 and a PEQ section 2 gain of 4.5.
        group.InputViewModel.Gain.Value = -10;
        group.InputViewModel.PeqViewModel.SectionCollection[2].Gain.Value = 4.5;
        foreach (var member in new[] { a.InputViewModelCollection[0], a.InputViewModelCollection[1], b.InputViewModelCollection[0] })
            Assert.Equal((-10, 4.5), (member.Gain.Value, member.PeqViewModel.SectionCollection[2].Gain.Value));
        // The unticked channel keeps its gain of 0.
        Assert.Equal(0, b.InputViewModelCollection[1].Gain.Value);

        // A group whose members were all unticked opens again, and a channel ticked then joins it.
        main.CurrentGroupViewModel = group;
        foreach (var member in group.ControlChannels)
            member.ChannelViewModel.IsGroupSelected = false;
        // Calling ModifyGroup on a fresh dialog while every member is unticked leaves the group
        // with no channels.
        new SettingGroupDialog { DataContext = main }.ModifyGroup();
        Assert.Empty(group.ControlChannels);
        var again = new SettingGroupDialog { DataContext = main };
        // This dialog is shown in a window and the dispatcher is flushed before the channel is
        // ticked; only then is ModifyGroup called.
        var window = new Window { Content = again };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        b.InputViewModelCollection[1].IsGroupSelected = true;
        again.ModifyGroup();
        window.Close();
        // The group must now hold exactly b's input 1, the same instance that was ticked.
        Assert.Same(b.InputViewModelCollection[1], Assert.Single(group.ControlChannels).ChannelViewModel);
    }

    [AvaloniaFact]
    public void TheDevicesChannelAudioIsDrawnAsASpectrumInThePeqViewOfThatChannel()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        MainWindow.Content = new PEQView { DataContext = dvm.InputViewModelCollection[0].PeqViewModel };
        Dispatcher.UIThread.RunJobs();
        var diagram = MainWindow.GetVisualDescendants().OfType<ParamEqualizerDiagram>().Single();

        // The stand-in's 1 kHz tone is the peak of a drawn spectrum (the first ones may still hold the previous test's stream).
        Until(() => diagram.SpectrumParams?.Count > 0 && diagram.SpectrumParams.MaxBy(r => r.Amplitude)!.Frequency is > 990 and < 1010);
        // Besides the peak check, the diagram must have its spectrum drawing switched on.
        Assert.True(diagram.IsDrawSpectrum);
    }

    [Fact]
    public void AfterALostAudioPacketTheLaterSamplesStayInTheirTimeSlots()
    {
        // Each packet writes two samples at its time index into 8 slots. Writes at 0, 2 and 6 fill
        // slots 0-1, 2-3 and 6-7. Writes at 8 and 10 wrap to slots 0-1 and 2-3 as 8,9 and 10,11.
        // Slots 4 and 5 stay 0, so 6 and 7 are not shifted down into the gap.
        var buffer = new CircularBuffer<int>(8);
        foreach (var t in new uint[] { 0, 2, 6, 8, 10 })   // the packet at 4 is lost
            buffer.Write([(int)t, (int)t + 1], t, 1);
        Assert.Equal([8, 9, 10, 11, 0, 0, 6, 7], buffer.Buffer);
    }

    private static bool LogsIn(Device device, string password)
    {
        // Logs in as user with the given password straight through Handle. The first payload byte
        // of the reply is the ack state, and only Accepted counts as a login.
        var reply = device.Handle(DataConverter.ToBytes(new DataPacket(DspControlType.DeviceLoginCmd, new DeviceLoginPayload("user", password))), () => { })[0];
        return AudioDataService.Instance.BytesToDataPacket(reply).Payload[0] == (byte)AckState.Accepted;
    }

    [AvaloniaFact]
    public void ThePasswordIsRequiredFromTheLockTabAndChangedOnlyWithTheRightOldOne()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        var view = new LockView { DataContext = dvm.LockViewModel };
        MainWindow.Content = view;
        Dispatcher.UIThread.RunJobs();

        // A press on the "password required" box asks for the password; the device's answer ticks the box.
        var box = view.GetVisualDescendants().OfType<Border>().First(b => b.GetVisualDescendants().OfType<CheckBox>().Any());
        // The press is simulated as a headless mouse down and up at the centre of the border
        // holding the check box, translated into main window coordinates.
        var at = box.TranslatePoint(new Point(box.Bounds.Width / 2, box.Bounds.Height / 2), MainWindow)!.Value;
        MainWindow.MouseDown(at, Avalonia.Input.MouseButton.Left);
        MainWindow.MouseUp(at, Avalonia.Input.MouseButton.Left);
        var dialog = OpenDialog();
        dialog.GetVisualDescendants().OfType<TextBox>().First().Text = "1234";
        Close(dialog, FAContentDialogResult.Primary);
        Until(() => dvm.LockViewModel.IsNeedPassword);
        // Once the box is ticked, the device accepts only the password just entered.
        Assert.False(LogsIn(device, "9999"));
        Assert.True(LogsIn(device, "1234"));

        var change = view.GetVisualDescendants().OfType<Button>().First(b => Equals(b.Content, Assets.Resources.ChangePassword));
        void Change(string old, string @new)
        {
            change.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var passwords = OpenDialog();
            var content = passwords.GetVisualDescendants().OfType<ChangePasswordDialog>().Single();
            content.FindControl<TextBox>("currentTextBox")!.Text = old;
            content.FindControl<TextBox>("newTextBox")!.Text = @new;
            content.FindControl<TextBox>("newTextBox2")!.Text = @new;
            Close(passwords, FAContentDialogResult.Primary);
            Dispatcher.UIThread.RunJobs();
        }
        Change("0000", "5678");
        // A wrong old password gives nothing to wait for, so the test sleeps briefly and then
        // checks that the device still takes the first password.
        Thread.Sleep(300);
        Assert.True(LogsIn(device, "1234"));
        Change("1234", "5678");
        // With the right old password, the device takes the new one after a while.
        Until(() => LogsIn(device, "5678"));
    }

    [AvaloniaFact]
    public void ADiscoveredDeviceShowsItsModelAndWithDanteChannelsItsDanteNetworkAndSources()
    {
        // Dante = 2 gives the device Dante channels, which make the Dante network section appear
        // next to the model name X48.
        using var device = new Device(new DeviceSettings { Dante = 2 });
        device.StartUdp();
        var dvm = Connected();
        var page = Page();
        page.GotoSettingView();
        Dispatcher.UIThread.RunJobs();
        var shown = Shown<SettingView>(page).GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToList();
        Assert.Contains("X48", shown);
        Assert.Contains(Assets.Resources.DanteNetwork, shown);

        page.GotoHomeView();
        Dispatcher.UIThread.RunJobs();
        // Among the visible combo boxes, the signal source box is picked by its ItemsSource being
        // the DataProvider collection.
        var source = page.GetVisualDescendants().OfType<ComboBox>().First(c => c.IsEffectivelyVisible && c.ItemsSource == DataProvider.SignalSourceCollection);
        source.SelectedItem = DataProvider.SignalSourceCollection.Single(s => s.StringValue == "Dante");
        // Choosing Dante is expected to make the value Held reads for input 0's signal source
        // equal 1.
        Until(() => Held(device, dvm, dvm.InputViewModelCollection[0].SignalSource) == 1);
    }

    [AvaloniaFact]
    public void SavingTheLocksKeepsTheSecurityTabOpenAlsoAfterAReconnect()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        int replies = 0;
        // Counts the device's replies to lock saves, so each round can wait for its own reply.
        dvm.DataService.OnSecurityLockConfigCmdRes += (s, e) => replies++;
        var page = Page();
        page.GotoLockView();
        Dispatcher.UIThread.RunJobs();
        var view = Shown<LockView>(page);
        for (int round = 1; round <= 2; round++)
        {
            // Round 1 locks the item and round 2 unlocks it, so each save carries a change.
            dvm.LockViewModel.InputLockView[0].LockModelCollection[1].IsLocked = round == 1;
            view.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, Assets.Resources.Save2)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Until(() => replies == round);
            Dispatcher.UIThread.RunJobs();
            // The lock view must still be the page on show after the reply has been handled.
            Assert.True(view.IsEffectivelyVisible);

            // Disconnecting, reconnecting and waiting for the connection makes round 2 save on a
            // fresh connection.
            App.MainViewModel.UnConnectCommand.Execute(null);
            App.MainViewModel.ConnectCommand.Execute(null);
            Until(() => dvm.ConnectStatusViewModel.IsConnected);
        }
    }
}
