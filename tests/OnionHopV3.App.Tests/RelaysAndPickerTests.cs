/*
 * Headless tests of the relays page and the app picker against the Harness engine, which serves 14
 * relays in 5 country groups. Relay tests wait for the first load, then drive refresh, search and
 * country filters, group and item selection, pinning and a failing refresh. Where a choice should
 * persist, they read it back from the engine's config.json. Picker tests write .desktop files into
 * the harness apps folder and rescan to check the empty state, the listed apps and the route
 * choices that are kept.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Material.Icons.Avalonia;
using OnionHopV3.App.Views;

namespace OnionHopV3.App.Tests;

public class RelaysAndPickerTests
{
    [AvaloniaFact]
    public async Task RefreshListsTheEngineRelaysAgain()
    {
        using var h = new Harness();
        var relays = h.Vm.Relays;
        h.ShowRelays<RelaysPageView>();
        await Harness.Until(() => relays.RelayCount == 14);
        Assert.Equal(5, relays.CountryGroups.Count);
        var before = relays.CountryGroups[0].Items[0].Fingerprint;

        // After a restart the engine serves a different first relay, so a changed fingerprint
        // proves that Refresh fetched the list again.
        h.RestartEngine();
        h.Click(h.Find<Button>(b => b.Command == relays.RefreshCommand));
        await Harness.Until(() => relays.CountryGroups[0].Items[0].Fingerprint != before);
    }

    [AvaloniaFact]
    public async Task SearchTextAndCountryChipsFilterTheGroupsUntilCleared()
    {
        using var h = new Harness();
        var relays = h.Vm.Relays;
        h.ShowRelays<RelaysPageView>();
        await Harness.Until(() => relays.RelayCount == 14);

        var search = h.Find<TextBox>();
        // Setting Text filters at once, with no pump. Lowercase ember matches EmberRelay, so
        // matching ignores case.
        search.Text = "ember";
        var only = Assert.Single(Assert.Single(relays.CountryGroups).Items);
        Assert.Equal("EmberRelay", only.DisplayName);

        // The Germany chip combines with the search, so ember plus Germany leaves no group.
        // Clearing the search leaves Germany alone, and its chip label gains a check mark.
        h.Click(h.Find<Button>(b => b.Classes.Contains("chip") && (b.Content as TextBlock)!.Text!.StartsWith("Germany")));
        Assert.Empty(relays.CountryGroups);
        search.Text = "";
        Assert.Equal("Germany", Assert.Single(relays.CountryGroups).CountryName);
        Assert.StartsWith("✓ Germany", relays.CountryChips.Single(c => c.Label.Contains("Germany")).Label);

        search.Text = "relay";
        // Clear filters empties the search box and drops the chip, bringing back all 5 groups.
        h.Click(h.Find<Button>(b => b.Command == relays.ClearFiltersCommand));
        Assert.Equal("", search.Text);
        Assert.Equal(5, relays.CountryGroups.Count);
    }

    [AvaloniaFact]
    public async Task SelectAllInACountryThenCopyTheSelectedFingerprint()
    {
        using var h = new Harness();
        h.Vm.State.ClipboardProtectionEnabled = false;
        var relays = h.Vm.Relays;
        h.ShowRelays<RelaysPageView>();
        await Harness.Until(() => relays.RelayCount == 14);
        var group = relays.CountryGroups[0];

        // Checking the group box selects all its items and thickens each card border to 2. The
        // Border that is 320 wide is the relay card.
        h.Click(h.Find<CheckBox>(c => c.DataContext == group));
        Assert.True(group.IsAllSelected);
        Assert.Equal(new Thickness(2), h.Find<Border>(b => b.DataContext == group.Items[0] && b.Width == 320).BorderThickness);

        h.Click(h.Find<CheckBox>(c => c.DataContext == group.Items[0]));
        // Unchecking one item leaves the group partly selected, shown as null, and that card's
        // border goes back to 1.
        Assert.Null(group.IsAllSelected);
        Assert.Equal(new Thickness(1), h.Find<Border>(b => b.DataContext == group.Items[0] && b.Width == 320).BorderThickness);

        var selected = relays.SelectedRelay!;
        // The only icon button on the page copies the fingerprint of the selected relay.
        h.Click(h.Find<RelaysPageView>().GetVisualDescendantsOf<Button>().Single(b => b.Content is MaterialIcon));
        var clipboard = TopLevel.GetTopLevel(h.Window)!.Clipboard!;
        await Harness.Until(() => clipboard.TryGetTextAsync().Result == selected.Fingerprint);
    }

    [AvaloniaFact]
    public async Task ManagePinsTheSelectedRelaysInTheEngine()
    {
        using var h = new Harness();
        var relays = h.Vm.Relays;
        h.ShowRelays<RelaysPageView>();
        await Harness.Until(() => relays.RelayCount == 14);
        var group = relays.CountryGroups[0];
        h.Click(h.Find<CheckBox>(c => c.DataContext == group.Items[0]));
        h.Click(h.Find<CheckBox>(c => c.DataContext == group.Items[^1]));
        h.Click(h.Find<Button>(b => b.Command == relays.ManageRelaysCommand));
        await Harness.Until(() => !relays.ManageRelaysCommand.IsRunning);

        var pinned = JsonNode.Parse(File.ReadAllText(Path.Combine(h.Data, "config.json")))!["pinnedRelays"].Deserialize<string[]>();
        // Order is ignored because only the set of pinned fingerprints is compared.
        Assert.Equal(new[] { group.Items[0].Fingerprint, group.Items[^1].Fingerprint }.Order(), pinned!.Order());
    }

    [AvaloniaFact]
    public async Task RelayHealthComesFromTheRunningAndFastFlags()
    {
        using var h = new Harness();
        var relays = h.Vm.Relays;
        // The relays tab is never opened here, so the list loads without the page being visited.
        await Harness.Until(() => relays.RelayCount == 14);
        var byName = relays.CountryGroups.SelectMany(g => g.Items).ToDictionary(i => i.DisplayName);
        // The stand-in's GroveRelay is not running, DuneRelay lacks Fast, AlderRelay has both.
        Assert.Equal(("Offline", "Slow", "Healthy"), (byName["GroveRelay"].HealthLabel, byName["DuneRelay"].HealthLabel, byName["AlderRelay"].HealthLabel));
        Assert.NotEqual(byName["GroveRelay"].HealthColor, byName["AlderRelay"].HealthColor);
    }

    [AvaloniaFact]
    public async Task AFailedRefreshShowsABannerUntilDismissed()
    {
        using var h = new Harness();
        var relays = h.Vm.Relays;
        h.ShowRelays<RelaysPageView>();
        await Harness.Until(() => relays.RelayCount == 14);
        h.RestartEngine(stopOnly: true);
        h.Click(h.Find<Button>(b => b.Command == relays.RefreshCommand));
        await Harness.Until(() => relays.ErrorMessage is not null);
        var banner = h.Find<TextBlock>(t => t.Text == relays.ErrorMessage);
        Assert.True(banner.IsEffectivelyVisible);
        // The old list of 14 relays stays in place while the error banner shows.
        Assert.Equal(14, relays.RelayCount);

        h.Click(h.Find<Button>(b => b.Command == relays.DismissErrorCommand));
        Assert.Null(relays.ErrorMessage);
        Assert.False(banner.IsEffectivelyVisible);
    }

    [AvaloniaFact]
    public async Task AppPickerShowsTheEmptyStateThenListsAppsAndKeepsAPickedRoute()
    {
        using var h = new Harness();
        var picker = h.Vm.AppPicker;
        var open = h.Find<Button>(b => b.Name == "AppPickerButton");
        h.Click(open);
        // The picker view is the content of the button's flyout, which the click above opened. Its
        // only button is Rescan.
        var view = (AppPickerView)((Flyout)open.Flyout!).Content!;
        var rescan = view.GetVisualDescendantsOf<Button>().Single();
        var empty = view.GetVisualDescendantsOf<TextBlock>().Single(t => t.Text == "No applications found.");
        await Harness.Until(() => view.DataContext == picker && empty.IsEffectivelyVisible);

        // Detail shows the Exec line as written, including the %F field code.
        File.WriteAllText(Path.Combine(h.Apps, "editor.desktop"), "[Desktop Entry]\nName=Editor\nExec=/usr/bin/editor %F\n");
        rescan.Command!.Execute(null);
        await Harness.Until(() => picker.Items.Count == 1);
        h.Pump();
        Assert.False(empty.IsEffectivelyVisible);
        Assert.Equal(("Editor", "/usr/bin/editor %F"), (picker.Items[0].Name, picker.Items[0].Detail));

        // Index 1 of the route combo is saved to the engine config as direct under the editor key.
        view.GetVisualDescendantsOf<ComboBox>().Single().SelectedIndex = 1;
        var config = Path.Combine(h.Data, "config.json");
        await Harness.Until(() => File.Exists(config) && File.ReadAllText(config).Contains("\"editor\": \"direct\""));

        File.WriteAllText(Path.Combine(h.Apps, "viewer.desktop"), "[Desktop Entry]\nName=Viewer\nExec=viewer\n");
        rescan.Command.Execute(null);
        await Harness.Until(() => picker.Items.Count == 2);
        // After a rescan adds Viewer, Editor keeps its picked route and the new app starts at
        // index 0.
        Assert.Equal(1, picker.Items.Single(i => i.Name == "Editor").SelectedIndex);
        Assert.Equal(0, picker.Items.Single(i => i.Name == "Viewer").SelectedIndex);
    }
}
