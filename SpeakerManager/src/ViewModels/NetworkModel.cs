/*
 * Holds a unit's network addressing as observable values (configuration mode, MAC, IP address,
 * mask and gateway) with no logic of its own.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;

namespace SpeakerManager.ViewModels;

public partial class NetworkModel : ViewModelBase
{
    [ObservableProperty]
    private IPConfigMode ipConfigMode;
    [ObservableProperty]
    private string mac;
    [ObservableProperty]
    private string ipAddress;
    [ObservableProperty]
    private string mask;
    [ObservableProperty]
    private string gateway;
}
