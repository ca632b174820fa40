/*
 * Builds, in code, the per-device layout: a horizontal row holding a title bound to the data
 * context's Index and a list box bound to Options. Each option is drawn as a fixed-size toggle
 * button. Its checked state is bound to Switch.IsChecked and its content to Level.Value.
 * Converters, colour and theme come from resources found through this control, so the builders
 * need it placed where those resources can be resolved.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;

namespace SpeakerManager.Views
{
    /// <summary>
    /// 设备控制视图，一个虚拟声卡使用一个
    /// </summary>
    public partial class DeviceControlView : UserControl
    {
        #region 构造
        public DeviceControlView()
        {
            InitializeComponent();
            // Positions of the common pages among the input tabs that InitializeComponent adds.
            MixerIndex = 7;
            PresetIndex = 8;
            LockIndex = 9;
            SettingIndex = 10;
            OtherIndexList = [MixerIndex, PresetIndex, LockIndex, SettingIndex];
            flowCanvas = new FlowCanvas();
            signalButtons = [];
            Loaded += DeviceControlView_Loaded;
        }
        #endregion

        #region 布局
        /// <summary>
        /// 创建带标题的选项列表
        /// </summary>
        private StackPanel BuildOptionListPanel()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };

            var title = new TextBlock();
            panel.Children.Add(title);
            title.VerticalAlignment = VerticalAlignment.Center;
            title.HorizontalAlignment = HorizontalAlignment.Center;
            // The title shows the panel's DataContext Index, converted with parameter "3"; if the
            // converter resource is missing, the cast yields null and the binding has no
            // converter.
            title.Bind(TextBlock.TextProperty, new Binding("Index")
            {
                Converter = this.FindResource("IndexToStringConverter") as IValueConverter,
                ConverterParameter = "3"
            });

            var list = new ListBox();
            panel.Children.Add(list);
            list.Margin = new Thickness(4, 4, 4, 4);
            // Each element of Options becomes the DataContext of its generated item, so the
            // checkbox bindings resolve against one option.
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding("Options"));
            list.ItemsPanel = BuildHorizontalItemsPanel();
            // The template ignores the item and builds a fresh checkbox; the item's data reaches
            // it only through the bindings.
            list.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildOptionCheckBox());

            return panel;
        }

        /// <summary>
        /// 横向排列的列表面板
        /// </summary>
        private static ITemplate<Panel?> BuildHorizontalItemsPanel()
        {
            // The factory runs on each template use, so every list gets its own StackPanel
            // instance.
            return new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });
        }

        /// <summary>
        /// 列表中的单个选项按钮
        /// </summary>
        private CheckBox BuildOptionCheckBox()
        {
            var checkBox = new CheckBox();
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("Switch.IsChecked"));
            checkBox.Bind(ContentControl.ContentProperty, new Binding("Level.Value")
            {
                StringFormat = "F1",
                Converter = this.FindResource("DoubleToStringConverter") as IValueConverter,
                ConverterParameter = "1",
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });
            checkBox.VerticalContentAlignment = VerticalAlignment.Center;
            checkBox.HorizontalContentAlignment = HorizontalAlignment.Center;
            checkBox.Margin = new Thickness(4, 0, 4, 0);
            checkBox.Width = 64;
            checkBox.Height = 40;

            var background = this.FindResource("ButtonBackColor");
            // The resource may be a brush or a bare Color; a Color is wrapped in a
            // SolidColorBrush, and anything else leaves Background null.
            checkBox.Background = background as IBrush ?? (background is Color color ? new SolidColorBrush(color) : null);
            checkBox.Theme = this.FindResource("IconCheckButton") as ControlTheme;

            return checkBox;
        }
        #endregion
    }
}
