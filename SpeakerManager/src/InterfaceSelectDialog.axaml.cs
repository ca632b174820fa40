/*
 * Code-behind for the adapter picker. When the dialog loads, it preselects the view model's
 * current adapter. It fills the IP, MAC and status text whenever the selection changes. A caller
 * can check IsValidSelection and then call SetCurrentNetworkInterface to write the choice back to
 * MainViewModel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SpeakerManager.Assets;
using SpeakerManager.ViewModels;

namespace SpeakerManager;

public partial class InterfaceSelectDialog : UserControl
{
    public InterfaceSelectDialog()
    {
        InitializeComponent();
        // The preselection waits for Loaded so that the DataContext given by the host is
        // available.
        Loaded += InterfaceSelectDialog_Loaded;
    }

    private void InterfaceSelectDialog_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MainViewModel viewModel)
        {
            // Setting SelectedItem raises SelectionChanged, which fills the detail fields. If the
            // current adapter is null, nothing is selected and the fields stay blank.
            comboBox.SelectedItem = viewModel.CurrentNetworkInterface;
        }
    }

    public void SetCurrentNetworkInterface()
    {
        if (DataContext is MainViewModel viewModel)
        {
            if (comboBox.SelectedItem is NetworkInterfaceViewModel networkInterfaceViewModel)
            {
                viewModel.CurrentNetworkInterface = networkInterfaceViewModel;
            }
        }
    }

    /// <summary>
    /// Returns true only when the selected adapter's status is Up. No selection or any other status
    /// gives false.
    /// </summary>
    public bool IsValidSelection()
    {
        if (comboBox.SelectedItem is NetworkInterfaceViewModel networkInterfaceViewModel)
        {
            if (networkInterfaceViewModel.NetworkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
            {
                return true;
            }
        }
        return false;
    }

    private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (comboBox.SelectedItem is NetworkInterfaceViewModel networkInterfaceViewModel)
        {
            ipTextBlock.Text = networkInterfaceViewModel.IpString;
            macTextBlock.Text = networkInterfaceViewModel.Mac;
            statusTextBlock.Text = networkInterfaceViewModel.NetworkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                ? Assets.Resources.GetString("OperationUp")
                : Assets.Resources.GetString("OperationDown");
        }
    }
}
