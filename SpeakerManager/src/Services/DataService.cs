/*
 * Moves DSP-control packets between the app and a device over either UDP or a COBS-framed serial
 * port, and turns the replies into typed events. Incoming bytes come from the UDP receive callback
 * or the USB polling thread. They are wrapped as AudioData tagged with their transport and dropped
 * unless that transport matches ConnectStatusViewModel.SendInfo.CommunicationDataType; the rest go
 * into _audioDataQueue. DataProcessThread drains that queue, and ProcessDataPacket decodes each
 * packet, switches on its command and raises the matching event on that thread. Outgoing parameter
 * changes go through ProcessDSPParameter into _dspParameterSendQueue, where a sender thread merges
 * backlogs before SendData routes the bytes to the current transport.
 */
using Avalonia.Threading;
using static SpeakerManager.Services.DataProtocol;
using SpeakerManager.Misc;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using static System.Net.Mime.MediaTypeNames;
using static System.Runtime.InteropServices.JavaScript.JSType;
namespace SpeakerManager.Services
{
    public class DataService
    {
        /// <summary>
        /// ProcessDataPacket raises each response event synchronously on DataProcessThread, with
        /// the packet's UID as hex text. Subscribers that touch UI state must move to the UI thread
        /// themselves, and a slow handler delays every later packet in the queue.
        /// </summary>
        public event EventHandler<AudioDataEventArgs> OnDeviceLoginRes;
        public event EventHandler<AudioDataEventArgs> OnUSBDeviceDiscovered;
        public event EventHandler<DSPParamEventArgs> OnDSPParameterGetRes;
        public event EventHandler<AudioDataEventArgs> OnHeartBeatSyncCmdReq;
        public event EventHandler<AudioDataEventArgs> OnDeviceNetworkConfigGet;
        public event EventHandler<AudioDataEventArgs> OnActivePresetParamPayloadGet;
        public event EventHandler<AudioDataEventArgs> OnPresetSceneClearRes;
        public event EventHandler<AudioDataEventArgs> OnPresetStoreRes;
        public event EventHandler<AudioDataEventArgs> OnPresetRecallRes;
        public event EventHandler<AudioDataEventArgs> OnPresetSceneFileDescriptionRes;
        public event EventHandler<AudioDataEventArgs> OnPresetSceneFileRes;
        public event EventHandler<AudioDataEventArgs> OnLcdPanelControlQueryRes;
        public event EventHandler<AudioDataEventArgs> OnFlashPresetSceneFilePayloadGet;
        public event EventHandler<AudioDataEventArgs> OnPresetSceneFilePayloadGetStatusRes;
        public event EventHandler<AudioDataEventArgs> OnPcUploadPresetSceneFileRes;
        public event EventHandler<AudioDataEventArgs> OnGPIOQueryRes;
        public event EventHandler<AudioDataEventArgs> OnGPIOControlRes;
        public event EventHandler<AudioDataEventArgs> OnModifyPasswordRes;
        public event EventHandler<AudioDataEventArgs> OnLoginPermissionSettingRes;
        public event EventHandler<AudioDataEventArgs> OnSecurityLockQueryCmdRes;
        public event EventHandler<AudioDataEventArgs> OnSecurityLockConfigCmdRes;
        public event EventHandler<AudioDataEventArgs> OnUpgradeRes;
        public event EventHandler<AudioDataEventArgs> OnUploadFirFileRes;
        public event EventHandler<AudioDataEventArgs> OnDanteNetworkConfigGet;
        public event EventHandler<AudioDataEventArgs> OnPresetSceneSetupCmdRes;
        public event EventHandler<DSPMeterEventArgs> OnInputModuleMeterCmdRes;
        public event EventHandler<DSPMeterEventArgs> OnOutputModuleMeterCmdRes;
        public event EventHandler<AudioDataEventArgs> OnPCSetChannelAudioDataPayloadCmdRes;
        public event EventHandler<AudioDataEventArgs> OnDeviceUploadChannelAudioDataPayloadCmd;
        public event EventHandler<DataEventArgs> OnDataGet;
        /// <summary>
        /// ProcessDSPParameter fills this from any thread and only SendDSPParametersProcess drains
        /// it. Items are compared there by reference, so enqueueing the same parameter object many
        /// times lets a backlog collapse to one send.
        /// </summary>
        private readonly ConcurrentQueue<IDSPParameter> _dspParameterSendQueue = new ConcurrentQueue<IDSPParameter>();
        /// <summary>
        /// Packets from both transports land here after the transport filter. DataProcess is the
        /// single consumer, so packets are handled one at a time in arrival order.
        /// </summary>
        private readonly ConcurrentQueue<AudioData> _audioDataQueue = new ConcurrentQueue<AudioData>();

        //DataProcess线程
        private Thread _dataProcessThread;
        //USBDataProcess线程
        private Thread _usbDataProcessThread;
        //发送线程
        private Thread _sendDSPParametersProcessThread;
        // 发送Client
        private UdpClient _client;

        /// <summary>
        /// Null until SendNetData or ResetUdpClient creates a client, and replaced by each
        /// ResetUdpClient, so a reference read earlier may point at a closed client.
        /// </summary>
        public UdpClient UdpClient { get  { return _client;} }
        
        public ConnectStatusViewModel ConnectStatusViewModel { get; set; }

