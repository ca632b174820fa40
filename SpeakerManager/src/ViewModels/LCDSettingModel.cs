/*
 * Mirrors the front-panel display's off-time, brightness and lock, and sends all three to the
 * device whenever any of them changes. The off-time is held both as a number of minutes and as one
 * flag per choice, and a single handler syncs each form from the other.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.ViewModels;

public partial class LCDSettingModel : ViewModelBase
{
    [ObservableProperty]
    private int offTime;
    [ObservableProperty]
    private int backLight;
    [ObservableProperty]
    private bool isClosed;
    [ObservableProperty]
    private bool is1Minute;
    [ObservableProperty]
    private bool is5Minute;
    [ObservableProperty]
    private bool is10Minute;
    [ObservableProperty]
    private bool is20Minute;
    [ObservableProperty]
    private bool isLockLCD;

    /// <summary>
    /// Re-entrancy guard that is set while the handler runs, so property changes made inside it
    /// return early and each outside change sends only one payload.
    /// </summary>
    private bool isChanged;

    private DeviceViewModel DeviceViewModel { get; }

    public LCDSettingModel(DeviceViewModel deviceViewModel)
    {
        PropertyChanged += LCDSettingModel_PropertyChanged;

        // The handler is already attached, but DeviceViewModel is still null, so the change raised
        // by IsClosed sends nothing; OffTime already starts at 0, so assigning 0 raises no event.
        OffTime = 0;
        IsClosed = true;
        DeviceViewModel = deviceViewModel;
    }

    private void LCDSettingModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (isChanged == true)
            return;

        isChanged = true;
        if (e.PropertyName == "OffTime")
        {
            // Only 0, 1, 5, 10 and 20 set a flag and clear the others, and any other value leaves
            // the flags as they are.
            if (OffTime is 0 or 1 or 5 or 10 or 20)
            {
                IsClosed = Is1Minute = Is5Minute = Is10Minute = Is20Minute = false;
            }
            if (OffTime == 0)
            {
                IsClosed = true;
            }
            if (OffTime == 1)
            {
                Is1Minute = true;
            }
            if (OffTime == 5)
            {
                Is5Minute = true;
            }
            if (OffTime == 10)
            {
                Is10Minute = true;
            }
            if (OffTime == 20)
            {
                Is20Minute = true;
            }
        }
        else if (e.PropertyName == "BackLight")
        {

        }
        else
        {
            // Any other property, including IsLockLCD, recomputes minutes from the flags and later
            // checks win, so with IsClosed and Is10Minute both true OffTime becomes 10, and with
            // no flag true it keeps its value.
            if (IsClosed == true)
            {
                OffTime = 0;
            }
            if (Is1Minute == true)
            {
                OffTime = 1;
            }
            if (Is5Minute == true)
            {
                OffTime = 5;
            }
            if (Is10Minute == true)
            {
                OffTime = 10;
            }
            if (Is20Minute == true)
            {
                OffTime = 20;
            }
        }

        // Sent on every change, brightness included, with all three values cast to bytes.
        LcdControlParamPayload payload = default;
        payload.LcdOffTime = (byte)OffTime;
        payload.LcdBrightness = (byte)BackLight;
        payload.LockState = IsLockLCD ? (byte)1 : (byte)0;
        DeviceViewModel?.SendPayLoad(DspControlType.LCDPanelControlCmd, payload);
        isChanged = false;
    }
}
