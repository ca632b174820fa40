using System.Diagnostics;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManagerDevice;
using static SpeakerManager.Services.DataProtocol;
using static SpeakerManager.Tests.PresetDeviceTests;

namespace SpeakerManager.Tests;

/// <summary>The app from its start against the stand-in device (stubs/SpeakerManagerDevice) on 127.0.0.1.</summary>
public class DeviceTests
{
    static DeviceTests() => Environment.SetEnvironmentVariable("SPEAKERMANAGER_DISCOVERY", "127.0.0.1");

    /// <summary>Starts the app, picks lo and waits for the device to be listed.</summary>
    private static (MainViewModel, DeviceViewModel) Discover()
    {
        TestApp.Start();
        var main = App.MainViewModel;
        main.RefreshNetworkInterface();
        main.CurrentNetworkInterface = main.NetworkInterfaceViewModels.Single(n => n.Name == "lo");
        DeviceViewModel dvm = null;
        Until(() => (dvm = main.DeviceViewModelCollection.FirstOrDefault(d => d.IpAddress == "127.0.0.1")) != null);
        return (main, dvm);
    }

    private static DeviceViewModel Connected(Device device)
    {
        var (main, dvm) = Discover();
        main.CurrentDeviceViewModel = dvm;
        main.ConnectCommand.Execute(null);
        Until(() => dvm.ConnectStatusViewModel.IsConnected);
        return dvm;
    }

    private static int? Held(Device device, DeviceViewModel dvm, IDSPParameter parameter)
    {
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
        Assert.Equal((4, 8), (dvm.InputViewModelCollection.Count, dvm.OutputViewModelCollection.Count));

        device.Dispose();
        Until(() => !main.DeviceViewModelCollection.Contains(dvm), 12000);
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
        Until(() => dvm.IsLoginRefused);
        Assert.False(dvm.ConnectStatusViewModel.IsConnected);

        dvm.Password = "1234";
        main.ConnectCommand.Execute(null);
        Until(() => dvm.ConnectStatusViewModel.IsConnected);

        main.UnConnectCommand.Execute(null);
        Assert.False(dvm.ConnectStatusViewModel.IsConnected);
        dvm.InputViewModelCollection[0].Gain.Value = 6;
        Thread.Sleep(300);
        Assert.Null(Held(device, dvm, dvm.InputViewModelCollection[0].Gain));
    }

    [AvaloniaFact]
    public void SourceMuteAndPolarityOfAChannelReachTheDevice()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var output = dvm.OutputViewModelCollection[2];

        output.SignalSource.Value = 3;
        output.Mute.Value = true;
        output.Invert.Value = true;

        Until(() => Held(device, dvm, output.SignalSource) == 3 && Held(device, dvm, output.Mute) == 1 && Held(device, dvm, output.Invert) == 1);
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
        foreach (var edit in edits)
        {
            edit.Edit();
            Until(() => Held(device, dvm, edit.Parameter) == edit.Raw);
        }

        // The device's values come back on a read.
        lock (device.Sync)
            foreach (var edit in edits)
            {
                var packet = AudioDataService.Instance.ToDspParamPacket(edit.Parameter, edit.Read is bool b ? (b ? 1 : 0) : (int)Math.Round((double)edit.Read * Math.Pow(10, edit.Parameter.Offset)));
                device.Parameters[AudioDataService.ParameterKey(packet)] = packet;
            }
        dvm.DataService.SendQueryCommand(DspControlType.DSPAudioModuleParamCmd);
        Until(() => edits.All(e => e.Shown().Equals(e.Read)));

