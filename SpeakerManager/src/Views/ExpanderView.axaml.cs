/*
 * Loads the expander panel and passes the device lock state to its bound view model, whose IsLock
 * the markup inverts to disable the panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

using SpeakerManager.ViewModels;

namespace SpeakerManager.Views
{
    public partial class ExpanderView : UserControl, ILockView
    {
        public ExpanderView()
        {
            InitializeComponent();
        }

        public void ControlLockView(LockModel lockModel, object argument)
        {
            // If DataContext is not an AudioModelBase, the lock change is ignored.
            var model = DataContext as AudioModelBase;
            if (model != null)
            {
                model.IsLock = lockModel.IsLocked;
            }
        }
    }
}
