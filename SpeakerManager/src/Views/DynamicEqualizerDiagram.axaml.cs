/*
 * Draws a dynamic-EQ chart on top of the DiagramBase grid and lets the user drag one handle per
 * band. UpdateParam copies the band view models in SectionCollection into the _mBpFilter array
 * whenever a watched band property, BypassAll or Mode changes. Render then turns that array into a
 * filled response curve, a meter curve and numbered ring handles. Pointer presses hit-test the
 * handle rectangles stored during the last render. Drag steps are throttled; each writes the
 * clamped effect and frequency back into the band view models and raises the bubbling
 * IsParamChangeEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using SpeakerManager.ViewModels;
using SpeakerManager.Services;

namespace SpeakerManager.Views;

public class DynamicEqualizerDiagram : DiagramBase
{
    #region INTERNAL_DECLARE
    /// <summary>
    /// Its value is not read in this class; a change only rebuilds the band parameters and redraws,
    /// through the handler in the static constructor.
    /// </summary>
    public static readonly StyledProperty<CompressMode> ModeProperty
        = AvaloniaProperty.Register<DynamicEqualizerDiagram, CompressMode>
            ("Mode", CompressMode.BoostAbove);


    /// <summary>
    /// When true the response curve is filled with the pass colour instead of the curve colour. A
    /// change also rebuilds and redraws through the static constructor. The constructor sets it to
    /// false.
    /// </summary>
    public static readonly StyledProperty<bool> BypassAllProperty = AvaloniaProperty.Register<DynamicEqualizerDiagram, bool>(
        nameof(BypassAll), defaultValue: true);
    public static readonly StyledProperty<bool> CanChangeFreqProperty = AvaloniaProperty.Register<DynamicEqualizerDiagram, bool>(
        name: nameof(CanChangeFreq), defaultValue: false);
    public static readonly StyledProperty<bool> CanChangeGainProperty = AvaloniaProperty.Register<DynamicEqualizerDiagram, bool>(
        name: nameof(CanChangeGain), defaultValue: true);
    public static readonly StyledProperty<bool> CanChangeQProperty = AvaloniaProperty.Register<DynamicEqualizerDiagram, bool>(
        name: nameof(CanChangeQ), defaultValue: false);
    /// <summary>
    /// Read once in the constructor to decide how many band view models to create; nothing in this
    /// class reacts to later changes.
    /// </summary>
    public static readonly StyledProperty<int> FilterNumProperty = AvaloniaProperty.Register<DynamicEqualizerDiagram, int>(
        nameof(FilterNum), defaultValue: 15);// 滤波器数量
    public static readonly StyledProperty<int> EQTypeProperty = AvaloniaProperty.Register<DynamicEqualizerDiagram, int>(
        nameof(EQType), defaultValue: 0);// 0采用频 1动态 2增强
    public static readonly StyledProperty<bool> IsDbWidthProperty = AvaloniaProperty.Register<DynamicEqualizerDiagram, bool>(
        nameof(IsDbWidth), defaultValue: false);// 增益为dev时q值显示方式 默认false是q模式 true是octave模式
    /// <summary>
    /// Bubbling event raised after each accepted drag step; handlers attach through IsParamChanged.
    /// </summary>
    public static readonly RoutedEvent IsParamChangeEvent =
        RoutedEvent.Register<DynamicEqualizerDiagram, RoutedEventArgs>("IsParamChangeEvent", RoutingStrategies.Bubble);
    /// <summary>
    /// Set when a press lands on one of a filter's two Q handles; presses elsewhere leave it as it
    /// was.
    /// </summary>
    private BiquadParam.QvParam? _currentQParam;
    private bool _isMouseDown;
    /// <summary>
    /// One entry per band, rebuilt as fresh objects by UpdateParam, so entry i always matches
    /// SectionCollection[i]. OnPointerMoved relies on this through BiquadParam.Index.
    /// </summary>
    private BiquadParam[] _mBpFilter;
    private readonly Stopwatch _stopwatchTimer;
    private Point _mouseDownPoint;
    /// <summary>
    /// The two-point starting arrays are replaced each time UpdateCurve or UpdateMeterCurve runs.
    /// </summary>
    private Point[] _mPtCurve = new Point[2];
    private Point[] _mPtMeterCurve = new Point[2];
    /// <summary>
    /// Band whose handle was last pressed. Only a new press changes the band, so it keeps the focus
    /// colour in DrawGainPoint after release.
    /// </summary>
    public BiquadParam? CurrentMoveParam;
    /// <summary>
    /// Stopwatch time of the last accepted drag step, used to allow at most one step every 60 ms.
    /// </summary>
    private long _tickCount;
    private readonly double _pixelsPerDip;
    /// <summary>
    /// True only while UpdateParam is copying band values into a new array.
    /// </summary>
    public bool IsFilterChanging; // 过滤器参数发生变化

    #endregion

    #region PRO

    /// <summary>
    /// Drag limits for a band's effect magnitude in dB. Handles stay between 6 and 18 in normal
    /// modes and between −18 and −6 in inverted modes.
    /// </summary>
    private double _maxEffectValue = 18;
    private double _minEffectValue = 6;

    private ObservableCollection<DEQSectionViewModel> _sectionCollection =
        new ObservableCollection<DEQSectionViewModel>();

    /// <summary>
    /// PEQ
    /// </summary>
    /// <returns></returns>
    public DynamicEqualizerDiagram()
    {
        if (SectionCollection != null && SectionCollection.Count > 0)
            SectionCollection.Clear();

        IsEqDiagram = true; // 绘制EQ曲线
        IsDrawSpectrum = true; // 绘制频谱图
        RightYArray = "-80,-70,-60,-50,-40,-30,-20,-10,0";
        IsDrawRightMark = true; // 右侧坐标显示
        IsEqDiagram = true; // 绘制EQ曲线
        XArray =
              "20, 30, 40, 50, 60, 70, 80, 90,100,200,300,400,500,600,700,800,900,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000,20000";
        YArray = "-25,-20,-15,-10,-5,0,5,10,15,20";
        _pixelsPerDip = 1.0;

        // Runs after the axis strings are set, so its YArray of −20..20 and its CanChange flags
        // replace the values assigned just above.
        InitializeComponent();

        _stopwatchTimer = new Stopwatch();
        _stopwatchTimer.Start();
        // Only the first three bands get 1000 Hz; the rest keep the array's default of 0.
        var freqs = new int[FilterNum];
        freqs[0] = 1000;
        freqs[1] = 1000;
        freqs[2] = 1000;
        for (var i = 0; i < FilterNum; i++)
        {
            var deqViewModel = new DEQSectionViewModel(0, i, DspParamType.InputPEQ, freqs[i]);
            SectionCollection.Add(deqViewModel);
        }

        // Placeholder only; UpdateParam below replaces it with one entry per section and
        // ParamEqItemsChanged subscribes to every band.
        _mBpFilter = new BiquadParam[2];
        BypassAll = false;
        UpdateParam();
        ParamEqItemsChanged();
    }

    /// <summary>
    /// CLR wrapper over the routed IsParamChangeEvent, so plain handlers receive it as it bubbles
    /// from this control.
    /// </summary>
    public event EventHandler? IsParamChanged
    {
        add => AddHandler(IsParamChangeEvent, value);
        remove => RemoveHandler(IsParamChangeEvent, value);
    }

    /// <summary>
    /// 是否绕过
    /// </summary>
    public bool BypassAll
    {
        get => GetValue(BypassAllProperty);
        set => SetValue(BypassAllProperty, value);
    }

    /// <summary>
    /// 是否能改变频率
    /// </summary>
    public bool CanChangeFreq
    {
        get => GetValue(CanChangeFreqProperty);
        set => SetValue(CanChangeFreqProperty, value);
    }

    /// <summary>
    /// 是否能改变增益
    /// </summary>
    public bool CanChangeGain
    {
        get => GetValue(CanChangeGainProperty);
        set => SetValue(CanChangeGainProperty, value);
    }

    /// <summary>
    /// 是否能改变Q值
    /// </summary>
    public bool CanChangeQ
    {
        get => GetValue(CanChangeQProperty);
        set => SetValue(CanChangeQProperty, value);
    }

    /// <summary>
    /// 滤波器数量
    /// </summary>
    public int FilterNum
    {
        get => GetValue(FilterNumProperty);
        set => SetValue(FilterNumProperty, value);
    }


    public int EQType
    {
        get => GetValue(EQTypeProperty);
        set => SetValue(EQTypeProperty, value);
    }

    /// <summary>
    /// 增益为dev时q值显示方式 默认false是q模式 true是octave模式
    /// </summary>
    public bool IsDbWidth
    {
        get => GetValue(IsDbWidthProperty);
        set => SetValue(IsDbWidthProperty, value);
    }


    /// <summary>
    /// Assigning a new collection rebuilds the filter array and subscribes to the new bands. Items
    /// added to or removed from the current collection are not observed here.
    /// </summary>
    public ObservableCollection<DEQSectionViewModel> SectionCollection
    {
        get => _sectionCollection;

        set
        {
            foreach (var sectionViewModel in _sectionCollection)
            {
                sectionViewModel.MaxEffect.PropertyChanged -= Item_PropertyChanged;
                sectionViewModel.FilterType.PropertyChanged -= Item_PropertyChanged;
                sectionViewModel.Frequency.PropertyChanged -= Item_PropertyChanged;
                sectionViewModel.QValue.PropertyChanged -= Item_PropertyChanged;
                sectionViewModel.Enable.PropertyChanged -= Item_PropertyChanged;
                sectionViewModel.Mode.PropertyChanged -= Item_PropertyChanged;
                sectionViewModel.Meter.PropertyChanged -= Item_PropertyChanged;
            }
            _sectionCollection = value;
            UpdateParam();
            ParamEqItemsChanged();
        }
    }

    /// <summary>
    /// Hooks each band's seven observed values to Item_PropertyChanged. An edit made anywhere,
    /// including the write-back in OnPointerMoved, then rebuilds _mBpFilter and redraws.
    /// </summary>
    private void ParamEqItemsChanged()
    {
        foreach (var sectionViewModel in SectionCollection)
        {
            sectionViewModel.MaxEffect.PropertyChanged += Item_PropertyChanged;
            sectionViewModel.FilterType.PropertyChanged += Item_PropertyChanged;
            sectionViewModel.Frequency.PropertyChanged += Item_PropertyChanged;
            sectionViewModel.QValue.PropertyChanged += Item_PropertyChanged;
            sectionViewModel.Enable.PropertyChanged += Item_PropertyChanged;
            sectionViewModel.Mode.PropertyChanged += Item_PropertyChanged;
            sectionViewModel.Meter.PropertyChanged += Item_PropertyChanged;
        }
    }



    /// <summary>
    /// Any single band change rebuilds every band rather than patching one, which keeps _mBpFilter
    /// indices aligned with SectionCollection.
    /// </summary>
    private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        UpdateParam();
        InvalidateVisual();
    }

    /// <summary>
    /// Recomputes the meter points, then closes the shape along the horizontal line through the
    /// middle of the plot area. The filled region therefore lies between the meter curve and that
    /// line. Fill and outline use the same meter brush.
    /// </summary>
    public void DrawMeterCurve(DrawingContext g)
    {
        var cr = CoordinateRect;
        UpdateMeterCurve();
        var stream = new StreamGeometry();
        using (var ctx = stream.Open())
        {
            ctx.BeginFigure(_mPtMeterCurve.First(), true);
            foreach (var pt in _mPtMeterCurve) ctx.LineTo(pt);
            ctx.LineTo(new Point(cr.Right, cr.Center.Y));
            ctx.LineTo(new Point(cr.Left, cr.Center.Y));
            ctx.LineTo(_mPtMeterCurve.First());
            var brush = ColorScheme.DiagramMeterCurveBrush;
            g.DrawGeometry(
                brush,
                new Pen(
                    ColorScheme.DiagramMeterCurveBrush,
                    1.5),
                stream);
        }
    }

    /// <summary>
    /// Recomputes the response points and closes the shape along the bottom of the plot area,
    /// filling everything under the curve. Only the fill switches to the pass colour while
    /// BypassAll is set; the outline always uses the curve colour.
    /// </summary>
    public void DrawCurve(DrawingContext g)
    {
        var cr = CoordinateRect;
        UpdateCurve();
        var stream = new StreamGeometry();
        using (var ctx = stream.Open())
        {
            ctx.BeginFigure(_mPtCurve.First(), isFilled: true);
            foreach (var pt in _mPtCurve) ctx.LineTo(pt);
            ctx.LineTo(new Point(cr.Right, cr.Bottom));
            ctx.LineTo(new Point(cr.Left, cr.Bottom));
            ctx.LineTo(_mPtCurve.First());
            var brush = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
            var lineBrush = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
            if (BypassAll)
                brush = new SolidColorBrush(ColorScheme.DiagramPassCurveColor, 1);
            g.DrawGeometry(
                brush,
                new Pen(
                    lineBrush,
                    1.5),
                stream);
        }
    }


    #endregion

    #region INIT

    /// <summary>
    /// Sets the vertical axis to −20..20 dB and turns on frequency, gain, Q and value editing. The
    /// constructor calls this after its own assignments, so these values override its YArray and
    /// the CanChangeFreq default of false.
    /// </summary>
    public void InitializeComponent()
    {
        YArray = "-20,-15,-10,-5,0,5,10,15,20";
        CanChangeFreq = true;
        CanChangeGain = true;
        CanChangeQ = true;
        CanChangeValue = true;
    }

    #endregion
    #region METHOD

    /// <summary>
    /// Hit-tests in a fixed order: gain handles first, then each filter's first Q handle, then its
    /// second. The rectangles are the ones written by the last render, so a press only finds
    /// handles that were drawn.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        Dispatcher.UIThread.Invoke(() =>
        {
            _isMouseDown = true;
            _mouseDownPoint = new Point(e.GetPosition(this).X, e.GetPosition(this).Y);
            CurrentMoveParam = _mBpFilter.FirstOrDefault(c => c != null && c.RectPoint.Contains(_mouseDownPoint));
            if (CurrentMoveParam == null)
            {
                var filterParam = _mBpFilter.FirstOrDefault(c =>
                    c?.QParam != null && c.QParam[0].RectPt.Contains(_mouseDownPoint));
                if (filterParam != null)
                {
                    _currentQParam = filterParam.QParam[0];
                    e.Handled = true;
                }
                else
                {
                    var correspondingFilterParam = _mBpFilter.FirstOrDefault(c =>
                        c?.QParam != null &&
                        c.QParam[1].RectPt
                            .Contains(_mouseDownPoint));
                    if (correspondingFilterParam != null)
                    {
                        _currentQParam = correspondingFilterParam.QParam[1];
                        e.Handled = true;
                    }
                }
            }
            else
            {
                // A gain-handle hit shows the first Q handle for that band alone and hides it on
                // all others.
                foreach (var biquadParam in _mBpFilter)
                    biquadParam.QParam[0].IsShow =
                        biquadParam.Equals(CurrentMoveParam);
                e.Handled = true;
            }
        });
    }

    /// <summary>
    /// The pointer X is clamped between GetX(0) and GetX(20000) before it is turned into a
    /// frequency.
    /// </summary>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        Dispatcher.UIThread.Invoke(() =>
        {
            if (_isMouseDown)
            {
                // Masking with long.MaxValue clears the sign bit of both the elapsed difference
                // and the stored tick.
                if ((_stopwatchTimer.ElapsedMilliseconds - _tickCount & long.MaxValue) >= 60)
                {
                    _tickCount = _stopwatchTimer.ElapsedMilliseconds & long.MaxValue;
                    var onPoint = e.GetPosition(this);
                    var xMax = GetX(20000);
                    var xMin = GetX(0);
                    var lx = onPoint.X;
                    if (lx > xMax)
                        onPoint = new Point(xMax, onPoint.Y);
                    else if (lx < xMin)
                        onPoint = new Point(xMin, onPoint.Y);
                    if (CurrentMoveParam != null)
                    {
                        // GetD turns the pointer Y into dB, which is then clamped. In a normal
                        // mode 25 becomes 18 and 2 becomes 6; in an inverted mode −3 becomes −6
                        // and −30 becomes −18.
                        var g = GetD(onPoint.Y);
                        if (IsInvert(SectionCollection[CurrentMoveParam.Index]))
                            CurrentMoveParam.Gain =
                                g < -_maxEffectValue ? -_maxEffectValue : g > -_minEffectValue ? -_minEffectValue : g;
                        else
                            CurrentMoveParam.Gain =
                                g > _maxEffectValue ? _maxEffectValue : g < _minEffectValue ? _minEffectValue : g;

                        // The view model stores the magnitude truncated to an integer. A handle
                        // gain of −12.7 in an inverted mode is written as 12.
                        SectionCollection[CurrentMoveParam.Index].MaxEffect.Value = IsInvert(SectionCollection[CurrentMoveParam.Index])
                            ? (int)-CurrentMoveParam.Gain
                            : (int)CurrentMoveParam.Gain;
                        // Frequency follows the pointer only when CanChangeFreq is set. It is
                        // clamped to 20..20000 Hz and truncated to whole hertz in the view model.
                        if (CanChangeFreq)
                        {
                            var fq = GetF(onPoint.X);
                            CurrentMoveParam.Freq = fq > 20000 ? 20000 : fq < 20 ? 20 : fq;
                            SectionCollection[CurrentMoveParam.Index].Frequency.Value = (int)CurrentMoveParam.Freq;
                        }

                        CurrentMoveParam = _mBpFilter[CurrentMoveParam.Index];

                        // Bypass is refreshed from the band's Enable value before the bubbling
                        // change event is raised.
                        CurrentMoveParam.Bypass = !SectionCollection[CurrentMoveParam.Index].Enable.Value;
                        RaiseEvent(new RoutedEventArgs(IsParamChangeEvent));
                    }
                }
            }

            InvalidateVisual();
        });
    }

    /// <summary>
    /// Ends the drag but keeps CurrentMoveParam, so the last pressed handle stays highlighted.
    /// </summary>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        _isMouseDown = false;
        InvalidateVisual();
    }

    /// <summary>
    /// Draws the grid, then the filled response curve, then the meter curve over it, and the
    /// handles last so they stay on top. Handles and their hit rectangles are produced only when
    /// both CanChangeValue and CanChangeGain are set.
    /// </summary>
    public override void Render(DrawingContext drawingContext)
    {
        base.Render(drawingContext);
        DrawCurve(drawingContext);
        DrawMeterCurve(drawingContext);
        if (CanChangeValue && CanChangeGain)
            DrawGainPoint(drawingContext);
    }



    /// <summary>
    /// Modes 0 and 2 turn MaxEffect into a negative gain, both in UpdateParam and in drag clamping;
    /// any other mode value keeps it positive.
    /// </summary>
    private bool IsInvert(DEQSectionViewModel sectionViewModel)
    {
        return sectionViewModel.Mode.Value == 0 || sectionViewModel.Mode.Value == 2;
    }

    /// <summary>
    /// Skips bands whose gain lies outside MinY..MaxY, so those get no handle and no fresh hit
    /// rectangle. Each handle is a ring: the even-odd fill of an outer and an inner circle paints
    /// only the area between them. The one-based band number is centred horizontally with its top
    /// at the inner circle's top edge. The larger PointOuterWidth square becomes the area
    /// OnPointerPressed hit-tests.
    /// </summary>
    private void DrawGainPoint(DrawingContext g)
    {
        foreach (var biquadParam in _mBpFilter)
            if (biquadParam != null && !(biquadParam.Gain > MaxY) && !(biquadParam.Gain < MinY))
            {
                // Render calls this only when CanChangeGain is set, so every drawn band is marked
                // gain-editable here.
                if (biquadParam.Gain != 0 || CanChangeGain)
                    biquadParam.CanChangeGain = true;
                if (biquadParam.CanChangeGain)
                {
                    var c = new Point(GetX(biquadParam.Freq), GetY(biquadParam.Gain));
                    var rect1 = new Rect(c.X - PointWidth / 2, c.Y - PointWidth / 2, PointWidth, PointWidth);
                    var rect2 = new Rect(c.X - PointInnerWidth / 2, c.Y - PointInnerWidth / 2, PointInnerWidth,
                        PointInnerWidth);
                    var outerCircle = new EllipseGeometry(rect1);
                    var innerCircle = new EllipseGeometry(rect2);
                    var group = new GeometryGroup { FillRule = FillRule.EvenOdd };
                    group.Children.Add(outerCircle);
                    group.Children.Add(innerCircle);
                    var cb = ColorScheme.PointColor;
                    if (biquadParam.Equals(CurrentMoveParam)) cb = ColorScheme.FocusPointColor;
                    var brush = new SolidColorBrush(cb, 1);
                    g.DrawGeometry(brush,
                        new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1)),
                        group);
                    var formattedText = GetFormattedText((biquadParam.Index + 1).ToString(), 10);
                    g.DrawText(formattedText, new Point(c.X - formattedText.Width / 2, c.Y - PointInnerWidth / 2));
                    biquadParam.RectPoint = new Rect(c.X - PointOuterWidth / 2, c.Y - PointOuterWidth / 2,
                        PointOuterWidth, PointOuterWidth);
                }
            }
    }

    /// <summary>
    /// Class-wide handlers: changing BypassAll or Mode on any instance rebuilds that instance's
    /// parameters and redraws it.
    /// </summary>
    static DynamicEqualizerDiagram()
    {
        BypassAllProperty.Changed.AddClassHandler<DynamicEqualizerDiagram>((diagramBase, ea) =>
            {
                diagramBase.UpdateParam();
                diagramBase.InvalidateVisual();
            }
        );
        ModeProperty.Changed.AddClassHandler<DynamicEqualizerDiagram>((diagramBase, ea) =>
            {
                diagramBase.UpdateParam();
                diagramBase.InvalidateVisual();
            }
        );
    }


    /// <summary>
    /// Adds the dB magnitude of a peaking filter at each frequency in ax to the matching ay entry,
    /// so callers zero ay first and can stack bands. With A = 10^(gain/40), at w = wc the terms a
    /// and d vanish and the ratio is A², giving exactly the band gain. For gain 12, A² ≈ 3.98 and
    /// 20·log10(3.98) ≈ 12 dB. Far below fc the ratio tends to 1, which is 0 dB. A gain of 0 gives
    /// A = 1 and 0 dB everywhere.
    /// </summary>
    private void UpdateBiquad(double fc, double gain, double q, double[] ax, ref double[] ay)
    {
        double lQ = q;
        var wc = 2 * Math.PI * fc;
        var wc2 = wc * wc;
        var wc3 = wc2 * wc;
        var A = Math.Pow(10, gain / 40);
        var A2 = A * A;
        var Q2 = lQ * lQ;
        var y1 = wc2 / Q2;
        var sq = (A2 - 1) / (A * lQ);
        for (long i = 0; i < ax.Length; i++)
        {
            var w = ax[i] * 2 * Math.PI;
            var w2 = w * w;
            var w3 = w * w2;
            var a = (wc2 - w2) * (wc2 - w2);
            var u = y1 * w2;
            var x = a + u;
            var d = sq * (wc3 * w - wc * w3);
            var g = a + u / A2;
            ay[i] += 20 * Math.Log10(Math.Sqrt(x * x + d * d) / g);
        }
    }

    /// <summary>
    /// Samples one frequency per horizontal pixel plus each band's centre frequency, so every peak
    /// lands on a sample, then sorts them so points run left to right. A 600-pixel plot with 15
    /// bands gives 615 samples. Each band's Meter value is its gain, and every point is finally
    /// clamped vertically into the plot area.
    /// </summary>
    private void UpdateMeterCurve()
    {
        long skipX = 1;
        var numSamples = (int)Math.Ceiling((CoordinateRect.Right - CoordinateRect.Left) / skipX);
        numSamples += _mBpFilter.Length;
        var x = new double[numSamples];
        long i;
        // A null slot leaves frequency 0 in its place.
        for (i = 0; i < _mBpFilter.Length; i++)
            if (_mBpFilter[i] != null)
                x[i] = _mBpFilter[i].Freq;
        var ti = (long)CoordinateRect.Left;
        for (; i < numSamples; i++)
        {
            // Holds sampling at the right edge if the rounded-up width yields one sample more than
            // remaining pixels.
            if (ti > CoordinateRect.Right) ti = (long)CoordinateRect.Right;
            x[i] = GetF(ti);
            ti += skipX;
        }

        Array.Sort(x);
        var y = new double[numSamples];
        var gain = new double[numSamples];
        for (i = 0; i < y.Length; i++) y[i] = 0;
        for (i = 0; i < _mBpFilter.Length; i++)
        {
            if (_mBpFilter[i] == null) continue;
            var meter = _mBpFilter[i].Meter;
            if (_mBpFilter[i].FilterType == 0)
            {
                UpdateBiquad(_mBpFilter[i].Freq, meter, _mBpFilter[i].Q, x, ref y);
            }
            else
            {
                var smpl = numSamples;
                // Twice the frequency at the right edge is used as the sample rate, and results
                // are limited to ±18 dB.
                var fs = GetF(CoordinateRect.Right) * 2;
                var type = 0;
                // Type 1 is passed on as 3 and type 2 as 6; any other value falls back to 0.
                switch (_mBpFilter[i].FilterType)
                {
                    case 1:
                        type = 3;
                        break;
                    case 2:
                        type = 6;
                        break;
                }

                var lFilterT = new Filters.FilterT
                {
                    q = _mBpFilter[i].Q,
                    filter_type = ConvertToFilterType(type),
                    freq = (int)_mBpFilter[i].Freq,
                    fs = (int)fs,
                    gain = meter,
                    smpl = smpl
                };
                Filters.Filters_freqz(ref lFilterT, x, gain, 18, -18);
                for (var k = 0; k < numSamples; k++) y[k] = y[k] + gain[k];
            }
        }

        _mPtMeterCurve = new Point[numSamples];
        for (i = 0; i < y.Length; i++)
        {
            _mPtMeterCurve[i] = new Point(GetX(x[i]), GetY(y[i]));
            if (_mPtMeterCurve[i].Y < CoordinateRect.Top)
                _mPtMeterCurve[i] = new Point(_mPtMeterCurve[i].X, CoordinateRect.Top);
            if (_mPtMeterCurve[i].Y > CoordinateRect.Bottom)
                _mPtMeterCurve[i] = new Point(_mPtMeterCurve[i].X, CoordinateRect.Bottom);
        }
    }

    /// <summary>
    /// Same sampling and clamping as UpdateMeterCurve. Here each band contributes its Gain, and
    /// non-zero types use SampleRate with GainMax and GainMin as limits.
    /// </summary>
    private void UpdateCurve()
    {
        long skipX = 1;
        var numSamples = (int)Math.Ceiling((CoordinateRect.Right - CoordinateRect.Left) / skipX);
        numSamples += _mBpFilter.Length;
        var x = new double[numSamples];
        long i;
        for (i = 0; i < _mBpFilter.Length; i++)
            if (_mBpFilter[i] != null)
                x[i] = _mBpFilter[i].Freq;
        var ti = (long)CoordinateRect.Left;
        for (; i < numSamples; i++)
        {
            if (ti > CoordinateRect.Right) ti = (long)CoordinateRect.Right;
            x[i] = GetF(ti);
            ti += skipX;
        }

        Array.Sort(x);
        var y = new double[numSamples];
        var gain = new double[numSamples];
        for (i = 0; i < y.Length; i++) y[i] = 0;
        for (i = 0; i < _mBpFilter.Length; i++)
        {
            if (_mBpFilter[i] == null) continue;
            // A bypassed band adds a flat 0 dB, since a zero gain yields 0 at every frequency.
            var gain1 = _mBpFilter[i].Bypass ? 0 : _mBpFilter[i].Gain;
            if (_mBpFilter[i].FilterType == 0)
            {
                UpdateBiquad(_mBpFilter[i].Freq, gain1, _mBpFilter[i].Q, x, ref y);
            }
            else
            {
                var smpl = numSamples;
                var fs = SampleRate;
                var type = 0;
                switch (_mBpFilter[i].FilterType)
                {
                    case 1:
                        type = 3;
                        break;
                    case 2:
                        type = 6;
                        break;
                }

                var lFilterT = new Filters.FilterT
                {
                    q = _mBpFilter[i].Q,
                    filter_type = ConvertToFilterType(type),
                    freq = (int)_mBpFilter[i].Freq,
                    fs = (int)fs,
                    gain = gain1,
                    smpl = smpl
                };
                Filters.Filters_freqz(ref lFilterT, x, gain, GainMax, GainMin);
                for (var k = 0; k < numSamples; k++) y[k] = y[k] + gain[k];
            }
        }

        _mPtCurve = new Point[numSamples];
        for (i = 0; i < y.Length; i++)
        {
            _mPtCurve[i] = new Point(GetX(x[i]), GetY(y[i]));
            if (_mPtCurve[i].Y < CoordinateRect.Top)
                _mPtCurve[i] = new Point(_mPtCurve[i].X, CoordinateRect.Top);
            if (_mPtCurve[i].Y > CoordinateRect.Bottom)
                _mPtCurve[i] = new Point(_mPtCurve[i].X, CoordinateRect.Bottom);
        }
    }

    /// <summary>
    /// Replaces _mBpFilter with fresh BiquadParam objects, one per section in the same order. It
    /// copies frequency, signed gain, meter, Q and type, and sets Bypass to the inverse of Enable.
    /// A MaxEffect of 12 becomes a gain of −12 in modes 0 and 2 and +12 otherwise. The new objects'
    /// hit rectangles are set only when the next render draws their handles.
    /// </summary>
    private void UpdateParam()
    {
        if (SectionCollection != null)
        {
            IsFilterChanging = true;
            _mBpFilter = new BiquadParam[SectionCollection.Count];
            for (var i = 0; i < SectionCollection.Count; i++)
            {
                _mBpFilter[i] = new BiquadParam();
                _mBpFilter[i].Freq = SectionCollection[i].Frequency.Value;
                _mBpFilter[i].Gain =
                    IsInvert(SectionCollection[i]) ? -SectionCollection[i].MaxEffect.Value : SectionCollection[i].MaxEffect.Value;
                _mBpFilter[i].Meter = SectionCollection[i].Meter.Value;
                _mBpFilter[i].Index = i;
                _mBpFilter[i].QParam[0].Index = i;
                _mBpFilter[i].QParam[1].Index = i;
                _mBpFilter[i].Bypass = !SectionCollection[i].Enable.Value;
                _mBpFilter[i].FilterType = SectionCollection[i].FilterType.Value;
                _mBpFilter[i].Q = SectionCollection[i].QValue.Value;
            }

            IsFilterChanging = false;
            InvalidateVisual();
        }
    }
    #endregion
}
