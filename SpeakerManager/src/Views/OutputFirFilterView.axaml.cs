/*
 * FIR design choices: filter type and window type, both numbered from zero in declaration order.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;



using SpeakerManager.ViewModels;
using System.Runtime.Versioning;
using System.Timers;


namespace SpeakerManager.Views
{
    /// <summary>
    /// FIR滤波器类型
    /// </summary>
    public enum FIRType
    {
        AllPass,      //全通滤波器
        HighPass,     //高通滤波器
        LowPass,      //低通滤波器
    }

    /// <summary>
    /// FIR窗口类型
    /// </summary>
    public enum FIRWindowType
    {
        /// <summary>
        /// Rectangle is 0 through Caesar 4, so inserting a member anywhere but the end renumbers
        /// the later ones.
        /// </summary>
        Rectangle,      //矩形窗
        Hanning,        //汉宁窗
        Heming,         //海明窗
        Blackman,       //布莱克曼窗
        Caesar,         //凯塞窗
    }
}
