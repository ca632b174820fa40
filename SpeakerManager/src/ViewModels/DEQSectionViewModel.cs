/*
 * Holds the parameters of one dynamic equaliser band, each as a DSPParameter addressed by channel
 * and band number. Changing the filter type widens or narrows the allowed Q range and pulls the
 * current Q into it. Reset returns the editable parameters to their starting values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System.ComponentModel;

namespace SpeakerManager.ViewModels
{
    public partial class DEQSectionViewModel : AudioModelBase
    {
        [ObservableProperty]
        private bool _isValid = true;

        [ObservableProperty]
        private DSPParameter<bool> _enable;

        [ObservableProperty]
        private DSPParameter<int> _frequency;

        [ObservableProperty]
        private DSPParameter<double> _maxEffect;

        [ObservableProperty]
        private int _id;

        [ObservableProperty]
        private DSPParameter<double> _qValue;

        [ObservableProperty]
        private DSPParameter<int> _filterType;

        [ObservableProperty]
        private DSPParameter<int> _mode;

        [ObservableProperty]
        private DSPParameter<double> _ratio;

        [ObservableProperty]
        private DSPParameter<double> _threshold;

        [ObservableProperty]
        private DSPParameter<int> _attack;

        [ObservableProperty]
        private DSPParameter<int> _release;

        [ObservableProperty]
        private DSPParameter<double> _meter;

        public DEQSectionViewModel(int chn, int id, DspParamType dspParamType, int frequency)
        {       
            this.Id = id;
            // Every parameter uses index chn * 100 + id and an element number made of a family
            // base plus id. For example, chn 2 and band 3 give index 203 and Frequency element
            // 803. The numbers after the index read as maximum, minimum and starting value,
            // matching the 0.4 to 128 Q range that FilterType_PropertyChanged sets for type 0.
            this.Enable = new(chn * 100 + this.Id, false, dspParamType, 1100 + id, 2, 0x00);
            this.MaxEffect = new(chn * 100 + this.Id, 18, 6, 18, dspParamType, 600 + id, 2, 1);
            this.Frequency = new(chn * 100 + this.Id, 20000, 20, frequency, dspParamType, 800 + id, 2, 1);
            this.QValue = new(chn * 100 + this.Id, 128, 0.4, 3, dspParamType, 900 + id, 2, 1);
            this.FilterType = new(chn * 100 + this.Id, 20, 0, 0, dspParamType, 700 + id, 2, 0x00);
            this.Mode = new(chn * 100 + this.Id, 20, 0, 0, dspParamType, 1000 + id, 2, 0x00);
            this.Ratio = new(chn * 100 + this.Id, 4, 1, 1, dspParamType, 500 + id, 2, 1);
            this.Threshold = new(chn * 100 + this.Id, 0, -54, 0, dspParamType, 400 + id, 2, 1);
            this.Attack = new(chn * 100 + this.Id, 1000, 1, 10, dspParamType, 100 + id, 2, 1);
            this.Release = new(chn * 100 + this.Id, 1000, 1, 250, dspParamType, 300 + id, 2, 1);
            // Meter alone uses the fixed INPUTLEVEL element instead of a base plus id.
            this.Meter = new(chn * 100 + this.Id, 18, -18, 0, dspParamType, (int)DSP_EQ_PARAM_ELEMENT.INPUTLEVEL, 2, 1);
            FilterType.PropertyChanged += FilterType_PropertyChanged;
        }

        private void FilterType_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Minimum and Maximum are set before Value is checked. Type 0 only raises a Q below
            // 0.4. Any other type resets an out-of-range Q to 0.7 rather than clamping it: Q 3
            // becomes 0.7, and switching back to type 0 leaves 0.7 in place.
            if (FilterType.Value == 0)
            {
                QValue.Minimum = 0.4;
                QValue.Maximum = 128;
                if (QValue.Value < 0.4)
                    QValue.Value = 0.4;
            }
            else
            {
                QValue.Minimum = 0.2;
                QValue.Maximum = 1;
                if (QValue.Value < 0.2 || QValue.Value > 1)
                    QValue.Value = 0.7;
            }
        }

        public void Reset()
        {
            // Meter, Id and IsValid are left alone. FilterType is reset before QValue, so any Q
            // range change its notification causes happens before Q returns to its starting value.
            Enable.Reset();
            Frequency.Reset();
            MaxEffect.Reset();
            FilterType.Reset();
            Mode.Reset();
            Ratio.Reset();
            Threshold.Reset();
            QValue.Reset();
            Attack.Reset();
            Release.Reset();
        }
    }
}
