/*
 * Defines the numeric vocabulary for DSP parameter messages. DspParamType selects the processing
 * block, each item enum selects one control or meter within a block, and the packed structs give
 * the byte layout of each block's values. Item enums take implicit values counted from zero in
 * declaration order, so inserting or reordering a member renumbers every later one. Every struct
 * uses sequential layout with Pack = 1, so fields sit back to back with no padding, and the
 * marshalled size is exactly the sum of the field sizes.
 */
using static SpeakerManager.Services.DataProtocol;
using System.Runtime.InteropServices;
namespace SpeakerManager.Services
{

    /// <summary>
    /// Round trip between a value and a byte array. FromBytes takes position by ref, so the caller
    /// sees whatever offset the implementation leaves in it, which lets several values be read one
    /// after another from a single buffer.
    /// </summary>
    public interface IStruct
    {
        /// <summary>
        /// 类型转换为字节数组
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes();

        /// <summary>
        /// 从字节数组中获取字段值
        /// </summary>
        /// <param name="data"></param>
        /// <param name="position"></param>
        public void FromBytes(byte[] data, ref int position);
    }

    /// <summary>
    /// Block codes 0 to 39 have explicit values. Each group code is its single-channel code plus
    /// 20: for example, InputGain 1 pairs with GroupInputGainCode 21, and OutputFIR 10 pairs with
    /// GroupOutputFirCode 30.
    /// </summary>
    public enum DspParamType : int
    {

        #region Input Algorithm Param Type
        InputExpander = 0,
        InputGain = 1,
        InputDelay = 2,
        InputGEQ = 3,
        InputPEQ = 4,
        InputDEQ = 5,
        InputCompress = 6,
        #endregion

        #region Matrix Algorithm Param Type
        MatrixMixer = 7,
        #endregion

        #region Output Algorithm Param Type
        OutputDelay = 8,
        OutputXOver = 9,
        OutputFIR = 10,
        OutputPEQ = 11,
        OutputGain = 12,
        OutputRMSLimiter = 13,
        OutputPeakLimiter = 14,
        #endregion

        #region SignalSource Param Type
        InputSignalSource = 15,
        OutputSignalSource = 16,
        #endregion

        #region FIR Param Type
        /// <summary>
        /// The FIR codes follow the signal-source codes, so they continue from 16. Group codes 37
        /// to 39 mirror them in the same order: 17 pairs with 37, 18 with 38 and 19 with 39.
        /// </summary>
        OutputFirDataCode = 17,
        InputFir = 18,
        InputFirDataCode = 19,
        #endregion



        #region Input Group Param Type
        GroupInputExpanderCode = 20,
        GroupInputGainCode = 21,
        GroupInputDelayCode = 22,
        GroupInputGEQCode = 23,
        GroupInputPEQCode = 24,
        GroupInputDEQCode = 25,
        GroupInputCompressCode = 26,
        #endregion

        #region Matrix Algorithm Param Type
        GroupMatrixMixerCode = 27,
        #endregion

        #region Output Group Param Type
        GroupOutputDelayCode = 28,
        GroupOutputXOverCode = 29,
        GroupOutputFirCode = 30,
        GroupOutputPEQCode = 31,
        GroupOutputGainCode = 32,
        GroupOutputRMSLimiterCode = 33,
        GroupOutputPeakLimiterCode = 34,
        #endregion

        #region SignalSource Group Param Type
        GroupInputSignalSourceCode = 35,
        GroupOutputSignalSourceCode = 36,
        #endregion

        #region Output FIR Data Group Param Type
        GroupOutputFirFileDataCode = 37,
        #endregion

        #region Input FIR Group Param Type
        GroupInputFirCode = 38,
        GroupInputFirFileDataCode = 39,
        #endregion

