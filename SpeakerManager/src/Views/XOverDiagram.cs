/*
 * Draws a channel's crossover response and lets the user drag markers to retune it. On every
 * render, GetEqData asks Filters.Filters_freqz for the high-pass and low-pass responses of the
 * current XOverModel, turns them into screen points, and stores them in the three point lists.
 * DrawCurve then fills exactly one of the high, low or summed curves. The H and L markers are
 * drawn last, and drawing them also updates their hit rectangles. Pointer press uses those
 * rectangles to pick a drag mode, pointer move writes new cutoff frequencies into the view model,
 * and the view model's PropertyChanged subscriptions call InvalidateVisual, which runs the whole
 * cycle again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using SpeakerManager.ViewModels;

namespace SpeakerManager.Views;

public class XOverDiagram : DiagramBase
{
    public enum ParamType
    {
        BqHigh,

        BqLow,

        BqMiddLe
    }

    /// <summary>
    /// Marker state: Freq and Gain are its chart position, and Point and RectPoint are the pixel
    /// centre and hit area written each time the marker is drawn.
    /// </summary>
    public class XOverPointParam
    {
        public float Freq;

        public double Gain;

        public ParamType ParamType;

        public Point Point;

        public Rect RectPoint;
    }

    /// <summary>
    /// Screen-space high-pass response, cleared and rebuilt by GetEqData on every render and read
    /// by DrawHighpassCurve.
    /// </summary>
    private readonly List<Point> _listHighPoints = new();

    /// <summary>
    /// Screen-space sum of both responses, used when both filters or neither filter is enabled.
    /// </summary>
    private readonly List<Point> _sumListPoints = new();

    private readonly List<Point> _listLowPoints = new();

    private readonly Stopwatch _stopwatchTimer;

    /// <summary>
    /// Marker objects stay null until the first render creates them in GetEqData, which is why
    /// OnPointerPressed checks them for null.
    /// </summary>
    private XOverPointParam _highGain;

    private bool _isHighGainMouseDown;

    private bool _isLowGainMouseDown;

    private bool _isMiddleMouseDown;

    private double _lastHighGainY;

    private double _lastLowGainY;

    /// <summary>
    /// Pixel X of the previous middle-drag step; each move turns the distance from it into a
    /// frequency offset.
    /// </summary>
    private double _lastMiddleX;
    private double _lastHighX;
    private double _lastLowX;
    private XOverPointParam _lowGain;

    private XOverPointParam _middle;

    /// <summary>
    /// Stopwatch milliseconds captured at the latest drag move.
    /// </summary>
    private long _tickCount;

    private XOverViewModel _xOverModel;

    /// <summary>
    /// Axis strings are set before InitializeComponent, which sets YArray again and turns on
    /// CanChangeValue so the markers are drawn and draggable. A default output-channel model is
    /// assigned so XOverModel is never null when Render runs.
    /// </summary>
    public XOverDiagram()
    {
        IsEqDiagram = true;
        IsDrawSpectrum = true;
        RightYArray = "-80,-70,-60,-50,-40,-30,-20,-10,0";
        IsDrawRightMark = true;
        XArray =
            "20, 30, 40, 50, 60, 70, 80, 90,100,200,300,400,500,600,700,800,900,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000,20000";
        YArray = "-42,-36, -30, -24, -18, -12,-6,0,6";
        InitializeComponent();
        _stopwatchTimer = new Stopwatch();
        _stopwatchTimer.Start();
        XOverModel = new XOverViewModel("XOver", new ChannelViewModel(0, ChannelViewModelType.Output, false), false);
        XOverModel.PropertyChanged += XOverModel_PropertyChanged;
    }

    private void XOverModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        Obj_PropertyChanged(sender, e);
    }

    private void XOverModelFilterType_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        Obj_PropertyChanged(sender, e);
    }

    public XOverViewModel XOverModel
    {
        get => _xOverModel;

        set
        {
            if (_xOverModel != null)
            {
                _xOverModel.PropertyChanged -= XOverModel_PropertyChanged;
                _xOverModel.HighPass.PropertyChanged -= XOverModel_PropertyChanged;
                _xOverModel.LowPass.PropertyChanged -= XOverModel_PropertyChanged;
                _xOverModel.HighPass.Gain.PropertyChanged -= XOverModel_PropertyChanged;
                _xOverModel.HighPass.Frequency.PropertyChanged -= XOverModel_PropertyChanged;
                _xOverModel.HighPass.Enable.PropertyChanged -= XOverModel_PropertyChanged;
                _xOverModel.LowPass.Gain.PropertyChanged -= XOverModel_PropertyChanged;
                _xOverModel.LowPass.Frequency.PropertyChanged -= XOverModel_PropertyChanged;
                _xOverModel.LowPass.Enable.PropertyChanged -= XOverModel_PropertyChanged;
            }

            _xOverModel = value;
            XOverModelChanged();
        }
    }

    /// <summary>
    /// Subscribes to the nested high-pass and low-pass objects and to their Gain, Frequency and
    /// Enable values, so any change to them reaches Obj_PropertyChanged and redraws the chart.
    /// </summary>
    private void XOverModelChanged()
    {
        XOverModel.HighPass.PropertyChanged += XOverModel_PropertyChanged;
        XOverModel.LowPass.PropertyChanged += XOverModel_PropertyChanged;
        XOverModel.HighPass.Gain.PropertyChanged += XOverModel_PropertyChanged;
        XOverModel.HighPass.Frequency.PropertyChanged += XOverModel_PropertyChanged;
        XOverModel.HighPass.Enable.PropertyChanged += XOverModel_PropertyChanged;
        XOverModel.LowPass.Gain.PropertyChanged += XOverModel_PropertyChanged;
        XOverModel.LowPass.Frequency.PropertyChanged += XOverModel_PropertyChanged;
        XOverModel.LowPass.Enable.PropertyChanged += XOverModel_PropertyChanged;
        InvalidateVisual();
    }

    public void InitializeComponent()
    {
        YArray = "-42,-36, -30, -24, -18, -12,-6,0,6";
        CanChangeValue = true;
    }

    /// <summary>
    /// InvalidateVisual is what refreshes the data, because the responses are recomputed inside
    /// Render and not here.
    /// </summary>
    public void Obj_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        UpdateParam();
        InvalidateVisual();
    }

    /// <summary>
    /// Order matters: base.Render draws the grid, GetEqData must fill the point lists before
    /// DrawCurve reads them, and the markers go last so they sit on top with fresh hit rectangles.
    /// </summary>
    public override void Render(DrawingContext drawingContext)
    {
        base.Render(drawingContext);
        GetEqData();
        DrawCurve(drawingContext);
        if (CanChangeValue) DrawPoints(drawingContext);
    }

    /// <summary>
    /// Only high-pass enabled draws the high curve and only low-pass enabled draws the low curve.
    /// Both enabled, or neither, draws the sum; with neither enabled every sum value is 0, so a
    /// flat 0 line is drawn.
    /// </summary>
    private void DrawCurve(DrawingContext g)
    {
        if (XOverModel.HighPass.Enable.Value && !XOverModel.LowPass.Enable.Value)
        {
            DrawHighpassCurve(g);
        }
        else if (!XOverModel.HighPass.Enable.Value && XOverModel.LowPass.Enable.Value)
        {
            DrawLowpassCurve(g);
        }
        else
        {
            DrawSumCurve(g);
        }
    }

    /// <summary>
    /// Builds a closed area under the curve. Points lying exactly on the GetY(MinY) or GetY(MaxY)
    /// pixel row are joined without a stroke, so no outline runs along the clamped edges. The
    /// figure is closed through the bottom corners with unstroked lines, so only the curve itself
    /// gets the 1.5 px pen.
    /// </summary>
    private void DrawHighpassCurve(DrawingContext g)
    {
        if (_listHighPoints.Count <= 0) return;

        var fillGeometry = new StreamGeometry();
        using (var ctx = fillGeometry.Open())
        {
            ctx.BeginFigure(_listHighPoints.First(), true);
            for (var i = 0; i < _listHighPoints.Count; i++)
            {
                var point = _listHighPoints[i];
                if (point.Y == GetY(MinY) || point.Y == GetY(MaxY))
                    ctx.LineTo(_listHighPoints[i], false);
                else
                    ctx.LineTo(_listHighPoints[i], true);
            }

            ctx.LineTo(new Point(CoordinateRect.Right, CoordinateRect.Bottom), false);
            ctx.LineTo(new Point(CoordinateRect.Left, CoordinateRect.Bottom), false);
            var background = new SolidColorBrush(ColorScheme.DiagramPassCurveColor);
            var point2 = new SolidColorBrush(ColorScheme.ConnectLineColor);
            if (XOverModel.HighPass.Enable.Value)
                background = new SolidColorBrush(ColorScheme.DiagramCurveColor);
            g.DrawGeometry(background, new Pen(point2, 1.5), fillGeometry);
        }
    }

    /// <summary>
    /// Built the same way as the high-pass area. It is filled with DiagramCurveColor only when both
    /// filters are on, so when both are off it keeps DiagramPassCurveColor.
    /// </summary>
    private void DrawSumCurve(DrawingContext g)
    {
        if (_sumListPoints.Count <= 0) return;

        var fillGeometry = new StreamGeometry();
        using (var ctx = fillGeometry.Open())
        {
            ctx.BeginFigure(_sumListPoints.First(), true);
            for (var i = 0; i < _sumListPoints.Count; i++)
            {
                var point = _sumListPoints[i];
                if (point.Y == GetY(MinY) || point.Y == GetY(MaxY))
                    ctx.LineTo(_sumListPoints[i], false);
                else
                    ctx.LineTo(_sumListPoints[i], true);
            }

            ctx.LineTo(new Point(CoordinateRect.Right, CoordinateRect.Bottom), false);
            ctx.LineTo(new Point(CoordinateRect.Left, CoordinateRect.Bottom), false);
            var background = new SolidColorBrush(ColorScheme.DiagramPassCurveColor);
            var point2 = new SolidColorBrush(ColorScheme.ConnectLineColor);
            if (XOverModel.HighPass.Enable.Value && XOverModel.LowPass.Enable.Value)
                background = new SolidColorBrush(ColorScheme.DiagramCurveColor);
            g.DrawGeometry(background, new Pen(point2, 1.5), fillGeometry);
        }
    }

    /// <summary>
    /// Same fill-and-outline construction as the high-pass curve, coloured by the low-pass Enable
    /// flag.
    /// </summary>
    private void DrawLowpassCurve(DrawingContext g)
    {
        if (_listLowPoints.Count <= 0) return;

        var fillGeometry = new StreamGeometry();
        using (var ctx = fillGeometry.Open())
        {
            ctx.BeginFigure(_listLowPoints.First(), true);
            foreach (var point2 in _listLowPoints)
            {
                var point = point2;
                if (point.Y == GetY(MinY) || point.Y == GetY(MaxY))
                    ctx.LineTo(point2, false);
                else
                    ctx.LineTo(point2, true);
            }

            ctx.LineTo(new Point(CoordinateRect.Right, CoordinateRect.Bottom), false);
            ctx.LineTo(new Point(CoordinateRect.Left, CoordinateRect.Bottom), false);
            var background = new SolidColorBrush(ColorScheme.DiagramPassCurveColor);
            var pointBrush = new SolidColorBrush(ColorScheme.ConnectLineColor);
            if (XOverModel.LowPass.Enable.Value) background = new SolidColorBrush(ColorScheme.DiagramCurveColor);
            g.DrawGeometry(background, new Pen(pointBrush, 1.5), fillGeometry);
        }
    }

    /// <summary>
    /// Hit tests run in the order middle, high, low, so the first rectangle that contains the
    /// pointer wins when rectangles overlap. Capturing the pointer keeps move and release events
    /// coming while the drag leaves the control.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (_middle != null && _middle.RectPoint.Contains(e.GetPosition(this)))
        {
            _isMiddleMouseDown = true;
            _lastMiddleX = e.GetPosition(this).X;
            e.Handled = true;
            e.Pointer.Capture(this);
        }
        else if (_highGain != null && _highGain.RectPoint.Contains(e.GetPosition(this)))
        {
            _isHighGainMouseDown = true;
            _lastHighGainY = e.GetPosition(this).Y;
            e.Handled = true;
            e.Pointer.Capture(this);
        }
        else if (_lowGain != null && _lowGain.RectPoint.Contains(e.GetPosition(this)))
        {
            _isLowGainMouseDown = true;
            _lastLowGainY = e.GetPosition(this).Y;
            e.Handled = true;
            e.Pointer.Capture(this);
        }

        InvalidateVisual();
    }

    /// <summary>
    /// Only one drag flag is acted on per move, since each branch returns. A frequency write
    /// redraws the chart through the Frequency PropertyChanged subscription.
    /// </summary>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        Dispatcher.UIThread.Invoke(() =>
        {
            if (_isMiddleMouseDown)
            {
                _tickCount = _stopwatchTimer.ElapsedMilliseconds;
                // The pointer X is held between the pixel for 20000 and the pixel for 0 before it
                // is converted to a frequency.
                var maxX = GetX(20000.0);
                var minX = GetX(0.0);
                var pointerX = e.GetPosition(this).X;
                if (pointerX > maxX)
                {
                    pointerX = maxX;
                }
                else if (pointerX < minX)
                {
                    pointerX = minX;
                }

                // The frequency difference since the last step is added to both cutoffs, so the
                // pair moves together. For example, moving from X mapping to 1000 to X mapping to
                // 1100 adds 100 to each.
                var freqDelta = GetF(pointerX) - GetF(_lastMiddleX);
                XOverModel.HighPass.Frequency.Value =
                    (float)Math.Clamp(XOverModel.HighPass.Frequency.Value + freqDelta, 20.0, 20000.0);
                XOverModel.LowPass.Frequency.Value =
                    (float)Math.Clamp(XOverModel.LowPass.Frequency.Value + freqDelta, 20.0, 20000.0);

                // The clamped X is stored, so the next step measures from where this one ended.
                _lastMiddleX = pointerX;
                return;
            }

            if (_isHighGainMouseDown)
            {
                _tickCount = _stopwatchTimer.ElapsedMilliseconds;
                var pointerX = e.GetPosition(this).X;

                // The marker follows the pointer, and the frequency is clamped to 20..20000; a
                // pointer left of the 20 gridline gives 20.
                var freq = GetF(pointerX);
                var clampedFreq = freq > 20000f ? 20000f : freq < 20f ? 20f : freq;
                XOverModel.HighPass.Frequency.Value = clampedFreq;

                return;
            }

            if (_isLowGainMouseDown)
            {
                _tickCount = _stopwatchTimer.ElapsedMilliseconds;
                var pointerX = e.GetPosition(this).X;

                var freq = GetF(pointerX);
                var clampedFreq = freq > 20000f ? 20000f : freq < 20f ? 20f : freq;
                XOverModel.LowPass.Frequency.Value = clampedFreq;
            }
        });
    }

    /// <summary>
    /// Ends every drag mode at once and releases capture; the redraw returns the marker to its
    /// normal colour.
    /// </summary>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        _isMiddleMouseDown = false;
        _isHighGainMouseDown = false;
        _isLowGainMouseDown = false;
        e.Pointer.Capture(null);
        InvalidateVisual();
    }

    /// <summary>
    /// Samples 2400 points per filter. The sample rate is twice the frequency at the plot's right
    /// edge, so a right edge of 20000 gives fs = 40000 and the response covers the visible range.
    /// </summary>
    private void GetEqData()
    {
        const int smpl = 2400;
        var xval_high = new double[smpl];
        var yval_high = new double[smpl];
        var yval_Low = new double[smpl];
        var sampleRate = GetF(CoordinateRect.Right) * 2f;
        var q_val = XOverModel.HighPass.Level;

        var filter_high = new Filters.FilterT
        {
            q = q_val,
            filter_type = (Filters.FilterType)XOverModel.HighPass.FilterType,
            freq = (int)XOverModel.HighPass.Frequency.Value,
            fs = (int)sampleRate,
            gain = 0.0,
            bandType = Filters.TbqType.BqHighPass,
            smpl = smpl
        };
        Filters.Filters_freqz(ref filter_high, xval_high, yval_high, GainMax, GainMin);
        _listHighPoints.Clear();
        // Only positive frequencies become points.
        for (var i = 0; i < xval_high.Length; i++)
            if (xval_high[i] > 0.0)
                _listHighPoints.Add(new Point(GetX(xval_high[i]), GetY(yval_high[i])));
        var xval_Low = new double[smpl];
        q_val = XOverModel.LowPass.Level;

        var filter_Low = new Filters.FilterT
        {
            q = q_val,
            filter_type = (Filters.FilterType)XOverModel.LowPass.FilterType,
            freq = (int)XOverModel.LowPass.Frequency.Value,
            fs = (int)sampleRate,
            gain = 0.0,
            bandType = Filters.TbqType.BqLowPass,
            smpl = smpl
        };
        Filters.Filters_freqz(ref filter_Low, xval_Low, yval_Low, GainMax, GainMin);
        _listLowPoints.Clear();
        for (var j = 0; j < xval_Low.Length; j++)
            if (xval_Low[j] > 0.0)
            {
                var newval2 = GetY(yval_Low[j]);
                var item = new Point(GetX(xval_Low[j]), newval2);
                _listLowPoints.Add(item);
            }

        // Uses the high-pass frequency array for both curves. Both were computed with the same fs
        // and smpl, so index k matches. A disabled filter contributes 0, so with only the low-pass
        // enabled the sum equals the low-pass values. For example, -3 and -3 at the crossover give
        // -6, and the result is then clamped to GainMin..GainMax.
        _sumListPoints.Clear();
        for (var k = 0; k < xval_high.Length; k++)
        {
            if (!(xval_high[k] > 0.0)) continue;
            var highGain = !XOverModel.HighPass.Enable.Value ? 0.0 : yval_high[k];
            var sumGain = !XOverModel.LowPass.Enable.Value ? highGain : highGain + yval_Low[k];
            sumGain = sumGain > GainMax ? GainMax : sumGain < GainMin ? GainMin : sumGain;
            _sumListPoints.Add(new Point(GetX(xval_high[k]), GetY(sumGain)));
        }

        // The markers are created once and reused, so hit rectangles written during drawing
        // survive between renders.
        _middle ??= new XOverPointParam();
        _highGain ??= new XOverPointParam();
        _lowGain ??= new XOverPointParam();
        // The middle marker sits halfway between the two cutoffs in screen X, converted back to a
        // frequency, and its gain is the mean of the two gains.
        _middle.Freq = GetF((GetX(XOverModel.HighPass.Frequency.Value) +
                                     GetX(XOverModel.LowPass.Frequency.Value)) / 2.0);
        _middle.Gain = (XOverModel.HighPass.Gain.Value + XOverModel.LowPass.Gain.Value) / 2.0;
        _highGain.Freq = (float)XOverModel.HighPass.Frequency.Value;
        _highGain.Gain = XOverModel.HighPass.Gain.Value;
        _lowGain.Freq = (float)XOverModel.LowPass.Frequency.Value;
        _lowGain.Gain = XOverModel.LowPass.Gain.Value;
    }

    private void UpdateParam()
    {
    }
    
    /// <summary>
    /// Draws a ring: EvenOdd fill turns the inner PointInnerWidth circle into a hole in the
    /// PointWidth circle. The hit area stored in RectPoint uses PointOuterWidth and is what
    /// OnPointerPressed tests. The marker switches to the focus colour while it is being dragged.
    /// </summary>
    private void DrawLowGainPoint(DrawingContext g)
    {
        var center = new Point(GetX(_lowGain.Freq), GetY(_lowGain.Gain));
        var outerRect = new Rect(center.X - PointWidth / 2.0, center.Y - PointWidth / 2.0, PointWidth, PointWidth);
        var innerRect = new Rect(center.X - PointInnerWidth / 2.0, center.Y - PointInnerWidth / 2.0, PointInnerWidth,
            PointInnerWidth);
        var outerCircle = new EllipseGeometry(outerRect);
        var innerCircle = new EllipseGeometry(innerRect);
        var fillGeometry = new GeometryGroup
        {
            FillRule = FillRule.EvenOdd,
            Children =
            {
                outerCircle,
                innerCircle
            }
        };
        _lowGain.Point = center;
        _lowGain.RectPoint = new Rect(center.X - PointOuterWidth / 2.0, center.Y - PointOuterWidth / 2.0, PointOuterWidth,
            PointOuterWidth);
        var formattedText = GetFormattedText("L", 10.0);
        // The label is centred horizontally and its top is aligned with the top of the inner
        // circle.
        g.DrawText(formattedText, new Point(center.X - formattedText.Width / 2.0, center.Y - PointInnerWidth / 2.0));
        var color = ColorScheme.PointColor;
        if (_isLowGainMouseDown) color = ColorScheme.FocusPointColor;
        g.DrawGeometry(new SolidColorBrush(color), new Pen(new SolidColorBrush(ColorScheme.PointPenColor)),
            fillGeometry);
    }

    /// <summary>
    /// The same ring, hit area and focus colour as the low marker, labelled "H" and bound to the
    /// high-pass values.
    /// </summary>
    private void DrawHighGainPoint(DrawingContext g)
    {
        var center = new Point(GetX(_highGain.Freq), GetY(_highGain.Gain));
        var outerRect = new Rect(center.X - PointWidth / 2.0, center.Y - PointWidth / 2.0, PointWidth, PointWidth);
        var innerRect = new Rect(center.X - PointInnerWidth / 2.0, center.Y - PointInnerWidth / 2.0, PointInnerWidth,
            PointInnerWidth);
        var outerCircle = new EllipseGeometry(outerRect);
        var innerCircle = new EllipseGeometry(innerRect);
        var fillGeometry = new GeometryGroup
        {
            FillRule = FillRule.EvenOdd,
            Children =
            {
                outerCircle,
                innerCircle
            }
        };
        _highGain.Point = center;
        _highGain.RectPoint = new Rect(center.X - PointOuterWidth / 2.0, center.Y - PointOuterWidth / 2.0, PointOuterWidth,
            PointOuterWidth);
        var formattedText = GetFormattedText("H", 10.0);
        g.DrawText(formattedText, new Point(center.X - formattedText.Width / 2.0, center.Y - PointInnerWidth / 2.0));
        var color = ColorScheme.PointColor;
        if (_isHighGainMouseDown) color = ColorScheme.FocusPointColor;
        g.DrawGeometry(new SolidColorBrush(color), new Pen(new SolidColorBrush(ColorScheme.PointPenColor)),
            fillGeometry);
    }

    /// <summary>
    /// Low is drawn after high, so where the two overlap the low marker appears on top.
    /// </summary>
    private void DrawPoints(DrawingContext g)
    {
        DrawHighGainPoint(g);
        DrawLowGainPoint(g);
    }
}
