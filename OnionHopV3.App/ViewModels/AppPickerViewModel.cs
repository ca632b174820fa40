/*
 * Lists the applications the engine reports and lets the user choose a route for each one. The
 * picker asks the engine for its list when it is built and again on each Rescan. Each time it
 * rebuilds one item per app. Each item turns the chosen option's index into the route string at
 * the same index and sends it to the engine without waiting for a reply.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OnionHopV3.Core.Models;
using OnionHopV3.Core.Services;

namespace OnionHopV3.App.ViewModels;

/// <summary>The app picker: the applications the engine finds, each with the route its traffic takes.</summary>
public sealed partial class AppPickerViewModel : ObservableObject
{
    readonly EngineClient _engine;

    public AppPickerViewModel(EngineClient engine)
    {
        _engine = engine;
        // The first load is started and not awaited; a failing engine call is caught inside
        // Rescan.
        _ = Rescan();
    }

    public ObservableCollection<AppRouteItemViewModel> Items { get; } = [];

    [ObservableProperty] public partial bool IsEmpty { get; set; } = true;

    [RelayCommand]
    async Task Rescan()
    {
        AppRoute[] apps;
        try
        {
            apps = await _engine.GetAppsAsync();
        }
        catch (Exception)
        {
            // A failed fetch shows as an empty list, not as an error.
            apps = [];
        }
        Items.Clear();
        foreach (var app in apps) Items.Add(new AppRouteItemViewModel(_engine, app));
        IsEmpty = Items.Count == 0;
    }
}

/// <summary>One application; picking an option sends its route to the engine.</summary>
public sealed partial class AppRouteItemViewModel : ObservableObject
{
    static readonly string[] Routes = ["onion", "direct", "blocked"];
    readonly EngineClient _engine;
    readonly string _id;

    public AppRouteItemViewModel(EngineClient engine, AppRoute app)
    {
        (_id, Name, Detail) = (app.Id, app.Name, app.Detail);
        // A route that is not in Routes gives IndexOf -1, so it falls back to 0, the onion option.
        // Options holds the labels in the same order as Routes.
        SelectedIndex = Math.Max(0, Array.IndexOf(Routes, app.Route));
        _engine = engine; // set last, so the route read from the engine isn't sent back
    }

    public string Name { get; }
    public string Detail { get; }
    public IReadOnlyList<string> Options { get; } = ["Onion network", "Direct", "Blocked"];

    [ObservableProperty] public partial int SelectedIndex { get; set; }

    partial void OnSelectedIndexChanged(int oldValue, int newValue)
    {
        // Unchanged and negative indexes have no route to send.
        if (oldValue == newValue || newValue < 0 || _engine is null) return;
        // The empty continuation observes the task, so a failed send is dropped and the picked
        // option stays shown.
        _ = _engine.SetAppRouteAsync(_id, Routes[newValue]).ContinueWith(_ => { }, TaskScheduler.Default);
    }
}
