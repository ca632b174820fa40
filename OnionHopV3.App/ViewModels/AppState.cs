using CommunityToolkit.Mvvm.ComponentModel;

namespace OnionHopV3.App.ViewModels;

/// <summary>State shared by the pages: the current exit IP and whether copies are cleared again.</summary>
public sealed partial class AppState : ObservableObject
{
    [ObservableProperty]
    public partial string? CurrentIp { get; set; }

    [ObservableProperty]
    public partial bool ClipboardProtectionEnabled { get; set; } = true;
}
