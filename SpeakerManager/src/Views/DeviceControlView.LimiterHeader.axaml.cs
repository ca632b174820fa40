/*
 * Builds the limiter panel of a device view in code: a narrow meter column and a wider limiter
 * column sit side by side inside a themed border. The bindings give only property paths, so they
 * resolve against whatever DataContext the panel inherits once it joins a tree. Resources are
 * looked up through this control at the moment the method runs.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SpeakerManager.Controls;
using SpeakerManager.Assets;
using SpeakerManager.Services;

namespace SpeakerManager.Views;

public partial class DeviceControlView : UserControl
{
    /// <summary>
    /// Returns a new control tree on every call with nothing cached, so each call also reopens and
    /// decodes the limiter image.
    /// </summary>
    private Control BuildLimiterPanel()
    {
        // The 30-unit width holds the 24-unit checkbox and the meter, which needs 10 plus its 4
        // and 4 side margins, 18 in all.
        var meterColumn = new StackPanel
        {
            Width = 30,
            Children =
            {
                new CheckBox
                {
                    // The checkbox is hidden and disabled, so its IsSelected binding takes no user
                    // input. Each as cast on a found resource yields null instead of throwing when
                    // the key is missing or holds another type.
                    IsVisible = false,
                    [!ToggleButton.IsCheckedProperty] = new Binding("IsSelected"),
                    IsEnabled = false,
                    Content = "\uE63A",
                    Theme = this.FindResource("FontIconCheckButton") as ControlTheme,
                    Width = 24,
                    Height = 24,
                    Foreground = new ImmutableSolidColorBrush(0xFFD3D3D3)
                },
                new Meter
                {
                    Margin = new Thickness(4, 34, 4, 10),
                    Background = this.FindResource("DarkMeterViewBrush") as IBrush,
                    Foreground = this.FindResource("MeterBrush") as IBrush,
                    [!RangeBase.MaximumProperty] = new Binding("MaximumVolume"),
                    [!RangeBase.MinimumProperty] = new Binding("MinimumVolume"),
                    [!RangeBase.ValueProperty] = new Binding("CurrentVolume"),
                    Width = 10,
                    Height = 88
                }
            }
        };
        Grid.SetColumn(meterColumn, 0);

        // Opening the avares asset stream throws if the path names no embedded asset, and that
        // failure aborts the whole panel build.
        using var limiterStream = AssetLoader.Open(new Uri("avares://SpeakerManager/Assets/Images/limiter.png"));
        var limiterColumn = new StackPanel
        {
            Width = 180,
            Children =
            {
                new TextBlock
                {
                    // The negative top margin lifts the caption 8 units toward the border edge,
                    // and its text comes from the Resources class.
                    Margin = new Thickness(0, -8, 0, 0),
                    TextAlignment = TextAlignment.Center,
                    Text = Assets.Resources.Limiter,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                new Image
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    Width = 60,
                    Height = 60,
                    Source = new Bitmap(limiterStream)
                }
            }
        };
        Grid.SetColumn(limiterColumn, 1);

        // The outer StackPanel wraps the single border so callers receive one root control.
        return new StackPanel
        {
            Children =
            {
                new Border
                {
                    // The two columns plus 6 units of padding on each side give a content width of
                    // 30 + 180 + 12 = 222 units.
                    Margin = new Thickness(0, 4, 4, 4),
                    Theme = this.FindResource("BorderTheme") as ControlTheme,
                    Child = new StackPanel
                    {
                        Margin = new Thickness(6, 6, 6, 6),
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            meterColumn,
                            limiterColumn
                        }
                    }
                }
            }
        };
    }
}
