/*
 * Draws an automatic gain control transfer curve on the DiagramBase grid and lets the user drag
 * three handles to edit Threshold, TargetLevel and Ratio. Each Render recomputes every handle's
 * centre and 12-pixel hit rectangle from the current property values, then draws the connecting
 * lines and the filled area under the curve, coloured by Bypass. A press picks the handle whose
 * rectangle, stored by the last Render, holds the pointer. Moves turn the pointer position back
 * into values and write them through the clamping setters, and release ends the drag.
 * _currentPtParam and _isMouseDown carry the drag state between these handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;
using System.Linq;
using DrawingColor=Avalonia.Media.Color;

namespace SpeakerManager.Views
{
    public class AgcDiagram : DiagramBase
    {
        public static readonly StyledProperty<bool> BypassProperty =
            AvaloniaProperty.Register<DiagramBase, bool>(nameof(Bypass));

        public static readonly StyledProperty<double> ThresholdProperty =
            AvaloniaProperty.Register<DiagramBase, double>(nameof(Threshold));

        public static readonly StyledProperty<double> TargetLevelProperty =
            AvaloniaProperty.Register<DiagramBase, double>(nameof(TargetLevel));

        /// <summary>
        /// The registered default is 1, the lowest value the Ratio setter accepts; the constructor
        /// raises it to 2.
        /// </summary>
        public static readonly StyledProperty<double> RatioProperty =
            AvaloniaProperty.Register<DiagramBase, double>(nameof(Ratio),1);

        /// <summary>
        /// Handle being dragged or highlighted, compared by reference with the _pp fields; it is
        /// null when the last press hit no handle.
        /// </summary>
        private PointParam? _currentPtParam = null;

        /// <summary>
        /// Set on every press, even one off the handles, and cleared on release; moves edit values
        /// only while this is true and a handle is selected.
        /// </summary>
        private bool _isMouseDown = false;

        /// <summary>
        /// Right end of the curve at MaxX; only the threshold, ratio and meter handles are
        /// hit-tested on press.
        /// </summary>
        private readonly PointParam _ppEnd = new PointParam();

        /// <summary>
        /// TargetLevel handle, placed on the diagonal where both coordinates equal TargetLevel.
        /// </summary>
        private readonly PointParam _ppMeter = new PointParam();

        /// <summary>
        /// Bottom-left corner of the plot; it has no hit rectangle.
        /// </summary>
        private readonly PointParam _ppStart = new PointParam();

        /// <summary>
        /// Ratio handle, directly above the threshold handle and between it and the target level.
        /// </summary>
        private readonly PointParam _ppRatio = new PointParam();

        private readonly PointParam _ppThreshold = new PointParam();

        public AgcDiagram()
        {
            InitializeComponent();
            XArray = "-60,-50,-40,-30,-20,-10,0,10,20";
            YArray = "20,10,0,-10,-20,-30,-40,-50,-60";
            // Threshold and Ratio go through their clamping setters, while TargetLevel keeps its
            // registered default of 0.
            Threshold = -20;
            Ratio = 2;
            RegistEvent();
        }

        public bool Bypass
        {
            get { return GetValue(BypassProperty); }
            set { SetValue(BypassProperty, value); }
        }

        /// <summary>
        /// Clamped to [MinX, MaxX] only when assigned through this property; values set on
        /// ThresholdProperty directly, as bindings do, skip the clamp.
        /// </summary>
        public double Threshold
        {
            get { return GetValue(ThresholdProperty); }
            set
            {
                if(value > MaxX)
                {
                    value = MaxX;
                }
                if(value < MinX)
                {
                    value = MinX;
                }
                SetValue(ThresholdProperty, value);
            }
        }

        /// <summary>
        /// Kept within 1 to 100. At 1 the ratio handle sits on the threshold handle, and larger
        /// values move it toward the target level. Setting RatioProperty directly skips this clamp.
        /// </summary>
        public double Ratio
        {
            get { return GetValue(RatioProperty); }
            set
            {
                if(value > 100)
                {
                    value = 100;
                }
                if(value < 1)
                {
                    value = 1;
                }
                SetValue(RatioProperty, value);
            }
        }

        /// <summary>
        /// Clamped to the X range because the meter handle is drawn at (TargetLevel, TargetLevel)
        /// on the diagonal.
        /// </summary>
        public double TargetLevel
        {
            get { return GetValue(TargetLevelProperty); }
            set
            {
                if (value > MaxX)
                {
                    value = MaxX;
                }
                if (value < MinX)
                {
                    value = MinX;
                }
                SetValue(TargetLevelProperty, value);
            }
        }

        public void InitializeComponent()
        {
        }

        public override void Render(DrawingContext drawingContext)
        {
            base.Render(drawingContext);


            // All points are computed before DrawLine and DrawCurveZone, which only read the
            // PointParam fields; the press handler also hit-tests against the rectangles stored
            // here.
            DrawStartPoint();
            DrawThresholdPoint(drawingContext);
            DrawMeterPoint(drawingContext);
            DrawRatioPoint(drawingContext);
            DrawEndPoint();
            DrawLine(drawingContext);
            DrawCurveZone(drawingContext);
        }

        private void DiagramBase_SizeChanged(object? sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// 曲线区域
        /// </summary>
        private void DrawCurveZone(DrawingContext g)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                // The polygon runs from the bottom-left corner through the threshold, the vertical
                // step to the ratio point and the end point, then closes along the bottom edge so
                // the area under the curve is filled.
                geometryContext.BeginFigure(_ppStart.Point, true);
                geometryContext.LineTo(_ppThreshold.Point, true);
                geometryContext.LineTo(_ppRatio.Point, true);
                geometryContext.LineTo(_ppEnd.Point, true);
                geometryContext.LineTo(new Point(CoordinateRect.Right, CoordinateRect.Bottom), true);
                geometryContext.LineTo(new Point(CoordinateRect.Left, CoordinateRect.Bottom), true);

                SolidColorBrush zoneBrush = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
                // Bypass only swaps the colour; the shape still follows the current values.
                if (Bypass)
                {
                    zoneBrush = new SolidColorBrush(ColorScheme.DiagramPassCurveColor, 1);
                }

                g.DrawGeometry(zoneBrush, new Pen(zoneBrush, 1), geometry);
            }
            
        }

        /// <summary>
        /// X轴最右端 MaxX  坐标点
        /// </summary>
        private void DrawEndPoint()
        {
            // Above the threshold, output rises 1/Ratio per input unit from TargetLevel. For
            // example, with TargetLevel 0, Ratio 2 and MaxX 20 the end lies at 0 + 20 / 2 = 10.
            _ppEnd.Point = new Point(GetX(MaxX), GetY(TargetLevel+(MaxX - TargetLevel) / Ratio));
            _ppEnd.Rect = new Rect(_ppEnd.Point.X - 6, _ppEnd.Point.Y - 6, 12, 12);
        }
        /// <summary>
        /// 线
        /// </summary>
        private void DrawLine(DrawingContext g)
        {
            SolidColorBrush brush = new SolidColorBrush(ColorScheme.ConnectLineColor, 1);

            //起始 到 阈值
            g.DrawLine(new Pen(brush, 1.5), _ppStart.Point, _ppThreshold.Point);

            //阈值 到 Ratio
            g.DrawLine(new Pen(brush, 1.5), _ppThreshold.Point, _ppRatio.Point);

            //Ratio 到 MaxX x轴最右端
            g.DrawLine(new Pen(brush, 1.5), _ppRatio.Point, _ppEnd.Point);
        }

        /// <summary>
        /// 目标电平 
        /// </summary>
        private void DrawMeterPoint(DrawingContext g)
        {
            // The meter handle sits on the diagonal, so X and Y both come from TargetLevel.
            double x = GetX(TargetLevel);
            double y = GetY(TargetLevel);
            _ppMeter.Point = new Point(x, y);
            _ppMeter.Rect = new Rect(x - 6, y - 6, 12, 12);
            Rect innerRect = new Rect(x - 4, y - 4, 8, 8);
            // The hit rectangle is stored even when values cannot change, but the handle is drawn
            // only when CanChangeValue is true.
            if (CanChangeValue)
            {
                EllipseGeometry ellipseGeometry = new EllipseGeometry(_ppMeter.Rect);
                EllipseGeometry ellipseInnerGeometry = new EllipseGeometry(innerRect);
                // An even-odd fill of the 12-pixel and 8-pixel circles leaves a ring with a hollow
                // centre.
                GeometryGroup geometry = new GeometryGroup
                {
                    FillRule = FillRule.EvenOdd,
                    Children = { ellipseGeometry, ellipseInnerGeometry }
                };
                DrawingColor backColor = ColorScheme.PointColor;
                // The handle stays highlighted while selected, and the selection survives release
                // until the next press.
                if (_currentPtParam != null && _currentPtParam.Equals(_ppMeter))
                {
                    backColor = ColorScheme.FocusPointColor;
                }
                g.DrawGeometry(new SolidColorBrush(backColor, 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1)), geometry);
            }
        }

        /// <summary>
        /// Ratio 点
        /// </summary>
        private void DrawRatioPoint(DrawingContext g)
        {
            double x = GetX(Threshold);
            // Y is TargetLevel - (TargetLevel - Threshold) / Ratio. With Threshold -20,
            // TargetLevel 0 and Ratio 2 this gives -10. Ratio 1 gives -20, putting the handle on
            // the threshold handle, and Ratio 100 gives -0.2.
            double y = GetY(TargetLevel - (TargetLevel - Threshold) / Ratio);
            _ppRatio.Point = new Point(x, y);
            _ppRatio.Rect = new Rect(x - 6, y - 6, 12, 12);
            Rect innerRect = new Rect(x - 4, y - 4, 8, 8);
            if (CanChangeValue)
            {
                EllipseGeometry ellipseGeometry = new EllipseGeometry(_ppRatio.Rect);
                EllipseGeometry ellipseInnerGeometry = new EllipseGeometry(innerRect);
                GeometryGroup geometry = new GeometryGroup
                {
                    FillRule = FillRule.EvenOdd,
                    Children = { ellipseGeometry, ellipseInnerGeometry }
                };
                DrawingColor backColor = ColorScheme.PointColor;
                if (_currentPtParam != null && _currentPtParam.Equals(_ppRatio))
                {
                    backColor = ColorScheme.FocusPointColor;
                }
                g.DrawGeometry(new SolidColorBrush(backColor, 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1)), geometry);
            }
        }

        /// <summary>
        /// X轴最左端 MinX  坐标点
        /// </summary>
        private void DrawStartPoint()
        {
            // The curve starts at the plot's bottom-left corner rather than at a computed value.
            _ppStart.Point = new Point(CoordinateRect.Left, CoordinateRect.Bottom);
        }

        /// <summary>
        /// 阈值点
        /// </summary>
        private void DrawThresholdPoint(DrawingContext g)
        {
            // The threshold lies on the diagonal, so X and Y both come from Threshold.
            double x = GetX(Threshold);
            double y = GetY(Threshold);
            _ppThreshold.Point = new Point(x, y);
            _ppThreshold.Rect = new Rect(x - 6, y - 6, 12, 12);
            Rect innerRect = new Rect(x - 4, y - 4, 8, 8);
            if (CanChangeValue)
            {
                EllipseGeometry ellipseGeometry = new EllipseGeometry(_ppThreshold.Rect);
                EllipseGeometry ellipseInnerGeometry = new EllipseGeometry(innerRect);
                GeometryGroup geometry = new GeometryGroup
                {
                    FillRule = FillRule.EvenOdd,
                    Children = { ellipseGeometry, ellipseInnerGeometry }
                };
                DrawingColor backColor = ColorScheme.PointColor;
                if (_currentPtParam != null && _currentPtParam.Equals(_ppThreshold))
                {
                    backColor = ColorScheme.FocusPointColor;
                }
                g.DrawGeometry(new SolidColorBrush(backColor, 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1)), geometry);
            }
        }

        private void Diagram_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Only ends the drag; _currentPtParam is kept so the handle stays highlighted.
            _isMouseDown = false;
        }

        private void Diagram_PointerMoved(object? sender, PointerEventArgs e)
        {
            if (CanChangeValue)
            {
                if (_isMouseDown && _currentPtParam != null)
                {
                    if (_currentPtParam.Equals(_ppThreshold))
                    {
                        // Only the pointer's Y is used, truncated toward zero by the int cast
                        // (-23.7 becomes -23), and the result is capped at TargetLevel so the
                        // threshold never passes the target.
                        Threshold = (int)GetdB(e.GetPosition(this).Y) > TargetLevel ? TargetLevel : (int)GetdB(e.GetPosition(this).Y);
                    }
                    else if (_currentPtParam.Equals(_ppRatio))
                    {
                        // Only pointer positions strictly between the threshold and meter handles
                        // vertically are accepted, which keeps the divisor below positive.
                        if (e.GetPosition(this).Y < _ppThreshold.Point.Y &&
                            e.GetPosition(this).Y > _ppMeter.Point.Y)
                        {
                            // Inverts the DrawRatioPoint formula with pixel spans: the horizontal
                            // distance from threshold to target over the pointer's distance below
                            // the target. 200 and 100 pixels give 2. This matches the value ratio
                            // when both axes use the same pixels per unit, and the setter clamps
                            // the result to 1..100.
                            Ratio = (_ppMeter.Point.X - _ppThreshold.Point.X)
                                    / (e.GetPosition(this).Y - _ppMeter.Point.Y);
                        }
                    }
                    else if (_currentPtParam.Equals(_ppMeter))
                    {
                        // The target handle may move only right of the threshold handle, no
                        // further right than GetX(GetMaxFreq()), above the threshold handle and
                        // not above the plot top; other moves are ignored.
                        if (e.GetPosition(this).X > _ppThreshold.Point.X &&
                            e.GetPosition(this).X <= GetX(GetMaxFreq())
                            && e.GetPosition(this).Y < _ppThreshold.Point.Y
                            && e.GetPosition(this).Y >= CoordinateRect.Top)
                        {
                            // Only the pointer's Y sets the value, truncated to a whole number,
                            // since the handle stays on the diagonal.
                            TargetLevel = (int)GetdB(e.GetPosition(this).Y);

                        }
                    }
                    InvalidateVisual();
                }
            }
        }

        private void Diagram_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Clearing first means a press off every handle deselects. Handles are tested in the
            // order threshold, ratio, meter, so where they overlap (Ratio 1 stacks the ratio
            // handle on the threshold) the earlier one wins.
            _currentPtParam = null;
            _isMouseDown = true;
            if(_ppThreshold.Rect.Contains(e.GetPosition(this)))
            {
                _currentPtParam = _ppThreshold;
                // The event is marked handled only when a handle is hit, so other presses keep
                // propagating.
                e.Handled = true;
            }
            else if(_ppRatio.Rect.Contains(e.GetPosition(this)))
            {
                _currentPtParam = _ppRatio;
                e.Handled = true;
            }
            else if(_ppMeter.Rect.Contains(e.GetPosition(this)))
            {
                _currentPtParam = _ppMeter;
                e.Handled = true;
            }
            InvalidateVisual();
        }

        /// <summary>Hooks the pointer handlers that drag the curve's points.</summary>
        private void RegistEvent()
        {
            PointerPressed += Diagram_PointerPressed;
            PointerMoved += Diagram_PointerMoved;
            PointerReleased += Diagram_PointerReleased;
            SizeChanged += DiagramBase_SizeChanged;
        }

        /// <summary>
        /// Mutable handle record reused across renders: Point is the centre in control coordinates
        /// and Rect the hit area. Instances are compared by reference.
        /// </summary>
        public class PointParam
        {
            public Point Point;

            public Rect Rect;
        }
    }
}
