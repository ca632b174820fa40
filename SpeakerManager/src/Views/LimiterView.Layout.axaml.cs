/*
 * Builds the two-stage limiter page in code, with no markup. BuildLayout places an RMS stage, a
 * divider and a peak stage side by side. CreateStage binds each stage to its own sub-object, then
 * fills it with CreateMeterColumn and CreateSettingColumn. Those two helpers bind relative paths
 * such as "Threshold.Value", ".Minimum" and ".Maximum" against that stage's data context. Converters and
 * brushes are looked up by resource key, first on this control and then on the application.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FluentAvalonia.UI.Controls;

namespace SpeakerManager.Views {

    public partial class LimiterView : UserControl {

        private void BuildLayout() {
            // IsLock here resolves against the page's own data context, and the inverting
            // converter turns true into a disabled page.
            this.Bind(IsEnabledProperty, new Binding("IsLock") { Converter = InverseBooleanConverter });

            StackPanel root = new StackPanel {
                Background = AsBrush(FindStaticResource("AppMainBackColor")),
                Orientation = Orientation.Horizontal
            };
            Content = root;

            // The RMS stage is bound to the "RmsLimiter" object and is the only stage passed true,
            // so only it gets an Attack setting.
            root.Children.Add(CreateStage("RmsLimiterViewModel", SpeakerManager.Assets.Resources.RMSStage, true));

            // The divider is drawn as a fixed 4-pixel black bar and is disabled, so it takes no
            // pointer input.
            GridSplitter splitter = new GridSplitter {
                Margin = new Thickness(70, 2, 40, 2),
                IsEnabled = false,
                Width = 4,
                Background = new ImmutableSolidColorBrush(Colors.Black)
            };
            root.Children.Add(splitter);

            root.Children.Add(CreateStage("PeakLimiterViewModel", SpeakerManager.Assets.Resources.PeakStage, false));
        }

        private StackPanel CreateStage(string dataContextPath, string title, bool hasAttack) {
            StackPanel stage = new StackPanel {
                Margin = new Thickness(40, 10, 10, 10),
                Orientation = Orientation.Vertical
            };
            // Binding DataContext here rebases every later relative binding in this stage, so
            // "Threshold.Value" resolves to RmsLimiter.Threshold.Value or
            // PeakLimiter.Threshold.Value.
            stage.Bind(DataContextProperty, new Binding(dataContextPath));
            stage.Children.Add(new TextBlock { Text = title });

            StackPanel meters = new StackPanel {
                Orientation = Orientation.Horizontal,
                Height = 350,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            meters.Children.Add(CreateMeterColumn(SpeakerManager.Assets.Resources.Input, "InMeter", false));

            LimiterDiagram diagram = new LimiterDiagram {
                Margin = new Thickness(4),
                Width = 350,
                Height = 350
            };
            // This IsLock resolves against the stage object, not the page, so the stage model
            // must expose its own IsLock.
            diagram.Bind(IsEnabledProperty, new Binding("IsLock") { Converter = InverseBooleanConverter });
            // TwoWay lets a threshold set on the diagram flow back into Threshold.Value, where the
            // knob and number box also read it.
            diagram.Bind(LimiterDiagram.ThresholdProperty, new Binding("Threshold.Value") { Mode = BindingMode.TwoWay });
            // Bypass is the inverse of Enable.Value, so an enabled stage draws as not bypassed.
            diagram.Bind(LimiterDiagram.BypassProperty, new Binding("Enable.Value") { Converter = InverseBooleanConverter });
            meters.Children.Add(diagram);

            // Only the gain-reduction meter passes true, which makes it the only inverted meter.
            meters.Children.Add(CreateMeterColumn("G.R", "Meter", true));
            meters.Children.Add(CreateMeterColumn(SpeakerManager.Assets.Resources.Output, "OutMeter", false));
            stage.Children.Add(meters);

            StackPanel settings = new StackPanel {
                Margin = new Thickness(0, 10, 0, 0),
                Orientation = Orientation.Horizontal
            };
            settings.Children.Add(CreateSettingColumn(SpeakerManager.Assets.Resources.Threshold2, "Threshold"));
            if (hasAttack) {
                settings.Children.Add(CreateSettingColumn(SpeakerManager.Assets.Resources.Attack, "Attack"));
            }
            settings.Children.Add(CreateSettingColumn(SpeakerManager.Assets.Resources.Release, "Release"));
            stage.Children.Add(settings);

            return stage;
        }

        private StackPanel CreateMeterColumn(string title, string path, bool isInvert) {
            StackPanel column = new StackPanel {
                Width = 60,
                Height = 310,
                Orientation = Orientation.Vertical
            };
            column.Children.Add(new TextBlock {
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = title
            });

            TextBlock valueText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            // The readout and the meter below share the same source, for example "Input.Value", so
            // the text always matches the bar.
            valueText.Bind(TextBlock.TextProperty, new Binding(path + ".Value") { Converter = DspValueToStringConverter });
            column.Children.Add(valueText);

            SpeakerManager.Controls.Meter meter = new SpeakerManager.Controls.Meter();
            // IsInvert is only assigned when requested, so other meters keep the Meter's own
            // default.
            if (isInvert) {
                meter.IsInvert = true;
            }
            meter.Bind(RangeBase.MaximumProperty, new Binding(path + ".Maximum"));
            meter.Bind(RangeBase.MinimumProperty, new Binding(path + ".Minimum"));
            meter.Bind(RangeBase.ValueProperty, new Binding(path + ".Value"));
            // These resources may hold either a brush or a Color, and AsBrush accepts both; any
            // other value leaves the property null.
            meter.Background = AsBrush(FindStaticResource("MeterBackBrush"));
            meter.Foreground = AsBrush(FindStaticResource("MeterBrush"));
            meter.Width = 30;
            meter.Height = 265;
            column.Children.Add(meter);

            return column;
        }

        private StackPanel CreateSettingColumn(string title, string path) {
            StackPanel column = new StackPanel {
                Margin = new Thickness(95, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            column.Children.Add(new TextBlock {
                Margin = new Thickness(0, 0, 0, 10),
                Text = title,
                HorizontalAlignment = HorizontalAlignment.Center
            });

            SpeakerManager.Controls.Knob knob = new SpeakerManager.Controls.Knob();
            // Like the diagram, the knob's IsLock is read from the stage object rather than the
            // page.
            knob.Bind(IsEnabledProperty, new Binding("IsLock") { Converter = InverseBooleanConverter });
            knob.Bind(RangeBase.MaximumProperty, new Binding(path + ".Maximum"));
            knob.Bind(RangeBase.MinimumProperty, new Binding(path + ".Minimum"));
            knob.Bind(RangeBase.ValueProperty, new Binding(path + ".Value"));
            knob.Margin = new Thickness(0, 10, 0, 10);
            knob.Width = 120;
            knob.Height = 120;
            column.Children.Add(knob);

            // "F1" shows one decimal, so a Value of 3.25 displays as 3.3 (or 3.2, depending on the
            // number format's rounding). The knob and number box bind the same Value, Min and Max,
            // so both show the same setting.
            FANumberBox numberBox = new FANumberBox {
                SimpleNumberFormat = "F1",
                Margin = new Thickness(0, 10, 0, 10),
                Width = 120,
                Height = 30,
                SpinButtonPlacementMode = FANumberBoxSpinButtonPlacementMode.Compact
            };
            numberBox.Bind(FANumberBox.MaximumProperty, new Binding(path + ".Maximum"));
            numberBox.Bind(FANumberBox.MinimumProperty, new Binding(path + ".Minimum"));
            numberBox.Bind(FANumberBox.ValueProperty, new Binding(path + ".Value"));
            column.Children.Add(numberBox);

            return column;
        }

        /// <summary>
        /// Each access repeats the resource lookup, and the result is null when the key is absent
        /// or the resource is not an IValueConverter.
        /// </summary>
        private IValueConverter InverseBooleanConverter => FindStaticResource("InverseBooleanValueConverter") as IValueConverter;

        private IValueConverter DspValueToStringConverter => FindStaticResource("DSPValueToStringConverter") as IValueConverter;

        /// <summary>
        /// The control's own resource scope is searched first. If nothing is found, the lookup
        /// falls back to the application, and returns null when there is no current application.
        /// </summary>
        private object FindStaticResource(string key) {
            if (this.TryFindResource(key, out object value)) {
                return value;
            }
            return Application.Current?.FindResource(key);
        }

        /// <summary>
        /// A Color resource is wrapped in a new immutable solid brush, so a key such as
        /// AppMainBackColor works whether it holds a brush or a color.
        /// </summary>
        private static IBrush AsBrush(object resource) {
            if (resource is IBrush brush) {
                return brush;
            }
            if (resource is Color color) {
                return new ImmutableSolidColorBrush(color);
            }
            return null;
        }
    }
}
