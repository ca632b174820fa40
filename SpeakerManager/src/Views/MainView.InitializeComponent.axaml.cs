/*
 * Builds the whole main screen in code: a 40-pixel menu row above a body that holds a device and
 * group side panel, a 2-pixel column splitter, and a device area with a toolbar, a control view,
 * two hidden group views and a link strip. InitializeComponent calls the Create helpers in order.
 * Each helper registers its named controls in one shared NameScope through Named and also stores
 * them in fields for the rest of the class. Data flows in through bindings on the inherited data
 * context (DeviceViewModelCollection, GroupViewModelCollection, CurrentDeviceViewModel and the
 * commands), while clicks go to handler methods of this partial class. Colors and themes are read once through FindStaticResource, so those
 * resources must be findable from this control or the application while the tree is being built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using Newtonsoft.Json;
using System.Windows.Input;
using Strings = SpeakerManager.Assets.Resources;

namespace SpeakerManager.Views
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// These fields are filled by the Create helpers during InitializeComponent and are null
        /// before it runs.
        /// </summary>
        private FACommandBarButton ResetButton;
        private FACommandBarButton CopyButton;
        private FACommandBarButton PasteButton;
        private MenuItem addMenuItem;
        private ListBox DeviceListBox;
        private GridSplitter deviceGridSplitter;
        private StackPanel groupStackPanel;
        private ListBox groupListBox;
        private ComboBox presetComboBox;
        private DeviceControlView deviceControlView;
        private InputGroupView inputGroupView;
        private OutputGroupView outputGroupView;

        /// <summary>
        /// The root grid has a fixed 40-pixel menu row and a star row for the body. The body's
        /// columns are 220, 2 and 1580 pixels, and the 2-pixel column holds the splitter that
        /// resizes the columns on either side of it. The two flyouts go into Resources under their
        /// keys so they can be found by resource lookup. The name scope is attached and completed
        /// only at the end, because every Named call in the helpers registers into it first.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            SetStaticResource(this, TemplatedControl.BackgroundProperty, "MainViewBackColor");
            Resources.Add("DeviceCommandBarFlyout", CreateDeviceCommandBarFlyout(nameScope));
            Resources.Add("DefaultCommandBarFlyout", CreateDefaultCommandBarFlyout(nameScope));

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition(40, GridUnitType.Pixel));
            rootGrid.RowDefinitions.Add(new RowDefinition());
            rootGrid.Children.Add(CreateMenu(nameScope));

            var bodyGrid = new Grid();
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition(220, GridUnitType.Pixel));
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition(2, GridUnitType.Pixel));
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition(1580, GridUnitType.Pixel));
            bodyGrid.Children.Add(CreateDevicePanel(nameScope));

            var columnSplitter = new GridSplitter
            {
                Width = 2,
                ResizeDirection = GridResizeDirection.Columns,
            };
            Grid.SetColumn(columnSplitter, 1);
            SetStaticResource(columnSplitter, TemplatedControl.BackgroundProperty, "MainViewBackColor");
            bodyGrid.Children.Add(columnSplitter);

            bodyGrid.Children.Add(CreateDeviceArea(nameScope));
            rootGrid.Children.Add(bodyGrid);

            Content = rootGrid;

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Flyout for device actions. Placement Pointer opens it at the mouse position instead of
        /// beside a target control. Only the Reset button is kept in a field and registered by
        /// name; the load, save and delete buttons are reachable only through their Click handlers.
        /// </summary>
        private FACommandBarFlyout CreateDeviceCommandBarFlyout(INameScope nameScope)
        {
            var flyout = new FACommandBarFlyout { Placement = PlacementMode.Pointer };

            var loadPresetButton = CreateFlyoutButton(Strings.LoadPreset);
            loadPresetButton.Click += LoadPresetCommandBar_Click;
            flyout.SecondaryCommands.Add(loadPresetButton);

            var savePresetButton = CreateFlyoutButton(Strings.SavePreset);
            savePresetButton.Click += SavePresetCommandBar_Click;
            flyout.SecondaryCommands.Add(savePresetButton);

            // Named returns the same element it was given, so the button is assigned to the field,
            // named and registered in one expression.
            ResetButton = Named(CreateFlyoutButton(Strings.Reset), "ResetButton", nameScope);
            ResetButton.Click += PresetResetCommandBar_Click;
            flyout.SecondaryCommands.Add(ResetButton);

            var deleteButton = CreateFlyoutButton(Strings.Delete);
            deleteButton.Click += DeleteCommandBar_Click;
            flyout.SecondaryCommands.Add(deleteButton);

            return flyout;
        }

        /// <summary>
        /// Flyout for copy and paste. Unlike the buttons made by CreateFlyoutButton, these get
        /// symbol icons and keep the default theme. Both are kept in fields and registered by name.
        /// </summary>
        private FACommandBarFlyout CreateDefaultCommandBarFlyout(INameScope nameScope)
        {
            var flyout = new FACommandBarFlyout { Placement = PlacementMode.Pointer };

            CopyButton = Named(new FACommandBarButton(), "CopyButton", nameScope);
            CopyButton.Click += CopyCommandBarButton_Click;
            SetStaticResource(CopyButton, TemplatedControl.BackgroundProperty, "AppMainColor");
            CopyButton.IconSource = new FASymbolIconSource { Symbol = FASymbol.Copy };
            CopyButton.Label = Strings.Copy;
            flyout.SecondaryCommands.Add(CopyButton);

            PasteButton = Named(new FACommandBarButton(), "PasteButton", nameScope);
            PasteButton.Click += PasteCommandBarButton_Click;
            SetStaticResource(PasteButton, TemplatedControl.BackgroundProperty, "AppMainColor");
            PasteButton.IconSource = new FASymbolIconSource { Symbol = FASymbol.Paste };
            PasteButton.Label = Strings.Paste;
            flyout.SecondaryCommands.Add(PasteButton);

            return flyout;
        }

        /// <summary>
        /// The theme is bound with DynamicResourceExtension, so it follows later changes to the
        /// CommandBarFlyoutButtonStyle resource. The background is a one-time lookup through
        /// SetStaticResource and stays fixed once set.
        /// </summary>
        private FACommandBarButton CreateFlyoutButton(string label)
        {
            var button = new FACommandBarButton();
            button.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("CommandBarFlyoutButtonStyle"));
            SetStaticResource(button, TemplatedControl.BackgroundProperty, "AppMainColor");
            button.Label = label;
            return button;
        }

        /// <summary>
        /// Items appear in the order they are added. File, Edit and Language items run commands
        /// bound by name on the data context, while Tools, Group and Help items call Click handlers
        /// in this class. The USB, New and Test items and the Group and Language menus are built
        /// with IsVisible false but keep their bindings and handlers.
        /// </summary>
        private Menu CreateMenu(INameScope nameScope)
        {
            var menu = new Menu();
            SetStaticResource(menu, TemplatedControl.BackgroundProperty, "AppMainColor");

            // File
            var fileMenuItem = new MenuItem { Header = Strings.File };

            // Kept in a field and registered by name; no command, handler or child items are
            // attached to it here.
            addMenuItem = Named(new MenuItem { Header = Strings.Add }, "addMenuItem", nameScope);
            fileMenuItem.Items.Add(addMenuItem);

            var usbMenuItem = new MenuItem { IsVisible = false, Header = "USB" };
            usbMenuItem.Bind(MenuItem.CommandProperty, new Binding("USBConnectCommand"));
            fileMenuItem.Items.Add(usbMenuItem);

            var connectMenuItem = new MenuItem { Header = Strings.Connect };
            connectMenuItem.Bind(MenuItem.CommandProperty, new Binding("ConnectCommand"));
            fileMenuItem.Items.Add(connectMenuItem);

            var disconnectMenuItem = new MenuItem { Header = Strings.Disconnect };
            disconnectMenuItem.Bind(MenuItem.CommandProperty, new Binding("UnConnectCommand"));
            fileMenuItem.Items.Add(disconnectMenuItem);

            // InputGesture only shows the shortcut text beside the header; the action comes from
            // ExitCommand on the data context.
            var exitMenuItem = new MenuItem { InputGesture = KeyGesture.Parse("Alt+F4"), Header = Strings.Exit };
            exitMenuItem.Bind(MenuItem.CommandProperty, new Binding("ExitCommand"));
            fileMenuItem.Items.Add(exitMenuItem);

            menu.Items.Add(fileMenuItem);

            // Edit
            var editMenuItem = new MenuItem { Header = Strings.Edit };

            var copyMenuItem = new MenuItem { InputGesture = KeyGesture.Parse("Ctrl+C") };
            copyMenuItem.Header = Strings.Copy;
            copyMenuItem.Bind(MenuItem.CommandProperty, new Binding("CopyCommand"));
            editMenuItem.Items.Add(copyMenuItem);

            var newMenuItem = new MenuItem { IsVisible = false, InputGesture = KeyGesture.Parse("Ctrl+N") };
            newMenuItem.Bind(MenuItem.HeaderProperty, new Binding("SelectedDevice.NewHeader"));
            newMenuItem.Bind(MenuItem.CommandProperty, new Binding("NewCommand"));
            editMenuItem.Items.Add(newMenuItem);

            var pasteMenuItem = new MenuItem { InputGesture = KeyGesture.Parse("Ctrl+V"), Header = Strings.Paste };
            pasteMenuItem.Bind(MenuItem.CommandProperty, new Binding("PasteCommand"));
            editMenuItem.Items.Add(pasteMenuItem);

            menu.Items.Add(editMenuItem);

            // Tools
            var toolsMenuItem = new MenuItem { Header = Strings.Tools };

            var settingMenuItem = new MenuItem { Header = Strings.Setting };
            settingMenuItem.Click += SettingButton_Click;
            toolsMenuItem.Items.Add(settingMenuItem);

            var selectNetMenuItem = new MenuItem { Header = Strings.SelectNet };
            selectNetMenuItem.Click += SelectNetButton_Click;
            toolsMenuItem.Items.Add(selectNetMenuItem);

            var presetMenuItem = new MenuItem { Header = Strings.Preset };
            presetMenuItem.Click += PresetButton_Click;
            toolsMenuItem.Items.Add(presetMenuItem);

            var securityMenuItem = new MenuItem { Header = Strings.Security };
            securityMenuItem.Click += SecurityButton_Click;
            toolsMenuItem.Items.Add(securityMenuItem);

            var upgradeMenuItem = new MenuItem();
            // The Upgrade item is enabled according to CurrentDeviceViewModel's connection, so it
            // follows the connection state of whichever device is selected.
            upgradeMenuItem.Bind(InputElement.IsEnabledProperty, new Binding("CurrentDeviceViewModel.ConnectStatusViewModel.IsConnected"));
            upgradeMenuItem.Header = Strings.Upgrade;
            upgradeMenuItem.Click += UpgradeButton_Click;
            toolsMenuItem.Items.Add(upgradeMenuItem);

            var featureSettingsMenuItem = new MenuItem();
            // Visibility comes from IsFeatureSettingsVisiable on the data context rather than being
            // fixed here.
            featureSettingsMenuItem.Bind(Visual.IsVisibleProperty, new Binding("IsFeatureSettingsVisiable"));
            featureSettingsMenuItem.Click += FeatureSettingsButton_Click;
            featureSettingsMenuItem.Header = Strings.FeatureSettings;
            toolsMenuItem.Items.Add(featureSettingsMenuItem);

            var testMenuItem = new MenuItem { IsVisible = false };
            testMenuItem.Click += TestButton_Click;
            testMenuItem.Header = "Test";
            toolsMenuItem.Items.Add(testMenuItem);

            menu.Items.Add(toolsMenuItem);

            // Group
            var groupMenuItem = new MenuItem { Header = Strings.Group, IsVisible = false };

            var addGroupMenuItem = new MenuItem { Header = Strings.AddGroup };
            addGroupMenuItem.Click += AddGroupMenuItem_Click;
            groupMenuItem.Items.Add(addGroupMenuItem);

            menu.Items.Add(groupMenuItem);

            // Language
            var languageMenuItem = new MenuItem { Header = Strings.Language, IsVisible = false };

            var chineseMenuItem = new MenuItem();
            // Check marks are bound to IsChinese and IsEnglish. The headers are fixed literals
            // rather than Strings entries, so each language name shows in its own script whatever
            // the current UI language is.
            chineseMenuItem.Bind(MenuItem.IsCheckedProperty, new Binding("IsChinese"));
            chineseMenuItem.Header = "中文";
            chineseMenuItem.Bind(MenuItem.CommandProperty, new Binding("SetChineseCommand"));
            languageMenuItem.Items.Add(chineseMenuItem);

            var englishMenuItem = new MenuItem();
            englishMenuItem.Bind(MenuItem.IsCheckedProperty, new Binding("IsEnglish"));
            englishMenuItem.Header = "English";
            englishMenuItem.Bind(MenuItem.CommandProperty, new Binding("SetEnglishCommand"));
            languageMenuItem.Items.Add(englishMenuItem);

            menu.Items.Add(languageMenuItem);

            // Help
            var helpMenuItem = new MenuItem { Header = Strings.Help };

            var aboutMenuItem = new MenuItem { Header = Strings.About };
            aboutMenuItem.Click += AboutButtonClick;
            helpMenuItem.Items.Add(aboutMenuItem);

            menu.Items.Add(helpMenuItem);

            return menu;
        }

        /// <summary>
        /// Rows "30,850,2,30,*" give a 30-pixel device header, an 850-pixel device list, a 2-pixel
        /// splitter, a 30-pixel group header, and the remaining height for the group list. The
        /// splitter, group header and group list all start hidden.
        /// </summary>
        private Border CreateDevicePanel(INameScope nameScope)
        {
            var border = new Border
            {
                CornerRadius = new CornerRadius(10),
                Margin = new Thickness(4),
            };
            SetStaticResource(border, Border.BackgroundProperty, "AppMainBackColor");

            var grid = new Grid { RowDefinitions = new RowDefinitions("30,850,2,30,*") };

            var deviceHeaderPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            Grid.SetRow(deviceHeaderPanel, 0);
            deviceHeaderPanel.Children.Add(new TextBlock { Text = Strings.DeviceList });
            grid.Children.Add(deviceHeaderPanel);

            DeviceListBox = Named(new ListBox(), "DeviceListBox", nameScope);
            // Spanning rows 1 to 3 lets the device list cover the hidden splitter and group header
            // rows too, so 850 + 2 + 30 = 882 pixels are available to it while those are not
            // shown.
            Grid.SetRowSpan(DeviceListBox, 3);
            ScrollViewer.SetVerticalScrollBarVisibility(DeviceListBox, ScrollBarVisibility.Auto);
            SetStaticResource(DeviceListBox, StyledElement.ThemeProperty, "DeviceListBoxTheme");
            Grid.SetRow(DeviceListBox, 1);
            DeviceListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("DeviceViewModelCollection"));
            // SelectedItem binds two-way by default, so clicking a device writes
            // CurrentDeviceViewModel. The control view, the preset combo box, the toolbar lists and
            // the link lists all read that value.
            DeviceListBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("CurrentDeviceViewModel"));
            // The template ignores the item argument and builds the same tree for every entry.
            // Each entry gets its item as its data context, and the content's bindings resolve
            // against it.
            DeviceListBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildDeviceItem());
            // Each list box gets its own new Style instance from CreateSelectedItemStyle rather
            // than sharing one object.
            DeviceListBox.Styles.Add(CreateSelectedItemStyle());
            grid.Children.Add(DeviceListBox);

            deviceGridSplitter = Named(new GridSplitter(), "deviceGridSplitter", nameScope);
            Grid.SetRow(deviceGridSplitter, 2);
            deviceGridSplitter.Height = 2;
            deviceGridSplitter.IsVisible = false;
            grid.Children.Add(deviceGridSplitter);

            groupStackPanel = Named(new StackPanel(), "groupStackPanel", nameScope);
            Grid.SetRow(groupStackPanel, 3);
            groupStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            groupStackPanel.IsVisible = false;
            groupStackPanel.Children.Add(new TextBlock { Text = Strings.Group });
            grid.Children.Add(groupStackPanel);

            // The group list reports its selection through ListBox_SelectionChanged instead of a
            // SelectedItem binding. It is registered by name after its handler and binding are
            // set, which is allowed because the scope is completed only at the end of
            // InitializeComponent.
            groupListBox = new ListBox();
            groupListBox.SelectionChanged += ListBox_SelectionChanged;
            SetStaticResource(groupListBox, StyledElement.ThemeProperty, "DeviceListBoxTheme");
            groupListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("GroupViewModelCollection"));
            Grid.SetRow(groupListBox, 4);
            Named(groupListBox, "groupListBox", nameScope);
            groupListBox.IsVisible = false;
            groupListBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildGroupItem());
            groupListBox.Styles.Add(CreateSelectedItemStyle());
            grid.Children.Add(groupListBox);

            border.Child = grid;
            return border;
        }

        /// <summary>
        /// Rows are a 50-pixel toolbar, a 2-pixel divider, a star content row and a 50-pixel link
        /// strip. The control view and both group views share row 2 and overlap, so their IsVisible
        /// values decide which one shows. Children added later draw on top when more than one is
        /// visible.
        /// </summary>
        private Grid CreateDeviceArea(INameScope nameScope)
        {
            var areaGrid = new Grid();
            Grid.SetColumn(areaGrid, 2);
            areaGrid.RowDefinitions.Add(new RowDefinition(50, GridUnitType.Pixel));
            areaGrid.RowDefinitions.Add(new RowDefinition(2, GridUnitType.Pixel));
            areaGrid.RowDefinitions.Add(new RowDefinition());
            areaGrid.RowDefinitions.Add(new RowDefinition(50, GridUnitType.Pixel));

            var toolbarGrid = new Grid { Margin = new Thickness(4, 4, 4, 2) };
            Grid.SetRow(toolbarGrid, 0);
            SetStaticResource(toolbarGrid, Panel.BackgroundProperty, "AppMainColor");
            toolbarGrid.Children.Add(CreateToolbar(nameScope));
            areaGrid.Children.Add(toolbarGrid);

            // IsEnabled false means the splitter cannot be dragged, so it only draws a 2-pixel
            // divider in AppMainColor.
            var rowSplitter = new GridSplitter
            {
                Margin = new Thickness(4, 0, 0, 0),
                IsEnabled = false,
                Height = 2,
            };
            Grid.SetRow(rowSplitter, 1);
            SetStaticResource(rowSplitter, TemplatedControl.BackgroundProperty, "AppMainColor");
            rowSplitter.ResizeDirection = GridResizeDirection.Rows;
            areaGrid.Children.Add(rowSplitter);

            deviceControlView = Named(new DeviceControlView(), "deviceControlView", nameScope);
            deviceControlView.Margin = new Thickness(4, 2, 4, 4);
            Grid.SetRow(deviceControlView, 2);
            // Binding DataContext to CurrentDeviceViewModel makes every binding inside the control
            // view resolve against the selected device. The two group views get no such binding here
            // and inherit this view's data context.
            deviceControlView.Bind(StyledElement.DataContextProperty, new Binding("CurrentDeviceViewModel"));
            areaGrid.Children.Add(deviceControlView);

            inputGroupView = new InputGroupView { IsVisible = false };
            Named(inputGroupView, "inputGroupView", nameScope);
            inputGroupView.Margin = new Thickness(4, 2, 4, 4);
            Grid.SetRow(inputGroupView, 2);
            areaGrid.Children.Add(inputGroupView);

            outputGroupView = new OutputGroupView { IsVisible = false };
            Named(outputGroupView, "outputGroupView", nameScope);
            outputGroupView.Margin = new Thickness(4, 2, 4, 4);
            Grid.SetRow(outputGroupView, 2);
            areaGrid.Children.Add(outputGroupView);

            var linkPanel = new StackPanel { Margin = new Thickness(4, 2, 4, 4) };
            Grid.SetRow(linkPanel, 3);
            SetStaticResource(linkPanel, Panel.BackgroundProperty, "AppMainColor");
            linkPanel.Orientation = Orientation.Horizontal;

            linkPanel.Children.Add(new TextBlock
            {
                Margin = new Thickness(4, 0, 4, 0),
                Text = Strings.InputLink,
                VerticalAlignment = VerticalAlignment.Center,
            });

            // Shows the same CurrentDeviceViewModel.InputViewModelCollection as the toolbar's inputs
            // list, but with the link panel and link item template.
            var inputLinkListBox = new ListBox { Width = 400 };
            SetStaticResource(inputLinkListBox, StyledElement.ThemeProperty, "ListBoxTheme");
            // ARGB 0x00FFFFFF has alpha 0, so the background is fully transparent. Unlike a null
            // background, a transparent brush still receives pointer hits across the whole list
            // area.
            inputLinkListBox.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            inputLinkListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("CurrentDeviceViewModel.InputViewModelCollection"));
            inputLinkListBox.ItemsPanel = new FuncTemplate<Panel>(BuildInputLinkPanel);
            inputLinkListBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildInputLinkItem());
            linkPanel.Children.Add(inputLinkListBox);

            linkPanel.Children.Add(new TextBlock
            {
                Margin = new Thickness(84, 0, 4, 0),
                Text = Strings.OutputLink,
                VerticalAlignment = VerticalAlignment.Center,
            });

            // Twice as wide as the input link list, and bound to
            // CurrentDeviceViewModel.OutputViewModelCollection with the output link panel and template.
            var outputLinkListBox = new ListBox { Width = 800 };
            SetStaticResource(outputLinkListBox, StyledElement.ThemeProperty, "ListBoxTheme");
            outputLinkListBox.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            outputLinkListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("CurrentDeviceViewModel.OutputViewModelCollection"));
            outputLinkListBox.ItemsPanel = new FuncTemplate<Panel>(BuildOutputLinkPanel);
            outputLinkListBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildOutputLinkItem());
            linkPanel.Children.Add(outputLinkListBox);

            areaGrid.Children.Add(linkPanel);

            return areaGrid;
        }

        /// <summary>
        /// Columns "60,*,100,2*,60,226" hold the inputs label, the inputs list, the mixer button,
        /// the outputs list, the outputs label and the preset area. The fixed columns total 446
        /// pixels, and the outputs column gets twice the leftover width of the inputs column. For
        /// example, a 1346-pixel toolbar leaves 900 pixels, split into 300 for inputs and 600 for
        /// outputs.
        /// </summary>
        private Grid CreateToolbar(INameScope nameScope)
        {
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("60,*,100,2*,60,226") };
            SetStaticResource(grid, Panel.BackgroundProperty, "AppMainBackColor");
            // The toolbar's host grid has a single column, so column 0 puts the toolbar across its
            // whole width.
            Grid.SetColumn(grid, 0);

            var inputsTextBlock = new TextBlock
            {
                Margin = new Thickness(4, 0, 4, 0),
                Text = Strings.Inputs,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(inputsTextBlock, 0);
            grid.Children.Add(inputsTextBlock);

            // The inputs list has a fixed width of 374 pixels and is aligned left within its star
            // column rather than stretched to fill it.
            var inputsListBox = new ListBox
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = 374,
            };
            Grid.SetColumn(inputsListBox, 1);
            SetStaticResource(inputsListBox, StyledElement.ThemeProperty, "ListBoxTheme");
            inputsListBox.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            inputsListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("CurrentDeviceViewModel.InputViewModelCollection"));
            inputsListBox.ItemsPanel = new FuncTemplate<Panel>(BuildInputsPanel);
            inputsListBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildInputItem());
            grid.Children.Add(inputsListBox);

            // Within one root, only one RadioButton with the GroupName "Inputs" can be checked at
            // a time. Checking this button unchecks any other button in that group, and its Click
            // runs MixerButtonClick.
            var mixerRadioButton = new RadioButton
            {
                Margin = new Thickness(4, 0, 4, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Width = 100,
                Height = 36,
            };
            Grid.SetColumn(mixerRadioButton, 2);
            mixerRadioButton.Click += MixerButtonClick;
            SetStaticResource(mixerRadioButton, TemplatedControl.BackgroundProperty, "ButtonBackColor");
            mixerRadioButton.GroupName = "Inputs";
            SetStaticResource(mixerRadioButton, StyledElement.ThemeProperty, "FlatRadioButton");
            mixerRadioButton.Content = Strings.MatrixMixer;
            grid.Children.Add(mixerRadioButton);

            // Aligned right so the output items sit next to the outputs label in column 4. Items come
            // from CurrentDeviceViewModel.OutputViewModelCollection with the output panel and template.
            var outputsListBox = new ListBox { HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetColumn(outputsListBox, 3);
            outputsListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("CurrentDeviceViewModel.OutputViewModelCollection"));
            outputsListBox.ItemsPanel = new FuncTemplate<Panel>(BuildOutputsPanel);
            outputsListBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildOutputItem());
            grid.Children.Add(outputsListBox);

            var outputsTextBlock = new TextBlock
            {
                Margin = new Thickness(4, 0, 4, 0),
                Text = Strings.Outputs,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(outputsTextBlock, 4);
            grid.Children.Add(outputsTextBlock);

            var presetGrid = new Grid();
            Grid.SetColumn(presetGrid, 5);
            SetStaticResource(presetGrid, Panel.BackgroundProperty, "AppMainColor");

            var presetPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0),
                Height = 50,
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            presetPanel.Children.Add(new TextBlock
            {
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Text = Strings.PresetColon,
            });

            // The handler is subscribed before the DataContext binding is applied, so the change
            // that the binding makes is not missed.
            presetComboBox = new ComboBox();
            presetComboBox.DataContextChanged += ComboBox_DataContextChanged;
            // A DataContext binding resolves against the parent's data context, so
            // CurrentDeviceViewModel is read from this view; the handler then binds the list to
            // that device's presets (MainView.axaml.cs).
            presetComboBox.Bind(StyledElement.DataContextProperty, new Binding("CurrentDeviceViewModel"));
            Named(presetComboBox, "presetComboBox", nameScope);
            presetComboBox.Margin = new Thickness(2, 0, 4, 0);
            presetComboBox.VerticalAlignment = VerticalAlignment.Center;
            presetComboBox.Width = 160;
            presetPanel.Children.Add(presetComboBox);

            presetGrid.Children.Add(presetPanel);
            grid.Children.Add(presetGrid);

            return grid;
        }

        /// <summary>
        /// Matches a ListBoxItem while it has the :selected pseudo-class. The selected-item
        /// gradient is applied both to the item's own Background and to every Border inside it
        /// through the nested descendant selector. Both use a dynamic resource, so the brush
        /// follows resource changes.
        /// </summary>
        private static Style CreateSelectedItemStyle()
        {
            var selectedStyle = new Style(x => x.OfType<ListBoxItem>().Class(":selected"));

            var borderStyle = new Style(x => x.Nesting().Descendant().OfType<Border>());
            borderStyle.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("DeviceSelectLinearGradientBrush")));
            selectedStyle.Children.Add(borderStyle);

            selectedStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("DeviceSelectLinearGradientBrush")));
            return selectedStyle;
        }

        /// <summary>
        /// The StyledElement constraint is what makes Name available. Registration and return
        /// happen in one call, so it can wrap a constructor inline. Each name must be unique,
        /// because the name scope rejects a second element under a name it already holds.
        /// </summary>
        private static T Named<T>(T element, string name, INameScope nameScope) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        /// <summary>
        /// The lookup happens once, when this method is called. A later change to the resource does
        /// not reach the property, unlike the DynamicResourceExtension bindings used elsewhere.
        /// </summary>
        private void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            target.SetValue(property, FindStaticResource(key));
        }

        /// <summary>
        /// The search starts from this control's own resources and any logical parents it has when
        /// called, then falls back to the current application. If there is no current application,
        /// the result is null.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (this.TryFindResource(key, out var value))
                return value;
            return Application.Current?.FindResource(key);
        }
    }
}
