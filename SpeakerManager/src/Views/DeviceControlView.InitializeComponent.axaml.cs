/*
 * Builds the device control view's whole visual tree in code. A home panel shows bound input and
 * output channel lists and device details, and a hidden detail panel holds the input and output
 * tab controls plus navigation buttons. Named controls are registered in one NameScope that is
 * attached and completed at the end. Brushes and themes come from resources looked up on this
 * control first, then application-wide. Everything else binds to paths on the inherited
 * DataContext.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using FluentAvalonia.UI.Windowing;
using HarfBuzzSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SpeakerManager.ViewModels;
using System;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using AppResources = SpeakerManager.Assets.Resources;
namespace SpeakerManager.Views;

public partial class DeviceControlView : UserControl
{
    /// <summary>
    /// Complete() closes the scope to new names, so every Register call must come before the final
    /// SetNameScope and Complete.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        // Context menu with copy and paste commands
        var commandBarFlyout = new FACommandBarFlyout
        {
            Placement = PlacementMode.Pointer
        };

        var copyButton = new FACommandBarButton { Name = "CopyButton" };
        nameScope.Register("CopyButton", copyButton);
        copyButton.Click += CopyCommandBarButton_Click;
        SetResource(copyButton, TemplatedControl.BackgroundProperty, "AppMainColor");
        copyButton.IconSource = new FASymbolIconSource { Symbol = FASymbol.Copy };
        copyButton.Label = AppResources.Copy;
        commandBarFlyout.SecondaryCommands.Add(copyButton);

        var pasteButton = new FACommandBarButton { Name = "PasteButton" };
        nameScope.Register("PasteButton", pasteButton);
        pasteButton.Click += PasteCommandBarButton_Click;
        SetResource(pasteButton, TemplatedControl.BackgroundProperty, "AppMainColor");
        pasteButton.IconSource = new FASymbolIconSource { Symbol = FASymbol.Paste };
        pasteButton.Label = AppResources.Paste;
        commandBarFlyout.SecondaryCommands.Add(pasteButton);

        Resources.Add(CommandBarFlyoutKey, commandBarFlyout);

        var rootGrid = new Grid();
        Content = rootGrid;

        // Home panel
        var homePanel = new Grid { Name = "homePanel", IsVisible = true };
        nameScope.Register("homePanel", homePanel);
        homePanel.RowDefinitions = new RowDefinitions("476,348");
        rootGrid.Children.Add(homePanel);

        var canvas = new Canvas { IsVisible = true, Name = "canvas" };
        nameScope.Register("canvas", canvas);
        SetResource(canvas, Panel.BackgroundProperty, "MainViewBackColor");
        homePanel.Children.Add(canvas);

        var deviceStatusView = new DeviceStatusView();
        SetResource(deviceStatusView, TemplatedControl.BackgroundProperty, "AppMainBackColor");
        deviceStatusView.Name = "deviceStatusView";
        nameScope.Register("deviceStatusView", deviceStatusView);
        deviceStatusView.IsVisible = false;
        homePanel.Children.Add(deviceStatusView);

        var channelGrid = new Grid
        {
            Width = 1580,
            ColumnDefinitions = new ColumnDefinitions("*,2*")
        };
        SetResource(channelGrid, Panel.BackgroundProperty, "MainViewBackColor");
        channelGrid.Margin = new Thickness(0);
        Grid.SetRow(channelGrid, 1);
        homePanel.Children.Add(channelGrid);

        // Input channels
        var inputBorder = new Border();
        Grid.SetColumn(inputBorder, 0);
        SetResource(inputBorder, Border.BackgroundProperty, "AppMainBackColor");
        SetResource(inputBorder, Border.BorderBrushProperty, "AppMainBackColor");
        inputBorder.BorderThickness = new Thickness(2);
        channelGrid.Children.Add(inputBorder);

        var inputList = new ListBox { HorizontalAlignment = HorizontalAlignment.Left };
        inputList.Theme = FindStaticResource("ChannelViewListBoxTheme") as ControlTheme;
        inputList.Padding = new Thickness(0);
        inputList.Bind(ItemsControl.ItemsSourceProperty, new Binding("InputViewModelCollection"));
        inputList.ItemsPanel = CreateInputChannelItemsPanel();
        inputList.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateInputChannelItem());
        inputBorder.Child = inputList;

        // Device information
        var infoBorder = new Border { IsVisible = false };
        Grid.SetColumn(infoBorder, 1);
        SetResource(infoBorder, Border.BackgroundProperty, "AppMainBackColor");
        SetResource(infoBorder, Border.BorderBrushProperty, "AppMainBackColor");
        infoBorder.BorderThickness = new Thickness(2);
        channelGrid.Children.Add(infoBorder);

        var infoGrid = new Grid();
        Grid.SetColumn(infoGrid, 1);
        infoGrid.RowDefinitions = new RowDefinitions("24,Auto,47,30");
        infoGrid.Width = 144;
        infoGrid.Margin = new Thickness(0, 1, 0, 0);
        infoBorder.Child = infoGrid;

        var presetTitle = new TextBox
        {
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Height = 24,
            Width = 144
        };
        presetTitle.Theme = FindStaticResource("FlatTextBox") as ControlTheme;
        SetResource(presetTitle, TemplatedControl.BackgroundProperty, "ChannelViewBrush");
        presetTitle.Text = AppResources.Preset;
        presetTitle.IsReadOnly = true;
        infoGrid.Children.Add(presetTitle);

        var presetGrid = new Grid
        {
            Width = 144,
            Height = 237,
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetRow(presetGrid, 1);
        SetResource(presetGrid, Panel.BackgroundProperty, "MeterViewBrush");
        infoGrid.Children.Add(presetGrid);

        var presetItem = CreateNavigationItem("\uE62C", AppResources.Preset, Button_Click_1,
            new Thickness(12, 18, 0, 0), new Thickness(-12, 0, 4, 0));
        presetItem.HorizontalAlignment = HorizontalAlignment.Center;
        presetGrid.Children.Add(presetItem);

        var presetNamePanel = new StackPanel
        {
            Orientation = Orientation.Vertical,
            HorizontalAlignment = HorizontalAlignment.Center,
            Height = 80,
            Margin = new Thickness(0, 20, 0, 0)
        };
        Grid.SetRow(presetNamePanel, 1);
        presetNamePanel.Children.Add(new TextBlock
        {
            Margin = new Thickness(2, 0, 0, 4),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Text = AppResources.PresetColon
        });
        presetGrid.Children.Add(presetNamePanel);

        var ipPanel = new StackPanel
        {
            Height = 47,
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        };
        SetResource(ipPanel, Panel.BackgroundProperty, "ChannelViewBrush");
        Grid.SetRow(ipPanel, 2);
        infoGrid.Children.Add(ipPanel);

        ipPanel.Children.Add(new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0),
            Text = "IP:"
        });

        var ipText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 0, 0, 0)
        };
        ipText.Bind(TextBlock.TextProperty, new Binding("IpAddress"));
        ipPanel.Children.Add(ipText);

        var statusPanel = new StackPanel
        {
            Height = 30,
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        };
        SetResource(statusPanel, Panel.BackgroundProperty, "ChannelViewBrush");
        Grid.SetRow(statusPanel, 3);
        infoGrid.Children.Add(statusPanel);

        statusPanel.Children.Add(new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0),
            Text = AppResources.ConnectStatus
        });

        var connectedText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        connectedText.Bind(IsVisibleProperty, new Binding("ConnectStatusViewModel.IsConnected"));
        connectedText.Margin = new Thickness(4, 0, 0, 0);
        connectedText.Text = AppResources.Connected;
        statusPanel.Children.Add(connectedText);

        var unconnectedText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        unconnectedText.Bind(IsVisibleProperty, new Binding("ConnectStatusViewModel.IsConnected")
        {
            Converter = FindStaticResource("InverseBooleanValueConverter") as IValueConverter
        });
        unconnectedText.Margin = new Thickness(4, 0, 0, 0);
        unconnectedText.Text = AppResources.Unconnected;
        statusPanel.Children.Add(unconnectedText);

        // Output channels
        var outputBorder = new Border();
        Grid.SetColumn(outputBorder, 2);
        SetResource(outputBorder, Border.BackgroundProperty, "AppMainBackColor");
        SetResource(outputBorder, Border.BorderBrushProperty, "AppMainBackColor");
        outputBorder.BorderThickness = new Thickness(2);
        channelGrid.Children.Add(outputBorder);

        var outputList = new ListBox { HorizontalAlignment = HorizontalAlignment.Right };
        outputList.Theme = FindStaticResource("ChannelViewListBoxTheme") as ControlTheme;
        Grid.SetColumn(outputList, 2);
        outputList.Bind(ItemsControl.ItemsSourceProperty, new Binding("OutputViewModelCollection"));
        outputList.ItemsPanel = CreateOutputChannelItemsPanel();
        outputList.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateOutputChannelItem());
        outputBorder.Child = outputList;

        // Detail panel
        var detailPanel = new Grid { Name = "detailPanel" };
        nameScope.Register("detailPanel", detailPanel);
        detailPanel.IsVisible = false;
        detailPanel.RowDefinitions.Add(new RowDefinition(182, GridUnitType.Pixel));
        detailPanel.RowDefinitions.Add(new RowDefinition(642, GridUnitType.Pixel));
        detailPanel.ColumnDefinitions.Add(new ColumnDefinition());
        detailPanel.ColumnDefinitions.Add(new ColumnDefinition(300, GridUnitType.Pixel));
        rootGrid.Children.Add(detailPanel);

        // Input tabs
        var inputTabControl = new TabControl { Name = "inputTabControl" };
        nameScope.Register("inputTabControl", inputTabControl);
        inputTabControl.SelectionChanged += TabControl_SelectionChanged;
        inputTabControl.Margin = new Thickness(0);
        Grid.SetColumnSpan(inputTabControl, 2);
        Grid.SetRowSpan(inputTabControl, 2);
        inputTabControl.VerticalAlignment = VerticalAlignment.Top;
        Grid.SetRow(inputTabControl, 0);
        inputTabControl.Height = 824;
        detailPanel.Children.Add(inputTabControl);

        var expanderView = new ExpanderView();
        expanderView.PointerPressed += View_PointerPressed;
        expanderView.Bind(DataContextProperty, new Binding("CurrentInputViewModel.ExpanderViewModel"));
        var expanderTab = CreateTab("Expander",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateExpanderTabHeader()),
            CreateTabBorder(expanderView, true));
        expanderTab.Bind(IsVisibleProperty, new Binding("DeviceTypeViewModel.IsHaveInputExpander"));
        inputTabControl.Items.Add(expanderTab);

        inputTabControl.Items.Add(CreateTab("Gain",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateGainTabHeader()),
            CreateTabBorder(new GainView(), true)));

        var inputDelayPanel = CreateDelayPanel("InputViewModelCollection",
            new FuncDataTemplate<InputViewModel>((_, _) => CreateInputDelayItem()));
        inputTabControl.Items.Add(CreateTab("Delay",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateDelayTabHeader()),
            CreateTabBorder(inputDelayPanel, true)));

        var geqView = new GEQView();
        geqView.PointerPressed += View_PointerPressed;
        geqView.Bind(DataContextProperty, new Binding("CurrentInputViewModel.GeqViewModel"));
        inputTabControl.Items.Add(CreateTab("GEQ",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateGeqTabHeader()),
            CreateTabBorder(geqView, false)));

        var inputPeqView = new PEQView();
        inputPeqView.PointerPressed += View_PointerPressed;
        inputPeqView.Bind(DataContextProperty, new Binding("CurrentInputViewModel.PeqViewModel"));
        var inputPeqTab = CreateTab("PEQ",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreatePeqTabHeader()),
            CreateTabBorder(inputPeqView, false));
        inputPeqTab.Bind(IsVisibleProperty, new Binding("DeviceTypeViewModel.IsHaveInputPEQ"));
        inputTabControl.Items.Add(inputPeqTab);

        var deqView = new DEQView();
        deqView.PointerPressed += View_PointerPressed;
        deqView.Bind(DataContextProperty, new Binding("CurrentInputViewModel.DeqViewModel"));
        var deqTab = CreateTab("DEQ",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateDeqTabHeader()),
            CreateTabBorder(deqView, false));
        deqTab.Bind(IsVisibleProperty, new Binding("DeviceTypeViewModel.IsHaveInputDEQ"));
        inputTabControl.Items.Add(deqTab);

        var compressView = new CompressView();
        compressView.PointerPressed += View_PointerPressed;
        compressView.Bind(DataContextProperty, new Binding("CurrentInputViewModel.CompressViewModel"));
        var compressTab = CreateTab("Compress",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateCompressTabHeader()),
            CreateTabBorder(compressView, true));
        compressTab.Bind(IsVisibleProperty, new Binding("DeviceTypeViewModel.IsHaveInputCompressor"));
        inputTabControl.Items.Add(compressTab);

        // Mixer
        var mixerPanel = new StackPanel { Orientation = Orientation.Horizontal };

        var mixerListsPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 700
        };
        mixerPanel.Children.Add(mixerListsPanel);

        var mixerLabelList = new ListBox
        {
            Margin = new Thickness(54, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        mixerLabelList.Bind(ItemsControl.ItemsSourceProperty, new Binding("MixerViewModel.CurrentInputMixerViewModel.MixerModelCollection"));
        mixerLabelList.ItemsPanel = new FuncTemplate<Panel>(CreateMixerLabelItemsPanel);
        mixerLabelList.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateMixerLabelItem());
        mixerListsPanel.Children.Add(mixerLabelList);

        var mixerListBox = new ListBox { Name = "mixerListBox" };
        nameScope.Register("mixerListBox", mixerListBox);
        mixerListBox.Theme = FindStaticResource("MixerListBoxTheme") as ControlTheme;
        mixerListBox.HorizontalAlignment = HorizontalAlignment.Center;
        mixerListBox.Bind(ListBox.SelectedItemProperty, new Binding("MixerViewModel.CurrentInputMixerViewModel"));
        mixerListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("MixerViewModel.InputMixerViewModelCollection"));
        mixerListBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateMixerOutputItem());
        mixerListsPanel.Children.Add(mixerListBox);

        mixerPanel.Children.Add(new GridSplitter
        {
            IsEnabled = false,
            Background = Brushes.Black,
            Width = 4,
            Margin = new Thickness(10, 2, 30, 2)
        });

        var mixerLevelPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        mixerPanel.Children.Add(mixerLevelPanel);

        var mixerOutputTitle = new TextBlock { Margin = new Thickness(2, 0, 0, 8) };
        mixerOutputTitle.Bind(TextBlock.TextProperty, new Binding("MixerViewModel.CurrentInputMixerViewModel.Index")
        {
            Converter = FindStaticResource("IndexToStringConverter") as IValueConverter,
            ConverterParameter = "3"
        });
        mixerLevelPanel.Children.Add(mixerOutputTitle);

        var mixerLevelList = new ListBox { HorizontalAlignment = HorizontalAlignment.Center };
        mixerLevelList.Bind(ItemsControl.ItemsSourceProperty, new Binding("MixerViewModel.CurrentInputMixerViewModel.MixerModelCollection"));
        mixerLevelList.ItemsPanel = new FuncTemplate<Panel>(CreateMixerLevelItemsPanel);
        mixerLevelList.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateMixerLevelItem());
        mixerLevelPanel.Children.Add(mixerLevelList);

        inputTabControl.Items.Add(CreateTab("Mixer",
            new FuncDataTemplate<object>((_, _) => CreateMixerTabHeader()),
            CreateTabBorder(mixerPanel, true)));

        var presetView = new PresetView();
        presetView.Bind(DataContextProperty, new Binding("PresetViewModel"));
        inputTabControl.Items.Add(CreateTab("Preset",
            new FuncDataTemplate<object>((_, _) => CreatePresetTabHeader()),
            CreateTabBorder(presetView, true)));

        var lockView = new LockView();
        lockView.Bind(DataContextProperty, new Binding("LockViewModel"));
        inputTabControl.Items.Add(CreateTab("Lock",
            new FuncDataTemplate<object>((_, _) => CreateLockTabHeader()),
            CreateTabBorder(lockView, true)));

        var settingView = new SettingView();
        settingView.Bind(DataContextProperty, new Binding("SettingViewModel"));
        inputTabControl.Items.Add(CreateTab("Setting",
            new FuncDataTemplate<object>((_, _) => CreateSettingTabHeader()),
            CreateTabBorder(settingView, false)));

        // Output tabs
        var outputTabControl = new TabControl { Name = "outputTabControl" };
        nameScope.Register("outputTabControl", outputTabControl);
        outputTabControl.SelectionChanged += TabControl_SelectionChanged;
        outputTabControl.IsVisible = false;
        Grid.SetColumnSpan(outputTabControl, 2);
        Grid.SetRowSpan(outputTabControl, 2);
        outputTabControl.VerticalAlignment = VerticalAlignment.Top;
        Grid.SetRow(outputTabControl, 0);
        outputTabControl.Height = 824;
        detailPanel.Children.Add(outputTabControl);

        var outputDelayPanel = CreateDelayPanel("OutputViewModelCollection",
            new FuncDataTemplate<OutputViewModel>((_, _) => CreateOutputDelayItem()));
        outputTabControl.Items.Add(CreateTab("Delay",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateOutputDelayTabHeader()),
            CreateTabBorder(outputDelayPanel, true)));

        var xOverView = new XOverView();
        xOverView.PointerPressed += View_PointerPressed;
        outputTabControl.Items.Add(CreateTab("XOver",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateXOverTabHeader()),
            CreateTabBorder(xOverView, false)));

        var outputPeqView = new PEQView();
        outputPeqView.PointerPressed += View_PointerPressed;
        outputPeqView.Bind(DataContextProperty, new Binding("CurrentOutputViewModel.PeqViewModel"));
        outputTabControl.Items.Add(CreateTab("PEQ",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateOutputPeqTabHeader()),
            CreateTabBorder(outputPeqView, false)));

        outputTabControl.Items.Add(CreateTab("Gain",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateOutputGainTabHeader()),
            CreateTabBorder(new OutputGainView(), true)));

        var limiterView = new LimiterView { Margin = new Thickness(0, 4, 0, 4) };
        limiterView.PointerPressed += View_PointerPressed;
        limiterView.Bind(DataContextProperty, new Binding("CurrentOutputViewModel.LimiterViewModel"));
        var limiterTab = CreateTab("Limiter",
            new FuncDataTemplate<DeviceViewModel>((_, _) => CreateLimiterTabHeader()),
            CreateTabBorder(limiterView, true));
        limiterTab.Bind(IsVisibleProperty, new Binding("DeviceTypeViewModel.IsHaveOutputLimiter"));
        outputTabControl.Items.Add(limiterTab);

        // Navigation
        var navigationPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Top };
        SetResource(navigationPanel, Panel.BackgroundProperty, "AppMainColor");
        Grid.SetColumn(navigationPanel, 1);
        navigationPanel.Margin = new Thickness(0, -6, 0, 0);
        navigationPanel.Width = 300;
        navigationPanel.Height = 160;
        detailPanel.Children.Add(navigationPanel);

        var firstRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        navigationPanel.Children.Add(firstRow);

        var homeItem = CreateNavigationItem("\uE6D1", AppResources.Home, Button_Click_4,
            new Thickness(12, 12, 0, 0), new Thickness(-12, 3, 4, 0));
        homeItem.HorizontalAlignment = HorizontalAlignment.Center;
        firstRow.Children.Add(homeItem);

        firstRow.Children.Add(CreateNavigationItem("\uE864", AppResources.Setting, Button_Click_3,
            new Thickness(42, 12, 0, 0), new Thickness(-12, 3, 4, 0)));

        var secondRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        navigationPanel.Children.Add(secondRow);

        var securityItem = CreateNavigationItem("\uE640", AppResources.Security, Button_Click_2,
            new Thickness(12, 0, 0, 0), new Thickness(-12, 3, 4, 0));
        securityItem.HorizontalAlignment = HorizontalAlignment.Right;
        secondRow.Children.Add(securityItem);

        secondRow.Children.Add(CreateNavigationItem("\uE62C", AppResources.Preset, Button_Click_1,
            new Thickness(42, 0, 0, 0), new Thickness(-12, 3, 4, 0)));

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Tag stores a plain string key for the tab, and the header template builds the header
    /// controls only when the header is shown.
    /// </summary>
    private static TabItem CreateTab(string tag, IDataTemplate headerTemplate, Control content)
    {
        return new TabItem
        {
            Tag = tag,
            HeaderTemplate = headerTemplate,
            Content = content
        };
    }

    private Border CreateTabBorder(Control child, bool useTabTheme)
    {
        var border = new Border();
        // Views passing false, such as GEQ, PEQ, DEQ, XOver and Setting, keep the border's default
        // theme.
        if (useTabTheme)
        {
            border.Theme = FindStaticResource("TabBorderTheme") as ControlTheme;
        }
        border.Child = child;
        return border;
    }

    /// <summary>
    /// itemsPath is a binding path such as "Inputs" or "Outputs". The unit headings are placed only
    /// by fixed left margins of 840, then 70 and 80.
    /// </summary>
    private static StackPanel CreateDelayPanel(string itemsPath, IDataTemplate itemTemplate)
    {
        var panel = new StackPanel();

        var unitRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 20, 0, 0),
            Height = 26
        };
        unitRow.Children.Add(new TextBlock { Margin = new Thickness(840, 0, 0, 0), Text = AppResources.Milliseconds });
        unitRow.Children.Add(new TextBlock { Margin = new Thickness(70, 0, 0, 0), Text = AppResources.Meters });
        unitRow.Children.Add(new TextBlock { Margin = new Thickness(80, 0, 0, 0), Text = AppResources.Feets });
        panel.Children.Add(unitRow);

        var list = new ListBox { HorizontalAlignment = HorizontalAlignment.Center };
        list.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        list.ItemTemplate = itemTemplate;
        panel.Children.Add(list);

        return panel;
    }

    private static StackPanel CreateNavigationItem(string glyph, string text, EventHandler<RoutedEventArgs> click, Thickness margin, Thickness labelMargin)
    {
        var item = new StackPanel
        {
            Width = 60,
            Height = 80,
            Margin = margin
        };

        var button = new Button
        {
            FontSize = 30,
            FontFamily = new FontFamily("avares://SpeakerManager/Assets/#iconfont"),
            Content = glyph
        };
        button.Click += click;
        item.Children.Add(button);

        item.Children.Add(new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = labelMargin,
            Text = text
        });

        return item;
    }

    private void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        target.SetValue(property, FindStaticResource(key));
    }

#if KEPT_OUT_OF_BUILD // one FindStaticResource is built: the static one in RoomEqRoomGeqView, which static builders can call
    /// <summary>
    /// Returns null when neither this control nor the application defines the key, and callers then
    /// set or cast a null value.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (this.TryFindResource(key, out var value))
        {
            return value;
        }
        return Application.Current?.FindResource(key);
    }
#endif
}
