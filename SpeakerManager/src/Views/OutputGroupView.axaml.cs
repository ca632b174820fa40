/*
 * Code-behind that only builds the view; its controls get their data from bindings in the markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SpeakerManager.ViewModels;


#pragma warning disable CS8618 
#pragma warning disable CS8622 

namespace SpeakerManager.Views;

public partial class OutputGroupView : UserControl
{
    public OutputGroupView()
    {
        // Loads the markup's controls, including named ones such as paramEqualizerDiagram, before
        // any of them can be used.
        InitializeComponent();
    }


}
