/*
 * Holds one channel's expander settings and meters as DSP parameters, choosing the parameter type
 * from the channel type. A reset works by flipping a toggle parameter, and that parameter's change
 * handler puts the five settings back to their defaults. Settings move between instances through
 * Restore. They move to and from the device through ToDSPParameterPayload and SetToViewModel. All
 * three paths cover the same five settings and leave the meters and the toggle alone.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using SpeakerManager.Views.Dialogs;

namespace SpeakerManager.ViewModels;

public partial class ExpanderViewModel:AudioModelBase,IDSPChannelModel,IClipboard,IDSPResettable,IDSPParameterConverter
{
    [ObservableProperty] private DSPParameter<bool> _enable;                      //使能
    [ObservableProperty] private DSPParameter<double> _ratio;                     //比例
    [ObservableProperty] private DSPParameter<double> _threshold;                 //门限
    [ObservableProperty] private DSPParameter<double> _attack;                    //启动时间
    [ObservableProperty] private DSPParameter<double> _release;                   //释放时间
    [ObservableProperty] private DSPParameter<double> _meter;                     //增益计
    [ObservableProperty] private DSPParameter<double> _inMeter;                   //输入计
    [ObservableProperty] private DSPParameter<double> _outMeter;                  //增益输出计
    [RelayCommand]
    private async void Reset()
    {
        // Only the primary button of the confirmation dialog leads to a reset; closing the dialog
        // any other way leaves every value unchanged.
        if (await MessageContentDialog.ShowMessage(global::SpeakerManager.Assets.Resources.GetString("ResetTip")) == FAContentDialogResult.Primary)
        {
            DSPParametersReset();
        }
    }
    [ObservableProperty] private DSPParameter<bool> _resetValue;
    public void DSPParametersReset()
    {
        // Flipping the value instead of setting it makes it differ on every call, so a change
        // notification can follow each reset whatever the previous state was.
        ResetValue.Value = !ResetValue.Value;//切换状态
    }
    public void Restore(object obj)
    {
        // Objects of any other type are ignored, and only the five settings are copied, never the
        // meters or the reset toggle.
        if (obj is ExpanderViewModel expanderViewModel)
        {
            Enable.Value=expanderViewModel.Enable.Value;
            Ratio.Value=expanderViewModel.Ratio.Value;
            Threshold.Value=expanderViewModel.Threshold.Value;
            Attack.Value=expanderViewModel.Attack.Value;
            Release.Value=expanderViewModel.Release.Value;
        }
    }

    public ChannelViewModel ChannelViewModel { get; }
    public string AlgorithmName { get; }
    public ExpanderViewModel(string algorithmName, ChannelViewModel channelViewModel, bool isGroup = false) 
    {
        AlgorithmName = algorithmName;
        ChannelViewModel = channelViewModel;
        // Channels of type FOUTCHANNEL use CHN_EXPANDER and every other channel type uses
        // IN_ENCHANNEL_EXPANDER; the same type is passed to each parameter below and later goes
        // into the payload index.
        var type = channelViewModel.ChannelViewModelType == ChannelViewModelType.FOUTCHANNEL ? DspParamType.CHN_EXPANDER : DspParamType.IN_ENCHANNEL_EXPANDER;       //参数地址，随着功能在变
        DspParamType = type;
        
        Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex,false, type, 6, 1, 0);
       Ratio = new DSPParameter<double>(ChannelViewModel.ChannelIndex,20,1, 1, type, 5, 1, 1);
        Threshold = new DSPParameter<double>(ChannelViewModel.ChannelIndex,0,-80, -80, type, 4, 1, 1);
        Attack = new DSPParameter<double>(ChannelViewModel.ChannelIndex,500,1, 10, type, 0, 1, 1);
        Release = new DSPParameter<double>(ChannelViewModel.ChannelIndex,500,10, 250, type, 2, 1, 1);
        ResetValue = new DSPParameter<bool>(ChannelViewModel.ChannelIndex,false, type, 7, 1, 0); 
        Meter = new DSPParameter<double>(ChannelViewModel.ChannelIndex,0,-60, 0, type, 8, 1, 1);
        InMeter = new DSPParameter<double>(ChannelViewModel.ChannelIndex,12, -60,-60, type, 9, 1, 1);
         OutMeter = new DSPParameter<double>(ChannelViewModel.ChannelIndex,12, -60,-60, type, 10, 1, 1);
         ResetValue.PropertyChanged += ResetValue_PropertyChanged;
          // Registration runs last so that every parameter property is already assigned when it is
          // called.
          RegisterDSPParameters(this, DSPParameterList, true);
    }

    /// <summary>
    /// Runs on any property change of the toggle without checking the property name, and resets
    /// only the five settings, so the meters keep their readings.
    /// </summary>
    private void ResetValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        Enable.Reset();
        Attack.Reset();
        Release.Reset();
        Ratio.Reset();
        Threshold.Reset();
    }

    #region DSP read and write converter
    
    /// <summary>
    /// Convert view-model to DSP payload
    /// </summary>
    /// <returns></returns>
    public DSPPayload ToDSPParameterPayload() {
        return new DSPPayload()
        {
            AlgorithmTypeIndex = (ushort)((uint)DspParamType * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex),
           AlgorithmPayloadSize = (ushort)System.Runtime.InteropServices.Marshal.SizeOf<DspExpanderParamPayload>(),// 有效数据大小，自行计算
            Payload=new DspExpanderParamPayload()
            {
                //公共部分
                AttackTime =Convert.ToUInt16( Attack.DSPValue),
                ReleaseTime = Convert.ToUInt16(Release.DSPValue), 


                Ratio = Convert.ToByte(Ratio.DSPValue),
                Threshold = Convert.ToInt16(Threshold.DSPValue),


                Enable = Convert.ToByte(Enable.DSPValue),
            }
        };

    }
    #endregion
    /// <summary>
    /// use payload to set view-model
    /// </summary>
    /// <param name="payload"></param>
    public void SetToViewModel(IPayload payload)
    {
        // Payloads of any other type are ignored and leave the view-model unchanged; each field is
        // widened to int before it is written back to DSPValue.
        if (payload is DspExpanderParamPayload payload1)
        {
            Attack.DSPValue = Convert.ToInt32(payload1.AttackTime);
            Release.DSPValue = Convert.ToInt32(payload1.ReleaseTime);
         
            Ratio.DSPValue = Convert.ToInt32(payload1.Ratio);
            Threshold.DSPValue = Convert.ToInt32(payload1.Threshold);

            Enable.DSPValue = Convert.ToInt32(payload1.Enable);
        }
    }

   
}
