/*
 * Marks a view model with the DSP block code it edits.
 */
using SpeakerManager.Services;

namespace SpeakerManager.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AudioTypeAttribute : Attribute
    {
        public DspParamType DspParamType { get; }

        public AudioTypeAttribute(DspParamType dspParamType)
        {
            DspParamType = dspParamType;
        }
    }
}
