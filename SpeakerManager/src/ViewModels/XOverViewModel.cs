/*
 * Groups one output channel's crossover: an overall enable, a high-pass section, a low-pass
 * section, a meter and the channel's FIR filter model. The constructor builds every section first
 * and then registers each one's parameters into the shared DSPParameterList, passing true for the
 * view model itself and false for the children. Crossover settings travel to and from the device
 * as one payload covering both sections, while FIR payloads are handed on to the FIR model.
 * Restore copies setting values from another instance of this type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System;
using System.Runtime.InteropServices;

namespace SpeakerManager.ViewModels
{
    public partial class XOverViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
    {
        [ObservableProperty]
        private DSPParameter<bool> _enable;

        [ObservableProperty]
        private XOverModel _highPass;

        [ObservableProperty]
        private XOverModel _lowPass;

        [ObservableProperty]
        private FIRViewModel _firViewModel;

        [ObservableProperty]
        private DSPParameter<double> _meter;

        [RelayCommand]
        private void Reset()
        {
            // Resets every section, whereas DSPParametersReset on its own touches only the overall
            // Enable.
            FirViewModel.DSPParametersReset();
            HighPass.DSPParametersReset();
            LowPass.DSPParametersReset();
            DSPParametersReset();
        }

        public void DSPParametersReset()
        {
            Enable.Reset();
        }

        public ChannelViewModel ChannelViewModel { get; }
        public string AlgorithmName { get; }

        public XOverViewModel(string algorithmName, ChannelViewModel channelViewModel, bool isGroup = false)
        {
            AlgorithmName = algorithmName;
            ChannelViewModel = channelViewModel;

            // The high-pass and low-pass sections share the crossover parameter type, so their
            // payload index falls in the same block.
            DspParamType dspParamType = DspParamType.OutputXOver;
            DspParamType = dspParamType;

            HighPass = new XOverModel(ChannelViewModel.ChannelIndex, XOverType.HighPass, dspParamType);
            LowPass = new XOverModel(ChannelViewModel.ChannelIndex, XOverType.LowPass, dspParamType);
            // The FIR model sets its own FIR parameter type in its constructor, so its payloads
            // use a separate index block.
            FirViewModel = new FIRViewModel(ChannelViewModel.ChannelIndex, channelViewModel);
            // Item 0 is the high-pass frequency; the block's enable takes the first item after the meters.
            Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, true, dspParamType, (int)OutputXOverItem.OutputXOverOutputMeterItem + 1, 1);
            Meter = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, dspParamType, 7, 1, 1);
            // Registration comes after every section is constructed, so none of them is null when
            // passed here.
            RegisterDSPParameters(this, DSPParameterList, true);
            RegisterDSPParameters(HighPass, DSPParameterList, false);
            RegisterDSPParameters(LowPass, DSPParameterList, false);
            RegisterDSPParameters(FirViewModel, DSPParameterList, false);
        }

        public void Restore(object obj)
        {
            // An object of any other type is ignored, and every value is copied through Value
            // rather than DSPValue.
            if (obj is XOverViewModel xOverModel)
            {
                Enable.Value = xOverModel.Enable.Value;
                HighPass.Frequency.Value = xOverModel.HighPass.Frequency.Value;
                HighPass.Gain.Value = xOverModel.HighPass.Gain.Value;
                HighPass.Enable.Value = xOverModel.HighPass.Enable.Value;
                HighPass.XOverFilterType.Value = xOverModel.HighPass.XOverFilterType.Value;

                LowPass.Frequency.Value = xOverModel.LowPass.Frequency.Value;
                LowPass.Gain.Value = xOverModel.LowPass.Gain.Value;
                LowPass.Enable.Value = xOverModel.LowPass.Enable.Value;
                LowPass.XOverFilterType.Value = xOverModel.LowPass.XOverFilterType.Value;

                // Of the FIR model, only Enable is copied; its coefficients, file path and link
                // setting stay as they are.
                FirViewModel.Enable.Value = xOverModel.FirViewModel.Enable.Value;
            }
        }

        public DSPPayload ToDSPParameterPayload()
        {
            // The index is the crossover type times MaxChn plus the channel index, the same scheme
            // FIRViewModel uses.
            var payload = new DSPPayload
            {
                AlgorithmTypeIndex = (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex),
                AlgorithmPayloadSize = (ushort)(Marshal.SizeOf<DspCrossoverParamPayload>()),
                Payload = new DspCrossoverParamPayload
                {
                    HpEnable = Convert.ToByte(HighPass.Enable.DSPValue),
                    Hpf = Convert.ToUInt32(HighPass.Frequency.DSPValue),
                    HpType = Convert.ToByte(HighPass.XOverFilterType.DSPValue),
                    LpEnable = Convert.ToByte(LowPass.Enable.DSPValue),
                    Lpf = Convert.ToUInt32(LowPass.Frequency.DSPValue),
                    LpType = Convert.ToByte(LowPass.XOverFilterType.DSPValue),
                }
            };
            return payload;
        }

        public void SetToViewModel(IPayload payload)
        {
            // Frequencies arrive as uint and go through Convert.ToInt32, which throws
            // OverflowException above int.MaxValue.
            if (payload is DspCrossoverParamPayload dspParam)
            {
                HighPass.Enable.DSPValue = Convert.ToInt32(dspParam.HpEnable);
                HighPass.Frequency.DSPValue = Convert.ToInt32(dspParam.Hpf);
                HighPass.XOverFilterType.DSPValue = Convert.ToInt32(dspParam.HpType);

                LowPass.Enable.DSPValue = Convert.ToInt32(dspParam.LpEnable);
                LowPass.Frequency.DSPValue = Convert.ToInt32(dspParam.Lpf);
                LowPass.XOverFilterType.DSPValue = Convert.ToInt32(dspParam.LpType);
            }
            else if (payload is DspFirControlParamPayload || payload is FirFileParamPayload)
            {
                // Both FIR payload kinds are passed on unchanged, and any other payload type is
                // ignored.
                FirViewModel.SetToViewModel(payload);
            }
        }
    }
}
