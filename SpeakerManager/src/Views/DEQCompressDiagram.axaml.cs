/*
 * Plots a dynamic equaliser stage's input-to-output gain curve as a filled shape over a dashed 1:1
 * diagonal, and lets the user drag the threshold and end handles. A change to any of the five
 * styled properties invalidates the control. Render then has GetThreadPoint recompute the pixel
 * positions of the start, threshold, max-effect and end points before DrawLine and DrawCurveZone
 * read them. The pointer handlers hit-test the handle rectangles cached by the last render and
 * write Threshold or Ratio back, which triggers the next render. The PointParam fields are the
 * mutable state shared between rendering and input.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Layout;
using System;
using System.Linq;

namespace SpeakerManager.Views;
/// <summary>
/// Each value property below re-renders the whole diagram when it changes, through the class
/// handlers in the static constructor.
/// </summary>
public class DEQCompressDiagram : DiagramBase
{
    /// <summary>
    /// Only switches the fill colour of the curve zone in DrawCurveZone; the point geometry is
    /// computed the same either way.
    /// </summary>
    public static readonly StyledProperty<bool> BypassProperty = AvaloniaProperty.Register<DiagramBase, bool>(
        nameof(Bypass),
        false);
    public bool Bypass
    {
        get { return GetValue(BypassProperty); }
        set { SetValue(BypassProperty, value); }
    }

    /// <summary>
    /// Chooses which of the four branches in GetThreadPoint places the start, end and max-effect
    /// points. The default is BoostAbove.
    /// </summary>
    public static readonly StyledProperty<CompressMode> ModeProperty = AvaloniaProperty.Register<DiagramBase, CompressMode>(
        nameof(Mode),
        CompressMode.BoostAbove);
    public CompressMode Mode
    {
        get { return GetValue(ModeProperty); }
        set { SetValue(ModeProperty, value); }
    }

    /// <summary>
    /// Upper limit on the boost or cut, in the same units as the axes. It is only used when Ratio
    /// is greater than 1; the default is 18.
    /// </summary>
    public static readonly StyledProperty<double> MaxEffectProperty = AvaloniaProperty.Register<DiagramBase, double>(
        nameof(MaxEffect),
        18);
    public double MaxEffect
    {
        get { return GetValue(MaxEffectProperty); }
        set { SetValue(MaxEffectProperty, value); }
    }

    /// <summary>
    /// At the default of 1 the curve lies on the diagonal, and no max-effect point is computed. Any
    /// Ratio of 1 or less takes the plain branch in every mode.
    /// </summary>
    public static readonly StyledProperty<double> RatioProperty = AvaloniaProperty.Register<DiagramBase, double>(
        nameof(Ratio),
        1);
    public double Ratio
    {
        get { return GetValue(RatioProperty); }
        set { SetValue(RatioProperty, value); }
    }

    public static readonly StyledProperty<double> ThresholdProperty = AvaloniaProperty.Register<DiagramBase, double>(
        nameof(Threshold),
        0);
    /// <summary>
    /// The setter clamps the value into MinX..MaxX. Code that calls SetValue(ThresholdProperty, …)
    /// directly skips this clamp.
    /// </summary>
    public double Threshold
    {
        get { return GetValue(ThresholdProperty); }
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
            SetValue(ThresholdProperty, value);
        }
    }

    /// <summary>
    /// Sets the axis label lists: X runs from -60 to 0, and Y is listed from 0 down to -60.
    /// </summary>
    public DEQCompressDiagram()
    {
        InitializeComponent();
        XArray = "-60,-45,-30,-15,0";
        YArray = "0,-15,-30,-45,-60";
        PointerPressed += Diagram_PointerPressed;
        PointerMoved += Diagram_PointerMoved;
        PointerReleased += Diagram_PointerReleased;
    }

    /// <summary>
    /// Each handler only invalidates the visual, so every recalculation of the points happens
    /// lazily in the next Render.
    /// </summary>
    static DEQCompressDiagram()
    {
        BypassProperty.Changed.AddClassHandler<DEQCompressDiagram>((diagramBase, ea) =>
        {
            diagramBase.InvalidateVisual();
        });
        ThresholdProperty.Changed.AddClassHandler<DEQCompressDiagram>((diagramBase, ea) =>
        {
            diagramBase.InvalidateVisual();
        });
        RatioProperty.Changed.AddClassHandler<DEQCompressDiagram>((diagramBase, ea) =>
        {
            diagramBase.InvalidateVisual();
        });
        ModeProperty.Changed.AddClassHandler<DEQCompressDiagram>((diagramBase, ea) =>
        {
            diagramBase.InvalidateVisual();
        });
        MaxEffectProperty.Changed.AddClassHandler<DEQCompressDiagram>((diagramBase, ea) =>
        {
            diagramBase.InvalidateVisual();
        });
    }

    /// <summary>
    /// The handle currently selected by a press. It stays set after release, so the drawn point
    /// keeps its focus colour until the next press.
    /// </summary>
    PointParam _currentPtParam;
    bool _isMouseDown;
    /// <summary>
    /// Pixel positions of the curve's corners. The end and threshold points also carry hit
    /// rectangles; the start and max-effect points are never hit-tested.
    /// </summary>
    readonly PointParam _ppEnd = new PointParam();
    readonly PointParam _ppStart = new PointParam();
    readonly PointParam _ppThreshold = new PointParam();
    readonly PointParam _ppMaxEffect = new PointParam();

    public void InitializeComponent()
    {

    }
    /// <summary>
    /// The points must be computed before the draw calls, because they all read the PointParam
    /// fields that GetThreadPoint fills.
    /// </summary>
    public override void Render(DrawingContext drawingContext)
    {
        base.Render(drawingContext);
        GetThreadPoint();
        DrawLine(drawingContext);
        DrawCurveZone(drawingContext);
        DrawThresholdPoint(drawingContext);
        DrawEndPoint(drawingContext);
    }

    /// <summary>
    /// Converts Threshold, Ratio, Mode and MaxEffect into pixel points, using GetX and GetY for
    /// values and CoordinateRect edges for the fixed corners.
    /// </summary>
    private void GetThreadPoint()
    {
        double ppMaxEffectX = GetX(MaxEffect);
        double ppMaxEffectY = GetX(MaxEffect);
        double ppEndX = GetX(MaxX);
        double ppEndY = GetY(Threshold + (GetMaxFreq() - Threshold) / Ratio);
        // Gives the plain ratio outputs at the two ends of the range. For example, with Threshold
        // -30, Ratio 2 and MinY -60, minOutY = -30 + (-30)/2 = -45.
        double maxOutY = Threshold + (GetMaxFreq() - Threshold) / Ratio;
        double minOutY = (Threshold + (MinY - Threshold) / Ratio);

        switch (Mode)
        {
            // Below modes start at the top-right corner and follow the diagonal down to the
            // threshold, then bend toward the left edge.
            case CompressMode.BoostBelow:
                ppEndX = CoordinateRect.Left;
                ppEndY = GetY(minOutY);
                _ppStart.Point = new Point(CoordinateRect.Right, CoordinateRect.Top);
                if (Ratio > 1)
                {
                    // With MaxEffect 18 and Ratio 3, K = 9, so the knee point sits at input -30-27
                    // = -57 with output -30-9 = -39. That is a boost of exactly 18, reached with
                    // slope 1/Ratio from the threshold.
                    double K = (MaxEffect / (Ratio - 1));//斜率
                    double maxDemValue = (Threshold - K * Ratio);//最大衰减点dem值
                    double maxEffectLineOutGain = (Threshold - K);//最大衰减线满不超过衰减的倍头
                    // The difference is K·(Ratio-1), which always equals MaxEffect. Beyond the
                    // knee the curve runs parallel to the diagonal, offset by MaxEffect, and meets
                    // the left edge at MinY + MaxEffect.
                    double maxEffectLineOutGainDis = maxEffectLineOutGain - maxDemValue;
                    double minOutValue = (MinY + maxEffectLineOutGainDis);
                    // If the knee falls off the chart, the end point falls back to the plain ratio
                    // output, as if there were no cap.
                    if (maxDemValue < MinX || maxEffectLineOutGain < MinY)
                    {
                        ppEndY = GetY(minOutY);
                    }
                    else
                    {
                        ppEndY = GetY(minOutValue);
                    }
                    ppMaxEffectX = GetX(maxDemValue);
                    ppMaxEffectY = GetY(maxEffectLineOutGain);
                    _ppMaxEffect.Point = new Point(ppMaxEffectX, ppMaxEffectY);
                }
                else
                {
                    ppEndY = GetY(minOutY);
                    // (0,0) marks the max-effect point as absent; DrawLine checks for it and then
                    // draws only two segments.
                    _ppMaxEffect.Point = new Point(0, 0);
                }
                _ppEnd.Point = new Point(ppEndX, ppEndY);
                break;
            // The boost geometry mirrored across the diagonal. The same K gives input Threshold-K
            // and output Threshold-K·Ratio (-39 and -57 in the example), an 18 cut, and the end
            // point sits on the bottom edge.
            case CompressMode.CutBelow:
                ppEndX = GetX(minOutY);
                ppEndY = CoordinateRect.Bottom;

                _ppStart.Point = new Point(CoordinateRect.Right, CoordinateRect.Top);
                if (Ratio > 1)
                {
                    double K = (MaxEffect / (Ratio - 1));//斜率
                    double maxDemValue = (Threshold - K * Ratio);//最大衰减点dem值
                    double maxEffectLineOutGain = (Threshold - K);//最大衰减线满不超过衰减的倍头
                    double maxEffectLineOutGainDis = (maxEffectLineOutGain - maxDemValue);
                    // The capped line reaches the bottom edge at input MinX + MaxEffect; the
                    // condition below swaps the axes to match the mirroring.
                    double minOutValue = (MinX + maxEffectLineOutGainDis);
                    if (maxEffectLineOutGain < MinX || maxDemValue < MinY)
                    {
                        ppEndX = GetX(minOutY);
                    }
                    else
                    {
                        ppEndX = GetX(minOutValue);
                    }

                    ppMaxEffectX = GetX(maxEffectLineOutGain);
                    ppMaxEffectY = GetY(maxDemValue);

                    _ppMaxEffect.Point = new Point(ppMaxEffectX, ppMaxEffectY);
                }
                else
                {
                    ppEndX = GetX(minOutY);
                    _ppMaxEffect.Point = new Point(0, 0);
                }

                _ppEnd.Point = new Point(ppEndX, ppEndY);
                break;
            // Above modes start at the bottom-left corner and rise along the diagonal to the
            // threshold. With Threshold -30, Ratio 3 and MaxEffect 18, the knee is at input -21
            // and output -3, an 18 boost.
            case CompressMode.BoostAbove:
                _ppStart.Point = new Point(CoordinateRect.Left, CoordinateRect.Bottom);
                ppEndY = CoordinateRect.Top;
                if (Ratio > 1)
                {
                    double K = (MaxEffect / (Ratio - 1));//斜率
                    double peakDemValue = (K * Ratio + Threshold);//峰值点dem值
                    double maxDemValue = (K + Threshold);//最大衰减点dem值
                    double maxEffectLineOutGain = (peakDemValue - maxDemValue);
                    // The capped line runs parallel to the diagonal, so it meets the top edge at
                    // input MaxX - MaxEffect.
                    double maxOutValue = (MaxX - maxEffectLineOutGain);
                    if (maxDemValue > MaxX || peakDemValue > MaxY)
                    {
                        ppEndX = GetX(maxOutY);
                    }
                    else
                    {
                        ppEndX = GetX(maxOutValue);
                    }

                    ppMaxEffectX = GetX(maxDemValue);
                    ppMaxEffectY = GetY(peakDemValue);

                    _ppMaxEffect.Point = new Point(ppMaxEffectX, ppMaxEffectY);
                }
                else
                {
                    ppEndX = GetX(maxOutY);
                    _ppMaxEffect.Point = new Point(0, 0);
                }
                _ppEnd.Point = new Point(ppEndX, ppEndY);
                break;
            // Mirror of BoostAbove: the knee is at input -3 and output -21 in the same example, so
            // the cut reaches MaxEffect. The end point sits on the right edge at output MaxY -
            // MaxEffect.
            case CompressMode.CutAbove:
                _ppStart.Point = new Point(CoordinateRect.Left, CoordinateRect.Bottom);
                ppEndX = GetX(MaxX);
                if (Ratio > 1)
                {
                    double K = (MaxEffect / (Ratio - 1));//斜率
                    double peakDemValue = (K * Ratio + Threshold);//峰值点dem值
                    double maxDemValue = (K + Threshold);//最大衰减点dem值
                    double maxEffectLineOutGain = (peakDemValue - maxDemValue);
                    double maxOutValue = (MaxY - maxEffectLineOutGain);

                    if (peakDemValue > MaxX || maxDemValue > MaxY)
                    {
                        ppEndY = GetY(maxOutY);
                    }
                    else
                    {
                        ppEndY = GetY(maxOutValue);
                    }

                    ppMaxEffectX = GetX(peakDemValue);
                    ppMaxEffectY = GetY(maxDemValue);
                    _ppMaxEffect.Point = new Point(ppMaxEffectX, ppMaxEffectY);
                }
                else
                {
                    ppEndY = GetY(maxOutY);
                    _ppMaxEffect.Point = new Point(0, 0);
                }

                _ppEnd.Point = new Point(ppEndX, ppEndY);
                break;
            // Any other Mode leaves the start, end and max-effect points at the values from the
            // previous render.
            default:
                break;
        }
        // The hit box is a PointWidth square centred on the point. DrawEndPoint reuses it as the
        // outer circle.
        _ppEnd.Rect = new Rect(_ppEnd.Point.X - PointWidth / 2, _ppEnd.Point.Y - PointWidth / 2, PointWidth, PointWidth);
        // The threshold point always lies on the diagonal, because input and output are equal
        // there.
        double thresholdPointX = GetX(Threshold);
        double thresholdPointY = GetY(Threshold);

        _ppThreshold.Point = new Point(thresholdPointX, thresholdPointY);
        _ppThreshold.Rect = new Rect(thresholdPointX - PointWidth / 2, thresholdPointY - PointWidth / 2, PointWidth, PointWidth);
    }
    /// <summary>
    /// Hit-tests against the rectangles from the last render. A press outside both handles still
    /// sets _isMouseDown, but leaves no selection.
    /// </summary>
    private void Diagram_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _currentPtParam = null;
        _isMouseDown = true;
        // The threshold handle is tested first, so it wins where the two hit boxes overlap.
        if (CanChangeValue && _ppThreshold.Rect.Contains(e.GetPosition(this)))
        {
            _currentPtParam = _ppThreshold;
            e.Handled = true;
        }
        else if (CanChangeValue && _ppEnd.Rect.Contains(e.GetPosition(this)))
        {
            _currentPtParam = _ppEnd;
            e.Handled = true;
        }

        InvalidateVisual();
    }

    /// <summary>
    /// Dragging needs both a press and a selected handle; moves after release return early because
    /// _isMouseDown is false.
    /// </summary>
    private void Diagram_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_isMouseDown || _currentPtParam == null)
        {
            return;
        }

        if (_currentPtParam.Equals(_ppThreshold))
        {
            // Only the pointer's vertical position is used. GetdB's result is truncated to a whole
            // number, and the Threshold setter then clamps it.
            Threshold = (Int32)GetdB(e.GetPosition(this).Y);
        }
        else if (_currentPtParam.Equals(_ppEnd))
        {
            // Only a pointer on the end handle's side of the threshold point counts; this keeps the
            // denominator positive and non-zero.
            Point pos = e.GetPosition(this);
            switch (Mode)
            {
                case CompressMode.BoostAbove:
                    if (pos.X > _ppThreshold.Point.X)
                    {
                        Ratio = (_ppThreshold.Point.Y - CoordinateRect.Top) / (pos.X - _ppThreshold.Point.X);
                    }
                    break;
                case CompressMode.BoostBelow:
                    if (pos.Y > _ppThreshold.Point.Y)
                    {
                        Ratio = (_ppThreshold.Point.X - CoordinateRect.Left) / (pos.Y - _ppThreshold.Point.Y);
                    }
                    break;
                case CompressMode.CutBelow:
                    if (pos.X < _ppThreshold.Point.X)
                    {
                        Ratio = (CoordinateRect.Bottom - _ppThreshold.Point.Y) / (_ppThreshold.Point.X - pos.X);
                    }
                    break;
                default:
                    if (_ppThreshold.Point.Y > pos.Y)
                    {
                        // Ratio is a ratio of pixel distances. For example, with the threshold 200 px from
                        // the right edge and the pointer 50 px above it, Ratio becomes 4. Each Mode uses
                        // the distances along the edge its end point lies on.
                        Ratio = (CoordinateRect.Right - _ppThreshold.Point.X) / (_ppThreshold.Point.Y - pos.Y);
                    }
                    break;
            }
        }

        InvalidateVisual();
    }

    private void Diagram_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _isMouseDown = false;

    }

    /// <summary>
    /// Fills the region enclosed by the start, threshold and end points and the bottom edge. The
    /// pen strokes only the curve segments.
    /// </summary>
    private void DrawCurveZone(DrawingContext g)
    {
        var sg = new StreamGeometry();
        using (var context = sg.Open())
        {
            context.BeginFigure(_ppStart.Point, true);
            context.LineTo(_ppThreshold.Point, true);
            context.LineTo(_ppEnd.Point, true);
            // The two bottom-edge legs are passed with isStroked false, so they close the fill
            // without drawing an outline along the axis.
            bool below = Mode == CompressMode.BoostBelow || Mode == CompressMode.CutBelow;
            context.LineTo(new Point(below ? CoordinateRect.Left : CoordinateRect.Right, CoordinateRect.Bottom), false);
            context.LineTo(new Point(below ? CoordinateRect.Right : CoordinateRect.Left, CoordinateRect.Bottom), false);
            var fillB = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
            if (Bypass)
            {
                fillB = new SolidColorBrush(ColorScheme.DiagramPassCurveColor, 1);
            }

            g.DrawGeometry(fillB, new Pen(fillB, 2), sg);
        }
    }

    /// <summary>
    /// Draws the end handle as a ring, and only while CanChangeValue allows editing.
    /// </summary>
    private void DrawEndPoint(DrawingContext g)
    {
        var innerRect = new Rect(_ppEnd.Point.X - PointInnerWidth / 2, _ppEnd.Point.Y - PointInnerWidth / 2, PointInnerWidth, PointInnerWidth);
        if (CanChangeValue)
        {
            var outerCircle = new EllipseGeometry(_ppEnd.Rect);
            var innerCircle = new EllipseGeometry(innerRect);
            // EvenOdd leaves the inner circle unfilled, which turns the two ellipses into an
            // annulus.
            var geometryGroup = new GeometryGroup() { FillRule = FillRule.EvenOdd };
            geometryGroup.Children.Add(outerCircle);
            geometryGroup.Children.Add(innerCircle);

            var fillColor = ColorScheme.PointColor;
            if (_currentPtParam != null && _currentPtParam.Equals(_ppEnd))
            {
                fillColor = ColorScheme.FocusPointColor;
            }

            g.DrawGeometry(new SolidColorBrush(fillColor, 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor), 1), geometryGroup);
        }
    }

    /// <summary>
    /// Draws the dashed 1:1 reference diagonal, then the curve. The knee is included only when the
    /// max-effect point is set and lies strictly inside CoordinateRect.
    /// </summary>
    private void DrawLine(DrawingContext g)
    {
        var dottedPen = new Pen(new SolidColorBrush(ColorScheme.LineColor), 1.5, DashStyle.DashDotDot);
        g.DrawLine(dottedPen, new Point(CoordinateRect.Left, CoordinateRect.Bottom), new Point(CoordinateRect.Right, CoordinateRect.Top));
        var linePen = new Pen(new SolidColorBrush(ColorScheme.ConnectLineColor), 1.5);

        // Rejects the (0,0) marker and any knee outside the plot area; in either case the curve
        // goes straight from the threshold to the end point.
        if (_ppMaxEffect.Point.X != 0 && _ppMaxEffect.Point.Y != 0 &&
            _ppMaxEffect.Point.X < CoordinateRect.Right && _ppMaxEffect.Point.Y > CoordinateRect.Top &&
            _ppMaxEffect.Point.X > CoordinateRect.Left && _ppMaxEffect.Point.Y < CoordinateRect.Bottom)
        {
            g.DrawLine(linePen, _ppStart.Point, _ppThreshold.Point);
            g.DrawLine(linePen, _ppThreshold.Point, _ppMaxEffect.Point);
            g.DrawLine(linePen, _ppMaxEffect.Point, _ppEnd.Point);
        }
        else
        {
            g.DrawLine(linePen, _ppStart.Point, _ppThreshold.Point);
            g.DrawLine(linePen, _ppThreshold.Point, _ppEnd.Point);
        }
    }

    /// <summary>
    /// Only resets the start point to the top-right corner; it draws nothing.
    /// </summary>
    private void DrawStartPoint()
    {
        _ppStart.Point = new Point(CoordinateRect.Right, CoordinateRect.Top);
    }

    /// <summary>
    /// Same ring drawing as DrawEndPoint, centred on the threshold point, with the focus colour
    /// while it is the selected handle.
    /// </summary>
    private void DrawThresholdPoint(DrawingContext g)
    {
        var innerRect = new Rect(_ppThreshold.Point.X - PointInnerWidth / 2, _ppThreshold.Point.Y - PointInnerWidth / 2, PointInnerWidth, PointInnerWidth);
        if (CanChangeValue)
        {
            var outerCircle = new EllipseGeometry(_ppThreshold.Rect);
            var innerCircle = new EllipseGeometry(innerRect);
            var geometryGroup = new GeometryGroup() { FillRule = FillRule.EvenOdd };
            geometryGroup.Children.Add(outerCircle);
            geometryGroup.Children.Add(innerCircle);

            var fillColor = ColorScheme.PointColor;
            if (_currentPtParam != null && _currentPtParam.Equals(_ppThreshold))
            {
                fillColor = ColorScheme.FocusPointColor;
            }

            g.DrawGeometry(new SolidColorBrush(fillColor, 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor), 1), geometryGroup);
        }
    }

    /// <summary>
    /// A class rather than a struct, so the handle comparisons with Equals compare these field
    /// instances by reference.
    /// </summary>
    public class PointParam
    {
        public Point Point;
        public Rect Rect;
    }
}