        #region Other names the view models use for the codes above
        InputChannelParam = InputGain,
        OutputChannelParam = OutputGain,
        CHN_EXPANDER = InputExpander,
        IN_ENCHANNEL_EXPANDER = InputExpander,
        PS_DLY = OutputDelay,
        PG_DLY = InputDelay,
        PS_GEQ = GroupOutputDelayCode,
        PG_GEQ = GroupInputDelayCode,
        InEqualizer = InputGEQ,
        OutEqualizer = InputGEQ, // no output GEQ block exists
        INPUTCHANNEL_PEQ = InputPEQ,
        OUTPUTCHANNEL_PEQ = OutputPEQ,
        INPUTGROUP_PEQ = GroupInputPEQCode,
        OUTPUTGROUP_PEQ = GroupOutputPEQCode,
        DeqParam = InputDEQ,
        OutputDynamicsProcessing = InputCompress,
        LIMTER_PEAK = OutputPeakLimiter,
        LIMTER_RMS = OutputRMSLimiter,
        FirFile = OutputFirDataCode,
        #endregion
    }

    /// <summary>
    /// 输入项目对应的枚举
    /// </summary>
    public enum InputGainItem
    {
        /// <summary>
        /// Values run 0 to 5. SignalSourceItem is 5 and has no counterpart in OutputGainItem, which
        /// stops at OutputMeterItem 4.
        /// </summary>
        InputGainGainItem,
        InputGainMuteItem,
        InputGainPolarityItem,
        InputGainInputMeterItem,
        InputGainOutputMeterItem,
        InputGainSignalSourceItem,
    }
    /// <summary>
    /// Input增益参数结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspGainParamPayload : IPayload
    {
        /// <summary>
        /// With Pack = 1 this is a 5-byte block: Gain at offset 0 (2 bytes), Mute at 2, Polarity at
        /// 3 and SignalSource at 4.
        /// </summary>
        public short Gain;   //增益值
        public byte Mute;    //静音开关
        public byte Polarity;   //相位信号
        public byte SignalSource;   //信号源
    }
    /// <summary>
    /// 输入Expander项目对应的枚举
    /// </summary>
    public enum InputExpanderItem
    {
        /// <summary>
        /// Eleven items, numbered 0 to 10. InputCompressorItem lists the same controls in the same
        /// order, so in both enums AttackTime is 0 and OutputMeter is 10.
        /// </summary>
        InputExpanderAttackTimeItem,
        InputExpanderHoldTimeItem,
        InputExpanderReleaseTimeItem,
        InputExpanderSoftKneeItem,
        InputExpanderThresholdItem,
        InputExpanderRatioItem,
        InputExpanderEnableItem,
        InputExpanderResetItem,
        InputExpanderGainReductionMeterItem,
        InputExpanderInputMeterItem,
        InputExpanderOutputMeterItem,
    }

    /// <summary>
    /// 输入Delay项目对应的枚举
    /// </summary>
    public enum InputDelayItem
    {
        /// <summary>
        /// Matches OutputDelayItem value for value: Time 0, Enable 1, InputMeter 2, OutputMeter 3.
        /// </summary>
        InputDelayTimeItem,
        InputDelayEnableItem,
        InputDelayInputMeterItem,
        InputDelayOutputMeterItem,
    }

    /// <summary>
    /// 输入GEQ项目对应的枚举
    /// </summary>
    public enum InputGeqItem
    {
        InputGeqGainItem,
        InputGeqTypeItem,
        InputGeqEnableItem,
        InputGeqResetItem,
        InputGeqInputMeterItem,
        InputGeqOutputMeterItem,
    }

    /// <summary>
    /// 输入PEQ项目对应的枚举
    /// </summary>
    public enum InputPeqItem
    {
        InputPeqFrequencyItem,
        InputPeqGainItem,
        InputPeqQValueItem,
        InputPeqTypeItem,
        InputPeqEnableItem,
        InputPeqAllEnableItem,
        InputPeqResetItem,
        InputPeqInputMeterItem,
        InputPeqOutputMeterItem,

    }

    /// <summary>
    /// 输入DEQ项目对应的枚举
    /// </summary>
    public enum InputDeqItem
    {
        /// <summary>
        /// Seventeen items, numbered 0 to 16. AllEnableItem is 12, after FormatItem 11, and the
        /// three meters take 14 to 16 after ResetItem 13.
        /// </summary>
        InputDeqAttackTimeItem,
        InputDeqHoldTimeItem,
        InputDeqReleaseTimeItem,
        InputDeqThresholdItem,
        InputDeqRatioItem,
        InputDeqEffectGainItem,
        InputDeqTypeItem,
        InputDeqFrequencyItem,
        InputDeqQValueItem,
        InputDeqQuadrantModeItem,
        InputDeqEnableItem,
        InputDeqFormatItem,
        InputDeqAllEnableItem,
        InputDeqResetItem,
        InputDeqGainReductionMeterItem,
        InputDeqInputMeterItem,
        InputDeqOutputMeterItem,
    }

