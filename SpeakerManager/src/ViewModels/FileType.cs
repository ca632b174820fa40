using CommunityToolkit.Mvvm.ComponentModel;



namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// 文件类型
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// 预置
        /// </summary>
        Preset = 0,

        /// <summary>
        /// FIR
        /// </summary>
        FIR = 1,

        /// <summary>
        /// 固件
        /// </summary>
        Firmware = 2,
    }
}
