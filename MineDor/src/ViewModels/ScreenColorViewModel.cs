/*
 * Holds four corner colours as hex strings, each an observable property starting at "#FFFFFF"
 * until set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace MineDor.ViewModels
{
    public partial class ScreenColorViewModel : ObservableObject
    {
        [ObservableProperty] public string topLeft = "#FFFFFF"; // Default to white
        [ObservableProperty] public string topRight = "#FFFFFF";
        [ObservableProperty] public string bottomLeft = "#FFFFFF";
        [ObservableProperty] public string bottomRight = "#FFFFFF";
    }
}
