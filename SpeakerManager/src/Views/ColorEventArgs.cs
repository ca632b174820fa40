/*
 * Event data that holds only a parameter name, given at construction and replaceable later.
 */
using System;

namespace SpeakerManager.Views
{
    public class ColorEventArgs : EventArgs
    {
        public ColorEventArgs(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// 参数名称
        /// </summary>
        public string Name { get; set; }
    }
}
