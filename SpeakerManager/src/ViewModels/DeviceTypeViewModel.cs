/*
 * Describes one speaker processor type for the UI: its channel counts, a short model name built
 * from a prefix and those counts, and flags saying which input and output processing stages the
 * unit offers. Both constructors seed the flags from App.ApplicationSettings. A lock payload read
 * from the device can later replace them, and FeatureUpdated then tells listeners to rebuild. The
 * visibility helpers turn the same flags into counts of hidden columns and into per-index show or
 * hide answers, measured against DataProvider.InputColumn and DataProvider.OutputColumn.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

using System;
using System.IO.Ports;

namespace SpeakerManager.ViewModels
{
    public partial class DeviceTypeViewModel : ViewModelBase
    {
        [ObservableProperty] 
        private DeviceType _deviceType;

        [ObservableProperty]
        private string _modelName;
        [ObservableProperty] 
        private string _shortModelName;
        [ObservableProperty]
        private string _suffixModelName;

        [ObservableProperty] private string _prefixModelName = "D";
        [ObservableProperty] private bool _isDante;
        [ObservableProperty]
        private int _inputNumber;
        [ObservableProperty]
        private int _outputNumber;

        public USBInfoViewModel USBInfoViewModel { get; }

        [ObservableProperty] private bool _isVirtualDevice;

        /// <summary>
        /// Stage flags: false hides the matching column and lock entry in the helpers below.
        /// Setting one directly does not raise FeatureUpdated; callers must call Update for that.
        /// </summary>
        [ObservableProperty] private bool _isHaveInputDEQ;
        [ObservableProperty] private bool _isHaveInputPEQ;
        [ObservableProperty] private bool _isHaveOutputPEQ;
        [ObservableProperty] private bool _isHaveInputExpander;
        [ObservableProperty] private bool _isHaveInputCompressor;
        [ObservableProperty] private bool _isHaveOutputLimiter;
        [ObservableProperty] private bool _isUSBDevice;
        /// <summary>
        /// Raised only from Update, never from individual property changes.
        /// </summary>
        public event EventHandler FeatureUpdated;


        /// <summary>
        /// Used for devices without USB details, so USBInfoViewModel stays null here while the USB
        /// flag comes from the caller.
        /// </summary>
        public DeviceTypeViewModel(int inputNumber, int outputNumber, bool isVirtualDevice = false, bool isUSBDevice = false)
        {
            DeviceType = DeviceType.SpeakerManager;
            IsVirtualDevice = isVirtualDevice;
            InputNumber = inputNumber;
            OutputNumber = outputNumber;

            IsHaveInputDEQ = App.ApplicationSettings.IsHaveInputDEQ;
            IsHaveInputPEQ = App.ApplicationSettings.IsHaveInputPEQ;
            IsHaveOutputPEQ = App.ApplicationSettings.IsHaveOutputPEQ;
            IsHaveInputCompressor = App.ApplicationSettings.IsHaveInputCompressor;
            IsHaveInputExpander = App.ApplicationSettings.IsHaveInputExpander;
            IsHaveOutputLimiter = App.ApplicationSettings.IsHaveOutputLimiter;
            IsUSBDevice = isUSBDevice;
            UpdateModelName();
            // Subscribed after UpdateModelName and watching only IsDante, so a later change to
            // InputNumber or OutputNumber leaves ShortModelName stale until UpdateModelName is
            // called again.
            PropertyChanged += DeviceTypeViewModel_PropertyChanged;
        }

        private void DeviceTypeViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsDante))
            {
                UpdateModelName();
            }
        }

        public void Update()
        {
            FeatureUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateModelName()
        {
            // IsDante takes precedence over App.IsOem. Example: 4 inputs and 8 outputs with
            // IsDante and App.IsOem false give prefix "X", suffix "48" and ShortModelName "X48".
            // Setting IsDante true then yields "D48" through the property handler.
            PrefixModelName = IsDante ? "D" : App.IsOem ? "S" : "X";
            SuffixModelName = $"{InputNumber}{OutputNumber}";
            ShortModelName = PrefixModelName + SuffixModelName;
        }


        /// <summary>
        /// Always marks the device as USB and keeps the given USB view model, which owns the serial
        /// link.
        /// </summary>
        public DeviceTypeViewModel(int inputNumber, int outputNumber,
             USBInfoViewModel usbInfoViewModel, bool isVirtualDevice = false)
        {
            DeviceType = DeviceType.SpeakerManager;
            IsVirtualDevice = isVirtualDevice;
            InputNumber = inputNumber;
            OutputNumber = outputNumber;
            IsHaveInputDEQ = App.ApplicationSettings.IsHaveInputDEQ;
            IsHaveInputPEQ = App.ApplicationSettings.IsHaveInputPEQ;
            IsHaveOutputPEQ = App.ApplicationSettings.IsHaveOutputPEQ;
            IsHaveInputCompressor = App.ApplicationSettings.IsHaveInputCompressor;
            IsHaveInputExpander = App.ApplicationSettings.IsHaveInputExpander;
            IsHaveOutputLimiter = App.ApplicationSettings.IsHaveOutputLimiter;
            IsUSBDevice = true;
            USBInfoViewModel = usbInfoViewModel;
            UpdateModelName();
            PropertyChanged += DeviceTypeViewModel_PropertyChanged;
        }

        /// <summary>
        /// Example: with the DEQ and compressor stages off, two columns are hidden and the result
        /// is InputColumn minus 2.
        /// </summary>
        public int GetInputVisibleNumber()
        {
            return DataProvider.InputColumn - GetHiddenInputNumber();
        }

        /// <summary>
        /// Reads only the first channel's lock entry, and only when the payload reports more than
        /// one channel on that side. A lock value of 2 turns the stage off; any other value turns
        /// it on. A side with one or zero channels keeps its earlier flags. Update runs only when a
        /// flag changed, so a lock reply that changes no stage leaves the device page where it is.
        /// </summary>
        public void ModuleSecurityToViewModel(ModuleSecurityLockPayload payload)
        {
            var stages = (IsHaveInputDEQ, IsHaveInputPEQ, IsHaveInputExpander, IsHaveInputCompressor, IsHaveOutputPEQ, IsHaveOutputLimiter);
            byte inputColumn = payload.InputChannelNum;
            byte outputColumn = payload.OutputChannelNum;
            if (inputColumn > 1)
            {
                IsHaveInputDEQ = payload.InputLock[0].LockInputDeq != 2;
                IsHaveInputPEQ = payload.InputLock[0].LockInputPeq != 2;
                IsHaveInputExpander = payload.InputLock[0].LockInputExpander != 2;
                IsHaveInputCompressor = payload.InputLock[0].LockInputCompressor != 2;
            }


            if (outputColumn > 1)
            {
                IsHaveOutputPEQ = payload.OutputLock[0].LockOutputPeq != 2;
                IsHaveOutputLimiter = payload.OutputLock[0].LockOutputLimiter != 2;
            }

            if (stages != (IsHaveInputDEQ, IsHaveInputPEQ, IsHaveInputExpander, IsHaveInputCompressor, IsHaveOutputPEQ, IsHaveOutputLimiter))
                Update();
        }

        /// <summary>
        /// Adds one per missing input stage, giving 0 to 4. GetInputVisibleNumber subtracts this
        /// from the column count.
        /// </summary>
        public int GetHiddenInputNumber()
        {
            int hiddenNumber = 0;
            if (!IsHaveInputDEQ) hiddenNumber++;
            if (!IsHaveInputPEQ) hiddenNumber++;
            if (!IsHaveInputExpander) hiddenNumber++;
            if (!IsHaveInputCompressor) hiddenNumber++;
            return hiddenNumber;
        }

        public int GetHiddenOutputNumber()
        {
            int hiddenNumber = 0;
            if (!IsHaveOutputPEQ) hiddenNumber++;
            if (!IsHaveOutputLimiter) hiddenNumber++;
            return hiddenNumber;
        }

        public int GetOutputVisibleNumber()
        {
            return DataProvider.OutputColumn - GetHiddenOutputNumber();
        }

        /// <summary>
        /// The lock list uses its own fixed positions, so each stage sits at a different index here
        /// than in IsInputVisible. Both methods need changing if a stage moves.
        /// </summary>
        public bool IsNotShowInputLock(int index)
        {
            bool isNotShowDeq = !IsHaveInputDEQ && index == 6;
            bool isNotShowPeq = !IsHaveInputPEQ && index == 5;
            bool isNotShowExpander = !IsHaveInputExpander && index == 0;
            bool isNotShowCompressor = !IsHaveInputCompressor && index == 7;
            return isNotShowDeq || isNotShowPeq || isNotShowExpander || isNotShowCompressor;
        }

        /// <summary>
        /// Output lock positions are the same as the column positions checked in IsOutputVisible.
        /// </summary>
        public bool IsNotShowOutputLock(int index)
        {
            bool isNotShowPeq = !IsHaveOutputPEQ && index == 3;
            bool isNotShowLimiter = !IsHaveOutputLimiter && index == 6;
            return isNotShowPeq || isNotShowLimiter;
        }

        public bool IsInputVisible(int index)
        {
            // An index that is negative or at or past the column count is treated as hidden
            // instead of throwing.
            if (index < 0 || index >= DataProvider.InputColumn)
            {
                return false;
            }

            if (!IsHaveInputDEQ && index == 9) return false;
            if (!IsHaveInputPEQ && index == 8) return false;
            if (!IsHaveInputExpander && index == 3) return false;
            if (!IsHaveInputCompressor && index == 10) return false;
            return true;
        }

        public bool IsOutputVisible(int index)
        {
            if (index < 0 || index >= DataProvider.OutputColumn)
            {
                return false;
            }
            if (!IsHaveOutputPEQ && index == 3) return false;
            if (!IsHaveOutputLimiter && index == 6) return false;
            return true;
        }
    }
}
