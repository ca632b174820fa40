/*
 * Holds one channel's dynamic EQ state as DSPParameter objects: a master switch, a section format,
 * a meter, a reset trigger and one DEQSectionViewModel per filter section. A reset works by
 * flipping ResetValue, whose change handler returns every parameter to its default. The Reset
 * command does this only after the user confirms a dialog. Restore copies user-facing values from
 * another instance, while ToDSPParameterPayload and SetToViewModel move device-side values into
 * and out of a fixed-layout DspDeqParamPayload. Every loop walks FilterNum sections, so the
 * section list must keep that length.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Assets;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using SpeakerManager.Views.Dialogs;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace SpeakerManager.ViewModels
{
    public partial class DEQViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
    {
        public ChannelViewModel ChannelViewModel { get; }
        public string AlgorithmName { get; }

        [ObservableProperty]
        private DSPParameter<bool> _enable;

        [ObservableProperty]
        private int _filterNum = 3;

        [ObservableProperty]
        private DSPParameter<double> _meter;

        [ObservableProperty]
        private ObservableCollection<DEQSectionViewModel> _sectionCollection;

        [ObservableProperty]
        private DSPParameter<int> _sectionFormat;

        [ObservableProperty]
        private DSPParameter<bool> _resetValue;

        public DEQViewModel(string algorithmName, ChannelViewModel channelViewModel, int chn, bool isGroup = false)
        {
            AlgorithmName = algorithmName;
            ChannelViewModel = channelViewModel;
            FilterNum = chn;

            SectionCollection = [];

            var dspParamType = channelViewModel.ChannelViewModelType == ChannelViewModelType.Output ? DspParamType.DeqParam : DspParamType.DeqParam;

            DspParamType = dspParamType;
            Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false, dspParamType, DSPParameterIndex.DEQAllEnable);
            ResetValue = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false, dspParamType, DSPParameterIndex.DEQReset);
            Meter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, dspParamType, DSPParameterIndex.DEQMeter, 1, 1);
            SectionFormat = new DSPParameter<int>(ChannelViewModel.ChannelIndex, 20, 0, 0, dspParamType, DSPParameterIndex.DEQFormat);
            SectionCollection = [];

            // DEQSectionViewModel添加
            for (int i = 0; i < chn; i++)
            {
                // Every section gets the channel index and parameter type, plus its position i, so
                // section i lines up with payload slot i.
                var deqSectionViewModel = new DEQSectionViewModel(ChannelViewModel.ChannelIndex, i, dspParamType, 1000);

                SectionCollection.Add(deqSectionViewModel);
            }

            // Subscribed only after ResetValue and all sections exist, so the handler can always
            // reach FilterNum sections.
            ResetValue.PropertyChanged += ResetValue_PropertyChanged;

            // 属性更新
            OnPropertyChanged(nameof(ChannelViewModel.ChannelIndex));

            // 注册DEQ参数
            RegisterDSPParameters(this, DSPParameterList, true);
        }

        /// <summary>
        /// Runs on every PropertyChanged from ResetValue without checking the property name. It
        /// resets the master switch, the format and each section in turn, and leaves Meter and
        /// ResetValue untouched.
        /// </summary>
        private void ResetValue_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Enable.Reset();
            SectionFormat.Reset();

            for (int i = 0; i < FilterNum; i++)
            {
                SectionCollection[i].Reset();
            }
        }

        /// <summary>
        /// Resets only when the dialog closes with the primary button; any other result leaves the
        /// settings as they are.
        /// </summary>
        [RelayCommand]
        private async void Reset()
        {
            var result = await MessageContentDialog.ShowMessage(Resources.GetString("ResetTip"));
            if (result == FAContentDialogResult.Primary)
            {
                DSPParametersReset();
            }
        }

        /// <summary>
        /// Flips the value rather than setting a fixed one, so every call moves it to a value
        /// different from the one before.
        /// </summary>
        public void DSPParametersReset()
        {
            ResetValue.Value = !ResetValue.Value;
        }

        /// <summary>
        /// Copies Value, not DSPValue, so each parameter goes through its user-facing setter;
        /// objects of any other type are ignored. The source must have at least FilterNum sections,
        /// or indexing throws ArgumentOutOfRangeException.
        /// </summary>
        public void Restore(object obj)
        {
            if (obj is DEQViewModel type)
            {
                Enable.Value = type.Enable.Value;
                SectionFormat.Value = type.SectionFormat.Value;
                for (int i = 0; i < FilterNum; i++)
                {
                    SectionCollection[i].Release.Value = type.SectionCollection[i].Release.Value;
                    SectionCollection[i].Attack.Value = type.SectionCollection[i].Attack.Value;
                    SectionCollection[i].Threshold.Value = type.SectionCollection[i].Threshold.Value;
                    SectionCollection[i].Ratio.Value = type.SectionCollection[i].Ratio.Value;
                    SectionCollection[i].Enable.Value = type.SectionCollection[i].Enable.Value;
                    SectionCollection[i].Frequency.Value = type.SectionCollection[i].Frequency.Value;
                    SectionCollection[i].MaxEffect.Value = type.SectionCollection[i].MaxEffect.Value;
                    SectionCollection[i].FilterType.Value = type.SectionCollection[i].FilterType.Value;
                    SectionCollection[i].QValue.Value = type.SectionCollection[i].QValue.Value;
                    SectionCollection[i].Mode.Value = type.SectionCollection[i].Mode.Value;
                }
            }
        }

        /// <summary>
        /// Builds the outgoing message from device-side DSPValue fields; SetToViewModel reads the
        /// same fields back.
        /// </summary>
        public DSPPayload ToDSPParameterPayload()
        {
            DSPPayload dSPPayload = new();

            // Packs type and channel into one index, type first. For example, a type value of 3,
            // MaxChn of 8 and channel 2 give 3 * 8 + 2 = 26. The ushort cast wraps any result
            // above 65535.
            dSPPayload.AlgorithmTypeIndex = (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex);
            // This is the size of the whole struct, so it stays the same whatever FilterNum is.
            dSPPayload.AlgorithmPayloadSize = (ushort)Marshal.SizeOf(typeof(DspDeqParamPayload));

            DspDeqParamPayload dEQParamSectionPayload = new();

            dEQParamSectionPayload.AllEnable = Convert.ToByte(Enable.DSPValue);
            dEQParamSectionPayload.DeqFormat = Convert.ToByte(SectionFormat.DSPValue);

            // The Convert methods throw OverflowException rather than truncate when a value is
            // outside the field's range, so one bad value stops the whole payload.
            // DeqParamPayloads must hold at least FilterNum entries.
            for (int i = 0; i < FilterNum; i++)
            {
                dEQParamSectionPayload.DeqParamPayloads[i].Threshold = Convert.ToInt16(SectionCollection[i].Threshold.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].Ratio = Convert.ToByte(SectionCollection[i].Ratio.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].AttackTime = Convert.ToUInt16(SectionCollection[i].Attack.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].ReleaseTime = Convert.ToUInt16(SectionCollection[i].Release.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].Enable = Convert.ToByte(SectionCollection[i].Enable.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].Freq = Convert.ToUInt32(SectionCollection[i].Frequency.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].MaxEffectGain = Convert.ToByte(SectionCollection[i].MaxEffect.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].Type = Convert.ToByte(SectionCollection[i].FilterType.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].Mode = Convert.ToByte(SectionCollection[i].Mode.DSPValue);
                dEQParamSectionPayload.DeqParamPayloads[i].Q = Convert.ToUInt16(SectionCollection[i].QValue.DSPValue);
            }

            dSPPayload.Payload = dEQParamSectionPayload;

            return dSPPayload;
        }

        public void SetToViewModel(IPayload payload)
        {
            // Payloads of any other type are ignored without error.
            if (payload is DspDeqParamPayload)
            {
                var payloadData = (DspDeqParamPayload)payload;
                Enable.DSPValue = Convert.ToInt32(payloadData.AllEnable);
                SectionFormat.DSPValue = Convert.ToInt32(payloadData.DeqFormat);
                // A Freq above int.MaxValue makes Convert.ToInt32 throw partway through, after the
                // earlier sections have already been set.
                for (int i = 0; i < FilterNum; i++)
                {
                    SectionCollection[i].Threshold.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].Threshold);
                    SectionCollection[i].Ratio.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].Ratio);
                    SectionCollection[i].Attack.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].AttackTime);
                    SectionCollection[i].Release.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].ReleaseTime);
                    SectionCollection[i].Enable.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].Enable);
                    SectionCollection[i].Frequency.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].Freq);
                    SectionCollection[i].MaxEffect.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].MaxEffectGain);
                    SectionCollection[i].FilterType.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].Type);
                    SectionCollection[i].Mode.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].Mode);
                    SectionCollection[i].QValue.DSPValue = Convert.ToInt32(payloadData.DeqParamPayloads[i].Q);
                }
            }
        }
    }
}
