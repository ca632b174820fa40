/*
 * Checks presets and scene files against a local Device over UDP on 127.0.0.1. It also provides
 * the waiting, clicking and connecting helpers that the other test classes import statically. Some
 * tests send preset commands directly through the view model, while others go through the preset
 * tab and card menu with files supplied by Picker. They then check the device's Files, the preset
 * models, or the dialog text.
 */
using System.Diagnostics;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Avalonia.Threading;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views;
using SpeakerManagerDevice;
using static SpeakerManager.Services.DataProtocol;
using static SpeakerManager.Tests.DeviceTests;
using static SpeakerManager.Tests.SettingsTests;

namespace SpeakerManager.Tests;

/// <summary>The presets tab and the scene files, from the app's start against the stand-in device on 127.0.0.1.</summary>
public class PresetDeviceTests
{
    /// <summary>
    /// As in DeviceTests, the variable is set before any test here starts the app.
    /// </summary>
    static PresetDeviceTests() => Environment.SetEnvironmentVariable("SPEAKERMANAGER_DISCOVERY", "127.0.0.1");

    /// <summary>Waits until the app reaches a state, with room for a loaded machine.</summary>
    internal static void Until(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            // The test runs on the UI thread, so posted updates from device replies are applied
            // only here; without it, UI-side conditions could never change.
            Dispatcher.UIThread.RunJobs();
            // A condition still false after 60 s fails the test instead of hanging it.
            Assert.True(watch.ElapsedMilliseconds < 60000, "timed out");
            Thread.Sleep(20);
        }
    }

    /// <summary>A left click at the middle of a control, as the mouse gives it.</summary>
    internal static void Click(Control control)
    {
        var window = (Window)TopLevel.GetTopLevel(control)!;
        // The control's centre is mapped to window coordinates, because the headless window takes
        // mouse input there.
        var at = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        // Lets the click's handlers and any bindings they change run before the caller checks
        // them.
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Starts the app on lo, waits for the stand-in to be listed and connects to it.</summary>
    internal static DeviceViewModel Connected()
    {
        TestApp.Start();
        var main = App.MainViewModel;
        main.RefreshNetworkInterface();
        main.CurrentNetworkInterface = main.NetworkInterfaceViewModels.Single(n => n.Name == "lo");
        DeviceViewModel dvm = null;
        Until(() => (dvm = main.DeviceViewModelCollection.FirstOrDefault(d => d.IpAddress == "127.0.0.1")) != null);
        main.CurrentDeviceViewModel = dvm;
        main.ConnectCommand.Execute(null);
        Until(() => dvm.ConnectStatusViewModel.IsConnected);
        return dvm;
    }

    /// <summary>
    /// Copies the ASCII text into an array the payload refers to and returns the payload, so it can
    /// be built inline. The text must fit the field, or Array.Copy throws.
    /// </summary>
    private static T Bytes<T>(string text, T payload, byte[] field)
    {
        var bytes = Encoding.ASCII.GetBytes(text);
        Array.Copy(bytes, field, bytes.Length);
        return payload;
    }

    [AvaloniaFact]
    public void APresetIsStoredRenamedRecalledAndDeletedOnTheDevice()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        var presets = dvm.PresetViewModel;

        // Store (as the Store button sends it): the reply names the row, the active list is read again.
        var store = new StorePresetsSceneParamPayload { SceneID = 2 };
        dvm.SendPayLoad(DspControlType.PresetSceneSetupCmd, Bytes("Hall", store, store.Filename));
        // The stored row must join the valid presets, which are read back after the device's
        // reply.
        Until(() => presets.ValidPresetCollection.Contains(presets.PresetModelCollection[2]));
        Assert.Equal("Hall", presets.PresetModelCollection[2].Name);

        var name = new PresetsSceneFilenameParamPayload { SceneID = 2 };
        dvm.SendPayLoad(DspControlType.PresetSceneFileNameCmd, Bytes("Stage", name, name.Filename));
        var description = new PresetsSceneFileDescriptionParamPayload { SceneID = 2 };
        dvm.SendPayLoad(DspControlType.PresetSceneFileDescriptionCmd, Bytes("evening", description, description.FileDescription));
        // The description arrives last, so once it shows, the rename before it has been applied
        // too.
        Until(() => presets.PresetModelCollection[2].Description == "evening");
        Assert.Equal("Stage", presets.PresetModelCollection[2].Name);

        // Choosing it in the preset combo recalls it; the device's reply makes it the current one.
        presets.SetCurrentPreset(0);
        // Setting 0 first makes the wait below see a real change to 2.
        presets.CurrentSelectedPresetIndex = 2;
        Until(() => presets.CurrentPresetIndex == 2);

        dvm.SendPayLoad(DspControlType.PresetSceneFileClearCmd, new ClearPresetsSceneParamPayload { SceneID = 2 });
        Until(() => !presets.ValidPresetCollection.Contains(presets.PresetModelCollection[2]));
        // A cleared row is named "------" and leaves the valid list.
        Assert.Equal("------", presets.PresetModelCollection[2].Name);
    }

    [AvaloniaFact]
    public void APresetFileImportedIntoASceneComesBackOnExport()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        dvm.InputViewModelCollection[1].Gain.Value = -7.5;
        var file = dvm.DeviceViewModelToPresetSceneFilePayload();
        byte[] bytes = DataConverter.ToBytes(file);

        // Import: every 500-byte chunk goes on the device's ack of the one before.
        dvm.ImportPreset(3, file);
        Until(() => { lock (device.Sync) return device.Files.ContainsKey(DspControlType.PcUploadPresetSceneFilePayloadCmd); });
        byte[] held;
        lock (device.Sync)
            held = device.Files[DspControlType.PcUploadPresetSceneFilePayloadCmd];
        // The first byte of the held file is the scene number given to ImportPreset; the rest must
        // equal the file's bytes.
        Assert.Equal(3, held[0]);
        Assert.Equal(bytes[1..], held[1..]);

        // A chunk past the end of its file ends that transfer only.
        var refused = false;
        dvm.DataService.OnFlashPresetSceneFilePayloadGet += (s, e) => refused = true;
        var stray = DataConverter.ToBytes(new DataPacket(DspControlType.PresetSceneFilePayloadCmd, new FileTransferParamPayload(10, 20, new byte[5])));
        // The packet is fed in as if it had come from the network.
        dvm.DataService.AddNetDataToList(null, ref stray);
        Until(() => refused);
        Dispatcher.UIThread.RunJobs();

        // Export: the device's chunks are put together and written to the chosen file.
        var written = new MemoryStream();
        // The export writes into memory instead of a picked file.
        dvm.ExportFileOpener = () => Task.FromResult<Stream>(written);
        dvm.PresetViewModel.IsExporting = true;
        dvm.ExportPreset(3);
        // IsExporting goes false when the export finishes, and the stream must then hold the file.
        Until(() => !dvm.PresetViewModel.IsExporting && written.ToArray().Length > 0);
        var exported = DataConverter.ToStruct<PresetSceneFilePayload>(written.ToArray());
        var offline = new DeviceViewModel(dvm.DeviceTypeViewModel);
        // A view model with no connection loads the exported file, so the gain can only come from
        // the file.
        offline.SetPresetSceneFilePayloadToDeviceViewModel(exported);
        Assert.Equal(-7.5, offline.InputViewModelCollection[1].Gain.Value);
    }

    /// <summary>The message dialog the app shows now, which must say that text.</summary>
    private static FAContentDialog Message(string text)
    {
        var dialog = OpenDialog();
        // Fails unless the dialog shows exactly that text.
        Assert.Contains(dialog.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == text);
        return dialog;
    }

    private static PresetView PresetTab()
    {
        var page = Page();
        page.GotoPresetView();
        Dispatcher.UIThread.RunJobs();
        return Shown<PresetView>(page);
    }

    private static Button Labelled(Visual view, string label) => view.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, label));

    [AvaloniaFact]
    public void ABadPresetFileEndsInThePresetFileMessageFromTheCardAndFromTheImport()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        Connected();
        // Fifty random bytes are not a valid preset file.
        File.WriteAllBytes(Picker.Choose(Path.GetTempFileName()), System.Security.Cryptography.RandomNumberGenerator.GetBytes(50));

        CardMenu(Assets.Resources.LoadPreset);
        Close(Message(Assets.Resources.PresetFileError), FAContentDialogResult.Primary);

        var view = PresetTab();
        view.FindControl<DataGrid>("presetDataGrid")!.SelectedIndex = 3;
        Labelled(view, Assets.Resources.Import).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The same error message appears whether loading from the card or importing into row 3.
        Close(Message(Assets.Resources.PresetFileError), FAContentDialogResult.Primary);
    }

    [AvaloniaFact]
    public void APresetLoadedIntoTheConnectedDeviceIsAppliedThereAndShownAgain()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        var gain = dvm.InputViewModelCollection[1].Gain;
        gain.Value = -7.5;
        Until(() => Held(device, dvm, gain) == -75);
        var file = Picker.Choose(Path.GetTempFileName());
        CardMenu(Assets.Resources.SavePreset);
        // The save is complete once the file has grown past 2000 bytes.
        Until(() => new FileInfo(file).Length > 2000);

        gain.Value = 0;
        Until(() => Held(device, dvm, gain) == 0);
        CardMenu(Assets.Resources.LoadPreset);

        // The loaded preset must set the device and the editor back to -7.5.
        Until(() => Held(device, dvm, gain) == -75 && gain.Value == -7.5);
    }

    [AvaloniaFact]
    public void AnImportedSceneIsActiveAfterItsUploadAndASelectedOneAfterALogin()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected();
        var view = PresetTab();
        view.FindControl<DataGrid>("presetDataGrid")!.SelectedIndex = 2;
        var recall = Labelled(view, Assets.Resources.Recall);
        // Recall starts disabled because row 2 holds no scene.
        Assert.False(recall.IsEnabled);
        File.WriteAllBytes(Picker.Choose(Path.GetTempFileName()), DataConverter.ToBytes(dvm.DeviceViewModelToPresetSceneFilePayload()));
        Labelled(view, Assets.Resources.Import).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Until(() => recall.IsEnabled);

        // The app started again: the scene's row is picked before the login, whose scene list enables it.
        var (main, again) = Discover();
        main.CurrentDeviceViewModel = again;
        view = PresetTab();
        view.FindControl<DataGrid>("presetDataGrid")!.SelectedIndex = 2;
        recall = Labelled(view, Assets.Resources.Recall);
        // The new app start has no scene list yet, so recall is disabled until the login brings
        // it.
        Assert.False(recall.IsEnabled);
        main.ConnectCommand.Execute(null);
        Until(() => recall.IsEnabled);
    }
}
