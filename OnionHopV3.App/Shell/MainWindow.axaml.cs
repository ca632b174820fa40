using Avalonia.Controls;

namespace OnionHopV3.App;

/// <summary>Home and Relays as tabs; the button at the top right opens the app picker.</summary>
public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
