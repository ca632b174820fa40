using OnionHopV3.Core.Services;

namespace OnionHopV3.App.ViewModels;

/// <summary>The window's pages, all driving one engine and sharing one state.</summary>
public sealed class MainWindowViewModel(EngineClient engine)
{
    public AppState State { get; } = new();
    public HomePageViewModel Home => field ??= new(engine, State);
    public RelaysPageViewModel Relays => field ??= new(engine, State);
    public AppPickerViewModel AppPicker => field ??= new(engine);
}
