/*
 * Connects the equalizer screen to its view model and to the shared audio service. When a
 * PEQViewModel becomes the data context, the diagram receives its band collection and enable state
 * and starts listening for resets. Each FFT result from the service is moved onto the UI thread,
 * then drawn as the spectrum if it matches this channel and cleared otherwise. A hidden button
 * reads a chosen file and passes its bytes to the service.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using System;
using System.ComponentModel;
using System.IO;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace SpeakerManager.Views;

public partial class PEQView : UserControl
{
    public PEQView()
    {
        InitializeComponent();

        DataContextChanged += View_DataContextChanged;

        AttachedToVisualTree += (_, _) => AudioProcessService.Instance.OnFFTCalculated += Instance_OnFFTCalculated;
        DetachedFromVisualTree += (_, _) => AudioProcessService.Instance.OnFFTCalculated -= Instance_OnFFTCalculated;
    }

    private PEQViewModel? _currentItem;

    private void Instance_OnFFTCalculated(object? sender, FFTEventArgs e)
    {
        // Invoke runs the update on the UI thread and blocks the raising thread until the diagram
        // has been updated.
        Dispatcher.UIThread.Invoke(() =>
        {
            if (DataContext is PEQViewModel vm)
            {
                int channelIndex = vm.ChannelViewModel.ChannelIndex;


                // Removing the channel offset makes the check channel-relative: for input channel
                // 2, only AlgorithmTypeIndex 258 gives 256 and is drawn.
                int algorithmTypeIndex = e.AlgorithmTypeIndex - channelIndex;
                
                if (vm.ChannelViewModel.ChannelViewModelType == ChannelViewModelType.Input)
                {
                    if (algorithmTypeIndex == 256)
                    {
                        paramEqualizerDiagram.SpectrumParams = e.Results;
                    }
                    else
                    {
                        // Any non-matching result clears the spectrum, so another channel's data
                        // is never left on screen.
                        paramEqualizerDiagram.ResetSpectrumParams();
                    }
                }
                else
                {
                    if (algorithmTypeIndex == 704)
                    {
                        paramEqualizerDiagram.SpectrumParams = e.Results;
                    }
                    else
                    {
                        paramEqualizerDiagram.ResetSpectrumParams();
                    }
                }
                

                
            }
        });
        
    }

    private void View_DataContextChanged(object? sender, EventArgs e)
    {
        if (_currentItem != null)
        {
            _currentItem.ResetValue.PropertyChanged -= ResetValue_PropertyChanged;
        }
        _currentItem = DataContext as PEQViewModel;

        if (DataContext is PEQViewModel item)
        {
            paramEqualizerDiagram.ResetSpectrumParams();
                
            paramEqualizerDiagram.ParamEqItems = item.SectionCollection;
            paramEqualizerDiagram.Enable = item.Enable;

            // Removing before adding keeps exactly one handler if the same model is assigned
            // again.
            item.ResetValue.PropertyChanged -= ResetValue_PropertyChanged;
            item.ResetValue.PropertyChanged += ResetValue_PropertyChanged;
        }
    }

    private void ResetValue_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        paramEqualizerDiagram.ResetSpectrumParams();
    }

    private void Button_Click(object? sender, RoutedEventArgs e)
    {
        if(DataContext is PEQViewModel item)
        {

        }
    }

    private async void Button_Click_1(object? sender, RoutedEventArgs e)
    {
        var result = await TopLevel.GetTopLevel(this).StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
        {
            AllowMultiple = false
        });


        // A cancelled picker returns an empty list, so nothing is read.
        if (result.Count >= 1)
        {
            await using var x = await result[0].OpenReadAsync();
            using BinaryReader sr = new BinaryReader(x);

            var length = x.Length;

            // The whole stream is read in one call, with its length cast to int.
            var buff = sr.ReadBytes((int)length);



            AudioProcessService.Instance.ProcessBuffs(buff);
        }
    }
}
