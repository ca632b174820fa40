/*
 * Headless tests of the home page against a live engine from Harness. They cover connecting and
 * cancelling, identity and IP refresh, bridge updates, the system proxy toggle, clipboard copies,
 * routing choices kept across restarts, component downloads and the case of no engine at all. Each
 * test clicks real buttons, then polls the view model with Harness.Until because engine replies
 * arrive asynchronously. Parallel runs are turned off because ClipboardHelper.ProtectionDelay and
 * the ONIONHOP_ENGINE_URL variable are process-wide and some tests change them.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Material.Icons.Avalonia;
using OnionHopV3.App.Controls;
using OnionHopV3.App.Services;
using OnionHopV3.App.ViewModels;
using OnionHopV3.Core.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OnionHopV3.App.Tests;

public class HomeTests
{
    /// <summary>
    /// Clicks Connect only after the page reports Disconnected with the Connect button shown. It
    /// returns once the page has switched to Disconnect and holds a current IP, so callers can read
    /// CurrentIp right away.
    /// </summary>
    static async Task ConnectAsync(Harness h)
    {
        await Harness.Until(() => h.Vm.Home.ShowConnect && h.Vm.Home.StatusText == "Disconnected");
        h.Click(h.Button("Connect"));
        await Harness.Until(() => h.Vm.Home.ShowDisconnect && h.Vm.Home.CurrentIp is not null);
    }

    /// <summary>
    /// Finds a combo box by reference equality of its ItemsSource with a view-model collection, so
    /// the lookup does not depend on its position in the tree.
    /// </summary>
    static ComboBox Combo(Harness h, object items) => h.Find<ComboBox>(c => c.ItemsSource == items);

    static async Task<string?> ClipboardText(Harness h) => await TopLevel.GetTopLevel(h.Window)!.Clipboard!.TryGetTextAsync();

    [AvaloniaFact]
    public async Task ConnectShowsProgressAndCancelAndDisconnectEndIt()
    {
        // Passes tickMs 100 to the engine, twice the harness default, because this test must catch
        // the progress bar and Cancel in the middle of bootstrapping.
        using var h = new Harness(tickMs: 100);
        var home = h.Vm.Home;
        await Harness.Until(() => home.StatusText == "Disconnected");
        h.Click(h.Button("Connect"));
        await Harness.Until(() => home.IsBootstrapping && home.BootstrapProgress > 0);
        Assert.Equal("Connecting", h.Find<StatusBadge>().Text);
        Assert.True(h.Find<ProgressBar>().IsEffectivelyVisible);
        // Cancel during bootstrap must bring back the Connect button and the Disconnected status.
        h.Click(h.Button("Cancel"));
        await Harness.Until(() => home.ShowConnect);
        Assert.Equal("Disconnected", home.StatusText);

        await ConnectAsync(h);
        Assert.Equal(StatusTone.Success, h.Find<StatusBadge>().Tone);
        Assert.Contains(h.Window.GetVisualDescendantsOf<TextBlock>(), t => t.Text == home.CurrentIp && t.IsEffectivelyVisible);
        h.Click(h.Button("Disconnect"));
        await Harness.Until(() => home.ShowConnect);
        // Disconnect clears the IP in the shared state and hides the location.
        Assert.Null(home.State.CurrentIp);
        Assert.False(home.HasIpLocation);
    }

    [AvaloniaFact]
    public async Task RefreshIpShowsAnExitTheEngineChangedOnItsOwn()
    {
        using var h = new Harness();
        await ConnectAsync(h);
        var first = h.Vm.Home.CurrentIp;
        // Changes the exit directly on the engine, bypassing the app. The 600 ms wait shows the
        // page keeps the old IP until Refresh IP is clicked.
        using (var http = new HttpClient()) (await http.PostAsync(h.Url + "identity", null)).EnsureSuccessStatusCode();
        await Task.Delay(600);
        Assert.Equal(first, h.Vm.Home.CurrentIp);
        h.Click(h.Button("Refresh IP"));
        await Harness.Until(() => h.Vm.Home.CurrentIp != first);
    }

    [AvaloniaFact]
    public async Task NewIdentityChangesTheExitAndIsCounted()
    {
        using var h = new Harness();
        await ConnectAsync(h);
        var first = h.Vm.Home.CurrentIp;
        h.Click(h.Button("New identity"));
        // After a single identity change the session counter text must read 1.
        await Harness.Until(() => h.Vm.Home.CurrentIp != first && h.Vm.Home.SessionIdentityChangesText == "1");
    }

    [AvaloniaFact]
    public async Task AnEngineRefusalStaysInTheStatusDetailUntilACallSucceeds()
    {
        using var h = new Harness();
        await Harness.Until(() => h.Vm.Home.StatusText == "Disconnected");
        // New identity while disconnected is refused by the engine with Not connected. The 700 ms
        // wait checks that status polling does not overwrite that detail, and only a successful
        // Connect replaces it.
        h.Click(h.Button("New identity"));
        await Harness.Until(() => h.Vm.Home.StatusDetail == "Not connected");
        await Task.Delay(700);
        Assert.Equal("Not connected", h.Vm.Home.StatusDetail);
        h.Click(h.Button("Connect"));
        await Harness.Until(() => h.Vm.Home.StatusDetail != "Not connected");
    }

    [AvaloniaFact]
    public async Task UpdateBridgesNeedsASourceAndRunsOnceAtATime()
    {
        using var h = new Harness(tickMs: 100);
        var home = h.Vm.Home;
        await Harness.Until(() => home.BridgeSources.Count > 0);
        var update = h.Find<Button>(b => b.Content as string == "Update bridges");
        // The Update bridges button stays hidden until a bridge source is picked.
        Assert.False(update.IsEffectivelyVisible);
        Combo(h, home.BridgeSources).SelectedItem = home.BridgeSources.Single(o => o.Id == "builtin");
        h.Pump();
        Assert.True(update.IsEffectivelyVisible);
        // The pick goes to the engine on a request of its own; a user's click comes after it lands.
        var config = Path.Combine(h.Data, "config.json");
        await Harness.Until(() => File.Exists(config) && File.ReadAllText(config).Contains("\"builtin\""));
        h.Click(update);
        // While the update runs the button is disabled, which prevents a second run. It is enabled
        // again once the status reports bridges from builtin.
        await Harness.Until(() => home.IsUpdatingBridges);
        Assert.False(update.IsEnabled);
        await Harness.Until(() => home.BridgeStatusText.Contains("bridges from builtin"));
        Assert.True(update.IsEnabled);
    }

    [AvaloniaFact]
    public async Task SystemProxyTogglesWhileConnectedAndGoesOffWithTheConnection()
    {
        using var h = new Harness();
        await Harness.Until(() => h.Vm.Home.SystemProxyButtonText == "Enable system proxy");
        var proxy = h.Find<Button>(b => b.Content as string == "Enable system proxy");
        // The proxy button is disabled until a connection exists. Disconnecting turns the proxy
        // back off, which shows as the label returning to Enable.
        Assert.False(proxy.IsEnabled);
        await ConnectAsync(h);
        h.Click(proxy);
        await Harness.Until(() => proxy.Content as string == "Disable system proxy");
        h.Click(h.Button("Disconnect"));
        await Harness.Until(() => proxy.Content as string == "Enable system proxy");
    }

    [AvaloniaFact]
    public async Task CopyIpPutsTheShownIpOnTheClipboard()
    {
        using var h = new Harness();
        // Protection is off, so the copied IP stays on the clipboard long enough to be checked.
        h.Vm.State.ClipboardProtectionEnabled = false;
        await ConnectAsync(h);
        // The copy button is the IconButton whose content is a MaterialIcon.
        h.Click(h.Find<Button>(b => b.Content is MaterialIcon && b.Classes.Contains("IconButton")));
        await Harness.Until(() => ClipboardText(h).Result == h.Vm.Home.CurrentIp);
    }

    [AvaloniaFact]
    public async Task AProtectedCopyIsClearedByTheLatestCopysTimerUnlessReplaced()
    {
        var delay = ClipboardHelper.ProtectionDelay;
        // With a 4 s delay, copies at 0 s and 2 s and a check at 5 s find the IP still there. So
        // the first copy's timer, due at 4 s, did not clear it, and the clearing comes from the
        // second timer, due at 6 s.
        ClipboardHelper.ProtectionDelay = TimeSpan.FromMilliseconds(4000);
        try
        {
            using var h = new Harness();
            await ConnectAsync(h);
            var copy = h.Find<Button>(b => b.Content is MaterialIcon && b.Classes.Contains("IconButton"));
            h.Click(copy);
            await Task.Delay(2000);
            h.Click(copy);
            await Task.Delay(3000);
            Assert.Equal(h.Vm.Home.CurrentIp, await ClipboardText(h));
            await Harness.Until(() => string.IsNullOrEmpty(ClipboardText(h).Result));

            h.Click(copy);
            await Harness.Until(() => ClipboardText(h).Result == h.Vm.Home.CurrentIp);
            // Text set by someone else after a protected copy survives a 4.5 s wait, past the 4 s
            // delay. So the timer clears only the text it put there.
            await TopLevel.GetTopLevel(h.Window)!.Clipboard!.SetTextAsync("mine");
            await Task.Delay(4500);
            Assert.Equal("mine", await ClipboardText(h));
        }
        finally
        {
            // Restored in finally because the delay is static and later tests rely on its normal
            // value.
            ClipboardHelper.ProtectionDelay = delay;
        }
    }

    [AvaloniaFact]
    public async Task WhenTheEngineStopsAnsweringTheShownIpGoes()
    {
        using var h = new Harness();
        await ConnectAsync(h);
        // Stops the engine without starting it again. The page must report Engine unavailable and
        // drop the IP, the location and the details.
        h.RestartEngine(stopOnly: true);
        await Harness.Until(() => h.Vm.Home.StatusText == "Engine unavailable");
        Assert.Equal((null, false, false), (h.Vm.Home.CurrentIp, h.Vm.Home.HasIpLocation, h.Vm.Home.HasIpDetails));
    }

    [AvaloniaFact]
    public async Task RoutingPreferencesAndEngineModeAreKeptAcrossRestarts()
    {
        using var h = new Harness();
        var home = h.Vm.Home;
        await Harness.Until(() => home.ExitLocations.Count > 0);
        Combo(h, home.EngineModes).SelectedItem = home.EngineModes.Single(o => o.Id == "lowband");
        Combo(h, home.RoutingModes).SelectedItem = home.RoutingModes.Single(o => o.Id == "apps");
        Combo(h, home.ExitLocations).SelectedItem = home.ExitLocations.Single(o => o.Name == "Sweden");
        // Flips the smart connect switch off. The config check then waits until the engine has
        // written the se exit id and a false value.
        h.Click(h.Find<ToggleButton>(t => t.Classes.Contains("V3Switch")));
        var config = Path.Combine(h.Data, "config.json");
        await Harness.Until(() => File.Exists(config) && File.ReadAllText(config).Contains("\"se\"") && File.ReadAllText(config).Contains("false"));

        // After the engine restarts and the window reopens, only the engine's config.json can
        // supply these choices. The asserts therefore show the choices were persisted there and
        // not only held in the old view model.
        h.RestartEngine();
        h.Open();
        home = h.Vm.Home;
        await Harness.Until(() => home.SelectedExitLocation is not null);
        Assert.Equal(("lowband", "apps", "se", false),
            (home.SelectedEngineMode!.Id, home.SelectedRoutingMode!.Id, home.SelectedExitLocation!.Id, home.SmartConnectEnabled));
        Assert.Equal(home.SelectedEngineMode.Description, home.EngineModeDescription);
        Assert.False(h.Find<ToggleButton>(t => t.Classes.Contains("V3Switch")).IsChecked);
    }

    [AvaloniaFact]
    public async Task ComponentDownloadThenTrafficStatisticsComeFromTheEngine()
    {
        using var h = new Harness(tickMs: 100);
        var home = h.Vm.Home;
        await Harness.Until(() => home.EngineModes.Count > 0);
        // Selecting this mode makes the next Connect download a component first, as the asserts
        // below show. Waiting for config.json lets the selection reach the engine before the
        // click.
        Combo(h, home.EngineModes).SelectedItem = home.EngineModes.Single(o => o.Id == "obfuscated");
        await Harness.Until(() => File.Exists(Path.Combine(h.Data, "config.json")));
        h.Click(h.Button("Connect"));
        await Harness.Until(() => home.IsDownloadingComponents && home.ComponentDownloadProgress > 0);
        Assert.Contains(h.Window.GetVisualDescendantsOf<TextBlock>(), t => t.Text == "Downloading components" && t.IsEffectivelyVisible);

        // Allows up to 15 s because both the download and the bootstrap must finish before a
        // nonzero rate shows.
        await Harness.Until(() => home.ShowDisconnect && home.DownloadRateText != "0 B/s", 15000);
        Assert.False(home.IsDownloadingComponents);
        // The metric cards show the engine's statistics: 3 circuits and a nonzero transferred byte
        // count.
        Assert.Equal("3", h.Find<MetricCard>(m => m.Title == "Circuits").Value);
        Assert.NotEqual("0 B", h.Find<MetricCard>(m => m.Title == "Transferred").Value);

        // The component is on disk now: the next connect bootstraps at once.
        h.Click(h.Button("Disconnect"));
        await Harness.Until(() => home.ShowConnect);
        h.Click(h.Button("Connect"));
        await Harness.Until(() => home.IsBootstrapping);
        Assert.False(home.IsDownloadingComponents);
    }

    [AvaloniaFact]
    public async Task WithoutTheEngineSettingThePagesReportItUnavailable()
    {
        // With the variable cleared, FromEnvironment has no URL, and both the home and relays
        // pages must report the engine unavailable with that reason.
        Environment.SetEnvironmentVariable("ONIONHOP_ENGINE_URL", null);
        var vm = new MainWindowViewModel(EngineClient.FromEnvironment());
        var window = new MainWindow { DataContext = vm };
        window.Show();
        await Harness.Until(() => vm.Home.StatusText == "Engine unavailable" && vm.Relays.ErrorMessage is not null);
        Assert.Equal("ONIONHOP_ENGINE_URL is not set", vm.Home.StatusDetail);
        // No Harness is used here, so the window is closed by hand.
        window.Close();
    }
}

static class TreeExtensions
{
    /// <summary>
    /// The call is fully qualified because this file does not import Avalonia.VisualTree. The
    /// result keeps only descendants of type T.
    /// </summary>
    public static IEnumerable<T> GetVisualDescendantsOf<T>(this Avalonia.Visual root) =>
        Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(root).OfType<T>();
}
