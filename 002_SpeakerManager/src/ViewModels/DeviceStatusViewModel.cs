/*
 * A view model that adds nothing to ViewModelBase.
 */
namespace SpeakerManager.ViewModels
{
    public class DeviceStatusViewModel : ViewModelBase
    {
        public DeviceStatusViewModel()
        {

        }
    }
}
