/*
 * Round-trips a preset through the byte form used for saving and loading. An offline X48 gets
 * values set in its gain, PEQ, delay, crossover, limiter, mixer and GEQ blocks. Its payload is
 * serialized and parsed back, and the parsed file is applied to a second offline X48, whose
 * controls must then match.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.Tests;

/// <summary>File > Save / Load .preset: DataProtocol's file format both ways through offline devices.</summary>
public class PresetFileTests
{
    /// <summary>
    /// Adds an offline device of the given model through the main view model's command, then runs
    /// the pending dispatcher jobs so the new DeviceViewModel is in the collection. It relies on
    /// the new device being appended last.
    /// </summary>
    private static DeviceViewModel AddOffline(string model)
    {
        var vm = App.MainViewModel;
        vm.AddDeviceCommand.Execute(vm.DeviceTypeViewModelCollection.First(d => d.ModelName == model));
        Dispatcher.UIThread.RunJobs();
        return vm.DeviceViewModelCollection.Last();
    }

    [AvaloniaFact]
    public void ASavedPresetLoadsIntoAnotherOfflineDeviceWithEveryBlock()
    {
        TestApp.Start();
        var source = AddOffline("X48");
        source.InputViewModelCollection[1].Gain.Value = -12.5;
        source.InputViewModelCollection[2].PeqViewModel.SectionCollection[3].Frequency.Value = 1250;
        source.InputViewModelCollection[3].DelayViewModel.Millisecond.Value = 12.34;
        source.OutputViewModelCollection[5].XOverViewModel.HighPass.Frequency.Value = 80;
        source.OutputViewModelCollection[6].LimiterViewModel.PeakLimiterViewModel.Threshold.Value = -6;
        source.MixerViewModel.InputMixerViewModelCollection[7].MixerModelCollection[2].Gain.Value = -3;
        source.InputViewModelCollection[0].GeqViewModel.GeqType.Value = 2;

        // What Save writes and Load reads.
        byte[] bytes = DataConverter.ToBytes(source.DeviceViewModelToPresetSceneFilePayload());
        var file = DataConverter.ToStruct<PresetSceneFilePayload>(bytes);
        // The X48 head is expected to report 4 inputs and 8 outputs. FileSize must equal the
        // length actually serialized, so a change that shifts the payload layout fails here.
        Assert.Equal((4, 8, (uint)bytes.Length), (file.FileHead.InputChannelNum, file.FileHead.OutputChannelNum, file.FileHead.FileSize));
        // AlgoNum in the head must match the number of blocks the parsed file holds.
        Assert.Equal(file.FileHead.AlgoNum, file.Payloads.Count);

        var target = AddOffline("X48");
        target.SetPresetSceneFilePayloadToDeviceViewModel(file);
        Assert.Equal(-12.5, target.InputViewModelCollection[1].Gain.Value);
        Assert.Equal(1250, target.InputViewModelCollection[2].PeqViewModel.SectionCollection[3].Frequency.Value);
        Assert.Equal(12.34, target.InputViewModelCollection[3].DelayViewModel.Millisecond.Value);
        Assert.Equal(80, target.OutputViewModelCollection[5].XOverViewModel.HighPass.Frequency.Value);
        Assert.Equal(-6, target.OutputViewModelCollection[6].LimiterViewModel.PeakLimiterViewModel.Threshold.Value);
        Assert.Equal(-3, target.MixerViewModel.InputMixerViewModelCollection[7].MixerModelCollection[2].Gain.Value);
        Assert.Equal(2, target.InputViewModelCollection[0].GeqViewModel.GeqType.Value);
        // A block of the file changed nothing else.
        Assert.Equal(0, target.InputViewModelCollection[0].Gain.Value);
    }
}
