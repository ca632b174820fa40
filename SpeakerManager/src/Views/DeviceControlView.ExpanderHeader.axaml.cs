/*
 * Builds the channel panel in code: a themed border around a horizontal row that holds a narrow
 * mute-and-meter column and a wider expand column with a caption and image. The mute toggle and
 * meter get their state only through binding paths that start at Device.Channel, so they show data
 * once the inherited data context exposes that chain. Theme, brushes and converter are looked up
 * as resources from this control when the method runs.
 */
using System;
using SpeakerManager.ViewModels;
using System.Windows;
using Avalonia;
using Avalonia.Input;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using SpeakerManager.ViewModels;
using Avalonia.Media;
using Avalonia.Threading;

namespace SpeakerManager.Views;

public partial class DeviceControlView : UserControl
{
    private Control BuildChannelMeterPanel()
    {
        var root = new StackPanel();

        var border = new Border
        {
            Margin = new Thickness(0, 4, 4, 4)
        };
        // Binding the theme to a resource observable lets the border pick up InputBorderTheme
        // whenever it resolves or changes, instead of reading it once.
        border.Bind(StyledElement.ThemeProperty, border.GetResourceObservable("InputBorderTheme"));
        root.Children.Add(border);

        var content = new StackPanel
        {
            Margin = new Thickness(6),
            Orientation = Orientation.Horizontal
        };
        border.Child = content;

        // Mute toggle and level meter
        var meterColumn = new StackPanel
        {
            Width = 30
        };
        Grid.SetColumn(meterColumn, 0);
        content.Children.Add(meterColumn);

        var muteCheckBox = new CheckBox
        {
            Foreground = new ImmutableSolidColorBrush(0xFFD3D3D3),
            Content = "\uE63A",
            Theme = (ControlTheme?)this.FindResource("FontIconCheckButton"),
            Width = 24,
            Height = 24
        };
        // The inverting converter turns lock state into enabled state, so IsLocked true disables
        // the toggle and false enables it.
        muteCheckBox[!InputElement.IsEnabledProperty] = new Binding("Device.Channel.IsLocked")
        {
            Converter = (IValueConverter?)this.FindResource("InverseBooleanValueConverter")
        };
        // ToggleButton.IsChecked binds two-way by default, so clicking the toggle writes back to
        // IsMuted as well as reflecting it.
        muteCheckBox[!Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty] = new Binding("Device.Channel.Mute.IsMuted");
        meterColumn.Children.Add(muteCheckBox);

        var meter = new SpeakerManager.Controls.Meter
        {
            Margin = new Thickness(4, 10, 4, 10),
            Background = (IBrush?)this.FindResource("DarkMeterViewBrush"),
            Foreground = (IBrush?)this.FindResource("MeterBrush"),
            Width = 10,
            Height = 88
        };
        // Minimum, Maximum and Value all come from the same Meter object, so the bar stays
        // relative to that channel's own range.
        meter[!Avalonia.Controls.Primitives.RangeBase.MaximumProperty] = new Binding("Device.Channel.Meter.Maximum");
        meter[!Avalonia.Controls.Primitives.RangeBase.MinimumProperty] = new Binding("Device.Channel.Meter.Minimum");
        meter[!Avalonia.Controls.Primitives.RangeBase.ValueProperty] = new Binding("Device.Channel.Meter.Value");
        meterColumn.Children.Add(meter);

        // Expand button
        var expandColumn = new StackPanel
        {
            Width = 106
        };
        Grid.SetColumn(expandColumn, 1);
        content.Children.Add(expandColumn);

        // The negative top margin pulls the caption 8 pixels up into the column's spacing.
        var expandText = new TextBlock
        {
            Margin = new Thickness(0, -8, 0, 0),
            TextAlignment = TextAlignment.Center,
            Text = SpeakerManager.Assets.Resources.Expend,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        expandColumn.Children.Add(expandText);

        // A new bitmap is decoded from the embedded asset on every call, and AssetLoader.Open
        // throws if the asset is absent.
        using var expandStream = AssetLoader.Open(new Uri("avares://SpeakerManager/Assets/Images/expand.png"));
        var expandImage = new Image
        {
            Margin = new Thickness(0, 20, 0, 0),
            Width = 60,
            Height = 60,
            Source = new Bitmap(expandStream)
        };
        expandColumn.Children.Add(expandImage);

        // The bindings resolve only after the caller attaches this root beneath a control whose
        // data context carries Device.
        return root;
    }
}
