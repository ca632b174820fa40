/*
 * One listed device: its model, channels with their DSP blocks, mixer, presets, locks, settings and
 * connection. Each edited DSP parameter goes to the device through DataService; the device's
 * parameter replies and meters are applied back without being sent again. Connecting logs in.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Threading;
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
        /// <summary>
        /// Defaults to 48000 until something sets another rate.
        /// </summary>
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
        /// <summary>The password sent at login (the device's login permission decides whether it is needed).</summary>
        [ObservableProperty] private string _password = string.Empty;
        /// <summary>
        /// Set when a login reply is anything but an accepted ack, and cleared before each connect
        /// attempt.
        /// </summary>
        [ObservableProperty] private bool _isLoginRefused;

        /// <summary>The device's parameters by their wire key (AudioDataService.ParameterKey).</summary>
        private readonly Dictionary<string, List<IDSPParameter>> _parameters = new Dictionary<string, List<IDSPParameter>>();

        public DeviceTypeViewModel DeviceTypeViewModel { get; }
        public ConnectStatusViewModel ConnectStatusViewModel { get; }
        public DataService DataService { get; }
        public ObservableCollection<InputViewModel> InputViewModelCollection { get; } = [];
        public ObservableCollection<OutputViewModel> OutputViewModelCollection { get; } = [];
        public MixerViewModel MixerViewModel { get; }
        public PresetViewModel PresetViewModel { get; }
        public LockViewModel LockViewModel { get; }
        public SettingViewModel SettingViewModel { get; }

        /// <summary>
        /// Falls back to Name alone when IpAddress is null or empty.
        /// </summary>
        public string NameAndIpAddress => string.IsNullOrEmpty(IpAddress) ? Name : $"{Name} ({IpAddress})";

        public DeviceViewModel(DeviceTypeViewModel deviceTypeViewModel)
        {
            DeviceTypeViewModel = deviceTypeViewModel;
            Name = deviceTypeViewModel.ModelName;
            // Channel indexes start at 0, one view model per channel the device type reports.
            for (int i = 0; i < deviceTypeViewModel.InputNumber; i++)
                InputViewModelCollection.Add(new InputViewModel(i, ChannelViewModelType.Input));
            for (int i = 0; i < deviceTypeViewModel.OutputNumber; i++)
                OutputViewModelCollection.Add(new OutputViewModel(i, ChannelViewModelType.Output));
            // Each channel is watched so that selecting one deselects all the others.
            foreach (ChannelViewModel channel in InputViewModelCollection.Cast<ChannelViewModel>().Concat(OutputViewModelCollection))
                channel.PropertyChanged += Channel_PropertyChanged;
            CurrentInputViewModel = InputViewModelCollection.FirstOrDefault();
            CurrentOutputViewModel = OutputViewModelCollection.FirstOrDefault();
            // The first input is current; when there are no inputs, the first output is, and with
            // neither it is null.
            CurrentChannelViewModel = (ChannelViewModel)CurrentInputViewModel ?? CurrentOutputViewModel;
            MixerViewModel = new MixerViewModel(deviceTypeViewModel.InputNumber, deviceTypeViewModel.OutputNumber);
            // A USB device with USB info shares the connection status and data service of its USB
            // link. Otherwise the status is created first, because the new DataService is built on
            // it.
            ConnectStatusViewModel = deviceTypeViewModel.IsUSBDevice && deviceTypeViewModel.USBInfoViewModel != null
                ? deviceTypeViewModel.USBInfoViewModel.DataService.ConnectStatusViewModel
                : new ConnectStatusViewModel(this);
            DataService = deviceTypeViewModel.IsUSBDevice && deviceTypeViewModel.USBInfoViewModel != null
                ? deviceTypeViewModel.USBInfoViewModel.DataService
                : new DataService(ConnectStatusViewModel);
            // The preset view model is given 16 as its scene count.
            PresetViewModel = new PresetViewModel(this, 16);
            LockViewModel = new LockViewModel(this, deviceTypeViewModel.InputNumber, deviceTypeViewModel.OutputNumber);
            SettingViewModel = new SettingViewModel(this);
            // This must run after the channels and mixer exist, since it enumerates their
            // parameters, and before the parameter replies below can call Apply.
            RegisterParameters();
            DataService.OnDeviceLoginRes += DataService_OnDeviceLoginRes;
            // Each packet of a parameter reply is turned into its key and value and applied on the
            // UI thread.
            DataService.OnDSPParameterGetRes += (s, e) => Dispatcher.UIThread.Post(() => e.DspParamPackets.ForEach(p => Apply(AudioDataService.ParameterKey(p), AudioDataService.ParameterValue(p))));
            DataService.OnInputModuleMeterCmdRes += DataService_OnModuleMeterCmdRes;
            DataService.OnOutputModuleMeterCmdRes += DataService_OnModuleMeterCmdRes;
            DataService.OnPresetSceneClearRes += DataService_OnPresetSceneClearRes;
            // FIR uploads continue in OnePacketLength chunks, preset uploads in 500-byte chunks
            // and firmware upgrades in OnePacketSize chunks, each one driven by the device's acks.
            DataService.OnUploadFirFileRes += (s, e) => ContinueUpload(e, DataService.FirFileTransmissionDataService, DataProvider.OnePacketLength, DspControlType.FirFileDataUploadCmd);
            // A preset file taken whole (into a scene, or applied by the device into its current one) is read back as after a login.
            DataService.OnPcUploadPresetSceneFileRes += (s, e) =>
            {
                // The device is read again only once the last chunk of the preset file has been
                // accepted.
                if (ContinueUpload(e, DataService.PresetFileTransmissionDataService, 500, DspControlType.PcUploadPresetSceneFilePayloadCmd))
                    Dispatcher.UIThread.Post(ReadDevice);
            };
            DataService.OnUpgradeRes += (s, e) => ContinueUpload(e, DataService.UpgradeTransmissionDataService, DataProvider.OnePacketSize, DspControlType.UpgradeCmd);
            RegisterSettingReplies();
        }

        /// <summary>Every DSP parameter of the channels, their blocks and the mixer.</summary>
        public IEnumerable<IDSPParameter> DSPParameters =>
            InputViewModelCollection.Cast<ChannelViewModel>().Concat(OutputViewModelCollection)
                .SelectMany(c => c.DSPParameterList.Concat(c.DSPViews.Values.OfType<AudioModelBase>().SelectMany(v => v.DSPParameterList)))
                .Concat(MixerViewModel.InputMixerViewModelCollection.SelectMany(m => m.MixerModelCollection).SelectMany(m => m.DSPParameterList))
                .Select(t => t.DSPParameter).Distinct();

        /// <summary>Keys each parameter by its wire form and sends each edit that is not a meter.</summary>
        private void RegisterParameters()
        {
            // The key is built from a packet with value 0, so it depends only on which parameter
            // this is. Several parameters can share one key, so each key holds a list.
            foreach (var parameter in DSPParameters)
            {
                var key = AudioDataService.ParameterKey(AudioDataService.Instance.ToDspParamPacket(parameter, 0));
                if (!_parameters.TryGetValue(key, out var list))
                    _parameters[key] = list = new List<IDSPParameter>();
                list.Add(parameter);
                // Meter items get no send handler, so meter values written from the device are
                // never sent out.
                if (!DataProvider.IsMeterItem(parameter.DspParamType, (byte)parameter.DspControlItem))
                    parameter.DSPPropertyChanged += Parameter_DSPPropertyChanged;
            }
        }

        private void Parameter_DSPPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value are sent; other property changes are ignored.
            if (e.PropertyName == nameof(DSPParameter<int>.Value) && sender is IDSPParameter parameter)
                DataService.ProcessDSPParameter(parameter);
        }

        /// <summary>Sets the parameters of that key to a device value without sending it back.</summary>
        private void Apply(string key, int value)
        {
            // A key no registered parameter uses is ignored.
            if (!_parameters.TryGetValue(key, out var list))
                return;
            foreach (var parameter in list)
            {
                // IsNotSend is raised only around the write, so a value coming from the device is
                // not echoed back, while later edits by the user are still sent.
                parameter.IsNotSend = true;
                parameter.DSPValue = value;
                parameter.IsNotSend = false;
            }
        }

        private void DataService_OnModuleMeterCmdRes(object sender, DSPMeterEventArgs e) => Dispatcher.UIThread.Post(() =>
        {
            foreach (var payload in e.Payloads)
            {
                // The meter key is the algorithm type index, a dot and the property item; for
                // example, 3 and 7 give "3.7", and only parameters registered under that exact key
                // change.
                if (payload is InputModuleMeterSyncParamPayload input)
                    Apply($"{input.AlgorithmTypeIndex}.{input.PropertyItem}", input.Value);
                else if (payload is OutputModuleMeterSyncParamPayload output)
                    Apply($"{output.AlgorithmTypeIndex}.{output.PropertyItem}", output.Value);
            }
        });

        /// <summary>An accepted login connects and reads the device's parameters; a refused one leaves it disconnected.</summary>
        private void DataService_OnDeviceLoginRes(object sender, AudioDataEventArgs e) => Dispatcher.UIThread.Post(() =>
        {
            // Only a login ack whose state is Accepted connects; any other payload counts as
            // refused.
            bool accepted = e.Payload is DeviceLoginAckPayload { AckState: (byte)AckState.Accepted };
            IsLoginRefused = !accepted;
            ConnectStatusViewModel.IsConnected = accepted;
            if (accepted)
                ReadDevice();
        });

        /// <summary>Reads the device's parameters, scenes, locks and settings.</summary>
        private void ReadDevice()
        {
            DataService.SendQueryCommand(DspControlType.DSPAudioModuleParamCmd);
            QuerySettings();
        }

        /// <summary>After a factory reset (scene 255) every parameter takes its default and the device is read again.</summary>
        private void DataService_OnPresetSceneClearRes(object sender, AudioDataEventArgs e) => Dispatcher.UIThread.Post(() =>
        {
            // Only the clear of scene 255 resets parameters here; clearing an ordinary scene only
            // empties its preset entry.
            if (e.Payload is not ClearPresetsSceneParamPayload { SceneID: 255 })
                return;
            // Every parameter is reset to its default first; the query that follows then replaces
            // the defaults with the device's values.
            foreach (var parameter in DSPParameters)
                parameter.Reset();
            DataService.SendQueryCommand(DspControlType.DSPAudioModuleParamCmd);
        });

        /// <summary>Each accepted chunk of a file upload sends the next one; true once the last one is accepted.</summary>
        private bool ContinueUpload(AudioDataEventArgs e, TransmissionDataService service, uint size, DspControlType command)
        {
            // A refused ack, or a service with nothing to upload, stops the chain and reports it
            // unfinished.
            if (e.Payload is not FileTransferAckParamPayload { AckFlag: (byte)AckState.Accepted } || service.UploadBytes == null)
                return false;
            // When the upload position has reached the total size, every chunk has been accepted.
            if (service.UploadPosition >= service.UploadTotalSize)
                return true;
            DataService.SendFilePayload(service, size, command);
            return false;
        }

        /// <summary>
        /// NameAndIpAddress depends on both Name and IpAddress, so a change to either raises it.
        /// </summary>
        partial void OnNameChanged(string value) => OnPropertyChanged(nameof(NameAndIpAddress));

        partial void OnIpAddressChanged(string value) => OnPropertyChanged(nameof(NameAndIpAddress));

        /// <summary>
        /// Keeps the current input or output in step with the current channel, according to its
        /// kind.
        /// </summary>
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
            // Deselections and other properties return early, so the IsSelected = false writes
            // below do not loop back into this handler.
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
            // Any type other than Input, Other included, looks up the outputs; an index out of
            // range gives null.
            ChannelViewModel channel = channelViewModelType == ChannelViewModelType.Input
                ? InputViewModelCollection.ElementAtOrDefault(index)
                : OutputViewModelCollection.ElementAtOrDefault(index);
            if (channel == null)
                return null;
            if (channel.DSPViews.TryGetValue(name, out var view))
                return view as AudioModelBase;
            // Gain and Polarity are the channel's own values; any other name without a block gives
            // null.
            return name is "Gain" or "Polarity" ? channel : null;
        }

        /// <summary>Connecting sends the login (the reply connects); disconnecting stops sending.</summary>
        public void SetConnectStatus(bool isConnected)
        {
            IsLoginRefused = false;
            // Connecting only sends the login with user "user"; IsConnected is set later by the
            // login reply.
            if (isConnected)
                DataService.ConnectDevice("user", Password ?? string.Empty);
            else
                ConnectStatusViewModel.IsConnected = false;
        }

        public void SendPayLoad(DspControlType dspControlType, IPayload payload) => DataService.SendPayloadCommand(dspControlType, payload);

        public void Copy() => (CurrentChannelViewModel as IClipboard)?.Copy();

        /// <summary>
        /// Copies the channel's current DSP block, if that block supports the clipboard.
        /// </summary>
        public void CopyModule() => (CurrentChannelViewModel?.CurrentDSPView as IClipboard)?.Copy();

        /// <summary>Ctrl+V and Edit > Paste: as a batch, as the flyout's paste, so every pasted value reaches the device.</summary>
        public void Paste()
        {
            // IsBatch stays true only for the duration of the paste.
            DataService.IsBatch = true;
            (CurrentChannelViewModel as IClipboard)?.Paste();
            DataService.IsBatch = false;
        }

        public void Upgrade() { }

    }
}
