/*
 * Holds an integer key and its matching string, each exposed as a generated property that raises
 * change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SpeakerManager.ViewModels;

/// <summary>
/// Used to map key/value pairs.
/// A key and StringValue can have a one-to-one mapping relationship
/// </summary>
public partial class IntMapString : ViewModelBase
{
    [ObservableProperty] private int _keyValue;
    [ObservableProperty] private string _stringValue;
}
