/*
 * Code-behind that only loads this view's markup into the control.
 */
using Avalonia.Controls;

namespace SpeakerManager.Views
{
    public partial class OutputGainView : UserControl
    {
        public OutputGainView()
        {
            // Builds the controls and bindings declared in the markup.
            InitializeComponent();
        }
    }
}
