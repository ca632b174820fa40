/*
 * An empty view model: it holds no state and its constructor does nothing.
 */
namespace SpeakerManager.ViewModels
{
    public partial class AboutViewModel : ViewModelBase
    {
        public AboutViewModel()
        {

        }
    }
}
