/*
 * Holds one channel's RMS limiter settings and meters as DSP parameters and converts them to and
 * from the device packet. It follows the same pattern as the peak limiter but adds an attack time,
 * so the packet and SetToViewModel carry attack, release, threshold and enable. Parameters are
 * created for the channel index with the LIMTER_RMS type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SpeakerManager.Services;
using System;
using System.Runtime.InteropServices;

namespace SpeakerManager.ViewModels
{
    public partial class RMSLimiterViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
    {
        public ChannelViewModel ChannelViewModel { get; }
        public string AlgorithmName { get; } //算法类型，如：参数均衡器
        [ObservableProperty]
        private DSPParameter<bool> _enable;
        [ObservableProperty]
        private DSPParameter<double> _threshold;
        [ObservableProperty]
        private DSPParameter<double> _attack;
        [ObservableProperty]
        private DSPParameter<double> _release;
        [ObservableProperty]
        private DSPParameter<double> _meter;
        [ObservableProperty]
        private DSPParameter<double> _inMeter;
        [ObservableProperty]
        private DSPParameter<double> _outMeter;
        /// <summary>
        /// Only the four values written into the packet go back to their defaults. The meters keep
        /// their last readings.
        /// </summary>
        public void DSPParametersReset()
        {
            Enable.Reset();
            Attack.Reset();
            Release.Reset();
            Threshold.Reset();
        }
        public RMSLimiterViewModel(string algorithmName, ChannelViewModel channelViewModel)
        {
            AlgorithmName = algorithmName;
            this.ChannelViewModel = channelViewModel;

            Services.DspParamType type = (channelViewModel.ChannelViewModelType == ChannelViewModelType.OutputChannel) ? Services.DspParamType.LIMTER_RMS : Services.DspParamType.LIMTER_RMS;
            DspParamType = type;

            // The numbers after the type differ from the peak limiter's, for example Threshold is
            // 0x3 here but 0x1 there, so constructor arguments cannot be copied from one limiter
            // to the other.
            Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, true, type, (int)Services.OutputRmsLimiterItem.OutputRmsLimiterEnableItem, 1, 0);
            Threshold = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 22, -60, 22, type, 0x3, 1, 1);
            Attack = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 500, 1, 10, type, 0x0, 1, 1);
            Release = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 500, 10, 250, type, 0x2, 1, 1);
            Meter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 0, -60, 0, type, 0x5, 1, 1);
            InMeter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, type, 0x6, 1, 1);
            OutMeter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, type, 0x7, 1, 1);
        }




        [RelayCommand]
        private void Reset()
        {
            DSPParametersReset();
        }

        public DataProtocol.DSPPayload ToDSPParameterPayload()
        {
            // The slot index is the type value times MaxChn plus the channel index. For example,
            // type 3 with MaxChn 16 and channel 5 gives 53.
            DataProtocol.DSPPayload payload = new DataProtocol.DSPPayload()
            {
                AlgorithmTypeIndex = (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex),
                AlgorithmPayloadSize = (ushort)Marshal.SizeOf(new Services.DspRmsLimiterParamPayload() { }),
                Payload =
                    new Services.DspRmsLimiterParamPayload() { 
                        AttackTime = Convert.ToUInt16(Attack.DSPValue),
                        ReleaseTime = Convert.ToUInt16(Release.DSPValue),
                        Threshold = Convert.ToInt16(Threshold.DSPValue), Enable = Convert.ToByte(Enable.DSPValue) }

            };
            return payload;
        }

        public void SetToViewModel(Services.IPayload payload)
        {
            // Anything other than an RMS limiter payload is ignored. Each field is widened to int
            // before it is assigned to DSPValue.
            if (payload is Services.DspRmsLimiterParamPayload payload2)
            {
                Attack.DSPValue = Convert.ToInt32( payload2.AttackTime);
                Release.DSPValue = Convert.ToInt32(payload2.ReleaseTime);
                Threshold.DSPValue = Convert.ToInt32(payload2.Threshold);
                Enable.DSPValue = Convert.ToInt32(payload2.Enable);
            }
        }
    }
}
