/*
 * A view model that adds nothing to ViewModelBase.
 */
namespace SpeakerManager.ViewModels
{
    public class DeviceStatusViewModel : ViewModelBase
    {
        /// <summary>Channel numbers of the status table's columns.</summary>
        public System.Collections.ObjectModel.ObservableCollection<int> DeviceCHs { get; } = [];

        public DeviceStatusViewModel()
        {

        }
    }
}
