using Avalonia.Controls;
using MineDor.ViewModels;

namespace MineDor.Views;

/// <summary>Asked before the app is uninstalled: remove its data folders or keep them. Either answer closes it.</summary>
public partial class UninstallDialogView : Window
{
    public UninstallDialogView()
    {
        InitializeComponent();
        var viewModel = new UninstallDialogViewModel();
        viewModel.DialogClosed += (_, _) => Close();
        DataContext = viewModel;
    }
}
