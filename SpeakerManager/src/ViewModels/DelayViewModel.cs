/*
 * Keeps one channel's delay as a DSP parameter in milliseconds, alongside plain Meter and Feet
 * display values, and converts the delay and enable state to and from the device payload. An edit
 * to any of the three units goes through a property-changed handler that recomputes the other two.
 * A shared flag stops the writes those handlers make from bouncing back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SpeakerManager.ViewModels
{
    public partial class DelayViewModel : AudioModelBase, IDSPChannelModel, IClipboard, IDSPResettable, IDSPParameterConverter
    {
        [ObservableProperty]
        private DSPParameter<bool> _enable;

        [ObservableProperty]
        private DSPParameter<bool> _mute;
        [ObservableProperty]
        private DSPParameter<bool> _phase;

        [ObservableProperty]
        private DSPParameter<double> _millisecond;
        /// <summary>
        /// 原始的、用於顯示的數值，也是業面顯示的數值。
        /// </summary>        
        [ObservableProperty]
        private double _feet;
        /// <summary>
        /// 原始的、用於顯示的數值，也是業面顯示的數值。
        /// </summary>
        [ObservableProperty]
        private double _meter;
        [ObservableProperty]
        private DSPParameter<double> _delayMeter; 
        public string AlgorithmName { get; }

        public DelayViewModel(string algorithmName, ChannelViewModel channelViewModel, bool isGroup = false)
        {
            AlgorithmName = algorithmName;
            ChannelViewModel = channelViewModel;
            // Group models get the GEQ types and single channels the DLY types. In both cases a
            // Speaker channel picks the PS_ variant and any other channel the PG_ variant. The
            // chosen type is stored in DspParamType, which the payload index is built from.
            var paramType = isGroup ? channelViewModel.ChannelViewModelType == ChannelViewModelType.Speaker ? DspParamType.PS_GEQ
                    : DspParamType.PG_GEQ : channelViewModel.ChannelViewModelType == ChannelViewModelType.Speaker ? DspParamType.PS_DLY : DspParamType.PG_DLY;
            DspParamType = paramType;
            Enable = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false,
                        paramType, 1, sizeof(byte), 0x00);
            Mute = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false,
                           paramType, 0xFFFFFF, sizeof(byte), 0x00);
            Phase = new DSPParameter<bool>(ChannelViewModel.ChannelIndex, false,
                          paramType, 0xFFFFFF, sizeof(byte), 0x00);

            Millisecond = new DSPParameter<double>(ChannelViewModel.ChannelIndex, 1500, 0, 0, paramType, (int)DSP_DLY_PARAM_ELEMENT.DELAYTIME, sizeof(byte), 2);

            DelayMeter= new DSPParameter<double>(ChannelViewModel.ChannelIndex, 12, -60, -60, paramType, (int)DSP_EQ_PARAM_ELEMENT.THRESHOLD, sizeof(byte), 1);

            OnPropertyChanged(nameof(ChannelViewModel.ChannelIndex));

            // Millisecond edits arrive through the parameter object's own event. Meter and Feet
            // are plain properties of this model, so they arrive through its PropertyChanged and
            // are routed by DelayViewModel_PropertyChanged.
            Millisecond.PropertyChanged += Millisecond_PropertyChanged;
            this.PropertyChanged += DelayViewModel_PropertyChanged;
            RegisterDSPParameters(this, DSPParameterList, true);
        }

        public void DSPParametersReset()
        {
            Millisecond.Reset();
            Enable.Reset();
        }
        public void Restore(object obj)
        {
            // Anything other than a DelayViewModel is ignored. Only Enable and the delay time are
            // copied, so Mute, Phase and DelayMeter keep their current values.
            if (obj is DelayViewModel vm)
            {
                this.Enable.Value = vm.Enable.Value;
                Millisecond.Value = vm.Millisecond.Value;
            }
        }

        private void DelayViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Meter))
            {
                this.Meter_PropertyChanged(null, null);
            }
            else if (e.PropertyName == nameof(Feet))
            {
                this.Feet_PropertyChanged(null, null);
            }
        }

        public ChannelViewModel ChannelViewModel { get; }
        /// <summary>
        /// 標記屬性正在更改中，避免迴圈更改。
        /// </summary>
        bool _isChanging = false;

        /// <summary>
        /// 當公尺屬性更改後，重新計算英尺和毫秒的值，這之中的四捨五入還是需要留意。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Meter_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Each handler sets the other units, which raises their change events and re-enters
            // these handlers. The flag makes those nested calls return at once, so one edit is
            // converted only once.
            if (_isChanging) return;

            _isChanging = true;
            // Uses 3.28 feet per metre and 0.34 metres per millisecond. For example, Meter 3.4
            // gives Feet 11.152 and Millisecond 10. Only the millisecond value is rounded, to two
            // places.
            Feet = 3.28 * Meter;
            Millisecond.Value = Math.Round(Meter / 0.34, 2);
            _isChanging = false;
        }
        /// <summary>
        /// 當英尺屬性更改後，重新計算公尺和毫秒的值，這之中的四捨五入還是需要留意。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Feet_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_isChanging) return;

            _isChanging = true;
            Meter = Feet / 3.28;
            // Meter keeps its unrounded value. Feet 10 gives Meter about 3.0488 and Millisecond
            // 8.97, and because the flag is still set, the rounded delay is not converted back
            // into Meter.
            Millisecond.Value = Math.Round(Meter / 0.34, 2);
            _isChanging = false;
        }
        /// <summary>
        /// 當毫秒屬性更改後，重新計算公尺和英尺的值。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Millisecond_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_isChanging) return;
            _isChanging = true;
            // Millisecond 10 gives Meter 3.4 and Feet 11.152. Feet is computed from the new Meter,
            // so the order of these two lines matters.
            Meter = Millisecond.Value * 0.34;
            Feet = 3.28 * Meter;
            _isChanging = false;
        }
        public DSPPayload ToDSPParameterPayload()
        {
            // The algorithm index is type * MaxChn + channel. For example, a type value of 3 with
            // MaxChn 8 and channel 2 gives 26, and in an unchecked context the ushort cast keeps
            // only the low 16 bits. A negative Millisecond.DSPValue makes Convert.ToUInt32 throw
            // OverflowException.
            return new DSPPayload
            {
                AlgorithmTypeIndex = (ushort)((ushort)DspParamType * AudioDataService.Instance.MaxChn + ChannelViewModel.ChannelIndex),
                AlgorithmPayloadSize = (ushort)Marshal.SizeOf<DspDelayParamPayload>(),
                Payload = new DspDelayParamPayload
                {
                    DelayTime = Convert.ToUInt32(Millisecond.DSPValue),
                    Enable = Convert.ToByte(Enable.DSPValue)
                }
            };
        }

        public void SetToViewModel(IPayload payload)
        {
            // Payloads of other types are ignored. The raw values go into DSPValue, so the
            // displayed Millisecond comes from the conversion inside DSPParameter. A DelayTime
            // above int.MaxValue makes Convert.ToInt32 throw.
            if (payload is DspDelayParamPayload param)
            {
                Enable.DSPValue = Convert.ToInt32(param.Enable);
                Millisecond.DSPValue = Convert.ToInt32(param.DelayTime);
            }
        }
    }
}
