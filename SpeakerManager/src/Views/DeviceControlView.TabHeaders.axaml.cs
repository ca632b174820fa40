/*
 * The tab headers, channel items and item panels that InitializeComponent asks for, joined to the
 * builders of the other pieces: ChannelLists, ExpanderHeader, the gain closure,
 * DelayHeader/OutputDelayHeader delay, RoomEqRoomGeqView delay item and GEQ,
 * PeqHeader/OutputPeqHeader PEQ, DelayItemXOver delay item and crossover, LimiterHeader limiter,
 * MixerOptions/MixerStrip mixer. DEQ and compressor tiles stand in the two
 * DeviceControlView*.axaml fragments, which cannot build as XAML; they are written here as the
 * fragments lay them out. No piece holds a header for mixer, preset, lock or setting: those show
 * their caption.
 */
using FluentAvalonia.UI.Controls;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using AppResources = SpeakerManager.Assets.Resources;

namespace SpeakerManager.Views;

public partial class DeviceControlView
{
    // Controls InitializeComponent registers by name in the view's name scope.
    private Canvas canvas => this.FindControl<Canvas>(nameof(canvas));
    private Grid homePanel => this.FindControl<Grid>(nameof(homePanel));
    private Grid detailPanel => this.FindControl<Grid>(nameof(detailPanel));
    private TabControl inputTabControl => this.FindControl<TabControl>(nameof(inputTabControl));
    private TabControl outputTabControl => this.FindControl<TabControl>(nameof(outputTabControl));
    private FluentAvalonia.UI.Controls.FACommandBarButton CopyButton => (FluentAvalonia.UI.Controls.FACommandBarButton)((FACommandBarFlyout)Resources[CommandBarFlyoutKey]).SecondaryCommands[0];
    private FluentAvalonia.UI.Controls.FACommandBarButton PasteButton => (FluentAvalonia.UI.Controls.FACommandBarButton)((FACommandBarFlyout)Resources[CommandBarFlyoutKey]).SecondaryCommands[1];

    private Control CreateInputChannelItem() => CreateChannelItemTemplate().Build(null);
    private Control CreateOutputChannelItem() => CreateOutputChannelItemTemplate().Build(null);
    private Control CreateExpanderTabHeader() => BuildChannelMeterPanel();
    private Control CreateGainTabHeader() => (Control)XamlClosure_34.Build_6(new ApplicationResourceScope());
    private Control CreateOutputGainTabHeader() => (Control)XamlClosure_34.Build_6(new ApplicationResourceScope());
    private Control CreateDelayTabHeader() => BuildChannelPanel();
    private Control CreateOutputDelayTabHeader() => BuildChannelTemplate();
    private Control CreateInputDelayItem() => BuildDelayChannelView();
    private Control CreateOutputDelayItem() => BuildDelayChannelItem();
    private Control CreateGeqTabHeader() => BuildGeqPanel();
    private Control CreatePeqTabHeader() => BuildPeqChannelPanel();
    private Control CreateOutputPeqTabHeader() => BuildOutputPeqChannelPanel();
    private Control CreateDeqTabHeader() => CreateTile(AppResources.DEQ, "deq");
    private Control CreateCompressTabHeader() => CreateTile(AppResources.COMP, "comp");
    private Control CreateXOverTabHeader() => BuildXOverPanel();
    private Control CreateLimiterTabHeader() => BuildLimiterPanel();
    private Panel CreateMixerLabelItemsPanel() => BuildHorizontalItemsPanel().Build();
    private Panel CreateMixerLevelItemsPanel() => BuildHorizontalItemsPanel().Build();
    private Control CreateMixerLabelItem() => BuildEmptyPanel();
    private Control CreateMixerOutputItem() => BuildOptionListPanel();
    private Control CreateMixerLevelItem() => BuildChannelStrip();
    private Control CreateMixerTabHeader() => new TextBlock { Text = AppResources.Mixer };
    private Control CreatePresetTabHeader() => new TextBlock { Text = AppResources.Preset };
    private Control CreateLockTabHeader() => new TextBlock { Text = AppResources.Security };
    private Control CreateSettingTabHeader() => new TextBlock { Text = AppResources.Setting };

    /// <summary>A module tile as the DeviceControlView*.axaml fragments draw it: caption over picture.</summary>
    private Control CreateTile(string caption, string image)
    {
        var column = new StackPanel { Width = 106 };
        column.Children.Add(new TextBlock { Margin = new Thickness(0, -8, 0, 0), Text = caption, HorizontalAlignment = HorizontalAlignment.Center });
        using var imageStream = AssetLoader.Open(new Uri($"avares://SpeakerManager/Assets/Images/{image}.png"));
        column.Children.Add(new Image
        {
            Margin = new Thickness(0, 20, 0, 0), Width = 60, Height = 60,
            Source = new Bitmap(imageStream)
        });
        var border = new Border { Margin = new Thickness(0, 4, 4, 4), Child = column };
        border.Bind(ThemeProperty, border.GetResourceObservable("InputBorderTheme"));
        return border;
    }

    /// <summary>The lookup scope Build_6 resolves its static resources in: the application's resources.</summary>
    private sealed class ApplicationResourceScope : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        public IEnumerable<object> Parents => [Application.Current];

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
