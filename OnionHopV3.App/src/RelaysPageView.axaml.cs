/*
 * Code-behind for the relays page, whose copy button puts the selected relay's fingerprint on the
 * clipboard, passing along the app state's clipboard protection setting.
 */
namespace OnionHopV3.App.Views;

using Avalonia.Controls;
using Avalonia.Interactivity;
using OnionHopV3.App.Services;
using OnionHopV3.App.ViewModels;

public partial class RelaysPageView : UserControl
{
    public RelaysPageView() { InitializeComponent(); }

    private async void OnCopyFingerprintClick(object sender, RoutedEventArgs e)
    {
        // Clicks do nothing unless the view model is bound and a relay is selected.
        if (DataContext is RelaysPageViewModel vm && vm.SelectedRelay is not null)
        {
            await ClipboardHelper.SetTextAsync(this, vm.SelectedRelay.Fingerprint, vm.State.ClipboardProtectionEnabled);
        }
    }
}
