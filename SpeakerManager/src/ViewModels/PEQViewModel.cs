/*
 * Holds one channel's parametric equaliser state: a master enable, a level meter, a reset trigger
 * and a list of filter sections. Each section starts at a frequency taken from
 * DataProvider.PEQFrequencies. The constructor picks one parameter type from two facts: whether the
 * model serves a group, and whether its channel is an input or an output. Every parameter shares
 * that type and the channel index. ToDSPParameterPayload packs the current values into a
 * fixed-layout payload for the device, and SetToViewModel writes a received payload back into the
 * same parameters. FilterNum is set to the section count at construction and bounds every loop
 * that copies, converts or resets sections.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Newtonsoft.Json;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;


namespace SpeakerManager.ViewModels
{
    public partial class PEQViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
    {
        #region 参数属性
        [ObservableProperty]
        private DSPParameter<bool> _enable;

        public ChannelViewModel ChannelViewModel { get; }
        [ObservableProperty]
        private DSPParameter<bool> _resetValue;

        [ObservableProperty]
        private DSPParameter<double> _meter;

        public string AlgorithmName { get; }

        [ObservableProperty]
        bool _isEnableAudioAnalysis = true;

        [ObservableProperty]
        private ObservableCollection<FilterViewModel> _sectionCollection;

        /// <summary>
        /// Shows a confirmation dialog and resets only when the primary button is chosen; any other
        /// result leaves every parameter unchanged.
        /// </summary>
        [RelayCommand]
        private async void Reset()
        {
            FAContentDialogResult result = await SpeakerManager.Views.Dialogs.MessageContentDialog.ShowMessage(Assets.Resources.GetString("ResetTip")); ;
            if ( result == FAContentDialogResult.Primary )
                DSPParametersReset();
        }

        [ObservableProperty]
        private int _filterNum = 5;

        #endregion

        #region 构造函数
        /// <summary>
        /// chn sets both FilterNum and how many sections are created, and section i takes entry i
        /// of DataProvider.PEQFrequencies as its starting frequency.
        /// </summary>
        public PEQViewModel(string algorithmName, ChannelViewModel channelViewModel, int chn, bool isGroup = false)
        {
            AlgorithmName = algorithmName;
            ChannelViewModel = channelViewModel;
            this.FilterNum = chn;
            // Group models get the group variants; otherwise the channel type decides. For
            // example, a non-group output channel gets OUTPUTCHANNEL_PEQ.
            DspParamType dspParamType = isGroup ? (ChannelViewModel.ChannelViewModelType == ChannelViewModelType.InputChannel ? DspParamType.INPUTGROUP_PEQ : DspParamType.OUTPUTGROUP_PEQ)
                : (ChannelViewModel.ChannelViewModelType == ChannelViewModelType.InputChannel ? DspParamType.INPUTCHANNEL_PEQ : DspParamType.OUTPUTCHANNEL_PEQ);
            this.DspParamType = dspParamType;
            Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false, dspParamType, 5, 1, 0);
            Meter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, dspParamType, 8, 1, 1);
            ResetValue = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false, dspParamType, 6, 1, 0);

            // The handler is attached before any reset can be requested, so the first toggle of
            // ResetValue is already handled.
            ResetValue.PropertyChanged += ResetValue_PropertyChanged;
            _sectionCollection = new ObservableCollection<FilterViewModel>();
            for ( int i = 0 ; i < chn ; i++ )
            {
                FilterViewModel model = new FilterViewModel(ChannelViewModel.ChannelIndex, i, dspParamType, DataProvider.PEQFrequencies[i]);
                SectionCollection.Add(model);
            }

            // Notifies bindings of ChannelIndex once the channel model has been assigned.
            OnPropertyChanged(nameof(ChannelViewModel.ChannelIndex));

            // Runs only after the master parameters and every section exist.
            RegisterDSPParameters(this, DSPParameterList, true);
        }
        /// <summary>
        /// Reacts to any property change on ResetValue, whatever its new value. Each toggle from
        /// DSPParametersReset therefore resets all FilterNum sections and then the master enable.
        /// </summary>
        private void ResetValue_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            for ( int i = 0 ; i < FilterNum ; i++ )
            {
                SectionCollection[i].Reset();
            }
            Enable.Reset();
        }

        #endregion

        #region 复制粘贴
        /// <summary>
        /// Copies only from another PEQViewModel; any other object is ignored. Values go through
        /// Value, one section at a time, for the first FilterNum sections of both models.
        /// </summary>
        public void Restore(object obj)
        {
            if ( obj is PEQViewModel peq )
            {
                Enable.Value = peq.Enable.Value;
                for ( int i = 0 ; i < FilterNum ; i++ )
                {
                    SectionCollection[i].Enable.Value = peq.SectionCollection[i].Enable.Value;
                    SectionCollection[i].Frequency.Value = peq.SectionCollection[i].Frequency.Value;
                    SectionCollection[i].Gain.Value = peq.SectionCollection[i].Gain.Value;
                    SectionCollection[i].QValue.Value = peq.SectionCollection[i].QValue.Value;
                    SectionCollection[i].FilterType.Value = peq.SectionCollection[i].FilterType.Value;
                }
            }
        }
        #endregion

        #region 协议方法
        public DSPPayload ToDSPParameterPayload()
        {
            DSPPayload settings = new DSPPayload();
            // Combines type and channel into one index. For example, a type value of 3 with MaxChn
            // 16 and channel 2 gives 3 * 16 + 2 = 50.
            settings.AlgorithmTypeIndex = (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex);
            // Size in bytes of the payload struct as marshalled, so it follows that struct's
            // layout.
            settings.AlgorithmPayloadSize = (ushort)Marshal.SizeOf(typeof(DspPeqParamPayload));
            DspPeqParamPayload packet = new DspPeqParamPayload();
            // DSPValue rather than Value is sent, narrowed to each field's width: byte for flags
            // and type, uint for frequency, short for gain and ushort for Q.
            packet.AllEnable = Convert.ToByte(this.Enable.DSPValue);
            for ( int i = 0 ; i < FilterNum ; i++ )
            {
                packet.PeqParamPayloads[i].Enable = Convert.ToByte(SectionCollection[i].Enable.DSPValue);
                packet.PeqParamPayloads[i].Freq = Convert.ToUInt32(SectionCollection[i].Frequency.DSPValue);
                packet.PeqParamPayloads[i].Gain = Convert.ToInt16(SectionCollection[i].Gain.DSPValue);
                packet.PeqParamPayloads[i].Q = Convert.ToUInt16(SectionCollection[i].QValue.DSPValue);
                packet.PeqParamPayloads[i].Type = Convert.ToByte(SectionCollection[i].FilterType.DSPValue);

            }
            settings.Payload = packet;
            return settings;
        }

        /// <summary>
        /// Payloads of any other type are ignored. Each field is widened to int and assigned
        /// through DSPValue, the reverse of ToDSPParameterPayload.
        /// </summary>
        public void SetToViewModel(IPayload payload)
        {
            if ( payload is DspPeqParamPayload )
            {
                DspPeqParamPayload packet = (DspPeqParamPayload)payload;
                Enable.DSPValue = Convert.ToInt32(packet.AllEnable);
                for ( int i = 0 ; i < FilterNum ; i++ )
                {
                    SectionCollection[i].Enable.DSPValue = Convert.ToInt32(packet.PeqParamPayloads[i].Enable);
                    SectionCollection[i].Frequency.DSPValue = Convert.ToInt32(packet.PeqParamPayloads[i].Freq);
                    SectionCollection[i].Gain.DSPValue = Convert.ToInt32(packet.PeqParamPayloads[i].Gain);
                    SectionCollection[i].QValue.DSPValue = Convert.ToInt32(packet.PeqParamPayloads[i].Q);
                    SectionCollection[i].FilterType.DSPValue = Convert.ToInt32(packet.PeqParamPayloads[i].Type);
                }
            }
        }

        /// <summary>
        /// Flipping the flag instead of setting it makes the value differ on every call, so the
        /// ResetValue handler does the actual reset each time.
        /// </summary>
        public void DSPParametersReset()
        {
            ResetValue.Value = !ResetValue.Value;
        }
        #endregion
    }
}