        var meters = new HashSet<double>();
        Until(() => meters.Add(input.Meter.Value) && meters.Count >= 3);
    }

    [AvaloniaFact]
    public void AFirFileGoesToTheDeviceChunkByChunk()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var fir = dvm.OutputViewModelCollection[0].XOverViewModel.FirViewModel;
        fir.Data = Enumerable.Range(0, 128).Select(i => i / 128.0).ToList();
        fir.Tags = 128;

        // As FIRView's upload button does.
        byte[] bytes = DataConverter.ToBytes(fir.ToFirDataPayload().Payload);
        dvm.DataService.FirFileTransmissionDataService.InitUploadBytes(bytes);
        dvm.DataService.SendFilePayload(dvm.DataService.FirFileTransmissionDataService, DataProvider.OnePacketLength, DspControlType.FirFileDataUploadCmd);

        Until(() => { lock (device.Sync) return device.Files.TryGetValue(DspControlType.FirFileDataUploadCmd, out var file) && file.SequenceEqual(bytes); });
    }

    [AvaloniaFact]
    public void OneChannelsSettingsArePastedOntoAnother()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var (source, target) = (dvm.InputViewModelCollection[0], dvm.InputViewModelCollection[3]);
        source.Gain.Value = -9;
        source.PeqViewModel.SectionCollection[1].Frequency.Value = 440;

        dvm.CurrentChannelViewModel = source;
        dvm.Copy();
        dvm.CurrentChannelViewModel = target;
        dvm.Paste();

        Until(() => Held(device, dvm, target.Gain) == -90 && Held(device, dvm, target.PeqViewModel.SectionCollection[1].Frequency) == 4400);
    }

    [AvaloniaFact]
    public void AFactoryResetClearsTheDeviceAndTheEditors()
    {
        using var device = new Device(new DeviceSettings());
        device.StartUdp();
        var dvm = Connected(device);
        var gain = dvm.OutputViewModelCollection[0].Gain;
        gain.Value = -20;
        Until(() => Held(device, dvm, gain) == -200);

        // As the preset bar's reset button does.
        dvm.SendPayLoad(DspControlType.PresetSceneFileClearCmd, new ClearPresetsSceneParamPayload { Cmd = 0, SceneID = 255 });

        Until(() => gain.Value == 0);
        lock (device.Sync)
            Assert.Empty(device.Parameters);
    }

    [AvaloniaFact]
    public void TheSameDeviceWorksOverTheSerialPath()
    {
        var folder = Directory.CreateTempSubdirectory("speakermanager-pty").FullName;
        using var socat = Process.Start("socat", $"pty,raw,echo=0,link={folder}/app pty,raw,echo=0,link={folder}/device");
        try
        {
            Until(() => File.Exists($"{folder}/app") && File.Exists($"{folder}/device"));
            using var device = new Device(new DeviceSettings { Name = "Serial" });
            device.StartSerial($"{folder}/device");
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
            Until(() => dvm.OutputViewModelCollection[0].Meter.Value != -60);
        }
        finally
        {
            Environment.SetEnvironmentVariable("SPEAKERMANAGER_SERIAL", null);
            socat.Kill();
        }
    }

    [Fact]
    public void CobsFramesHaveNoZeroAndDecodeBackEvenWithTheStaleByteTheReaderPasses()
    {
        foreach (var frame in new[] { new byte[] { 0x11, 0, 0, 0x22, 0 }, Enumerable.Range(1, 300).Select(i => (byte)(i % 256)).ToArray() })
        {
            var data = frame;
            var encoded = new byte[frame.Length + frame.Length / 254 + 2];
            int length = COBS.cobs_encode(ref data, data.Length, ref encoded);
            Assert.DoesNotContain((byte)0, encoded[..length]);

            // DataService decodes one byte past the frame (a stale one from the buffer).
            var received = encoded[..length].Append((byte)0x37).ToArray();
            var decoded = new byte[length + 1];
            COBS.cobs_decode(ref received, length + 1, ref decoded);
            Assert.Equal(frame, decoded[..frame.Length]);
        }
    }

    [Fact]
    public void ASerialFrameIsQueuedOnlyWhenItEncodesToOneMoreByte()
    {
        var usb = new USBInfoViewModel(new UsbDevice("USB\\VID_045B&PID_4010\\(/dev/null-port)"));
        var queue = (System.Collections.Concurrent.ConcurrentQueue<byte[]>)typeof(USBInfoViewModel)
            .GetField("_serialSendDataQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(usb)!;
        Assert.Equal("/dev/null-port", usb.USBDevice.PortName);

        usb.Send(new byte[] { 1, 0, 2 }, 3);
        usb.Send(Enumerable.Repeat((byte)7, 300).ToArray(), 300);

        Assert.True(queue.TryDequeue(out var sent));
        Assert.Equal(new byte[] { 0, 2, 1, 2, 2, 0 }, sent);
        Assert.Empty(queue);
    }

    [Fact]
    public void PacketsParseByTheirLengthAndParametersAreKeyedBySectionAndCell()
    {
        var frame = DataConverter.ToBytes(new DataPacket(DspControlType.DeviceLoginAckCmd, new DeviceLoginAckPayload { AckState = 1 })).Append((byte)0x99).ToArray();
        var packet = AudioDataService.Instance.BytesToDataPacket(frame);
        Assert.Equal((byte)DspControlType.DeviceLoginAckCmd, packet.Header.OperatingCmd);
        Assert.Equal(new byte[] { 1 }, packet.Payload);
        Assert.Equal(byte.MaxValue, AudioDataService.Instance.BytesToDataPacket(new byte[4]).Header.OperatingCmd);

        var band = new SectionViewModel(2, 7, DspParamType.InputGEQ).Gain;
        var sectionPacket = AudioDataService.Instance.ToDspParamPacket(band, -45);
        Assert.Equal((DspParamType.InputGEQ, 2), ((DspParamType)(sectionPacket.AlgorithmTypeIndex / 64), sectionPacket.AlgorithmTypeIndex % 64));
        Assert.Equal("" + sectionPacket.AlgorithmTypeIndex + ".1.7", AudioDataService.ParameterKey(sectionPacket));
        Assert.Equal(-45, AudioDataService.ParameterValue(sectionPacket));

        var cell = AudioDataService.Instance.ToDspParamPacket(new MixerModel(3, 5).Gain, -100);
        Assert.Equal($"{7 * 64 + 3}.1.3.5", AudioDataService.ParameterKey(cell));
        Assert.Equal(-100, cell.ItemValue[2]);
    }
}
