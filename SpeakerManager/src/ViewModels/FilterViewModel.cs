/*
 * Models one equaliser band of a channel. Its enable, frequency, gain, Q and filter type
 * parameters all share the key chn * 100 + id and are told apart by a per-kind offset plus id.
 * Reset returns those five parameters to their defaults but leaves Id and IsValid untouched.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Attributes;
using SpeakerManager.Services;

namespace SpeakerManager.ViewModels;

public partial class FilterViewModel : AudioModelBase
{
    [ObservableProperty] private DSPParameter<bool> _enable;
    [ObservableProperty] private DSPParameter<double> _frequency;
    [ObservableProperty] private DSPParameter<double> _gain;
    [ObservableProperty] private int _id;
    [ObservableProperty] private DSPParameter<double> _qValue;
    [ObservableProperty] private DSPParameter<int> _filterType;
    [ObservableProperty] private bool _isValid = true;

    public FilterViewModel(int chn, int id, DspParamType dspParamType, int frequency)
    {
        this.Id = id;
        // For band id 3 the offsets give Frequency 103, Gain 203, QValue 303, FilterType 403 and
        // Enable 503.
        Enable = new DSPParameter<bool>(chn * 100 + Id, false, dspParamType, 500 + id, 2, 0);
        Gain = new DSPParameter<double>(chn * 100 + Id, 15, -20, 0, dspParamType, 200 + id, 2, 1);
        Frequency = new DSPParameter<double>(chn * 100 + Id, 20000, 20.0, frequency, dspParamType, 100 + id, 2, 1);
        QValue = new DSPParameter<double>(chn * 100 + Id, 128, 0.4, 3.0, dspParamType, 300 + id, 2, 2);
        FilterType = new DSPParameter<int>(chn * 100 + Id, 20, 0, 0, dspParamType, 400 + id, 2, 0);
    }

    public void Reset()
    {
        Enable.Reset();
        Frequency.Reset();
        Gain.Reset();
        QValue.Reset();
        FilterType.Reset();
    }
}
