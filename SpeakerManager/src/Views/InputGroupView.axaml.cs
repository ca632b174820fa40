/*
 * Code-behind for the input-channel view; it adds no logic and only builds the view from its
 * markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Assets;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using static System.Net.Mime.MediaTypeNames;

namespace SpeakerManager.Views;

public partial class InputGroupView : UserControl
{
    public InputGroupView()
    {
        // Loads the controls declared in the markup; without this call the view would show
        // nothing.
        InitializeComponent();
    }
}
