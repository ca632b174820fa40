/*
 * Builds one channel tile in code: a themed border around a horizontal row. The row holds a narrow
 * column with the bypass toggle above a vertical level meter, and a wider column with the
 * equalizer caption and picture. Every binding path is relative to the inherited data context, so
 * the tile shows data only once it sits under a context that exposes Device.Channel. Resources
 * come through FindStaticResource, which searches this control's tree before the application. The
 * method returns the outer stack for the caller to place.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using Newtonsoft.Json;
using SpeakerManager.Controls;
using System;

namespace SpeakerManager.Views
{
    public partial class DeviceControlView : UserControl
    {        
        private Control BuildOutputPeqChannelPanel()
        {
            var root = new StackPanel();

            var border = new Border
            {
                Margin = new Thickness(0, 4, 4, 4)
            };
            root.Children.Add(border);
            // The theme is bound as a dynamic resource rather than read once, so the border
            // follows later changes to InputBorderTheme.
            border[!StyledElement.ThemeProperty] = new DynamicResourceExtension("InputBorderTheme");

            var content = new StackPanel
            {
                Margin = new Thickness(6, 6, 6, 6),
                Orientation = Orientation.Horizontal
            };
            border.Child = content;

            var meterColumn = new StackPanel
            {
                Width = 30
            };
            Grid.SetColumn(meterColumn, 0);
            content.Children.Add(meterColumn);

            var toggle = new CheckBox();
            meterColumn.Children.Add(toggle);
            // The inverse converter leaves the toggle enabled only while IsLocked is false, so a
            // read-only channel cannot be switched.
            toggle.Bind(InputElement.IsEnabledProperty, new Binding("Device.Channel.IsLocked")
            {
                Converter = FindStaticResource("InverseBooleanValueConverter") as IValueConverter
            });
            toggle.Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFD3D3D3));
            // In Avalonia, IsChecked binds two-way by default, so clicking the toggle writes the
            // new state back to Peq.IsBypassed.
            toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("Device.Channel.Peq.IsBypassed"));
            toggle.Content = "\uE63A";
            toggle.Theme = FindStaticResource("FontIconCheckButton") as ControlTheme;
            toggle.Width = 24;
            toggle.Height = 24;

            var meter = new Meter();
            meterColumn.Children.Add(meter);
            meter.Margin = new Thickness(4, 10, 4, 10);
            meter.Background = FindStaticResource("DarkMeterViewBrush") as IBrush;
            meter.Foreground = FindStaticResource("MeterBrush") as IBrush;
            // Range and value all come from the channel's Level object, so the meter's scale
            // follows the device instead of fixed limits.
            meter.Bind(RangeBase.MaximumProperty, new Binding("Device.Channel.Level.Maximum"));
            meter.Bind(RangeBase.MinimumProperty, new Binding("Device.Channel.Level.Minimum"));
            meter.Bind(RangeBase.ValueProperty, new Binding("Device.Channel.Level.Value"));
            meter.Width = 10;
            meter.Height = 88;

            var peqColumn = new StackPanel
            {
                Width = 106
            };
            Grid.SetColumn(peqColumn, 1);
            content.Children.Add(peqColumn);

            var title = new TextBlock
            {
                Margin = new Thickness(0, -8, 0, 0),
                TextAlignment = TextAlignment.Center,
                Text = SpeakerManager.Assets.Resources.PEQ,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            peqColumn.Children.Add(title);

            using var imageStream = AssetLoader.Open(new Uri("avares://SpeakerManager/Assets/Images/peq.png"));
            var image = new Image
            {
                Margin = new Thickness(0, 20, 0, 0),
                Width = 60,
                Height = 60,
                Source = new Bitmap(imageStream)
            };
            peqColumn.Children.Add(image);

            return root;
        }

#if KEPT_OUT_OF_BUILD // one FindStaticResource is built: the static one in RoomEqRoomGeqView, which static builders can call
        /// <summary>
        /// Looks the key up through this control's resource tree first, then the application's. It
        /// returns null when neither holds the key, and the callers' as-casts also give null for a
        /// value of the wrong type.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (this.TryFindResource(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.TryFindResource(key, out value))
                return value;
            return null;
        }
#endif
    }
}
