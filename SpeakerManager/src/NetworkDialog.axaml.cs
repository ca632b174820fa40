/*
 * Fills the network dialog's radio buttons and address fields from a NetworkModel once the control
 * has loaded; the address panel's enabled state then follows StaticRadioButton through the XAML
 * binding.
 */
using System.Resources;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views.Dialogs;

namespace SpeakerManager
{
    public partial class NetworkDialog : UserControl
    {
        public NetworkDialog()
        {
            InitializeComponent();
            // Filling happens on Loaded rather than in the constructor, so a DataContext assigned
            // after construction is still picked up.
            Loaded += NetworkDialog_Loaded;
        }

        private void NetworkDialog_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is NetworkModel networkModel)
            {
                // If IpConfigMode is neither Auto nor Manual, both buttons stay unchecked and the
                // address panel stays disabled.
                DynamicRadioButton.IsChecked = networkModel.IpConfigMode == IPConfigMode.Auto;
                StaticRadioButton.IsChecked = networkModel.IpConfigMode == IPConfigMode.Manual;
                IpAddressTextBox.Text = networkModel.IpAddress;
                GatewayTextBox.Text = networkModel.Gateway;
                MaskTextBox.Text = networkModel.Mask;
            }
        }
    }
}
