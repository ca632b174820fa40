/*
 * Groups the device settings pages. The pin and display models get the shared device view model so
 * they can send commands, while both network models are built without it. SendPayLoad lets views
 * reach the device through this object.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Services;

namespace SpeakerManager.ViewModels
{
    public partial class SettingViewModel : ViewModelBase
    {
        [ObservableProperty]
        NetworkModel _networkModel;
        [ObservableProperty]
        NetworkModel _danteNetworkModel;
        [ObservableProperty]
        LCDSettingModel _lcdSettingModel;
        [ObservableProperty]
        GPIOSettingModel _gpioSettingModel;
        public SettingViewModel(DeviceViewModel deviceViewModel)
        {
            DeviceViewModel = deviceViewModel;
            GpioSettingModel = new GPIOSettingModel(deviceViewModel);
            NetworkModel = new NetworkModel();
            DanteNetworkModel = new NetworkModel();
            LcdSettingModel = new LCDSettingModel(deviceViewModel);
        }

        public DeviceViewModel DeviceViewModel { get; }
        /// <summary>
        /// Plain pass-through; DeviceViewModel is not null-checked here, unlike in
        /// GPIOSettingModel.
        /// </summary>
        public void SendPayLoad(DspControlType dspControlType, IPayload payload)
        {
            DeviceViewModel.SendPayLoad(dspControlType, payload);
        }
    }
}
