using CommunityToolkit.Mvvm.ComponentModel;

namespace OnionHopV3.App.Resources.Localization;

/// <summary>The Relays page's texts, bound as Token.* from the one Instance.</summary>
public sealed partial class LocalizationService : ObservableObject
{
    public static LocalizationService Instance { get; } = new();

    [ObservableProperty] public partial LocalizationTokens Token { get; set; } = new();
}

/// <summary>English texts; another language is another instance set as Token.</summary>
public sealed record LocalizationTokens
{
    public string RelaysTitle { get; init; } = "Relays";
    public string RelaysSubtitle { get; init; } = "Relays the engine knows, by country";
    public string RefreshButton { get; init; } = "Refresh";
    public string ManageRelaysButton { get; init; } = "Pin selected";
    public string DiskUsageLabel { get; init; } = "Engine data on disk";
    public string AvailableLabel { get; init; } = "Available";
    public string FilterPlaceholder { get; init; } = "Search by name, address or fingerprint";
    public string ClearFiltersButton { get; init; } = "Clear";
    public string CountriesTitle { get; init; } = "COUNTRIES";
    public string SelectAllInCountry { get; init; } = "Select all in this country";
    public string CardTargetLabel { get; init; } = "ROLE";
    public string CardMetricsLabel { get; init; } = "BANDWIDTH";
    public string CardRuntimeLabel { get; init; } = "RUNTIME";
    public string CardUptimeLabel { get; init; } = "UPTIME";
}
