/*
 * Block payloads of the DSP modules that the view models pack and unpack. They are top-level types
 * in SpeakerManager.Services because DSPPayload.FromBytes finds them by this namespace and the
 * names in DataProvider.ViewPayloadDictionary. Pack = 1, little-endian, as the other payloads.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SpeakerManager.Services
{
    /// <summary>
    /// AllEnable (1 byte) followed by 12 PeqParamPayload blocks back to back with no padding; the
    /// constructor allocates all 12 so the fixed-size array is filled for marshalling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspPeqParamPayload : IPayload
    {
        public byte AllEnable;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public PeqParamPayload[] PeqParamPayloads;

        public DspPeqParamPayload()
        {
            AllEnable = 0;
            PeqParamPayloads = new PeqParamPayload[12];
        }
    }

    /// <summary>
    /// One byte each for Enable and BandwidthType, then 31 little-endian 16-bit gains: 2 + 31 × 2 =
    /// 64 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspGeqParamPayload : IPayload
    {
        public byte Enable;
        public byte BandwidthType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public short[] Gain;

        public DspGeqParamPayload()
        {
            Enable = BandwidthType = 0;
            Gain = new short[31];
        }
    }

    /// <summary>
    /// One band, 17 bytes with Pack = 1 (2+1+2+2+1+4+1+1+1+2); default packing would pad the ushort
    /// and uint fields and shift every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeqParamPayload
    {
        public short Threshold;
        public byte Ratio;
        public ushort AttackTime;
        public ushort ReleaseTime;
        public byte Enable;
        public uint Freq;
        public byte MaxEffectGain;
        public byte Type;
        public byte Mode;
        public ushort Q;
    }

    /// <summary>
    /// Two header bytes then three 17-byte bands, 2 + 3 × 17 = 53 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspDeqParamPayload : IPayload
    {
        public byte AllEnable;
        public byte DeqFormat;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public DeqParamPayload[] DeqParamPayloads;

        public DspDeqParamPayload()
        {
            AllEnable = DeqFormat = 0;
            DeqParamPayloads = new DeqParamPayload[3];
        }
    }

    /// <summary>
    /// 8 bytes: unsigned 16-bit attack and release, 1-byte ratio, signed 16-bit threshold, enable;
    /// the compressor payload below has the same layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspExpanderParamPayload : IPayload
    {
        public ushort AttackTime;
        public ushort ReleaseTime;
        public byte Ratio;
        public short Threshold;
        public byte Enable;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspCompressorParamPayload : IPayload
    {
        public ushort AttackTime;
        public ushort ReleaseTime;
        public byte Ratio;
        public short Threshold;
        public byte Enable;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspDelayParamPayload : IPayload
    {
        public uint DelayTime;
        public byte Enable;
    }

    /// <summary>
    /// 12 bytes: high-pass enable, 32-bit frequency and type, then the same three fields for the
    /// low-pass.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspCrossoverParamPayload : IPayload
    {
        public byte HpEnable;
        public uint Hpf;
        public byte HpType;
        public byte LpEnable;
        public uint Lpf;
        public byte LpType;
    }

    /// <summary>Input and output counts (1 byte each), then one MatrixMixerParam per cell, input first.</summary>
    public struct DspMatrixMixerParamPayload : IPayload, IStruct
    {
        /// <summary>
        /// Indexed [input][output]; every row gets the same output count, which ToBytes reads from
        /// the first row.
        /// </summary>
        public MatrixMixerParam[][] MatrixMixerParams;

        public DspMatrixMixerParamPayload() : this(0, 0) { }

        public DspMatrixMixerParamPayload(int inputNumber, int outputNumber)
        {
            MatrixMixerParams = new MatrixMixerParam[inputNumber][];
            for (int i = 0; i < inputNumber; i++)
                MatrixMixerParams[i] = new MatrixMixerParam[outputNumber];
        }

        public byte[] ToBytes()
        {
            // Counts are cast to byte, so 256 inputs would be written as 0; an empty matrix writes
            // 0 outputs rather than reading a missing row. With 2 inputs and 3 outputs the cells
            // follow 02 03 as in0/out0, in0/out1, in0/out2, in1/out0 and so on.
            var data = new List<byte> { (byte)MatrixMixerParams.Length, (byte)(MatrixMixerParams.Length == 0 ? 0 : MatrixMixerParams[0].Length) };
            foreach (var row in MatrixMixerParams)
                foreach (var cell in row)
                    data.AddRange(DataConverter.ToBytes(cell));
            return data.ToArray();
        }

        public void FromBytes(byte[] data, ref int position)
        {
            int inputs = data[position], outputs = data[position + 1];
            position += 2;
            // Replacing the whole value sizes the jagged array from the received counts before
            // cells are read into it.
            this = new DspMatrixMixerParamPayload(inputs, outputs);
            // Each ToStruct call moves position past one marshalled cell, so these loops must keep
            // the input-first order of ToBytes.
            for (int i = 0; i < inputs; i++)
                for (int o = 0; o < outputs; o++)
                    MatrixMixerParams[i][o] = DataConverter.ToStruct<MatrixMixerParam>(data, ref position);
        }
    }

    /// <summary>Taps (2 bytes), channel (1), reserve (1), description (32), then the taps as floats.</summary>
    public struct FirFileParamPayload : IPayload, IStruct
    {
        public ushort Taps;
        public byte Channel;
        public byte[] Description;
        public float[] FirData;

        public FirFileParamPayload(ushort taps, byte channel)
        {
            Taps = taps;
            Channel = channel;
            Description = new byte[32];
            FirData = new float[taps];
        }

        public byte[] ToBytes()
        {
            // Taps at bytes 0–1, channel at 2, byte 3 stays zero as reserve, description at 4–35,
            // floats from 36; 512 taps give 36 + 4 × 512 = 2084 bytes.
            var data = new byte[36 + 4 * Taps];
            BitConverter.GetBytes(Taps).CopyTo(data, 0);
            data[2] = Channel;
            // The Min calls copy no more than the array holds; a shorter description or tap array
            // leaves the rest zero.
            Array.Copy(Description, 0, data, 4, Math.Min(32, Description.Length));
            Buffer.BlockCopy(FirData, 0, data, 36, 4 * Math.Min(Taps, FirData.Length));
            return data;
        }

        public void FromBytes(byte[] data, ref int position)
        {
            // Building the value first sizes FirData from the taps just read, so the block copy
            // fills it exactly.
            this = new FirFileParamPayload(BitConverter.ToUInt16(data, position), data[position + 2]);
            Array.Copy(data, position + 4, Description, 0, 32);
            Buffer.BlockCopy(data, position + 36, FirData, 0, 4 * Taps);
            // Moves past this record so the caller can read what follows.
            position += 36 + 4 * Taps;
        }
    }

    /// <summary>
    /// 5 bytes: algorithm index, property item and a signed 16-bit value; the output payload uses
    /// the same layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InputModuleMeterSyncParamPayload : IPayload
    {
        public ushort AlgorithmTypeIndex;
        public byte PropertyItem;
        public short Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OutputModuleMeterSyncParamPayload : IPayload
    {
        public ushort AlgorithmTypeIndex;
        public byte PropertyItem;
        public short Value;
    }

    /// <summary>Algorithm index (2 bytes), timestamp (4), then the samples as floats.</summary>
    public struct UploadChannelAudioDataPayload : IPayload, IStruct
    {
        public ushort AlgorithmTypeIndex;
        public uint Timestamp;
        public float[] AudioData;

        public UploadChannelAudioDataPayload() : this(0) { }

        public UploadChannelAudioDataPayload(ushort samples)
        {
            AlgorithmTypeIndex = 0;
            Timestamp = 0;
            AudioData = new float[samples];
        }

        public byte[] ToBytes()
        {
            // 6 header bytes plus 4 per sample: 256 samples give 1030 bytes.
            var data = new byte[6 + 4 * AudioData.Length];
            BitConverter.GetBytes(AlgorithmTypeIndex).CopyTo(data, 0);
            BitConverter.GetBytes(Timestamp).CopyTo(data, 2);
            Buffer.BlockCopy(AudioData, 0, data, 6, 4 * AudioData.Length);
            return data;
        }

        public void FromBytes(byte[] data, ref int position)
        {
            AlgorithmTypeIndex = BitConverter.ToUInt16(data, position);
            Timestamp = BitConverter.ToUInt32(data, position + 2);
            // The sample count comes from every byte after the header: 1030 bytes from position 0
            // give (1030 − 6) / 4 = 256, and 1 to 3 trailing bytes are dropped.
            AudioData = new float[(data.Length - position - 6) / 4];
            Buffer.BlockCopy(data, position + 6, AudioData, 0, 4 * AudioData.Length);
            // The payload takes the rest of the buffer, so position moves to its end.
            position = data.Length;
        }
    }
}
