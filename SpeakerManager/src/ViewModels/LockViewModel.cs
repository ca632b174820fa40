/*
 * Holds the per-channel module lock settings for a loudspeaker processor and converts them to and
 * from the device's module lock message. LockViewModel creates one DSPLockViewModel per input and
 * output channel. Each of these builds an ordered list of LockModel rows, one per lockable module,
 * from the shared device type. The list order is the contract: both conversion methods reach rows
 * by fixed position. When the device type raises FeatureUpdated, every channel refreshes which
 * rows are visible, and lock states stay as they are.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.ViewModels
{
    public partial class LockModel : ViewModelBase
    {
        /// <summary>
        /// One checkbox row for a single module on one channel. isShow false hides the row when the
        /// device model lacks that module, and the row always starts unlocked.
        /// </summary>
        public LockModel(int channelIndex, string viewName, ChannelViewModelType channelViewModelType, bool isShow = true)
        {
            ChannelIndex = channelIndex;
            ViewName = viewName;
            ChannelViewModelType = channelViewModelType;
            IsShow = isShow;
        }

        public string ViewName { get; }
        public ChannelViewModelType ChannelViewModelType { get; }

        /// <summary>
        /// Generates an IsLocked property that raises PropertyChanged, which lets values written by
        /// ModuleSecurityToViewModel reach the screen.
        /// </summary>
        [ObservableProperty]
        private bool _isLocked = false;
        [ObservableProperty]
        private int _channelIndex = 0;

        /// <summary>
        /// Rewritten on every FeatureUpdated from the device type.
        /// </summary>
        [ObservableProperty]
        private bool _isShow = true;

    }



    public partial class DSPLockViewModel : ViewModelBase
    {
        [ObservableProperty]
        private int _channelIndex = 0;

        public ChannelViewModelType ChannelViewModelType { get; }

        [ObservableProperty]
        private ObservableCollection<LockModel> _lockModelCollection = new ObservableCollection<LockModel>();

        /// <summary>
        /// Row i takes its name from the view-name table at i and its visibility from the device
        /// type's check for i. The names, the visibility checks and the positions used in
        /// LockViewModel must therefore share one order.
        /// </summary>
        public DSPLockViewModel(ChannelViewModelType channelViewModelType, int channelIndex, DeviceTypeViewModel deviceTypeViewModel)
        {
            ChannelIndex = channelIndex;
            ChannelViewModelType = channelViewModelType;
            if (channelViewModelType == ChannelViewModelType.Input)
            {
                // Builds one row per lock column except the last. The conversion code reaches
                // input rows up to index 7 and output rows up to index 6, so these counts must be
                // at least 8 and 7.
                int loop = DataProvider.InputLockColumn - 1;
                for (int i = 0; i < loop; i++)
                {
                    // The device type reports hidden modules, so the flag is negated to get
                    // IsShow.
                    bool isNotShow = deviceTypeViewModel.IsNotShowInputLock(i);
                    LockModel model = new LockModel(channelIndex, DataProvider.InputLockViewNames[i], ChannelViewModelType.Input, !isNotShow);
                    LockModelCollection.Add(model);
                }
            }
            else
            {
                int loop = DataProvider.OutputLockColumn - 1;
                for (int i = 0; i < loop; i++)
                {
                    bool isNotShow = deviceTypeViewModel.IsNotShowOutputLock(i);
                    LockModel model = new LockModel(channelIndex, DataProvider.OutputLockViewNames[i], ChannelViewModelType.Output, !isNotShow);
                    LockModelCollection.Add(model);
                }
            }

            // The handler reaches rows by the same indexes, so it relies on the list keeping this
            // length and order.
            deviceTypeViewModel.FeatureUpdated += DeviceTypeViewModel_FeatureUpdated;
        }

        /// <summary>
        /// Only visibility is refreshed, so a hidden module keeps its last lock state. The sender
        /// is cast to DeviceTypeViewModel, the only object this handler is subscribed to here.
        /// </summary>
        private void DeviceTypeViewModel_FeatureUpdated(object? sender, EventArgs e)
        {
            if (ChannelViewModelType == ChannelViewModelType.Input)
            {
                for (int i = 0; i < DataProvider.InputLockColumn - 1; i++)
                {
                    LockModelCollection[i].IsShow = !((DeviceTypeViewModel)sender).IsNotShowInputLock(i);
                }
            }
            else
            {
                for (int i = 0; i < DataProvider.OutputLockColumn - 1; i++)
                {
                    LockModelCollection[i].IsShow = !((DeviceTypeViewModel)sender).IsNotShowOutputLock(i);
                }
            }
        }

    }

    public partial class LockViewModel : ViewModelBase
    {
        public ObservableCollection<DSPLockViewModel> InputLockView { get; }

        public ObservableCollection<DSPLockViewModel> OutputLockView { get; }

        public DeviceViewModel DeviceViewModel { get; }

        public int InputNum { get; }
        public int OutputNum { get; }


        [ObservableProperty]
        private bool _isNeedPassword = false;

        /// <summary>
        /// All channels share one DeviceTypeViewModel, so a single FeatureUpdated updates every
        /// channel. inputNum and outputNum set how many channels exist, and they limit what the
        /// conversion methods may index.
        /// </summary>
        public LockViewModel(DeviceViewModel deviceViewModel, int inputNum, int outputNum)
        {
            DeviceViewModel = deviceViewModel;
            InputLockView = new ObservableCollection<DSPLockViewModel>();
            OutputLockView = new ObservableCollection<DSPLockViewModel>();
            InputNum = inputNum;
            OutputNum = outputNum;
            for (int i = 0; i < inputNum; i++)
            {
                DSPLockViewModel viewModel = new DSPLockViewModel(ChannelViewModelType.Input, i, DeviceViewModel.DeviceTypeViewModel);
                    InputLockView.Add(viewModel);
            }

            for (int i = 0; i < outputNum; i++)
            {
                DSPLockViewModel viewModel = new DSPLockViewModel(ChannelViewModelType.Output, i, DeviceViewModel.DeviceTypeViewModel);
                OutputLockView.Add(viewModel);
            }
        }

        /// <summary>
        /// Channel counts come from the message itself, so they must not exceed InputNum or
        /// OutputNum, or the indexing throws. Only a byte of 1 counts as locked, so 0 and the
        /// not-available value 2 both clear the box. For example, LockInputPeq = 2 gives IsLocked
        /// false.
        /// </summary>
        public void ModuleSecurityToViewModel(ModuleSecurityLockPayload payload)
        {
            byte inputChannelNum = payload.InputChannelNum;
            byte outputChannellNum = payload.OutputChannelNum;

            for (int i = 0; i < inputChannelNum; i++)
            {
                // Input rows by position: 0 expander, 1 gain, 2 polarity, 3 delay, 4 Geq, 5 Peq, 6
                // Deq, 7 compressor.
                InputLockView[i].LockModelCollection[0].IsLocked = payload.InputLock[i].LockInputExpander == 1 ? true : false;
                InputLockView[i].LockModelCollection[1].IsLocked = payload.InputLock[i].LockInputGain == 1 ? true : false;
                InputLockView[i].LockModelCollection[2].IsLocked = payload.InputLock[i].LockInputPolarity == 1 ? true : false;
                InputLockView[i].LockModelCollection[3].IsLocked = payload.InputLock[i].LockInputDelay == 1 ? true : false;
                InputLockView[i].LockModelCollection[4].IsLocked = payload.InputLock[i].LockInputGeq == 1 ? true : false;
                InputLockView[i].LockModelCollection[5].IsLocked = payload.InputLock[i].LockInputPeq == 1 ? true : false;
                InputLockView[i].LockModelCollection[6].IsLocked = payload.InputLock[i].LockInputDeq == 1 ? true : false;
                InputLockView[i].LockModelCollection[7].IsLocked = payload.InputLock[i].LockInputCompressor == 1 ? true : false;
            }
            for (int i = 0; i < outputChannellNum; i++)
            {
                // Output rows by position: 0 delay, 1 XOver, 2 Fir, 3 Peq, 4 gain, 5 polarity, 6
                // limiter.
                OutputLockView[i].LockModelCollection[0].IsLocked = payload.OutputLock[i].LockOutputDelay == 1 ? true : false;
                OutputLockView[i].LockModelCollection[1].IsLocked = payload.OutputLock[i].LockOutputXOver == 1 ? true : false;
                OutputLockView[i].LockModelCollection[2].IsLocked = payload.OutputLock[i].LockOutputFir == 1 ? true : false;
                OutputLockView[i].LockModelCollection[3].IsLocked = payload.OutputLock[i].LockOutputPeq == 1 ? true : false;
                OutputLockView[i].LockModelCollection[4].IsLocked = payload.OutputLock[i].LockOutputGain == 1 ? true : false;
                OutputLockView[i].LockModelCollection[5].IsLocked = payload.OutputLock[i].LockOutputPolarity == 1 ? true : false;
                OutputLockView[i].LockModelCollection[6].IsLocked = payload.OutputLock[i].LockOutputLimiter == 1 ? true : false;
            }

        }

        /// <summary>
        /// The message is sized by the device type's input and output numbers, not by InputNum or
        /// OutputNum, so those numbers must not be larger than the channel lists.
        /// </summary>
        public ModuleSecurityLockPayload LockViewModelToPayload()
        {
            // The byte casts keep only the low eight bits, so a count above 255 would wrap.
            byte inputChannelNum = (byte)DeviceViewModel.DeviceTypeViewModel.InputNumber;
            byte outputChannellNum = (byte)DeviceViewModel.DeviceTypeViewModel.OutputNumber;
            ModuleSecurityLockPayload payload = new ModuleSecurityLockPayload(inputChannelNum, outputChannellNum);

            for (int i = 0; i < inputChannelNum; i++)
            {
                // A module the device type lacks is sent as 2 whatever its box shows. Other
                // modules send 1 when locked and 0 when not. For example, IsHaveInputExpander
                // false with the expander box ticked still sends 2.
                payload.InputLock[i].LockInputExpander = DeviceViewModel.DeviceTypeViewModel.IsHaveInputExpander == false ? (byte)2 : (byte)(InputLockView[i].LockModelCollection[0].IsLocked == true ? 1 : 0);
                // Gain, polarity, delay and Geq have no availability check, so they are always
                // sent as 0 or 1.
                payload.InputLock[i].LockInputGain = (byte)(InputLockView[i].LockModelCollection[1].IsLocked == true ? 1 : 0);
                payload.InputLock[i].LockInputPolarity = (byte)(InputLockView[i].LockModelCollection[2].IsLocked == true ? 1 : 0);
                payload.InputLock[i].LockInputDelay = (byte)(InputLockView[i].LockModelCollection[3].IsLocked == true ? 1 : 0);
                payload.InputLock[i].LockInputGeq = (byte)(InputLockView[i].LockModelCollection[4].IsLocked == true ? 1 : 0);
                payload.InputLock[i].LockInputPeq = DeviceViewModel.DeviceTypeViewModel.IsHaveInputPEQ == false ? (byte)2 : (byte)(InputLockView[i].LockModelCollection[5].IsLocked == true ? 1 : 0);
                payload.InputLock[i].LockInputDeq = DeviceViewModel.DeviceTypeViewModel.IsHaveInputDEQ == false ? (byte)2 : (byte)(InputLockView[i].LockModelCollection[6].IsLocked == true ? 1 : 0);
                payload.InputLock[i].LockInputCompressor = DeviceViewModel.DeviceTypeViewModel.IsHaveInputCompressor == false ? (byte)2 : (byte)(InputLockView[i].LockModelCollection[7].IsLocked == true ? 1 : 0);
            }
            for (int i = 0; i < outputChannellNum; i++)
            {
                // Only output Peq and limiter can be sent as 2. Delay, XOver, Fir, gain and
                // polarity are always 0 or 1.
                payload.OutputLock[i].LockOutputDelay = (byte)(OutputLockView[i].LockModelCollection[0].IsLocked == true ? 1 : 0);
                payload.OutputLock[i].LockOutputXOver = (byte)(OutputLockView[i].LockModelCollection[1].IsLocked == true ? 1 : 0);
                payload.OutputLock[i].LockOutputFir = (byte)(OutputLockView[i].LockModelCollection[2].IsLocked == true ? 1 : 0);
                payload.OutputLock[i].LockOutputPeq = DeviceViewModel.DeviceTypeViewModel.IsHaveOutputPEQ == false ? (byte)2 : (byte)(OutputLockView[i].LockModelCollection[3].IsLocked == true ? 1 : 0);
                payload.OutputLock[i].LockOutputGain = (byte)(OutputLockView[i].LockModelCollection[4].IsLocked == true ? 1 : 0);
                payload.OutputLock[i].LockOutputPolarity =(byte)(OutputLockView[i].LockModelCollection[5].IsLocked == true ? 1 : 0);
                payload.OutputLock[i].LockOutputLimiter = DeviceViewModel.DeviceTypeViewModel.IsHaveOutputLimiter == false ? (byte)2 : (byte)(OutputLockView[i].LockModelCollection[6].IsLocked == true ? 1 : 0);
            }
            return payload;
        }

    }
}
