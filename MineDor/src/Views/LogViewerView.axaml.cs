/*
 * Code-behind for a user control that only loads its markup layout.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Solralia.Common;
using Serilog;

namespace MineDor.Views
{
    public partial class LogViewerView : UserControl
    {
        public LogViewerView()
        {
            // Builds the controls declared in the matching markup file.
            InitializeComponent();
        }
    }
}
