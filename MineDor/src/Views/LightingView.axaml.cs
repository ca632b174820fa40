/*
 * Code-behind for the lighting view that loads its XAML layout and, when given the main window
 * view model, binds to it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Data.Converters;
using MineDor.ViewModels;
using FluentAvalonia.UI.Controls;
using NAudio.Wave;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.Media.Imaging;

namespace MineDor.Views;

public partial class LightingView : UserControl
{
    public LightingView(MainWindowViewModel viewModel)
    {
        InitializeComponent();
        // Assigned after InitializeComponent, so the loaded XAML bindings resolve against this
        // view model.
        DataContext = viewModel;
    }

    /// <summary>
    /// Leaves DataContext unset, so it is inherited from the parent control.
    /// </summary>
    public LightingView()
    {
        InitializeComponent();
    }

    private void ColorPickerButton_OnFlyoutConfirmed(object? sender, ColorChangedEventArgs args)
    {

    }
}
