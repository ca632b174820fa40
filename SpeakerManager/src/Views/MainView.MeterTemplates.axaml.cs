/*
 * Loads the main view's markup and builds, in code, the layout for the channel meter list. One
 * helper makes a horizontal panel that holds the items, and another makes the per-item template.
 * The template binds each item's Index through a converter resource to a label, and its Level
 * bounds and value to a Meter, so every item must expose Index and Level.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using SpeakerManager.Controls;

namespace SpeakerManager.Views;

public partial class MainView : UserControl
{
#if KEPT_OUT_OF_BUILD // the constructor in MainView.axaml.cs is built
    public MainView()
    {
        AvaloniaXamlLoader.Load(this);
    }
#endif

    // Items panel that lays the channel meters out side by side.
    private static ITemplate<Panel?> CreateMeterItemsPanel() =>
        new FuncTemplate<Panel?>(() =>
        {
            var panel = new StackPanel();
            // Template priority lets a style or local value on the panel override this
            // orientation.
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        });

    // Item template: a small index label above a narrow level meter.
    private IDataTemplate CreateMeterItemTemplate(string? indexConverterParameter) =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var panel = new StackPanel { Orientation = Orientation.Vertical };

            var label = new TextBlock { FontSize = 8d };
            panel.Children.Add(label);
            // The paths resolve against each item's data context, and the `as` cast gives a null
            // converter if the resource isn't found.
            label.Bind(TextBlock.TextProperty, new Binding("ChannelIndex")
            {
                Converter = this.FindResource("IndexToStringConverter") as IValueConverter,
                ConverterParameter = indexConverterParameter,
            });

            var meter = new Meter();
            panel.Children.Add(meter);
            meter.Background = this.FindResource("LightMeterBackBrush") as IBrush;
            meter.Foreground = this.FindResource("MeterBrush") as IBrush;
            meter.Bind(RangeBase.MaximumProperty, new Binding("Meter.Maximum"));
            meter.Bind(RangeBase.MinimumProperty, new Binding("Meter.Minimum"));
            meter.Bind(RangeBase.ValueProperty, new Binding("Meter.Value"));
            // The fixed size keeps every meter narrow and equal, so many channels fit in one row.
            meter.Width = 3d;
            meter.Height = 36d;

            return panel;
        });
}
