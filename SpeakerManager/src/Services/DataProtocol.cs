/*
 * Defines the binary packet bodies exchanged with a DSP speaker device and converts them to and
 * from byte arrays. Structs that implement IStruct have their own FromBytes and ToBytes. FromBytes
 * reads at a shared ref position cursor and moves it past what it consumed; ToBytes builds a fresh
 * array. The other structs rely on sequential Pack = 1 layout with fixed-size marshalled arrays.
 * The preset scene file contains the others: a FileHeadInfo whose counts decide how many channel
 * labels, linking-table rows and DSPPayload records follow. Multi-byte numbers go through
 * BitConverter, so they use the host byte order.
 */
using SpeakerManager.ViewModels;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Text;


namespace SpeakerManager.Services { 
    public class DataProtocol {
        public void SendData(CommunicationDataType communicationDataType) {
            switch (communicationDataType) {
                case CommunicationDataType.PowerControl: {
                        break;
                    }
            }
        }


        /// <summary>
        /// Packed header of a preset scene file, 1 + 4 + 16 + 20 + 8 + 16 + 16 + 4×2 = 89 bytes
        /// with Pack = 1. This is the value Marshal.SizeOf returns when PresetSceneFilePayload
        /// reads and writes it. ReserveSize counts extra bytes that follow the header, and the
        /// channel and algorithm counts decide how much of the file comes after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FileHeadInfo {
            public byte SceneID;    //场景ID
            public uint FileSize;   //文件大小
            // 文件类型
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] FileType;
            //适用器件型号
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] ProductType;

            //针对产品的后缀类型
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] ProductModelSuffix;
            //针对文件产生的硬件版本适配
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] DeviceVersion;
            //针对文件产生的软件版本适配
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] PcVersion;
            public ushort AlgoNum;  //DSP算法数量
            public ushort InputChannelNum; //输入通道数量
            public ushort OutputChannelNum;//输出通道数量
            public ushort ReserveSize;  //预留字段

            //预设场景备份文件头部
            public FileHeadInfo(FileType fileType, DeviceType deviceType) {
                // Counts and sizes start at zero; PresetSceneFilePayload.ToBytes later overwrites
                // FileSize with the total length it computes.
                FileSize = 0;
                AlgoNum = InputChannelNum = OutputChannelNum = ReserveSize = 0;
                SceneID = 0;
                // A type missing from either dictionary throws KeyNotFoundException before any
                // array is built.
                string fileTypeString = DataProvider.FileTypeDictionary[fileType];

                // The encoded bytes are copied into a zero-filled 16-byte array, so a shorter name
                // is zero padded. A name that encodes to more than 16 bytes makes Array.Copy
                // throw. Encoding.Default depends on the runtime, so the byte count of non-ASCII
                // text can vary.
                var temp = Encoding.Default.GetBytes(fileTypeString);
                FileType = new byte[16];
                Array.Copy(temp, 0, FileType, 0, temp.Length);
                string deviceTypeString = DataProvider.DeviceTypeDictionary[deviceType];
                // Same rule for the device type string with a 20-byte limit.
                ProductType = new byte[20];
                temp = Encoding.Default.GetBytes(deviceTypeString);
                Array.Copy(temp, 0, ProductType, 0, temp.Length);
                // The suffix and both version fields are left all zero by this constructor.
                ProductModelSuffix = new byte[8];
                DeviceVersion = new byte[16];
                PcVersion = new byte[16];
            }
        }

        /// <summary>
        /// Describes where a DSP parameter belongs in the UI: its parameter kind, channel index,
        /// channel view type and view name. It holds a string and has no layout attribute, and
        /// DSPPayload never writes it into the bytes.
        /// </summary>
        public struct DSPPayloadHead {
            public DspParamType DspParamType { get; set; }
            public int ChnIndex;  //当前通道号
            public ChannelViewModelType ChannelViewModelType;   //当前通道类型
            public string DSPViewString;    //当前DSP算法视图名称

            public DSPPayloadHead(DspParamType dspParamType, int chnIndex, ChannelViewModelType channelViewModelType, string viewString) {
                ChnIndex = chnIndex;
                ChannelViewModelType = channelViewModelType;
                DSPViewString = viewString;
                DspParamType = dspParamType;
            }

        }


      

        /// <summary>
        /// One algorithm record inside a preset file: a 2-byte algorithm index, a 2-byte payload
        /// length, then that many bytes of parameter data. A record with AlgorithmPayloadSize 10
        /// spans 14 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DSPPayload : IStruct {
            /// <summary>
            /// Not part of the record bytes; FromBytes derives it from AlgorithmTypeIndex, and
            /// ToBytes leaves it out.
            /// </summary>
            public DSPPayloadHead DSPPayloadHead;
            public UInt16 AlgorithmTypeIndex;  //算法索引号
            public UInt16 AlgorithmPayloadSize; //算法参数大小
            public IPayload Payload;   //算法参数包体


            /// <summary>
            /// Reads the 4-byte prefix and the raw parameter bytes first, moving position past the
            /// whole record, and only then decides how to interpret those bytes. The length field
            /// bounds the copy, so a length that runs past the end of data makes Array.Copy throw
            /// after position has already moved past the prefix.
            /// </summary>
            public void FromBytes(byte[] data, ref int position) {
                //AlgorithmTypeIndex
                byte[] temp = new byte[2];
                Array.Copy(data, position, temp, 0, 2);
                AlgorithmTypeIndex = BitConverter.ToUInt16(temp);
                position += 2;
                //AlgorithmPayloadSize
                temp = new byte[2];
                Array.Copy(data, position, temp, 0, 2);
                AlgorithmPayloadSize = BitConverter.ToUInt16(temp);
                position += 2;
                //Payload
                temp = new byte[AlgorithmPayloadSize];
                Array.Copy(data, position, temp, 0, AlgorithmPayloadSize);
                position += (int)AlgorithmPayloadSize;


                // The algorithm index alone decides the parameter kind. Its DspParamType then
                // picks a type name from ViewPayloadDictionary.
                DSPPayloadHead = AudioDataService.Instance.ParseAlgorithmTypeIndex(AlgorithmTypeIndex);

                // The type name is joined to this struct's namespace and resolved by reflection. A
                // DspParamType missing from the dictionary throws KeyNotFoundException, and a name
                // that does not resolve makes Type.GetType return null.
                Type payloadType = Type.GetType(this.GetType().Namespace.ToString() + "." + DataProvider.ViewPayloadDictionary[DSPPayloadHead.DspParamType]);
                Payload = (IPayload)DataConverter.ToStruct(temp, payloadType);

            }

            /// <summary>
            /// Writes the index and the length, then the bytes from Payload.DataToBytes. The length
            /// field is written as stored rather than recomputed. It must therefore equal the
            /// payload's byte count, or FromBytes will misplace every record that follows.
            /// </summary>
            public byte[] ToBytes() {
                byte[] payload = Payload.DataToBytes();
                int size = payload.Length + 4;
                byte[] data = new byte[size];
                Array.Copy(BitConverter.GetBytes(AlgorithmTypeIndex), 0, data, 0, 2);
                Array.Copy(BitConverter.GetBytes(AlgorithmPayloadSize), 0, data, 2, 2);
                Array.Copy(payload, 0, data, 4, payload.Length);
                return data;
            }
        }

      

        /// <summary>
        /// Frames a preset file with a leading scene number and a trailing 4-byte checksum. IsSend
        /// decides which of the two shapes ToBytes produces.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FlashPresetSceneFilePayload : IPayload, IStruct {
            public byte SceneID;
            public PresetSceneFilePayload PresetSceneFilePayload;
            public UInt32 Checksum; 

            public bool IsSend; //判断是"接收到设备数据" 还是 "发送给设备的数据"
            /// <summary>
            /// Chaining to the parameterless constructor zeroes every other field before IsSend is
            /// set.
            /// </summary>
            public FlashPresetSceneFilePayload(bool isSend) : this() {
                IsSend = isSend;
            }
            public FlashPresetSceneFilePayload(bool isSend,PresetSceneFilePayload presetSceneFilePayload) {
                IsSend = isSend;
                PresetSceneFilePayload = presetSceneFilePayload;
            }

            /// <summary>
            /// The scene ID is taken from the first byte of the array, whatever position is. The
            /// file is then read from position, and the checksum from where that read leaves the
            /// cursor.
            /// </summary>
            public void FromBytes(byte[] data, ref int position) {
                SceneID = data[0];
                PresetSceneFilePayload = DataConverter.ToStruct<PresetSceneFilePayload>(data,ref position);
                Checksum = BitConverter.ToUInt32(data, position);
                position += 4;
            }

            /// <summary>
            /// With IsSend true the body is one byte, the scene ID. Otherwise it is scene ID,
            /// serialized file and checksum, so a 453-byte file becomes 1 + 453 + 4 = 458 bytes.
            /// The checksum is copied as stored; this method does not compute it.
            /// </summary>
            public byte[] ToBytes() {
                if (IsSend) {
                    //发送系数到设备:SceneId
                    byte[] data = new byte[1];
                    data[0] = SceneID;
                    return data;

                } else {
                    byte[] temp = DataConverter.ToBytes(PresetSceneFilePayload);
                    byte[] data = new byte[temp.Length + 1+ 4];
                    data[0] = SceneID;
                    Array.Copy(temp, 0, data, 1, temp.Length);
                    Array.Copy(BitConverter.GetBytes(Checksum), 0, data, temp.Length + 1, 4);
                    return data;
                }
            }
        }


        /// <summary>
        /// Fixed 19-byte channel label: a type byte, a channel number byte and a 17-byte label.
        /// Marshal.SizeOf on this type also gives 19, and PresetSceneFilePayload.ToBytes relies on
        /// that when sizing its buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DspChannelLabelParamPayload : IPayload, IStruct {
            public byte ChannelType;
            public byte ChannelNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public byte[] Label;

            /// <summary>
            /// Label must be allocated before FromBytes copies into it, so instances to be parsed
            /// are created with new() rather than default.
            /// </summary>
            public DspChannelLabelParamPayload() {
                ChannelType = 0;
                ChannelNumber = 0;
                Label = new byte[17];
            }
            public DspChannelLabelParamPayload(byte channelType, byte channelNumber) {
                ChannelType = channelType;
                ChannelNumber = channelNumber;
                Label = new byte[17];
            }

            /// <summary>
            /// Copies Label.Length bytes, so the read width follows the array this instance holds.
            /// That is 17 when either constructor built it.
            /// </summary>
            public void FromBytes(byte[] data, ref int position) {
                ChannelType = data[position];
                position++;
                ChannelNumber = data[position];
                position++;
                Array.Copy(data, position, Label, 0, Label.Length);
                position += Label.Length;

            }

            /// <summary>
            /// Output is always 19 bytes. A 17-byte Label fills positions 2 to 18 exactly; a longer
            /// one makes Array.Copy throw.
            /// </summary>
            public byte[] ToBytes() {
                byte[] data = new byte[19];
                data[0] = ChannelType;  //ChannelType
                data[1] = ChannelNumber;  //ChannelNumber
                Array.Copy(Label, 0, data, 2, Label.Length);    //Label
                return data;
            }
        }

        /// <summary>
        /// Request body for changing a password: type, state, a 16-byte zero-padded user name, then
        /// old and new passwords of 6 bytes each, 30 bytes in all.
        /// </summary>
        public struct PasswordModifyParamPayload : IPayload{
            //密码类型//密码设置//USER 或者 ADMIN
            public byte PasswordType;          //0-User、 1:Admin
            
            //修改密码//启用密码保护或禁用保护
            public byte PasswordState;          //0:［Normal］,password off or user ,1:［Set］,enable and USER or Admin is locked

            //用户名        //修改User密码时，直接为user
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Username;         //当修改Admin密码时，跟随DSP，对应'A'   User:"user"

            //密码信息//当旧密码为空时，则新密码必须设置
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] OldPassword;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] NewPassword;

            /// <summary>
            /// Sets the user name to the ASCII bytes of "user" followed by zeros, matching the
            /// default PasswordType 0.
            /// </summary>
            public PasswordModifyParamPayload() {
                PasswordState = 0;
                PasswordType = 0;
                Username = new byte[16];
                byte[] temp = Encoding.ASCII.GetBytes("user");
                Array.Copy(temp, Username, temp.Length);
                OldPassword = new byte[6];
                NewPassword = new byte[6];
            }
        }


        /// <summary>
        /// Password protection settings: type, state, whether other logins are allowed, and a
        /// 6-byte password, 9 bytes in all.
        /// </summary>
        public struct SecurityParamPayload : IPayload {
            //密码类型//密码设置
            public byte PasswordType;          //0-User、 1:Admin

            //功能
            public byte PasswordState;      //0:［Normal］,password off or user ,1:［Set］,enable and USER or Admin is locked

            //外部登陆
            public byte AllowOtherLogin;        //0:Forbid, 1:Allow

            //密码信息
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] Password;

            public SecurityParamPayload() {
                PasswordState = 0;
                AllowOtherLogin = 0;
                Password = new byte[6];
                PasswordType = 0;
            }

        }

        /// <summary>
        /// In-memory form of a preset scene file. Its byte form is, in order: the 89-byte header,
        /// ReserveSize bytes, one 19-byte label per input and per output channel, the input and
        /// output linking tables, a 64-byte name, a 128-byte description, AlgoNum DSPPayload
        /// records and a 4-byte checksum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PresetSceneFilePayload : IStruct {
            public FileHeadInfo FileHead;

            //通道标签
            public List<DspChannelLabelParamPayload> InputLabels;
            public List<DspChannelLabelParamPayload> OutputLabels;

            //链接组
            public byte[][] InputLinkingGroupTable;
            public byte[][] OutputLinkingGroupTable;

            //Preset名字
            public byte[] Filename; //预设名字

            public byte[] FileDescription;

            //算法数据
            public List<DSPPayload> Payloads;

            public UInt32 Checksum;

            /// <summary>
            /// Leaves the lists and tables null, so ToBytes needs them filled first, for example by
            /// FromBytes.
            /// </summary>
            public PresetSceneFilePayload() {
                FileHead = new FileHeadInfo();
                InputLabels = null;
                OutputLabels = null;
                InputLinkingGroupTable = null;
                OutputLinkingGroupTable = null;
                Payloads = null;
                Checksum = 0;
                Filename = new byte[64];
                FileDescription = new byte[128];
            }

            //接受前置 ------ byte[] -> PresetPayload/FileheadInfo
            public void FromBytes(byte[] data, ref int position) {
                //获取文件头信息
                int fileHeadInfoSize = Marshal.SizeOf(typeof(FileHeadInfo));
                // The header is copied out at its marshalled size and converted on its own. Its
                // counts then drive every read that follows.
                byte[] bytes = new byte[fileHeadInfoSize];
                Array.Copy(data, position, bytes, 0, fileHeadInfoSize);
                position += fileHeadInfoSize;
                FileHead = DataConverter.ToStruct<FileHeadInfo>(bytes);
               
                // The reserved bytes are skipped, not kept; ToBytes writes zeros in their place.
                position += FileHead.ReserveSize;

                //InputLabel标签
                InputLabels = new List<DspChannelLabelParamPayload>();
                // Each label consumes 19 bytes, so 4 input channels move position by 76.
                for (int i = 0; i < FileHead.InputChannelNum; i++) {
                    DspChannelLabelParamPayload dspChannelLabelParamPayload = new DspChannelLabelParamPayload();
                    dspChannelLabelParamPayload.FromBytes(data, ref position);
                    InputLabels.Add(dspChannelLabelParamPayload);
                }

                //OutputLabel标签
                OutputLabels = new List<DspChannelLabelParamPayload>();
                for (int i = 0; i < FileHead.OutputChannelNum; i++) {
                    DspChannelLabelParamPayload dspChannelLabelParamPayload = new DspChannelLabelParamPayload();
                    dspChannelLabelParamPayload.FromBytes(data, ref position);
                    OutputLabels.Add(dspChannelLabelParamPayload);
                }

                //输入链接组
                InputLinkingGroupTable = new byte[FileHead.InputChannelNum / 2][];
                // The table has InputChannelNum / 2 rows of InputChannelNum bytes each: 8 inputs
                // give 4 rows of 8, or 32 bytes. Integer division means a single input channel
                // yields no rows.
                for (int i = 0; i < InputLinkingGroupTable.Length; i++) {
                    InputLinkingGroupTable[i] = new byte[FileHead.InputChannelNum];
                    Array.Copy(data, position, InputLinkingGroupTable[i], 0,FileHead.InputChannelNum);
                    position += FileHead.InputChannelNum;
                }

                //输出链接组
                OutputLinkingGroupTable = new byte[FileHead.OutputChannelNum / 2][];
                // Same shape for outputs: OutputChannelNum / 2 rows, each OutputChannelNum bytes
                // long.
                for (int i = 0; i < OutputLinkingGroupTable.Length; i++) {
                    OutputLinkingGroupTable[i] = new byte[FileHead.OutputChannelNum];
                    Array.Copy(data, position, OutputLinkingGroupTable[i], 0, FileHead.OutputChannelNum);
                    position += FileHead.OutputChannelNum;
                }

                //Preset名字
                Filename = new byte[64];
                // The name and description are fixed-width fields read at full width whatever text
                // they hold.
                Array.Copy(data, position, Filename, 0, Filename.Length);
                position += Filename.Length;
                FileDescription = new byte[128];
                Array.Copy(data, position, FileDescription, 0, FileDescription.Length);
                position += FileDescription.Length;

                //算法数据
                Payloads = new List<DSPPayload>();
                // Each DSPPayload reads its own length-prefixed record, so records may differ in
                // size and must be read strictly in order.
                for (int i = 0; i < FileHead.AlgoNum; i++) { 
                    DSPPayload payload = new DSPPayload();
                    payload.FromBytes(data, ref position);
                    Payloads.Add(payload);
                }

                //CheckSum
                Checksum = BitConverter.ToUInt32(data, position);
            }


            //发送前置 ------ PresetPayload/FileheadInfo ---> byte[]
            public byte[] ToBytes() {
                //计算文件长度===========================================
                int size = Marshal.SizeOf(typeof(FileHeadInfo)) + 4 + 64 + 128;

                //ReserveSize
                size += FileHead.ReserveSize;

                //通道标签大小
                int sizeInput = FileHead.InputChannelNum * Marshal.SizeOf(typeof(DspChannelLabelParamPayload));
                // Label space is counted from the header's channel counts at 19 bytes per label.
                int sizeOutput = FileHead.OutputChannelNum * Marshal.SizeOf(typeof(DspChannelLabelParamPayload));

                // The writing loops below follow the list counts, so InputLabels.Count and
                // OutputLabels.Count must equal the header counts for the buffer to fill exactly.
                // Worked size for 4 inputs, 4 outputs, no reserve and no algorithms: 89 + 4 + 64 +
                // 128 = 285 fixed bytes, plus 76 + 76 for labels and 8 + 8 for linking tables,
                // gives 453 bytes.
                size += sizeInput;
                size += sizeOutput;

                //输入链接组大小
                size += FileHead.InputChannelNum * FileHead.InputChannelNum / 2;

                //输出链接组大小
                size += FileHead.OutputChannelNum * FileHead.OutputChannelNum / 2;

                // Each record is serialized once here to learn its length. The copies are kept for
                // writing, so ToBytes runs once per record.
                int payloadNums = Payloads.Count;
                byte[][] payloads = new byte[payloadNums][];
                for (int i = 0; i < payloadNums; i++) {
                    byte[] temp = Payloads[i].ToBytes();
                    payloads[i] = new byte[temp.Length];
                    Array.Copy(temp, payloads[i], temp.Length);
                    size += temp.Length;
                }

               
                //开始计算output byte[]============================================
                byte[] data = new byte[size];
                int pos = 0;

                //文件头信息写入到byte[]
                FileHead.FileSize = (uint)size;
                // FileSize is set to the full length before the header is marshalled, so the
                // written header reports the final size, including itself and the checksum. This
                // instance's FileHead keeps that value afterwards.
                byte[] fileHeadInfo = DataConverter.ToBytes(FileHead);
                Array.Copy(fileHeadInfo, 0, data, pos, fileHeadInfo.Length);
                pos+= fileHeadInfo.Length;

                //预留字段填充
                byte[] temp0x00 = new byte[FileHead.ReserveSize];
                // A new array is all zeros, so the reserved area is always written as zeros,
                // whatever FromBytes skipped.
                Array.Copy(temp0x00, 0, data, pos, temp0x00.Length);
                pos += FileHead.ReserveSize;

                //输入通道标签 
                for (int i = 0; i < InputLabels.Count; i++) {
                    byte[] temp = InputLabels[i].ToBytes();
                    Array.Copy(temp, 0, data, pos, temp.Length);
                    pos += temp.Length;
                }

                //输出通道标签
                for (int i = 0; i < OutputLabels.Count; i++) {
                    byte[] temp = OutputLabels[i].ToBytes();
                    Array.Copy(temp, 0, data, pos, temp.Length);
                    pos += temp.Length;
                }

                //输入通道链接组
                for (int i = 0; i < InputLinkingGroupTable.Length; i++) {
                    // Rows are written back to back in table order, the same order FromBytes reads
                    // them.
                    Array.Copy(InputLinkingGroupTable[i], 0, data, pos, InputLinkingGroupTable[i].Length);
                    pos += InputLinkingGroupTable[i].Length;
                }

                //输出通道链接组
                for (int i = 0; i < OutputLinkingGroupTable.Length; i++) {
                    Array.Copy(OutputLinkingGroupTable[i], 0, data, pos, OutputLinkingGroupTable[i].Length);                    pos += OutputLinkingGroupTable[i].Length;
                }

                //Preset名字
                Array.Copy(Filename, 0, data, pos, Filename.Length);
                pos += Filename.Length;
                Array.Copy(FileDescription, 0, data, pos, FileDescription.Length);
                pos += FileDescription.Length;

                //算法数据
                for (int i = 0; i < payloadNums; i++) {
                    // Records go out in list order, each as index, length and parameter bytes.
                    Array.Copy(payloads[i], 0, data, pos, payloads[i].Length);
                    pos += payloads[i].Length;
                }

                //CheckSum
                Array.Copy(BitConverter.GetBytes(Checksum), 0, data, pos, 4);
                pos += 4;

                // When every list matched its header count, pos equals size here.
                return data;

            }
        }

     

        /// <summary>
        /// Request to store a scene: scene ID, three use flags, a 64-byte name and a 128-byte
        /// description, 196 bytes packed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StorePresetsSceneParamPayload : IPayload {
            public byte SceneID;
            public byte IsInputUse;     //输入是否使用(0x00: 不使用; 0x01使用)
            public byte IsMixerUse;     //混音器是否使用(0x00: 不使用; 0x01使用)
            public byte IsOutputUse;    //输出是否使用(0x00: 不使用; 0x01使用)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Filename; //预设名字
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] FileDescription;

            public StorePresetsSceneParamPayload() {
                SceneID = 0;
                IsInputUse= 0;
                IsMixerUse= 0;
                IsOutputUse = 0;
                Filename = new byte[64];
                FileDescription = new byte[128];
            }
        }

        /// <summary>
        /// Scene ID followed by a 64-byte name, 65 bytes packed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PresetsSceneFilenameParamPayload : IPayload {
            public byte SceneID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Filename;

            public PresetsSceneFilenameParamPayload() {
                SceneID = 0;
                Filename = new byte[64];
            }

            
        }

        /// <summary>
        /// One chunk of a file transfer: total file size, offset of this chunk, data length and the
        /// data. A 256-byte chunk serializes to 4 + 4 + 2 + 256 = 266 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FileTransferParamPayload : IStruct, IPayload {
            public uint FileSize; //文件总大小
            public uint FilePosition; //当前包文件首个字节偏移量
            public UInt16 ValidDataLen; //有效数据负荷字节
            public byte[] FileData; //[有效数据负荷字节] 有效数据

            //接收时候解析数据
            public void FromBytes(byte[] data, ref int position) {
                //File size
                byte[] temp = new byte[4];
                // The 4-byte scratch array is reused for both 32-bit fields, since each is
                // converted before the next copy overwrites it.
                Array.Copy(data, position, temp, 0, 4);
                position += temp.Length;
                FileSize = BitConverter.ToUInt32(temp, 0);
                //FilePosition
                Array.Copy(data, position, temp, 0, 4);
                position += temp.Length;
                FilePosition = BitConverter.ToUInt32(temp, 0);
                //ValidDataLen
                byte[] size = new byte[2];
                Array.Copy(data, position, size, 0, 2);
                position += size.Length;
                ValidDataLen = BitConverter.ToUInt16(size, 0);
                //FileData
                FileData = new byte[ValidDataLen];
                Array.Copy(data, position, FileData, 0, FileData.Length);
                position += FileData.Length;
            }

            /// <summary>
            /// ValidDataLen is taken from the array length, so a chunk must be at most 65535 bytes
            /// to fit the 16-bit field.
            /// </summary>
            public FileTransferParamPayload(uint fileSize,uint filePosition , byte[] data) { 
                FileSize = fileSize;
                FilePosition = filePosition;
                FileData = data;
                ValidDataLen = (ushort)FileData.Length;
            }

            /// <summary>
            /// The buffer is sized from ValidDataLen but filled from FileData, so the two must
            /// agree, as the constructor and FromBytes keep them.
            /// </summary>
            public byte[] ToBytes() {
                int size = 4 + 4 + 2 + ValidDataLen;
                byte[] data = new byte[size];
                int position = 0;

                //FileSize
                Array.Copy(BitConverter.GetBytes(FileSize), 0, data,position, 4);
                position += 4;

                //FilePosition
                Array.Copy(BitConverter.GetBytes(FilePosition), 0, data, position, 4);
                position += 4;
                
                //ValidDataLen
                Array.Copy(BitConverter.GetBytes(ValidDataLen), 0, data, position, sizeof(UInt16));
                position += sizeof(UInt16);
                
                //FileData
                Array.Copy(FileData, 0, data, position, FileData.Length);
                position += FileData.Length;

                return data;
            }
        }

        /// <summary>
        /// Lock flags for ten input modules plus 4 reserved bytes, 14 bytes packed per input
        /// channel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct InputChannelModuleLockParamPayload : IPayload{
            public byte LockInputSource;
            public byte LockInputMute;
            public byte LockInputExpander;
            public byte LockInputGain;
            public byte LockInputPolarity;
            public byte LockInputDelay;
            public byte LockInputGeq;
            public byte LockInputPeq;
            public byte LockInputDeq;
            public byte LockInputCompressor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Reserve;

            public InputChannelModuleLockParamPayload() {
                LockInputSource = 0;
                LockInputMute = 0;
                LockInputExpander = 0;
                LockInputGain = 0;
                LockInputPolarity = 0;
                LockInputDelay = 0;
                LockInputGeq = 0;
                LockInputPeq = 0;
                LockInputDeq = 0;
                LockInputCompressor = 0;
                Reserve = new byte[4];
            }

        }

        /// <summary>
        /// Lock flags for nine output modules plus 4 reserved bytes, 13 bytes packed per output
        /// channel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct OutputChannelModuleLockParamPayload: IPayload {
            public byte LockOutputDelay;
            public byte LockOutputXOver;
            public byte LockOutputFir;
            public byte LockOutputPeq;
            public byte LockOutputGain;
            public byte LockOutputPolarity;
            public byte LockOutputLimiter;
            public byte LockOutputMute;
            public byte LockOutputSource;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Reserve;


            public OutputChannelModuleLockParamPayload() {
                LockOutputDelay = 0;
                LockOutputXOver = 0;
                LockOutputFir = 0;
                LockOutputPeq = 0;
                LockOutputGain = 0;
                LockOutputPolarity = 0;
                LockOutputLimiter = 0;
                LockOutputMute = 0;
                LockOutputSource = 0;
                Reserve = new byte[4];
            }

        }

        /// <summary>
        /// Lock state for all channels. Its bytes are: input count, output count, one 14-byte block
        /// per input, one 13-byte block per output, a network lock byte and 4 reserved bytes. With
        /// 2 inputs and 2 outputs that is 2 + 28 + 26 + 1 + 4 = 61 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ModuleSecurityLockPayload : IPayload, IStruct {
            public byte InputChannelNum;
            public byte OutputChannelNum;
            public InputChannelModuleLockParamPayload[] InputLock;
            public OutputChannelModuleLockParamPayload[] OutputLock;
            public byte DeviceNetworkLock;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Reserve;

            /// <summary>
            /// The arrays are sized from the counts, keeping the array lengths equal to the count
            /// fields that ToBytes uses for sizing.
            /// </summary>
            public ModuleSecurityLockPayload(byte inputChannelNum, byte outputChannelNum) {
                DeviceNetworkLock = 0;
                InputChannelNum = inputChannelNum;
                OutputChannelNum = outputChannelNum;
                Reserve= new byte[4];
                InputLock = new InputChannelModuleLockParamPayload[inputChannelNum];
                OutputLock = new OutputChannelModuleLockParamPayload[outputChannelNum];
            }

            /// <summary>
            /// The two count bytes read first decide how many lock blocks follow. The 4 reserved
            /// bytes at the end are skipped, and Reserve is left zeroed.
            /// </summary>
            public void FromBytes(byte[] data, ref int position) {
                InputChannelNum = data[position];
                position++;
                OutputChannelNum = data[position];
                position++;
                InputLock = new InputChannelModuleLockParamPayload[InputChannelNum];
                for (int i = 0; i < InputLock.Length; i++) {
                    InputChannelModuleLockParamPayload temp = DataConverter.ToStruct<InputChannelModuleLockParamPayload>(data, ref position);
                    InputLock[i] = temp;
                }

                OutputLock = new OutputChannelModuleLockParamPayload[OutputChannelNum];
                for (int i = 0; i < OutputLock.Length; i++) {
                    OutputChannelModuleLockParamPayload temp = DataConverter.ToStruct<OutputChannelModuleLockParamPayload>(data, ref position);
                    OutputLock[i] = temp;

                }
                DeviceNetworkLock = data[position];
                position++;
                Reserve = new byte[4];
                position+= 4;
            }

            /// <summary>
            /// The buffer includes room for the trailing 4 reserved bytes, which stay zero because
            /// nothing writes them.
            /// </summary>
            public byte[] ToBytes() {
                int pos = 0;
                int sizeInput = Marshal.SizeOf(typeof(InputChannelModuleLockParamPayload)) * InputChannelNum;
                int sizeOutput = Marshal.SizeOf(typeof(OutputChannelModuleLockParamPayload)) * OutputChannelNum;
                byte[] data = new byte[2 + 4 + sizeInput + sizeOutput + 1];
                data[0] = InputChannelNum;
                data[1] = OutputChannelNum;
                pos += 2;
                for (int i = 0; i < InputLock.Length; i++) {
                    byte[] temp = DataConverter.ToBytes(InputLock[i]);
                    Array.Copy(temp, 0, data, pos, temp.Length);
                    pos += temp.Length;
                }
                for (int i = 0; i < OutputLock.Length; i++) {
                    byte[] temp = DataConverter.ToBytes(OutputLock[i]);
                    Array.Copy(temp, 0, data, pos, temp.Length);
                    pos += temp.Length;
                }
                // The network lock byte sits right after the last output block, at 2 + sizeInput +
                // sizeOutput.
                data[2 + sizeInput + sizeOutput] = DeviceNetworkLock;
                return data;
            }
        }

        /// <summary>
        /// Fixed 32-byte device name field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NetworkDeviceNamePayload : IPayload
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] DeviceName;

            public NetworkDeviceNamePayload() {
                DeviceName = new byte[32];
            }
        }

        /// <summary>
        /// Two 8-entry tables, a function byte and a preset index byte per GPIO slot, 16 bytes
        /// packed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GpioConfigParamPayload: IPayload {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] GpioFunction;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] GpioPresetIndex;

            public GpioConfigParamPayload() {
                GpioFunction = new byte[8];
                GpioPresetIndex = new byte[8];
            }
        }

        /// <summary>
        /// Scene ID followed by a 128-byte description, 129 bytes packed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PresetsSceneFileDescriptionParamPayload : IPayload {
            public byte SceneID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] FileDescription;

            public PresetsSceneFileDescriptionParamPayload() {
                SceneID = 0;
                FileDescription = new byte[128];
            }
        }


        /// <summary>
        /// Scene information as sent back by the device. Here the name and description are
        /// length-prefixed: scene ID, three use flags, name length, name bytes, description length,
        /// description bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PresetsSceneFileInfoParamPayload : IPayload, IStruct {
            public byte SceneID;

            public byte IsInputUse;     //输入是否使用(0x00: 不使用; 0x01使用)
            public byte IsMixerUse;     //混音器是否使用(0x00: 不使用; 0x01使用)
            public byte IsOutputUse;    //输出是否使用(0x00: 不使用; 0x01使用)

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Filename; //预设名字

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] FileDescription;

            public PresetsSceneFileInfoParamPayload() {
                SceneID = 0;
                IsInputUse = 0;
                IsMixerUse = 0;
                IsOutputUse = 0;
                Filename = new byte[64];
                FileDescription = new byte[128];
            }

            /// <summary>
            /// With a name length of 5 at position + 4, the name fills position + 5 to + 9. The
            /// description length is then at position + 10, and the description starts at position
            /// + 11. Lengths above 64 or 128 overflow the fixed buffers and throw. Filename and
            /// FileDescription must already be allocated, as the parameterless constructor does.
            /// </summary>
            public void FromBytes(byte[] data, ref int position) {
                SceneID = data[position];
                IsInputUse = data[position + 1];
                IsMixerUse = data[position + 2];
                IsOutputUse = data[position + 3];
                Byte filenameLen = data[position + 4];
                Byte fileDesLen = data[position + 5 + filenameLen];
                //filename
                Array.Copy(data, position + 5, Filename, 0, filenameLen);
                //filenamedescription
                Array.Copy(data, position + 6 + filenameLen, FileDescription, 0, fileDesLen);
                position+= data.Length;

            }

            /// <summary>
            /// Returns an empty array, so this struct yields no body when serialized.
            /// </summary>
            public byte[] ToBytes() {
                return new byte[0];
            }
        }

        /// <summary>
        /// Scene upload exchange. The outgoing form is only the scene ID; the incoming form is
        /// scene ID, a 16-bit value and the remaining bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UploadPresetsSceneInfoPayload : IPayload ,IStruct
        {
            public byte SceneID;
            public UInt16 SceneParam;
            public byte[] Bytes;

            /// <summary>
            /// Reads from the start of data and does not use or move position. Everything after the
            /// 3-byte prefix becomes Bytes, so a 10-byte message leaves 7; an array shorter than 3
            /// bytes throws.
            /// </summary>
            public void FromBytes(byte[] data, ref int position) {
                SceneID = data[0];
                byte[] temp = new byte[2];
                Array.Copy(data, 1, temp, 0, 2);
                SceneParam = BitConverter.ToUInt16(temp);
                int size = data.Length;
                Bytes = new byte[size-3];
                Array.Copy(data, 3, Bytes, 0, Bytes.Length);

            }

            public byte[] ToBytes()
            {
                return new byte[1] {SceneID};
            }
        }


        /// <summary>
        /// A 50-byte active preset table, then the selected preset number and its modification
        /// record, 52 bytes packed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ActivePresetParamPayload : IPayload {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
            public byte[] ActivePreset;
            public byte SelectPresetId;
            public byte SelectPresetModifyRecord;
            public ActivePresetParamPayload() {
                SelectPresetId = 0;
                SelectPresetModifyRecord = 0;
                ActivePreset = new byte[50];
            }
        }

        /// <summary>
        /// Scene ID, a command byte and a 16-byte scene list, 18 bytes packed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PresetsSceneParamPayload : IPayload {
            public byte SceneID;
            public byte cmd;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] SceneList;

            public PresetsSceneParamPayload() {
                SceneID = 0;
                cmd = 0;
                SceneList = new byte[16];
            }
        }


        /// <summary>
        /// A single DSP parameter change. Its packed size is 1 + 2 + 1 + 1 + 3×4 = 17 bytes, which
        /// matches the value SingleSize gets in the constructor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DspParamPacket : IPayload {
            public byte SingleSize;
            public UInt16 AlgorithmTypeIndex;
            public byte PropertyItem;
            public byte ItemLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public int[] ItemValue;

            public DspParamPacket() {
                AlgorithmTypeIndex = 0;
                PropertyItem= 0;
                ItemLength = 0;
                SingleSize= 17;
                ItemValue = new int[3];
            }
        }

        /// <summary>
        /// DHCP flag followed by IPv4 address, netmask and gateway at 4 bytes each, 13 bytes
        /// packed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NetworkSetupParamPayload : IPayload {
            public byte DHCP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Netmask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Gateway;

            public NetworkSetupParamPayload() {
                DHCP = 0;
                IP = new byte[4];
                Netmask = new byte[4];
                Gateway = new byte[4];
            }
        }

        /// <summary>
        /// Login request: a 16-byte user name and a 7-byte password, both zero-padded ASCII.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceLoginPayload : IPayload {
            //用户名        
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Username;         //当修改Admin密码时，跟随DSP，对应'A'   User:"user"

            //密码信息
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] Password;

            /// <summary>
            /// The user name must encode to at most 16 ASCII bytes, or Array.Copy throws. The
            /// password is cut to its first 7 bytes, so "abcdefghij" is sent as "abcdefg", and an
            /// empty password leaves all seven bytes zero. ASCII encoding turns characters above
            /// 127 into '?'.
            /// </summary>
            public DeviceLoginPayload(string username, string password) {
                //username
                Username =  new byte[16];
                byte[] temp = Encoding.ASCII.GetBytes(username);
                Array.Copy(temp, Username, temp.Length);
                //password
                Password = new byte[7];
                if (password != string.Empty) {
                    byte[] temp1 = Encoding.ASCII.GetBytes(password);
                    int size;
                    if (temp1.Length > 7) {
                        size = 7;
                    } else {
                        size = temp1.Length;
                    }
                    Array.Copy(temp1, Password, size);
                }
            }
        }

        /// <summary>
        /// Two bytes: a command, then the scene ID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ClearPresetsSceneParamPayload: IPayload {
            public byte Cmd;
            public byte SceneID;
        }

        /// <summary>
        /// Device status report, 217 bytes packed. It holds product and model indices, channel
        /// counts per interface and network settings with MAC. Then come the device name, ARM and
        /// DSP versions, the lock flag, RS-485 baud rate, device ID, DSP resource rate, run time,
        /// model string, health status, sample rate and 8 reserved bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceInfoPayload : IPayload {
            public byte ProductType;        //当前设备产品类型
            public byte ProductModelIndex;    //当前产品型号索引号

            //硬件配置
            public byte AnalogInputChannelNum; //输入模拟模块数量
            public byte AnalogOutputChannelNum;  //输出模拟模块数量
            public byte DanteInputChannelNum;
            public byte DanteOutputChannelNum;
            public byte Aes3InputChannelNum;        //AES3输入通道数
            public byte Aes3OutputChannelNum;        //AES3输出通道数

            //tcp网络参数
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Netmask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Gateway;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MAC;

            //设备属性
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] DeviceName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ARMVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] DSPVersion;
            public byte IsLocked;
            public byte Rs485BaudRate;
            public UInt16 DeviceId; //设备ID索引号
            public UInt16 DspResourceRate;

            //运行时长
            public UInt32 RunTime;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ProductModel;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public byte[] HealthStatus;

            public byte SampleRate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Reserve;


        }

        /// <summary>
        /// One-byte login result.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceLoginAckPayload : IPayload {
            public byte AckState;
        }

        /// <summary>
        /// Two bytes: the file type as noted, then the acknowledgement flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FileTransferAckParamPayload : IPayload
        {
            public byte FileType; //0: Flash; 1：程序固件
            public byte AckFlag;

        }

        /// <summary>
        /// Three bytes: lock state, LCD off time and LCD brightness.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LcdControlParamPayload : IPayload {
            public byte LockState;
            public byte LcdOffTime;
            public byte LcdBrightness;
        }

        /// <summary>
        /// Four bytes: the scene ID and the three use flags, in the same order as the first four
        /// bytes of the store request.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RecallPresetsSceneParamPayload : IPayload {
            public byte SceneID;
            public byte IsInputUse;
            public byte IsMixerUse;
            public byte IsOutputUse;
        }


    }
}
