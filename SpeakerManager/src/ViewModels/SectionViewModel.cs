/*
 * Creates a gain parameter for one numbered section of a channel, deriving its indices from the
 * channel and section numbers.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Services;

namespace SpeakerManager.ViewModels;

public partial class SectionViewModel:AudioModelBase
{
    [ObservableProperty] private DSPParameter<double> _gain;                                        //增益值
    [ObservableProperty] private int _index;                                                        //序号
    
    public SectionViewModel(int chn,int id, DspParamType dspParamType)
    {
        Index = id;
        // With chn 2 and id 3 the first argument is 203 and the sixth is 103; an id of 100 or more
        // would reach the next channel's range.
        Gain = new DSPParameter<double>(chn*100+Index, 15, -15, 0, dspParamType, 100+Index, 2, 1);
    }
}
