using Avalonia.Controls;
using MineDor.ViewModels;

namespace MineDor.Views;

public partial class LogViewerWindow : Window
{
    public LogViewerWindow()
    {
        InitializeComponent();
        // Each window creates its own view model, so log state isn't shared; its messages and file
        // pickers open over this window.
        DataContext = new LogViewerViewModel { DialogOwner = this };
    }
}
