/*
 * Owns the serial link to one USB unit. Send encodes each outgoing packet, wraps it in zero-byte
 * delimiters and queues it. A background thread started by Initialize drains that queue onto the
 * open port. The connection-status model in the same file refreshes the device's connection button
 * text whenever any of its properties changes.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using SpeakerManager.Misc;
using SpeakerManager.Services;
using static SpeakerManager.Services.DataProtocol;

namespace SpeakerManager.ViewModels
{
    public class USBInfoViewModel : ViewModelBase
    {
        public DataService DataService { get; }
        public UsbDevice USBDevice { get; }
        public SerialPort SerialPort { get; }

        private Thread _serialSendThread;
        /// <summary>
        /// Filled by callers of Send and emptied by the send thread; the concurrent queue lets both
        /// sides run on different threads without a lock.
        /// </summary>
        private readonly ConcurrentQueue<byte[]> _serialSendDataQueue = new ConcurrentQueue<byte[]>();

        public USBInfoViewModel(UsbDevice usbDevice)
        {
            USBDevice = usbDevice;
            SerialPort = new SerialPort();
            SerialPort.ReadBufferSize = 4096;
            SerialPort.PortName = usbDevice.PortName;
            // The status model created here has no DeviceViewModel, so its UpdateStatus calls
            // return at once.
            DataService = new DataService(new ConnectStatusViewModel(), this);
        }

        public void Send(byte[] sendData, int length)
        {
            byte[] encodeData = new byte[length + length / 254 + 1];
            // The output buffer holds the worst-case encoded size (one extra byte per 254 packet
            // bytes, plus one), and a frame is queued only when the encoder reports a length that
            // fits it; any other result drops the packet with no error. Example: a 5-byte packet
            // encodes to 6 bytes, giving an 8-byte frame of 0, six encoded bytes, 0.
            int encodeLength = COBS.cobs_encode(ref sendData, length, ref encodeData);
            if (encodeLength > 0 && encodeLength <= encodeData.Length)
            {
                byte[] serialSendData = new byte[encodeLength + 2];
                serialSendData[0] = 0;
                serialSendData[encodeLength + 1] = 0;
                Array.ConstrainedCopy(encodeData, 0, serialSendData, 1, encodeLength);
                _serialSendDataQueue.Enqueue(serialSendData);
            }
        }

        public void Initialize()
        {
            // Closing first lets a repeated call reopen the port. If Open throws, no send thread
            // is started.
            if (SerialPort.IsOpen)
            {
                SerialPort.Close();
            }

            SerialPort.Open();

            // Frames queued before this point stay in the queue and go out once the thread runs.
            if (_serialSendThread == null)
            {
                _serialSendThread = new Thread(SerialDataProcess) { Name = "SerialSendThread", IsBackground = true };
                _serialSendThread.Start();
            }
            // 默认等待一下设备的发包
            Thread.Sleep(20);
        }

        private void SerialDataProcess(object obj)
        {
            while (true)
            {
                if (_serialSendDataQueue.Count > 0)
                {
                    while (_serialSendDataQueue.TryDequeue(out var data))
                    {
                        try
                        {
                            // A frame dequeued while the port is closed is discarded, and a failed
                            // write loses that frame; the loop goes on with the next one.
                            if (SerialPort.IsOpen)
                            {
                                SerialPort.Write(data, 0, data.Length);
                            }
                        }
                        catch
                        {
                        }
                    }

                }
                Thread.Sleep(1);
            }
        }

        public void QueryDeviceInfo()
        {
            var data = DataConverter.ToBytes(new DataPacket(DspControlType.DeviceInfoQueryCmd));
            Send(data, data.Length);
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (SerialPort.IsOpen)
            {
                byte[] receiveBytes = new byte[SerialPort.BytesToRead];
                Console.WriteLine(SerialPort.Read(receiveBytes, 0, receiveBytes.Length));
            }
        }
    }
    public partial class ConnectStatusViewModel : ViewModelBase
    {
        [ObservableProperty] private bool _isNotSend;
        private bool _isConnected;
        [ObservableProperty] private bool _isUSBConnected;

        public bool IsConnected
        {
            // Written by hand rather than generated, but SetProperty still raises PropertyChanged,
            // so this property refreshes the button like the others.
            set => SetProperty(ref _isConnected, value);
            get => _isConnected;
        }

        public SendInfo SendInfo { get; }

        public DeviceViewModel DeviceViewModel { get; }

        public ConnectStatusViewModel(DeviceViewModel deviceViewModel)
        {
            SendInfo = new SendInfo();
            PropertyChanged += ConnectStatusViewModel_PropertyChanged;
            DeviceViewModel = deviceViewModel;
            // The handler ignores its arguments, so passing nulls just applies the initial state.
            ConnectStatusViewModel_PropertyChanged(null, null);
        }

        public ConnectStatusViewModel()
        {
            SendInfo = new SendInfo();
            SendInfo.CommunicationDataType = CommunicationDataType.USB;
            SendInfo.SendType = SendType.UnconnectedSend;
            PropertyChanged += ConnectStatusViewModel_PropertyChanged;
            ConnectStatusViewModel_PropertyChanged(null, null);
        }

        public void UpdateStatus()
        {
            if (DeviceViewModel == null) return;

            // Picks one of two string pairs by link type, then the first string of the pair when
            // either connected flag is true and the second otherwise.
            DeviceViewModel.ConnectedStatusButtonContent =
                SendInfo.CommunicationDataType == CommunicationDataType.USB
                    ? (IsConnected || IsUSBConnected ? "\ue655" : "\ue657")
                    : (IsConnected || IsUSBConnected ? "\ue73c" : "\ue653");
        }

        private void ConnectStatusViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateStatus();
        }
    }
}
