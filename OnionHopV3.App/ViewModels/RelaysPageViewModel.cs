/*
 * Loads the engine's relays into card view models and rebuilds the country chips and the shown
 * groups from them. Refresh, the search text, the chip commands and ClearFilters all end in
 * ApplyFilters. Cards report selection through OnRelaySelected, ManageRelays sends the checked
 * fingerprints to the engine, and engine failures land in ErrorMessage instead of propagating.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OnionHopV3.App.Helpers;
using OnionHopV3.Core.Services;

namespace OnionHopV3.App.ViewModels;

/// <summary>
/// The Relays page: the engine's relays grouped by country, filtered by search text and by the
/// country chips that are on; checked relays can be pinned in the engine with Manage.
/// </summary>
public sealed partial class RelaysPageViewModel : ObservableObject
{
    readonly EngineClient _engine;
    /// <summary>
    /// Country keys whose chips are on; an empty set means no country filter.
    /// </summary>
    readonly HashSet<string> _countries = [];
    List<RelayItemViewModel> _relays = [];

    public RelaysPageViewModel(EngineClient engine, AppState state)
    {
        _engine = engine;
        State = state;
        // The first load is started without awaiting; Refresh catches its own errors into
        // ErrorMessage.
        _ = Refresh();
    }

    public AppState State { get; }
    public ObservableCollection<CountryChipViewModel> CountryChips { get; } = [];
    public ObservableCollection<CountryGroupViewModel> CountryGroups { get; } = [];

    [ObservableProperty] public partial RelayItemViewModel? SelectedRelay { get; set; }
    [ObservableProperty] public partial int RelayCount { get; set; }
    [ObservableProperty] public partial string DiskUsageDisplay { get; set; } = "";
    [ObservableProperty] public partial string FreeSpaceDisplay { get; set; } = "";
    [ObservableProperty] public partial string SearchFilter { get; set; } = "";
    [ObservableProperty] public partial string? ErrorMessage { get; set; }

    partial void OnSearchFilterChanged(string value) => ApplyFilters();

    [RelayCommand]
    async Task Refresh()
    {
        try
        {
            var list = await _engine.GetRelaysAsync();
            // New cards start unchecked, so a refresh drops earlier checks, and SelectedRelay is
            // reset because it pointed at an old card.
            _relays = [.. list.Relays.Select(r => new RelayItemViewModel(r, OnRelaySelected))];
            SelectedRelay = null;
            RelayCount = _relays.Count;
            DiskUsageDisplay = Format.Bytes(list.DiskUsageBytes);
            FreeSpaceDisplay = Format.Bytes(list.FreeBytes);
            // Keeps only the filters for countries still listed, so a vanished country can't leave
            // every group hidden.
            _countries.IntersectWith(_relays.Select(r => r.Info.Country));
            ErrorMessage = null;
            ApplyFilters();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand]
    async Task ManageRelays()
    {
        try
        {
            // Reads the unfiltered list, so checked cards hidden by the current filters are pinned
            // too.
            await _engine.PinRelaysAsync(_relays.Where(r => r.IsSelected).Select(r => r.Fingerprint));
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand]
    void ClearFilters()
    {
        _countries.Clear();
        SearchFilter = "";
        ApplyFilters();
    }

    [RelayCommand]
    void DismissError() => ErrorMessage = null;

    void ToggleCountry(string country)
    {
        // Remove returns false when the key is absent, so one call flips the country on or off.
        if (!_countries.Remove(country)) _countries.Add(country);
        ApplyFilters();
    }

    void OnRelaySelected(RelayItemViewModel relay)
    {
        // Clearing a card resets SelectedRelay only when it is that card; checking any card makes
        // it the selected one.
        if (relay.IsSelected) SelectedRelay = relay;
        else if (SelectedRelay == relay) SelectedRelay = null;
    }

    /// <summary>Rebuilds the chips (one per country, checked when on) and the groups that pass both filters.</summary>
    void ApplyFilters()
    {
        // Grouped by country key but ordered by the display name of each group's first relay.
        var byCountry = _relays.GroupBy(r => r.Info.Country).OrderBy(g => g.First().Info.CountryName).ToList();
        CountryChips.Clear();
        foreach (var group in byCountry)
        {
            var country = group.Key;
            var mark = _countries.Contains(country) ? "✓ " : "";
            // For a country that is on and has 3 relays, the label is a check mark, its name and
            // (3).
            CountryChips.Add(new CountryChipViewModel($"{mark}{group.First().Info.CountryName} ({group.Count()})", new RelayCommand(() => ToggleCountry(country))));
        }

        var text = SearchFilter.Trim();
        CountryGroups.Clear();
        // With no chip on, every country passes; countries with no search hit are then left out
        // entirely.
        foreach (var group in byCountry.Where(g => _countries.Count == 0 || _countries.Contains(g.Key)))
        {
            var items = group.Where(r => r.Matches(text)).ToList();
            if (items.Count > 0) CountryGroups.Add(new CountryGroupViewModel(group.First().Info.CountryName, items));
        }
    }
}
