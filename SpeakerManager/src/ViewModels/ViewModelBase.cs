/*
 * Common observable base for view models; adds nothing to ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SpeakerManager.ViewModels
{
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
