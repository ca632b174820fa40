/*
 * Holds one channel's peak limiter settings and meters as DSP parameters and converts them to and
 * from the device packet. The constructor binds each parameter to the channel index and the
 * LIMTER_PEAK type. ToDSPParameterPayload packs release, threshold and enable into a
 * DspPeakLimiterParamPayload, and SetToViewModel unpacks the same three fields. The three meters
 * are never written or sent here.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SpeakerManager.Services;
using System;
using System.Runtime.InteropServices;


namespace SpeakerManager.ViewModels
{
    public partial class PeakLimiterViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
    {
        public ChannelViewModel ChannelViewModel { get; }
        public string AlgorithmName { get; } //算法类型，如：参数均衡器
        [ObservableProperty]
        private DSPParameter<bool> _enable;
        [ObservableProperty]
        private DSPParameter<double> _threshold;
        [ObservableProperty]
        private DSPParameter<double> _release;
        [ObservableProperty]
        private DSPParameter<double> _meter;
        [ObservableProperty]
        private DSPParameter<double> _inMeter;
        [ObservableProperty]
        private DSPParameter<double> _outMeter;


        public PeakLimiterViewModel(string algorithmName, ChannelViewModel channelViewModel)
        {
            AlgorithmName = algorithmName;
            this.ChannelViewModel = channelViewModel;

            Services.DspParamType type = (channelViewModel.ChannelViewModelType == ChannelViewModelType.OutputChannel) ? Services.DspParamType.LIMTER_PEAK : Services.DspParamType.LIMTER_PEAK;
            DspParamType = type;

            Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, true, type, (int)Services.OutputPeakLimiterItem.OutputPeakLimiterEnableItem, 1, 0);
            Threshold = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 22, -60, 22, type, 0x1, 1, 1);
            Release = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 500, 10, 250, type, 0x0, 1, 1);
            Meter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 0, -60, 0, type, 0x3, 1, 1);
            InMeter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, type, 0x4, 1, 1);
            OutMeter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, type, 0x5, 1, 1);
        }


        [RelayCommand]
        private void Reset()
        {
            DSPParametersReset();
        }

        public DataProtocol.DSPPayload ToDSPParameterPayload()
        {
            // AlgorithmTypeIndex gives each type a block of MaxChn slots. For example, a type
            // value of 2 with MaxChn 8 and channel 3 gives 2 * 8 + 3 = 19. The sum is then cast
            // down to ushort.
            DataProtocol.DSPPayload payload = new DataProtocol.DSPPayload()
            {
                AlgorithmTypeIndex = (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex),
                AlgorithmPayloadSize = (ushort)Marshal.SizeOf(new Services.DspPeakLimiterParamPayload() { }),
                Payload =
                    new Services.DspPeakLimiterParamPayload() {
                        ReleaseTime = Convert.ToUInt16(Release.DSPValue),
                        Threshold = Convert.ToInt16(Threshold.DSPValue), Enable = Convert.ToByte(Enable.DSPValue)
                    }

            };
            return payload;
        }

        public void SetToViewModel(Services.IPayload payload)
        {
            // Any payload other than a peak limiter payload leaves every value unchanged. Each
            // field is widened to int before it is assigned to DSPValue.
            if (payload is Services.DspPeakLimiterParamPayload payload2)
            {
                Release.DSPValue = Convert.ToInt32(payload2.ReleaseTime);
                Threshold.DSPValue = Convert.ToInt32(payload2.Threshold);
                Enable.DSPValue = Convert.ToInt32(payload2.Enable);
            }
        }

        /// <summary>
        /// Meters keep their last readings. Only the three values sent to the device return to
        /// their defaults.
        /// </summary>
        public void DSPParametersReset()
        {
            Enable.Reset();
            Release.Reset();
            Threshold.Reset();
        }
    }
}
