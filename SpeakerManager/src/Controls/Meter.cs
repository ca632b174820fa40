/*
 * A range control that depends on a MeterVisual named AnimatedVisual in its template. Once the
 * template is applied, each change to value, minimum, maximum, foreground, background or the
 * invert flag is passed straight to that visual. Changes made before then reach nothing, because
 * the reference is still null. Pointer press, release and capture loss only record whether a
 * button is held.
 */
using System.Diagnostics.CodeAnalysis;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;


namespace SpeakerManager.Controls
{
  public class Meter : RangeBase
  {

    public static readonly StyledProperty<Image> ThumbImageProperty =
      AvaloniaProperty.Register<Meter, Image>("ThumbImage");

    public static readonly StyledProperty<bool> IsInvertProperty =
      AvaloniaProperty.Register<Meter, bool>(nameof(IsInvert));
    public bool IsInvert
    {
      get => GetValue(IsInvertProperty);
      set => SetValue(IsInvertProperty, value);
    }

    private bool _isMouseDown;
    private int _lastX;
    private int _lastY;

    // Animation
    private const string _tpAnimatedVisual = "AnimatedVisual";

    private MeterVisual? _animatedVisualSource;

    public Meter()
    {
    }

    /// <summary>
    /// Maps a pointer offset to a change in value: (mx - my) / (2 × Width) × range, so moving right
    /// or up raises it. With Width 100, a range of 60, mx 20 and my -10, the result is 9. An empty
    /// or reversed range gives 0, and the Width property is NaN unless it is set explicitly.
    /// </summary>
    private double GetMoveValue(double mx, double my)
    {
      var range = this.Maximum - this.Minimum;

      if (range <= 0)
      {
        return 0;
      }

      var fullVal = 2 * this.Width;

      return -((my / fullVal) - (mx / fullVal)) * range;
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
      base.OnPointerPressed(e);
      _isMouseDown = true;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
      base.OnPointerReleased(e);
      // Release and capture loss both clear the flag, so it cannot stay set after the pointer is
      // lost.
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

 
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
      base.OnPropertyChanged(change);

      if (change.Property == ValueProperty)
      {
        // Each change is forwarded as it happens; the visual is never sent a full resync.
        _animatedVisualSource?.SetValue((double)change.GetNewValue<double>());
      }
      else if (change.Property == MinimumProperty)
      {
        _animatedVisualSource?.SetMinimum((double)change.GetNewValue<double>());
      }
      else if (change.Property == MaximumProperty)
      {
        _animatedVisualSource?.SetMaximum((double)change.GetNewValue<double>());
      }
      else if (change.Property == ForegroundProperty)
      {
        _animatedVisualSource?.SetForeground((IBrush?)change.NewValue);
      }
      else if (change.Property == BackgroundProperty)
      {
        _animatedVisualSource?.SetBackground((IBrush?)change.NewValue);
      }
      else if (change.Property == IsInvertProperty)
      {
        _animatedVisualSource?.SetIsInvert(this.IsInvert);
      }
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
      base.OnApplyTemplate(e);
      // Get throws if the template has no element of that name and type.
      _animatedVisualSource = e.NameScope.Get<MeterVisual>(_tpAnimatedVisual);
    }

    public override void Render(DrawingContext context)
    {
      base.Render(context);
    }
  }
}
