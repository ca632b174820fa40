/*
 * Builds one fixed-size clickable tile for a device entry in an items list. Clicking runs the
 * command from the enclosing ItemsControl's data context, with the tile's item passed as the
 * parameter. The border thickness and colour follow the item's IsCurrentDevice flag through
 * converters taken from the window's resources. Inside, a two-row grid shows an image from the
 * app's assets above a centred title.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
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

namespace MineDor.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each call returns a new control tree, so every tile gets its own bitmap and styles.
        /// Resources are looked up from this window and must be reachable from it when this runs.
        /// </summary>
        private Control BuildDeviceTile()
        {
            var root = new Grid
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(10)
            };

            var button = new Button
            {
                CornerRadius = new CornerRadius(6),
                Height = 200,
                Width = 200,
                Padding = new Thickness(0)
            };
            root.Children.Add(button);

            // An empty Binding binds to the DataContext itself, so the command receives the item
            // this tile represents.
            button.Bind(Button.CommandParameterProperty, new Binding());
            // FindAncestor walks up from the button to the nearest ItemsControl, so the command is
            // read from the list's data context rather than from the item.
            button.Bind(Button.CommandProperty, new Binding("DataContext.ConnectToDeviceCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            button.Bind(TemplatedControl.BorderThicknessProperty, new Binding("IsCurrentDevice")
            {
                Converter = (IValueConverter)this.FindResource("BoolToThicknessConverter")
            });
            button.Bind(TemplatedControl.BorderBrushProperty, new Binding("IsCurrentDevice")
            {
                Converter = (IValueConverter)this.FindResource("BoolToBrushConverter")
            });
            // A dynamic resource keeps the background following later changes to that resource.
            button.Bind(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("PanelBackgroundColor"));

            // The selector reaches into the button's template and recolours its ContentPresenter
            // while the pointer is over it, rather than the button's own Background.
            var pointerOverStyle = new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>());
            pointerOverStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFF282828)));
            button.Styles.Add(pointerOverStyle);

            // This is added after the hover style, so it wins while both match during a press.
            var pressedStyle = new Style(x => x.OfType<Button>().Class(":pressed").Template().OfType<ContentPresenter>());
            pressedStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFF303030)));
            button.Styles.Add(pressedStyle);

            var border = new Border
            {
                Padding = new Thickness(10),
                Height = 200
            };
            button.Content = border;

            // With a 200 px border and 10 px padding on each side, 180 px remain: 144 go to the
            // image and 36 to the title.
            var contentGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("0.8*,0.2*")
            };
            border.Child = contentGrid;

            // The stream is disposed when the method returns, after the Bitmap has been built from
            // it.
            using var heroStream = AssetLoader.Open(new Uri("avares://MineDor/Assets/Images/Hero/promedia_lumina_hero.png"));
            var heroImage = new Image
            {
                Source = new Bitmap(heroStream)
            };
            contentGrid.Children.Add(heroImage);

            var titleGrid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            // The title goes into row 1, and the image stays in the default row 0.
            Grid.SetRow(titleGrid, 1);
            contentGrid.Children.Add(titleGrid);

            var title = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Text = "ProMedia Lumina",
                FontSize = 20,
                Theme = this.FindResource("TitleTextBlockStyle") as ControlTheme
            };
            titleGrid.Children.Add(title);

            return root;
        }
    }
}
