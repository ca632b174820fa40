/*
 * Builds the horizontal item panels and item templates for the input and output channel lists in
 * code. Each template wraps a new ChannelView or OutputChannelView in an equal-width black frame,
 * routes its pointer presses to View_PointerPressed, and gives it the ChannelViewBrush background
 * when that resource exists.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;


namespace SpeakerManager.Views
{
    public partial class DeviceControlView : UserControl
    {
        private static ITemplate<Panel?> CreateInputChannelItemsPanel()
        {
            // The factory runs per use, so each list gets its own panel.
            return new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });
        }

        private static ITemplate<Panel?> CreateOutputChannelItemsPanel()
        {
            return new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });
        }

        private IDataTemplate CreateChannelItemTemplate()
        {
            // The item and scope go unused; every item gets a fresh view.
            return new FuncDataTemplate<object>((item, scope) => CreateChannelFrame(new ChannelView()));
        }

        private IDataTemplate CreateOutputChannelItemTemplate()
        {
            return new FuncDataTemplate<object>((item, scope) => CreateChannelFrame(new OutputChannelView()));
        }

        private Border CreateChannelFrame(UserControl view)
        {
            var border = new Border
            {
                Width = 128,
                BorderBrush = Brushes.Black,
                BorderThickness = new Avalonia.Thickness(1, 1, 1, 1)
            };

            // Each generated view subscribes separately.
            view.PointerPressed += View_PointerPressed;
            // 128 minus the 1-pixel left and right borders gives 126, so the view exactly fills
            // the frame.
            view.Width = 126;
            // A missing resource or a non-brush value leaves the default background.
            if (this.TryFindResource("ChannelViewBrush", out object? brush) && brush is IBrush background)
            {
                view.Background = background;
            }

            border.Child = view;
            return border;
        }
    }
}
