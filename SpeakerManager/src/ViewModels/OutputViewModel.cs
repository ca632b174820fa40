/*
 * Builds an output channel's processing chain. The constructor creates delay, twelve-band PEQ,
 * crossover and limiter view models, each bound to this channel and the group flag, and registers
 * each in DSPViews under its algorithm name.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SpeakerManager.ViewModels;

public partial class OutputViewModel : ChannelViewModel
{
    [ObservableProperty] private DelayViewModel _delayViewModel;
    [ObservableProperty] private PEQViewModel _peqViewModel;
    [ObservableProperty] private XOverViewModel _xOverViewModel;
    [ObservableProperty] private LimiterViewModel _limiterViewModel;
    public OutputViewModel(int chn, ChannelViewModelType channelViewModelType, bool isGroup = false) : base(chn, channelViewModelType, isGroup)
    {
        ChannelIndex = chn;
        // The type is always set to Output here, whatever value the caller passes to the base
        // constructor.
        ChannelViewModelType = ChannelViewModelType.Output;
        _delayViewModel = new DelayViewModel("Delay", this, isGroup);
        _peqViewModel = new PEQViewModel("PEQ", this, 12, isGroup);
        _xOverViewModel = new XOverViewModel("XOver", this, isGroup);
        _limiterViewModel = new LimiterViewModel("Limiter", this, isGroup);
        // Dictionary.Add throws on a repeated key, so each algorithm name must differ; the four
        // literals above do.
        DSPViews.Add(DelayViewModel.AlgorithmName, DelayViewModel);
        DSPViews.Add(PeqViewModel.AlgorithmName, PeqViewModel);
        DSPViews.Add(XOverViewModel.AlgorithmName, XOverViewModel);
        DSPViews.Add(LimiterViewModel.AlgorithmName, LimiterViewModel);
    }
}
