// CompressView.axaml.cs
using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace SpeakerManager.Views
{
    public partial class CompressView : UserControl
    {
        public CompressView()
        {
            InitializeComponent();
        }

#if KEPT_OUT_OF_BUILD // the generated InitializeComponent of CompressView.axaml does the same
        /// <summary>
        /// When loadXaml is false, the markup is not loaded, so the control gets none of its XAML
        /// content.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
                AvaloniaXamlLoader.Load(this);
        }
#endif
    }
}
