/*
 * Describes one slot in a numbered preset list: its position, display name, description, selection
 * and last-loaded flags, and which input, output and mixer parts are recalled, both device-level
 * and not. A slot counts as set only while its name differs from the "------" placeholder, which
 * Clear restores and SetDefaultName replaces. The constructor subscribes to the model's own
 * PropertyChanged, so bindings learn of a new IdentityName whenever Name changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;

namespace SpeakerManager.ViewModels
{
    public partial class PresetModel : ViewModelBase
    {
        /// <summary>
        /// Preset列表序号
        /// </summary>
        [ObservableProperty]
        private int _presetIndex;

        /// <summary>
        /// Preset列表ID
        /// </summary>
        public int PresetID => PresetIndex + 1;

        /// <summary>
        /// 是否被选中
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;

        /// <summary>
        /// 是否为上次加载的Preset
        /// </summary>
        [ObservableProperty]
        private bool _isActive;

        /// <summary>
        /// 预设名称
        /// </summary>
        [ObservableProperty]
        private string _name = "------";

        /// <summary>
        /// 描述
        /// </summary>
        [ObservableProperty]
        private string _description = string.Empty;

        /// <summary>
        /// Input召回
        /// </summary>
        [ObservableProperty]
        private bool _isInputRecall = true;

        /// <summary>
        /// Output召回
        /// </summary>
        [ObservableProperty]
        private bool _isOutputRecall = true;

        /// <summary>
        /// Matrix召回
        /// </summary>
        [ObservableProperty]
        private bool _isMixerRecall = true;

        /// <summary>
        /// Device iNPUT召回
        /// </summary>
        [ObservableProperty]
        private bool _isDeviceInputRecall = false;

        /// <summary>
        /// Device Output召回
        /// </summary>
        [ObservableProperty]
        private bool _isDeviceOutputRecall = false;

        /// <summary>
        /// Device Mixer召回
        /// </summary>
        [ObservableProperty]
        private bool _isDeviceMixerRecall = false;

        /// <summary>
        /// 显示名
        /// </summary>
        public string IdentityName => $"{Name}(ID:{PresetID})";

        /// <summary>
        /// 是否已设置
        /// </summary>
        public bool IsSet => Name != "------";

        /// <summary>
        /// 预设
        /// </summary>
        /// <param name="index">预设列表序号</param>
        public PresetModel(int index)
        {
            // PresetIndex is zero-based, and PresetID adds one, so index 0 gives ID 1.
            PresetIndex = index;
            IsActive = false;
            // IdentityName is computed and has no notification of its own, so this handler
            // re-announces it.
            PropertyChanged += PresetModel_PropertyChanged;
        }

        private void PresetModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Name))
            {
                // For example, once Name becomes "Main" on index 2, bindings reread IdentityName
                // as "Main(ID:3)".
                OnPropertyChanged(nameof(IdentityName));
            }
        }

        /// <summary>
        /// 设置默认名称
        /// </summary>
        public void SetDefaultName()
        {
            // Replaces the placeholder, so IsSet becomes true; index 4 gives "Preset5".
            Name = $"Preset{PresetIndex + 1}";
        }

        /// <summary>
        /// 清除预设内容
        /// </summary>
        public void Clear()
        {
            // Only the active flag, description and name are reset; selection and all recall
            // options keep their values.
            IsActive = false;
            Description = string.Empty;
            // Back to the placeholder, so IsSet turns false and IdentityName reads "------(ID:n)".
            Name = "------";
        }
    }
}
