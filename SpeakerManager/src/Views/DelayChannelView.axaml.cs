/*
 * Code-behind for one delay row: it loads the markup and moves the slider by fixed coarse steps,
 * leaving the bindings to pass the new value on to the view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;

namespace SpeakerManager.Views;

public partial class DelayChannelView : UserControl
{
    public DelayChannelView()
    {
        // Builds the controls from the markup and fills the slider field that the click handlers
        // use.
        InitializeComponent();
    }

    void Button_Click(object sender, RoutedEventArgs e)
    {
        // Steps down 100 units; the slider holds its value within the bound minimum and maximum.
        slider.Value -= 100;
    }
    void Button_Click_1(object sender, RoutedEventArgs e)
    {
        // Steps up 100 units, the reverse of the other button.
        slider.Value += 100;
    }
}
