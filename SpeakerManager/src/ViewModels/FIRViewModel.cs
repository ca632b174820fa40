/*
 * Holds one output channel's FIR filter state: an enable switch, a latency-link switch, and the
 * coefficient list with its file name and tap count. A change to the coefficients, the sample
 * rate, MaxLatency or either switch recomputes latency from the position of the largest
 * coefficient. The shown latency and the channel latency are then derived from that value. Two
 * converters turn this state into device payloads, one for the switches and one for the
 * coefficient file, and SetToViewModel applies either kind when it comes back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace SpeakerManager.ViewModels
{
    public partial class FIRViewModel : AudioModelBase, IDSPParameterConverter
    {
        [ObservableProperty]
        private DSPParameter<bool> _enable;

        [ObservableProperty]
        private DSPParameter<bool> _isLink;

        [ObservableProperty]
        private double _channelLatency;

        /// <summary>
        /// The latency in milliseconds shown for the filter, or zero while the filter is disabled.
        /// </summary>
        [ObservableProperty]
        private double _displayLatency;

        /// <summary>
        /// The tap count sent with the coefficient file; it is cleared to zero along with the data.
        /// </summary>
        [ObservableProperty]
        private int _tags;

        /// <summary>
        /// The position of the largest coefficient in milliseconds, rounded to two decimals,
        /// whether or not the filter is enabled.
        /// </summary>
        [ObservableProperty]
        private double _latency;

        [ObservableProperty]
        private List<double> _data = new List<double>();

        [ObservableProperty]
        private string _filePath = string.Empty;

        [ObservableProperty]
        private int _sampleRate = 48000;

        /// <summary>
        /// Becomes the channel latency while linking is on, and a change to it triggers a latency
        /// recompute.
        /// </summary>
        [ObservableProperty]
        private double _maxLatency;

        [ObservableProperty]
        private bool _isShowImpulse;

        [ObservableProperty]
        private bool _isShowPhase;

        /// <summary>
        /// Only ever toggled here, so each Clear raises a change notification even when the other
        /// values were already empty.
        /// </summary>
        [ObservableProperty]
        private bool _uploadTrigger;

        [RelayCommand]
        private void Reset()
        {
            DSPParametersReset();
        }

        [RelayCommand]
        private void Clear()
        {
            FilePath = string.Empty;
            Data = new List<double>();
            Tags = 0;
            UploadTrigger = !UploadTrigger;
        }

        /// <summary>
        /// Resets the enable switch and clears the coefficient state, but IsLink keeps its value.
        /// </summary>
        public void DSPParametersReset()
        {
            Enable.Reset();
            Clear();
        }

        public ChannelViewModel ChannelViewModel { get; }

        public FIRViewModel(int chn, ChannelViewModel channelViewModel)
        {
            DspParamType = DspParamType.OutputFIR;
            Enable = new DSPParameter<bool>(chn, false, DspParamType, 0, 1);
            IsLink = new DSPParameter<bool>(chn, false, DspParamType, 2, 1);
            IsLink.PropertyChanged += IsLink_PropertyChanged;
            ChannelViewModel = channelViewModel;
            // Own-property changes cover replacing Data or SampleRate, while value changes inside
            // Enable and IsLink arrive through the parameter subscriptions below.
            PropertyChanged += FIRViewModel_PropertyChanged!;
            IsLink.PropertyChanged += Latency_PropertyChanged!;
            Enable.PropertyChanged += Latency_PropertyChanged!;
        }

        private void Latency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateLatency();
        }

        private void UpdateLatency()
        {
            if (Data != null)
            {
                // The search starts at zero, so only a positive coefficient counts as a peak, and
                // empty or all-nonpositive data gives index 0 and zero latency. Ties keep the
                // first index because the comparison is strict.
                int index = 0;
                double maxValue = 0;

                for (int i = 0; i < Data.Count; i++)
                {
                    if (Data[i] > maxValue)
                    {
                        maxValue = Data[i];
                        index = i;
                    }
                }
                // Samples divided by samples per millisecond gives milliseconds: a peak at index
                // 96 at 48000 Hz is 96 / 48 = 2 ms.
                double kHz = SampleRate / 1000.0;
                double time = index / kHz;
                Latency = Math.Round(time, 2);
            }
            else
            {
                Tags = 0;
                Latency = 0;
            }
            // Order matters here: DisplayLatency needs the fresh Latency, and ChannelLatency needs
            // the fresh DisplayLatency.
            DisplayLatency = Enable.Value ? Latency : 0;
            ChannelLatency = IsLink.Value ? MaxLatency : DisplayLatency;
        }

        private void FIRViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Data" || e.PropertyName == "SampleRate" || e.PropertyName == "IsLink" || e.PropertyName == "Enable" || e.PropertyName == "MaxLatency")
            {
                // Blocks re-entry while a recompute is already running.
                if (_isChanging) return;
                _isChanging = true;
                UpdateLatency();
                _isChanging = false;
            }
        }

        private void IsLink_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private bool _isChanging;

        public DSPPayload ToDSPParameterPayload()
        {
            // The index is type times MaxChn plus channel, so with MaxChn 8, channel 3 lands at
            // type*8+3 and each type owns a block of MaxChn consecutive slots.
            var payload = new DSPPayload
            {
                AlgorithmTypeIndex = (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + this.ChannelViewModel.ChannelIndex),
                AlgorithmPayloadSize = (ushort)(Marshal.SizeOf<DspFirControlParamPayload>()),
                Payload = new DspFirControlParamPayload
                {
                    FirEnable = Convert.ToByte(Enable.DSPValue),
                    LatencyLink = Convert.ToByte(IsLink.DSPValue)
                }
            };
            return payload;
        }

        public DSPPayload ToFirDataPayload()
        {
            DSPPayload payload = new DSPPayload();
            payload.AlgorithmTypeIndex = (ushort)((ushort)DspParamType.FirFile * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex);
            // The size grows by four bytes per tap, one float per coefficient.
            payload.AlgorithmPayloadSize = (ushort)(36 + Tags * 4);
            FirFileParamPayload firParam = new FirFileParamPayload((ushort)Tags, (byte)ChannelViewModel.ChannelIndex);
            byte[] descriptionBytes = Encoding.UTF8.GetBytes(FilePath);
            // Only the first 32 bytes of the UTF-8 file path are sent, and shorter names fill
            // fewer bytes.
            int length = descriptionBytes.Length > 32 ? 32 : descriptionBytes.Length;
            Array.Copy(descriptionBytes, 0, firParam.Description, 0, length);
            for (int i = 0; i < Data.Count; i++)
            {
                // Coefficients are narrowed from double to float for the device.
                firParam.FirData[i] = (float)Data[i];
            }
            payload.Payload = firParam;
            return payload;
        }

        public void SetToViewModel(IPayload payload)
        {
            if (payload is DspFirControlParamPayload dspParam)
            {
                // The DSPValue setters take the device encoding, so the FirEnable and LatencyLink
                // bytes are widened to int.
                Enable.DSPValue = Convert.ToInt32(dspParam.FirEnable);
                IsLink.DSPValue = Convert.ToInt32(dspParam.LatencyLink);
            }
            else if (payload is FirFileParamPayload filePayload)
            {
                Tags = filePayload.Taps;
                // The nul padding of the fixed-size description is stripped so it reads as the
                // file name.
                FilePath = Encoding.UTF8.GetString(filePayload.Description).Replace("\0", "");
                List<double> data = new List<double>();
                for (int i = 0; i < filePayload.FirData.Length; i++)
                {
                    data.Add(filePayload.FirData[i]);
                }
                // Assigning a new list rather than filling the old one raises the Data change that
                // recomputes latency.
                Data = data;
            }
        }
    }
}
