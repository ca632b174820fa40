/*
 * Fills the name and description boxes from a PresetModel DataContext once the control has loaded.
 * The caller then either copies the edited text back into that same model or gets a separate model
 * built from it. Both use the boxes as they currently stand.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SpeakerManager.ViewModels;

namespace SpeakerManager
{
    /// <summary>
    /// 存储预设确认对话框
    /// 用于让用户输入或编辑预设的名称和描述
    /// </summary>
    public partial class StorePresetDialog : UserControl
    {
        public StorePresetDialog()
        {
            InitializeComponent();

            // 窗口加载完成后，将 ViewModel 的数据填充到控件中
            this.Loaded += StorePresetDialog_Loaded;
        }

        /// <summary>
        /// 从 ViewModel 获取当前预设名称和描述并赋值给文本框
        /// </summary>
        private void StorePresetDialog_Loaded(object? sender, RoutedEventArgs e)
        {
            if (DataContext is PresetModel model)
            {
                // A name of "------" is not copied, which leaves the name box empty.
                if (model.Name != "------")
                {
                    presetNameTextBox.Text = model.Name;
                }
                
                descriptionTextBox.Text = model.Description;
            }
        }

        /// <summary>
        /// 手动将当前输入框的值写回 ViewModel
        /// </summary>
        public void SetToViewModel()
        {
            // Writes into the bound model itself, and does nothing when DataContext is not a
            // PresetModel.
            if (DataContext is PresetModel model)
            {
                model.Name = presetNameTextBox.Text;
                model.Description = descriptionTextBox.Text;
            }
        }

        /// <summary>
        /// 返回包含当前输入内容的一个新的 PresetModel
        /// </summary>
        public PresetModel GetViewModel()
        {
            // Built apart from DataContext, so the bound model stays unchanged.
            var newModel = new PresetModel(0)
            {
                Name = presetNameTextBox.Text,
                Description = descriptionTextBox.Text
            };
            return newModel;
        }
    }
}
