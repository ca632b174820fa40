/*
 * Hosts a XAML-defined view that lists the mixer's input channels, built by InitializeComponent.
 */
using Avalonia.Controls;
using SpeakerManager.ViewModels;

namespace SpeakerManager.Views;

public partial class GainView : UserControl
{
    public GainView()
    {
        InitializeComponent();
    }
}
