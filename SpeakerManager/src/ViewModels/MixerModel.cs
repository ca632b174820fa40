/*
 * Models one routing cell from an input to an output. Its enable and gain parameters are both
 * keyed by InIndex * 100 + OutIndex, so input 2 to output 3 gets key 203.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Attributes;
using SpeakerManager.Services;

namespace SpeakerManager.ViewModels;

public partial class MixerModel : AudioModelBase
{
    [ObservableProperty] private int _inputNumber;
    [ObservableProperty] private int _inIndex;
    [ObservableProperty] private int _outIndex;
    [ObservableProperty] private DSPParameter<double> _gain;
    [ObservableProperty] private DSPParameter<bool> _enable;

    public MixerModel(int inIndex, int outIndex)
    {
        InIndex = inIndex;
        OutIndex = outIndex;
        var paramType = DspParamType.MatrixMixer;
        // The cell defaults to on when the input equals the output, or equals the output modulo 4.
        // For example, input 1 reaches output 5 because 5 % 4 is 1.
        this.Enable = new DSPParameter<bool>(InIndex * 100 + OutIndex, InIndex == OutIndex || InIndex == (OutIndex % 4), paramType, 0, 3, 0);
        Gain = new DSPParameter<double>(InIndex * 100 + OutIndex, 12, -60, 0, paramType, 1, 3, 1);

        this.RegisterDSPParameters(this, DSPParameterList, true);
    }
}
