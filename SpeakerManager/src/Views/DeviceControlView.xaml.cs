/*
 * Builds the gain panel's visual tree in code and returns its root StackPanel. A single Border,
 * themed through a dynamic resource, holds a horizontal row of two fixed-width columns. The first
 * column is 30 wide and holds a hidden check box above a vertical meter. The second is 106 wide
 * and holds a centred gain label over a 60×60 image. The meter's range and value are bound to
 * paths under the data context's Provider, so it shows live data only once the tree sits under a
 * view whose data context supplies them.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;

using SpeakerManager.Assets;
using SpeakerManager.Controls;

namespace SpeakerManager.Views
{
    public partial class DeviceControlView : UserControl
    {
        private partial class XamlClosure_34
        {
            /// <summary>
            /// Each call builds a new, independent tree, and serviceProvider is the context in
            /// which every static resource key below is looked up.
            /// </summary>
            public static object Build_6(IServiceProvider serviceProvider)
            {
                var root = new StackPanel();

                var border = new Border
                             {
                                 Margin = new Thickness(0, 4, 4, 4)
                             };
                // Unlike the static lookups below, a dynamic resource follows later changes to
                // InputBorderTheme, such as a theme switch at run time.
                border.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("InputBorderTheme"));
                root.Children.Add(border);

                var content = new StackPanel
                              {
                                  Margin = new Thickness(6),
                                  Orientation = Orientation.Horizontal
                              };
                border.Child = content;

                var meterPanel = new StackPanel
                                 {
                                     Width = 30
                                 };
                Grid.SetColumn(meterPanel, 0);
                content.Children.Add(meterPanel);

                // Because of the as cast, a resource of another type leaves Theme null instead of
                // throwing.
                var checkBox = new CheckBox
                               {
                                   Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(4292072403)),
                                   IsVisible = false,
                                   Content = "\uE63A",
                                   Theme = FindStaticResource(serviceProvider, "FontIconCheckButton") as ControlTheme,
                                   Width = 24,
                                   Height = 24
                               };
                meterPanel.Children.Add(checkBox);

                var meter = new Meter
                            {
                                Margin = new Thickness(4, 34, 4, 10),
                                Background = FindStaticResource(serviceProvider, "DarkMeterViewBrush") as IBrush,
                                Foreground = FindStaticResource(serviceProvider, "MeterBrush") as IBrush,
                                Width = 10,
                                Height = 88
                            };
                // These paths are resolved against the inherited data context at run time, and
                // RangeBase keeps Value within Minimum and Maximum.
                meter.Bind(RangeBase.MaximumProperty, new Binding("Provider.MaxGain"));
                meter.Bind(RangeBase.MinimumProperty, new Binding("Provider.MinGain"));
                meter.Bind(RangeBase.ValueProperty, new Binding("Provider.Gain"));
                meterPanel.Children.Add(meter);

                var gainPanel = new StackPanel
                                {
                                    Width = 106
                                };
                Grid.SetColumn(gainPanel, 1);
                content.Children.Add(gainPanel);

                // Resources.Gain is read once at build time, so the label keeps that text even if
                // the resource value changes later.
                var gainLabel = new TextBlock
                                {
                                    Margin = new Thickness(0, -8, 0, 0),
                                    TextAlignment = TextAlignment.Center,
                                    Text = Assets.Resources.Gain,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    HorizontalAlignment = HorizontalAlignment.Center
                                };
                gainPanel.Children.Add(gainLabel);

                // Each call opens the packaged asset and decodes a new Bitmap from it.
                var gainImage = new Image
                                {
                                    Margin = new Thickness(0, 20, 0, 0),
                                    Width = 60,
                                    Height = 60,
                                    Source = new Bitmap(
                                        AssetLoader.Open(new Uri("avares://SpeakerManager/Assets/Images/gain.png")))
                                };
                gainPanel.Children.Add(gainImage);

                return root;
            }

            /// <summary>
            /// Resolves key once, the way a StaticResource markup reference would, against the
            /// given service provider.
            /// </summary>
            private static object FindStaticResource(IServiceProvider serviceProvider, object key)
            {
                return new StaticResourceExtension(key).ProvideValue(serviceProvider);
            }
        }
    }
}
