/*
 * Code-behind for the device settings view: it handles the rename button, the two network Edit
 * buttons and a hidden info-refresh button. All handlers reach the device through the
 * SettingViewModel held in DataContext. Each edit opens a FluentAvalonia ContentDialog and waits
 * for it to close. On OK it checks the input, packs it into a protocol payload and sends it with
 * SendPayLoad. The main-network and audio-network edits share one NetworkDialog layout and the
 * same steps, and differ only in the model they show and the command they send.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using SpeakerManager.Assets;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using SpeakerManager.ViewModels;
using SpeakerManager.Views.Dialogs;
using System;

namespace SpeakerManager.Views;

public partial class SettingView : UserControl
{
    public SettingView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Renames the device: shows a RenameDialog, checks the entered name and sends it as a
    /// DeviceNameConfigCmd payload.
    /// </summary>
    private async void Button_Click(object sender, RoutedEventArgs e)
    {
        FAContentDialog contentDialog = new FAContentDialog
        {
            Title = Assets.Resources.GetString("Rename"),
            PrimaryButtonText = Assets.Resources.GetString("OK"),
            CloseButtonText = Assets.Resources.GetString("Cancel"),
            BorderThickness = new Avalonia.Thickness(2)
        };
        // The dialog gets the view's DataContext so it binds to the same SettingViewModel; its
        // text is read through GetName only after OK.
        RenameDialog renameDialog = new RenameDialog{ DataContext = this.DataContext };
        contentDialog.Content = renameDialog;
        contentDialog.Background = new SolidColorBrush(Color.Parse("#FF1C262F"), 1);
        FAContentDialogResult result = await contentDialog.ShowAsync();
        if (result == FAContentDialogResult.Primary)
        {
            SettingViewModel? vm = this.DataContext as SettingViewModel;
            if (vm != null)
            {
                string newDeviceName = renameDialog.GetName();
                // Names must be ASCII and at most 20 characters: a 20-character name is sent, a
                // 21-character one shows InvalidName and nothing is sent.
                if(!StringHelper.IsAllAscii(newDeviceName) || newDeviceName.Length >= 21)
                {
                    await MessageContentDialog.ShowMessage(Assets.Resources.GetString("InvalidName"));
                    return;
                }
                NetworkDeviceNamePayload  namePayload = new NetworkDeviceNamePayload();
                byte[] tmp = System.Text.Encoding.ASCII.GetBytes(newDeviceName);
                // Only tmp.Length bytes are written, so the name fills the start of the DeviceName
                // array.
                System.Array.Copy(tmp, namePayload.DeviceName, tmp.Length);
                // DeviceInfo.DeviceName is not changed here, so the shown name only changes if the
                // view model updates it.
                vm.SendPayLoad(DspControlType.DeviceNameConfigCmd, namePayload);
            }
        }
    }
    /// <summary>
    /// Copies the addresses the user entered into the bound model, so the panel shows them without
    /// asking the device. IpConfig is left as it was.
    /// </summary>
    private void UpdateNetworkModel(NetworkModel networkModel, string ip, string gate, string mask)
    {
        networkModel.IpAddress = ip;
        networkModel.Gateway = gate;
        networkModel.Mask = mask;
    }

    /// <summary>
    /// Edits the main network settings: shows NetworkSetting bound to NetworkModel, checks the
    /// fields, sends DeviceNetworkConfigCmd, then marks a network link as disconnected.
    /// </summary>
    private async void EditButton1_Click(object sender, RoutedEventArgs e)
    {
        object? dataContext = DataContext;
        SettingViewModel? setting = dataContext as SettingViewModel;
        if (setting != null)
        {
            FAContentDialog contentDialog = new FAContentDialog
            {
                Title = Assets.Resources.GetString("NetworkSetting"),
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new Avalonia.Thickness(2)
            };
            NetworkDialog networkDialog = new NetworkDialog{};
            networkDialog.Width = 300;
            networkDialog.Height = 260;
            contentDialog.Content = networkDialog;
            // Set on the dialog itself, so the NetworkDialog content inherits NetworkModel and
            // opens with the current values.
            contentDialog.DataContext = setting.NetworkModel;
            contentDialog.Background = new SolidColorBrush(Color.Parse("#FF1C262F"), 1);
            FAContentDialogResult result = await contentDialog.ShowAsync();
            if (result == FAContentDialogResult.Primary)
            {
                // DataContext is read again after the await, so the payload goes to the view model
                // that is current when the dialog closes.
                dataContext = DataContext;
                SettingViewModel? vm = dataContext as SettingViewModel;
                if (vm != null)
                {
                    string ip = networkDialog.IpAddressTextBox.Text;
                    string netMask = networkDialog.MaskTextBox.Text;
                    string gate = networkDialog.GatewayTextBox.Text;
                    // Only an explicit true counts as automatic, so an unchecked or null state
                    // sends 0, meaning fixed addresses.
                    int dhcp = networkDialog.DynamicRadioButton.IsChecked == true ? 1 : 0;
                    // The address check only blocks the send in fixed mode. With Dynamic checked,
                    // invalid or empty fields still go out with DHCP = 1.
                    if(!NetHelper.IsValidIP(ip) || !NetHelper.IsValidIP(netMask) || !NetHelper.IsValidIP(gate))
                    {
                        if(networkDialog.DynamicRadioButton.IsChecked != true)
                        {
                            await MessageContentDialog.ShowMessage(Assets.Resources.GetString("InvalidIP"));
                            return;
                        }
                    }
                    NetworkSetupParamPayload networkPayload = new NetworkSetupParamPayload();
                    NetHelper.StringCopyToIPBytes(ip, networkPayload.IP);
                    NetHelper.StringCopyToIPBytes(gate, networkPayload.Gateway);
                    NetHelper.StringCopyToIPBytes(netMask, networkPayload.Netmask);
                    networkPayload.DHCP = (byte)dhcp;
                    vm.SendPayLoad(DspControlType.DeviceNetworkConfigCmd, networkPayload);
                    // A new address on the link in use breaks the connection. IsConnected is
                    // cleared only when the connection runs over the network, after the user
                    // closes the DisconnectedTip message.
                    await MessageContentDialog.ShowMessage(Assets.Resources.GetString("DisconnectedTip"));
                    if(vm.DeviceViewModel.ConnectStatusViewModel.SendInfo.CommunicationDataType == CommunicationDataType.NetWork)
                    {
                        vm.DeviceViewModel.ConnectStatusViewModel.IsConnected = false;
                    }
                    UpdateNetworkModel(setting.NetworkModel, ip, gate, netMask);
                }
            }
        }
    }

    /// <summary>
    /// Same steps as EditButton1_Click, but for the audio network. The NetworkDialog itself is
    /// bound to DanteNetworkModel, and DanteNetworkConfigCmd is sent. The connection is still
    /// marked lost for a network link.
    /// </summary>
    private async void EditButton2_Click(object sender, RoutedEventArgs e)
    {
        object? dataContext = DataContext;
        SettingViewModel? setting = dataContext as SettingViewModel;
        if (setting != null)
        {
            FAContentDialog contentDialog = new FAContentDialog
            {
                PrimaryButtonText = Assets.Resources.GetString("OK"),
                CloseButtonText = Assets.Resources.GetString("Cancel"),
                BorderThickness = new Avalonia.Thickness(2)
            };
            NetworkDialog networkDialog = new NetworkDialog { };
            networkDialog.Width = 300;
            networkDialog.Height = 260;
            networkDialog.DataContext = setting.DanteNetworkModel;
            contentDialog.Content = networkDialog;          
            contentDialog.Background = new SolidColorBrush(Color.Parse("#FF1C262F"), 1);
            FAContentDialogResult result = await contentDialog.ShowAsync();
            if (result == FAContentDialogResult.Primary)
            {
                dataContext = DataContext;
                SettingViewModel? vm = dataContext as SettingViewModel;
                if (vm != null)
                {
                    string ip = networkDialog.IpAddressTextBox.Text;
                    string netMask = networkDialog.MaskTextBox.Text;
                    string gate = networkDialog.GatewayTextBox.Text;
                    int dhcp = networkDialog.DynamicRadioButton.IsChecked == true ? 1 : 0;
                    if (!NetHelper.IsValidIP(ip) || !NetHelper.IsValidIP(netMask) || !NetHelper.IsValidIP(gate))
                    {
                        if (networkDialog.DynamicRadioButton.IsChecked != true)
                        {
                            await MessageContentDialog.ShowMessage(Assets.Resources.GetString("InvalidIP"));
                            return;
                        }
                    }
                    NetworkSetupParamPayload networkPayload = new NetworkSetupParamPayload();
                    NetHelper.StringCopyToIPBytes(ip, networkPayload.IP);
                    NetHelper.StringCopyToIPBytes(gate, networkPayload.Gateway);
                    NetHelper.StringCopyToIPBytes(netMask, networkPayload.Netmask);
                    networkPayload.DHCP = (byte)dhcp;
                    vm.SendPayLoad(DspControlType.DanteNetworkConfigCmd, networkPayload);
                    await MessageContentDialog.ShowMessage(Assets.Resources.GetString("DisconnectedTip"));
                    if (vm.DeviceViewModel.ConnectStatusViewModel.SendInfo.CommunicationDataType == CommunicationDataType.NetWork)
                    {
                        vm.DeviceViewModel.ConnectStatusViewModel.IsConnected = false;
                    }
                    UpdateNetworkModel(setting.DanteNetworkModel, ip, gate, netMask);
                }
            }
        }
    }
    /// <summary>
    /// The LCD off-time radio buttons reach LcdModel through their IsChecked bindings; this handler
    /// adds nothing to that.
    /// </summary>
    private void RadioButton_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Handler for the hidden icon button. It asks USBInfoViewModel to query the device info again,
    /// and does nothing when there is no view model or no USBInfoViewModel.
    /// </summary>
    private void Button_Click_1(object? sender, RoutedEventArgs e)
    {
        SettingViewModel vm = this.DataContext as SettingViewModel;
        if (vm != null && vm.DeviceViewModel.DeviceTypeViewModel.USBInfoViewModel != null)
        {
            vm.DeviceViewModel.DeviceTypeViewModel.USBInfoViewModel.QueryDeviceInfo();
        }
    }
}
