/*
 * Builds two parts of the device control screen in code rather than in markup.
 * BuildDelayChannelItem returns a fixed-height delay channel view whose data context is taken from
 * the inherited context's Channel property. BuildXOverPanel nests a bordered horizontal row that
 * holds a narrow meter column and a wider column with a heading and picture. Themes and brushes
 * are looked up through this view's resources, so they resolve only where those keys are
 * reachable.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using SpeakerManager.Controls;
using SpeakerManager.ViewModels;
using System;

namespace SpeakerManager.Views
{
    public partial class DeviceControlView : UserControl
    {
        private Control BuildDelayChannelItem()
        {
            var channelView = new DelayChannelView
            {
                Height = 50,
                Margin = new Thickness(0, 6, 0, 6)
            };
            // The DataContext binding resolves against the inherited context, so the inner view's
            // own bindings see the channel object and not the parent item.
            channelView.Bind(DataContextProperty, new Binding("DelayViewModel"));
            return channelView;
        }

        private Control BuildXOverPanel()
        {
            var root = new StackPanel();

            var border = new Border
            {
                Margin = new Thickness(0, 4, 4, 4),
                Theme = this.FindResource("BorderTheme") as ControlTheme
            };
            root.Children.Add(border);

            var content = new StackPanel
            {
                Margin = new Thickness(6, 6, 6, 6),
                Orientation = Orientation.Horizontal
            };
            border.Child = content;

            var meterColumn = new StackPanel { Width = 30 };
            Grid.SetColumn(meterColumn, 0);
            content.Children.Add(meterColumn);

            // Hidden controls take no layout space, so the meter's 34-pixel top margin alone sets
            // its gap from the column top.
            var checkBox = new CheckBox
            {
                IsVisible = false,
                Foreground = new ImmutableSolidColorBrush(0xFFD3D3D3),
                IsChecked = true,
                IsEnabled = false,
                Content = "\uE63A",
                Theme = this.FindResource("FontIconCheckButton") as ControlTheme,
                Width = 24,
                Height = 24
            };
            meterColumn.Children.Add(checkBox);

            var meter = new Meter
            {
                Margin = new Thickness(4, 34, 4, 10),
                Background = this.FindResource("DarkMeterViewBrush") as IBrush,
                Foreground = this.FindResource("MeterBrush") as IBrush,
                Width = 10,
                Height = 88
            };
            // All three bindings read the same meter object under the current data context, and a
            // path that does not resolve leaves the meter at its own defaults.
            meter.Bind(RangeBase.MaximumProperty, new Binding("Device.Meters.XOverMeter.Maximum"));
            meter.Bind(RangeBase.MinimumProperty, new Binding("Device.Meters.XOverMeter.Minimum"));
            meter.Bind(RangeBase.ValueProperty, new Binding("Device.Meters.XOverMeter.Value"));
            meterColumn.Children.Add(meter);

            var infoColumn = new StackPanel { Width = 180 };
            Grid.SetColumn(infoColumn, 1);
            content.Children.Add(infoColumn);

            var title = new TextBlock
            {
                Margin = new Thickness(0, -8, 0, 0),
                TextAlignment = TextAlignment.Center,
                Text = SpeakerManager.Assets.Resources.XOver,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            infoColumn.Children.Add(title);

            using var xoverStream = AssetLoader.Open(new Uri("avares://SpeakerManager/Assets/Images/xover.png"));
            var image = new Image
            {
                Margin = new Thickness(0, 20, 0, 0),
                Width = 60,
                Height = 60,
                Source = new Bitmap(xoverStream)
            };
            infoColumn.Children.Add(image);

            return root;
        }
    }
}
