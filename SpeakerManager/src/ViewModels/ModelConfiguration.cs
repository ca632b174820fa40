/*
 * One device model read from ModelConfiguration.json (see MainViewModel.LoadConfigurations).
 */
namespace SpeakerManager.ViewModels
{
    /// <summary>
    /// All properties have public getters and setters and no initial values, so any missing from
    /// the data stay at zero, false or null.
    /// </summary>
    public class ModelConfiguration
    {
        public int InputNumber { get; set; }
        public int OutputNumber { get; set; }
        public string ModelName { get; set; }
        public bool IsHaveOutputDEQ { get; set; }
        public bool IsHaveOutputPEQ { get; set; }
        public bool IsDante { get; set; }
    }
}
