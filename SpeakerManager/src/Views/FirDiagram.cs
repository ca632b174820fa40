/*
 * Plots a list of filter coefficients, Data, either as a frequency response or as an impulse, and
 * switches views when the pointer is pressed inside _switchRect. Property changes only request a
 * redraw; Render then sets CoordinateRect and rebuilds the curves. In the frequency view,
 * UpdateCurve takes one frequency per pixel column and runs FirInit, Magnitude and
 * MagnitudeAndPhase from FirFilters. It turns the results into clamped points that DrawCurve
 * strokes. In the impulse view, DrawImpulse draws its own grid and DrawCurve3 plots each
 * coefficient against its index on a −1 to 1 scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Newtonsoft.Json.Linq;
using static SpeakerManager.Views.FirFilters;

namespace SpeakerManager.Views;

public class FirDiagram : DiagramBase
{
    private int _sampleRate = 48000;

    /// <summary>
    /// A plain CLR property, so its setter requests the redraw itself. The rate sets the FFT bin
    /// width and the impulse time labels.
    /// </summary>
    public int SampleRate
    {
        get => _sampleRate;
        set
        {
            _sampleRate = value;
            InvalidateVisual();
        }
    }

    public static readonly StyledProperty<bool> BypassAllProperty =
        AvaloniaProperty.Register<FirDiagram, bool>(nameof(BypassAll), defaultValue: true);

    public static readonly StyledProperty<double> SourceTypeProperty =
        AvaloniaProperty.Register<FirDiagram, double>(nameof(SourceType), 0);

    public static readonly StyledProperty<bool> IsShowImpulseProperty =
        AvaloniaProperty.Register<FirDiagram, bool>(nameof(IsShowImpulse), defaultValue: false);

    public static readonly StyledProperty<bool> IsShowPhaseProperty =
        AvaloniaProperty.Register<FirDiagram, bool>(nameof(IsShowPhase), defaultValue: true);

    public bool IsShowPhase
    {
        get => GetValue(IsShowPhaseProperty);
        set => SetValue(IsShowPhaseProperty, value);
    }

    private Rect _switchRect;

    public bool IsShowImpulse
    {
        get => GetValue(IsShowImpulseProperty);
        set => SetValue(IsShowImpulseProperty, value);
    }

    public double SourceType
    {
        get => (double)GetValue(SourceTypeProperty);
        set => SetValue(SourceTypeProperty, value);
    }

    public bool BypassAll
    {
        get => GetValue(BypassAllProperty);
        set => SetValue(BypassAllProperty, value);
    }

    public static readonly StyledProperty<double> AttenuationProperty =
        AvaloniaProperty.Register<FirDiagram, double>(nameof(Attenuation), 25);

    public double Attenuation
    {
        get => (double)GetValue(AttenuationProperty);
        set => SetValue(AttenuationProperty, value);
    }

    public static readonly StyledProperty<double> OctaveProperty =
        AvaloniaProperty.Register<FirDiagram, double>(nameof(Octave), 0.3333);

    public double Octave
    {
        get => (double)GetValue(OctaveProperty);
        set => SetValue(OctaveProperty, value);
    }

    public static readonly StyledProperty<FIRType> FIRTypeProperty =
        AvaloniaProperty.Register<FirDiagram, FIRType>(nameof(FIRType), FIRType.AllPass);

    public FIRType FIRType
    {
        get => GetValue(FIRTypeProperty);
        set => SetValue(FIRTypeProperty, value);
    }

    public static readonly StyledProperty<FIRWindowType> WindowTypeProperty =
        AvaloniaProperty.Register<FirDiagram, FIRWindowType>("FIRWindowType", FIRWindowType.Rectangle);

    public FIRWindowType WindowType
    {
        get => GetValue(WindowTypeProperty);
        set => SetValue(WindowTypeProperty, value);
    }

    public static readonly StyledProperty<int> FrequencyProperty =
        AvaloniaProperty.Register<FirDiagram, int>(nameof(Frequency), 20);

    public int Frequency
    {
        get => GetValue(FrequencyProperty);
        set => SetValue(FrequencyProperty, value);
    }

    public static readonly StyledProperty<List<double>> DataProperty =
        AvaloniaProperty.Register<FirDiagram, List<double>>(nameof(Data));

    public List<double> Data
    {
        get => GetValue(DataProperty);
        set
        {
            SetValue(DataProperty, value);
            // The class handler redraws on a change. This call also covers assigning the same list
            // again after editing it, which raises no change.
            InvalidateVisual();
        }
    }

    public FirDiagram()
    {
        IsEqDiagram = true;
        IsShowPhase = true;
        IsShowImpulse = false;
        // Frequency-view ticks run from 20 Hz to 20 kHz, with magnitude on the left and phase in
        // degrees on the right.
        XArray =
            "20, 30, 40, 50, 60, 70, 80, 90,100,200,300,400,500,600,700,800,900,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000,20000";
        YArray = "-20, -10, 0,10,20";
        RightYArray = "-180,-90, 0, 90,180";
    }

    static FirDiagram()
    {
        // Class handlers also catch values set by bindings or styles, which skip the CLR setters.
        // The IsShowPhase handler keeps the right-axis marks in step with the phase curve.
        DataProperty.Changed.AddClassHandler<FirDiagram>((diagramBase, ea) => { diagramBase.InvalidateVisual(); });
        IsShowImpulseProperty.Changed.AddClassHandler<FirDiagram>((diagramBase, ea) =>
        {
            diagramBase.InvalidateVisual();
        });

        IsShowPhaseProperty.Changed.AddClassHandler<FirDiagram>((diagramBase, ea) =>
        {
            diagramBase.IsDrawRightMark = diagramBase.IsShowPhase;
            diagramBase.InvalidateVisual();
        });
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (_switchRect.Contains(e.GetPosition(this)))
        {
            // Flipping IsShowImpulse makes the next Render take the other branch.
            IsShowImpulse = !IsShowImpulse;
            InvalidateVisual();
        }
    }

    private List<double> GetCoeffs(JToken token)
    {
        // A null token, or a "coeffs" entry that is missing or not an array, yields an empty list.
        List<double> list = new List<double>();
        if (token != null)
        {
            JArray? coeffs = token["coeffs"] as JArray;
            if (coeffs != null)
            {
                for (int i = 0; i < coeffs.Count; i++)
                {
                    var val = coeffs[i].Value<double>();
                    list.Add(val);
                }
            }
        }

        return list;
    }


    private void DrawImpulse(DrawingContext g)
    {
        // Nine gridlines run from 1 at the top to −1 at the bottom, the same mapping GetImY uses
        // for the points.
        double[] _yValues = new double[] { 1.00, 0.75, 0.5, 0.25, 0, -0.25, -0.5, -0.75, -1.00 };
        double[] _xValues;

        #region Y轴绘制，画X轴刻度线

        if (_yValues != null)
        {
            var yDelta = CoordinateRect.Height / (_yValues.Length - 1);
            for (int i = 0; i < _yValues.Length; i++)
            {
                var y = CoordinateRect.Top + i * yDelta;
                g.DrawLine(new Pen(new SolidColorBrush(Colors.Gray, 1), 0.5), new Point(CoordinateRect.Left, y),
                    new Point(CoordinateRect.Right, y));
                var str = _yValues[i].ToString();
                var text = GetFormattedText(str, 13);
                var size = Measure(text);
                g.DrawText(text, new Point(CoordinateRect.Left - size.Width - 5, y - size.Height / 2));
            }
        }

        _xValues = new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

        if (Data != null && Data.Count > 1)
        {
            // The labels split the coefficient count into eight equal steps. At 48000 Hz with 1024
            // values, 1024 / 480 / 8 ≈ 0.267, so the labels read 0, 0.3, 0.5 … 2.1. The last label
            // sits at the right edge, where GetImX would place index Data.Count. With fewer than
            // two values the labels stay 0 to 8.
            double starttime = (double)SampleRate / 100.0;
            double endtime = (double)Data.Count / starttime / 8;
            for (int i = 0; i < _xValues.Length; ++i)
            {
                _xValues[i] = Math.Round(endtime * i, 1);
            }
        }

        if (_xValues != null)
        {
            var xDelta = CoordinateRect.Width / (_xValues.Length - 1);
            for (int i = 0; i < _xValues.Length; i++)
            {
                var x = CoordinateRect.Left + i * xDelta;
                g.DrawLine(new Pen(new SolidColorBrush(Colors.Gray, 1), 0.5), new Point(x, CoordinateRect.Top),
                    new Point(x, CoordinateRect.Bottom));

                var str = _xValues[i].ToString("0.0");
                var text = GetFormattedText(str, 13);
                var size = Measure(text);
                g.DrawText(text, new Point(x - size.Width / 2, CoordinateRect.Bottom + 10));
            }
        }

        #endregion
    }

    /// <summary>
    /// Two default points give DrawCurve and DrawCurve3 something to trace before any Data arrives.
    /// </summary>
    private Point[] _mPtCurve = new Point[2];
    private Point[] _mPtCurve2 = new Point[2];
    private Point[] _mPtCurve3 = new Point[2];

    public override void Render(DrawingContext drawingContext)
    {
        var pen = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);

        // The impulse branch keeps the current RectPadding and skips base.Render, drawing its own
        // grid instead. Both branches must set CoordinateRect before drawing, since all point
        // mapping reads it.
        if (IsShowImpulse)
        {
            CoordinateRect = new Rect(RectPadding.Left, RectPadding.Top,
                Width - RectPadding.Left - RectPadding.Right,
                Height - RectPadding.Top - RectPadding.Bottom);

            drawingContext.DrawRectangle(Background, null, CoordinateRect);

            DrawImpulse(drawingContext);
            DrawCurve3(drawingContext);
        }
        else
        {
            // The frequency view always resets the padding, and the impulse view inherits it after
            // a switch.
            RectPadding = new Thickness(30, 20, 30, 30);
            CoordinateRect = new Rect(RectPadding.Left, RectPadding.Top,
                Width - RectPadding.Left - RectPadding.Right,
                Height - RectPadding.Top - RectPadding.Bottom);

            base.Render(drawingContext);
            DrawCurve(drawingContext);
        }
    }

    /// <summary>
    /// Index i sits at i / Data.Count of the width. With 4 values, index 3 lands at 75%, and the
    /// right edge is one step past the last value.
    /// </summary>
    private double GetImX(int i)
    {
        if (Data == null) return i;
        double valPercent = (double)(i) / Data.Count;
        return (valPercent) * CoordinateRect.Width + CoordinateRect.Left;
    }


    private double GetImY(double v)
    {
        if (Data == null) return v;
        // 1 maps to the top, 0 to the middle and −1 to the bottom. Values beyond ±1 fall outside
        // and are clamped in UpdateImpCurve.
        var valPercent = (1.0 - v) / 2;
        return valPercent * CoordinateRect.Height + CoordinateRect.Top;
    }

    private void UpdateImpCurve()
    {
        // Null Data keeps the previous points. An empty list gives an empty array, which
        // DrawCurve3 skips.
        if (Data == null) return;

        _mPtCurve3 = new Point[Data.Count];
        for (var count = 0L; count < Data.Count; count++)
        {
            _mPtCurve3[count] = new Point(GetImX((int)count),
                GetImY(Data[(int)count]));
            if (_mPtCurve3[count].Y < CoordinateRect.Top)
            {
                _mPtCurve3[count] = new Point(_mPtCurve3[count].X, CoordinateRect.Top);
            }

            if (_mPtCurve3[count].Y > CoordinateRect.Bottom)
            {
                _mPtCurve3[count] = new Point(_mPtCurve3[count].X, CoordinateRect.Bottom);
            }
        }
    }

    private void UpdateCurve()
    {
        if (Data == null) return;
        // 控制画图性能
        var sep = 1;
        // One frequency per sep pixels: a 500.4-pixel plot gives n = 501, and columns that would
        // pass Right are pinned to it.
        var n = (int)Math.Ceiling((CoordinateRect.Right - CoordinateRect.Left) / sep);
        double[] aX = new double[n];
        double[] av = new double[n];
        double[] av2 = new double[n];

        long count;
        long i;

        for (count = 0, i = (long)CoordinateRect.Left; count < n; count++)
        {
            if (i > CoordinateRect.Right)
            {
                i = (long)CoordinateRect.Right;
            }

            aX[count] = GetF(i);
            i += sep;
        }


        // Sorting puts the frequencies in ascending order for FirInit and the plot.
        Array.Sort(aX);

        // av lends only its length n to FirInit. Magnitude and MagnitudeAndPhase then swap av and
        // av2 for the object's dB and scaled-phase arrays. The 16384-point FFT reruns on every
        // call. Frequencies must stay below about 16383/16384 of SampleRate so the upper bin
        // exists.
        FiRcurveStr obj = FirInit(Data.ToArray(), av, aX);
        FirFilters.Magnitude(obj, ref av, SampleRate);
        FirFilters.MagnitudeAndPhase(obj, ref av2, SampleRate);



        _mPtCurve = new Point[n];
        for (count = 0; count < av.Length; count++)
        {
            // Points above or below the plot are pinned to its edge so the stroke stays inside the
            // rect.
            _mPtCurve[count] = new Point(GetX(obj.LogFreq[count]), GetY(av[count]));
            if (_mPtCurve[count].Y < CoordinateRect.Top)
            {
                _mPtCurve[count] = new Point(_mPtCurve[count].X, CoordinateRect.Top);
            }

            if (_mPtCurve[count].Y > CoordinateRect.Bottom)
            {
                _mPtCurve[count] = new Point(_mPtCurve[count].X, CoordinateRect.Bottom);
            }
        }

        _mPtCurve2 = new Point[n];
        for (count = 0; count < av2.Length; count++)
        {
            // Phase shares the left Y scale, since MagnitudeAndPhase already shrank ±180° to ±20.
            _mPtCurve2[count] = new Point(GetX(obj.LogFreq[count]), GetY(av2[count]));
            if (_mPtCurve2[count].Y < CoordinateRect.Top)
            {
                _mPtCurve2[count] = new Point(_mPtCurve2[count].X, CoordinateRect.Top);
            }

            if (_mPtCurve2[count].Y > CoordinateRect.Bottom)
            {
                _mPtCurve2[count] = new Point(_mPtCurve2[count].X, CoordinateRect.Bottom);
            }
        }
    }

    private void UpdateCurve2()
    {
    }

    public void DrawCurve3(DrawingContext g)
    {
        var rect = CoordinateRect;
        UpdateImpCurve();

        // First() would throw on an empty array, so there is nothing to draw.
        if (_mPtCurve3.Length == 0) return;

        var geo = new StreamGeometry();

        using (var context = geo.Open())
        {
            context.BeginFigure(_mPtCurve3.First(), true);

            foreach (var item in _mPtCurve3)
            {
                context.LineTo(item);
            }

            context.LineTo(_mPtCurve3.First(), false);

            var pen = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
            var curveBrush = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);

            g.DrawGeometry(null, new Pen(curveBrush), geo);
        }
    }

    public void DrawCurve(DrawingContext g)
    {
        var rect = CoordinateRect;
        // Only SourceType 0 recomputes the curves. Any other value calls the empty UpdateCurve2,
        // so the previous points are drawn again.
        if (SourceType == 0)
        {
            UpdateCurve();
        }
        else
        {
            UpdateCurve2();
        }

        var geo = new StreamGeometry();

        using (var context = geo.Open())
        {
            // First() needs at least one point, so the plot must be at least one pixel wide when
            // UpdateCurve runs.
            context.BeginFigure(_mPtCurve.First(), true);

            foreach (var item in _mPtCurve)
            {
                context.LineTo(item);
            }

            // The edges down to the bottom corners are unstroked and the fill is null, so only the
            // response line is visible.
            context.LineTo(new Point(rect.Right, rect.Bottom), false);
            context.LineTo(new Point(rect.Left, rect.Bottom), false);
            context.LineTo(_mPtCurve.First(), false);

            var pen = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
            var curveBrush = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);

            g.DrawGeometry(null, new Pen(curveBrush, 2), geo);
        }

        var geo2 = new StreamGeometry();

        using (var context = geo2.Open())
        {
            context.BeginFigure(_mPtCurve2.First(), true);

            foreach (var item in _mPtCurve2)
            {
                context.LineTo(item);
            }

            context.LineTo(_mPtCurve2.First(), false);
            // The phase geometry is always built but only drawn while IsShowPhase is set. It
            // appears as a thin purple line over the 2-pixel magnitude curve.
            if (IsShowPhase)
            {
                g.DrawGeometry(null, new Pen(Brushes.Purple, 1), geo2);
            }
        }
    }
}
