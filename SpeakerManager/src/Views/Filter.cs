using System;

namespace SpeakerManager.Views
{
    /// <summary>
    /// 滤波器
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// 启用
        /// </summary>
        public bool ByPass { get; set; }

        /// <summary>
        /// 频率
        /// </summary>
        public ushort Freqz { get; set; }


        /// <summary>
        /// 增益
        /// </summary>
        public int Gain { get; set; }


        /// <summary>
        /// Q值
        /// </summary>
        public int QValue { get; set; }


        /// <summary>
        /// 共震
        /// </summary>
        public Int16 Resonance { get; set; }
    }
}
