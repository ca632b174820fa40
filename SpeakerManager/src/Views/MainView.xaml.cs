/*
 * Builds, in code, one device card: a scaling Viewbox holding a fixed-width bordered grid with a
 * header row of icon buttons and the device name, and a body row with a model badge, two meter
 * lists and a description. Every text, icon, colour and list comes from bindings, so all of them
 * resolve against whatever DataContext the returned card inherits or is given. Pointer presses on
 * the card and clicks on the header buttons all go to the view's own handlers.
 * ApplyIconButtonStyle gives the header buttons their shared look.
 */
using Avalonia.Controls;
using SpeakerManager.ViewModels;
using System;
using Avalonia.Threading;
using System.Numerics;
using Avalonia.Interactivity;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;


namespace SpeakerManager.Views;
public partial class MainView : UserControl
{
    private const string IconFontUri = "avares://SpeakerManager/Assets/#iconfont";

    /// <summary>
    /// The alpha byte is zero, so the fill draws nothing, but unlike a null background it still
    /// lets the button receive pointer hits.
    /// </summary>
    private static readonly IBrush TransparentBrush = new ImmutableSolidColorBrush(0x00FFFFFFu);

    /// <summary>
    /// Returns the Viewbox, which scales the 220-wide card to the space its parent gives it.
    /// </summary>
    private Control BuildDeviceCard()
    {
        var viewbox = new Viewbox();
        // Each card gets its own name scope, so every card can register "PART_Border" without
        // clashing with other cards.
        var nameScope = new NameScope();
        NameScope.SetNameScope(viewbox, nameScope);

        var cardBorder = new Border { Width = 220 };
        viewbox.Child = cardBorder;
        // A resource observable, unlike FindResource, re-applies the brush whenever that resource
        // changes after the card is built.
        cardBorder.Bind(Border.BackgroundProperty, cardBorder.GetResourceObservable("DeviceLinearGradientBrush"));
        // Direct plus Bubble means the handler sees presses on the border itself and presses that
        // bubble up from its children.
        cardBorder.AddHandler(PointerPressedEvent, Border_PointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        cardBorder.Name = "PART_Border";
        nameScope.Register("PART_Border", cardBorder);
        cardBorder.Margin = new Thickness(4);
        cardBorder.BorderThickness = new Thickness(0);
        cardBorder.CornerRadius = new CornerRadius(8);
        cardBorder.Padding = new Thickness(4);

        // The header row is 28 high and the body row is 64 high.
        var cardGrid = new Grid { RowDefinitions = new RowDefinitions("28,64") };
        cardBorder.Child = cardGrid;

        // Header: status button, hidden button, device name, toggle button
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("20,*,20") };
        cardGrid.Children.Add(headerGrid);

        // No column is set here, so the status button stays in column 0, the default.
        var statusButton = new Button();
        headerGrid.Children.Add(statusButton);
        statusButton.AddHandler(Button.ClickEvent, Button_Click_1, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // FindResource runs once at build time; if the key is missing, the as-cast yields null and
        // the binding passes State.IsOnline through unconverted.
        statusButton.Bind(Button.ForegroundProperty, new Binding("ConnectStatusViewModel.IsConnected")
        {
            Converter = this.FindResource("BooleanValueToForegroundConverter") as IValueConverter
        });
        statusButton.Bind(ContentControl.ContentProperty, new Binding("ConnectedStatusButtonContent"));
        ApplyIconButtonStyle(statusButton, new Thickness(5, 0, 5, 0), 20);

        // This button shares column 0 with the status button and starts hidden, so nothing shows
        // it unless other code changes IsVisible.
        var hiddenButton = new Button();
        headerGrid.Children.Add(hiddenButton);
        Grid.SetColumn(hiddenButton, 0);
        hiddenButton.Content = "\uE654";
        ApplyIconButtonStyle(hiddenButton, new Thickness(5, -4, 5, 0), 18);
        hiddenButton.IsVisible = false;

        var nameText = new TextBlock
        {
            FontSize = 15,
            Margin = new Thickness(0, -6, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        headerGrid.Children.Add(nameText);
        Grid.SetColumn(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));

        var toggleButton = new Button();
        headerGrid.Children.Add(toggleButton);
        // The inverse converter shows the toggle only while Model.IsLocked is false.
        toggleButton.Bind(Visual.IsVisibleProperty, new Binding("Model.IsLocked")
        {
            Converter = this.FindResource("InverseBooleanValueConverter") as IValueConverter
        });
        // A click both runs the bound ToggleCommand and raises this handler, so the view is told
        // about every toggle.
        toggleButton.AddHandler(Button.ClickEvent, Button_Click_1, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        toggleButton.Bind(Button.CommandProperty, new Binding("ToggleCommand"));
        Grid.SetColumn(toggleButton, 2);
        toggleButton.Bind(ContentControl.ContentProperty, new Binding("ToggleIcon"));
        toggleButton.Bind(Button.ForegroundProperty, new Binding("State.IsEnabled")
        {
            Converter = this.FindResource("BooleanValueToForegroundConverter") as IValueConverter
        });
        ApplyIconButtonStyle(toggleButton, new Thickness(5, -4, 5, 0), 20);

        // Body: model badge and meters
        var bodyGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("38,Auto") };
        cardGrid.Children.Add(bodyGrid);
        Grid.SetRow(bodyGrid, 1);

        // Unlike the card background, this brush is looked up once and will not follow later
        // resource changes.
        var modelBorder = new Border
        {
            Margin = new Thickness(4, -8, 0, 0),
            Width = 46,
            Height = 50,
            CornerRadius = new CornerRadius(8),
            Background = this.FindResource("ModelLinearGradientBrush") as IBrush
        };
        bodyGrid.Children.Add(modelBorder);

        var modelPanel = new StackPanel { Orientation = Orientation.Horizontal };
        modelBorder.Child = modelPanel;

        var modelCodeText = new TextBlock();
        modelPanel.Children.Add(modelCodeText);
        modelCodeText.Bind(TextBlock.TextProperty, new Binding("DeviceTypeViewModel.PrefixModelName"));
        modelCodeText.Margin = new Thickness(4, 0, 0, 0);
        modelCodeText.FontSize = 30;

        var modelSuffixText = new TextBlock();
        modelPanel.Children.Add(modelSuffixText);
        modelSuffixText.Bind(TextBlock.TextProperty, new Binding("DeviceTypeViewModel.SuffixModelName"));
        // The top margin of 18 drops the smaller suffix down so it sits near the baseline of the
        // 30-point code beside it.
        modelSuffixText.Margin = new Thickness(0, 18, 0, 0);
        modelSuffixText.FontSize = 16;

        var meterColumn = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        bodyGrid.Children.Add(meterColumn);
        Grid.SetColumn(meterColumn, 1);

        var meterRow = new StackPanel { Orientation = Orientation.Horizontal };
        meterColumn.Children.Add(meterRow);

        var inputMeterList = new ListBox();
        meterRow.Children.Add(inputMeterList);
        inputMeterList.Bind(StyledElement.ThemeProperty, inputMeterList.GetResourceObservable("MeterListBoxTheme"));
        inputMeterList.Margin = new Thickness(2, 0, 0, 0);
        inputMeterList.Height = 52;
        inputMeterList.Bind(ItemsControl.ItemsSourceProperty, new Binding("InputViewModelCollection"));
        inputMeterList.ItemsPanel = BuildMeterItemsPanel();
        inputMeterList.ItemTemplate = BuildMeterItemTemplate();

        // Only the input list takes the meter list theme; this one keeps the default ListBox theme
        // and uses the indicator panel and template instead.
        var outputMeterList = new ListBox
        {
            Margin = new Thickness(2, 0, 0, 0),
            Height = 52
        };
        meterRow.Children.Add(outputMeterList);
        outputMeterList.Bind(ItemsControl.ItemsSourceProperty, new Binding("OutputViewModelCollection"));
        outputMeterList.ItemsPanel = BuildIndicatorItemsPanel();
        outputMeterList.ItemTemplate = BuildIndicatorItemTemplate();

        var descriptionText = new TextBlock
        {
            FontSize = 12,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        meterColumn.Children.Add(descriptionText);
        descriptionText.Bind(TextBlock.TextProperty, new Binding("IpAddress"));

        return viewbox;
    }

    /// <summary>
    /// The size argument sets both width and height, giving a square button, while the glyph font
    /// size stays at 18 whatever size is passed.
    /// </summary>
    private void ApplyIconButtonStyle(Button button, Thickness margin, double size)
    {
        button.VerticalContentAlignment = VerticalAlignment.Center;
        button.FontFamily = new FontFamily(IconFontUri);
        button.HorizontalContentAlignment = HorizontalAlignment.Center;
        button.FontSize = 18;
        button.Margin = margin;
        button.Width = size;
        button.Height = size;
        button.Background = TransparentBrush;
        // If the theme key is not found, Theme becomes null and the button keeps its default look.
        button.Theme = this.FindResource("IconStatusButtonTheme") as ControlTheme;
    }
}
