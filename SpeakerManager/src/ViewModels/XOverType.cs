namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// 高低通滤波器类型
    /// </summary>
    public enum XOverType
    {
        /// <summary>
        /// 低通
        /// </summary>
        LowPass = 0,

        /// <summary>
        /// 高通
        /// </summary>
        HighPass = 1,
    }
}