        // 远程终结点
        private IPEndPoint _remote;

        private const int MaxBufferLength = 2048;
        /// <summary>
        /// Holds the bytes of the COBS frame being assembled from serial input. The state lasts
        /// across reads, so a frame split over two reads is joined. Only 2047 bytes are stored, so
        /// _writeIndex + 1, the length passed to the decoder, never exceeds the 2048-byte array.
        /// </summary>
        private byte[] _receiveBuffer = new byte[MaxBufferLength];
        private int _writeIndex = 0;
        /// <summary>
        /// Set once a frame passes 2047 bytes. The rest of that frame is skipped and its closing
        /// zero only clears the flag, so the whole oversized frame is dropped.
        /// </summary>
        private bool _frameOverflow = false;

        /// <summary>
        /// Timestamps written by the loops: lastTime, startTime, endTime and timeElapsed by the
        /// serial reader, _lastTime by the parameter sender. None of them steers control flow.
        /// </summary>
        private DateTime lastTime = DateTime.Now;
        private DateTime startTime = DateTime.Now;
        private DateTime endTime = DateTime.Now;
        private DateTime _lastTime = DateTime.Now;
        private TimeSpan timeElapsed;

        /// <summary>
        /// Each service holds one file transfer's chunk state. Only the preset one is used directly
        /// here, to reassemble preset scene files the device sends in PresetSceneFilePayloadCmd
        /// packets; SendFilePayload works on whichever service the caller passes.
        /// </summary>
        public TransmissionDataService PresetFileTransmissionDataService { get; }
        public TransmissionDataService UpgradeTransmissionDataService { get; }
        public TransmissionDataService FirFileTransmissionDataService { get; }   
        public USBInfoViewModel USBInfoViewModel { get; }

        /// <summary>
        /// Constructor for serial-capable use, where the USB thread reads from
        /// usbInfoViewModel.SerialPort. The threads start last, after every property is set,
        /// because the loops read those properties immediately.
        /// </summary>
        public DataService(ConnectStatusViewModel sendInfo, USBInfoViewModel usbInfoViewModel)
        {
            ConnectStatusViewModel = sendInfo;
            PresetFileTransmissionDataService = new TransmissionDataService();
            FirFileTransmissionDataService = new TransmissionDataService();
            UpgradeTransmissionDataService = new TransmissionDataService();
            USBInfoViewModel = usbInfoViewModel;
            StartDataProcessThread();
        }

        /// <summary>
        /// The USB thread still starts here but only sleeps in 100 ms steps, since USBInfoViewModel
        /// stays null.
        /// </summary>
        public DataService(ConnectStatusViewModel sendInfo)
        {
            ConnectStatusViewModel = sendInfo;
            PresetFileTransmissionDataService=new TransmissionDataService();
            FirFileTransmissionDataService = new TransmissionDataService();
            UpgradeTransmissionDataService = new TransmissionDataService();
            StartDataProcessThread();
        }

        /// <summary>
        /// Polls the serial port about once per millisecond and splits the stream into COBS frames
        /// on zero bytes. Nonzero bytes collect in _receiveBuffer; each zero ends a frame, which is
        /// decoded and queued through AddUSBDataToList. Example: bytes 03 11 22 00 store three
        /// bytes, then the 00 calls the decoder with length 4 and resets _writeIndex to 0.
        /// </summary>
        private void USBDataProcess(object obj)
        {
            // The loop body is the try statement, so an exception abandons only the current read.
            // The loop resumes after the pause, keeping any frame bytes already collected.
            while (true)
            try
            {
                // Null when the network-only constructor built this service.
                if (USBInfoViewModel == null)
                {
                    Thread.Sleep(100);
                    continue;
                }
                if (USBInfoViewModel.SerialPort.IsOpen)
                {
                    // Reads exactly what is buffered now, so one read may hold part of a frame,
                    // several frames, or both.
                    if (USBInfoViewModel.SerialPort.BytesToRead > 0)
                    {
                        var recvLength = USBInfoViewModel.SerialPort.BytesToRead;

                        byte[] recvBuff = new byte[recvLength];
                        USBInfoViewModel.SerialPort.Read(recvBuff, 0, recvBuff.Length);
                        startTime = DateTime.Now;

                        for (var i = 0; i < recvLength; ++i)
                        {
                            if (recvBuff[i] != 0x00)
                            {
                                // Still inside an oversized frame, so bytes are discarded until
                                // its closing zero.
                                if (_frameOverflow)
                                {
                                    continue;
                                }
                                if (_writeIndex < MaxBufferLength - 1)
                                {
                                    _receiveBuffer[_writeIndex] = recvBuff[i];
                                    _writeIndex++;
                                }
                                else
                                {
                                    // Resetting the index abandons the bytes already stored along
                                    // with the rest of the frame.
                                    _frameOverflow = true;
                                    _writeIndex = 0;
                                }
                            }
                            else
                            {
                                // The zero that ends an oversized frame only re-arms reception;
                                // nothing is delivered.
                                if (_frameOverflow)
                                {
                                    _frameOverflow = false;
                                }
                                else if (_writeIndex > 0)
                                {
                                    byte[] outOriData = new byte[_writeIndex + 1];

                                    // The shared buffer is reused by the next frame, so the
                                    // decoded frame is handed on as its own outOriData array.
                                    COBS.cobs_decode(ref _receiveBuffer, (_writeIndex + 1), ref outOriData);

                                    AddUSBDataToList(ref outOriData);
                                }
                                // Reset after every zero, so back-to-back zeros produce no empty
                                // frames.
                                _writeIndex = 0;
                            }

                        }
                        endTime = DateTime.Now;
                        timeElapsed = endTime - lastTime;
                        lastTime = endTime;
                    }
                }
                // The 1 ms sleep between polls keeps the loop from spinning while the port is idle
                // or closed.
                Thread.Sleep(1);

            }
            // A port that goes away (unplugged) throws here; the thread waits instead of ending the process.
            catch (Exception) { Thread.Sleep(100); }
        }
        /// <summary>
        /// Uses the same framing as USBDataProcess over the same shared buffer, index and overflow
        /// flag. It has the shape of a SerialDataReceivedEventHandler, which SerialPort raises on
        /// its own thread.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (USBInfoViewModel.SerialPort.IsOpen)
            {
                var recvLength = USBInfoViewModel.SerialPort.BytesToRead;

                byte[] recvBuff = new byte[recvLength];
                USBInfoViewModel.SerialPort.Read(recvBuff, 0, recvBuff.Length);
                startTime = DateTime.Now;

                for (var i = 0; i < recvLength; ++i)
                {
                    if (recvBuff[i] != 0x00)
                    {
                        if (_frameOverflow)
                        {
                            continue;
                        }
                        if (_writeIndex < MaxBufferLength - 1)
                        {
                            _receiveBuffer[_writeIndex] = recvBuff[i];
                            _writeIndex++;
                        }
                        else
                        {
                            _frameOverflow = true;
                            _writeIndex = 0;
                        }
                    }

                    else
                    {
                        // As in the polling loop, the closing zero of an overflowed frame only
                        // clears the flag.
                        if (_frameOverflow)
                        {
                            _frameOverflow = false;
                        }
                        else if (_writeIndex > 0)
                        {
                            byte[] outOriData = new byte[_writeIndex + 1];

                            COBS.cobs_decode(ref _receiveBuffer, (_writeIndex + 1), ref outOriData);

                            AddUSBDataToList(ref outOriData);
                        }
                        _writeIndex = 0;
                    }

                }
                endTime = DateTime.Now;
                timeElapsed = endTime - lastTime;
                lastTime = endTime;
            }
        }

