/*
 * Builds, in code, the controls for one channel: a framed horizontal row with a mute check box
 * above a vertical level meter, plus a delay readout in milliseconds. Every displayed value comes
 * from bindings on paths under Device.Channel. These paths resolve against the DataContext that
 * the returned tree inherits wherever it is placed. Themes, brushes and converters are looked up
 * by key from this view's resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using SpeakerManager.Assets;
using SpeakerManager.Controls;
using System;

namespace SpeakerManager.Views;

public partial class DeviceControlView : UserControl
{
#if KEPT_OUT_OF_BUILD // DeviceControlView.InitializeComponent.axaml.cs builds the tree in code; its .axaml fragments are out of the build
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
#endif

    /// <summary>
    /// Each call returns a new tree that is not yet attached. Nothing is cached, so every caller
    /// gets its own controls and bindings.
    /// </summary>
    private Control BuildChannelTemplate()
    {
        var root = new StackPanel();

        var border = new Border
        {
            Margin = new Thickness(0, 4, 4, 4),
            Theme = (ControlTheme?)this.FindResource("BorderTheme")
        };
        root.Children.Add(border);

        var content = new StackPanel
        {
            Margin = new Thickness(6),
            Orientation = Orientation.Horizontal
        };
        border.Child = content;

        var levelPanel = new StackPanel { Width = 30 };
        Grid.SetColumn(levelPanel, 0);
        content.Children.Add(levelPanel);

        var muteCheckBox = new CheckBox
        {
            Foreground = new ImmutableSolidColorBrush(0xFFD3D3D3),
            Content = "\uE63A",
            Theme = (ControlTheme?)this.FindResource("FontIconCheckButton"),
            Width = 24,
            Height = 24
        };
        // The enabled state follows Device.Channel.IsLinked, passed through the
        // InverseBooleanValueConverter resource, so a change to that flag updates the check box
        // with no code here.
        muteCheckBox.Bind(InputElement.IsEnabledProperty, new Binding("Device.Channel.IsLinked")
        {
            Converter = (IValueConverter?)this.FindResource("InverseBooleanValueConverter")
        });
        // Avalonia binds IsChecked two-way by default, so clicking the box writes IsMuted back to
        // the channel.
        muteCheckBox.Bind(CheckBox.IsCheckedProperty, new Binding("Device.Channel.Mute.IsMuted"));
        levelPanel.Children.Add(muteCheckBox);

        var meter = new Meter
        {
            Margin = new Thickness(4, 10, 4, 10),
            Background = (IBrush?)this.FindResource("DarkMeterViewBrush"),
            Foreground = (IBrush?)this.FindResource("MeterBrush"),
            Width = 10,
            Height = 88
        };
        // All three meter properties read from the same Device.Channel.Level object, so replacing
        // that object updates the range and the value together.
        meter.Bind(Meter.MaximumProperty, new Binding("Device.Channel.Level.Maximum"));
        meter.Bind(Meter.MinimumProperty, new Binding("Device.Channel.Level.Minimum"));
        meter.Bind(Meter.ValueProperty, new Binding("Device.Channel.Level.Value"));
        levelPanel.Children.Add(meter);

        var delayPanel = new StackPanel { Width = 180 };
        Grid.SetColumn(delayPanel, 1);
        content.Children.Add(delayPanel);

        // The negative top margin pulls the caption 8 units up into the border's 6-unit padding.
        delayPanel.Children.Add(new TextBlock
        {
            Margin = new Thickness(0, -8, 0, 0),
            TextAlignment = TextAlignment.Center,
            Text = Assets.Resources.Delay,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        });

        // The 38-unit top margin sets the gap between the caption and the number.
        var delayValuePanel = new StackPanel
        {
            Margin = new Thickness(0, 38, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        };
        delayPanel.Children.Add(delayValuePanel);

        var delayText = new TextBlock
        {
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The parameter reaches the converter as the string "2", not a number; turning the delay
        // into text is left to the converter.
        delayText.Bind(TextBlock.TextProperty, new Binding("Device.Channel.Delay.Value")
        {
            Converter = (IValueConverter?)this.FindResource("DoubleToStringConverter"),
            ConverterParameter = "2"
        });
        delayValuePanel.Children.Add(delayText);

        // The unit is a separate fixed TextBlock beside the number, so the bound text never has to
        // include it.
        delayValuePanel.Children.Add(new TextBlock { Text = "ms" });

        // The outer StackPanel is returned, and the border is its only child.
        return root;
    }
}
