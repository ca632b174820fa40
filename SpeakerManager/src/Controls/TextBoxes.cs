/*
 * Text boxes the views declare: DSPTextBox carries the range of the DSP value it edits,
 * StringTextBox is a plain text box for names. Both take the TextBox theme.
 */
using Avalonia;
using Avalonia.Controls;

namespace SpeakerManager.Controls
{
    public class DSPTextBox : TextBox
    {
        public static readonly StyledProperty<double> MinimumProperty =
            AvaloniaProperty.Register<DSPTextBox, double>(nameof(Minimum));

        public static readonly StyledProperty<double> MaximumProperty =
            AvaloniaProperty.Register<DSPTextBox, double>(nameof(Maximum));

        public double Minimum
        {
            get => GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        protected override Type StyleKeyOverride => typeof(TextBox);
    }

    public class StringTextBox : TextBox
    {
        protected override Type StyleKeyOverride => typeof(TextBox);
    }

    /// <summary>The slider of the GEQ bands; it presents itself to automation as a slider.</summary>
    public class TrackSlider : Slider
    {
        protected override Type StyleKeyOverride => typeof(Slider);

        protected override Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer() => new SliderAutomationPeer(this);
    }
}
