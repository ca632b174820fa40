using Avalonia.Controls;
using Avalonia.Markup.Xaml;



namespace SpeakerManager.Views
{
    /// <summary>
    /// 模式
    /// </summary>
    public enum CompressMode
    {
        /// <summary>
        /// 在阈值以上执行阈值和大于阈值的信号部分的衰减
        /// </summary>
        CutAbove,

        /// <summary>
        /// 在阈值以上执行阈值和大于阈值的信号部分的增强
        /// </summary>
        BoostAbove,

        /// <summary>
        /// 在阈值以下执行阈值和小于阈值的信号部分的衰减
        /// </summary>
        CutBelow,

        /// <summary>
        /// 在阈值以下执行阈值和小于阈值的信号部分的增强
        /// </summary>
        BoostBelow,
    }
}
