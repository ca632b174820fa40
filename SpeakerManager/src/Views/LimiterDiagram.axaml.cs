/*
 * Draws a limiter transfer curve and lets the user drag its knee to set the threshold. Each Render
 * recomputes three shared points in order. The start sits at the plot's bottom-left corner, the
 * knee where input and output both equal Threshold, and the end at the right edge at the threshold
 * level. Lines and a filled zone are then drawn from those points. A press hit-tests the knee
 * rectangle stored by the last render, moves turn the pointer's Y into dB and write Threshold, and
 * the change handler triggers the next render.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Rendering;
using Avalonia.VisualTree;
using System;

namespace SpeakerManager.Views
{
    public partial class LimiterDiagram : DiagramBase
    {
        #region 私有成员

        /// <summary>
        /// Point picked by the last press, or null if the press missed every marker; it is compared
        /// by reference because PointParam does not override Equals.
        /// </summary>
        private PointParam _currentPtParam;
        /// <summary>
        /// Set on any press while editing is allowed and cleared only on release; a drag acts only
        /// while this is set and a point is picked.
        /// </summary>
        private bool _isMouseDown;
        private readonly PointParam _ppEnd;
        private readonly PointParam _ppStart;
        private readonly PointParam _ppThreshold;

        #endregion 私有成员

        #region AvaloniaProperty

        public static readonly StyledProperty<bool> BypassProperty =
            AvaloniaProperty.Register<DiagramBase, bool>(nameof(Bypass));

        public static readonly StyledProperty<double> ThresholdProperty =
            AvaloniaProperty.Register<DiagramBase, double>(nameof(Threshold), 0);

        #endregion AvaloniaProperty

        #region 构造函数

        public LimiterDiagram()
        {
            InitializeComponent();
            _ppThreshold = new PointParam();
            _ppStart = new PointParam();
            _ppEnd = new PointParam();
            // X values ascend from -60 to 30, while Y lists the same span in reverse order.
            XArray = "-60,-50,-40,-30,-20,-10,0,10,20,30";
            YArray = "30,20,10,0,-10,-20,-30,-40,-50,-60";
            RegistEvent();
        }

        #endregion 构造函数

        #region 公共成员

        static LimiterDiagram()
        {
            // Class handlers redraw on every change, so setting Threshold or Bypass from code or a
            // binding updates the chart without an explicit invalidate.
            BypassProperty.Changed.AddClassHandler<LimiterDiagram>((diagramBase, ea) =>
            {
                diagramBase.InvalidateVisual();
            });
            ThresholdProperty.Changed.AddClassHandler<LimiterDiagram>((diagramBase, ea) =>
            {
                diagramBase.InvalidateVisual();
            });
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

        public double Threshold
        {
            get => GetValue(ThresholdProperty);
            set
            {
                // Clamps to the -60..22 range; for example, a drag that maps to 30 stores 22. The
                // clamp lives only in this wrapper, so a value written with SetValue on
                // ThresholdProperty is not limited.
                if (value > 22)
                {
                    value = 22;
                }
                if (value < -60)
                {
                    value = -60;
                }
                SetValue(ThresholdProperty, value);
            }
        }

        #endregion 公共成员

        #region 私有成员函数

        public void InitializeComponent()
        {

        }

        public override void Render(DrawingContext drawingContext)
        {
            base.Render(drawingContext);
            // The three points must be computed before DrawLine and DrawCurveZone read them, and
            // the knee rectangle set here is what the next press tests against.
            DrawStartPoint();
            DrawThresholdPoint(drawingContext);
            DrawEndPoint();
            DrawLine(drawingContext);
            DrawCurveZone(drawingContext);
        }



        private void DiagramBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void DrawCurveZone(DrawingContext g)
        {
            StreamGeometry streamGeometry = new StreamGeometry();
            using (var context = streamGeometry.Open())
            {
                // The figure runs along the curve, then down to the bottom-right and back along
                // the bottom edge. Those two edges pass false for stroke, so the 2-pixel pen
                // outlines only the curve while the whole area is filled.
                context.BeginFigure(_ppStart.Point, true);
                context.LineTo(_ppThreshold.Point, true);
                context.LineTo(_ppEnd.Point, true);
                context.LineTo(new Point(CoordinateRect.Right, CoordinateRect.Bottom), false);
                context.LineTo(new Point(CoordinateRect.Left, CoordinateRect.Bottom), false);

                // The same brush serves as fill and pen; Bypass picks the alternative colour.
                var brush = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
                if (Bypass)
                {
                    brush = new SolidColorBrush(ColorScheme.DiagramPassCurveColor, 1);
                }
                g.DrawGeometry(brush, new Pen(brush, 2),
                    streamGeometry);
            }
        }

        private void DrawEndPoint()
        {
            // Y uses the threshold level, so the curve stays flat from the knee to the right edge;
            // only Point is set here, and Rect keeps its earlier value.
            _ppEnd.Point = new Point(GetX(MaxX), GetY(Threshold));
        }

        private void DrawLine(DrawingContext g)
        {
            SolidColorBrush brush = new SolidColorBrush(ColorScheme.ConnectLineColor, 1);
            g.DrawLine(new Pen(brush, 1.5), _ppStart.Point, _ppThreshold.Point);
            g.DrawLine(new Pen(brush, 1.5), _ppThreshold.Point, _ppEnd.Point);
        }

        private void DrawStartPoint()
        {
            _ppStart.Point = new Point(CoordinateRect.Left, CoordinateRect.Bottom);
        }

        private void DrawThresholdPoint(DrawingContext g)
        {
            // Both coordinates come from Threshold, which puts the knee where output equals input;
            // with Threshold -20 the knee sits at input -20 and output -20.
            double x1 = GetX(Threshold);
            double y1 = GetY(Threshold);
            _ppThreshold.Point = new Point(x1, y1);
            _ppThreshold.Rect = new Rect(x1 - PointWidth / 2, y1 - PointWidth / 2, PointWidth, PointWidth);
            var innerRectBound = new Rect(x1 - PointInnerWidth / 2, y1 - PointInnerWidth / 2,
                PointInnerWidth, PointInnerWidth);

            //画点
            if (CanChangeValue)
            {
                var outerCircle = new EllipseGeometry(_ppThreshold.Rect);
                var innerCircle = new EllipseGeometry(innerRectBound);
                // EvenOdd cancels the overlap of the two circles, so this fill paints only the
                // ring between the outer and inner diameters; the inner circle is filled next on
                // its own.
                GeometryGroup group = new GeometryGroup { FillRule = FillRule.EvenOdd };
                group.Children.Add(outerCircle);
                group.Children.Add(innerCircle);
                var pColor = ColorScheme.PointColor;
                // The ring takes the focus colour while the knee is the picked point, which is why
                // a press invalidates.
                if (_currentPtParam != null && _currentPtParam.Equals(_ppThreshold))
                {
                    pColor = ColorScheme.FocusPointColor;
                }

                g.DrawGeometry(new SolidColorBrush(pColor, 1),
                    new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1), 1), group);
                g.DrawGeometry(new SolidColorBrush(Color.FromArgb(2, 4, 2, 43), 1),
                    new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1), 1), innerCircle);
            }
        }

        private void LimiterDiagram_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            this._isMouseDown = false;
        }

        private void LimiterDiagram_PointerMoved(object sender, PointerEventArgs e)
        {
            if (CanChangeValue)
            {
                if (_isMouseDown)
                {
                    //根据鼠标位置坐标来设置对应点的坐标
                    if (_currentPtParam != null)
                    {
                        if (_currentPtParam.Equals(_ppThreshold))
                        {
                            // Only the vertical position counts: GetdB turns the pointer Y into a
                            // level, and the Threshold setter clamps it before the change handler
                            // redraws.
                            Threshold = GetdB(e.GetPosition(this).Y);
                        }
                        //更新
                        InvalidateVisual();
                    }
                }
            }
        }

        private void LimiterDiagram_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (CanChangeValue)
            {
                // Clearing the selection first means a press outside both markers leaves nothing
                // picked, so later moves change nothing.
                this._currentPtParam = null;
                this._isMouseDown = true;
                // The hit test uses the rectangle from the last render, PointWidth across and
                // centred on the knee.
                if (_ppThreshold.Rect.Contains(e.GetPosition(this)))
                {
                    _currentPtParam = this._ppThreshold;
                    e.Handled = true;
                }
                else if (_ppEnd.Rect.Contains(e.GetPosition(this)))
                {
                    _currentPtParam = this._ppEnd;
                    e.Handled = true;
                }
                InvalidateVisual();
            }
        }

        #endregion 私有成员函数

        #region 辅助类

        /// <summary>Hooks the pointer handlers that drag the curve's points.</summary>
        private void RegistEvent()
        {
            PointerPressed += LimiterDiagram_PointerPressed;
            PointerMoved += LimiterDiagram_PointerMoved;
            PointerReleased += LimiterDiagram_PointerReleased;
            SizeChanged += DiagramBase_SizeChanged;
        }

        /// <summary>
        /// 点参数类
        /// </summary>
        public class PointParam
        {
            /// <summary>
            /// Point is the drawing position, and Rect is the hit area that pointer presses test
            /// against.
            /// </summary>
            public Point Point;
            public Rect Rect;
        }

        #endregion 辅助类
    }
}
