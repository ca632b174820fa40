/*
 * Draws a downward expander's gain curve and lets the user reshape it by dragging two handles.
 * Each render recomputes the start, threshold and end points from Threshold, Ratio and the axis
 * mapping. It stores them with hit rectangles in PointParam fields, then draws the connecting
 * lines and a filled zone from them. The pointer handlers hit-test those stored rectangles, so
 * they depend on the last render. Dragging the threshold handle sets Threshold, dragging the end
 * handle sets Ratio, and every property change invalidates the visual so it redraws.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using Avalonia.Threading;
using Avalonia.Platform;

namespace SpeakerManager.Views
{
    public partial class ExpanderDiagram : DiagramBase
    {
        public static readonly StyledProperty<bool> BypassProperty;
        public static readonly StyledProperty<double> RatioProperty;
        public static readonly StyledProperty<double> ThresholdProperty;
        /// <summary>
        /// The handle picked by the last press, or null. It is kept after release, so the handle
        /// keeps its focus colour until the next press.
        /// </summary>
        private PointParam _currentPtParam;
        private bool _isMouseDown;
        /// <summary>
        /// These three PointParam objects are rewritten on every render and compared by reference
        /// in the handlers.
        /// </summary>
        private readonly PointParam _ppEnd = new PointParam();
        private readonly PointParam _ppStart = new PointParam();
        private readonly PointParam _ppThreshold = new PointParam();

        /// <summary>
        /// Registers the three properties and repaints on any change, so a binding update redraws
        /// the curve with no extra code.
        /// </summary>
        static ExpanderDiagram()
        {
            BypassProperty = AvaloniaProperty.Register<DiagramBase, bool>(nameof(Bypass));
            RatioProperty = AvaloniaProperty.Register<DiagramBase, double>(nameof(Ratio), 1d);
            ThresholdProperty = AvaloniaProperty.Register<DiagramBase, double>(nameof(Threshold), 0d);

            BypassProperty.Changed.AddClassHandler<ExpanderDiagram>(delegate (ExpanderDiagram diagramBase, AvaloniaPropertyChangedEventArgs ea)
            {
                diagramBase.InvalidateVisual();
            });
            ThresholdProperty.Changed.AddClassHandler<ExpanderDiagram>(delegate (ExpanderDiagram diagramBase,AvaloniaPropertyChangedEventArgs ea){
                diagramBase.InvalidateVisual();
            });
            RatioProperty.Changed.AddClassHandler<ExpanderDiagram>(delegate (ExpanderDiagram diagramBase, AvaloniaPropertyChangedEventArgs ea)
            {
                diagramBase.InvalidateVisual();
            });
        }

        public ExpanderDiagram()
        {
            InitializeComponent();
            XArray = "-80,-70,-60,-50,-40,-30,-20,-10,0";
            YArray = "0,-10,-20,-30,-40,-50,-60,-70,-80";
            RegistEvent();
        }

        public bool Bypass
        {
            get
            {
                return GetValue(BypassProperty);
            }
            set
            {
                SetValue(BypassProperty, value);
            }
        }

        public double Ratio
        {
            get
            {
                return (double)(GetValue(RatioProperty));
            }
            set
            {
                // Clamps to 1..20: a dragged 25 becomes 20 and 0.5 becomes 1, so the end-point
                // formula never divides by less than 1.
                if (value > 20) value = 20;
                if (value < 1) value = 1;
                SetValue(RatioProperty, value);
            }
        }

        public double Threshold
        {
            get
            {
                return (double)(GetValue(ThresholdProperty));
            }
            set
            {
                // Keeps the threshold inside the X axis range, so its handle stays within the
                // plot.
                if (value > MaxX) value = MaxX;
                if (value < MinX) value = MinX;
                SetValue(ThresholdProperty, value);
            }
        }

        public void InitializeComponent()
        {

        }



        public override void Render(DrawingContext drawingContext)
        {
            base.Render(drawingContext);
            // The three point steps must run first because they refresh the positions and hit
            // rectangles that DrawLine, DrawCurveZone and the pointer handlers read.
            DrawStartPoint();
            DrawThresholdPoint(drawingContext);
            DrawEndPoint(drawingContext);
            DrawLine(drawingContext);
            DrawCurveZone(drawingContext);
        }

        /// <summary>
        /// 鼠标按下时触发
        /// </summary>
        private void Diagram_PointerPressed(object sender,PointerPressedEventArgs e)
        {
            // Each press starts with no selection. The threshold is tested first, so it wins where
            // both hit rectangles overlap.
            _currentPtParam = null;

            _isMouseDown = true;
            if (CanChangeValue && _ppThreshold.Rect.Contains(e.GetPosition(this)))
            {
                _currentPtParam = _ppThreshold;
                // Capture keeps move events coming if the pointer leaves the control during a
                // drag.
                e.Pointer.Capture(this);
            }
            else if (CanChangeValue && _ppEnd.Rect.Contains(e.GetPosition(this)))
            {
                _currentPtParam = _ppEnd;
                e.Pointer.Capture(this);
            }

            // Repaints so the chosen handle shows its focus colour.
            InvalidateVisual();
        }

        private void Diagram_PointerMoved(object sender, PointerEventArgs e)
        {
            if (_isMouseDown && _currentPtParam != null)
            {
                if (_currentPtParam.Equals(_ppThreshold))
                {
                    // Only the vertical position is used. GetdB converts it to dB, then the
                    // Threshold setter clamps it.
                    Threshold = (double)GetdB((double)e.GetPosition(this).Y);
                }
                else if (_currentPtParam.Equals(_ppEnd))
                {
                    // Only a pointer left of the threshold counts, which keeps the divisor below
                    // positive and nonzero.
                    if (_ppThreshold.Point.X > e.GetPosition(this).X)
                    {
                        // The ratio is the threshold's height above the plot bottom divided by the
                        // horizontal distance to the pointer, rounded to 0.1. With a bottom of
                        // 300, a threshold at (250, 100) and the pointer at x 150, this gives 200
                        // / 100 = 2.0; at x 230 it gives 10.0.
                        double ratio = Math.Round((CoordinateRect.Bottom - _ppThreshold.Point.Y) / (_ppThreshold.Point.X - e.GetPosition(this).X), 1);
                        Ratio = ratio;

                    }
                }
                InvalidateVisual();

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
        /// Holds the centre of a handle and the square around it used for hit testing.
        /// </summary>
        public class PointParam
        {
            public Point Point;
            public Rect Rect;
        }

        /// <summary>
        /// 鼠标放开时事件
        /// </summary>
        private void Diagram_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            // Only ends the drag; the selected handle stays selected.
            _isMouseDown = false;
        }

        /// <summary>
        /// 画两条连接线
        /// </summary>
        private void DrawLine(DrawingContext g)
        {
            var brush = new SolidColorBrush(ColorScheme.ConnectLineColor);
            //开始点和阀值点之间的线条
            g.DrawLine(new Pen(brush, 1.5), _ppStart.Point, _ppThreshold.Point);
            //阀值点和结束点之间的线条
            g.DrawLine(new Pen(brush, 1.5), _ppThreshold.Point, _ppEnd.Point);
        }

        /// <summary>
        /// 开始点坐标就是坐标轴右上角
        /// </summary>
        private void DrawStartPoint()
        {
            // No marker is drawn here; this only fixes the top-right corner as the start of the
            // curve.
            _ppStart.Point = new Point(CoordinateRect.Right, CoordinateRect.Top);
        }

        /// <summary>
        /// 画中间值的点
        /// </summary>
        private void DrawThresholdPoint(DrawingContext g)
        {
            // The position and hit rectangle are updated even when CanChangeValue is false,
            // because the lines and the filled zone still use them.
            var x = GetX(Threshold);
            var y = GetY(Threshold);
            _ppThreshold.Point = new Point(x, y);
            _ppThreshold.Rect = new Rect(x - PointWidth / 2, y - PointWidth / 2, PointWidth, PointWidth);
            var innerRect =
               new Rect(_ppThreshold.Point.X - PointInnerWidth / 2,
                        _ppThreshold.Point.Y - PointInnerWidth / 2,
                        PointInnerWidth,
                        PointInnerWidth);
            if (CanChangeValue)
            {
                var pt = new EllipseGeometry(_ppThreshold.Rect);
                var innerPt = new EllipseGeometry(innerRect);
                var geo = new GeometryGroup();

                // Even-odd filling paints only the ring between the outer and inner circles with
                // the handle brush.
                geo.FillRule = FillRule.EvenOdd;
                geo.Children.Add(pt);
                geo.Children.Add(innerPt);

                var ptBrush = new SolidColorBrush(ColorScheme.PointColor);
                if (_currentPtParam!=null && _currentPtParam.Equals(_ppThreshold))
                {
                    ptBrush = new SolidColorBrush(ColorScheme.FocusPointColor);
                }

                g.DrawGeometry(ptBrush,
                    new Pen(new SolidColorBrush(ColorScheme.PointPenColor), 1),
                    geo);

                // The inner circle is then filled and outlined on its own.
                g.DrawGeometry(new SolidColorBrush(Color.FromArgb(2,4,2,43)),
                    new Pen(new SolidColorBrush(ColorScheme.PointPenColor), 1),
                    innerPt);
                
            }
        }
        private void DrawEndPoint(DrawingContext g)
        {

            // The end point sits at the minimum level on Y. Its X is the input that falls to that
            // level at this ratio: with Threshold -20, GetMindB returning -80 and Ratio 2, X is at
            // -20 - 60 / 2 = -50 dB.
            _ppEnd.Point = new Point(GetX(Threshold - (Threshold - GetMindB() )/ Ratio), GetY(GetMindB()));
            _ppEnd.Rect = new Rect(_ppEnd.Point.X - PointWidth / 2, _ppEnd.Point.Y - PointWidth / 2, PointWidth, PointWidth);
            var innerRect =
                new Rect(_ppEnd.Point.X - PointInnerWidth / 2,
                         _ppEnd.Point.Y - PointInnerWidth / 2,
                         PointInnerWidth,
                         PointInnerWidth);
            // As with the threshold handle, the marker is drawn only when CanChangeValue allows
            // it, but the point and rectangle above are always set.
            if (CanChangeValue)
            {
                var pt = new EllipseGeometry(_ppEnd.Rect);
                var innerPt = new EllipseGeometry(innerRect);
                var geo = new GeometryGroup();

                geo.FillRule = FillRule.EvenOdd;
                geo.Children.Add(pt);
                geo.Children.Add(innerPt);


                var ptBrush = new SolidColorBrush(ColorScheme.PointColor);
                // Uses the focus colour while the end handle is the current selection.
                if (_currentPtParam!=null && _currentPtParam.Equals(_ppEnd))
                {
                    ptBrush = new SolidColorBrush(ColorScheme.FocusPointColor);
                }

                g.DrawGeometry(ptBrush,
                    new Pen(new SolidColorBrush(ColorScheme.PointPenColor), 1),
                    geo);

                g.DrawGeometry(new SolidColorBrush(Color.FromArgb(2, 4, 2, 43)),
                    new Pen(new SolidColorBrush(ColorScheme.PointPenColor), 1),
                    innerPt);
            }
        }


        /// <summary>
        /// 画第一块的曲线区域
        /// </summary>
        private void DrawCurveZone(DrawingContext g)
        {
            var streamGeometry = new StreamGeometry();
            using (var sgc = streamGeometry.Open())
            {
                // The figure is filled and follows the curve from the top-right start through the
                // threshold and end points.
                sgc.BeginFigure(_ppStart.Point, true);
                sgc.LineTo(_ppThreshold.Point, true);
                sgc.LineTo(_ppEnd.Point, true);
                // The closing edges down to the bottom-right and back up the right side are not
                // stroked. The area is still closed and filled, but only the curve gets an
                // outline.
                sgc.LineTo(new Point(CoordinateRect.Right, CoordinateRect.Bottom), false);
                sgc.LineTo(new Point(CoordinateRect.Right, CoordinateRect.Top), false);
               
                
                var brush = new SolidColorBrush(ColorScheme.DiagramCurveColor);
                // Bypass changes only the colour; the shape stays the same.
                if (Bypass)
                    brush = new SolidColorBrush(ColorScheme.DiagramPassCurveColor);
                g.DrawGeometry(brush,
                    new Pen(brush, 2),
                    streamGeometry);
            }

        }


    }
}
