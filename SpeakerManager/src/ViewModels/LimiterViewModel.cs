/*
 * Groups a channel's RMS and peak limiters under one model that has its own enable flag. The
 * constructor builds both child limiters for the same channel and then registers its own
 * parameters and the children's into one shared DSPParameterList. Lock state, resets and incoming
 * device payloads are passed down to the children, and Restore copies stored settings from another
 * LimiterViewModel. The payload built here carries no limiter settings, because each child builds
 * its own.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;

namespace SpeakerManager.ViewModels
{
    public partial class LimiterViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
    {
        public ChannelViewModel ChannelViewModel { get; }
        public string AlgorithmName { get; } //算法类型，如：参数均衡器
        [ObservableProperty]
        private DSPParameter<bool> _enable;
        [ObservableProperty]
        private RMSLimiterViewModel _rmsLimiterViewModel;
        [ObservableProperty]
        private PeakLimiterViewModel _peakLimiterViewModel;

       
        public LimiterViewModel(string algorithmName, ChannelViewModel channelViewModel, bool isGroup = false) : base()
        {
            this.ChannelViewModel = channelViewModel;

            AlgorithmName = algorithmName;
            // Both children get the same algorithm name and channel, so their packets address the
            // same channel index.
            RmsLimiterViewModel = new RMSLimiterViewModel(algorithmName, channelViewModel);
            PeakLimiterViewModel = new PeakLimiterViewModel(algorithmName, channelViewModel);

            Services.DspParamType type = (channelViewModel.ChannelViewModelType == ChannelViewModelType.OutputChannel) ? Services.DspParamType.LIMTER_PEAK : Services.DspParamType.LIMTER_PEAK;
            DspParamType = type;

            Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, true, type, 0x8, 1, 0);

            // Only this first call passes true. The children's parameters are added to the same
            // list after this model's own Enable.
            RegisterDSPParameters(this, DSPParameterList, true);
            RegisterDSPParameters(RmsLimiterViewModel, DSPParameterList,false);
            RegisterDSPParameters(PeakLimiterViewModel, DSPParameterList, false);

            this.PropertyChanged += LimiterViewModel_PropertyChanged;
        }
        private void LimiterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLock is forwarded, so locking the parent locks both children. No other
            // property change on the parent reaches them.
            if (e.PropertyName == nameof(IsLock))
            {
                RmsLimiterViewModel.IsLock = this.IsLock;
                PeakLimiterViewModel.IsLock = this.IsLock;
            }
        }

        /// <summary>
        /// Any object that is not a LimiterViewModel is ignored. Meters are not copied, and the
        /// peak limiter has no attack value, so only its enable, threshold and release are copied.
        /// </summary>
        public void Restore(object obj)
        {
            if (obj is LimiterViewModel item)
            {
                Enable.Value = item.Enable.Value;
                RmsLimiterViewModel.Enable.Value = item.RmsLimiterViewModel.Enable.Value;
                RmsLimiterViewModel.Threshold.Value = item.RmsLimiterViewModel.Threshold.Value;
                RmsLimiterViewModel.Attack.Value = item.RmsLimiterViewModel.Attack.Value;
                RmsLimiterViewModel.Release.Value = item.RmsLimiterViewModel.Release.Value;

                PeakLimiterViewModel.Enable.Value = item.PeakLimiterViewModel.Enable.Value;
                PeakLimiterViewModel.Threshold.Value = item.PeakLimiterViewModel.Threshold.Value;
                PeakLimiterViewModel.Release.Value = item.PeakLimiterViewModel.Release.Value;
            }
        }

        public void SetToViewModel(Services.IPayload payload)
        {
            // The two checks run independently, so a payload is routed by its runtime type. A
            // payload of any other type is dropped without notice.
            if (payload is Services.DspPeakLimiterParamPayload payload3)
            {
                PeakLimiterViewModel.SetToViewModel(payload);
            }
            if (payload is Services.DspRmsLimiterParamPayload payload2)
            {
                RmsLimiterViewModel.SetToViewModel(payload);
            }
        }

        [RelayCommand]
        private void Reset()
        {
            DSPParametersReset();
        }

        public Services.DataProtocol.DSPPayload ToDSPParameterPayload()
        {
            return new Services.DataProtocol.DSPPayload();
        }

        /// <summary>
        /// Resets the parent's enable and then lets each child reset its own values.
        /// </summary>
        public void DSPParametersReset()
        {
            Enable.Reset();
            RmsLimiterViewModel.DSPParametersReset();
            PeakLimiterViewModel.DSPParametersReset();
        }
    }
}
