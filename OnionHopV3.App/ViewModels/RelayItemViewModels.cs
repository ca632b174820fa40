/*
 * Wraps each engine relay as a card whose health, role, rate and uptime are derived from its flags
 * and stats on every read. A card's IsSelected change reaches two listeners: the callback the page
 * passes in, and CountryGroupViewModel, which re-raises its tri-state IsAllSelected so a group
 * check box and its cards stay in step. Matches decides which cards a search keeps.
 */
using System.ComponentModel;
using System.Windows.Input;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using OnionHopV3.App.Helpers;
using OnionHopV3.Core.Models;

namespace OnionHopV3.App.ViewModels;

/// <summary>A country chip of the Relays filter; its command turns the country's filter on or off.</summary>
public sealed record CountryChipViewModel(string Label, ICommand ToggleCommand);

/// <summary>One relay card.</summary>
public sealed partial class RelayItemViewModel(RelayInfo info, Action<RelayItemViewModel> selected) : ObservableObject
{
    static readonly IBrush Healthy = new SolidColorBrush(Color.Parse("#2E9E5B"));
    static readonly IBrush Slow = new SolidColorBrush(Color.Parse("#C98A1B"));
    static readonly IBrush Offline = new SolidColorBrush(Color.Parse("#C8453B"));
    static readonly IBrush Unselected = new SolidColorBrush(Color.Parse("#33FFFFFF"));

    public RelayInfo Info { get; } = info;
    public string Fingerprint => Info.Fingerprint;
    public string DisplayName => Info.Nickname;
    public string Address => Info.Address;
    public IEnumerable<string> Flags => Info.Flags;

    /// <summary>A relay that isn't running is offline; one without the Fast flag is slow.</summary>
    public string HealthLabel => !Info.Flags.Contains("Running") ? "Offline" : Info.Flags.Contains("Fast") ? "Healthy" : "Slow";
    /// <summary>
    /// Keys on the label text, so any label other than Offline or Slow gets the healthy brush.
    /// </summary>
    public IBrush HealthColor => HealthLabel switch { "Offline" => Offline, "Slow" => Slow, _ => Healthy };
    public IBrush BorderBrush => IsSelected ? HealthColor : Unselected;

    /// <summary>
    /// Exit is tested first, so a relay flagged both Exit and Guard shows Exit; one with neither is
    /// Middle.
    /// </summary>
    public string TargetDisplay => Info.Flags.Contains("Exit") ? "Exit" : Info.Flags.Contains("Guard") ? "Guard" : "Middle";
    public string MetricsDisplay => Format.Rate(Info.Bandwidth);
    public string RuntimeDisplay => Info.Platform;
    public string UptimeDisplay => Format.Duration(TimeSpan.FromSeconds(Info.UptimeSeconds));

    [ObservableProperty, NotifyPropertyChangedFor(nameof(BorderBrush))]
    public partial bool IsSelected { get; set; }

    /// <summary>
    /// The generated setter calls this only when the value really changes, after storing it, so the
    /// callback sees the new state for both checking and clearing.
    /// </summary>
    partial void OnIsSelectedChanged(bool value) => selected(this);

    /// <summary>
    /// Empty text matches every relay; otherwise the name, address or fingerprint must contain it,
    /// ignoring case.
    /// </summary>
    public bool Matches(string text) => text.Length == 0
        || DisplayName.Contains(text, StringComparison.OrdinalIgnoreCase)
        || Address.Contains(text, StringComparison.OrdinalIgnoreCase)
        || Fingerprint.Contains(text, StringComparison.OrdinalIgnoreCase);
}

/// <summary>The relays of one country; its check box selects them all (null while only some are).</summary>
public sealed class CountryGroupViewModel : ObservableObject
{
    public CountryGroupViewModel(string countryName, IReadOnlyList<RelayItemViewModel> items)
    {
        CountryName = countryName;
        Items = items;
        // Each card's IsSelected change is passed on as a change of IsAllSelected so the bound
        // check box redraws.
        foreach (var item in items)
            item.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(RelayItemViewModel.IsSelected)) OnPropertyChanged(nameof(IsAllSelected));
            };
    }

    /// <summary>No flag images ship with the app; the flag stays a blank placeholder.</summary>
    public IImage? Flag => null;
    public string CountryName { get; }
    public int RelayCount => Items.Count;
    public IReadOnlyList<RelayItemViewModel> Items { get; }

    public bool? IsAllSelected
    {
        // All checked gives true, some gives null and none gives false; an empty list gives true
        // because All holds on empty.
        get => Items.All(i => i.IsSelected) ? true : Items.Any(i => i.IsSelected) ? null : false;
        set
        {
            // Null and false both clear every card; each card that is set raises its own change
            // and calls the page callback.
            foreach (var item in Items) item.IsSelected = value == true;
        }
    }
}
