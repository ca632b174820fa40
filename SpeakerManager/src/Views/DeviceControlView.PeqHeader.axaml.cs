/*
 * Builds one channel strip in code: a themed border holding a horizontal row with a 30-wide column
 * (a mute toggle above a level meter) and a 180-wide column (an equaliser label above a picture).
 * The toggle and meter take their state only through bindings on Device.Input paths, resolved
 * against the view's data context. Each call returns a new tree for the caller to place.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.VisualTree;
using SpeakerManager.Controls;

namespace SpeakerManager.Views {
	public partial class DeviceControlView : UserControl {

		private Control BuildPeqChannelPanel() {
			var root = new StackPanel();

			// Each resource lookup uses "as", so a missing or mistyped resource gives null and the
			// control keeps its default look instead of throwing.
			var border = new Border {
				Margin = new Thickness(0, 4, 4, 4),
				Theme = this.FindResource("BorderTheme") as ControlTheme
			};
			root.Children.Add(border);

			var content = new StackPanel {
				Margin = new Thickness(6),
				Orientation = Orientation.Horizontal
			};
			border.Child = content;

			var levelColumn = new StackPanel {
				Width = 30
			};
			Grid.SetColumn(levelColumn, 0);
			content.Children.Add(levelColumn);

			var toggle = new CheckBox {
				Foreground = new ImmutableSolidColorBrush(Colors.LightGray),
				Content = "\uE63A",
				Theme = this.FindResource("FontIconCheckButton") as ControlTheme,
				Width = 24,
				Height = 24
			};
			// The converter flips Device.Input.IsLocked, so IsLocked true gives a disabled toggle.
			toggle.Bind(InputElement.IsEnabledProperty, new Binding("Device.Input.IsLocked") {
				Converter = this.FindResource("InverseBooleanValueConverter") as IValueConverter
			});
			// A checked toggle stands for Device.Input.Mute.IsMuted being true.
			toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("Device.Input.Mute.IsMuted"));
			levelColumn.Children.Add(toggle);

			var meter = new Meter {
				Margin = new Thickness(4, 10, 4, 10),
				Background = this.FindResource("DarkMeterViewBrush") as IBrush,
				Foreground = this.FindResource("MeterBrush") as IBrush,
				Width = 10,
				Height = 88
			};
			// RangeBase keeps Value within Minimum..Maximum, so a reading beyond the bound range
			// draws pinned at the nearer end.
			meter.Bind(RangeBase.MaximumProperty, new Binding("Device.Input.Level.Maximum"));
			meter.Bind(RangeBase.MinimumProperty, new Binding("Device.Input.Level.Minimum"));
			meter.Bind(RangeBase.ValueProperty, new Binding("Device.Input.Level.Value"));
			levelColumn.Children.Add(meter);

			var peqColumn = new StackPanel {
				Width = 180
			};
			Grid.SetColumn(peqColumn, 1);
			content.Children.Add(peqColumn);

			// The negative top margin lifts the label 8 pixels above the column's top.
			var peqLabel = new TextBlock {
				Margin = new Thickness(0, -8, 0, 0),
				TextAlignment = TextAlignment.Center,
				Text = Assets.Resources.PEQ,
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Center
			};
			peqColumn.Children.Add(peqLabel);

			using var peqStream = AssetLoader.Open(new Uri("avares://SpeakerManager/Assets/Images/peq.png"));
			var peqImage = new Image {
				Margin = new Thickness(0, 20, 0, 0),
				Width = 60,
				Height = 60,
				Source = new Bitmap(peqStream)
			};
			peqColumn.Children.Add(peqImage);

			return root;
		}
	}
}
