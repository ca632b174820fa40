/*
 * Turns pointer drags into changes of a range value and mirrors the control's state onto a
 * templated KnobVisual. Pressing records the pointer position and starts a drag; each move turns
 * the offset since the last event into a value step, then rounds and clamps the result; release or
 * lost capture ends the drag. Property changes are passed to the visual once the template has
 * supplied it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using System;

namespace SpeakerManager.Controls
{
    public class Knob : RangeBase
    {
        public static readonly StyledProperty<Image> ThumbImageProperty =
           AvaloniaProperty.Register<Knob, Image>("ThumbImage");

        public bool IsUnusualChange
        {
            get { return GetValue(IsUnusualChangeProperty); }
            set { SetValue(IsUnusualChangeProperty, value); }
        }

        private const string _tpAnimatedVisual = "AnimatedVisual";

        
        /// <summary>
        /// True only between a press and its release or capture loss, so pointer moves outside a
        /// drag are ignored.
        /// </summary>
        private bool _isMouseDown = false;
        private int _lastX;
        private int _lastY;
        private KnobVisual? _animatedVisualSource;

        public static readonly StyledProperty<int> DecimalOffsetProperty =
            AvaloniaProperty.Register<Knob, int>(nameof(DecimalOffset), 1);

        public int DecimalOffset
        {
            get { return GetValue(DecimalOffsetProperty); }
            set { SetValue(DecimalOffsetProperty, value); }
        }


        public static readonly StyledProperty<bool> IsUnusualChangeProperty =
           AvaloniaProperty.Register<Knob, bool>(nameof(IsUnusualChange), false);

        /// <summary>
        /// Returns (mx - my) / (2 * num) * range, so moving right or up raises the value. With
        /// Width 100 and range 100, a 10-pixel move right gives 10 / 200 * 100 = 5. In unusual mode
        /// below 2000 the divisor is 1600, giving 0.625. An empty or inverted range yields no
        /// change.
        /// </summary>
        private double GetMoveValue(double mx, double my, double current)
        {
            // 在设备值小于2000的情况下 使用更大的变化范围
            var num = IsUnusualChange && current < 2000 ? Width * 8 : Width;
            var range = Maximum - Minimum;
            if (range <= 0) return 0;
            var total = 2 * num;
            return -(my / total - mx / total) * range;
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            _lastX = (int)e.GetPosition(this).X;
            _lastY = (int)e.GetPosition(this).Y;
            _isMouseDown = true;
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            _isMouseDown = false;
        }

        protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
        {
            base.OnPointerCaptureLost(e);
            _isMouseDown = false;
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            if (!_isMouseDown)
                return;
            var mx = e.GetPosition(this).X - _lastX;
            var my = e.GetPosition(this).Y - _lastY;
            var moveValue = GetMoveValue(mx, my, Value);
            var value = 0.0;
            // Rounding to one decimal turns the 0.625 step into 0.6; a step under 0.05 rounds
            // away, so a very slow drag can leave the value unchanged.
            value = Math.Round(Value + moveValue, 1);
            // Clamps to Minimum and Maximum, so a drag that overshoots lands exactly on the bound.
            if (value >= Maximum)
                Value = Maximum;
            else if (value <= Minimum)
                Value = Minimum;
            else
                Value = value;

            // Storing the new position makes each move measure only the distance since the
            // previous event, so steps are not counted twice. Positions are kept as whole pixels.
            _lastX = (int)e.GetPosition(this).X;
            _lastY = (int)e.GetPosition(this).Y;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // Each branch does nothing until OnApplyTemplate has found the visual, so changes made
            // before then are not passed on.
            if (change.Property == ValueProperty)
            {
                _animatedVisualSource?.SetValue((double)change.GetNewValue<double>());
            }
            else if (change.Property == MinimumProperty)
            {
                _animatedVisualSource?.SetMinimum((double)change.GetNewValue<double>());
            }
            else if (change.Property == MaximumProperty)
            {
                _animatedVisualSource?.SetMaximum(change.GetNewValue<double>());
            }
            else if (change.Property == ForegroundProperty)
            {
                _animatedVisualSource?.SetForeground((IBrush?)change.NewValue);
            }
            else if (change.Property == BackgroundProperty)
            {
                _animatedVisualSource?.SetBackground((IBrush?)change.NewValue);
            }
            else if (change.Property == IsEnabledProperty)
            {
                _animatedVisualSource?.SetActive(change.GetNewValue<bool>());
            }
            else if (change.Property == IsUnusualChangeProperty)
            {
                _animatedVisualSource?.SetIsUnusualChange(change.GetNewValue<bool>());
            }
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            // The control template must contain a KnobVisual named AnimatedVisual; it is the
            // target of every forwarded change above.
            _animatedVisualSource = e.NameScope.Get<KnobVisual>(_tpAnimatedVisual);
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);
        }
    }
}
