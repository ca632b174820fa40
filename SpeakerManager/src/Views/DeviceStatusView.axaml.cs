/*
 * Code-behind that only loads the amplifier status panel's markup layout.
 */
using Avalonia.Controls;

namespace SpeakerManager.Views
{
    public partial class DeviceStatusView : UserControl
    {
        public DeviceStatusView()
        {
            // Builds the controls from the markup; without it nothing appears.
            InitializeComponent();
        }
    }
}
