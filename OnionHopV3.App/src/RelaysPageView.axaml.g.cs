using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Material.Icons;
using Material.Icons.Avalonia;
using OnionHopV3.App.Controls;

namespace OnionHopV3.App.Views {
    public partial class RelaysPageView : Avalonia.Controls.UserControl
    {
        private partial class RelayRowBuilder {
            private const MaterialIconKind TrailingIconKind = (MaterialIconKind)1728;

            public static object BuildRelayRow(System.IServiceProvider param) {
                Avalonia.Controls.Border relayRowCard = new Avalonia.Controls.Border();
                relayRowCard.Name = "RelayRowCard";
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(relayRowCard, nameScope);
                nameScope.Register("RelayRowCard", relayRowCard);
                relayRowCard.Classes.Add("InsetPanel");
                relayRowCard.Padding = new Avalonia.Thickness(10d, 10d, 10d, 10d);
                relayRowCard.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;

                Avalonia.Controls.Grid relayRowGrid = new Avalonia.Controls.Grid();
                relayRowCard.Child = relayRowGrid;
                Avalonia.Controls.ColumnDefinitions relayRowColumns = new Avalonia.Controls.ColumnDefinitions();
                relayRowColumns.Capacity = 7;
                relayRowColumns.Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(34d, Avalonia.Controls.GridUnitType.Pixel)));
                relayRowColumns.Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(2d, Avalonia.Controls.GridUnitType.Star)));
                relayRowColumns.Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(76d, Avalonia.Controls.GridUnitType.Pixel)));
                relayRowColumns.Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(112d, Avalonia.Controls.GridUnitType.Pixel)));
                relayRowColumns.Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(1d, Avalonia.Controls.GridUnitType.Star)));
                relayRowColumns.Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(92d, Avalonia.Controls.GridUnitType.Pixel)));
                relayRowColumns.Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(20d, Avalonia.Controls.GridUnitType.Pixel)));
                relayRowGrid.ColumnDefinitions = relayRowColumns;
                relayRowGrid.ColumnSpacing = 8d;

                Avalonia.Controls.Button promoteRelayBtn = new Avalonia.Controls.Button();
                relayRowGrid.Children.Add(promoteRelayBtn);
                promoteRelayBtn.Width = 30d;
                promoteRelayBtn.Height = 30d;
                promoteRelayBtn.Padding = new Avalonia.Thickness(0d, 0d, 0d, 0d);
                promoteRelayBtn.Classes.Add("IconButton");
                promoteRelayBtn.Classes.Add("ActionGhost");
                promoteRelayBtn.Bind(Button.CommandProperty, new Binding("PromoteSelectedCommand"));
                promoteRelayBtn.Bind(Button.CommandParameterProperty, new Binding());
                Material.Icons.Avalonia.MaterialIcon promoteIcon = new Material.Icons.Avalonia.MaterialIcon();
                promoteRelayBtn.Content = promoteIcon;
                promoteIcon.Kind = MaterialIconKind.ArrowUp;
                promoteIcon.Width = 16d;
                promoteIcon.Height = 16d;
                promoteIcon.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                promoteIcon.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

                Avalonia.Controls.StackPanel relayMetaStack = new Avalonia.Controls.StackPanel();
                relayRowGrid.Children.Add(relayMetaStack);
                Grid.SetColumn(relayMetaStack, 1);
                relayMetaStack.MinWidth = 0d;
                relayMetaStack.Spacing = 2d;

                Avalonia.Controls.TextBlock relayNicknameText = new Avalonia.Controls.TextBlock();
                relayMetaStack.Children.Add(relayNicknameText);
                relayNicknameText.Bind(TextBlock.TextProperty, new Binding("DisplayNickname"));
                relayNicknameText.FontWeight = Avalonia.Media.FontWeight.SemiBold;
                relayNicknameText.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

                Avalonia.Controls.TextBlock relayFingerprintText = new Avalonia.Controls.TextBlock();
                relayMetaStack.Children.Add(relayFingerprintText);
                relayFingerprintText.Bind(TextBlock.TextProperty, new Binding("FingerprintText"));
                relayFingerprintText.Classes.Add("SectionCaption");
                relayFingerprintText.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

                Avalonia.Controls.Border colorChip = new Avalonia.Controls.Border();
                relayRowGrid.Children.Add(colorChip);
                Grid.SetColumn(colorChip, 2);
                colorChip.Width = 46d;
                colorChip.Height = 28d;
                colorChip.CornerRadius = new Avalonia.CornerRadius(999d, 999d, 999d, 999d);
                colorChip.Bind(Avalonia.Controls.Border.BackgroundProperty, colorChip.GetResourceObservable("SurfaceInsetBrush"));
                colorChip.Bind(Avalonia.Controls.Border.BorderBrushProperty, colorChip.GetResourceObservable("SurfaceBorderSoftBrush"));
                colorChip.BorderThickness = new Avalonia.Thickness(1d, 1d, 1d, 1d);
                colorChip.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                colorChip.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

                Avalonia.Controls.TextBlock colorInitialsText = new Avalonia.Controls.TextBlock();
                colorChip.Child = colorInitialsText;
                colorInitialsText.Bind(TextBlock.TextProperty, new Binding("ColorInitials"));
                colorInitialsText.FontWeight = Avalonia.Media.FontWeight.SemiBold;
                colorInitialsText.FontSize = 12d;
                colorInitialsText.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                colorInitialsText.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                colorInitialsText.TextAlignment = Avalonia.Media.TextAlignment.Center;

                OnionHopV3.App.Controls.StatusBadge roleBadge = new OnionHopV3.App.Controls.StatusBadge();
                relayRowGrid.Children.Add(roleBadge);
                Grid.SetColumn(roleBadge, 3);
                roleBadge.Bind(OnionHopV3.App.Controls.StatusBadge.TextProperty, new Binding("Role"));
                roleBadge.Bind(OnionHopV3.App.Controls.StatusBadge.ToneProperty, new Binding("RoleTone"));
                roleBadge.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

                Avalonia.Controls.TextBlock bandwidthText = new Avalonia.Controls.TextBlock();
                relayRowGrid.Children.Add(bandwidthText);
                Grid.SetColumn(bandwidthText, 4);
                bandwidthText.Bind(TextBlock.TextProperty, new Binding("BandwidthText"));
                bandwidthText.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                bandwidthText.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
                bandwidthText.TextAlignment = Avalonia.Media.TextAlignment.Right;
                bandwidthText.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

                Avalonia.Controls.TextBlock uptimeText = new Avalonia.Controls.TextBlock();
                relayRowGrid.Children.Add(uptimeText);
                Grid.SetColumn(uptimeText, 5);
                uptimeText.Bind(TextBlock.TextProperty, new Binding("UptimeText"));
                uptimeText.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                uptimeText.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
                uptimeText.TextAlignment = Avalonia.Media.TextAlignment.Right;
                uptimeText.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

                Material.Icons.Avalonia.MaterialIcon flagIcon = new Material.Icons.Avalonia.MaterialIcon();
                relayRowGrid.Children.Add(flagIcon);
                Grid.SetColumn(flagIcon, 6);
                flagIcon.Kind = TrailingIconKind;
                flagIcon.Width = 18d;
                flagIcon.Height = 18d;
                flagIcon.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
                flagIcon.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                flagIcon.Bind(TemplatedControl.ForegroundProperty, flagIcon.GetResourceObservable("TextMutedBrush"));

                return relayRowCard;
            }
        }
    }
}
