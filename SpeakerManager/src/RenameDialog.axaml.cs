/*
 * Shows the device's current name in a text box once loaded and hands the edited text back to the
 * caller through GetName.
 */
using System.Resources;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using SpeakerManager.Controls;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;
using SpeakerManager.Views.Dialogs;

namespace SpeakerManager
{
    public partial class RenameDialog : UserControl
    {
        public RenameDialog()
        {
            InitializeComponent();
            Loaded += RenameDialog_Loaded;
        }
        public string GetName()
        {
            // Reads the box at call time, so it returns any edits made after Loaded filled it.
            return nameTextBox.Text;
        }
        private void RenameDialog_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // If DataContext is not a SettingViewModel when Loaded fires, the box is left as it
            // was.
            if (DataContext is SettingViewModel settingViewModel)
            {
                nameTextBox.Text = settingViewModel.DeviceViewModel.Name;
            }
        }
    }
}