    /// <summary>
    /// 输入Compressor项目对应的枚举
    /// </summary>
    public enum InputCompressorItem
    {
        InputCompressorAttackTimeItem,
        InputCompressorHoldTimeItem,
        InputCompressorReleaseTimeItem,
        InputCompressorSoftKneeItem,
        InputCompressorThresholdItem,
        InputCompressorRatioItem,
        InputCompressorEnableItem,
        InputCompressorResetItem,
        InputCompressorGainReductionMeterItem,
        InputCompressorInputMeterItem,
        InputCompressorOutputMeterItem,
    }
    /// <summary>
    /// Matrix增益路由项目对应的枚举
    /// </summary>
    public enum MatrixMixerItem
    {
        /// <summary>
        /// Enable is 0 and Gain is 1. MatrixMixerParam carries the input and output channel numbers
        /// alongside these two values.
        /// </summary>
        MatrixMixerEnableItem,
        MatrixMixerGainItem,
    }

    /// <summary>
    /// Output Delay项目对应的枚举
    /// </summary>
    public enum OutputDelayItem
    {
        OutputDelayTimeItem,
        OutputDelayEnableItem,
        OutputDelayInputMeterItem,
        OutputDelayOutputMeterItem,
    }

    /// <summary>
    /// Output Gain项目对应的枚举
    /// </summary>
    public enum OutputGainItem
    {
        OutputGainGainItem,
        OutputGainMuteItem,
        OutputGainPolarityItem,
        OutputGainInputMeterItem,
        OutputGainOutputMeterItem,
    }

    /// <summary>
    /// Output Fir项目对应的枚举
    /// </summary>
    public enum OutputFirItem
    {
        /// <summary>
        /// Enable is 0, Latency 1 and LatencyLink 2. DspFirControlParamPayload stores these values
        /// in a different order: enable, link, latency.
        /// </summary>
        OutputFirEnableItem,
        OutputFirLatencyItem,
        OutputFirLatencyLinkItem,
        OutputFirInputMeterItem,
        OutputFirOutputMeterItem,
    }

    /// <summary>
    /// Output Peak Limiter项目对应的枚举
    /// </summary>
    public enum OutputPeakLimiterItem
    {
        /// <summary>
        /// ReleaseTime is 0 and Threshold is 1, ahead of Enable 2 and the meters 3 to 5.
        /// </summary>
        OutputPeakLimiterReleaseTimeItem,

        OutputPeakLimiterThresholdItem,
        OutputPeakLimiterEnableItem,
        OutputPeakLimiterGainReductionMeterItem,
        OutputPeakLimiterInputMeterItem,
        OutputPeakLimiterOutputMeterItem,
    }

    /// <summary>
    /// Output RMS Limiter项目对应的枚举
    /// </summary>
    public enum OutputRmsLimiterItem
    {
        OutputRmsLimiterAttackTimeItem,
        OutputRmsLimiterHoldTimeItem,
        OutputRmsLimiterReleaseTimeItem,
        OutputRmsLimiterThresholdItem,
        OutputRmsLimiterEnableItem,
        OutputRmsLimiterGainReductionMeterItem,
        OutputRmsLimiterInputMeterItem,
        OutputRmsLimiterOutputMeterItem,
    }

    /// <summary>
    /// Output XOver项目对应的枚举
    /// </summary>
    public enum OutputXOverItem
    {
        /// <summary>
        /// High-pass items take 0 to 2 and low-pass items 3 to 5, each in the order frequency,
        /// type, enable. The meters are 6 and 7.
        /// </summary>
        OutputXOverHighPassFrequencyItem,
        OutputXOverHighPassTypeItem,
        OutputXOverHighPassEnableItem,
        OutputXOverLowPassFrequencyItem,
        OutputXOverLowPassTypeItem,
        OutputXOverLowPassEnableItem,
        OutputXOverInputMeterItem,
        OutputXOverOutputMeterItem,
        // Other names XOverModel uses for the items above.
        xover_high_freq = OutputXOverHighPassFrequencyItem,
        xover_high_type = OutputXOverHighPassTypeItem,
        xover_enable2 = OutputXOverHighPassEnableItem,
        xover_low_freq = OutputXOverLowPassFrequencyItem,
        xover_low_type = OutputXOverLowPassTypeItem,
        xover_enable5 = OutputXOverLowPassEnableItem,
    }

