/*
 * Only loads the markup; the signal buttons, sliders and number boxes have no code-behind wiring.
 */
using Avalonia.Controls;

namespace SpeakerManager
{
    /// <summary>
    /// 测试信号对话框
    /// </summary>
    public partial class TestSignalDialog : UserControl
    {
        /// <summary>
        /// 初始化 TestSignalDialog 类的新实例
        /// </summary>
        public TestSignalDialog()
        {
            InitializeComponent();
        }
    }
}
