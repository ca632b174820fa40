using Avalonia.Controls;

namespace OnionHopV3.App.Views;

/// <summary>
/// The content of the "app picker" popup.
/// </summary>
public partial class AppPickerView : UserControl
{
    /// <summary>
    /// Loads AppPickerView.axaml; the DataContext must supply Items, IsEmpty and RescanCommand.
    /// </summary>
    public AppPickerView() => InitializeComponent();
}
