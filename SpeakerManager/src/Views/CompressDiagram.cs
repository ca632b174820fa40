/*
 * Draws a compressor transfer curve: a segment from the bottom-left corner up to the threshold
 * point on the diagonal, then a flatter segment whose rise is divided by Ratio, with the area
 * beneath filled in a colour that depends on Bypass. Render first computes all positions and hit
 * rectangles in GetThreadPoint, then draws the lines, the zone and finally the two draggable
 * handles. Dragging the threshold handle sets Threshold from the pointer's Y, and dragging the end
 * handle sets Ratio from the slope to the pointer. _currentPtParam and _isMouseDown hold the drag
 * state between press, move and release.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SpeakerManager.Views
{
    public class CompressDiagram : DiagramBase
    {
        public static readonly StyledProperty<bool> BypassProperty =
            AvaloniaProperty.Register<DiagramBase, bool>(nameof(Bypass));

        public static readonly StyledProperty<double> RatioProperty =
            AvaloniaProperty.Register<DiagramBase, double>(nameof(Ratio),1);

        public static readonly StyledProperty<double> ThresholdProperty =
            AvaloniaProperty.Register<DiagramBase, double>(nameof(Threshold));

        private PointParam? _currentPtParam = null;
        
        private bool _isMouseDown = false;

        private readonly PointParam _ppEnd = new PointParam();

        private readonly PointParam _ppStart = new PointParam();

        private readonly PointParam _ppThreshold = new PointParam();

        public CompressDiagram()
        {
            InitializeComponent();
            // Threshold and Ratio keep their registered defaults of 0 and 1 until set.
            XArray = "-80,-70,-60,-50,-40,-30,-20,-10,0";
            YArray = "0,-10,-20,-30,-40,-50,-60,-70,-80";
            RegistEvent();

        }

        /// <summary>
        /// Class handlers repaint any instance whenever Bypass, Threshold or Ratio changes,
        /// including changes made through bindings that skip the clamping setters.
        /// </summary>
        static CompressDiagram()
        {
            BypassProperty.Changed.AddClassHandler<CompressDiagram>((diagramBase, ea) =>
            {
                diagramBase.InvalidateVisual();
            });
            ThresholdProperty.Changed.AddClassHandler<CompressDiagram>((diagramBase, ea) =>
            {
                diagramBase.InvalidateVisual();
            });
            RatioProperty.Changed.AddClassHandler<CompressDiagram>((diagramBase, ea) =>
            {
                diagramBase.InvalidateVisual();
            });
        }

        public bool Bypass
        {
            get { return GetValue(BypassProperty); }
            set { SetValue(BypassProperty, value); }
        }

        /// <summary>
        /// Kept within 1 to 20 when set through this property. At 1 the end point reaches the level
        /// returned by GetMaxFreq(), and larger values pull it down toward Threshold.
        /// </summary>
        public double Ratio
        {
            get { return GetValue(RatioProperty); }
            set
            {
                if(value > 20)
                {
                    value = 20;
                }
                if(value < 1)
                {
                    value = 1;
                }
                SetValue(RatioProperty, value);
            }
        }

        /// <summary>
        /// Clamped to [MinX, MaxX]; setting ThresholdProperty directly skips the clamp.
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

        public void InitializeComponent()
        {
        }

        public override void Render(DrawingContext drawingContext)
        {
            base.Render(drawingContext);

            // Positions come first because every drawing call and the press handler read them; the
            // handles are drawn last so they sit above the filled zone.
            GetThreadPoint();
            DrawLine(drawingContext);
            DrawCurveZone(drawingContext);
            DrawEndPoint(drawingContext);
            DrawThresholdPoint(drawingContext);

        }

        private void GetThreadPoint()
        {
            _ppStart.Point = new Point(CoordinateRect.Left, CoordinateRect.Bottom);

            // The end level is Threshold + (GetMaxFreq() - Threshold) / Ratio. For example, if
            // GetMaxFreq() returned 0, Threshold -20 and Ratio 4 would give -20 + 20 / 4 = -15.
            _ppEnd.Point = new Point(GetX(MaxX), GetY(Threshold + (GetMaxFreq()-Threshold) / Ratio));
            // Hit rectangles are PointWidth squares centred on their points.
            _ppEnd.Rect = new Rect(_ppEnd.Point.X - PointWidth / 2, _ppEnd.Point.Y - PointWidth / 2, PointWidth,
                PointWidth);

            double x = GetX(Threshold);
            double y = GetY(Threshold);
            _ppThreshold.Point = new Point(x, y);
            _ppThreshold.Rect = new Rect(x - PointWidth / 2, y - PointWidth / 2, PointWidth, PointWidth);

        }

        private void Diagram_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            _currentPtParam = null;
            _isMouseDown = true;
            // The threshold is tested before the end handle, so it wins where they overlap. A
            // press off both handles clears the selection but still sets _isMouseDown.
            if(_ppThreshold.Rect.Contains(e.GetPosition(this)))
            {
                _currentPtParam = _ppThreshold;
                e.Handled = true;
            }
            else if(_ppEnd.Rect.Contains(e.GetPosition(this)))
            {
                _currentPtParam = _ppEnd;
                e.Handled = true;
            }
            InvalidateVisual();
        }

        private void Diagram_PointerMoved(object? sender, PointerEventArgs e)
        {
            if (_isMouseDown && _currentPtParam != null)
            {
                if (_currentPtParam.Equals(_ppThreshold))
                {
                    // The pointer's Y is truncated toward zero, then clamped by the setter.
                    Threshold = (int)GetdB(e.GetPosition(this).Y);
                }
                else if (_currentPtParam.Equals(_ppEnd))
                {
                    // Only pointer positions above the threshold handle count, which keeps the
                    // divisor positive.
                    if (_ppThreshold.Point.Y > e.GetPosition(this).Y)
                    {
                        // Divides the horizontal span from the threshold to the right edge by how
                        // far the pointer is above the threshold, in pixels; 200 over 50 gives 4.
                        // A pointer barely above yields large values capped at 20, and one far
                        // above yields values under 1, which are raised to 1.
                        Ratio = (CoordinateRect.Right - _ppThreshold.Point.X) / (_ppThreshold.Point.Y - e.GetPosition(this).Y);
                    }
                }
                InvalidateVisual();
            }
        }

        private void Diagram_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Ends the drag but keeps the selection so the handle stays highlighted.
            _isMouseDown = false;
            
        }

        /// <summary>
        /// 曲线区域
        /// </summary>
        private void DrawCurveZone(DrawingContext g)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                // The path closes down to the bottom edge so the fill covers the whole area
                // beneath the curve.
                geometryContext.BeginFigure(_ppStart.Point, true);
                geometryContext.LineTo(_ppThreshold.Point, true);
                geometryContext.LineTo(_ppEnd.Point, true);
                geometryContext.LineTo(new Point(CoordinateRect.Right, CoordinateRect.Bottom), true);
                geometryContext.LineTo(new Point(CoordinateRect.Left, CoordinateRect.Bottom), true);

                SolidColorBrush zoneBrush = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
                if (Bypass)
                {
                    zoneBrush = new SolidColorBrush(ColorScheme.DiagramPassCurveColor, 1);
                }

                g.DrawGeometry(zoneBrush, new Pen(zoneBrush, 2), geometry);
            }

        }

        /// <summary>
        /// X轴最右端 MaxX  坐标点
        /// </summary>
        private void DrawEndPoint(DrawingContext g)
        {
            // The inner circle uses PointInnerWidth, and the even-odd group of the outer and inner
            // circles paints a ring.
            Rect innerRect = new Rect(_ppEnd.Point.X - PointInnerWidth / 2, _ppEnd.Point.Y - PointInnerWidth / 2, PointInnerWidth, PointInnerWidth);
            if (CanChangeValue)
            {
                EllipseGeometry ellipseGeometry = new EllipseGeometry(_ppEnd.Rect);
                EllipseGeometry ellipseInnerGeometry = new EllipseGeometry(innerRect);
                GeometryGroup geometry = new GeometryGroup
                {
                    FillRule = FillRule.EvenOdd,
                    Children = { ellipseGeometry, ellipseInnerGeometry }
                };
                Color backColor = ColorScheme.PointColor;
                if (_currentPtParam != null && _currentPtParam.Equals(_ppEnd))
                {
                    backColor = ColorScheme.FocusPointColor;
                }
                g.DrawGeometry(new SolidColorBrush(backColor, 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1)), geometry);
                // The inner circle is drawn again with an almost fully transparent fill and the
                // point pen, which outlines the hole.
                g.DrawGeometry(new SolidColorBrush(Color.FromArgb(2, 4,2,43), 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1)), ellipseInnerGeometry);
            }
        }

        /// <summary>
        /// 线
        /// </summary>
        private void DrawLine(DrawingContext g)
        {
            SolidColorBrush brush = new SolidColorBrush(ColorScheme.ConnectLineColor, 1);

            //起始 到 阈值
            g.DrawLine(new Pen(brush, 1.5), _ppStart.Point, _ppThreshold.Point);

            //阈值 到 MaxX x轴最右端
            g.DrawLine(new Pen(brush, 1.5), _ppThreshold.Point, _ppEnd.Point);
        }

        private void DrawStartPoint()
        {
            _ppStart.Point = new Point(CoordinateRect.Right, CoordinateRect.Top);
        }
        /// <summary>
        /// 阈值点
        /// </summary>
        private void DrawThresholdPoint(DrawingContext g)
        {
            // Same ring as the end handle, centred on the threshold point computed in
            // GetThreadPoint.
            Rect innerRect = new Rect(_ppThreshold.Point.X - PointInnerWidth / 2, _ppThreshold.Point.Y - PointInnerWidth / 2, PointInnerWidth, PointInnerWidth);
            if (CanChangeValue)
            {
                EllipseGeometry ellipseGeometry = new EllipseGeometry(_ppThreshold.Rect);
                EllipseGeometry ellipseInnerGeometry = new EllipseGeometry(innerRect);
                GeometryGroup geometry = new GeometryGroup
                {
                    FillRule = FillRule.EvenOdd,
                    Children = { ellipseGeometry, ellipseInnerGeometry }
                };
                Color backColor = ColorScheme.PointColor;
                if (_currentPtParam != null && _currentPtParam.Equals(_ppThreshold))
                {
                    backColor = ColorScheme.FocusPointColor;
                }
                g.DrawGeometry(new SolidColorBrush(backColor, 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1)), geometry);
                g.DrawGeometry(new SolidColorBrush(Color.FromArgb(2, 4, 2, 43), 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1)), ellipseInnerGeometry);

            }
            
        }

        /// <summary>Hooks the pointer handlers that drag the curve's points.</summary>
        private void RegistEvent()
        {
            PointerPressed += Diagram_PointerPressed;
            PointerMoved += Diagram_PointerMoved;
            PointerReleased += Diagram_PointerReleased;
        }

        /// <summary>
        /// Mutable handle record refilled on each render; instances are compared by reference to
        /// find the selected handle.
        /// </summary>
        public class PointParam
        {
            public Point Point;

            public Rect Rect;
        }
    }
}
