using SpeakerManager.Services;


namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// 扬声器管理系统
        /// </summary>
        SpeakerManager = 0,

        /// <summary>
        /// 功放
        /// </summary>
        PowerAmplifier = 1,

        /// <summary>
        /// 机箱
        /// </summary>
        InterfaceChassis = 2,
    }
}
