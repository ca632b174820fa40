/*
 * Draws a rotary knob on the composition thread. When attached, the control finds its Knob
 * ancestor and builds a handler from that knob's range, value, colours and decimal count, then
 * hosts the handler in a custom composition visual. Later changes reach the handler only as
 * HandlerMessage objects sent through the visual: OnMessage applies each one, Update recomputes
 * the arc angle, and a redraw is requested. Size changes resize the visual and rescale the stroke
 * width and drawing bounds. OnRender draws the track ring, a thin outer border, the rounded
 * number, the value arc and a rotated thumb, each in an active or an inactive colour.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering.Composition;
using Avalonia.Skia;
using Avalonia.VisualTree;
using Avalonia.Controls.Primitives;
using SkiaSharp;
using Avalonia.Input.Raw;
using System.Diagnostics.CodeAnalysis;

namespace SpeakerManager.Controls
{
    public class KnobVisual : Control
    {
        /// <summary>
        /// Picks which handler field a message updates; OnMessage switches on it and casts Data to
        /// the type that field needs.
        /// </summary>
        private enum HandlerMessageType
        {
            Background,
            Foreground,
            Min,
            Max,
            Value,
            Active,
            Indeterminate,
            IsUnusualChange,
            Bound
        }

        /// <summary>
        /// Carries one change from the UI thread to the handler, with the new value boxed in Data.
        /// </summary>
        private class HandlerMessage
        {
            public HandlerMessage(HandlerMessageType type, object? data)
            {
                MessageType = type;
                Data = data;
            }

            public HandlerMessageType MessageType { get; }
            public object? Data { get; }
        }

        /// <summary>
        /// _handler and _sfc are created only on the first attach, and the visual keeps the
        /// handler it was created with.
        /// </summary>
        private CustomCompHandler? _handler;
        private CompositionCustomVisual? _sfc;

        private void Knob_PointerMoved(object? sender, PointerEventArgs e)
        {

        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            // The knob's current state seeds the handler, and IsEnabled is passed both as the
            // active flag and as the enabled flag.
            var knob = this.FindAncestorOfType<Knob>();
            var indeterminate = false;

            _handler ??= new CustomCompHandler(knob.Minimum, knob.Maximum, knob.Value,
                knob.IsEnabled, knob.Background, knob.Foreground, knob.DecimalOffset, knob.IsEnabled, knob.IsUnusualChange);
            // The visual is created once and stays 80 by 80 until the first size change.
            if (_sfc == null)
            {
                var compositor = ElementComposition.GetElementVisual(this)!.Compositor;
                _sfc = compositor.CreateCustomVisual(_handler);
                _sfc.Size = new Vector(80, 80);
                ElementComposition.SetElementChildVisual(this, _sfc);
            }

            // Every attach clears indeterminate mode.
            _sfc.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Indeterminate, indeterminate));
        }

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);
            if (e.NewSize.Width != double.NaN)
            {
                if (e.NewSize.Height != double.NaN)
                {
                    // Keeps the composition visual the same size as the control's layout, then
                    // rescales stroke and bounds to match.
                    _sfc.Size = new Vector(e.NewSize.Width, e.NewSize.Height);
                    _sfc.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Bound, e.NewSize));
                }
            }
        }

        internal void SetMinimum(double min)
        {
            // The value is cast to float here because OnMessage unboxes Data with (float), and a
            // boxed double would throw InvalidCastException there.
            _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Min, (float)min));
        }

        internal void SetMaximum(double max)
        {
            _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Max, (float)max));
        }

        internal void SetValue(double val)
        {
            _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Value, (float)val));
        }

        internal void SetActive(bool active)
        {
            _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Active, active));
        }

        internal void SetIsUnusualChange(bool val)
        {
            _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.IsUnusualChange, val));
        }

        internal void SetIndeterminate(bool indeterminate)
        {
            _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Indeterminate, indeterminate));
        }

        internal void SetBackground(IBrush? brush)
        {
            // Only solid brushes can be drawn; any other brush, or null, sends null, and that
            // turns the background ring off.
            if (brush is ISolidColorBrush solid)
            {
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Background, solid.Color.ToSKColor()));
            }
            else
            {
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Background, null));
            }
        }

        internal void SetForeground(IBrush? brush)
        {
            if (brush is ISolidColorBrush solid)
            {
                // A brush that is not solid becomes transparent rather than null, so the
                // foreground field always holds a colour.
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Foreground, solid.Color.ToSKColor()));
            }
            else
            {
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Foreground, SKColors.Transparent));
            }
        }

        /// <summary>
        /// Owns all drawing state on the composition side. Fields change only through OnMessage and
        /// UpdateBound, and each change ends in Update so that the angle and path match the current
        /// value and bounds before the next render.
        /// </summary>
        private class CustomCompHandler : CompositionCustomVisualHandler
        {
            /// <summary>
            /// Sweep of the value arc in degrees, from 0 at the minimum to 270 at the maximum; it
            /// also sets the thumb's rotation.
            /// </summary>
            private float _angle = 0;
            /// <summary>
            /// Composition time when the current sweep began; null means the next animated Update
            /// starts timing afresh.
            /// </summary>
            private TimeSpan? _lastTime = null;
            private float _strokeWidth = 10;
            private int _decimalOffset = 1;
            private bool _isEnable = true;
            private readonly SKPaint _paint;
            private readonly SKPath _path;
            private readonly SKPath _thumbPath;
            private SKColor? _background;
            private SKColor _foreground = SKColors.Empty;
            private float _min;
            private float _max;
            private float _value;
            private bool _indeterminate;
            private bool _isUnusualChange;
            private bool _active = false;
            /// <summary>
            /// Length of the sweep in seconds.
            /// </summary>
            private float _duration = 2;
            /// <summary>
            /// Square the rings and arc are drawn on; UpdateBound replaces it whenever the size
            /// changes.
            /// </summary>
            private SKRect _visualBounds = new SKRect(10, 10, 70, 70);
            private bool _isAnimatingToValue = false;
            /// <summary>
            /// Value the sweep starts from, taken from _value just before a new value is stored.
            /// </summary>
            private float _lastValue = 0;

            /// <summary>
            /// Brushes that are not solid leave _background null, so no background ring is drawn,
            /// and leave _foreground empty.
            /// </summary>
            public CustomCompHandler(double minimum, double maximum, double value,
            bool isActive, IBrush background, IBrush foreground, int decimalOffset, bool isEnable, bool isUn)
            {
                _min = (float)minimum;
                _max = (float)maximum;
                _value = (float)value;
                _active = isActive;
                _isEnable = isEnable;
                _isUnusualChange = isUn;

                if (background is ISolidColorBrush solid1)
                {
                    _background = solid1.Color.ToSKColor();
                }

                if (foreground is ISolidColorBrush solid2)
                {
                    _foreground = solid2.Color.ToSKColor();
                }

                _paint = new SKPaint()
                {
                    IsAntialias = true,
                    IsStroke = true,
                    StrokeWidth = _strokeWidth,
                    StrokeCap = SKStrokeCap.Round
                };
                _path = new SKPath();
                _thumbPath = new SKPath();
                _decimalOffset = decimalOffset;
            }

            public override void OnRender(ImmediateDrawingContext drawingContext)
            {
                // Leases the Skia canvas for this frame; the using returns the lease when the
                // method ends.
                using var skia = drawingContext.TryGetFeature<ISkiaSharpApiLeaseFeature>().Lease();

                var canvas = skia.SkCanvas;

                using SKPaint knobBgPaint = new SKPaint
                {
                    IsAntialias = true,
                    IsStroke = true,
                    StrokeWidth = _strokeWidth,
                    StrokeCap = SKStrokeCap.Round
                };
                knobBgPaint.Color = _active ? SKColor.Parse("#FF4C5B6A") : SKColor.Parse("#5DFEFEFE");
                // A full 360 degree track ring at stroke width, drawn first so every later layer
                // paints over it.
                canvas.DrawArc(_visualBounds, 0, 360, false, knobBgPaint);

               knobBgPaint.Color = _active ? SKColor.Parse("#FF000000") : SKColor.Parse("#5DFEFEFE");
                float borderStrokeWidth = 1f; // Adjust border width as needed

                knobBgPaint.StrokeWidth = borderStrokeWidth;

                _paint.StrokeWidth = _strokeWidth;

                // Create a new rectangle that includes the border
                SKRect borderBounds = new SKRect(
                    _visualBounds.Left - (_strokeWidth / 2) - borderStrokeWidth,
                    _visualBounds.Top - (_strokeWidth / 2) - borderStrokeWidth,
                    _visualBounds.Right + (_strokeWidth / 2) + borderStrokeWidth,
                    _visualBounds.Bottom + (_strokeWidth / 2) + borderStrokeWidth
                );

                // Draw the outer border arc
                canvas.DrawArc(borderBounds, 0, 360, false, knobBgPaint);

                using var valuePaint = new SKPaint
                {
                    Color = _active ? SKColor.Parse("#FFFFFFFF") : SKColor.Parse("#5DFEFEFE"),
                };

                var fontSize = 18;

                // Rounds to _decimalOffset digits, so 3.14159 with 1 becomes 3.1; Math.Round
                // throws if the digit count falls outside 0 to 15.
                var txt = Math.Round(_value, _decimalOffset);

                // Draw the text in the center of the knob
                var width = _visualBounds.Width;
                var height = _visualBounds.Height;
                // Only the bounds' width and height are passed, not their offset.
                SpeakerManager.SKPaintHelper.PaintHelper.DrawText(canvas, txt.ToString(),
                    width,
                    height,
                    fontSize, valuePaint, HorizontalAlignment.Center, VerticalAlignment.Center);

                // Draw the background arc
                if (_background is SKColor backgroundColor)
                {
                    _paint.Color = backgroundColor;
                    // This ring is drawn over the track and the text but under the value arc.
                    canvas.DrawArc(_visualBounds, 0, 360, false, _paint);
                }

                _paint.Color = _active ? SKColor.Parse("#FF1584AE") : SKColor.Parse("#5DFEFEFE");
                // Draws the arc path that Update built from the current angle.
                canvas.DrawPath(_path, _paint);

                _paint.Color = _active ? SKColor.Parse("#FFFFFFFF") : SKColor.Parse("#5DFEFEFE");
                using SKPaint thumbPaint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = _strokeWidth,
                    StrokeCap = SKStrokeCap.Round,
                    Color = _active ? SKColor.Parse("#FFFFFFFF") : SKColor.Parse("#5DFEFEFE")
                };

                var borderWidth = 2;

                // The thumb is drawn around the bounds' centre and rotated by the sweep angle less
                // 90 degrees; its size grows with the stroke width.
                SpeakerManager.SKPaintHelper.PaintHelper.DrawCircleRotated(canvas,
                    _strokeWidth + borderWidth + 2,
                    _strokeWidth + borderWidth + 2,
                    _visualBounds.MidX,
                    _visualBounds.MidY,
                    (_strokeWidth / 2) - (borderWidth / 2),
                    _angle - 90, thumbPaint, _active);
            }

            /// <summary>
            /// Runs on each requested frame to recompute and redraw. It asks for another frame only
            /// while the knob is active and is indeterminate or mid-sweep, so an idle knob stops
            /// updating.
            /// </summary>
            public override void OnAnimationFrameUpdate()
            {
                Invalidate();
                Update();
                if (_active)
                {
                    if (_indeterminate || _isAnimatingToValue)
                        RegisterForNextAnimationFrameUpdate();
                }
            }

            /// <summary>
            /// Turns the value into a sweep angle: 270 times the value's share of the range, with
            /// each end first passed through RelativeValue with the unusual flag. If RelativeValue
            /// gives 0 for the minimum, 100 for the maximum and 25 for the value, the angle is 67.5
            /// degrees.
            /// </summary>
            private void Update()
            {
                bool unusual = _isUnusualChange;
                // Width of the range in relative units; float division by zero does not throw, so
                // an empty range gives an infinite or NaN angle.
                var minAdjusted = SpeakerManager.Misc.ValueConverter.RelativeValue(_max, unusual)
                                  - SpeakerManager.Misc.ValueConverter.RelativeValue(_min, unusual);
                if (_isAnimatingToValue)
                {
                    var now = CompositionNow;

                    if (!_lastTime.HasValue)
                        _lastTime = now;

                    var diff = now - _lastTime.Value;

                    // Fraction of the sweep time that has passed. At 1 or more the sweep ends, and
                    // the fraction is clamped so the arc lands exactly on _value.
                    var normalizedT = (float)(diff.TotalSeconds / _duration);

                    if (normalizedT >= 1)
                    {
                        _isAnimatingToValue = false;
                        _lastTime = null;
                        normalizedT = 1f;
                    }

                    var diffVal = _value - _lastValue;

                    // Interpolates linearly: from 0 to 10, half a second into the 2 second sweep,
                    // t is 0.25 and val is 2.5.
                    float val = _lastValue + (diffVal * normalizedT);

                    _path.Reset();
                    _angle = 270f * (SpeakerManager.Misc.ValueConverter.RelativeValue(val, unusual)
                                     - SpeakerManager.Misc.ValueConverter.RelativeValue(_min, unusual)) / minAdjusted;
                    // Skia measures angles clockwise from three o'clock, so a start of -225 puts
                    // the arc's beginning at the lower left, and a full 270 degree sweep ends at
                    // the lower right.
                    _path.AddArc(_visualBounds, -225, _angle);
                }
                else
                {
                    // Convert the _value to an angle. The range of _value is _min to _max
                    _angle = 270f * (SpeakerManager.Misc.ValueConverter.RelativeValue(_value, unusual)
                                     - SpeakerManager.Misc.ValueConverter.RelativeValue(_min, unusual)) / minAdjusted;

                    _path.Reset();
                    _path.MoveTo(40, 10);
                    _path.AddArc(_visualBounds, -225, _angle);
                }
                _thumbPath.Reset();
                _thumbPath.AddCircle(_strokeWidth, _strokeWidth, _strokeWidth, SKPathDirection.Clockwise);

            }

            /// <summary>
            /// Applies one message, then recomputes and redraws. The early returns skip that step
            /// and leave it to OnAnimationFrameUpdate on the next frame.
            /// </summary>
            public override void OnMessage(object message)
            {
                if (message is HandlerMessage newValue)
                {
                    switch (newValue.MessageType)
                    {
                        case HandlerMessageType.Min:
                            _min = (float)newValue.Data;
                            break;
                        case HandlerMessageType.Max:
                            _max = (float)newValue.Data;
                            break;
                        case HandlerMessageType.Value:
                            var val = (float)newValue.Data;
                            // The old value is kept as the starting point of a sweep.
                            _lastValue = _value;

                            // A value that falls or stays the same is redrawn at once below; a
                            // rising value waits for the next animation frame.
                            if (val <= _value)
                            {
                                _value = val;
                                _isAnimatingToValue = false;
                            }
                            else
                            {
                                _value = val;
                                _isAnimatingToValue = _active;
                                RegisterForNextAnimationFrameUpdate();
                                return;
                            }

                            break;
                        case HandlerMessageType.Active:
                            _active = (bool)newValue.Data;
                            // Becoming active while indeterminate starts frame updates; any other
                            // change resets the sweep timer.
                            if (_active && _indeterminate)
                            {
                                RegisterForNextAnimationFrameUpdate();
                                return;
                            }
                            else
                                _lastTime = null;
                            break;
                        case HandlerMessageType.Indeterminate:
                            _indeterminate = (bool)newValue.Data;
                            // Mirrors the Active case, so frame updates run only when both flags
                            // are set, whichever arrives last.
                            if (_indeterminate && _active)
                            {
                                RegisterForNextAnimationFrameUpdate();
                                return;
                            }
                            else
                                _lastTime = null;
                            break;

                        case HandlerMessageType.Background:
                            {
                                var x = newValue.Data;
                                if (x is SKColor color)
                                {
                                    _background = color;
                                }
                                else
                                {
                                    _background = null;
                                }
                            }
                            break;
                        case HandlerMessageType.Foreground:
                            {
                                var x = newValue.Data;
                                if (x is SKColor color)
                                {
                                    _foreground = color;
                                }
                                else
                                {
                                    _foreground = SKColors.Transparent;
                                }
                            }
                            break;
                        case HandlerMessageType.IsUnusualChange:
                            {
                                // Changes the scale RelativeValue uses, so the following Update
                                // recomputes the angle for the same value.
                                _isUnusualChange = (bool)newValue.Data;
                            }
                            break;
                        case HandlerMessageType.Bound:
                            {
                                var size = (Size)newValue.Data;
                                UpdateBound(size.Width, size.Height);
                            }
                            break;
                    }

                    Update();
                    Invalidate();
                }
            }

            /// <summary>
            /// Scales the ring to the control: the stroke is width divided by 5.4, and the bounds
            /// are inset by half the stroke plus 2 of padding. For a width of 80 the stroke is
            /// 14.81, the left edge 9.41 and the right edge 67.19; the bottom edge uses the height
            /// in the same way.
            /// </summary>
            internal void UpdateBound(double width, double height)
            {
                _strokeWidth = (float)width / 5.4f;
                var padding = 2;
                _visualBounds = new SKRect(_strokeWidth / 2 + padding, _strokeWidth / 2 + padding, (float)width - _strokeWidth + padding, (float)height - _strokeWidth + padding);
                Update();
            }
        }
    }

}
