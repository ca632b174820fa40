/*
 * Models one speaker channel. Gain, mute, polarity and signal source are DSPParameter values, and
 * a map holds the channel's processing blocks (delay, equalisers, expander, compressor) keyed by
 * algorithm name. Copy puts the channel object on the shared AppClipboard. Paste on a channel of
 * the same input or output kind restores each block whose name both channels have, then copies the
 * four basic values. ToDSPParameterPayload and SetToViewModel move those four values to and from
 * the device's gain payload, and DSPParametersReset calls Reset on them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.ViewModels;

/// <summary>
/// In the default bodies, Restore does nothing and Paste passes whatever AppClipboard holds to
/// Restore, so an implementer's Restore must check the object's type itself.
/// </summary>
public interface IClipboard
{
    void Restore(object obj){}

    void Copy()
    {
        AppClipboard.SetData(this);
    }

    void Paste()
    {
        var obj = AppClipboard.GetData();
        Restore(obj);
    }
}

public partial class ChannelViewModel : AudioModelBase, IClipboard, IDSPParameterConverter, IDSPResettable
{
    [ObservableProperty] private ChannelViewModelType _channelViewModelType;
    [ObservableProperty] private string _channelName;
    [ObservableProperty] private int _channelIndex;
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] DSPParameter<bool> _mute;
    [ObservableProperty] DSPParameter<bool> _invert;
    [ObservableProperty] private bool _isLockGain;
    [ObservableProperty] private bool _isLockInvert;
    [ObservableProperty] private bool _isCanAddGroup = true;
    [ObservableProperty] private bool _isGroupSelected = true;
    [ObservableProperty] DSPParameter<double> _gain;
    [ObservableProperty] DSPParameter<int> _signalSource;
    [ObservableProperty] DSPParameter<int> _testSourceType;
    [ObservableProperty] DSPParameter<int> _testSourceFrequency;
    [ObservableProperty] DSPParameter<int> _testSourceMeter;
    [ObservableProperty] DSPParameter<double> _meter;
    [ObservableProperty] private bool _isLink;
    [ObservableProperty] private IDSPChannelModel _currentDSPView;

    /// <summary>
    /// Paste pairs source and target blocks through these keys, so a block present on only one side
    /// is skipped. It stays empty on a plain ChannelViewModel, and InputViewModel fills it.
    /// </summary>
    public Dictionary<string, IDSPChannelModel> DSPViews { get; } = new Dictionary<string, IDSPChannelModel>();

    public ChannelViewModel(int chn, ChannelViewModelType channelViewModelType, bool isGroup = false)
    {
        ChannelIndex = chn;
        ChannelViewModelType = channelViewModelType;
        // The chosen group is passed to every parameter and also supplies the group part of the
        // payload index.
        var dspParamType = channelViewModelType == ChannelViewModelType.Input
            ? DspParamType.InputChannelParam
            : DspParamType.OutputChannelParam;
        DspParamType = dspParamType;
        var mixer = channelViewModelType == ChannelViewModelType.Input ? 4 : 4;
        var gain = channelViewModelType == ChannelViewModelType.Input ? 0 : 0;
        var mute = channelViewModelType == ChannelViewModelType.Input ? 1 : 1;
        var polarity = channelViewModelType == ChannelViewModelType.Input ? 2 : 2;
        var signalSource = channelViewModelType == ChannelViewModelType.Input ? 5 : 5;

        Mute = new DSPParameter<bool>(ChannelIndex, false, dspParamType, mute, 1);
        Invert = new DSPParameter<bool>(ChannelIndex, false, dspParamType, polarity, 1);
        Gain = new DSPParameter<double>(ChannelIndex, 12, -60, 0, dspParamType, gain, 1, 1);
        SignalSource = new DSPParameter<int>(ChannelIndex, 10, 0, 0, dspParamType, signalSource);
        Meter = new DSPParameter<double>(ChannelIndex, 12, -60, -60, dspParamType, mixer, 1, 1);
        // Runs only after all five parameters are assigned, so none of them is still null at this
        // point.
        RegisterDSPParameters(this, DSPParameterList);
    }

    public void DSPParametersReset()
    {
        // Resets the four values that the payload carries and leaves Meter unchanged.
        Gain.Reset();
        Mute.Reset();
        Invert.Reset();
        SignalSource.Reset();
    }

    public void Paste()
    {
        if (AppClipboard.GetData() is not ChannelViewModel view)
        {
            return;
        }

        // Input and output channels use different parameter groups, so pasting across kinds
        // returns without any change.
        if (ChannelViewModelType != view.ChannelViewModelType)
        {
            return;
        }

        foreach (var dspView in view.DSPViews.Values)
        {
            if (DSPViews.ContainsKey(dspView.AlgorithmName))
            {
                DSPViews[dspView.AlgorithmName].Restore(dspView);
            }
        }
        // Block settings are restored first, then mute, polarity, gain and signal source. Name,
        // index, selection, locks and Meter keep their current values.
        Restore(view);
    }
    public void Restore(object obj)
    {
        if (obj is not ChannelViewModel view)
        {
            return;
        }
        Mute.Value = view.Mute.Value;
        Invert.Value = view.Invert.Value;
        Gain.Value = view.Gain.Value;
        SignalSource.Value = view.SignalSource.Value;
    }

    public DSPPayload ToDSPParameterPayload()
    {
        // The index is group × MaxChn + ChannelIndex. For example, a group cast to 1 with MaxChn 8
        // and channel 3 gives 11. AudioDataService.Instance must be set before this call, and
        // Convert throws OverflowException if a DSPValue does not fit its Int16 or byte field.
        return new DSPPayload()
        {
            AlgorithmTypeIndex =
                (UInt16)((UInt16)DspParamType * AudioDataService.Instance!.MaxChn + ChannelIndex),
            AlgorithmPayloadSize = (UInt16)Marshal.SizeOf<DspGainParamPayload>(),
            Payload = new DspGainParamPayload()
            {
                Gain = Convert.ToInt16(Gain.DSPValue),
                Mute = Convert.ToByte(Mute.DSPValue),
                Polarity = Convert.ToByte(Invert.DSPValue),
                SignalSource = Convert.ToByte(SignalSource.DSPValue),
            }
        };
    }

    /// <summary>
    /// Does the reverse of ToDSPParameterPayload. Any payload that is not a DspGainParamPayload is
    /// ignored, and all values stay as they were.
    /// </summary>
    public void SetToViewModel(IPayload payload)
    {
        if (payload is not DspGainParamPayload p)
        {
            return;
        }
        Gain.DSPValue = Convert.ToInt32(p.Gain);
        Mute.DSPValue = Convert.ToInt32(p.Mute);
        Invert.DSPValue = Convert.ToInt32(p.Polarity);
        SignalSource.DSPValue = Convert.ToInt32(p.SignalSource);
    }
}


public partial class InputViewModel : ChannelViewModel
{
    [ObservableProperty] private DelayViewModel _delayViewModel;
    [ObservableProperty] private GEQViewModel _geqViewModel;
    [ObservableProperty] private PEQViewModel _peqViewModel;
    [ObservableProperty] private ExpanderViewModel _expanderViewModel;
    [ObservableProperty] private CompressViewModel _compressViewModel;
    [ObservableProperty] private DEQViewModel _deqViewModel;

    public InputViewModel(int chn, ChannelViewModelType channelViewModelType, bool isGroup = false) : 
        base(chn, channelViewModelType, isGroup)
    {
        ChannelIndex = chn;
        ChannelViewModelType = channelViewModelType;
        
        // These assignments go to the backing fields, so no change notification is raised. The
        // generated properties read them back when the map is filled below.
        _delayViewModel = new DelayViewModel("Delay", this, isGroup);
        _geqViewModel = new GEQViewModel("GEQ", this, 31, isGroup);
        _peqViewModel = new PEQViewModel("PEQ", this, 12, isGroup);
        _deqViewModel = new DEQViewModel("DEQ", this, 3, isGroup);
        _expanderViewModel = new ExpanderViewModel("Expander", this, isGroup);
        _compressViewModel = new CompressViewModel("Compress", this, isGroup);
        
        // Dictionary.Add throws on a duplicate key, so the six AlgorithmName values must all
        // differ.
        DSPViews.Add(DelayViewModel.AlgorithmName, DelayViewModel);
        DSPViews.Add(GeqViewModel.AlgorithmName, GeqViewModel);
        DSPViews.Add(PeqViewModel.AlgorithmName, PeqViewModel);
        DSPViews.Add(DeqViewModel.AlgorithmName, DeqViewModel);
        DSPViews.Add(ExpanderViewModel.AlgorithmName, ExpanderViewModel);
        DSPViews.Add(CompressViewModel.AlgorithmName, CompressViewModel);
    }
}
