/*
 * Shows the first-run dialog window: it builds its own view model, sets it as the data context,
 * and closes itself when that view model raises its closed event.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using MineDor.ViewModels;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MineDor.Views;

public partial class FirstRunDialogView : Window
{
    public FirstRunDialogView()
    {
        InitializeComponent();
        
        // Create ViewModel manually
        var viewModel = new FirstRunDialogViewModel();
        DataContext = viewModel;
        
        // Subscribe to dialog closed event
        if (DataContext is FirstRunDialogViewModel vm)
        {
            vm.DialogClosed += OnDialogClosed;
        }
    }
    
    private void OnDialogClosed(object? sender, bool result)
    {
        // The bool result sent with the event is ignored here; the window closes whatever its
        // value.
        Close();
    }
    
    // Public property to access ViewModel
    public FirstRunDialogViewModel? ViewModel => DataContext as FirstRunDialogViewModel;
}
