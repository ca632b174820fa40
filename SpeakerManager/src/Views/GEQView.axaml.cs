/*
 * Keeps the equalizer diagram in step with the current view model. Each data context change clears
 * the diagram and binds it to the new band collection. Each FFT event from the shared audio
 * service draws a spectrum only for an output channel at the matching algorithm offset, and clears
 * it otherwise.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using System;

namespace SpeakerManager.Views;

public partial class GEQView : UserControl
{
    public GEQView()
    {
        InitializeComponent();
        this.DataContextChanged += GEQView_DataContextChanged;
        AttachedToVisualTree += (_, _) => AudioProcessService.Instance.OnFFTCalculated += Instance_OnFFTCalculated;
        DetachedFromVisualTree += (_, _) => AudioProcessService.Instance.OnFFTCalculated -= Instance_OnFFTCalculated;
    }

    private void Instance_OnFFTCalculated(object? sender, FFTEventArgs e)
    {
        // The blocking Invoke runs the diagram updates on the UI thread, so the event's raiser
        // waits until they finish.
        Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
        {
            GEQViewModel vm;
            vm = this.DataContext as GEQViewModel;
            if (vm is not null)
            {
                var geqBaseIndex = vm.ChannelViewModel.ChannelIndex;
                // Offset from this channel's base, e.g. base 10 and algorithm 202 give 192, the
                // only offset drawn.
                int index = e.AlgorithmTypeIndex - geqBaseIndex;
                if (vm.ChannelViewModel.ChannelViewModelType == ChannelViewModelType.Out)
                {
                    if (index == 192)
                    {
                        graphicEqualizerDiagram.SpectrumParams = e.Results;
                    }
                    else
                    {
                        graphicEqualizerDiagram.ResetSpectrumParams();
                    }
                }
                else
                {
                    graphicEqualizerDiagram.ResetSpectrumParams();
                }
            }
        });
    }

    private void GEQView_DataContextChanged(object? sender, EventArgs e)
    {
        GEQViewModel vm;
        vm = this.DataContext as GEQViewModel;
        if (vm is not null)
        {
            // Clears the previous channel's spectrum before the new band gains are shown.
            graphicEqualizerDiagram.ResetSpectrumParams();
            graphicEqualizerDiagram.SectionGain = vm.SectionCollection;
            vm.UpdateGeqType();
        }
    }

    private void Button_Click(object? sender, RoutedEventArgs e)
    {

    }
}
