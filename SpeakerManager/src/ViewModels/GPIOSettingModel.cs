/*
 * Pushes both pin functions and both preset indices to the device whenever any observable property
 * here changes, sending all four values together in one payload. A pin whose function is 3 also
 * shows its preset choice.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SpeakerManager.ViewModels
{
    public partial class GPIOSettingModel : ViewModelBase
    {

        [ObservableProperty]
        int _gpio1;     
        [ObservableProperty]
        int _gpio2;       
        [ObservableProperty]
        int _presetIndex1;
        [ObservableProperty]
        int _presetIndex2;
        [ObservableProperty]
        bool _isPresetVisible1;
        [ObservableProperty]
        bool _isPresetVisible2;
        DeviceViewModel DeviceViewModel { get; }
        public GPIOSettingModel(DeviceViewModel deviceViewModel)
        {
            DeviceViewModel = deviceViewModel;
            this.PropertyChanged += SettingModel_PropertyChanged;
        }
        /// <summary>
        /// Re-entrancy guard. Assigning IsPresetVisible1/2 below raises PropertyChanged again, and
        /// without this flag each change would recurse and send extra payloads.
        /// </summary>
        bool isChanged = false;
        private void SettingModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (isChanged)
                return;
            isChanged = true;
            IsPresetVisible1 = this.Gpio1 == 3;
            IsPresetVisible2 = this.Gpio2 == 3;
            var gpioConfig = new GpioConfigParamPayload();
            // A byte cast keeps only the low eight bits, so values above 255 wrap.
            gpioConfig.GpioFunction[0] = (byte)Gpio1;
            gpioConfig.GpioFunction[1] = (byte)Gpio2;
            gpioConfig.GpioPresetIndex[0] = (byte)PresetIndex1;
            gpioConfig.GpioPresetIndex[1] = (byte)PresetIndex2;
            this.DeviceViewModel?.SendPayLoad(DspControlType.GPIOConfigControlCmd, gpioConfig);
            isChanged = false;
        }
    }
}
