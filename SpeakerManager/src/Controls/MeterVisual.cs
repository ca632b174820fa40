/*
 * Draws a level meter as one filled rectangle on Avalonia's composition render path. When
 * attached, the control reads range, value, brushes, size and direction from the nearest Meter
 * ancestor. It builds a CustomCompHandler from them and hosts it in a custom composition visual.
 * Later changes reach the handler as HandlerMessage objects sent through that visual. OnMessage
 * applies each one, recomputes the fill ratio and invalidates, and OnRender leases the SkiaSharp
 * canvas to fill the share of the bounds given by that ratio.
 */
using SkiaSharp;
using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Rendering.Composition;
using Avalonia.Skia;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace SpeakerManager.Controls
{
    public class MeterVisual : Control
    {
        /// <summary>
        /// _handler holds the drawing state, and _sfc is the composition visual that carries
        /// messages to it. Both stay null until the control is attached, which is why the setters
        /// use null-conditional calls.
        /// </summary>
        private CustomCompHandler _handler;
        private CompositionCustomVisual _sfc;

        public MeterVisual()
        {
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);

            // A Meter ancestor is required: because of the null-forgiving operator, a MeterVisual
            // placed outside a Meter throws NullReferenceException on the next line.
            var meter = this.FindAncestorOfType<Meter>();
            var isIndeterminate = false;
            // The handler starts active, so it draws from the first frame. The Meter's Width and
            // Height are used only for the vertical extent of a gradient foreground.
            // The handler and visual are created once. Its 80 by 80 size matches the handler's default bounds
            // of 10..70 until the first OnSizeChanged sets the real size.
            if (_sfc == null)
            {
                _handler = new CustomCompHandler(meter!.Minimum, meter.Maximum, meter.Value, true, meter.Background, meter.Foreground, new Size(meter.Width, meter.Height),meter.IsInvert);
                var composition = ElementComposition.GetElementVisual(this).Compositor;
                _sfc = composition.CreateCustomVisual((CompositionCustomVisualHandler)_handler);

                _sfc.Size = new Vector(80, 80);
                ElementComposition.SetElementChildVisual(this, _sfc);
            }

            _sfc.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Indeterminate, isIndeterminate));
        }

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);

            if (e.NewSize.Width != double.NaN && e.NewSize.Height != double.NaN)
            {
                // The visual's size sets the drawable area, and the Bounds message sets the rectangle the
                // fill is measured against, so both must follow the new size.
                _sfc.Size = new Vector(e.NewSize.Width, e.NewSize.Height);
                _sfc.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Bounds, e.NewSize));

            }
        }


        /// <summary>
        /// Min, Max and Value are boxed as float because OnMessage unboxes them with a float cast.
        /// That cast throws InvalidCastException for a boxed double. Before attach _sfc is null and
        /// the value is dropped.
        /// </summary>
        internal void SetMinimum(double min)
        {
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
        internal void SetIndeterminate(bool indeterminate)
        {
            _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Indeterminate, indeterminate));
        }
        /// <summary>
        /// Only a solid brush can be forwarded as a colour. Any other brush sends null, which the
        /// handler stores as no background.
        /// </summary>
        internal void SetBackground(IBrush brush)
        {
            if (brush is ISolidColorBrush sc)
            {
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Background, sc.Color.ToSKColor()));
            }
            else
            {
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Background, null));
            }
        }
        /// <summary>
        /// Like the other setters, this sends a message to the handler. It does nothing before attach.
        /// </summary>
        internal void SetIsInvert(bool isInvert)
        {
            if(_handler != null)
            {
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Invert, isInvert));

            }
        }
        /// <summary>
        /// Non-solid brushes become transparent rather than null, because the handler keeps the
        /// foreground as a non-nullable SKColor.
        /// </summary>
        internal void SetForeground(IBrush brush)
        {
            if (brush is ISolidColorBrush sc)
            {
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Foreground, sc.Color.ToSKColor()));
            }
            else
            {
                _sfc?.SendHandlerMessage(new HandlerMessage(HandlerMessageType.Foreground, SKColors.Transparent));
            }
        }

        enum HandlerMessageType
        {
            Background,
            Foreground,
            Min,
            Max,
            Value,
            Active,
            Indeterminate,
            Bounds,
            Invert
        }

        class HandlerMessage
        {
            public HandlerMessage(HandlerMessageType type, object data)
            {
                MessageType = type;
                Data = data;
            }

            public HandlerMessageType MessageType { get; }
            public object? Data { get; }
        }

        class CustomCompHandler : CompositionCustomVisualHandler
        {
            public bool IsInvert {get;set;} = false;

            /// <summary>
            /// Default drawing rectangle: a 60 by 60 square inset by 10 inside the initial 80 by 80
            /// visual. UpdateBound replaces it with the full control size.
            /// </summary>
            SKRect _visualBounds = new SKRect(10, 10, 70, 70);

            /// <summary>
            /// _ratio is (value - min) / (max - min), recomputed by Update after each change. It is
            /// not clamped, so values outside the range give ratios below 0 or above 1.
            /// </summary>
            float _ratio;
            TimeSpan? _lastTime;
            float _duration = 2;
            private SKPaint _paint;
            private SKPath _path;
            SKColor? _background;
            SKColor _foreground;
            IBrush _brush;
            float _min;
            float _max;
            float _value;
            bool _indeterminate;
            bool _active;
            /// <summary>
            /// Set when a value rises and cleared only when a value falls or stays the same. While
            /// it is set and the meter is active, every animation frame requests another.
            /// </summary>
            private bool _isAnimatingToValue;
            private float _lastValue;

            public CustomCompHandler(double minimum, double maximum, double value, bool isActive, IBrush background, IBrush foreground, Size size, bool isInvert)
            {
                _min = (float)minimum;
                _max = (float)maximum;
                _value = (float)value;
                _active = isActive;
                IsInvert = isInvert;
                _brush = foreground?.ToImmutable();

                if (background is ISolidColorBrush bsc)
                {
                    _background = bsc.Color.ToSKColor();
                }

                if (foreground is ISolidColorBrush fsc)
                {
                    _foreground = fsc.Color.ToSKColor();
                }

                _paint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                   
                };
                // A linear gradient foreground becomes a shader. X comes from the brush's start
                // and end points. Y runs from the control's height to the brush's start Y, or from
                // that start Y to the height when inverted.
                if(foreground is ILinearGradientBrush lgb)
                {
                    var sp = lgb.StartPoint;
                    var ep = lgb.EndPoint;
                    var colors = lgb.GradientStops.Select(gsb => gsb.Color.ToSKColor()).ToArray();
                    var locations = lgb.GradientStops.Select(gsb => (float)gsb.Offset).ToArray();
                    var y1 = IsInvert ? sp.Point.Y : size.Height;
                   var y2 = IsInvert ? size.Height : sp.Point.Y;
                    var shader = SKShader.CreateLinearGradient(new SKPoint((float)sp.Point.X, (float)y1),new SKPoint((float)ep.Point.X, (float)y2), colors, locations, SKShaderTileMode.Clamp);
                    _paint.Shader = shader;
                }
                else
                {
                    _paint.Color = _foreground;
                }

                _path = new SKPath();

            }

            public override void OnRender(ImmediateDrawingContext drawingContext)
            {
                if (!_active) return;

                var leaseFeature = drawingContext.TryGetFeature<ISkiaSharpApiLeaseFeature>();
                using (var lease = leaseFeature.Lease())
                {
                    SKCanvas canvas = lease.SkCanvas;
                    _ = _paint.Shader;


                    // Y of the fill edge. With bounds 0..100 and ratio 0.25 it is 100 - 100 * 0.25
                    // = 75.
                    float newHeightFactor = _visualBounds.Bottom - (_visualBounds.Bottom - _visualBounds.Top) * _ratio;



                    // Normal mode fills from the edge to the bottom (75..100, a quarter full).
                    // Inverted mode fills from 0 down to the edge (0..75), so the covered area
                    // shrinks as the value rises.
                    var bottomRect = IsInvert ? new SKRect(_visualBounds.Left, 0, _visualBounds.Right, newHeightFactor) : new SKRect(_visualBounds.Left, newHeightFactor, _visualBounds.Right, _visualBounds.Bottom);
                    canvas.DrawRect(bottomRect, _paint);

                }




            }

            public override void OnAnimationFrameUpdate()
            {
                // Each frame recomputes the ratio and redraws. A new frame is requested only while
                // the meter is active and either indeterminate or rising.
                base.Invalidate();
                Update();
                if (_active)
                {
                    if (_indeterminate || _isAnimatingToValue)
                    {
                        RegisterForNextAnimationFrameUpdate();
                    }
                }
            }

            private void Update()
            {
                _ratio = ((_value - _min) / ((_max - _min)));

            }

            public override void OnMessage(object message)
            {
                if (message is HandlerMessage msg)
                {
                    switch (msg.MessageType)
                    {
                        case HandlerMessageType.Min:
                            _min = (float)msg.Data;
                            break;
                        case HandlerMessageType.Max:
                            _max = (float)msg.Data;
                            break;

                        case HandlerMessageType.Value:

                            // A rising value returns before Update and Invalidate and leaves the
                            // redraw to OnAnimationFrameUpdate. A falling or equal value is drawn
                            // right away below.
                            var value = (float)msg.Data;
                            _lastValue = _value;
                            if (value > _value)
                            {
                                _value = value;
                                _isAnimatingToValue = true;
                                RegisterForNextAnimationFrameUpdate();
                                return;
                            }
                            else
                            {
                                _value = value;
                                _isAnimatingToValue = false;
                            }


                            break;

                        case HandlerMessageType.Active:
                            _active = (bool)msg.Data;
                            if (_active && _indeterminate)
                            {
                                RegisterForNextAnimationFrameUpdate();
                                return; // Don't invalidate yet.
                            }
                            else
                            {
                                _lastTime = null;

                            }

                            break;

                        case HandlerMessageType.Indeterminate:
                            _indeterminate = (bool)msg.Data;
                            if (_indeterminate && _active)
                            {
                                RegisterForNextAnimationFrameUpdate();
                                return; // Don't invalidate yet.
                            }
                            else
                            {
                                _lastTime = null;

                            }


                            break;

                        case HandlerMessageType.Background:
                            {

                                var colorObj = msg.Data;
                                if (colorObj is SKColor)
                                {
                                    var skColor = (SKColor)colorObj;
                                    _background = skColor;
                                }
                                else
                                {
                                    _background = null;
                                }

                            }
                            break;
                        case HandlerMessageType.Foreground:
                            {

                                var colorObj = msg.Data;
                                if (colorObj is SKColor)
                                {
                                    var skColor = (SKColor)colorObj;
                                    _foreground = skColor;
                                    if (_paint.Shader == null)
                                    {
                                        _paint.Color = skColor;
                                    }
                                }
                                else
                                {
                                    _foreground = SKColors.Transparent;
                                }

                            }
                            break;

                        case HandlerMessageType.Bounds:
                            {
                                var size = (Size)msg.Data;
                                UpdateBound(size.Width, size.Height);
                                UpdateShader();
                            }
                            break;

                        case HandlerMessageType.Invert:
                            IsInvert = (bool)msg.Data;
                            UpdateShader();
                            break;

                    }
                    // Every message that reaches this point recomputes the ratio from the current
                    // min, max and value and schedules a render.
                    Update();

                    Invalidate();
                }


            }

            private void UpdateShader()
            {
                if (_brush is ILinearGradientBrush lgb)
                {
                    var sp = lgb.StartPoint;
                    var ep = lgb.EndPoint;
                    var colors = lgb.GradientStops.Select(gsb => gsb.Color.ToSKColor()).ToArray();
                    var locations = lgb.GradientStops.Select(gsb => (float)gsb.Offset).ToArray();
                    var y1 = IsInvert ? sp.Point.Y : _visualBounds.Bottom;
                    var y2 = IsInvert ? _visualBounds.Bottom : sp.Point.Y;
                    var old = _paint.Shader;
                    _paint.Shader = SKShader.CreateLinearGradient(new SKPoint((float)sp.Point.X, (float)y1), new SKPoint((float)ep.Point.X, (float)y2), colors, locations, SKShaderTileMode.Clamp);
                    old?.Dispose();
                }
            }

            internal void UpdateBound(double width, double height)
            {
                _visualBounds = new SKRect(0, 0, (float)width, (float)height);
                Update();


            }
        }


    }

}
