/*
 * Supplies code-built pieces for a list of speaker items. One is a horizontal panel that lays the
 * items out in a row. The other is a fixed-size check button for each item, bound to the item's
 * IsChecked and Index and styled from resources looked up from this view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using System;


namespace SpeakerManager.Views;

public partial class MainView : UserControl
{
    private static Control BuildItemsPanel()
    {
        return new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
    }

    private Control BuildItemCheckBox()
    {
        var checkBox = new CheckBox
        {
            Margin = new Thickness(4, 0, 4, 0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Width = 88
        };
        // The binding resolves against the item's data context, so toggling the button writes back
        // to that item's IsChecked.
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
        checkBox.Height = 36;
        // The as casts yield null when a resource is absent or of another type, so Background or
        // Theme is then set to null.
        checkBox.Background = this.FindResource("ButtonBackColor") as IBrush;
        checkBox.Theme = this.FindResource("FlatCheckButton") as ControlTheme;
        // Index is shown through the converter resource, and without it the raw Index value
        // becomes the content.
        checkBox.Bind(ContentControl.ContentProperty, new Binding("Index")
        {
            Converter = this.FindResource("IndexToStringConverter") as IValueConverter
        });
        return checkBox;
    }
}
