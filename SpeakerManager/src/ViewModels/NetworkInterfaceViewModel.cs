/*
 * Wraps one local network adapter for display. The constructor stores only the adapter, so the
 * name, IP text, MAC, address and subnet mask stay unset until a caller assigns them.
 */
using System.Net;
using System.Net.NetworkInformation;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SpeakerManager.ViewModels;

public partial class NetworkInterfaceViewModel : ViewModelBase
{
    [ObservableProperty] private string _name;
    [ObservableProperty] private string _ipString;
    [ObservableProperty] private string _mac;

    public IPAddress? Address { get; set; }
    public IPAddress? SubMask { get; set; }

    public NetworkInterface NetworkInterface { get; }

    public NetworkInterfaceViewModel(NetworkInterface networkInterface)
    {
        NetworkInterface = networkInterface;
    }
}