        /// <summary>
        /// The USB thread is created first but started last, after the queue consumer and the
        /// parameter sender are running. All three are background threads, so they end with the
        /// process.
        /// </summary>
        private void StartDataProcessThread()
        {
            _usbDataProcessThread = new Thread(USBDataProcess);
            _usbDataProcessThread.Name = "USBDataProcessThread";
            _usbDataProcessThread.IsBackground = true;

            _dataProcessThread = new Thread(DataProcess);
            _dataProcessThread.Name = "DataProcessThread";
            _dataProcessThread.IsBackground = true;
            _dataProcessThread.Start();
            _sendDSPParametersProcessThread = new Thread(SendDSPParametersProcess);
            _sendDSPParametersProcessThread.Name = "SendDSPParametersProcessThread";
            _sendDSPParametersProcessThread.IsBackground = true;
            _sendDSPParametersProcessThread.Start();

            _usbDataProcessThread.Start();
        }

        /// <summary>Set around a paste: the values queued meanwhile are all sent, however many wait (counted in _batchQueued).</summary>
        public bool IsBatch { get; set; }
        /// <summary>
        /// Counts parameters queued while IsBatch was true and not yet sent. ProcessDSPParameter
        /// raises it and the sender lowers it, so items queued during a batch stay on the
        /// one-by-one path even after IsBatch is cleared.
        /// </summary>
        private int _batchQueued;

        /// <summary>
        /// Single consumer of _dspParameterSendQueue. With at most 10 items still waiting, or
        /// during a batch, each parameter is sent as it arrives. With a longer backlog, the whole
        /// queue is drained and consecutive repeats of one parameter object are merged. Example:
        /// one slider object queued 15 times leaves 14 waiting after the first dequeue, so the else
        /// path runs and sends it once.
        /// </summary>
        private void SendDSPParametersProcess(object? obj)
        {
            IDSPParameter lastParameter = null;
            while (true)
            {
                // Checks the count every millisecond instead of blocking on a signal.
                while (_dspParameterSendQueue.Count <= 0)
                {
                    Thread.Sleep(1);
                }
                IDSPParameter parameter;
                while (!_dspParameterSendQueue.TryDequeue(out parameter))
                {
                    Thread.Sleep(1);
                }
                // The 1 ms pause per item spaces sends out and gives further changes time to queue
                // before the count is checked.
                Thread.Sleep(1);

                // The count is taken after this item was removed, so up to 11 pending parameters
                // in all are still sent one by one.
                if (_dspParameterSendQueue.Count <= 10 || IsBatch || _batchQueued > 0)
                {
                    // The counter is not tied to particular items; it lets that many sends take
                    // this branch.
                    if (_batchQueued > 0)
                        Interlocked.Decrement(ref _batchQueued);
                    var start = DateTime.Now;
                    var timeSpan = start - _lastTime;
                    _lastTime = start;
                    SendDSPParameters(parameter);
                    lastParameter = parameter;
                }
                else
                {
                    // Drains until the queue is empty at that moment, including parameters
                    // enqueued during the drain.
                    while (_dspParameterSendQueue.Count > 0)
                    {
                        lastParameter = parameter;
                        while (!_dspParameterSendQueue.TryDequeue(out parameter))
                        {
                            Thread.Sleep(1);
                        }

                        // A run of one parameter is sent once, at its end; the value is read when sent.
                        if (lastParameter != parameter)
                        {
                            SendDSPParameters(lastParameter);
                        }
                    }
                    var end = DateTime.Now;
                    var timeSpan1 = end - _lastTime;
                    _lastTime = end;
                    // The last item of the drain has no successor to trigger its send, so it is
                    // sent here.
                    SendDSPParameters(parameter);
                    lastParameter = parameter;
                }
            }
        }
        // 数据包分析线程方法
        private void DataProcess(object? obj)
        {
            // Single consumer of _audioDataQueue, polling every 10 ms when idle. ProcessDataPacket
            // and every event handler it calls run on this thread with no catch around them.
            while (true)
            {
                while (_audioDataQueue.Count <= 0)
                {
                    Thread.Sleep(10);
                }
                AudioData audioData;
                while (!_audioDataQueue.TryDequeue(out audioData))
                {
                    Thread.Sleep(10);
                }
                ProcessDataPacket(audioData);
            }
        }

