/*
 * Holds one channel's compressor settings as DSP parameters and converts them to and from
 * DspCompressorParamPayload. A confirmed reset flips ResetValue, whose change handler sets the
 * five editable parameters back. Restore copies those five from another instance. The constructor
 * must create every parameter before subscribing to ResetValue and calling RegisterDSPParameters.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using SpeakerManager.Views.Dialogs;
using Resources = SpeakerManager.Assets.Resources;

namespace SpeakerManager.ViewModels;

public partial class CompressViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
{
    [ObservableProperty] private DSPParameter<bool> _enable;
    [ObservableProperty] private DSPParameter<double> _ratio;
    [ObservableProperty] private DSPParameter<double> _threshold;
    [ObservableProperty] private DSPParameter<double> _attack;
    [ObservableProperty] private DSPParameter<double> _release;
    /// <summary>
    /// The three meter parameters are neither sent in the payload, copied by Restore nor reset.
    /// </summary>
    [ObservableProperty] private DSPParameter<double> _meter;
    [ObservableProperty] private DSPParameter<double> _inMeter;
    [ObservableProperty] private DSPParameter<double> _outMeter;
    [ObservableProperty] private DSPParameter<bool> _resetValue;
    public string AlgorithmName { get; }
    
    [RelayCommand]
    private async void Reset()
    {
        var result = await MessageContentDialog.ShowMessage(Resources.GetString("ResetTip"));
        if (result == FAContentDialogResult.Primary)
        {
            DSPParametersReset();
        }
    }
    
    public void DSPParametersReset()
    {
        // Flipping the flag means Value differs from its previous state on every call, so the
        // change handler runs each time.
        ResetValue.Value = !ResetValue.Value;
    }
    
    public void Restore(object obj)
    {
        // Objects of any other type are ignored; only Enable, Ratio, Threshold, Attack and Release
        // are copied.
        if (obj is CompressViewModel singleBandLimiter)
        {
            Enable.Value = singleBandLimiter.Enable.Value;
            Ratio.Value = singleBandLimiter.Ratio.Value;
            Threshold.Value = singleBandLimiter.Threshold.Value;
            Attack.Value = singleBandLimiter.Attack.Value;
            Release.Value = singleBandLimiter.Release.Value;
        }
    }
    public ChannelViewModel ChannelViewModel { get; }
    public CompressViewModel(string algorithmName, ChannelViewModel channelViewModel, bool isGroup = false)
    {
        AlgorithmName = algorithmName;
        ChannelViewModel = channelViewModel;
        // Both branches pick OutputDynamicsProcessing, so input and output channels get the same
        // parameter type.
        var dspType = channelViewModel.ChannelViewModelType == ChannelViewModelType.Input ? DspParamType.OutputDynamicsProcessing : DspParamType.OutputDynamicsProcessing;
        DspParamType = dspType;
        Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false, dspType, (byte)DspControlItem.OnOff, (byte)1, 0);
        Ratio = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 20, 1, 1, dspType, (byte)DspControlItem.Ratio, (byte)1, 1);
        Threshold = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 0, -80.0, 0.0, dspType, (byte)DspControlItem.Threshold, (byte)1, 1);
        Attack = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 1000, 1, 10, dspType, (byte)DspControlItem.Attack, (byte)1, 1);
        Release = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 1000, 1, 250, dspType, (byte)DspControlItem.Release, (byte)1, 1);
        
        ResetValue = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false, dspType, (byte)DspControlItem.Reset, (byte)1, 0);
        Meter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 0, -60, 0, dspType, (byte)DspControlItem.Meter, (byte)1, 1);
        InMeter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, dspType, (byte)DspControlItem.InMeter, (byte)1, 1);
        OutMeter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, dspType, (byte)DspControlItem.OutMeter, (byte)1, 1);


        // The handler does not check the property name, so any change ResetValue raises resets the
        // five parameters.
        ResetValue.PropertyChanged += ResetValue_PropertyChanged;
        // Called last so that every parameter field is already set when registration runs.
        RegisterDSPParameters(this, DSPParameterList, true);
    }

    void ResetValue_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        Enable.Reset();
        Attack.Reset();
        Release.Reset();
        Ratio.Reset();
        Threshold.Reset();
    }

    /// <summary>
    /// The algorithm index is type number times AudioDataService.Instance.MaxChn plus the channel
    /// index; with MaxChn 8, type value 3 and channel 2 it is 26. The ushort cast wraps if that
    /// product passes 65535. Convert rounds doubles to the nearest integer, ties to even, and
    /// throws OverflowException when a value is outside the target type, e.g. a Ratio above 255 for
    /// a byte.
    /// </summary>
    public DSPPayload ToDSPParameterPayload()
    {
        return new DSPPayload()
        {
            AlgorithmTypeIndex =
                (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex),
            AlgorithmPayloadSize = (ushort)Marshal.SizeOf<DspCompressorParamPayload>(),
            Payload = new DspCompressorParamPayload()
            {
                AttackTime = Convert.ToUInt16(Attack.DSPValue),
                ReleaseTime = Convert.ToUInt16(Release.DSPValue),
                Ratio = Convert.ToByte(Ratio.DSPValue),
                Threshold = Convert.ToInt16(Threshold.DSPValue),
                Enable = Convert.ToByte(Enable.DSPValue),
            }
        };
    }

    /// <summary>
    /// Payloads of any other type are ignored; each field is widened to Int32 before being written
    /// to DSPValue.
    /// </summary>
    public void SetToViewModel(IPayload payload)
    {
        if (payload is DspCompressorParamPayload reducePayload)
        {
            Attack.DSPValue = Convert.ToInt32(reducePayload.AttackTime);
            Release.DSPValue = Convert.ToInt32(reducePayload.ReleaseTime);
            Ratio.DSPValue = Convert.ToInt32(reducePayload.Ratio);
            Threshold.DSPValue = Convert.ToInt32(reducePayload.Threshold);
            Enable.DSPValue = Convert.ToInt32(reducePayload.Enable);
        }
    }
}
