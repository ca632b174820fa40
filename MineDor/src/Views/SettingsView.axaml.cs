/*
 * Code-behind for the settings view; it only loads its XAML.
 */
using Avalonia.Controls;

namespace MineDor.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
