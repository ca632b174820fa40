/*
 * Command and value codes of the device protocol that the rest of the app names but that the part
 * did not hold. Numbers follow the order the commands are listed in; the stand-in device uses the
 * same enum, so both sides agree.
 */
namespace SpeakerManager.Services
{
    public enum DspControlType : byte
    {
        DeviceInfoQueryCmd, DeviceInfoAnswerCmd, DeviceLoginCmd, DeviceLoginAckCmd, HeartBeatSyncCmd,
        DSPAudioModuleParamCmd, InputModuleMeterCmd, OutputModuleMeterCmd,
        PCSetChannelAudioDataPayloadCmd, DeviceUploadChannelAudioDataPayloadCmd,
        PresetSceneSetupCmd, PresetSceneRecallCmd, PresetSceneFileClearCmd, PresetSceneFileNameCmd,
        PresetSceneFileDescriptionCmd, PresetSceneFileActiveCmd, PresetSceneFileInfoUploadCmd,
        PresetSceneFilePayloadCmd, PcUploadPresetSceneFilePayloadCmd, FirFileDataUploadCmd, UpgradeCmd,
        ModifyDevicePasswordCmd, LoginPermissionSettingsCmd, SecurityLockConfigCmd, SecurityLockQueryCmd,
        DeviceNetworkConfigCmd, DeviceNetworkQueryCmd, DanteNetworkConfigCmd, DanteNetworkQueryCmd,
        DeviceNameConfigCmd, LCDPanelControlCmd, LcdPanelControlQueryCmd, GPIOConfigControlCmd, GPIOConfigQueryCmd,
    }

    /// <summary>Filter shapes, in the order of DataProvider.PEQTypeStrings.</summary>
    public enum DspFilterType
    {
        PEQ, LP_Q, HP_Q, BP, AP6, AP12, LP6, LP12, HP6, HP12, LS6, LS12, HS6, HS12, LS_Q, HS_Q,
    }

    /// <summary>How a device is reached; NetWork is the name the setting view uses for Net.</summary>
    public enum CommunicationDataType
    {
        Net = 0,
        NetWork = Net,
        USB = 1,
        PowerControl = 2,
    }

    public enum DSPParamGetResult { Start, Continue, End, Error }

    /// <summary>DeviceLoginAckPayload.AckState and FileTransferAckParamPayload.AckFlag.</summary>
    public enum AckState : byte { Refused, Accepted }

    /// <summary>Compressor items, numbered as InputCompressorItem.</summary>
    public enum DspControlItem
    {
        Attack = InputCompressorItem.InputCompressorAttackTimeItem,
        Release = InputCompressorItem.InputCompressorReleaseTimeItem,
        Threshold = InputCompressorItem.InputCompressorThresholdItem,
        Ratio = InputCompressorItem.InputCompressorRatioItem,
        OnOff = InputCompressorItem.InputCompressorEnableItem,
        Reset = InputCompressorItem.InputCompressorResetItem,
        Meter = InputCompressorItem.InputCompressorGainReductionMeterItem,
        InMeter = InputCompressorItem.InputCompressorInputMeterItem,
        OutMeter = InputCompressorItem.InputCompressorOutputMeterItem,
    }

    /// <summary>DEQ block items, passed on as plain ints (numbered as InputDeqItem).</summary>
    public static class DSPParameterIndex
    {
        public const int DEQFormat = (int)InputDeqItem.InputDeqFormatItem;
        public const int DEQAllEnable = (int)InputDeqItem.InputDeqAllEnableItem;
        public const int DEQReset = (int)InputDeqItem.InputDeqResetItem;
        public const int DEQMeter = (int)InputDeqItem.InputDeqGainReductionMeterItem;
    }

    public enum DSP_EQ_PARAM_ELEMENT
    {
        THRESHOLD = InputDelayItem.InputDelayInputMeterItem,
        INPUTLEVEL = InputDeqItem.InputDeqInputMeterItem,
    }

    public enum DSP_DLY_PARAM_ELEMENT { DELAYTIME = 0 }
}
