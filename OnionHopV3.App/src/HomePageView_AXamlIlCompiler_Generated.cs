/*
 * Builds the home page's control tree in code: a scrollable, width-capped column of cards for
 * connection status, routing preferences, traffic statistics and component downloads. BuildLayout
 * puts the sections in order and calls one builder per card, and the builders share the small
 * Create* factories for repeated pieces. All state reaches the controls through two helpers.
 * BindPath binds to members reached through "ViewModel." on the data context, and BindResource
 * follows keyed resources, so text updates when the resource changes. The copy-IP button is the
 * only control wired to an event, and that handler lives on the view instance.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Material.Icons;
using Material.Icons.Avalonia;
using OnionHopV3.App.Controls;

namespace OnionHopV3.App.Views {
    public partial class HomePageView {
        private static void BuildLayout(HomePageView view) {
            // The page is capped at 1120 px wide and stretches up to that cap. Its 16 px spacing
            // separates every section added below.
            var page = new StackPanel {
                Spacing = 16d,
                MaxWidth = 1120d,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // The -32 right margin and the matching 32 right padding cancel out. The page keeps
            // its full width, and the vertical scrollbar is drawn in a 32 px gutter outside the
            // view's normal bounds. Disabling horizontal scrolling makes the content measure
            // against the viewport width, so wrap panels and wrapped text reflow instead of
            // scrolling sideways.
            view.Content = new ScrollViewer {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(0d, 0d, -32d, 0d),
                Padding = new Thickness(0d, 0d, 32d, 0d),
                Content = page
            };

            var pageTitle = new TextBlock { Classes = { "PageTitle" } };
            BindResource(pageTitle, TextBlock.TextProperty, "Nav.Home");
            page.Children.Add(pageTitle);

            // Children of a vertical StackPanel stack in insertion order, so the order of these
            // Add calls is the on-screen order from top to bottom.
            page.Children.Add(BuildStatusCard(view));

            var routingHeader = new TextBlock { Classes = { "GroupHeader" } };
            BindResource(routingHeader, TextBlock.TextProperty, "Home.RoutingPreferences");
            page.Children.Add(routingHeader);

            page.Children.Add(BuildRoutingCard());
            page.Children.Add(BuildStatisticsRow());
            page.Children.Add(BuildComponentDownloadCard());

            // The view gets its own name scope, which is completed at once. No control built here
            // registers a name, so the scope stays empty, but Complete marks it as final for any
            // name lookup made against the view.
            var nameScope = new NameScope();
            NameScope.SetNameScope(view, nameScope);
            nameScope.Complete();
        }

        private static Control BuildStatusCard(HomePageView view) {
            // Two columns: the left holds the status text and actions and takes all remaining
            // width. The right is fixed at 300 px for the IP and engine cards. At a 1120 px page,
            // about 800 px remains on the left once the card's own padding is subtracted.
            var statusGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(300d, GridUnitType.Pixel))
                },
                ColumnSpacing = 20d
            };

            var statusPanel = new StackPanel { Spacing = 12d };
            Grid.SetColumn(statusPanel, 0);
            statusGrid.Children.Add(statusPanel);

            var statusBadge = new StatusBadge { HorizontalAlignment = HorizontalAlignment.Left };
            BindPath(statusBadge, StatusBadge.TextProperty, "ViewModel.StatusText");
            BindPath(statusBadge, StatusBadge.ToneProperty, "ViewModel.StatusTone");
            statusPanel.Children.Add(statusBadge);

            // MaxLines together with CharacterEllipsis caps a long headline at three wrapped lines
            // ending in an ellipsis, so it cannot push the action buttons down without limit.
            var headline = new TextBlock {
                FontSize = 22d,
                FontWeight = FontWeight.SemiBold,
                MaxLines = 3,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap
            };
            BindPath(headline, TextBlock.TextProperty, "ViewModel.StatusHeadline");
            statusPanel.Children.Add(headline);

            var statusDetail = new TextBlock {
                Classes = { "Caption" },
                MaxLines = 2,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap
            };
            BindPath(statusDetail, TextBlock.TextProperty, "ViewModel.StatusDetail");
            statusPanel.Children.Add(statusDetail);

            // The WrapPanel has no spacing of its own. The gaps between buttons and between
            // wrapped rows come from the right and bottom margins set in CreateActionButton.
            var actions = new WrapPanel {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0d, 6d, 0d, 0d)
            };
            statusPanel.Children.Add(actions);

            var connectButton = CreateActionButton("ViewModel.ConnectCommand", "Home.Connect");
            connectButton.Classes.Add("ActionPrimary");
            connectButton.MinWidth = 150d;
            // Connect, Disconnect and Cancel share this row. Each one has its own visibility flag,
            // so which of them appear together is decided entirely by the view model's
            // ShowConnect, ShowDisconnect and ShowCancel values.
            BindPath(connectButton, Visual.IsVisibleProperty, "ViewModel.ShowConnect");
            actions.Children.Add(connectButton);

            var disconnectButton = CreateActionButton("ViewModel.DisconnectCommand", "Home.Disconnect");
            disconnectButton.Classes.Add("ActionDanger");
            disconnectButton.MinWidth = 140d;
            BindPath(disconnectButton, Visual.IsVisibleProperty, "ViewModel.ShowDisconnect");
            actions.Children.Add(disconnectButton);

            var cancelButton = CreateActionButton("ViewModel.CancelCommand", "Home.Cancel");
            cancelButton.MinWidth = 110d;
            BindPath(cancelButton, Visual.IsVisibleProperty, "ViewModel.ShowCancel");
            actions.Children.Add(cancelButton);

            // These two buttons have no visibility or enabled binding. They are always shown, and
            // any enabling depends only on what the bound command reports through CanExecute.
            actions.Children.Add(CreateActionButton("ViewModel.RefreshIpCommand", "Home.RefreshIp"));
            actions.Children.Add(CreateActionButton("ViewModel.NewIdentityCommand", "Home.NewIdentity"));

            var updateBridgesButton = CreateActionButton("ViewModel.UpdateBridgesCommand", "Home.UpdateBridges");
            BindPath(updateBridgesButton, Visual.IsVisibleProperty, "ViewModel.ShowBridgeControls");
            // The leading "!" is Avalonia's binding negation. The button is enabled only while
            // IsUpdatingBridges is false, on top of whatever the command itself allows.
            BindPath(updateBridgesButton, InputElement.IsEnabledProperty, "!ViewModel.IsUpdatingBridges");
            BindResource(updateBridgesButton, ToolTip.TipProperty, "Home.UpdateBridgesTooltip");
            actions.Children.Add(updateBridgesButton);

            // This button is built by hand rather than through CreateActionButton. Its content is
            // bound to view-model text that can change with state instead of a fixed resource. It
            // is the last child of the wrap panel, so its margin omits the 8 px right gap the
            // other buttons carry.
            var systemProxyButton = new Button {
                Height = 40d,
                Margin = new Thickness(0d, 0d, 0d, 8d)
            };
            BindPath(systemProxyButton, Button.CommandProperty, "ViewModel.ToggleSystemProxyCommand");
            BindPath(systemProxyButton, Visual.IsVisibleProperty, "ViewModel.ShowSystemProxyToggle");
            BindPath(systemProxyButton, InputElement.IsEnabledProperty, "ViewModel.CanToggleSystemProxy");
            BindPath(systemProxyButton, ContentControl.ContentProperty, "ViewModel.SystemProxyButtonText");
            BindResource(systemProxyButton, ToolTip.TipProperty, "Home.SystemProxyTooltip");
            actions.Children.Add(systemProxyButton);

            // The -2 top margin pulls the caption up against the 12 px panel spacing, leaving an
            // effective 10 px gap under the actions row. It shares the ShowBridgeControls flag
            // with the update-bridges button, so the two appear and disappear together.
            var bridgeStatus = new TextBlock {
                Classes = { "Caption" },
                Margin = new Thickness(0d, -2d, 0d, 0d)
            };
            BindPath(bridgeStatus, TextBlock.TextProperty, "ViewModel.BridgeStatusText");
            BindPath(bridgeStatus, Visual.IsVisibleProperty, "ViewModel.ShowBridgeControls");
            statusPanel.Children.Add(bridgeStatus);

            // With Minimum 0 and Maximum 1, BootstrapProgress is read as a fraction. For example,
            // 0.25 fills a quarter of the bar, and values outside 0–1 are clamped by the range.
            // The bar is shown only while IsBootstrapping is true.
            var bootstrapProgress = new ProgressBar { Minimum = 0d, Maximum = 1d };
            BindPath(bootstrapProgress, RangeBase.ValueProperty, "ViewModel.BootstrapProgress");
            BindPath(bootstrapProgress, Visual.IsVisibleProperty, "ViewModel.IsBootstrapping");
            statusPanel.Children.Add(bootstrapProgress);

            var sidePanel = new StackPanel { Spacing = 12d };
            Grid.SetColumn(sidePanel, 1);
            statusGrid.Children.Add(sidePanel);

            // The tooltip is set on the surrounding Border, so hovering anywhere on the IP card
            // shows the same caveat text.
            var ipCard = new Border { Classes = { "CardSecondary" } };
            BindResource(ipCard, ToolTip.TipProperty, "Home.IpGeoCaveat");
            sidePanel.Children.Add(ipCard);

            var ipPanel = new StackPanel { Spacing = 6d };
            ipCard.Child = ipPanel;

            var currentIpLabel = new TextBlock { Classes = { "Caption" } };
            BindResource(currentIpLabel, TextBlock.TextProperty, "Home.CurrentIp");
            ipPanel.Children.Add(currentIpLabel);

            // The star column holds the address and the Auto column holds the copy button.
            // Together with the ellipsis trimming on the address, this keeps the button at its
            // natural size and in view even when the address text is too long for the card.
            var ipRow = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto))
                },
                ColumnSpacing = 8d
            };
            ipPanel.Children.Add(ipRow);

            var currentIp = new TextBlock {
                FontSize = 20d,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindPath(currentIp, TextBlock.TextProperty, "ViewModel.CurrentIp");
            ipRow.Children.Add(currentIp);

            var copyIpButton = new Button {
                Classes = { "IconButton" },
                Width = 34d,
                Height = 34d,
                Content = new MaterialIcon {
                    Kind = MaterialIconKind.ContentCopy,
                    Width = 16d,
                    Height = 16d
                }
            };
            Grid.SetColumn(copyIpButton, 1);
            // This is the only event wiring in the builders. It is why BuildLayout and
            // BuildStatusCard take the view instance while the other builders are parameterless.
            copyIpButton.Click += view.OnCopyIpClick;
            BindResource(copyIpButton, ToolTip.TipProperty, "Home.CopyIp");
            ipRow.Children.Add(copyIpButton);

            // Location and details lines each have their own Has* flag, so either line can be
            // hidden independently when the view model has nothing to show.
            var ipLocation = new TextBlock { Classes = { "Muted" } };
            BindPath(ipLocation, TextBlock.TextProperty, "ViewModel.IpLocation");
            BindPath(ipLocation, Visual.IsVisibleProperty, "ViewModel.HasIpLocation");
            ipPanel.Children.Add(ipLocation);

            var ipDetails = new TextBlock {
                Classes = { "Caption" },
                MaxLines = 1,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            BindPath(ipDetails, TextBlock.TextProperty, "ViewModel.IpDetails");
            BindPath(ipDetails, Visual.IsVisibleProperty, "ViewModel.HasIpDetails");
            ipPanel.Children.Add(ipDetails);

            var engineCard = new Border { Classes = { "CardSecondary" } };
            sidePanel.Children.Add(engineCard);

            var enginePanel = new StackPanel { Spacing = 6d };
            engineCard.Child = enginePanel;

            var engineModeLabel = new TextBlock { Classes = { "Caption" } };
            BindResource(engineModeLabel, TextBlock.TextProperty, "Home.EngineMode");
            enginePanel.Children.Add(engineModeLabel);

            // The selector is created by the same CreateSelector helper used for the routing
            // preferences, so the engine mode's list and current selection come from the view
            // model in the same way.
            enginePanel.Children.Add(CreateSelector("ViewModel.EngineModes", "ViewModel.SelectedEngineMode"));

            var engineModeDescription = new TextBlock {
                Classes = { "Caption" },
                MaxLines = 2,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.Wrap
            };
            BindPath(engineModeDescription, TextBlock.TextProperty, "ViewModel.EngineModeDescription");
            enginePanel.Children.Add(engineModeDescription);

            // The status grid is wrapped in a Border with the "Card" class, which supplies the
            // card styling that BuildRoutingCard and the statistics cards also use.
            return new Border {
                Classes = { "Card" },
                Child = statusGrid
            };
        }

        private static Control BuildRoutingCard() {
            var routingPanel = new StackPanel { Spacing = 14d };

            // As in the IP row, a star text column beside an Auto control column lets the wrapping
            // hint take the remaining width while the switch keeps its natural size at the right
            // edge.
            var smartConnectRow = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto))
                },
                ColumnSpacing = 12d
            };
            routingPanel.Children.Add(smartConnectRow);

            var smartConnectText = new StackPanel { Spacing = 2d };
            smartConnectRow.Children.Add(smartConnectText);

            var smartConnectTitle = new TextBlock { FontWeight = FontWeight.SemiBold };
            BindResource(smartConnectTitle, TextBlock.TextProperty, "Home.SmartConnect");
            smartConnectText.Children.Add(smartConnectTitle);

            var smartConnectHint = new TextBlock {
                Classes = { "Caption" },
                TextWrapping = TextWrapping.Wrap
            };
            BindResource(smartConnectHint, TextBlock.TextProperty, "Home.SmartConnectHint");
            smartConnectText.Children.Add(smartConnectHint);

            var smartConnectSwitch = new ToggleButton {
                Classes = { "V3Switch" },
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(smartConnectSwitch, 1);
            // TwoWay is passed explicitly, so flipping the switch writes the new state back to
            // SmartConnectEnabled and changes from the view model move the switch.
            BindPath(smartConnectSwitch, ToggleButton.IsCheckedProperty, "ViewModel.SmartConnectEnabled", BindingMode.TwoWay);
            smartConnectRow.Children.Add(smartConnectSwitch);

            // Three equal star columns split the row into thirds. The column index passed to each
            // CreatePreference call below places each selector, so the indices 0, 1 and 2 must
            // stay unique and within these three columns.
            var preferenceRow = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star))
                },
                ColumnSpacing = 12d
            };
            routingPanel.Children.Add(preferenceRow);

            preferenceRow.Children.Add(CreatePreference(0, "Home.Mode", "ViewModel.RoutingModes", "ViewModel.SelectedRoutingMode"));
            preferenceRow.Children.Add(CreatePreference(1, "Home.ExitLocation", "ViewModel.ExitLocations", "ViewModel.SelectedExitLocation"));
            preferenceRow.Children.Add(CreatePreference(2, "Settings.BridgeSource", "ViewModel.BridgeSources", "ViewModel.SelectedBridgeSource"));

            return new Border {
                Classes = { "Card" },
                Child = routingPanel
            };
        }

        private static Control BuildStatisticsRow() {
            // Two equal columns: the traffic overview card goes to column 0 by default, and the
            // metrics card is placed explicitly in column 1. Both cards have MinHeight 220, so the
            // row starts at a common height, and each grows as its own content needs.
            var statisticsRow = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star))
                },
                ColumnSpacing = 16d
            };

            var overviewPanel = new StackPanel {
                Spacing = 18d,
                VerticalAlignment = VerticalAlignment.Center
            };
            statisticsRow.Children.Add(new Border {
                Classes = { "Card" },
                MinHeight = 220d,
                Child = overviewPanel
            });

            var overviewTitle = new TextBlock { Classes = { "SectionTitle" } };
            BindResource(overviewTitle, TextBlock.TextProperty, "Home.NetworkOverview");
            overviewPanel.Children.Add(overviewTitle);

            overviewPanel.Children.Add(CreateTrafficMeter("Home.Download", "ViewModel.DownloadRateText", "ViewModel.DownloadLoad"));
            overviewPanel.Children.Add(CreateTrafficMeter("Home.Upload", "ViewModel.UploadRateText", "ViewModel.UploadLoad"));

            var overviewStatus = new TextBlock {
                Classes = { "Caption" },
                MaxLines = 1,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // This binds the same BridgeStatusText as the caption in the status card. Here it is
            // limited to one trimmed line, so a long message cannot stretch the overview card.
            BindPath(overviewStatus, TextBlock.TextProperty, "ViewModel.BridgeStatusText");
            overviewPanel.Children.Add(overviewStatus);

            // A 2×2 grid of equal cells for the session metrics. CreateMetric takes the column
            // first and the row second. For example, (1, 0) places circuits top-right and (0, 1)
            // places identity changes bottom-left.
            var metricsGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star))
                },
                RowDefinitions = new RowDefinitions {
                    new RowDefinition(new GridLength(1d, GridUnitType.Star)),
                    new RowDefinition(new GridLength(1d, GridUnitType.Star))
                },
                ColumnSpacing = 10d,
                RowSpacing = 10d,
                VerticalAlignment = VerticalAlignment.Center
            };

            metricsGrid.Children.Add(CreateMetric(0, 0, "Home.SessionTransfer", "ViewModel.SessionTransferText", "Home.SessionTransferHint"));
            metricsGrid.Children.Add(CreateMetric(1, 0, "Home.SessionCircuits", "ViewModel.SessionCircuitsText", "Home.SessionCircuitsHint"));
            metricsGrid.Children.Add(CreateMetric(0, 1, "Home.SessionIdentityChanges", "ViewModel.SessionIdentityChangesText", "Home.SessionIdentityChangesHint"));
            metricsGrid.Children.Add(CreateMetric(1, 1, "Home.SessionUptime", "ViewModel.SessionUptimeText", "Home.SessionUptimeHint"));

            var metricsCard = new Border {
                Classes = { "Card" },
                MinHeight = 220d,
                Child = metricsGrid
            };
            Grid.SetColumn(metricsCard, 1);
            statisticsRow.Children.Add(metricsCard);

            return statisticsRow;
        }

        private static Control BuildComponentDownloadCard() {
            // The whole card, including its title and progress bar, is hidden unless
            // IsDownloadingComponents is true, so no separate visibility bindings are needed
            // inside it.
            var downloadCard = new Border { Classes = { "Card" } };
            BindPath(downloadCard, Visual.IsVisibleProperty, "ViewModel.IsDownloadingComponents");

            var downloadPanel = new StackPanel { Spacing = 10d };
            downloadCard.Child = downloadPanel;

            var downloadTitle = new TextBlock { Classes = { "SectionTitle" } };
            BindResource(downloadTitle, TextBlock.TextProperty, "Home.DownloadingComponents");
            downloadPanel.Children.Add(downloadTitle);

            var downloadStatus = new TextBlock {
                Classes = { "Muted" },
                TextWrapping = TextWrapping.Wrap
            };
            BindPath(downloadStatus, TextBlock.TextProperty, "ViewModel.ComponentDownloadStatus");
            downloadPanel.Children.Add(downloadStatus);

            // Like the bootstrap bar, ComponentDownloadProgress is read as a fraction from 0 to 1
            // rather than a percentage.
            var downloadProgress = new ProgressBar { Minimum = 0d, Maximum = 1d };
            BindPath(downloadProgress, RangeBase.ValueProperty, "ViewModel.ComponentDownloadProgress");
            downloadPanel.Children.Add(downloadProgress);

            return downloadCard;
        }

        /// <summary>
        /// Every button made here is 40 px tall and has an 8 px right and bottom margin, which
        /// spaces items out inside the status card's WrapPanel. The command comes from a view-model
        /// path and the label from a resource key, so callers only add classes, widths or extra
        /// bindings.
        /// </summary>
        private static Button CreateActionButton(string commandPath, string contentKey) {
            var button = new Button {
                Height = 40d,
                Margin = new Thickness(0d, 0d, 8d, 8d)
            };
            BindPath(button, Button.CommandProperty, commandPath);
            BindResource(button, ContentControl.ContentProperty, contentKey);
            return button;
        }

        /// <summary>
        /// Both the item list and the selection are bound through view-model paths. Default binding
        /// mode is used, and for SelectedItem Avalonia defaults to two-way, so picking an entry
        /// updates the bound selection property.
        /// </summary>
        private static ComboBox CreateSelector(string itemsPath, string selectedItemPath) {
            var selector = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            BindPath(selector, ItemsControl.ItemsSourceProperty, itemsPath);
            BindPath(selector, SelectingItemsControl.SelectedItemProperty, selectedItemPath);
            return selector;
        }

        /// <summary>
        /// Builds a captioned selector placed in the given grid column. The caption text comes from
        /// a resource key, and the list and selection come from view-model paths.
        /// </summary>
        private static Control CreatePreference(int column, string labelKey, string itemsPath, string selectedItemPath) {
            var preference = new StackPanel { Spacing = 4d };
            Grid.SetColumn(preference, column);

            var label = new TextBlock { Classes = { "Caption" } };
            BindResource(label, TextBlock.TextProperty, labelKey);
            preference.Children.Add(label);

            preference.Children.Add(CreateSelector(itemsPath, selectedItemPath));
            return preference;
        }

        /// <summary>
        /// The header grid puts the caption on the left in a star column and the bold rate at its
        /// natural width on the right. The bar below reads the load path as a fraction from 0 to 1;
        /// for example, a load of 0.8 fills four fifths of it.
        /// </summary>
        private static Control CreateTrafficMeter(string labelKey, string ratePath, string loadPath) {
            var meter = new StackPanel { Spacing = 6d };

            var header = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto))
                }
            };
            meter.Children.Add(header);

            var label = new TextBlock {
                Classes = { "Caption" },
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(label, TextBlock.TextProperty, labelKey);
            header.Children.Add(label);

            var rate = new TextBlock {
                FontSize = 18d,
                FontWeight = FontWeight.SemiBold
            };
            Grid.SetColumn(rate, 1);
            BindPath(rate, TextBlock.TextProperty, ratePath);
            header.Children.Add(rate);

            var load = new ProgressBar { Minimum = 0d, Maximum = 1d };
            BindPath(load, RangeBase.ValueProperty, loadPath);
            meter.Children.Add(load);

            return meter;
        }

        /// <summary>
        /// The title and caption come from resource keys, while only the value is bound to
        /// view-model state. The column and row must fall within the metrics grid's two columns and
        /// two rows.
        /// </summary>
        private static Control CreateMetric(int column, int row, string titleKey, string valuePath, string captionKey) {
            var metric = new MetricCard();
            Grid.SetColumn(metric, column);
            Grid.SetRow(metric, row);
            BindResource(metric, MetricCard.TitleProperty, titleKey);
            BindPath(metric, MetricCard.ValueProperty, valuePath);
            BindResource(metric, MetricCard.CaptionProperty, captionKey);
            return metric;
        }

        private static void BindResource(Control control, AvaloniaProperty property, string key) {
            // The observable yields the value found for the key and emits again when that lookup
            // result changes, such as when the control joins the tree or the resources are
            // replaced. Bound text therefore follows resource changes without rebuilding the page.
            control.Bind(property, control.GetResourceObservable(key));
        }

        /// <summary>
        /// A path-only Binding resolves against the control's DataContext, so every "ViewModel."
        /// path here depends on that context exposing a ViewModel member. BindingMode.Default
        /// defers to each target property's own default mode, and callers pass TwoWay only where
        /// write-back must be guaranteed.
        /// </summary>
        private static void BindPath(Control control, AvaloniaProperty property, string path, BindingMode mode = BindingMode.Default) {
            control.Bind(property, new Binding(path) { Mode = mode });
        }
    }
}
