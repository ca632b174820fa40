/*
 * Shows a device's expander, compressor and limiter flags as check boxes and writes the user's
 * choice back. Init fills the boxes from the DeviceViewModel in DataContext. SetValues copies them
 * into the given DeviceTypeViewModel, may save them to application settings, then sends the
 * device's security lock configuration.
 */
using Avalonia.Controls;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using SpeakerManager.ViewModels;

namespace SpeakerManager;

public partial class FeatureSettingDialog : UserControl
{
    public FeatureSettingDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Call after DataContext is set; if it is not a DeviceViewModel, the boxes keep their current
    /// state.
    /// </summary>
    public void Init()
    {
        var vm = this.DataContext as DeviceViewModel;
        if (vm != null)
        {
            expCheckBox.IsChecked = vm.DeviceTypeViewModel.IsHaveInputExpander;
            compCheckBox.IsChecked = vm.DeviceTypeViewModel.IsHaveInputCompressor;
            limiterCheckBox.IsChecked = vm.DeviceTypeViewModel.IsHaveOutputLimiter;
        }
    }

    public void SetValues(DeviceTypeViewModel deviceTypeViewModel)
    {
        deviceTypeViewModel.IsHaveOutputLimiter = limiterCheckBox.IsChecked.Value;
        deviceTypeViewModel.IsHaveInputExpander = expCheckBox.IsChecked.Value;
        deviceTypeViewModel.IsHaveInputCompressor = compCheckBox.IsChecked.Value; 
        // Settings are written only when the save box is ticked, with null counted as unticked,
        // and before Update runs.
        if ((saveCheckBox.IsChecked ?? false) == true)
            (global::Avalonia.Application.Current as App).WriteApplicationSettings(deviceTypeViewModel);
        deviceTypeViewModel.Update();
        var vm = this.DataContext as DeviceViewModel;
        if (vm != null)
        {
            ModuleSecurityLockPayload payload = vm.LockViewModel.LockViewModelToPayload();
            vm.SendPayLoad(DspControlType.SecurityLockConfigCmd, payload);
        }
    }
}
