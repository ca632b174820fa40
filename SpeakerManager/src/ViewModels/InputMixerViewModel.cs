/*
 * Holds the cells feeding one output, Index, creating one MixerModel for each input from 0 to
 * InputNumber - 1. A zero or negative InputNumber leaves the collection empty.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SpeakerManager.ViewModels;

public partial class InputMixerViewModel : ViewModelBase
{
    [ObservableProperty] private int _inputNumber;
    [ObservableProperty] private int _index;
    [ObservableProperty] private ObservableCollection<MixerModel> _mixerModelCollection;

    public InputMixerViewModel(int inputNum, int index)
    {
        InputNumber = inputNum;
        Index = index;
        MixerModelCollection = new ObservableCollection<MixerModel>();
        for (int i = 0; i < InputNumber; i++)
        {
            var model = new MixerModel(i, Index);
            MixerModelCollection.Add(model);
        }
    }
}
