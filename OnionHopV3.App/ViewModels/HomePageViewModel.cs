/*
 * Shows the routing engine's state on the Home page and passes the user's actions to it. A
 * dispatcher timer calls PollAsync every half second. Each poll loads the engine's option lists
 * once, reads the status, and maps it onto the bound properties in Apply. It also fetches the exit
 * IP when a connection starts and clears it when one ends. Every command goes through RunAsync,
 * which keeps any failure for the status detail and then polls at once. Option picks go back to
 * the engine as complete settings through a chain of saves, and are held back while the engine's
 * own settings load.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OnionHopV3.App.Controls;
using OnionHopV3.App.Helpers;
using OnionHopV3.Core.Models;
using OnionHopV3.Core.Services;

namespace OnionHopV3.App.ViewModels;

/// <summary>
/// The Home page: polls the engine's status twice a second and drives connect, identity, bridges,
/// system proxy and the routing preferences that the engine keeps. HomePageView binds to
/// "ViewModel.*", which is this object.
/// </summary>
public sealed partial class HomePageViewModel : ObservableObject
{
    readonly EngineClient _engine;
    /// <summary>
    /// _polling stops polls from overlapping; _loading holds back saves during LoadSettingsAsync;
    /// _hasSettings records that the option lists have arrived; _systemProxy is the proxy state
    /// from the last status.
    /// </summary>
    bool _polling, _loading, _hasSettings, _systemProxy;
    string _state = "";
    /// <summary>
    /// The message of the last failed command. While it is set, Apply shows it in place of the
    /// state's own detail.
    /// </summary>
    string? _commandError;
    /// <summary>
    /// The last save in the chain; each new save waits for it.
    /// </summary>
    Task _saving = Task.CompletedTask;
    /// <summary>
    /// The highest rates seen so far, used to scale the load bars; they only grow.
    /// </summary>
    double _peakDownload, _peakUpload;

    public HomePageViewModel(EngineClient engine, AppState state)
    {
        _engine = engine;
        State = state;
        State.PropertyChanged += (_, e) =>
        {
            // Re-raises a change of the shared CurrentIp as this object's CurrentIp, so bindings
            // to it update.
            if (e.PropertyName == nameof(AppState.CurrentIp)) OnPropertyChanged(nameof(CurrentIp));
        };
        // The timer ticks on the UI thread. A tick that arrives while a poll is still awaiting is
        // skipped by the _polling check.
        new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, async (_, _) => await PollAsync()).Start();
    }

    public AppState State { get; }
    public HomePageViewModel ViewModel => this;
    public string? CurrentIp => State.CurrentIp;

    [ObservableProperty] public partial string StatusText { get; set; } = "";
    [ObservableProperty] public partial StatusTone StatusTone { get; set; }
    [ObservableProperty] public partial string StatusHeadline { get; set; } = "";
    [ObservableProperty] public partial string StatusDetail { get; set; } = "";
    [ObservableProperty] public partial bool ShowConnect { get; set; } = true;
    [ObservableProperty] public partial bool ShowDisconnect { get; set; }
    [ObservableProperty] public partial bool ShowCancel { get; set; }
    [ObservableProperty] public partial bool IsBootstrapping { get; set; }
    [ObservableProperty] public partial double BootstrapProgress { get; set; }
    [ObservableProperty] public partial bool IsUpdatingBridges { get; set; }
    [ObservableProperty] public partial string BridgeStatusText { get; set; } = "";
    [ObservableProperty] public partial bool ShowSystemProxyToggle { get; set; }
    [ObservableProperty] public partial bool CanToggleSystemProxy { get; set; }
    [ObservableProperty] public partial string SystemProxyButtonText { get; set; } = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasIpLocation))]
    public partial string IpLocation { get; set; } = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasIpDetails))]
    public partial string IpDetails { get; set; } = "";
    /// <summary>
    /// Raised through NotifyPropertyChangedFor on IpLocation, so the view can hide an empty line.
    /// </summary>
    public bool HasIpLocation => IpLocation.Length > 0;
    public bool HasIpDetails => IpDetails.Length > 0;

    [ObservableProperty] public partial IReadOnlyList<EngineOption> EngineModes { get; set; } = [];
    [ObservableProperty] public partial EngineOption? SelectedEngineMode { get; set; }
    [ObservableProperty] public partial string EngineModeDescription { get; set; } = "";
    [ObservableProperty] public partial bool SmartConnectEnabled { get; set; }
    [ObservableProperty] public partial IReadOnlyList<EngineOption> RoutingModes { get; set; } = [];
    [ObservableProperty] public partial EngineOption? SelectedRoutingMode { get; set; }
    [ObservableProperty] public partial IReadOnlyList<EngineOption> ExitLocations { get; set; } = [];
    [ObservableProperty] public partial EngineOption? SelectedExitLocation { get; set; }
    [ObservableProperty] public partial IReadOnlyList<EngineOption> BridgeSources { get; set; } = [];
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowBridgeControls))]
    public partial EngineOption? SelectedBridgeSource { get; set; }
    /// <summary>
    /// Bridge controls are hidden when no source is picked or the source's Id is "none".
    /// </summary>
    public bool ShowBridgeControls => SelectedBridgeSource is { Id: not "none" };

    [ObservableProperty] public partial string DownloadRateText { get; set; } = "";
    [ObservableProperty] public partial string UploadRateText { get; set; } = "";
    [ObservableProperty] public partial double DownloadLoad { get; set; }
    [ObservableProperty] public partial double UploadLoad { get; set; }
    [ObservableProperty] public partial string SessionTransferText { get; set; } = "";
    [ObservableProperty] public partial string SessionCircuitsText { get; set; } = "";
    [ObservableProperty] public partial string SessionIdentityChangesText { get; set; } = "";
    [ObservableProperty] public partial string SessionUptimeText { get; set; } = "";

    [ObservableProperty] public partial bool IsDownloadingComponents { get; set; }
    [ObservableProperty] public partial double ComponentDownloadProgress { get; set; }
    [ObservableProperty] public partial string ComponentDownloadStatus { get; set; } = "";

    /// <summary>
    /// Every command runs through RunAsync, so a failure shows in the status detail and a poll
    /// follows.
    /// </summary>
    [RelayCommand] Task Connect() => RunAsync(_engine.ConnectAsync);
    [RelayCommand] Task Disconnect() => RunAsync(_engine.DisconnectAsync);
    [RelayCommand] Task Cancel() => RunAsync(_engine.CancelAsync);
    [RelayCommand] Task UpdateBridges() => RunAsync(_engine.UpdateBridgesAsync);
    /// <summary>
    /// Sends the opposite of the proxy state from the last status.
    /// </summary>
    [RelayCommand] Task ToggleSystemProxy() => RunAsync(() => _engine.SetSystemProxyAsync(!_systemProxy));
    [RelayCommand] Task RefreshIp() => RunAsync(LoadExitIpAsync);

    /// <summary>
    /// Reads the exit IP again right after the identity change, so the shown address follows it.
    /// </summary>
    [RelayCommand]
    Task NewIdentity() => RunAsync(async () =>
    {
        await _engine.NewIdentityAsync();
        await LoadExitIpAsync();
    });

    async Task LoadExitIpAsync()
    {
        var exit = await _engine.GetExitIpAsync();
        // The IP goes into the shared AppState, where other pages read it.
        State.CurrentIp = exit.Ip;
        IpLocation = exit.Location;
        IpDetails = exit.Details;
    }

    /// <summary>Runs an engine call; its error stays in the status detail until a call succeeds.</summary>
    async Task RunAsync(Func<Task> action)
    {
        try
        {
            await action();
            // A success clears an earlier error, so the status detail goes back to the engine's
            // own text.
            _commandError = null;
        }
        catch (Exception ex)
        {
            // Kept so that Apply, which runs on every poll, keeps showing the error.
            _commandError = ex.Message;
            StatusDetail = ex.Message;
        }
        // The status refreshes at once. If a poll is already running, this call returns and the
        // next tick does the refresh.
        await PollAsync();
    }

    async Task PollAsync()
    {
        // Commands and timer ticks both run on the UI thread, so a plain bool is enough to prevent
        // overlapping polls.
        if (_polling) return;
        _polling = true;
        try
        {
            // The lists load on the first successful poll. If GetConfigAsync throws, _hasSettings
            // stays false and the next poll tries again.
            if (!_hasSettings) await LoadSettingsAsync();
            var status = await _engine.GetStatusAsync();
            // Comparing the old and new state finds the moment a connection starts or ends.
            var was = _state;
            _state = status.State;
            Apply(status);
            // For example, going from Bootstrapping to Connected fetches the exit IP once. Later
            // polls that stay Connected do not fetch it again. Going from Connected to
            // Disconnected clears the IP, location and details.
            if (_state == "Connected" && was != "Connected") await LoadExitIpAsync();
            else if (_state != "Connected" && was == "Connected") (State.CurrentIp, IpLocation, IpDetails) = (null, "", "");
        }
        catch (Exception ex)
        {
            // An empty state means the next poll that sees Connected counts it as a new
            // connection. If fetching the exit IP failed, that poll fetches it again.
            _state = "";
            (StatusText, StatusTone, StatusHeadline, StatusDetail) = ("Engine unavailable", StatusTone.Danger, "The routing engine does not answer", ex.Message);
            (ShowConnect, ShowDisconnect, ShowCancel, IsBootstrapping, CanToggleSystemProxy) = (true, false, false, false, false);
            (State.CurrentIp, IpLocation, IpDetails) = (null, "", "");
        }
        finally
        {
            // Cleared in finally, so a failed poll does not block later ones.
            _polling = false;
        }
    }

    void Apply(EngineStatus status)
    {
        // Any state not named here shows as Disconnected. Progress uses percent format, so 0.42
        // shows as about 42 percent.
        string detail;
        (StatusText, StatusTone, StatusHeadline, detail) = status.State switch
        {
            "Connected" => ("Connected", StatusTone.Success, "Your traffic goes through the onion network", $"{status.Circuits} circuits open"),
            "Bootstrapping" => ("Connecting", StatusTone.Warning, $"Connecting… {status.Progress:P0}", status.Summary),
            "Downloading" => ("Preparing", StatusTone.Info, "Downloading components", status.ComponentStatus),
            _ => ("Disconnected", StatusTone.Neutral, "Not connected", "Connect to route your traffic through the onion network"),
        };
        // A pending command error overrides the detail of the state.
        StatusDetail = _commandError ?? detail;
        // Connect is offered only when the state is exactly "Disconnected".
        ShowConnect = status.State == "Disconnected";
        ShowDisconnect = status.State == "Connected";
        ShowCancel = status.State is "Bootstrapping" or "Downloading";
        IsBootstrapping = status.State == "Bootstrapping";
        BootstrapProgress = status.Progress;

        IsUpdatingBridges = status.BridgesUpdating;
        BridgeStatusText = status.BridgesUpdating ? "Updating bridges…" : status.BridgeStatus;
        // ToggleSystemProxy uses this value to know which way to switch.
        _systemProxy = status.SystemProxy;
        ShowSystemProxyToggle = status.SystemProxySupported;
        // The proxy can be switched only while connected, even when the platform supports it.
        CanToggleSystemProxy = status.State == "Connected";
        SystemProxyButtonText = status.SystemProxy ? "Disable system proxy" : "Enable system proxy";

        // Each bar shows its rate as a fraction of the highest rate seen so far.
        _peakDownload = Math.Max(_peakDownload, status.DownloadRate);
        _peakUpload = Math.Max(_peakUpload, status.UploadRate);
        // For example, with a peak of 200 and a current rate of 50 the bar is 0.25. The first
        // nonzero rate sets the peak, so its bar is 1. While both are zero the bar is 0, which
        // avoids dividing by zero.
        DownloadLoad = _peakDownload > 0 ? status.DownloadRate / _peakDownload : 0;
        UploadLoad = _peakUpload > 0 ? status.UploadRate / _peakUpload : 0;
        DownloadRateText = Format.Rate(status.DownloadRate);
        UploadRateText = Format.Rate(status.UploadRate);
        // Shows the total of bytes read and written in this session.
        SessionTransferText = Format.Bytes(status.BytesRead + status.BytesWritten);
        SessionCircuitsText = status.Circuits.ToString();
        SessionIdentityChangesText = status.IdentityChanges.ToString();
        SessionUptimeText = Format.Duration(TimeSpan.FromSeconds(status.UptimeSeconds));

        IsDownloadingComponents = status.ComponentActive;
        ComponentDownloadProgress = status.ComponentProgress;
        ComponentDownloadStatus = status.ComponentStatus;
    }

    async Task LoadSettingsAsync()
    {
        var config = await _engine.GetConfigAsync();
        // Set only after the config has arrived. The Selected* assignments below trigger
        // SaveSettings, which must not send the engine's own values back to it.
        _loading = true;
        (EngineModes, RoutingModes, ExitLocations, BridgeSources) = (config.EngineModes, config.RoutingModes, config.ExitLocations, config.BridgeSources);
        var selected = config.Selected;
        // FirstOrDefault gives null when the engine's selected Id is not among its options. A null
        // pick holds back every save until the user picks one.
        SelectedEngineMode = config.EngineModes.FirstOrDefault(o => o.Id == selected.EngineMode);
        SelectedRoutingMode = config.RoutingModes.FirstOrDefault(o => o.Id == selected.RoutingMode);
        SelectedExitLocation = config.ExitLocations.FirstOrDefault(o => o.Id == selected.ExitLocation);
        SelectedBridgeSource = config.BridgeSources.FirstOrDefault(o => o.Id == selected.BridgeSource);
        SmartConnectEnabled = selected.SmartConnect;
        _loading = false;
        // Set last, so a failure above leaves the load to be retried on the next poll.
        _hasSettings = true;
    }

    partial void OnSelectedEngineModeChanged(EngineOption? value)
    {
        EngineModeDescription = value?.Description ?? "";
        // Updates the description shown for the mode before saving.
        SaveSettings();
    }

    partial void OnSmartConnectEnabledChanged(bool value) => SaveSettings();
    partial void OnSelectedRoutingModeChanged(EngineOption? value) => SaveSettings();
    partial void OnSelectedExitLocationChanged(EngineOption? value) => SaveSettings();
    partial void OnSelectedBridgeSourceChanged(EngineOption? value) => SaveSettings();

    /// <summary>Sends a pick to the engine, which keeps it; nothing is sent while the engine's own settings load.</summary>
    void SaveSettings()
    {
        // A save carries all five settings, so it waits until all four picks exist.
        if (_loading || SelectedEngineMode is null || SelectedRoutingMode is null || SelectedExitLocation is null || SelectedBridgeSource is null) return;
        var settings = new EngineSettings(SelectedEngineMode.Id, SmartConnectEnabled, SelectedRoutingMode.Id, SelectedExitLocation.Id, SelectedBridgeSource.Id);
        // Each save is chained after the one before it, and _saving always holds the newest. If
        // the user picks A and then B quickly, B's save waits for A's, so the engine ends up with
        // B.
        _saving = SaveAfterAsync(_saving, settings);
    }

    /// <summary>Saves wait for the one before, so the engine keeps the last pick.</summary>
    async Task SaveAfterAsync(Task previous, EngineSettings settings)
    {
        // RunAsync catches the engine's errors, so the earlier save never faults and a failed save
        // does not stop later ones.
        await previous;
        // A save failure shows in the status detail like any command error, and a poll follows it.
        await RunAsync(() => _engine.SaveSettingsAsync(settings));
    }
}
