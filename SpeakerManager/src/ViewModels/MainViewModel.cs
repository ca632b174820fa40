/*
 * Keeps the main window's device list current and forwards user commands to the selected device.
 * Network devices are reported by the shared audio data service's discovery event. USB devices
 * come from a WMI scan that sends each matching port an info query. Both kinds of reply are
 * handled on the UI thread under one lock and matched by a unique id taken from the MAC. They
 * either create a DeviceViewModel or refresh an existing one and reset its live counter. Two
 * timers then remove network devices that stop answering, and model definitions loaded from JSON
 * supply the device types the user can add.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SpeakerManager.Assets;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;

namespace SpeakerManager.ViewModels
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The interface whose IPv4 address and mask decide which discovered devices are accepted.
        /// </summary>
        private NetworkInterfaceViewModel _currentNetworkInterface;
        public NetworkInterfaceViewModel CurrentNetworkInterface
        {
            get {  return _currentNetworkInterface; }
            set
            {
                // Every assignment also recreates the UDP clients, even when the same interface is
                // set again. The field is set first (the clients read it), so the change is raised here.
                _currentNetworkInterface = value;
                UDPClientReCreate();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A relative path with a backslash separator, so it is resolved against the process's
        /// working directory.
        /// </summary>
        public string DefaultDataFolder { get { return "DefaultData\\"; } }

        [ObservableProperty] private bool _isChinese = true;
        [ObservableProperty] private bool _isEnglish;
        /// <summary>
        /// Bound by the view and not read anywhere in this class.
        /// </summary>
        [ObservableProperty] private bool _isFeatureSettingsVisiable;

        public ObservableCollection<NetworkInterfaceViewModel> NetworkInterfaceViewModels { get; } = [];
        /// <summary>
        /// Holds every listed device: network, USB and user-added ones. The discovery handlers
        /// match entries here by UniqueId.
        /// </summary>
        public ObservableCollection<DeviceViewModel> DeviceViewModelCollection { get; } = [];
        /// <summary>
        /// Holds only the USB subset. Each USB device is also in DeviceViewModelCollection, so
        /// removal must update both lists.
        /// </summary>
        public ObservableCollection<DeviceViewModel> USBDeviceViewModelCollection { get; } = [];
        public ObservableCollection<GroupViewModel> GroupViewModelCollection { get; } = [];
        /// <summary>
        /// The matching USB ports found by the last WMI scan. RefreshUSBDevices rebuilds it on
        /// every scan and compares it with USBDeviceViewModelCollection by port name.
        /// </summary>
        public ObservableCollection<USBInfoViewModel> NewUSBDevices { get; } = [];

        public ObservableCollection<ModelConfiguration> ModelConfigurations { get; set; } = [];
        /// <summary>
        /// Built from ModelConfigurations by ModelConfigurations_CollectionChanged rather than
        /// filled directly.
        /// </summary>
        public ObservableCollection<DeviceTypeViewModel> DeviceTypeViewModelCollection { get; } = [];

        /// <summary>
        /// Every 4 s, removes network devices whose live counter has reached zero.
        /// </summary>
        private  System.Timers.Timer _checkTimer;
        /// <summary>
        /// Every 1 s, lowers the live counter of network devices that are not connected.
        /// </summary>
        private System.Timers.Timer _setLostTimer;
        /// <summary>
        /// Guards the USB scan and both discovery handlers, so adding and removing devices in the
        /// collections does not interleave.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// The number of lost-timer ticks a device survives without a new announcement. For
        /// example, a device last seen with 4 reaches 0 after four 1 s ticks and is removed by the
        /// next 4 s check, so it drops out roughly 4 to 8 seconds after it goes silent.
        /// </summary>
        private const int _liveTime = 4;

        [ObservableProperty]
        InputGroupViewModel _currentInputGroupViewModel;
        

        [ObservableProperty]
        OutputGroupViewModel _currentOutputGroupViewModel;

        [ObservableProperty]
        GroupViewModel _currentGroupViewModel;

        private const string GUID_DEVCLASS_USB = "{4d36e978-e325-11ce-bfc1-08002be10318}";
        private const string WMI_QUERY = @"SELECT * FROM Win32_PnPEntity WHERE ClassGuid='{4d36e978-e325-11ce-bfc1-08002be10318}'";
        [ObservableProperty]
        DeviceViewModel _currentDeviceViewModel;


        /// <summary>
        /// The order matters. The demo device is set first so CurrentDeviceViewModel is never null.
        /// ModelConfigurations is subscribed before LoadConfigurations so loaded models become
        /// device types. Choosing the network interface runs last, and that choice recreates the
        /// UDP clients.
        /// </summary>
        public MainViewModel()
        {
            // Uses the same (inputs, outputs) constructor as the discovery code, so the
            // placeholder shown when nothing is selected has 4 inputs and 8 outputs.
            DemoDeviceViewModel = new DeviceViewModel(new DeviceTypeViewModel(4, 8));

            CurrentDeviceViewModel = DemoDeviceViewModel;

            ModelConfigurations.CollectionChanged += ModelConfigurations_CollectionChanged;

            _checkTimer = new System.Timers.Timer(4000);
            _checkTimer.Elapsed += OnTimedEvent;
            _checkTimer.Start();


            _setLostTimer = new System.Timers.Timer(1000);
            _setLostTimer.Elapsed += SetLostTimer_Elapsed;
            _setLostTimer.Start();

            // Hooked up after the demo device is assigned, so that first assignment does not run
            // the selection handler.
            RegisterEvent();


            LoadConfigurations();

            // The watcher raises DeviceChangeEvent when USB hardware changes, which triggers a
            // rescan.
            DeviceWatcher deviceWatcher = new DeviceWatcher();

            deviceWatcher.DeviceChangeEvent += DeviceWatcher_DeviceChangeEvent;

            // The initial scan only sends info queries. USB devices appear in the list later, when
            // their replies arrive.
            RefreshUSBDevices();
            GroupViewModelCollection.CollectionChanged += GroupViewModelCollection_CollectionChanged;
            GetAllNetworkInterface();

        }

        /// <summary>
        /// Turns each added model into a DeviceTypeViewModel with the model's channel counts, Dante
        /// flag and name. Only Add notifications are handled here.
        /// </summary>
        private void ModelConfigurations_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var model = item as ModelConfiguration;
                    if (model != null)
                    {
                    var modelDvm = new DeviceTypeViewModel(model.InputNumber, model.OutputNumber, true);
                    modelDvm.IsDante = model.IsDante;
                    modelDvm.ModelName = model.ModelName;
                    DeviceTypeViewModelCollection.Add(modelDvm);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the shared multicast client and the client of every listed device that has a data
        /// service. Devices without one are skipped through the null-conditional call.
        /// </summary>
        public void UDPClientReCreate()
        {
            UDP.ResetMulticastUdpClient();
            foreach (var item in DeviceViewModelCollection)
            {
                item.DataService?.ResetUdpClient();
            }
        }

        /// <summary>
        /// Writes each address byte as two uppercase hex digits and puts colons between them. For
        /// example, bytes 0x00, 0x1A, 0x2B give "00:1A:2B", and an empty address gives an empty
        /// string.
        /// </summary>
        public static string FormatWithColons(PhysicalAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.AppendFormat("{0:X2}", bytes[i]);
                if (i < bytes.Length - 1)
                {
                    sb.Append(":");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Brings the interface list into line with the system by name. Names that have disappeared
        /// are removed, interfaces that still exist get fresh IPv4 data, and new ones are added.
        /// Unlike GetAllNetworkInterface, it does not filter by interface type.
        /// </summary>
        public void RefreshNetworkInterface() {

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Removals are collected first because an ObservableCollection cannot be changed while
            // it is being enumerated.
            List<NetworkInterfaceViewModel> removeNetWorkList = new List<NetworkInterfaceViewModel>();
            bool isContain = false;
            foreach (var item in NetworkInterfaceViewModels)
            {
                isContain = false;
                for (int i = 0; i < networkInterfaces.Length; i++)
                {
                    if (item.Name == networkInterfaces[i].Name)
                    {
                        isContain = true;
                        break;
                    }
                }
                if (isContain == false)
                {
                    removeNetWorkList.Add(item);
                }
            }

            foreach (var item in removeNetWorkList) { 
                NetworkInterfaceViewModels.Remove(item);
            }
            foreach (var networkInterface in networkInterfaces)
            {
                if (NetworkInterfaceViewModels.Any(n => n.Name == networkInterface.Name))
                {
                    var exist = NetworkInterfaceViewModels.FirstOrDefault(n => n.Name == networkInterface.Name);
                    IPInterfaceProperties properties = networkInterface.GetIPProperties();
                    // When an interface has several IPv4 addresses, the last one listed is the one
                    // kept.
                    foreach (UnicastIPAddressInformation ipInfo in properties.UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            exist.IpString = ipInfo.Address.ToString();
                            exist.Address = ipInfo.Address;
                            exist.SubMask = ipInfo.IPv4Mask; 
                        }
                    }
                }
                else
                {
                    var nv = new NetworkInterfaceViewModel(networkInterface);
                    nv.Name = networkInterface.Name;
                    IPInterfaceProperties properties = networkInterface.GetIPProperties();
                    foreach (UnicastIPAddressInformation ipInfo in properties.UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            nv.IpString = ipInfo.Address.ToString();
                            nv.Address = ipInfo.Address;
                            nv.SubMask = ipInfo.IPv4Mask;
                        }
                    }
                    string macAddress = FormatWithColons(networkInterface.GetPhysicalAddress());
                    Console.WriteLine("MAC Address: " + macAddress);
                    nv.Mac = macAddress;

                    NetworkInterfaceViewModels.Add(nv);
                }
            }
                
        }

        /// <summary>
        /// Rebuilds the list from scratch, keeping only Ethernet and Wi-Fi interfaces, and then
        /// selects an interface.
        /// </summary>
        public void GetAllNetworkInterface() {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            NetworkInterfaceViewModels.Clear();

            foreach (var networkInterface in networkInterfaces)
            {
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet||
                    networkInterface.NetworkInterfaceType ==NetworkInterfaceType.Wireless80211 )
                {
                    var nv = new NetworkInterfaceViewModel(networkInterface);
                    nv.Name = networkInterface.Name;
                    IPInterfaceProperties properties = networkInterface.GetIPProperties();
                    foreach (UnicastIPAddressInformation ipInfo in properties.UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            nv.IpString = ipInfo.Address.ToString();
                            nv.Address = ipInfo.Address;
                            nv.SubMask = ipInfo.IPv4Mask;
                        }
                    }
                    string macAddress =  FormatWithColons(networkInterface.GetPhysicalAddress());
                    Console.WriteLine("MAC Address: " + macAddress);
                    nv.Mac = macAddress;

                    NetworkInterfaceViewModels.Add(nv);

                    if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    {
                        CurrentNetworkInterface = nv;
                    }
                }
            }

            // The first interface that is up becomes the current one. Each assignment recreates
            // the UDP clients through the property setter.
            foreach (var item in NetworkInterfaceViewModels)
            {
                if (item.NetworkInterface != null && item.NetworkInterface.OperationalStatus == OperationalStatus.Up)
                { 
                    CurrentNetworkInterface=item;
                    break;
                }
            }

            // Falls back to the first listed interface when none was chosen above. If no Ethernet
            // or Wi-Fi interface exists, the current interface stays null.
            if (CurrentNetworkInterface == null && NetworkInterfaceViewModels.Count > 0) { CurrentNetworkInterface = NetworkInterfaceViewModels[0]; }

        }

        private void GroupViewModelCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var deviceViewModel = item as GroupViewModel;
                    if (deviceViewModel != null)
                    {

                    }
                }
            }
        }

        private void DeviceWatcher_DeviceChangeEvent(object? sender, DeviceChangeEventArgs e)
        {
            //设备发生变化，需要刷新设备列表
            RefreshUSBDevices();
        }

        /// <summary>
        /// Runs at startup and on every USB change, under the shared lock. It has three steps: list
        /// the matching ports, drop devices whose port is gone, and start an info query on each new
        /// port.
        /// </summary>
        public void RefreshUSBDevices()
        {
            lock (_lock)
            {
                NewUSBDevices.Clear();

                // WMI exists on Windows only; elsewhere the system lists the ports.
                if (!OperatingSystem.IsWindows())
                {
                    foreach (var usbDevice in UsbDevice.SystemDevices().Where(d => d.PID == "4010" && d.VID == "045B"))
                        NewUSBDevices.Add(new USBInfoViewModel(usbDevice));
                }
                else
                using (var searcher = new ManagementObjectSearcher(WMI_QUERY))
                {
                    // The query returns Plug and Play entities of one device class. Each DeviceID
                    // is parsed by UsbDevice to get its port name, PID and VID.
                    var usbDevices = searcher.Get().Cast<ManagementBaseObject>().ToList();

                    for (int i = 0; i < usbDevices.Count; i++)
                    {
                        string? portStr = usbDevices[i]["DeviceID"].ToString();

                        if (portStr != null)
                        {
                            UsbDevice usbDevice = new UsbDevice(portStr);

                            // Only ports with this exact PID and VID pair are treated as supported
                            // devices.
                            if (usbDevice.PID == "4010" && usbDevice.VID == "045B")
                            {
                                USBInfoViewModel usb = new USBInfoViewModel(usbDevice);
                                NewUSBDevices.Add(usb);
                            }
                        }
                    }
                }

                //移除掉
                List<DeviceViewModel> removeDevices=new List<DeviceViewModel>();
                foreach (var usb in USBDeviceViewModelCollection)
                {
                    // Matching is by port name. A device moved to another port is removed here and
                    // then queried again as a new one.
                    if(!NewUSBDevices.Any(d=>d.USBDevice.PortName == usb.DeviceTypeViewModel.USBInfoViewModel.USBDevice.PortName))
                    {
                        removeDevices.Add(usb);
                    }
                }
                foreach (var item in removeDevices)
                {
                    USBDeviceViewModelCollection.Remove(item);
                    DeviceViewModelCollection.Remove(item);
                }

                //加入
                foreach (var usb in NewUSBDevices)
                {
                    // A port that already has a listed device is not queried again, so each port
                    // gets only one info query per scan.
                    if (!USBDeviceViewModelCollection.Any(d => d.DeviceTypeViewModel.USBInfoViewModel.USBDevice.PortName == usb.USBDevice.PortName))
                    {
                        try
                        {   
                            // Initialize has to run before the subscription on the next line,
                            // because the data service used there is reached through the USB
                            // entry.
                            usb.Initialize();//注册事件和现显示串口
                            //拿到实际设备信息数据后，自动添加到列表
                            usb.DataService.OnUSBDeviceDiscovered += DataService_OnUSBDeviceDiscovered;
                            //拿到实际设备信息
                            usb.QueryDeviceInfo();
                        }
                        catch (Exception ex) {
 
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Handles an info reply from a USB port. It runs on the UI thread because it changes bound
        /// collections, and it takes the shared lock.
        /// </summary>
        private void DataService_OnUSBDeviceDiscovered(object? sender, AudioDataEventArgs e)
        {

            Dispatcher.UIThread.Invoke(() =>
            {
                lock (_lock)
                {
                    if (e.Payload is DeviceInfoPayload)
                    {
                        var payload = (DeviceInfoPayload)e.Payload;

                        string name = Encoding.UTF8.GetString(payload.DeviceName).Replace("\0", "");
                        string ip = NetHelper.IPBytesToString(payload.IP);
                        // The unique id is the MAC written as hex with the dashes removed. For
                        // example, MAC bytes 00-1A-2B become "001A2B".
                        string uid = BitConverter.ToString(payload.MAC).Replace("-", "");

                        var ds = sender as DataService;

                        if (!DeviceViewModelCollection.Any(d => d.UniqueId == uid))
                        {
                            // The USB info from the replying data service is passed into the
                            // device type, which is what lets RefreshUSBDevices match this device
                            // to its port later.
                            var dvm = new DeviceViewModel(new DeviceTypeViewModel((int)payload.AnalogInputChannelNum, (int)payload.AnalogOutputChannelNum, ds.USBInfoViewModel));
                            dvm.LiveCount = _liveTime;
                            AudioDataService.Instance.DeviceInfoPayloadToDeviceViewModel(dvm, payload);
                            // A new USB device goes into both collections so that removing a port
                            // can remove it from both.
                            USBDeviceViewModelCollection.Add(dvm);
                            DeviceViewModelCollection.Add(dvm);
                        }
                        else
                        {
                            // A known id only refreshes the existing entry and resets its live
                            // counter. It never creates a duplicate.
                            foreach (var device in DeviceViewModelCollection.Where(d => d.UniqueId == uid))
                            {
                                AudioDataService.Instance.UpdateDeviceViewModel(device, payload);
                                device.LiveCount = _liveTime;
                            }
                        }

                    }
                }
            });
        }

        /// <summary>
        /// Each element of the JSON array must have inputNumber, outputNumber, modelName,
        /// isHaveOutputDEQ, isHaveOutputPEQ and isDante. A missing or mistyped key makes the JToken
        /// cast throw. Every model added raises CollectionChanged, which creates its
        /// DeviceTypeViewModel.
        /// </summary>
        public void LoadConfigurations()
        {
            try
            {
                ModelConfigurations.Clear();
                using (Stream modelStream = ((App)App.Current).GetModelConfigurationStream())
                {
                    var models = JsonConvert.DeserializeObject(new StreamReader(modelStream, Encoding.GetEncoding("utf-8")).ReadToEnd()) as JArray;
                    foreach (var model in models)
                    {
                        var mvm = new ModelConfiguration();
                        mvm.InputNumber = (int)model["inputNumber"];
                        mvm.OutputNumber = (int)model["outputNumber"];
                        mvm.ModelName = (string)model["modelName"];
                        mvm.IsHaveOutputDEQ = (bool)model["isHaveOutputDEQ"];
                        mvm.IsHaveOutputPEQ = (bool)model["isHaveOutputPEQ"];
                        mvm.IsDante = (bool) model["isDante"];
                        ModelConfigurations.Add(mvm);
                    }
                }
            }
            catch (Exception ex) 
            {
                //如果实在无法读取，删掉原本文件，再重新进行解压
                var jsonFile = Path.Combine((App.Current as App).TempDataFolder, "ModelConfiguration.json");
                // Any failure in the first attempt deletes the cached JSON in the temp data folder
                // and has the app recreate its cache files. The second parse is not guarded, so an
                // error there propagates to the caller.
                if (File.Exists(jsonFile))
                {
                    File.Delete(jsonFile);
                }
                (App.Current as App).CreateCacheFiles();
                ModelConfigurations.Clear();
                using (Stream modelStream = ((App)App.Current).GetModelConfigurationStream())
                {
                    var models = JsonConvert.DeserializeObject(new StreamReader(modelStream, Encoding.GetEncoding("utf-8")).ReadToEnd()) as JArray;
                    foreach (var model in models)
                    {
                        var mvm = new ModelConfiguration();
                        mvm.InputNumber = (int)model["inputNumber"];
                        mvm.OutputNumber = (int)model["outputNumber"];
                        mvm.ModelName = (string)model["modelName"];
                        mvm.IsHaveOutputDEQ = (bool)model["isHaveOutputDEQ"];
                        mvm.IsHaveOutputPEQ = (bool)model["isHaveOutputPEQ"];
                        mvm.IsDante = (bool)model["isDante"];
                        ModelConfigurations.Add(mvm);
                    }
                }
            }

        }

        /// <summary>
        /// Counts down only for real network devices that are not connected. Virtual devices, USB
        /// devices and connected devices keep their counter, so OnTimedEvent does not remove them
        /// while they stay that way.
        /// </summary>
        private void SetLostTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            lock (DeviceViewModelCollection)
            {
                foreach (var dvm in DeviceViewModelCollection)
                {
                    if(!dvm.DeviceTypeViewModel.IsVirtualDevice&&!dvm.ConnectStatusViewModel.IsConnected&&!dvm.DeviceTypeViewModel.IsUSBDevice)
                    {
                        // The counter stops at zero and never goes negative.
                        if (dvm.LiveCount>0)
                        {
                            dvm.LiveCount -= 1;
                        }
                    }
                   
                }
            }
        }

        /// <summary>
        /// Removes real network devices whose counter has reached zero. Virtual and USB devices are
        /// never removed here, and USB devices leave only when their port disappears.
        /// </summary>
        private void OnTimedEvent(Object? source, ElapsedEventArgs e) => Dispatcher.UIThread.Post(() =>
        {
            // The list is bound by the view, so it is changed on the UI thread.
            List<DeviceViewModel> removeDevices = new List<DeviceViewModel>();
            foreach (var dvm in DeviceViewModelCollection)
            {
                if (!dvm.DeviceTypeViewModel.IsVirtualDevice && !dvm.DeviceTypeViewModel.IsUSBDevice && dvm.LiveCount <= 0)
                {
                    removeDevices.Add(dvm);
                }
            }

            foreach (var device in removeDevices)
            {
                DeviceViewModelCollection.Remove(device);
            }
        });

        /// <summary>
        /// The discovery event comes from the shared AudioDataService singleton. The property hook
        /// drives the selection handling in MainViewModel_PropertyChanged.
        /// </summary>
        private void RegisterEvent()
        {
            AudioDataService.Instance.OnDeviceDiscovered += Instance_OnDeviceDiscovered;
            this.PropertyChanged += MainViewModel_PropertyChanged;
        }

        /// <summary>
        /// Makes sure a device is always selected. Setting the selection to null puts the demo
        /// device back, which raises this handler again and refreshes the demo device's presets.
        /// Any other selection has its presets refreshed right away.
        /// </summary>
        private void MainViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CurrentDeviceViewModel))
            {
                if (CurrentDeviceViewModel == null)
                {
                    CurrentDeviceViewModel = DemoDeviceViewModel;
                    return;
                }
                CurrentDeviceViewModel.PresetViewModel.Update();
            }
        }

        /// <summary>
        /// Handles a network announcement in the same way as the USB handler, on the UI thread and
        /// under the shared lock. The difference is that replies from outside the current
        /// interface's subnet are ignored first.
        /// </summary>
        private void Instance_OnDeviceDiscovered(object? sender, AudioDataEventArgs e)
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                lock (_lock)
                {
                    if (e.Payload is DeviceInfoPayload)
                    {
                        var payload = (DeviceInfoPayload)e.Payload;
                        string name = System.Text.Encoding.UTF8.GetString(payload.DeviceName).Replace("\0", "");
                        string ip = NetHelper.IPBytesToString(payload.IP);
                        string uid = BitConverter.ToString(payload.MAC).Replace("-", "");

                        // Compares the device IP with the current interface's address and mask.
                        // Changing the interface therefore changes which devices can be added or
                        // kept alive.
                        if (!NetHelper.AreInSameSubnet(ip, CurrentNetworkInterface.IpString, CurrentNetworkInterface.SubMask.ToString()))
                        {
                            return;
                        }

                        if (!DeviceViewModelCollection.Any(d => d.UniqueId == uid))
                        {
                            // The device type gets only channel counts here, not USB info, so
                            // RefreshUSBDevices and the USB checks in the timers treat this entry
                            // as a network device.
                            var dvm = new DeviceViewModel(new DeviceTypeViewModel((int)payload.AnalogInputChannelNum, (int)payload.AnalogOutputChannelNum));
                            dvm.LiveCount = _liveTime;
                            AudioDataService.Instance.DeviceInfoPayloadToDeviceViewModel(dvm, payload);
                            DeviceViewModelCollection.Add(dvm);
                        }
                        else
                        {
                            foreach (var device in DeviceViewModelCollection.Where(d => d.UniqueId == uid))
                            {
                                AudioDataService.Instance.UpdateDeviceViewModel(device, payload);
                                // Each repeated announcement resets the counter to the full live
                                // time, and this is what keeps an active device in the list.
                                device.LiveCount = _liveTime;
                            }
                        }

                    }
                }
            });
        }

        #region command

        public DeviceViewModel DemoDeviceViewModel { get; }

        [RelayCommand]
        private void USBConnect()
        {

        }

        /// <summary>
        /// Adds a device from the chosen model type. It does not set a live counter or a unique id,
        /// so discovery does not match it.
        /// </summary>
        [RelayCommand]
        private void AddDevice(DeviceTypeViewModel deviceTypeViewModel)
        {
            var dvm = new DeviceViewModel(deviceTypeViewModel);
            dvm.IsDante = deviceTypeViewModel.IsDante;
            DeviceViewModelCollection.Add(dvm);
        }

        [RelayCommand]
        private void Copy()
        {
            if (CurrentDeviceViewModel != null)
            {
                    CurrentDeviceViewModel.Copy();
            }
        }

        [RelayCommand]
        private void CopyModule()
        {
            if (CurrentDeviceViewModel != null)
            {
                CurrentDeviceViewModel.CopyModule();
            }
        }

        [RelayCommand]
        private void Paste()
        {
            if (CurrentDeviceViewModel != null)
            {
                    CurrentDeviceViewModel.Paste();
            }
        }

        [RelayCommand]
        private void Upgrade()
        {
            if (CurrentDeviceViewModel != null)
            {
                    CurrentDeviceViewModel.Upgrade();
            }
        }

        /// <summary>
        /// The two flags are always set as opposite values. Changing Resources.Culture affects
        /// resource lookups made after it.
        /// </summary>
        [RelayCommand]
        private void SetChinese()
        {
            IsChinese = true;
            IsEnglish = false;
            Resources.Culture = new System.Globalization.CultureInfo("zh-CN");
        }

        [RelayCommand]
        private void SetEnglish()
        {
            IsChinese = false;
            IsEnglish = true;
            Resources.Culture = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>
        /// Ends the process with code 0 right away. The timers and data services are not stopped
        /// first.
        /// </summary>
        [RelayCommand]
        private void Exit()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Connected status is also what stops SetLostTimer_Elapsed from counting the device down,
        /// so a connected device stays listed.
        /// </summary>
        [RelayCommand]
        private void Connect()
        {
            if (CurrentDeviceViewModel != null)
            {
                CurrentDeviceViewModel.SetConnectStatus(true);
            }
        }

        [RelayCommand]
        private void UnConnect()
        {
            if (CurrentDeviceViewModel != null)
            {
                CurrentDeviceViewModel.SetConnectStatus(false);
            }
        }

        #endregion
    }
}
