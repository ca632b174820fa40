/*
 * Builds a channel's delay and graphic-equalizer panels in code rather than markup. Every binding
 * path is resolved against the DataContext the returned control inherits from its host. Brushes,
 * themes and the converter come from application resources through FindStaticResource, and the
 * border theme is bound as a dynamic resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;

namespace SpeakerManager.Views;

public partial class DeviceControlView : UserControl
{
    /// <summary>
    /// Builds the delay view of a channel
    /// </summary>
    internal static Control BuildDelayChannelView()
    {
        var delayView = new DelayChannelView
        {
            Height = 50,
            Margin = new Thickness(0, 6, 0, 6)
        };
        // Narrows the DelayChannelView's DataContext to the host's Delay object, so the view's own
        // bindings resolve against that object.
        delayView[!DataContextProperty] = new Binding("DelayViewModel");
        return delayView;
    }

    /// <summary>
    /// Builds the GEQ panel with bypass, meter, title and image
    /// </summary>
    internal static Control BuildGeqPanel()
    {
        var bypassButton = new CheckBox
        {
            Foreground = new ImmutableSolidColorBrush(0xFFD3D3D3),
            Content = "\uE63A",
            Theme = FindStaticResource("FontIconCheckButton") as ControlTheme,
            Width = 24,
            Height = 24
        };
        // The IsEnabled state goes through a converter fetched from application resources, not
        // from this control's tree.
        bypassButton[!IsEnabledProperty] = new Binding("Channel.Room.IsLinked")
        {
            Converter = FindStaticResource("InverseBooleanValueConverter") as IValueConverter
        };
        // ToggleButton.IsChecked binds two-way by default, so clicking the toggle writes the new
        // state back to Bypass.
        bypassButton[!ToggleButton.IsCheckedProperty] = new Binding("Channel.Room.Geq.Bypass");

        var meter = new Controls.Meter
        {
            Margin = new Thickness(4, 10, 4, 10),
            Background = FindStaticResource("DarkMeterViewBrush") as IBrush,
            Foreground = FindStaticResource("MeterBrush") as IBrush,
            Width = 10,
            Height = 88
        };
        meter[!RangeBase.MaximumProperty] = new Binding("Channel.Room.GeqMeter.Maximum");
        meter[!RangeBase.MinimumProperty] = new Binding("Channel.Room.GeqMeter.Minimum");
        meter[!RangeBase.ValueProperty] = new Binding("Channel.Room.GeqMeter.Value");

        // A width of 30 fits the 24-wide toggle and the meter, which takes 10 plus 4 + 4 margins,
        // 18 in all.
        var meterPanel = new StackPanel { Width = 30 };
        Grid.SetColumn(meterPanel, 0);
        meterPanel.Children.Add(bypassButton);
        meterPanel.Children.Add(meter);

        var titlePanel = new StackPanel { Width = 106 };
        Grid.SetColumn(titlePanel, 1);
        // The -8 top margin pulls the label above the panel's top edge.
        titlePanel.Children.Add(new TextBlock
        {
            Margin = new Thickness(0, -8, 0, 0),
            TextAlignment = TextAlignment.Center,
            Text = Assets.Resources.GEQ,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        using var geqStream = AssetLoader.Open(new Uri("avares://SpeakerManager/Assets/Images/geq.png"));
        titlePanel.Children.Add(new Image
        {
            Margin = new Thickness(0, 20, 0, 0),
            Width = 60,
            Height = 60,
            Source = new Bitmap(geqStream)
        });

        var contentPanel = new StackPanel
        {
            Margin = new Thickness(6, 6, 6, 6),
            Orientation = Orientation.Horizontal
        };
        // Insertion order sets the layout: the toggle and meter column sits left of the title
        // column.
        contentPanel.Children.Add(meterPanel);
        contentPanel.Children.Add(titlePanel);

        var border = new Border
        {
            Margin = new Thickness(0, 4, 4, 4),
            Child = contentPanel
        };
        // A dynamic resource reference re-applies the theme whenever the resource changes, unlike
        // the one-time lookups above.
        border[!ThemeProperty] = new DynamicResourceExtension("InputBorderTheme");

        var panel = new StackPanel();
        panel.Children.Add(border);
        return panel;
    }

    /// <summary>
    /// Callers cast the result with as, so a missing application or a value of the wrong type
    /// leaves the property null.
    /// </summary>
    private static object? FindStaticResource(string key) =>
        Application.Current?.FindResource(key);
}
