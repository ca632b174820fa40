/*
 * One listed device: its model, channels with their DSP blocks, mixer, presets, locks, settings and
 * connection. This issue builds what the views need to open a device page; sending, replies, login
 * and presets on the wire are filled in by the wire-layer issue (10).
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.ViewModels
{
    public partial class DeviceViewModel : ViewModelBase
    {
        [ObservableProperty] private string _name;
        [ObservableProperty] private string _ipAddress;
        [ObservableProperty] private string _uniqueId;
        [ObservableProperty] private bool _isDante;
        [ObservableProperty] private int _liveCount;
        [ObservableProperty] private int _sampleRate = 48000;
        [ObservableProperty] private string _connectedStatusButtonContent;
        [ObservableProperty] private string _currentDSPViewName;
        [ObservableProperty] private string _firmware;
        [ObservableProperty] private string _deviceID;
        [ObservableProperty] private string _dspVersion;
        [ObservableProperty] private string _runTime;
        [ObservableProperty] private string _healthStatus;
        [ObservableProperty] private AudioModelBase _currentViewModel;
        [ObservableProperty] private ChannelViewModel _currentChannelViewModel;
        [ObservableProperty] private InputViewModel _currentInputViewModel;
        [ObservableProperty] private OutputViewModel _currentOutputViewModel;

        public DeviceTypeViewModel DeviceTypeViewModel { get; }
        public ConnectStatusViewModel ConnectStatusViewModel { get; }
        public DataService DataService { get; }
        public ObservableCollection<InputViewModel> InputViewModelCollection { get; } = [];
        public ObservableCollection<OutputViewModel> OutputViewModelCollection { get; } = [];
        public MixerViewModel MixerViewModel { get; }
        public PresetViewModel PresetViewModel { get; }
        public LockViewModel LockViewModel { get; }
        public SettingViewModel SettingViewModel { get; }

        public string NameAndIpAddress => string.IsNullOrEmpty(IpAddress) ? Name : $"{Name} ({IpAddress})";

        public DeviceViewModel(DeviceTypeViewModel deviceTypeViewModel)
        {
            DeviceTypeViewModel = deviceTypeViewModel;
            Name = deviceTypeViewModel.ModelName;
            for (int i = 0; i < deviceTypeViewModel.InputNumber; i++)
                InputViewModelCollection.Add(new InputViewModel(i, ChannelViewModelType.Input));
            for (int i = 0; i < deviceTypeViewModel.OutputNumber; i++)
                OutputViewModelCollection.Add(new OutputViewModel(i, ChannelViewModelType.Output));
            foreach (ChannelViewModel channel in InputViewModelCollection.Cast<ChannelViewModel>().Concat(OutputViewModelCollection))
                channel.PropertyChanged += Channel_PropertyChanged;
            CurrentInputViewModel = InputViewModelCollection.FirstOrDefault();
            CurrentOutputViewModel = OutputViewModelCollection.FirstOrDefault();
            CurrentChannelViewModel = (ChannelViewModel)CurrentInputViewModel ?? CurrentOutputViewModel;
            MixerViewModel = new MixerViewModel(deviceTypeViewModel.InputNumber, deviceTypeViewModel.OutputNumber);
            ConnectStatusViewModel = deviceTypeViewModel.IsUSBDevice && deviceTypeViewModel.USBInfoViewModel != null
                ? deviceTypeViewModel.USBInfoViewModel.DataService.ConnectStatusViewModel
                : new ConnectStatusViewModel(this);
            DataService = deviceTypeViewModel.IsUSBDevice && deviceTypeViewModel.USBInfoViewModel != null
                ? deviceTypeViewModel.USBInfoViewModel.DataService
                : new DataService(ConnectStatusViewModel);
            PresetViewModel = new PresetViewModel(this, 16);
            LockViewModel = new LockViewModel(this, deviceTypeViewModel.InputNumber, deviceTypeViewModel.OutputNumber);
            SettingViewModel = new SettingViewModel(this);
        }

        partial void OnNameChanged(string value) => OnPropertyChanged(nameof(NameAndIpAddress));

        partial void OnIpAddressChanged(string value) => OnPropertyChanged(nameof(NameAndIpAddress));

        partial void OnCurrentChannelViewModelChanged(ChannelViewModel value)
        {
            if (value is InputViewModel input)
                CurrentInputViewModel = input;
            else if (value is OutputViewModel output)
                CurrentOutputViewModel = output;
        }

        /// <summary>The channel selected last (the device page selects one) is the current one; the others are deselected.</summary>
        private void Channel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ChannelViewModel.IsSelected) || sender is not ChannelViewModel { IsSelected: true } selected)
                return;
            foreach (ChannelViewModel channel in InputViewModelCollection.Cast<ChannelViewModel>().Concat(OutputViewModelCollection))
            {
                if (channel != selected)
                    channel.IsSelected = false;
            }
            CurrentChannelViewModel = selected;
        }

        /// <summary>The channel's block of that name, or the channel itself for its own values.</summary>
        public AudioModelBase GetAudioModelBase(string name, ChannelViewModelType channelViewModelType, int index)
        {
            ChannelViewModel channel = channelViewModelType == ChannelViewModelType.Input
                ? InputViewModelCollection.ElementAtOrDefault(index)
                : OutputViewModelCollection.ElementAtOrDefault(index);
            if (channel == null)
                return null;
            if (channel.DSPViews.TryGetValue(name, out var view))
                return view as AudioModelBase;
            return name is "Gain" or "Polarity" ? channel : null;
        }

        public void SetConnectStatus(bool isConnected) => ConnectStatusViewModel.IsConnected = isConnected;

        /// <summary>Sends a command to the device (wire-layer issue).</summary>
        public void SendPayLoad(DspControlType dspControlType, IPayload payload) => DataService.SendPayloadCommand(dspControlType, payload);

        public void Copy() => (CurrentChannelViewModel as IClipboard)?.Copy();

        public void CopyModule() => (CurrentChannelViewModel?.CurrentDSPView as IClipboard)?.Copy();

        public void Paste() => (CurrentChannelViewModel as IClipboard)?.Paste();

        public void Upgrade() { }

        public PresetSceneFilePayload DeviceViewModelToPresetSceneFilePayload() => throw new NotImplementedException("wire-layer issue");

        public void SetPresetSceneFilePayloadToDeviceViewModel(PresetSceneFilePayload payload) => throw new NotImplementedException("wire-layer issue");

        public void ExportPreset(int sceneId) => throw new NotImplementedException("wire-layer issue");

        public void ImportPreset(int sceneId, PresetSceneFilePayload payload) => throw new NotImplementedException("wire-layer issue");
    }
}
