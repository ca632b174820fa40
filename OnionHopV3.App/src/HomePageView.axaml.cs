/*
 * Code-behind for the home page view: a click copies the view model's current IP to the clipboard,
 * passing its clipboard-protection setting along.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using OnionHopV3.App.Services;
using OnionHopV3.App.ViewModels;

namespace OnionHopV3.App.Views;

public partial class HomePageView : UserControl
{
    public HomePageView()
    {
        InitializeComponent();
    }

    private async void OnCopyIpClick(object? sender, RoutedEventArgs e)
    {
        // Any other DataContext, including null, makes the click do nothing.
        if (DataContext is HomePageViewModel vm)
        {
            await ClipboardHelper.SetTextAsync(this, vm.State.CurrentIp, vm.State.ClipboardProtectionEnabled);
        }
    }
}