        /// <summary>
        /// EndReceive stores the sender in _remote. Listening is re-armed before queuing, so the
        /// next datagram can arrive while this one is handed off. A non-socket exception, such as
        /// the one EndReceive throws after ResetUdpClient closes the client, ends this client's
        /// receive chain; the new client starts its own.
        /// </summary>
        private void ReceiveCallback(IAsyncResult result)
        {
            try
            {
                // 获取接收到的数据
                byte[] recvBuff = _client.EndReceive(result, ref _remote);

                // 重新监听
                _client.BeginReceive(ReceiveCallback, null);

                // 将数据包添加到队列
                AddNetDataToList(_remote, ref recvBuff);
            }
            catch (SocketException e)
            {
                // A reply refused by an unreachable host ends only this receive; listening goes on.
                Console.WriteLine(e);
                _client.BeginReceive(ReceiveCallback, null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Drops datagrams whenever the app is not in network mode, so a stray network reply never
        /// reaches ProcessDataPacket while a serial device is in use.
        /// </summary>
        public void AddNetDataToList(IPEndPoint remote, ref byte[] buffer)
        {
            if (ConnectStatusViewModel.SendInfo.CommunicationDataType != CommunicationDataType.Net)
            {
                return;
            }
            AudioData audioData = new AudioData(CommunicationDataType.Net, buffer);
            _audioDataQueue.Enqueue(audioData);
        }
        /// <summary>
        /// Mirror of AddNetDataToList: decoded serial frames are queued only in USB mode.
        /// </summary>
        public void AddUSBDataToList(ref byte[] buffer)
        {
            if (CommunicationDataType.USB != ConnectStatusViewModel.SendInfo.CommunicationDataType)
            {
                return;
            }
            AudioData audioData = new AudioData(CommunicationDataType.USB, buffer);
            _audioDataQueue.Enqueue(audioData);
        }

        public void SendUSBData(byte[] sendData,int length)
        {
            USBInfoViewModel.Send(sendData, length);
        }

        /// <summary>
        /// Rebinds the UDP client to the interface chosen in the main view model. Nothing changes
        /// when no interface is chosen or its address text does not parse. When the interface is
        /// down, the old client is closed and left null, and SendNetData creates one on the next
        /// send.
        /// </summary>
        public void ResetUdpClient()
        {
            if (App.MainViewModel.CurrentNetworkInterface == null)
            {
                return;
            }
            if (IPAddress.TryParse(App.MainViewModel.CurrentNetworkInterface.IpString, out var foundAddr))
            {
                if (_client != null)
                {
                    _client.Close();
                    _client = null;
                }
                if(App.MainViewModel.CurrentNetworkInterface.NetworkInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    return;
                }
                // 创建Client
                try
                {
                    // Port 0 lets the OS pick a free local port on that address. If binding to the
                    // address fails, the fallback listens on all local addresses.
                    _client = new UdpClient(new IPEndPoint(foundAddr, 0));
                }
                catch (System.Exception ex)
                {
                    _client = new UdpClient(0);
                }
                // Replies arrive on the same socket that sends, so receiving must be armed on each
                // new client before this thread pauses 100 ms.
                _client.BeginReceive(ReceiveCallback, null);
                Thread.Sleep(100);
            }
        
        }

        /// <summary>
        /// Sends one datagram to port Net.UDPPort at address. Without a client, one is created on
        /// the chosen interface's address, or on any address when no interface is chosen. Listening
        /// starts before the first send. Send failures are only printed, so callers see no error.
        /// </summary>
        public void SendNetData(IPAddress address, ref byte[] sendData, int length)
        {
            if (_client == null)
            {
                if (App.MainViewModel.CurrentNetworkInterface != null)
                {
                    if (IPAddress.TryParse(App.MainViewModel.CurrentNetworkInterface.IpString, out var foundAddr))
                    {
                        _client = new UdpClient(new IPEndPoint(foundAddr, 0));
                    }
                    else
                    {
                        _client = new UdpClient(0);
                    }
                }
                else
                {
                    _client = new UdpClient(0);
                }
                _client.BeginReceive(ReceiveCallback, null); //注意：ServerSocket同时用于接收数据
                Thread.Sleep(100);
            }
            var ipEndPoint=new IPEndPoint(address, Net.UDPPort);
            try
            {
                _client.Send(sendData, length, ipEndPoint);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Login passes isIgnoreConnected as true so it goes out while the device is not yet marked
        /// connected. In network mode, every other send in this class waits for IsConnected.
        /// </summary>
        public void ConnectDevice(string userName,string password)
        {
            DeviceLoginPayload payload = new DeviceLoginPayload(userName,password);
            var packet = new DataPacket(DspControlType.DeviceLoginCmd, payload);
            var bytes = DataConverter.ToBytes(packet);
            SendData(bytes, true);
        }
        
        /// <summary>
        /// Subject to the connection check in network mode, so heartbeats stop while disconnected
        /// or while IsNotSend is set.
        /// </summary>
        public void SendHeartBeat()
        {
            var packet = new DataPacket(DspControlType.HeartBeatSyncCmd);
            var bytes = DataConverter.ToBytes(packet);
            SendData(bytes);
        }

        /// <summary>
        /// Raises the upload event on the caller's thread with UID "0", bypassing the queue and
        /// DataProcessThread.
        /// </summary>
        public void ProcessAudioDataPayload(UploadChannelAudioDataPayload payload)
        {
            OnDeviceUploadChannelAudioDataPayloadCmd?.Invoke(this,new AudioDataEventArgs("0",payload));
        }
        //上传文件
        public void SendFilePayload(TransmissionDataService transmissionDataService,uint size,DspControlType dspControlType)
        {
            // Asks the transfer service for the next chunk, with size as the requested length; a
            // null result sends nothing. The payload carries the total upload size and the chunk's
            // start position.
            byte[] dataArray = transmissionDataService.GetUploadBytes(size);
            if(dataArray != null)
            {
                int dataLength = dataArray.Length;
                FileTransferParamPayload fileTransferParamPayload = new FileTransferParamPayload((uint)transmissionDataService.UploadTotalSize, transmissionDataService.UploadStartPosition, dataArray);
                DataConverter.ToBytes(fileTransferParamPayload);
                SendPayloadCommand(dspControlType, fileTransferParamPayload);
            }
        }

        /// <summary>
        /// Wraps the payload in a DataPacket and sends it with the normal connection check.
        /// </summary>
        public void SendPayloadCommand(DspControlType dspControlType,IPayload payload)
        {
            var packet = new DataPacket(dspControlType, payload);
            var bytes = DataConverter.ToBytes(packet);
            SendData(bytes);
        }
        public void SendQueryCommand(DspControlType dspControlType)
        {
            var packet = new DataPacket(dspControlType);
            var bytes = DataConverter.ToBytes(packet);
            SendData(bytes);
        }
        /// <summary>
        /// Picks the transport from SendInfo at call time. Net mode needs the device IpAddress to
        /// parse, or the bytes are dropped silently. With isIgnoreConnected false, it also needs
        /// IsConnected set and IsNotSend clear. USB mode sends with no connection check, and any
        /// other mode sends nothing.
        /// </summary>
        public void SendData(byte[] bytes, bool isIgnoreConnected=false)
        {
            if (ConnectStatusViewModel.SendInfo.CommunicationDataType == CommunicationDataType.Net)
            {
                var deviceViewModel = ConnectStatusViewModel.DeviceViewModel;

                if (IPAddress.TryParse(deviceViewModel.IpAddress, out var address))
                {
                    if (isIgnoreConnected)
                    {
                        SendNetData(address, ref bytes, bytes.Length);
                    }
                    else
                    {
                        if (deviceViewModel.ConnectStatusViewModel.IsConnected&&!deviceViewModel.ConnectStatusViewModel.IsNotSend)
                        {
                            SendNetData(address, ref bytes, bytes.Length);
                        }
                    }
                }
            }
            else if(ConnectStatusViewModel.SendInfo.CommunicationDataType == CommunicationDataType.USB)
            {
                SendUSBData(bytes, bytes.Length);
            }
        }

        /// <summary>
        /// Called on the sender thread for each queued parameter that is sent;
        /// AudioDataService.Instance builds the packet from it.
        /// </summary>
        public void SendDSPParameters(IDSPParameter parameter)
        {
            var audioDataService = AudioDataService.Instance;

            var packet = audioDataService.DSPParameterToDataPacket(parameter);
            var bytes = DataConverter.ToBytes(packet);
            
            SendData(bytes);
        }
        /// <summary>
        /// The item is counted before it is enqueued, so the sender already sees _batchQueued above
        /// zero when it dequeues this item.
        /// </summary>
        public void ProcessDSPParameter(IDSPParameter parameter)
        {
            if (IsBatch)
                Interlocked.Increment(ref _batchQueued);
            _dspParameterSendQueue.Enqueue(parameter);
        }

        /// <summary>
        /// Decodes one queued packet and raises the event for its command; unlisted commands raise
        /// nothing. The UID becomes uppercase hex with no separators, so bytes 0A 1B give "0A1B".
        /// </summary>
        private void ProcessDataPacket(AudioData audioData)
        {
            // An empty frame or datagram is skipped before parsing.
            if(audioData.Data.Length == 0) { return; }
            //处理数据包
            var packet = AudioDataService.Instance.BytesToDataPacket(audioData.Data);
            var uid = BitConverter.ToString(packet.Header.UID).Replace("-", "");

            DspControlType dspControlType = (DspControlType)packet.Header.OperatingCmd;
            switch (dspControlType)
            {
                case DspControlType.DeviceInfoAnswerCmd:
                    // Device info answers raise the discovery event only when they came over USB;
                    // those from the network raise nothing here.
                    if(audioData.CommunicationDataType == CommunicationDataType.USB)
                    {
                        var deviceInfoPayload = DataConverter.ToStruct<DeviceInfoPayload>(packet.Payload);
                        OnUSBDeviceDiscovered?.Invoke(this, new AudioDataEventArgs(uid, deviceInfoPayload));
                    }
                    break;
                case DspControlType.DeviceLoginAckCmd:
                    var deviceLoginAckPayload = DataConverter.ToStruct<DeviceLoginAckPayload>(packet.Payload);
                    OnDeviceLoginRes?.Invoke(this, new AudioDataEventArgs(uid, deviceLoginAckPayload));
                    break;
                case DspControlType.ModifyDevicePasswordCmd:
                    var passwordModifyParamPayload = DataConverter.ToStruct<PasswordModifyParamPayload>(packet.Payload);
                    OnModifyPasswordRes?.Invoke(this, new AudioDataEventArgs(uid, passwordModifyParamPayload));
                    break;
                case DspControlType.LoginPermissionSettingsCmd:
                    var passwordAuthorityParameterPayload = DataConverter.ToStruct<SecurityParamPayload>(packet.Payload);
                    OnLoginPermissionSettingRes?.Invoke(this, new AudioDataEventArgs(uid, passwordAuthorityParameterPayload));
                    break;
                case DspControlType.SecurityLockQueryCmd:
                    // The query and config replies share one payload layout but raise separate
                    // events.
                    var securityLockQueryCmdRes = DataConverter.ToStruct<ModuleSecurityLockPayload>(packet.Payload);
                    OnSecurityLockQueryCmdRes?.Invoke(this, new AudioDataEventArgs(uid, securityLockQueryCmdRes));
                    break;
                case DspControlType.SecurityLockConfigCmd:
                    var securityLockConfigCmdRes= DataConverter.ToStruct<ModuleSecurityLockPayload>(packet.Payload);
                    OnSecurityLockConfigCmdRes?.Invoke(this, new AudioDataEventArgs(uid, securityLockConfigCmdRes));
                    break;
                case DspControlType.DSPAudioModuleParamCmd:
                    // The payload is a run of fixed-size structs and only whole structs are
                    // counted, so trailing bytes short of one struct are dropped. With a 12-byte
                    // struct and a 40-byte payload, 3 are decoded and 4 bytes are ignored.
                    int dspParamPacketSize = Marshal.SizeOf(typeof(DspParamPacket));
                    int dspParamPacketCount = packet.Payload.Length / dspParamPacketSize;
                    List<DspParamPacket> dspParamPackets = new List<DspParamPacket>();
                    for (int i = 0; i < dspParamPacketCount; i++)
                    {
                        var dspParamPacketBytesArray = new byte[dspParamPacketSize];
                        Array.Copy(packet.Payload, i * dspParamPacketSize, dspParamPacketBytesArray, 0, dspParamPacketSize);
                        var dspParamPacket = DataConverter.ToStruct<DspParamPacket>(dspParamPacketBytesArray);
                        dspParamPackets.Add(dspParamPacket);
                    }
                    OnDSPParameterGetRes?.Invoke(this, new DSPParamEventArgs(uid, dspParamPackets));
                    break;
                case DspControlType.HeartBeatSyncCmd:
                    // Handlers receive null as the payload.
                    OnHeartBeatSyncCmdReq?.Invoke(this, new AudioDataEventArgs(uid, null));
                    break;
                case DspControlType.PresetSceneSetupCmd:
                    // Store replies raise OnPresetStoreRes. OnPresetSceneSetupCmdRes is raised for
                    // PresetSceneFileInfoUploadCmd below.
                    var presetSceneFile0 = DataConverter.ToStruct<StorePresetsSceneParamPayload>(packet.Payload);
                    OnPresetStoreRes?.Invoke(this, new AudioDataEventArgs(uid, presetSceneFile0));
                    break;
                case DspControlType.PresetSceneRecallCmd:
                    var presetSceneFile1 = DataConverter.ToStruct<RecallPresetsSceneParamPayload>(packet.Payload);
                    OnPresetRecallRes?.Invoke(this, new AudioDataEventArgs(uid, presetSceneFile1));
                    break;
                case DspControlType.GPIOConfigQueryCmd:
                    var gpioParameterQueryPayload = DataConverter.ToStruct<GpioConfigParamPayload>(packet.Payload);
                    OnGPIOQueryRes?.Invoke(this, new AudioDataEventArgs(uid, gpioParameterQueryPayload));
                    break;
                case DspControlType.PresetSceneFileClearCmd:
                    var clearPresetSceneFileParameterPayload = DataConverter.ToStruct<ClearPresetsSceneParamPayload>(packet.Payload);
                    OnPresetSceneClearRes?.Invoke(this, new AudioDataEventArgs(uid, clearPresetSceneFileParameterPayload));
                    break;
                case DspControlType.PresetSceneFileNameCmd:
                    var presetSceneFileNameParameterPayload = DataConverter.ToStruct<PresetsSceneFilenameParamPayload>(packet.Payload);
                    OnPresetSceneFileRes?.Invoke(this, new AudioDataEventArgs(uid, presetSceneFileNameParameterPayload));
                    break;
                case DspControlType.PresetSceneFileDescriptionCmd:
                    var presetSceneFileDescriptionParameterPayload = DataConverter.ToStruct<PresetsSceneFileDescriptionParamPayload>(packet.Payload);
                    OnPresetSceneFileDescriptionRes?.Invoke(this, new AudioDataEventArgs(uid, presetSceneFileDescriptionParameterPayload));
                    break;
                case DspControlType.LcdPanelControlQueryCmd:
                    var lcdPanelParameterPayload = DataConverter.ToStruct<LcdControlParamPayload>(packet.Payload);
                    OnLcdPanelControlQueryRes?.Invoke(this, new AudioDataEventArgs(uid, lcdPanelParameterPayload));
                    break;
                case DspControlType.PresetSceneFileInfoUploadCmd:
                    var saveOrLoadPresetSceneFileParameterPayload = DataConverter.ToStruct<UploadPresetsSceneInfoPayload>(packet.Payload);
                    OnPresetSceneSetupCmdRes?.Invoke(this, new AudioDataEventArgs(uid, saveOrLoadPresetSceneFileParameterPayload));
                    break;
                case DspControlType.PresetSceneFileActiveCmd:
                    var selectPresetSceneFilePayload = DataConverter.ToStruct<ActivePresetParamPayload>(packet.Payload);
                    OnActivePresetParamPayloadGet?.Invoke(this, new AudioDataEventArgs(uid, selectPresetSceneFilePayload));
                    break;
                case DspControlType.PresetSceneFilePayloadCmd:
                    AudioDataService.Instance.BytesToDataPacket(audioData.Data);
                    FileTransferParamPayload payload = DataConverter.ToStruct<FileTransferParamPayload>(packet.Payload);
                    // A chunk that arrives while no transfer is in progress starts one: Start is
                    // reported and a buffer of the announced FileSize is prepared.
                    if (PresetFileTransmissionDataService.IsTempBytesEmpty)
                    {
                        OnPresetSceneFilePayloadGetStatusRes?.Invoke(this, new AudioDataEventArgs(uid, DSPParamGetResult.Start));
                        PresetFileTransmissionDataService.InitTempBytes(payload.FileSize);
                    }
                    // The || short-circuits, so a null FileData or buffer is caught before Length
                    // is read; the chunk's end offset is summed as long.
                    bool chunkOutOfRange = payload.FileData == null
                        || PresetFileTransmissionDataService.TempBytes == null
                        || (long)payload.FilePosition + payload.FileData.Length > PresetFileTransmissionDataService.TempBytes.Length;
                    // ReceivedSize counts the bytes of earlier chunks. Overshooting FileSize, or a
                    // chunk outside the buffer, discards the transfer and reports Error on the
                    // file event and End on the status event. With FileSize 1000 and 600 received,
                    // a 400-byte chunk completes the file and a 500-byte chunk is an error.
                    if (chunkOutOfRange || (PresetFileTransmissionDataService.ReceivedSize + payload.FileData.Length) > payload.FileSize)
                    {
                        PresetFileTransmissionDataService.ClearTempBytes();
                        OnFlashPresetSceneFilePayloadGet?.Invoke(this, new AudioDataEventArgs(uid, DSPParamGetResult.Error));
                        OnPresetSceneFilePayloadGetStatusRes?.Invoke(this, new AudioDataEventArgs(uid, DSPParamGetResult.End));
                    }
                    else if (PresetFileTransmissionDataService.ReceivedSize + payload.FileData.Length == payload.FileSize)
                    {
                        // Exactly reaching FileSize stores the last chunk and converts the full
                        // buffer into a FlashPresetSceneFilePayload. The buffer is cleared before
                        // End, so the next chunk starts a new transfer.
                        PresetFileTransmissionDataService.AddTempBytes(payload.FileData, 0, (int)payload.FilePosition, payload.FileData.Length);
                        var flashPresetSceneFilePayload = DataConverter.ToStruct<FlashPresetSceneFilePayload>(PresetFileTransmissionDataService.TempBytes);
                        OnFlashPresetSceneFilePayloadGet?.Invoke(this, new AudioDataEventArgs(uid, flashPresetSceneFilePayload));
                        PresetFileTransmissionDataService.ClearTempBytes();
                        OnPresetSceneFilePayloadGetStatusRes?.Invoke(this, new AudioDataEventArgs(uid, DSPParamGetResult.End));
                    }
                    else
                    {
                        // FilePosition is passed as the target offset, while completion is judged
                        // by the running byte count.
                        PresetFileTransmissionDataService.AddTempBytes(payload.FileData, 0, (int)payload.FilePosition, payload.FileData.Length);
                        OnPresetSceneFilePayloadGetStatusRes?.Invoke(this, new AudioDataEventArgs(uid, DSPParamGetResult.Continue));
                    }
                    break;
                case DspControlType.FirFileDataUploadCmd:
                    // FIR, upgrade and PC-upload acknowledgements share one ack layout, and each
                    // goes to its own event.
                    var firUpLoadPayload = DataConverter.ToStruct<FileTransferAckParamPayload>(packet.Payload);
                    OnUploadFirFileRes?.Invoke(this, new AudioDataEventArgs(uid, firUpLoadPayload));
                    break;
                case DspControlType.UpgradeCmd:
                    var upgradePayload = DataConverter.ToStruct<FileTransferAckParamPayload>(packet.Payload);
                    OnUpgradeRes?.Invoke(this, new AudioDataEventArgs(uid, upgradePayload));
                    break;
                case DspControlType.PcUploadPresetSceneFilePayloadCmd:
                    var pcUploadPayload = DataConverter.ToStruct<FileTransferAckParamPayload>(packet.Payload);
                    OnPcUploadPresetSceneFileRes?.Invoke(this, new AudioDataEventArgs(uid, pcUploadPayload));
                    break;
                case DspControlType.DeviceNetworkConfigCmd:
                // Config and query replies both raise OnDeviceNetworkConfigGet, so handlers get no
                // sign of which request they answer.
                case DspControlType.DeviceNetworkQueryCmd:
                    var systemNetPayload = DataConverter.ToStruct<NetworkSetupParamPayload>(packet.Payload);
                    OnDeviceNetworkConfigGet?.Invoke(this, new AudioDataEventArgs(uid, systemNetPayload));
                    break;
                case DspControlType.DanteNetworkConfigCmd:
                // Dante replies use the same NetworkSetupParamPayload layout as the device network
                // ones but raise their own event.
                case DspControlType.DanteNetworkQueryCmd:
                    var danteNetPayload = DataConverter.ToStruct<NetworkSetupParamPayload>(packet.Payload);
                    OnDanteNetworkConfigGet?.Invoke(this, new AudioDataEventArgs(uid, danteNetPayload));
                    break;
                case DspControlType.InputModuleMeterCmd:
                    // Split like DSPAudioModuleParamCmd: one meter struct per whole struct in the
                    // payload, raised together as one list.
                    int inputModuleMeterPayloadSize = Marshal.SizeOf(typeof(InputModuleMeterSyncParamPayload));
                    int inputModuleMeterPayloadCount = packet.Payload.Length / inputModuleMeterPayloadSize;
                    List<IPayload> inputModuleMeterPayloads = new List<IPayload>();
                    for (int i = 0; i < inputModuleMeterPayloadCount; i++)
                    {
                        var inputModuleMeterPayloadBytesArray = new byte[inputModuleMeterPayloadSize];
                        Array.Copy(packet.Payload, i * inputModuleMeterPayloadSize, inputModuleMeterPayloadBytesArray, 0, inputModuleMeterPayloadSize);
                        var inputModuleMeterPayload = DataConverter.ToStruct<InputModuleMeterSyncParamPayload>(inputModuleMeterPayloadBytesArray);
                        inputModuleMeterPayloads.Add(inputModuleMeterPayload);
                    }
                    OnInputModuleMeterCmdRes?.Invoke(this, new DSPMeterEventArgs(uid, inputModuleMeterPayloads));
                    break;
                case DspControlType.OutputModuleMeterCmd:
                    // Same splitting as the input meters, using the output meter struct size.
                    int outputModuleMeterPayloadSize = Marshal.SizeOf(typeof(OutputModuleMeterSyncParamPayload));
                    int outputModuleMeterPayloadCount = packet.Payload.Length / outputModuleMeterPayloadSize;
                    List<IPayload> outputModuleMeterPayloads = new List<IPayload>();
                    for (int i = 0; i < outputModuleMeterPayloadCount; i++)
                    {
                        var outputModuleMeterPayloadBytesArray = new byte[outputModuleMeterPayloadSize];
                        Array.Copy(packet.Payload, i * outputModuleMeterPayloadSize, outputModuleMeterPayloadBytesArray, 0, outputModuleMeterPayloadSize);
                        var outputModuleMeterPayload = DataConverter.ToStruct<OutputModuleMeterSyncParamPayload>(outputModuleMeterPayloadBytesArray);
                        outputModuleMeterPayloads.Add(outputModuleMeterPayload);
                    }
                    OnOutputModuleMeterCmdRes?.Invoke(this, new DSPMeterEventArgs(uid, outputModuleMeterPayloads));
                    break;
                case DspControlType.PCSetChannelAudioDataPayloadCmd:
                    PCSetChannelAudioDataPayload setChannelAudioDataPayload = DataConverter.ToStruct<PCSetChannelAudioDataPayload>(packet.Payload);
                    OnPCSetChannelAudioDataPayloadCmdRes?.Invoke(this, new AudioDataEventArgs(uid, setChannelAudioDataPayload));
                    break;
                case DspControlType.DeviceUploadChannelAudioDataPayloadCmd:
                    // Raises the same event as ProcessAudioDataPayload, but with the packet's UID
                    // instead of "0".
                    var uploadChannelAudioDataPayload = DataConverter.ToStruct<UploadChannelAudioDataPayload>(packet.Payload);
                    OnDeviceUploadChannelAudioDataPayloadCmd?.Invoke(this, new AudioDataEventArgs(uid, uploadChannelAudioDataPayload));
                    break;
            }
        }
    }
}
