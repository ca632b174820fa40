namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// IP配置模式
    /// </summary>
    public enum IPConfigMode
    {
        /// <summary>
        /// 自动获取Ip
        /// </summary>
        Auto = 0,

        /// <summary>
        /// 手动设置Ip
        /// </summary>
        Manual = 1,
    }
}
