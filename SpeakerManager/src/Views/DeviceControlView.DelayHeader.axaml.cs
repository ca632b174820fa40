/*
 * Builds in code the control tree for one channel panel: a bordered horizontal row with a narrow
 * column holding a mute check button above a level meter, and a wider column holding a delay
 * caption and the delay value followed by its unit. Every live value comes from a binding whose
 * path starts at Device.Channel and is resolved against the DataContext the panel inherits, so
 * this code never reads or writes the model directly. Converters, brushes and the button theme are
 * looked up once by key with FindResource; the as casts leave null when a resource is of another
 * type.
 */
using System;
using System.IO.Compression;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using SpeakerManager.Controls;
using Button = Avalonia.Controls.Button;
using RadioButton = Avalonia.Controls.RadioButton;
using TextBox = Avalonia.Controls.TextBox;

namespace SpeakerManager.Views;

public partial class DeviceControlView : UserControl
{
    private Control BuildChannelPanel()
    {
        var root = new StackPanel();

        var border = new Border
        {
            Margin = new Thickness(0, 4, 4, 4)
        };
        // Binding the theme to a dynamic resource lets the border follow later changes to
        // InputBorderTheme, unlike the one-time FindResource lookups further down.
        border.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("InputBorderTheme"));
        root.Children.Add(border);

        var content = new StackPanel
        {
            Margin = new Thickness(6, 6, 6, 6),
            Orientation = Orientation.Horizontal
        };
        border.Child = content;

        var meterPanel = new StackPanel
        {
            Width = 30
        };
        Grid.SetColumn(meterPanel, 0);
        content.Children.Add(meterPanel);

        var toggle = new CheckBox
        {
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFD3D3D3)),
            Content = "\uE63A",
            Width = 24,
            Height = 24
        };
        // The inverting converter makes the button enabled only while IsLocked is false, so a
        // locked channel cannot be muted or unmuted here.
        toggle.Bind(InputElement.IsEnabledProperty, new Binding("Device.Channel.IsLocked")
        {
            Converter = this.FindResource("InverseBooleanValueConverter") as IValueConverter
        });
        // IsChecked binds two-way by default, so clicking the button writes back to Mute.Enabled
        // as well as showing it.
        toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("Device.Channel.Mute.Enabled"));
        toggle.Theme = this.FindResource("FontIconCheckButton") as ControlTheme;
        meterPanel.Children.Add(toggle);

        var meter = new Meter
        {
            Margin = new Thickness(4, 10, 4, 10),
            Width = 10,
            Height = 88
        };
        // Meter is used through RangeBase, which coerces Value into the bound Minimum to Maximum
        // range; with Minimum 0 and Maximum 10, a Value of 12 draws as 10.
        meter.Bind(RangeBase.MaximumProperty, new Binding("Device.Channel.Level.Maximum"));
        meter.Bind(RangeBase.MinimumProperty, new Binding("Device.Channel.Level.Minimum"));
        meter.Bind(RangeBase.ValueProperty, new Binding("Device.Channel.Level.Value"));
        meter.Background = this.FindResource("DarkMeterViewBrush") as IBrush;
        meter.Foreground = this.FindResource("MeterBrush") as IBrush;
        meterPanel.Children.Add(meter);

        var delayPanel = new StackPanel
        {
            Width = 106
        };
        Grid.SetColumn(delayPanel, 1);
        content.Children.Add(delayPanel);

        // The negative top margin lifts the caption 8 pixels above the column's top edge.
        var delayLabel = new TextBlock
        {
            Margin = new Thickness(0, -8, 0, 0),
            TextAlignment = TextAlignment.Center,
            Text = SpeakerManager.Assets.Resources.Delay,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        delayPanel.Children.Add(delayLabel);

        var delayValuePanel = new StackPanel
        {
            Margin = new Thickness(0, 38, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        };
        delayPanel.Children.Add(delayValuePanel);

        var delayValue = new TextBlock
        {
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The string "2" is handed to the converter as its parameter; how it is used is up to the
        // converter.
        delayValue.Bind(TextBlock.TextProperty, new Binding("Device.Channel.Delay.Value")
        {
            Converter = this.FindResource("DoubleToStringConverter") as IValueConverter,
            ConverterParameter = "2"
        });
        delayValuePanel.Children.Add(delayValue);

        // Keeping the unit in its own text block puts it after the number whatever text the
        // converter returns.
        var unit = new TextBlock
        {
            Text = "ms"
        };
        delayValuePanel.Children.Add(unit);

        // The caller gets the outer panel and must place it where the DataContext exposes Device,
        // or every binding above stays empty.
        return root;
    }
}
