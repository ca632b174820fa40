/*
 * Mirrors a collection of filter view models into an array of BiquadParam entries, sums their
 * magnitude responses over a per-pixel frequency axis, and draws the result as a filled curve with
 * a numbered, draggable point for each filter. Each view-model parameter's PropertyChanged is
 * routed to UpdateParam(sender, name). That method copies the one changed value into the entry at
 * the same index and redraws, so ParamEqItems and _mBpFilter must stay index-aligned. Render
 * records each point's and Q handle's hit rectangle, and the pointer handlers hit-test against
 * those, so only what the last render drew can be grabbed. Drags convert screen positions back
 * into gain, frequency or Q, write them to the view models and raise IsParamChangeEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Avalonia;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using SpeakerManager.Services;
using SpeakerManager.ViewModels;

namespace SpeakerManager.Views;

/// <summary>
/// Relies on DiagramBase for the plot rectangle, the axis conversions GetX, GetY, GetF, GetD and
/// GetEqX, the sample rate and the point sizes used throughout.
/// </summary>
public class ParamEqualizerDiagram : DiagramBase
{
    /// <summary>
    ///     全bypass
    /// </summary>
    public static readonly StyledProperty<bool> BypassAllProperty =
        AvaloniaProperty.Register<ParamEqualizerDiagram, bool>(nameof(BypassAll), true, false, BindingMode.OneWay);

    /// <summary>
    ///     是否可以修改频率
    /// </summary>
    public static readonly StyledProperty<bool> CanChangeFreqProperty =
        AvaloniaProperty.Register<ParamEqualizerDiagram, bool>(nameof(CanChangeFreq), false, false);

    /// <summary>
    ///     是否可以修改增益
    /// </summary>
    public static readonly StyledProperty<bool> CanChangeGainProperty =
        AvaloniaProperty.Register<ParamEqualizerDiagram, bool>(nameof(CanChangeGain), true, false, BindingMode.OneWay);

    /// <summary>
    ///     是否可以修改Q值
    /// </summary>
    public static readonly StyledProperty<bool> CanChangeQProperty =
        AvaloniaProperty.Register<ParamEqualizerDiagram, bool>(nameof(CanChangeQ), false, false, BindingMode.OneWay);

    /// <summary>
    /// Read once in the constructor to create the default items, before any value can be set from
    /// outside, so 15 items are created; later changes to this property rebuild nothing.
    /// </summary>
    public static readonly StyledProperty<int> FilterNumProperty =
        AvaloniaProperty.Register<ParamEqualizerDiagram, int>(nameof(FilterNum), 15, false, BindingMode.OneWay);


    public static readonly StyledProperty<int> EQTypeProperty =
        AvaloniaProperty.Register<ParamEqualizerDiagram, int>(nameof(EQType), 0, false, BindingMode.OneWay);

    /// <summary>
    ///     Q值是否为带宽Db值
    /// </summary>
    public static readonly StyledProperty<bool> IsDbWidthProperty =
        AvaloniaProperty.Register<ParamEqualizerDiagram, bool>(nameof(IsDbWidth), false, false, BindingMode.OneWay);

    /// <summary>
    /// Bubbles up from the diagram on every drag move that edits a point's gain or frequency;
    /// Q-handle drags do not raise it.
    /// </summary>
    public static readonly RoutedEvent IsParamChangeEvent =
        RoutedEvent.Register<ParamEqualizerDiagram, RoutedEventArgs>("IsParamChangeEvent",
            RoutingStrategies.Bubble);


    /// <summary>
    /// The selected filter entry, set by a press on its point or on one of its Q handles and kept
    /// after release; drawing highlights the entry with the same Index.
    /// </summary>
    public BiquadParam? CurrentMoveParam;
    /// <summary>
    /// True only while UpdateParam(bool, int) is copying view-model values into _mBpFilter.
    /// </summary>
    public bool IsFilterChanging;

    private readonly double _pixelsPerDip;

    /// <summary>
    /// 用于计算按键按下时间，修复快速双击时按住状况
    /// </summary>
    private readonly Stopwatch _stopwatchTimer;


    /// <summary>
    /// When set, drags change Q instead of gain and frequency. Release leaves it set; it is cleared
    /// at the start of the next press.
    /// </summary>
    private BiquadParam.QvParam? _currentQParam; //标记当前操作的Q值竖线

    /// <summary>
    /// Set on press and cleared on release; a second press while it is set is ignored, and moves
    /// edit values only while it is set.
    /// </summary>
    private bool _isMouseDown; // 标记鼠标按下

    private ObservableCollection<FilterViewModel> _paramEqItems = new();

    /// <summary>
    /// Holds one entry per ParamEqItems item at the same index; the change handlers write by that
    /// index, so the array is rebuilt whenever the collection is replaced.
    /// </summary>
    private BiquadParam[] _mBpFilter;
    /// <summary>
    /// Screen points of the summed response, recomputed by UpdateCurve on every DrawCurve.
    /// </summary>
    private Point[] _mPtCurve = new Point[2];


    private Point _mouseDownPoint; //鼠标按下位置 

    /// <summary>
    /// Screen points of the selected filter's own response, filled by UpdateCurrentCurve.
    /// </summary>
    private Point[]? _currentCurve;

    /// <summary>
    /// Upper clamp in dB for a dragged gain; with _gainMin it limits drags to -20..15 dB whatever
    /// the axis labels show.
    /// </summary>
    private double _gainMax = 15;


    private double _gainMin = -20;


    /// <summary>
    /// Holds the stopwatch's elapsed milliseconds, refreshed on every drag move.
    /// </summary>
    private long _tickCount;

    private double _lastX;


    static ParamEqualizerDiagram()
    {
        // One class handler serves every instance: any BypassAll change rebuilds all entries from
        // the items before redrawing.
        BypassAllProperty.Changed.AddClassHandler<ParamEqualizerDiagram>((diagramBase, ea) =>
        {
            diagramBase.UpdateParam(true, 0);
            diagramBase.InvalidateVisual();
        });
    }

    /// <summary>
    /// Sets up the axes, creates the default items, then builds _mBpFilter and subscribes; the
    /// build must come before the subscription because the handlers index into _mBpFilter.
    /// </summary>
    public ParamEqualizerDiagram()
    {
        ParamEqItems.Clear();
        IsEqDiagram = true;
        IsDrawSpectrum = true;
        RightYArray = "-90,-80,-70,-60,-50,-40,-30,-20,-10,0";
        IsDrawRightMark = true;
        XArray =
            "20, 30, 40, 50, 60, 70, 80, 90,100,200,300,400,500,600,700,800,900,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000,20000";
        YArray = "-36, -30, -24, -18, -12,-6,0,6";

        _pixelsPerDip = 1;
        // Replaces the YArray set above with -25..20 dB in steps of 5 and turns every editing flag
        // on, overriding the false defaults of CanChangeFreq and CanChangeQ.
        InitializeComponent();
        _stopwatchTimer = new Stopwatch();
        _stopwatchTimer.Start();
        // Default centres sit half an octave apart: 100·2^((i+1)/2) truncated to int gives 141,
        // 200, 282 and so on, up to 18101 Hz for i = 14.
        for (var i = 0; i < FilterNum; i++)
        {
            var vm = new FilterViewModel(0, i, DspParamType.InputPEQ,
                (int)(100 * Math.Pow(2, (i + 1) / 2.0)));
            ParamEqItems.Add(vm);
        }

        // Replaced with one entry per item by the BypassAll change handler on the next line, and
        // again by UpdateParam below.
        _mBpFilter = new BiquadParam[2];
        // Moving from the default true fires the class handler, so the entries are already rebuilt
        // here.
        BypassAll = false;

        UpdateParam();
        ParamEqItemsChanged();
    }

    /// <summary>
    ///     滤波器参数发生改变
    /// </summary>
    public event EventHandler? IsParamChanged
    {
        // Exposes the routed event as a CLR event; handlers attached here receive
        // IsParamChangeEvent as this control raises it.
        add => AddHandler(IsParamChangeEvent, value);
        remove => RemoveHandler(IsParamChangeEvent, value);
    }

    /// <summary>
    /// The diagram-wide enable switch; a point drag turns it on when it is off. It can be null,
    /// which the drag code checks before use.
    /// </summary>
    public DSPParameter<bool> Enable { get; set; }


    /// <summary>
    ///     是否全bypass
    /// </summary>
    public bool BypassAll
    {
        get => GetValue(BypassAllProperty);
        set => SetValue(BypassAllProperty, value);
    }

    /// <summary>
    ///     可以修改频率
    /// </summary>
    public bool CanChangeFreq
    {
        get => GetValue(CanChangeFreqProperty);
        set => SetValue(CanChangeFreqProperty, value);
    }

    /// <summary>
    ///     可以修改增益
    /// </summary>
    public bool CanChangeGain
    {
        get => GetValue(CanChangeGainProperty);
        set => SetValue(CanChangeGainProperty, value);
    }

    /// <summary>
    ///     可以修改Q值
    /// </summary>
    public bool CanChangeQ
    {
        get => GetValue(CanChangeQProperty);
        set => SetValue(CanChangeQProperty, value);
    }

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
    ///     Q值是否为带宽Db值
    /// </summary>
    public bool IsDbWidth
    {
        get => GetValue(IsDbWidthProperty);
        set => SetValue(IsDbWidthProperty, value);
    }

    /// <summary>
    /// Assigning a new collection first rebuilds _mBpFilter from it and then subscribes to its
    /// items' parameters, which keeps the index alignment the change handlers depend on.
    /// </summary>
    public ObservableCollection<FilterViewModel> ParamEqItems
    {
        get => _paramEqItems;
        set
        {
            foreach (var item in _paramEqItems)
            {
                item.Gain.PropertyChanged -= Item1_PropertyChanged;
                item.FilterType.PropertyChanged -= Item2_PropertyChanged;
                item.Frequency.PropertyChanged -= Item3_PropertyChanged;
                item.QValue.PropertyChanged -= Item4_PropertyChanged;
                item.Enable.PropertyChanged -= Item5_PropertyChanged;
            }

            _paramEqItems = value;
            UpdateParam();
            ParamEqItemsChanged();
        }
    }

    /// <summary>
    /// Attaches one handler per parameter kind to each item's five DSPParameter objects. The sender
    /// each handler receives is that parameter object, which UpdateParam(sender, name) matches by
    /// reference to find the item's index.
    /// </summary>
    private void ParamEqItemsChanged()
    {
        foreach (var item in ParamEqItems)
        {
            item.Gain.PropertyChanged += Item1_PropertyChanged;
            item.FilterType.PropertyChanged += Item2_PropertyChanged;
            item.Frequency.PropertyChanged += Item3_PropertyChanged;
            item.QValue.PropertyChanged += Item4_PropertyChanged;
            item.Enable.PropertyChanged += Item5_PropertyChanged;
        }
    }

    private void Item1_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        UpdateParam(sender, nameof(FilterViewModel.Gain));
    }

    private void Item2_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Forwards only when the sender is a DSPParameter<int>, the type of a filter-type
        // parameter.
        if (sender is DSPParameter<int> d)
        {
            var index = 0;
            foreach (var vm in ParamEqItems)
            {
                index++;
                if (d == vm.FilterType)
                    break;
            }

            UpdateParam(sender, nameof(FilterViewModel.FilterType));
        }
    }

    private void Item3_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        UpdateParam(sender, nameof(FilterViewModel.Frequency));
    }

    private void Item4_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        UpdateParam(sender, nameof(FilterViewModel.QValue));
    }

    private void Item5_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        UpdateParam(sender, "ByPass");
    }

    /// <summary>
    /// Scans ParamEqItems for the item whose parameter object is the sender and copies just that
    /// one value into the entry at the same index, then redraws. If no item matches, nothing is
    /// copied but the redraw still happens. Example: setting item 3's Gain to 6 copies 6 into
    /// _mBpFilter[3].Gain.
    /// </summary>
    private void UpdateParam(object? sender, string name)
    {
        switch (name)
        {
            case nameof(FilterViewModel.Gain):
                for (var i = 0; i < ParamEqItems.Count; i++)
                {
                    var vm = ParamEqItems[i];
                    if (vm.Gain == sender)
                    {
                        _mBpFilter[i].Gain = vm.Gain.Value;
                        break;
                    }
                }

                break;
            case nameof(FilterViewModel.FilterType):

                for (var i = 0; i < ParamEqItems.Count; i++)
                {
                    var vm = ParamEqItems[i];
                    if (vm.FilterType == sender)
                    {
                        _mBpFilter[i].FilterType = vm.FilterType.Value;
                        break;
                    }
                }

                break;
            case nameof(FilterViewModel.Frequency):
                for (var i = 0; i < ParamEqItems.Count; i++)
                {
                    var vm = ParamEqItems[i];
                    if (vm.Frequency == sender)
                    {
                        _mBpFilter[i].Freq = vm.Frequency.Value;
                        break;
                    }
                }

                break;
            case nameof(FilterViewModel.QValue):
                for (var i = 0; i < ParamEqItems.Count; i++)
                {
                    var vm = ParamEqItems[i];
                    if (vm.QValue == sender)
                    {
                        _mBpFilter[i].Q = vm.QValue.Value;
                        break;
                    }
                }

                break;
            case "ByPass":
                for (var i = 0; i < ParamEqItems.Count; i++)
                {
                    var vm = ParamEqItems[i];
                    if (vm.Enable == sender)
                    {
                        // Enable true means the filter is active, so Bypass stores its negation.
                        _mBpFilter[i].Bypass = !vm.Enable.Value;
                        break;
                    }
                }

                break;
        }

        InvalidateVisual();
    }


    /// <summary>
    /// Recomputes the summed curve, then builds one closed figure: the curve points from left to
    /// right, the bottom-right and bottom-left corners, and back to the first point. The closing
    /// edges are passed false so they are not stroked, which leaves the area under the curve filled
    /// with an outline only along the response.
    /// </summary>
    public void DrawCurve(DrawingContext g)
    {
        var rectCoordinate = CoordinateRect;
        //绘制曲线，动态计算曲线上每一点的值
        UpdateCurve();
        var geometry = new StreamGeometry();
        using (var context = geometry.Open())
        {
            context.BeginFigure(_mPtCurve.First(), true);
            foreach (var point in _mPtCurve)
                context.LineTo(point);

            context.LineTo(new Point(rectCoordinate.Right, rectCoordinate.Bottom), false);
            context.LineTo(new Point(rectCoordinate.Left, rectCoordinate.Bottom), false);
            context.LineTo(_mPtCurve.First(), false);

            var color = new SolidColorBrush(ColorScheme.DiagramCurveColor);
            var colorLine = new SolidColorBrush(ColorScheme.ConnectLineColor);

            // BypassAll changes only the fill colour here; the curve's shape still comes from each
            // entry's own Bypass.
            if (BypassAll) color = new SolidColorBrush(ColorScheme.DiagramPassCurveColor);
            g.DrawGeometry(color, new Pen(colorLine, 1.5), geometry);
        }
    }

    /// <summary>
    /// Sets the editing defaults. CanChangeValue is the flag Render checks before drawing the
    /// filter points, so without it no points are drawn and their hit rectangles are not refreshed.
    /// </summary>
    public void InitializeComponent()
    {
        YArray = "-25,-20,-15,-10,-5,0,5,10,15,20";

        CanChangeFreq = true;
        CanChangeGain = true;
        CanChangeQ = true;
        CanChangeValue = true;
    }


    #region 交互逻辑

    /// <summary>
    /// Chooses what a drag will edit. The previous selection's Q handles are hidden first, then the
    /// press is hit-tested against the rectangles recorded by the last render. A Q handle counts
    /// only if it belongs to the filter already selected, so a first press selects a point and a
    /// later press can grab one of its Q handles; the left handle wins where both overlap.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (CurrentMoveParam != null)
        {
            CurrentMoveParam.QParam[0].IsShow = false;
            CurrentMoveParam.QParam[1].IsShow = false;
        }

        if (_isMouseDown) return;
        Dispatcher.UIThread.Invoke(() =>
        {
            _isMouseDown = true;
            _currentQParam = null;
            _mouseDownPoint = new Point(e.GetPosition(this).X, e.GetPosition(this).Y);
            // Point hit: the first entry whose RectPoint, set by DrawGainPoint, contains the
            // press.
            var biquad = _mBpFilter.FirstOrDefault(c => c != null && c.RectPoint.Contains(_mouseDownPoint));
            var biquad1 = _mBpFilter.FirstOrDefault(c => c?.QParam != null && c.QParam[0].RectPt.Contains(_mouseDownPoint));
            if (biquad1 != null && CurrentMoveParam != null && biquad1.Index == CurrentMoveParam.Index)
            {
                _currentQParam = biquad1.QParam[0]; //优先左边
                biquad1.QParam[0].IsShow = true;
                biquad1.QParam[1].IsShow = true;
                e.Handled = true;
                e.Pointer.Capture(this);
            }
            else
            {
                biquad1 = _mBpFilter.FirstOrDefault(c => c?.QParam != null && c.QParam[1].RectPt.Contains(_mouseDownPoint));
                if (biquad1 != null && CurrentMoveParam != null && biquad1.Index == CurrentMoveParam.Index)
                {
                    _currentQParam = biquad1.QParam[1];
                    biquad1.QParam[0].IsShow = true;
                    biquad1.QParam[1].IsShow = true;
                    e.Handled = true;
                    e.Pointer.Capture(this);
                }
            }

            // With a Q handle held, the selection is that handle's filter; otherwise it is the
            // point under the press, or null.
            if (_currentQParam == null)
                CurrentMoveParam = biquad;
            else
                CurrentMoveParam = biquad1;
            if (CurrentMoveParam == null)
            {
                // With nothing selected the held Q handle is dropped too, so later moves edit
                // nothing.
                _currentQParam = null;
            }
            else
            {
                // Only the selected entry keeps its left flag set, and DrawGainPoint draws Q
                // handles only for entries with that flag.
                foreach (var c in _mBpFilter)
                    c.QParam[0].IsShow = c.Index == CurrentMoveParam.Index;
                e.Handled = true;
                // Capture keeps move and release events coming to this control when the pointer
                // leaves it mid-drag.
                e.Pointer.Capture(this);
            }
        });
    }

    /// <summary>
    /// Turns a drag into new values and always redraws. With a Q handle held, the handle's
    /// horizontal distance from the filter centre becomes Q. Otherwise the pointer's Y becomes gain
    /// and its X becomes frequency for the selected filter. The values are written to the view
    /// models, whose subscribed parameter handlers carry them into _mBpFilter.
    /// </summary>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        Dispatcher.UIThread.Invoke(() =>
        {
            var mouseOnPoint = e.GetPosition(this);
            var biquad = _mBpFilter.FirstOrDefault(c => c != null && c.RectPoint.Contains(mouseOnPoint));
            BiquadParam.QvParam qvParam = null;
            if (biquad == null)
            {
                BiquadParam? biquad1 = _mBpFilter.FirstOrDefault(c => c?.QParam != null && c.QParam[0].RectPt.Contains(mouseOnPoint));
                if (biquad1 != null)
                {
                    qvParam = biquad1.QParam[0];
                }
                else
                {
                    biquad1 = _mBpFilter.FirstOrDefault(c => c?.QParam != null && c.QParam[1].RectPt.Contains(mouseOnPoint));
                    if (biquad1 != null) qvParam = biquad1.QParam[1];
                }
            }

            if (_isMouseDown)
            {
                long end = _stopwatchTimer.ElapsedMilliseconds;
                // Masking with long.MaxValue clears the sign bit, so the stored count is never
                // negative.
                _tickCount = (end & long.MaxValue);
                var mousePoint = e.GetPosition(this);
                // The pointer's X is held between the pixel columns for 0 Hz and 20 kHz before any
                // conversion.
                var maxX = GetX(20000);
                var minX = GetX(0);
                if (mousePoint.X > maxX)
                {
                    mousePoint = new Point(maxX, mousePoint.Y);
                }
                else if (mousePoint.X < minX)
                {
                    mousePoint = new Point(minX, mousePoint.Y);
                }

                if (CurrentMoveParam != null)
                {
                    if (_currentQParam != null)
                    {
                        // Distance from the filter centre to the pointer, positive when the
                        // pointer is left of centre. The left handle ignores moves past the centre
                        // to the right and the right handle ignores moves to the left, so a handle
                        // never crosses its point.
                        var dis = GetEqX(ParamEqItems[_currentQParam.Index].Frequency.Value) - mousePoint.X;
                        if (_currentQParam.IsLeft)
                        {
                            if (dis < 0) return;
                        }
                        else
                        {
                            if (dis > 0) return;
                        }

                        var dis1 = Math.Abs(dis);
                     
                        // Example: a handle about 124 px from the centre gives Q ≈ 1 through GetQ.
                        var qValue = GetQ(dis1);
                        ParamEqItems[_currentQParam.Index].QValue.Value = qValue;
                    }
                    else
                    {
                        if (CanChangeGain && CurrentMoveParam.CanChangeGain)
                        {
                            // Example: a pointer at 7.8 dB stores 7.8 on the entry but 7 in the
                            // view model, because the cast truncates toward zero; -3.7 becomes -3.
                            // Values outside the range are first clamped to -20 or 15.
                            var d = GetD(mousePoint.Y);
                            CurrentMoveParam.Gain = d > _gainMax ? _gainMax : d < _gainMin ? _gainMin : d;
                            ParamEqItems[CurrentMoveParam.Index].Gain.Value = (int)CurrentMoveParam.Gain;
                        }

                        if (CanChangeFreq)
                        {
                            // Frequency is clamped to 20..20000 Hz and truncated to whole hertz
                            // for the view model.
                            var m = GetF(mousePoint.X);
                            CurrentMoveParam.Freq = m > 20000 ? 20000 : m < 20 ? 20 : m;
                            ParamEqItems[CurrentMoveParam.Index].Frequency.Value = (int)CurrentMoveParam.Freq;
                        }

                        // Dragging a point also enables that filter and, when it exists and is
                        // off, the diagram-wide Enable.
                        ParamEqItems[CurrentMoveParam.Index].Enable.Value = true;
                        CurrentMoveParam.Bypass = !ParamEqItems[CurrentMoveParam.Index].Enable.Value;
                        if (Enable != null && !Enable.Value)
                            Enable.Value = true;
                        // Raised on every move, so listeners see each intermediate value of a
                        // drag.
                        RaiseEvent(new RoutedEventArgs(IsParamChangeEvent));
                    }
                }
                else if (_currentQParam != null)
                {
                    // Same Q mapping without a selected filter; here the handle's hit rectangle is
                    // also moved to follow the pointer.
                    var dis = GetEqX(ParamEqItems[_currentQParam.Index].Frequency.Value) - mousePoint.X;
                    if (_currentQParam.IsLeft)
                    {
                        if (dis < 0) return;
                    }
                    else
                    {
                        if (dis > 0) return;
                    }

                    _currentQParam.RectPt = new Rect(mousePoint.X - PointInnerWidth / 2, mousePoint.Y - PointInnerWidth / 2,
                        PointInnerWidth, PointInnerWidth);
                    var dis1 = Math.Abs(dis);

                    var qValue = GetQ(dis1);
                    ParamEqItems[_currentQParam.Index].QValue.Value = qValue;
                }
            }

            InvalidateVisual();
        });
    }

    /// <summary>
    /// Ends the drag and releases capture; the selection stays as it is, so the next press starts
    /// from it, and the held Q handle stays until the next press clears it.
    /// </summary>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        _isMouseDown = false;
        if (e.Pointer.Captured == this!)
            //释放鼠标捕获
            e.Pointer.Capture(null);
        InvalidateVisual();
    }

    #endregion


    #region 绘制事件

    /// <summary>
    /// The filter points are drawn after the curve so they sit on top, and drawing them also
    /// refreshes the hit rectangles the pointer handlers use.
    /// </summary>
    public override void Render(DrawingContext drawingContext)
    {
        base.Render(drawingContext);
        DrawCurve(drawingContext);

        if (CanChangeValue) DrawGainPoint(drawingContext);
    }

    /// <summary>
    /// Draws a filled three-point path. By default the apex lies w to the right of point and the
    /// base stands on point's X, so it points right; with isRight the apex sits on point and the
    /// base lies w to the right, so it points left. The two Q handles use one of each, so both
    /// point toward their filter.
    /// </summary>
    private void DrawTriangle(DrawingContext g, Color pointColor, Point point, double w, double h,
        bool isRight = false)
    {
        
        var point1 = new Point(point.X + w, point.Y);
        var point2 = new Point(point1.X - w, point1.Y - h / 2);
        var point3 = new Point(point1.X - w, point1.Y + h / 2);

        if (isRight)
        {
            point1 = new Point(point.X, point.Y);
            point2 = new Point(point1.X + w, point1.Y - h / 2);
            point3 = new Point(point1.X + w, point1.Y + h / 2);
        }
        
        var figure = new PathFigure { StartPoint = point1 };

        var lineSegment1 = new LineSegment();
        var lineSegment2 = new LineSegment();
        lineSegment1.Point = point2;
        lineSegment2.Point = point3;
        figure.Segments.Add(lineSegment1);
        figure.Segments.Add(lineSegment2);
        var triangle = new PathGeometry();
        triangle.Figures.Add(figure);
        g.DrawGeometry(new SolidColorBrush(pointColor), new Pen(Brushes.White, 1.5), triangle);
  
    }

    /// <summary>
    /// For each entry, draws a ring at (frequency, gain) with its 1-based number, records its hit
    /// rectangle and, for the selected filter with Q editing, draws the Q handles. Types without
    /// variable gain are placed on the 0 dB line. Entries whose gain lies outside MinY..MaxY are
    /// skipped entirely, so they get neither a point nor a fresh hit rectangle.
    /// </summary>
    private void DrawGainPoint(DrawingContext g)
    {
        foreach (var c in _mBpFilter)
        {
            if (c == null) continue;
            if (c.Gain > MaxY || c.Gain < MinY) continue;
            var d1 = IsVariableGain((DspFilterType)c.FilterType) ? c.Gain : 0;
            var point = new Point(GetX(c.Freq), GetY(d1));

            var rectPt = new Rect(point.X - PointWidth / 2, point.Y - PointWidth / 2, PointWidth, PointWidth);
            //中间点
            var rectPt1 = new Rect(point.X - PointInnerWidth / 2, point.Y - PointInnerWidth / 2, PointInnerWidth,
                PointInnerWidth);
            var ellipseGeometry1 = new EllipseGeometry(rectPt);
            var ellipseGeometry2 = new EllipseGeometry(rectPt1);
            var group = new GeometryGroup();
            group.Children.Add(ellipseGeometry1);
            group.Children.Add(ellipseGeometry2);
            // Even-odd filling of the two concentric circles paints only the band between them and
            // leaves the inner disc unfilled.
            group.FillRule = FillRule.EvenOdd;
            var innerColor = ColorScheme.PointColor;
            if (CurrentMoveParam != null && c.Index == CurrentMoveParam.Index)
            {
                innerColor = ColorScheme.FocusPointColor;
                //根据左右Qv Param的显示情况更新显示
                c.QParam[0].IsShow = CurrentMoveParam.QParam[0].IsShow;
                c.QParam[1].IsShow = CurrentMoveParam.QParam[1].IsShow;
            }

            g.DrawGeometry(new SolidColorBrush(innerColor), new Pen(new SolidColorBrush(ColorScheme.PointPenColor), 1), group);

            var text = c.Index + 1;
            var formattedText = GetFormattedText(text.ToString(), 10);
            g.DrawText(formattedText,
                new Point(point.X - formattedText.Width / 2, point.Y - PointInnerWidth / 2));
            // The hit rectangle uses PointOuterWidth, which can differ from the drawn PointWidth.
            c.RectPoint = new Rect(point.X - PointOuterWidth / 2, point.Y - PointOuterWidth / 2, PointOuterWidth,
                PointOuterWidth);

            //Q值竖线及矩形显示
            if (c.CanChangeQ && c.QParam[0].IsShow && IsVariableQ((DspFilterType)c.FilterType))
            {
                // The handles turn red while one of this filter's handles is the held one.
                var qColor = Color.FromArgb(255, ColorScheme.PointPenColor.R, ColorScheme.PointPenColor.G,
                    ColorScheme.PointPenColor.B);
                if (_currentQParam != null)
                {
                    if (_currentQParam == c.QParam[0] || _currentQParam == c.QParam[1])
                        qColor = Colors.Red;
                }

                int w = 12;
                int h = 12;
                double width = PointInnerWidth;
                // The handles sit GetQxDistance(Q) pixels on either side of the point, the right
                // one shifted inward by its own width. Example: Q = 1 puts them about 124 px out,
                // Q = 0.4 at 140 px and Q = 128 at 40 px.
                c.QParam[0].RectPt = new Rect(point.X - GetQxDistance(c.Q), point.Y - width / 2, width, width);
                c.QParam[1].RectPt = new Rect(point.X + GetQxDistance(c.Q) - width, point.Y - width / 2, width, width);
                // The guide line spans the widest handle distance, 140 px (Q = 0.4), to the left
                // and 134 px to the right.
                var y = GetQxDistance(0.4);
                g.DrawLine(new Pen(new SolidColorBrush(Colors.White), 1.5),
                    new Point(point.X - y, point.Y),
                    new Point(point.X + y - 6, point.Y));
                
                DrawTriangle(g, qColor, new Point(c.QParam[0].RectPt.Left, c.QParam[0].RectPt.Top + width / 2), w, h);
                DrawTriangle(g, qColor, new Point(c.QParam[1].RectPt.Left, c.QParam[1].RectPt.Top + width / 2), w, h, true);
            }
        }
    }

    #endregion

    #region 核心参数计算

    //修改Q值
    private double GetQ(double dis) //传入左侧的Qv距离,返回Q值
    {
        // Inverse of GetQxDistance: distances from 40 to 140 px map linearly onto log2 Q, from
        // log2 128 = 7 down to log2 0.4 ≈ -1.32. Example: dis = 124.1 gives logQ = 7 - 0.841·8.32
        // ≈ 0, so Q ≈ 1. Distances under 40 px or over 140 px clamp to 128 or 0.4.
        var minQ = 0.4;
        var maxQ = 128.0;
        var width2 = 140.0;
        var width1 = 40.0;
        var widthQ = width2 - width1;
        var logMaxQ = Math.Log2(maxQ);
        var logMinQ = Math.Log2(minQ);
        var log = logMaxQ - logMinQ;
        var logQ = logMaxQ - ((dis - width1) / widthQ) * (log);
        var q = Math.Pow(2, logQ);
        if (q > maxQ) q = maxQ;
        if (q < minQ) q = minQ;
        return q;
    }

    /// <summary>
    /// Maps Q onto a handle distance from 40 px (Q = 128) to 140 px (Q = 0.4), linear in log2 Q.
    /// Example: Q = 2 gives 40 + (7 - 1)/8.32·100 ≈ 112 px. Q outside that range gives distances
    /// outside 40..140, and Q ≤ 0 makes Log2 non-finite.
    /// </summary>
    private double GetQxDistance(double q) //获取Q值竖线X偏移量
    {
        var minQ = 0.4;
        var maxQ = 128.0;
        var width2 = 140.0;
        var width1 = 40.0;
        var widthQ = width2 - width1;

        var logMaxQ = Math.Log2(maxQ);
        var logMinQ = Math.Log2(minQ);
        var log = logMaxQ - logMinQ;
        var logQ = Math.Log2(q);

        return width1 + ((logMaxQ - logQ) / log) * (widthQ);
    }

    #endregion

    #region 绘制曲线

    /// <summary>
    /// Adds the magnitude in dB of an analog peaking section to ay at each frequency in ax, so
    /// calling it for several filters sums them. With A = 10^(gain/40), fz and fzdis are the real
    /// and imaginary parts of the numerator times the conjugate denominator, and fm is the squared
    /// denominator magnitude, so their ratio is |H|. At f = fc, fzdis is 0 and the ratio reduces to
    /// A², giving exactly gain dB; far from fc it tends to 1, which is 0 dB.
    /// </summary>
    private void UpdateBiquad(double fc, double gain, double q, double[] ax, ref double[] ay)
    {
        var a = q;
        var w0 = 2 * Math.PI * fc;
        var w0Square = w0 * w0;
        var w0Cube = w0 * w0Square;
        var A = Math.Pow(10, gain / 40);
        var asquare = A * A;
        var alphasquare = a * a;
        var wSquareOverquare = w0Square / alphasquare;
        var alph = (asquare - 1) / (A * a);
        for (long a1 = 0; a1 < ax.Length; a1++)
        {
            var f = ax[a1];
            var w = 2 * Math.PI * f;
            var wSquare = w * w;
            var wCube = w * wSquare;
            var w0Ws = (w0Square - wSquare);
            var denominator = w0Ws * w0Ws;
            var numerator = wSquareOverquare * wSquare;
            var fz = denominator + numerator;
            var fzdis = alph * (w0Cube * w - w0 * wCube);
            var fm = denominator + numerator / asquare;
            //Make cal for dBAmp
            ay[a1] += 20 * Math.Log10(Math.Sqrt(fz * fz + fzdis * fzdis) / fm);
        }
    }

    /// <summary>
    /// Builds the frequency axis from every entry's centre frequency plus one frequency per pixel
    /// column, so each peak is sampled exactly at its centre. Example: a 600 px plot with 15
    /// filters gives 615 samples. Each active entry adds its response in dB, type 0 through
    /// UpdateBiquad and other types through Filters.Filters_freqz, and the results are clamped to
    /// the plot.
    /// </summary>
    private void UpdateCurve()
    {
        long interval = 1;
        var g = (int)Math.Ceiling((CoordinateRect.Right - CoordinateRect.Left) / interval);
        g += _mBpFilter.Length;
        var axis = new double[g];
        long a = 0;
        for (; a < _mBpFilter.Length; a++)
        {
            if (_mBpFilter[a] != null)
                axis[a] = _mBpFilter[a].Freq;
        }

        //添加绘制坐标
        var val = (long)CoordinateRect.Left;
        for (; a < g; a++)
        {
            // Stops the column position at the right edge, so no sample lies beyond the plot.
            if (val > CoordinateRect.Right)
                val = (long)CoordinateRect.Right;
            axis[a] = GetF(val);
            val += interval;
        }

        //Sorting for Fast Rendering
        Array.Sort(axis);

        var ay = new double[g];
        var zRawBuffer = new double[g];
        for (a = 0; a < ay.Length; a++)
            ay[a] = 0;
        for (a = 0; a < _mBpFilter.Length; a++)
        {
            if (_mBpFilter[a] != null)
            {
                // Types without variable gain contribute with 0 dB gain.
                var d1 = _mBpFilter[a].Bypass ? 0 :
                    IsVariableGain((DspFilterType)_mBpFilter[a].FilterType) ? _mBpFilter[a].Gain : 0;
                if (!_mBpFilter[a].Bypass)
                {
                    if (_mBpFilter[a].FilterType == 0)
                    {
                        UpdateBiquad(_mBpFilter[a].Freq, d1,
                            _mBpFilter[a].Q, axis, ref ay);
                    }
                    else
                    {
                        var numsamples = g;
                        var fs = SampleRate;
                        var filter = new Filters.FilterT()
                        {
                            q = _mBpFilter[a].Q,
                            filter_type = ConvertToFilterType(_mBpFilter[a].FilterType),
                            freq = (int)_mBpFilter[a].Freq,
                            fs = (int)fs,
                            gain = d1,
                            smpl = numsamples
                        };
                        // The values Filters_freqz leaves in zRawBuffer are added into ay, so the
                        // responses sum in dB.
                        Filters.Filters_freqz(ref filter, axis, zRawBuffer, GainMax, GainMin);
                        for (var i = 0; i < g; i++)
                            ay[i] += zRawBuffer[i];
                    }
                }
            }
        }

        _mPtCurve = new Point[g];

        for (a = 0; a < ay.Length; a++)
        {
            _mPtCurve[a] = new Point(GetX(axis[a]), GetY(ay[a]));
            // Values beyond the visible range are drawn flat along the top or bottom edge.
            if (_mPtCurve[a].Y < CoordinateRect.Top)
                _mPtCurve[a] = new Point(_mPtCurve[a].X, CoordinateRect.Top);
            if (_mPtCurve[a].Y > CoordinateRect.Bottom)
                _mPtCurve[a] = new Point(_mPtCurve[a].X, CoordinateRect.Bottom);
        }
    }

    /// <summary>
    /// Same computation for the selected filter alone, on a column-only axis without its centre
    /// frequency, stored in _currentCurve.
    /// </summary>
    private void UpdateCurrentCurve()
    {
        if (CurrentMoveParam != null)
        {
            long interval = 1;
            var g = (int)Math.Ceiling((CoordinateRect.Right - CoordinateRect.Left) / interval);
            var axis = new double[g];
            long a = 0;
            //添加绘制坐标
            var val = (long)CoordinateRect.Left;
            for (; a < g; a++)
            {
                if (val > CoordinateRect.Right)
                    val = (long)CoordinateRect.Right;
                axis[a] = GetF(val);
                val += interval;
            }

            //Sorting for Fast Rendering
            Array.Sort(axis);

            var ay = new double[g];
            var zRawBuffer = new double[g];
            for (a = 0; a < ay.Length; a++)
                ay[a] = 0;
            if (CurrentMoveParam != null)
            {
                var d1 = CurrentMoveParam.Bypass ? 0 : CurrentMoveParam.Gain;
                if (CurrentMoveParam.FilterType == 0)
                {
                    UpdateBiquad(CurrentMoveParam.Freq, d1, CurrentMoveParam.Q, axis, ref ay);
                }
                else
                {
                    var numsamples = g;
                    var fs = SampleRate;
                    var filter = new Filters.FilterT()
                    {
                        q = CurrentMoveParam.Q,
                        filter_type = ConvertToFilterType(CurrentMoveParam.FilterType),
                        freq = (int)CurrentMoveParam.Freq,
                        fs = (int)fs,
                        gain = CurrentMoveParam.Gain,
                        smpl = numsamples
                    };
                    Filters.Filters_freqz(ref filter, axis, zRawBuffer, GainMax, GainMin);
                    for (var i = 0; i < g; i++)
                        ay[i] += zRawBuffer[i];
                }
            }

            _currentCurve = new Point[g];

            for (a = 0; a < ay.Length; a++)
            {
                _currentCurve[a] = new Point(GetX(axis[a]), GetY(ay[a]));
                if (_currentCurve[a].Y < CoordinateRect.Top)
                    _currentCurve[a] = new Point(_currentCurve[a].X, CoordinateRect.Top);
                if (_currentCurve[a].Y > CoordinateRect.Bottom)
                    _currentCurve[a] = new Point(_currentCurve[a].X, CoordinateRect.Bottom);
            }
        }
    }

    /// <summary>
    /// Fills the area under the selected filter's own response in a translucent colour, closing the
    /// figure along the bottom of the plot.
    /// </summary>
    private void DrawCurrentCurve(DrawingContext g)
    {
        if (CurrentMoveParam != null)
        {
            var rectCoordinate = CoordinateRect;
            //绘制曲线，动态计算曲线上每一点的值
            UpdateCurrentCurve();
            if (_currentCurve == null) return;

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(_currentCurve.First(), true);
                foreach (var point in _currentCurve)
                    context.LineTo(point, true);

                context.LineTo(new Point(rectCoordinate.Right, rectCoordinate.Bottom), true);
                context.LineTo(new Point(rectCoordinate.Left, rectCoordinate.Bottom), true);
                context.LineTo(_mPtCurve.First(), true);

                var color = new SolidColorBrush(Color.FromArgb(48, 50, 50, 128), 1);
                var color1 = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
                g.DrawGeometry(color, new Pen(color1, 1.5), geometry);
            }
        }
    }

    #endregion

    #region 更新数据

    /// <summary>
    /// Copies every item's frequency, gain, index, enable state, type and Q into _mBpFilter. With
    /// isCreateNew, the array and all entries are created afresh, which discards the hit rectangles
    /// and Q handle state stored on the old entries. Otherwise the existing entries are overwritten
    /// in place, which needs the array to be at least as long as the collection.
    /// </summary>
    private void UpdateParam(bool isCreateNew = true, int index = 0)
    {
        if (isCreateNew) //新建
        {
            if (ParamEqItems != null)
            {
                IsFilterChanging = true;
                _mBpFilter = new BiquadParam[ParamEqItems.Count];
                for (var i = 0; i < ParamEqItems.Count; i++)
                {
                    _mBpFilter[i] = new BiquadParam();
                    _mBpFilter[i].Freq = ParamEqItems[i].Frequency.Value;
                    _mBpFilter[i].Gain = ParamEqItems[i].Gain.Value;
                    _mBpFilter[i].Index = i;
                    // The Q handles carry the filter index, so a drag on them can find the
                    // matching view model.
                    _mBpFilter[i].QParam[0].Index = i;
                    _mBpFilter[i].QParam[1].Index = i;
                    _mBpFilter[i].Bypass = !ParamEqItems[i].Enable.Value;
                    _mBpFilter[i].FilterType = ParamEqItems[i].FilterType.Value;
                    _mBpFilter[i].Q = ParamEqItems[i].QValue.Value;
                }

                IsFilterChanging = false;
            }
        }
        else
        {
            if (ParamEqItems != null)
            {
                IsFilterChanging = true;
                for (var i = 0; i < ParamEqItems.Count; i++)
                {
                    _mBpFilter[i].Freq = ParamEqItems[i].Frequency.Value;
                    _mBpFilter[i].Gain = ParamEqItems[i].Gain.Value;
                    _mBpFilter[i].Index = i;
                    _mBpFilter[i].QParam[0].Index = i;
                    _mBpFilter[i].QParam[1].Index = i;
                    _mBpFilter[i].Bypass = !ParamEqItems[i].Enable.Value;
                    _mBpFilter[i].FilterType = ParamEqItems[i].FilterType.Value;
                    _mBpFilter[i].Q = ParamEqItems[i].QValue.Value;
                }

                IsFilterChanging = false;
            }
        }

        //更新界面
        InvalidateVisual();
    }

    #endregion
}