    /// <summary>
    /// 矩阵增益控制参数格式
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MatrixMixerParam : IPayload
    {
        /// <summary>
        /// 5 bytes with Pack = 1. Gain starts at offset 3 with no padding; a default layout would
        /// pad it to offset 4 and make the struct 6 bytes.
        /// </summary>
        public byte InputChannel;   //输入通道
        public byte OutputChannel;  //输出通道
        public byte Enable;         //总开关
        public short Gain;          //增益
    }

    /// <summary>
    /// 有源均衡滤波器参数结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PeqParamPayload : IPayload
    {
        /// <summary>
        /// 10 bytes in all: Freq at offset 0 (4 bytes), Gain at 4, Q at 6, Type at 8 and Enable at
        /// 9.
        /// </summary>
        public uint Freq;                       //中心频率
        public short Gain;                      //增益
        public ushort Q;                        //Q值
        public byte Type;                       //类型
        public byte Enable;                     //总开关
    }

    /// <summary>
    /// FIR残留延时参数结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspFirControlParamPayload : IPayload
    {
        /// <summary>
        /// 4 bytes: FirEnable at 0, LatencyLink at 1 and LatencyTimeUs at 2. As a ushort, the
        /// latency tops out at 65535 us.
        /// </summary>
        public byte FirEnable;          //FIR开关使能
        public byte LatencyLink;        //残留延时联动开关
        public ushort LatencyTimeUs;    //FIR残留延时时间，us
    }

    /// <summary>
    /// 上位机设置音频输入输出类型
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PCSetChannelAudioDataPayload : IPayload
    {
        /// <summary>
        /// 10 bytes: AudioStart at 0, AlgorithmTypeIndex at 1, AudioFormat at 3, SampleRate at 4
        /// and Reserve at 8.
        /// </summary>
        public byte AudioStart;         //Audio启动
        public ushort AlgorithmTypeIndex;   //0：FIR； 1：PEQ；  2：GEQ；
                                            //101： 音源输入；  102：PC输入；
        public byte AudioFormat;        //AudioFormat
        public uint SampleRate;         //SampleRate
        public ushort Reserve;          //保留
    }

    /// <summary>
    /// PeakLimiter参数结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspPeakLimiterParamPayload : IPayload
    {
        /// <summary>
        /// 7 bytes: HoldTime at 0, ReleaseTime at 2, Threshold at 4 and Enable at 6. Threshold is
        /// signed, so it can hold levels below 0 dB.
        /// </summary>
        public ushort HoldTime;     //保持时间，ms
        public ushort ReleaseTime;  //释放时间，ms
        public short Threshold;     //门限，dB
        public byte Enable;         //总开关
    }

    /// <summary>
    /// RMS参数结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DspRmsLimiterParamPayload : IPayload
    {
        /// <summary>
        /// 9 bytes, the peak limiter layout with AttackTime in front: AttackTime at 0, HoldTime 2,
        /// ReleaseTime 4, Threshold 6 and Enable 8.
        /// </summary>
        public ushort AttackTime;   //起调时间，ms
        public ushort HoldTime;     //保持时间，ms
        public ushort ReleaseTime;  //释放时间，ms
        public short Threshold;     //门限，dB
        public byte Enable;         //总开关
    }

    /// <summary>
    /// 发送方式
    /// </summary>
    public enum SendType
    {
        /// <summary>
        /// Values are explicit, so they keep their numbers even if members are reordered.
        /// </summary>
        ConnectedSend = 0x00,                                      //基于连接的发送
        UnconnectedSend = 0x01,                                    //非连接状态下的发送
        MulticastSend = 0x02                                       //多播发送
    }
}
