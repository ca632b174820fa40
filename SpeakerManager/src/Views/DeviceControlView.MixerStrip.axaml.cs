/*
 * Builds a channel strip in code from a three-row grid. The top row holds a panel with a channel
 * label and a vertical fader. A numeric entry box shares the fader's range and value, and an
 * enable check box sits in the bottom row. Every displayed value comes from bindings on the
 * DataContext (InIndex, Gain.*, Enable.Value), so the strip shows whatever channel object it is
 * given. Brushes, converters and themes are looked up from this view at build time, and a missing
 * key leaves that property null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using SpeakerManager.Assets;
using SpeakerManager.Controls;

namespace SpeakerManager.Views
{
    public partial class DeviceControlView : UserControl
    {
        private Control BuildChannelStrip()
        {
            // Row heights are Auto for the meter panel, then fixed 38 and 30 pixels.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,38,30"),
                Background = Brush.Parse("#FF4B5762")
            };

            // The fixed 84-pixel width matches the label below, so the stacked children line up.
            var meterPanel = new StackPanel
            {
                Width = 84,
                HorizontalAlignment = HorizontalAlignment.Center,
                Background = this.FindResource("MeterViewBrush") as IBrush,
                Orientation = Orientation.Vertical
            };
            Grid.SetRow(meterPanel, 0);
            grid.Children.Add(meterPanel);

            var indexText = new TextBlock
            {
                TextAlignment = TextAlignment.Center,
                Width = 84,
                Height = 24,
                Background = Brush.Parse("#FF4B5762"),
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = Brush.Parse("#FFE7E8E8")
            };
            // The label's text is InIndex passed through the converter with parameter "2".
            indexText.Bind(TextBlock.TextProperty, new Binding("InIndex")
            {
                Converter = this.FindResource("IndexToStringConverter") as IValueConverter,
                ConverterParameter = "2"
            });
            Grid.SetRow(indexText, 1);
            meterPanel.Children.Add(indexText);

            // With snapping on, a dragged value lands on Minimum plus a multiple of 0.3.
            var volumeSlider = new Slider
            {
                Background = Brush.Parse("#FF354049"),
                Margin = new Thickness(20, 0, 0, 0),
                TickPlacement = TickPlacement.Outside,
                IsSnapToTickEnabled = true,
                TickFrequency = 0.3,
                Foreground = Brush.Parse("#FF1598BF"),
                Width = 60,
                Theme = this.FindResource("TrackSliderTheme") as ControlTheme,
                Height = 240,
                Orientation = Orientation.Vertical
            };
            // Maximum and Minimum are bound before Value, so the incoming value is not clamped to
            // the slider's default 0 to 100 range and written back.
            volumeSlider.Bind(Slider.MaximumProperty, new Binding("Gain.Maximum"));
            volumeSlider.Bind(Slider.MinimumProperty, new Binding("Gain.Minimum"));
            volumeSlider.Bind(Slider.ValueProperty, new Binding("Gain.Value"));
            Grid.SetRow(volumeSlider, 1);
            meterPanel.Children.Add(volumeSlider);

            var volumeTextBox = new DSPTextBox
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Background = Brush.Parse("#FF1F2830"),
                VerticalContentAlignment = VerticalAlignment.Center,
                Height = 24,
                Width = 68,
                Theme = this.FindResource("FlatTextBox") as ControlTheme
            };
            // The box takes the same limits as the fader, so both controls accept the same range.
            volumeTextBox.Bind(DSPTextBox.MaximumProperty, new Binding("Gain.Maximum"));
            volumeTextBox.Bind(DSPTextBox.MinimumProperty, new Binding("Gain.Minimum"));
            // Typed text reaches Gain.Value only when the box loses focus. Because the fader is
            // bound to the same source property, it moves after that commit, not on each
            // keystroke.
            volumeTextBox.Bind(TextBox.TextProperty, new Binding("Gain.Value")
            {
                StringFormat = "F1",
                Converter = this.FindResource("DoubleToStringConverter") as IValueConverter,
                ConverterParameter = "1",
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });
            // The box goes in the grid's 38-pixel row, below the meter panel.
            Grid.SetRow(volumeTextBox, 1);
            grid.Children.Add(volumeTextBox);

            var enableCheckBox = new CheckBox
            {
                Content = Assets.Resources.Enable,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10),
                Width = 66,
                Height = 30,
                Background = this.FindResource("ButtonBackColor") as IBrush,
                Theme = this.FindResource("IconCheckButton") as ControlTheme
            };
            Grid.SetRow(enableCheckBox, 2);
            // IsChecked mirrors Enable.Value both ways, so toggling writes straight to the
            // channel.
            enableCheckBox.Bind(CheckBox.IsCheckedProperty, new Binding("Enable.Value"));
            grid.Children.Add(enableCheckBox);

            return grid;
        }

        /// <summary>
        /// Returns a panel with zero height and a fully transparent background, so it takes no
        /// vertical space and draws nothing.
        /// </summary>
        private static Control BuildEmptyPanel()
        {
            return new StackPanel
            {
                Height = 0,
                Background = Brush.Parse("#00FFFFFF")
            };
        }
    }
}
