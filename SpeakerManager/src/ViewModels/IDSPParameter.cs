/*
 * Contract every device parameter exposes, so generic code can list, reset and transmit parameters
 * without knowing their value types.
 */
using SpeakerManager.Services;
using System.ComponentModel;

namespace SpeakerManager.ViewModels
{
    public interface IDSPParameter
    {
        string Name { get; }
        bool IsNotSend { get; set; }
        int ChannelIndex { get; }
        DspParamType DspParamType { get; }
        int DspControlItem { get; }
        byte ItemSize { get; }
        int Offset { get; }
        object DSPDefaultValue { get; set; }
        object DSPValue { get; set; }
        object DSPMaximum { get; set; }
        object DSPMinimum { get; set; }
        event PropertyChangingEventHandler DSPPropertyChanging;
        event PropertyChangedEventHandler DSPPropertyChanged;
        void Reset();
        /// <summary>
        /// A default interface member, callable only through an IDSPParameter reference. It joins
        /// Name and ChannelIndex with a dot.
        /// </summary>
        public string GetDSPIdentifier()
        {
            return $"{Name}.{ChannelIndex}";
        }
    }
}
