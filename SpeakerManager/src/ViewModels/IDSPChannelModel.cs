namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// DSP算法实现对应的枚举
    /// </summary>
    public interface IDSPChannelModel : IClipboard, IDSPResettable
    {

        /// <summary>
        /// 算法名称
        /// </summary>
        public string AlgorithmName { get; }

        /// <summary>
        /// 通道视图模型
        /// </summary>
        public ChannelViewModel ChannelViewModel { get; }
    }
}
