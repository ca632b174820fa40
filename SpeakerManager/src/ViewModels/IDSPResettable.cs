namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// DSP算法重置（所有类型均有此功能）
    /// </summary>
    public interface IDSPResettable
    {
        /// <summary>
        /// DSP参数重置
        /// </summary>
        public void DSPParametersReset();
    }
}
