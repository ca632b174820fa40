/*
 * Feeds the dynamic equalizer diagram from the view model and from spectrum results of the shared
 * audio process service. A data context change clears the spectrum and hands over the section
 * collection. Each spectrum event is run on the UI thread and drawn only for output channels whose
 * offset matches.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SpeakerManager.Assets;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using System;

namespace SpeakerManager.Views;

public partial class DEQView : UserControl
{
    public DEQView()
    {
        InitializeComponent();
        DataContextChanged += GEQView_DataContextChanged;
        // Results for every channel arrive here and are filtered in the handler.
        AttachedToVisualTree += (_, _) => AudioProcessService.Instance.OnFFTCalculated += Instance_OnFFTCalculated;
        DetachedFromVisualTree += (_, _) => AudioProcessService.Instance.OnFFTCalculated -= Instance_OnFFTCalculated;
    }

    private void Instance_OnFFTCalculated(object? sender, FFTEventArgs e)
    {
        // Invoke blocks the raising thread until the diagram update has run on the UI thread.
        Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
        {
            if (DataContext is DEQViewModel vm)
            {
                int MasterIndex = vm.ChannelViewModel.ChannelIndex;
                // Offset from this channel's index; for example, channel 5 accepts only results
                // whose index is 325.
                int ChannelIndex = e.AlgorithmTypeIndex - MasterIndex;
                if (vm.ChannelViewModel.ChannelViewModelType == ChannelViewModelType.Output)
                {
                    if (ChannelIndex == 320)
                    {
                        this.dynamicEqualizerDiagram.SpectrumParams = e.Results;
                    }
                    else
                    {
                        // A result with any other index clears the spectrum on this output view.
                        this.dynamicEqualizerDiagram.ResetSpectrumParams();
                    }
                }
                else
                {
                    this.dynamicEqualizerDiagram.ResetSpectrumParams();
                }
            }
        });
    }

    private void GEQView_DataContextChanged(object? sender, EventArgs e)
    {
        if (this.DataContext is DEQViewModel vm)
        {
            // Clearing first keeps the previous channel's spectrum off the diagram.
            this.dynamicEqualizerDiagram.ResetSpectrumParams();
            this.dynamicEqualizerDiagram.SectionCollection = vm.SectionCollection;
        }
    }

    private void Button_Click(object? sender, RoutedEventArgs e)
    {

    }
}
