/*
 * Headless tests of the speaker manager app. They cover startup to the main window, device types
 * built from the model configuration, the cached configuration and settings files under
 * TestApp.App, the language switch, adding an offline device and the byte round trip of a DSP
 * parameter block. UI tests use AvaloniaFact and run dispatcher jobs after changes the views apply
 * asynchronously. The payload test needs no UI and is a plain Fact.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SpeakerManager.Assets;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views;

namespace SpeakerManager.Tests;

public class AppTests
{
    [AvaloniaFact]
    public void AppStartsToItsMainWindowWithTheMainView()
    {
        var window = TestApp.Start();

        Assert.IsType<MainWindow>(window);
        Assert.NotNull(App.MainView);
        // The window's DataContext is the same App.MainViewModel instance, and a DeviceControlView
        // is in its visual tree.
        Assert.Same(App.MainViewModel, window.DataContext);
        Assert.Contains(window.GetVisualDescendants(), v => v is DeviceControlView);
    }

    [AvaloniaFact]
    public void ModelsOfTheShippedConfigurationBecomeDeviceTypes()
    {
        var vm = new MainViewModel();

        var x48 = Assert.Single(vm.DeviceTypeViewModelCollection, d => d.ModelName == "X48");
        // X48 has 4 inputs and 8 outputs, and at least one model is a Dante device.
        Assert.Equal((4, 8), (x48.InputNumber, x48.OutputNumber));
        Assert.Contains(vm.DeviceTypeViewModelCollection, d => d.IsDante);
    }

    [AvaloniaFact]
    public void AnUnreadableCachedConfigurationIsUnpackedAgain()
    {
        var cached = Path.Combine(TestApp.App.TempDataFolder, "ModelConfiguration.json");
        // Corrupting the cached copy makes the view model unpack the configuration again. Four
        // models load and the file is rewritten as a JSON array.
        File.WriteAllText(cached, "not json");

        var vm = new MainViewModel();

        Assert.Equal(4, vm.ModelConfigurations.Count);
        Assert.StartsWith("[", File.ReadAllText(cached));
    }

    [AvaloniaFact]
    public void ApplicationSettingsAreWrittenReadBackAndSeedNewDevices()
    {
        var saved = new DeviceTypeViewModel(4, 8) { IsHaveInputDEQ = false, IsHaveOutputLimiter = false };
        try
        {
            TestApp.App.WriteApplicationSettings(saved);

            var read = TestApp.App.ReadApplicationSettings();
            Assert.False(read.IsHaveInputDEQ);
            Assert.False(read.IsHaveOutputLimiter);
            Assert.True(read.IsHaveInputPEQ);
            // Flags that were not set keep their true default. A new device type picks up the
            // saved false DEQ flag, so the saved settings seed new devices.
            Assert.False(new DeviceTypeViewModel(2, 4).IsHaveInputDEQ);
        }
        finally
        {
            // Restores both flags to true so other tests start from the usual settings.
            TestApp.App.WriteApplicationSettings(new DeviceTypeViewModel(0, 0) { IsHaveInputDEQ = true, IsHaveOutputLimiter = true });
        }
    }

    [AvaloniaFact]
    public void TheLanguageSwitchSelectsTheChineseResources()
    {
        var vm = new MainViewModel();

        vm.SetChineseCommand.Execute(null);
        Assert.Equal("文件", Resources.File);

        vm.SetEnglishCommand.Execute(null);
        Assert.Equal("File", Resources.File);
    }

    [AvaloniaFact]
    public void AddingAnOfflineDeviceOpensItsPageWithItsChannelsAndEditors()
    {
        var window = TestApp.Start();
        var vm = App.MainViewModel;
        var x24 = vm.DeviceTypeViewModelCollection.First(d => d.ModelName == "X24");

        // X24 gives 2 inputs and 4 outputs. Selecting the new device puts it on the
        // DeviceControlView after RunJobs.
        vm.AddDeviceCommand.Execute(x24);
        var device = vm.DeviceViewModelCollection.Last();
        vm.CurrentDeviceViewModel = device;
        Dispatcher.UIThread.RunJobs();

        var page = window.GetVisualDescendants().OfType<DeviceControlView>().Single();
        Assert.Same(device, page.DataContext);
        Assert.Equal((2, 4), (device.InputViewModelCollection.Count, device.OutputViewModelCollection.Count));

        // GotoInputView(1) shows the expander editor bound to input channel 1.
        page.GotoInputView(1);
        Dispatcher.UIThread.RunJobs();
        // The first input tab, the expander, shows the editor of the chosen channel.
        var editor = page.GetVisualDescendants().OfType<ExpanderView>().First(v => v.IsEffectivelyVisible);
        Assert.Same(device.InputViewModelCollection[1].ExpanderViewModel, editor.DataContext);
    }

    [Fact]
    public void ABlockPayloadComesBackAsItsTypeFoundByName()
    {
        // The type index packs the parameter type and channel as type × MaxChn + channel, which
        // reads back as OutputDelay and channel 3.
        var delay = new DataProtocol.DSPPayload
        {
            AlgorithmTypeIndex = (ushort)((int)DspParamType.OutputDelay * AudioDataService.Instance.MaxChn + 3),
            AlgorithmPayloadSize = 5,
            Payload = new DspDelayParamPayload { DelayTime = 1234, Enable = 1 },
        };

        var read = new DataProtocol.DSPPayload();
        int position = 0;
        read.FromBytes(delay.ToBytes(), ref position);

        Assert.Equal((DspParamType.OutputDelay, 3), (read.DSPPayloadHead.DspParamType, read.DSPPayloadHead.ChnIndex));
        var payload = Assert.IsType<DspDelayParamPayload>(read.Payload);
        Assert.Equal((1234u, (byte)1), (payload.DelayTime, payload.Enable));
        // Position ends at 9: the 5 payload bytes, a uint DelayTime and a byte Enable, plus 4
        // bytes before them.
        Assert.Equal(9, position);
    }
}
