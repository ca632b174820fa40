/*
 * Draws a 31-band graphic equalizer on the DiagramBase grid and lets the user set each band's gain
 * by dragging its point up or down. SectionGain holds one view model per band. UpdateParam
 * rebuilds _mBpFilter from it, pairing entry i with _eqFreq[i] and using Bandwidth as every band's
 * Q, and any section Gain change triggers that rebuild. Each Render sums every band's peaking
 * response in dB into one curve and draws it with the band points. Drawing also stores each
 * point's hit rectangle for presses to test, and a drag writes the clamped gain back to the band's
 * section and raises IsParamChangeEvent.
 */
using SpeakerManager.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Avalonia.Threading;
using Avalonia.Interactivity;

namespace SpeakerManager.Views
{
    public class GraphicEqualizerDiagram : DiagramBase
    {
        #region 属性

        #region 参数

        /// <summary>
        /// A change only repaints. When true, the curve fill switches to the pass colour while the
        /// band gains still shape the curve.
        /// </summary>
        public static readonly StyledProperty<bool> BypassAllProperty =
            AvaloniaProperty.Register<GraphicEqualizerDiagram, bool>(nameof(BypassAll), true);

        /// <summary>
        /// Copied into every band's Q by UpdateParam. The default 1.41 places each band's Q handles
        /// about 146 pixels from its point.
        /// </summary>
        public static readonly StyledProperty<double> BandwidthProperty =
            AvaloniaProperty.Register<GraphicEqualizerDiagram, double>(nameof(Bandwidth), 1.41);

        public static readonly StyledProperty<bool> CanChangeFreqProperty =
            AvaloniaProperty.Register<GraphicEqualizerDiagram, bool>(nameof(CanChangeFreq));

        public static readonly StyledProperty<bool> CanChangeGainProperty =
            AvaloniaProperty.Register<GraphicEqualizerDiagram, bool>(nameof(CanChangeGain), true);

        public static readonly StyledProperty<bool> CanChangeQProperty =
            AvaloniaProperty.Register<GraphicEqualizerDiagram, bool>(nameof(CanChangeQ));

        public static readonly StyledProperty<int> FilterNumProperty =
            AvaloniaProperty.Register<GraphicEqualizerDiagram, int>(nameof(FilterNum), 5);

        public static readonly StyledProperty<bool> IsDbWidthProperty =
            AvaloniaProperty.Register<GraphicEqualizerDiagram, bool>(nameof(IsDbWidth));

        #endregion 

        /// <summary>
        /// One-third-octave centre frequencies, one per band. UpdateParam gives section i the
        /// frequency at index i, so SectionGain may hold at most these 31 entries or that lookup
        /// throws IndexOutOfRangeException.
        /// </summary>
        private readonly double[] _eqFreq = new double[] { 20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000 };

        /// <summary>
        /// Band picked by the last press. It stays set after release, so its point keeps the focus
        /// colour, and becomes null when a press misses every point, which stops drags from
        /// changing gains.
        /// </summary>
        public BiquadParam CurrentMoveParam;

        /// <summary>
        /// True only while UpdateParam is replacing _mBpFilter.
        /// </summary>
        public bool IsFilterChanging;

        #endregion

        #region 成员变量

        private readonly double _pixelsPerDip;

        /// <summary>
        /// Together with _tickCount, limits applied drag steps to one per 30 ms.
        /// </summary>
        private readonly Stopwatch _stopwatch;

        private int _currentEqIndex;

        /// <summary>
        /// Drag limits in dB. Gains from GetD outside _gainMin.._gainMax are clamped to the nearer
        /// limit.
        /// </summary>
        private double _gainMax = 15;

        private double _gainMin = -15;

        private BiquadParam.QvParam _currentQParam;

        private bool _isMouseDown;

        /// <summary>
        /// One entry per band, replaced wholesale by UpdateParam. New entries get their press hit
        /// rectangles only when DrawGainPoint next runs.
        /// </summary>
        private BiquadParam[] _mBpFilter;

        /// <summary>
        /// Screen points of the response curve, replaced on every UpdateCurve call.
        /// </summary>
        private Point[] _mPtCurve = new Point[2];

        /// <summary>
        /// 按下点
        /// </summary>
        private Point _mouseDownPoint;

        private ObservableCollection<SectionViewModel> _sectionGain = [];

        private long _tickCount;

        #endregion

        static GraphicEqualizerDiagram()
        {
            BypassAllProperty.Changed.AddClassHandler<GraphicEqualizerDiagram>((diagram, _) =>
            {
                diagram.InvalidateVisual();
            });
            // Bandwidth becomes every band's Q, so the filters are rebuilt before the repaint
            // recomputes the curve.
            BandwidthProperty.Changed.AddClassHandler<GraphicEqualizerDiagram>((diagram, _) =>
            {
                diagram.UpdateParam();
                diagram.InvalidateVisual();
            });
        }

        public GraphicEqualizerDiagram()
        {
            IsDrawSpectrum = true;


            RightYArray = "-80,-70,-60,-50,-40,-30,-20,-10,0";
            IsDrawRightMark = true;
            IsEqDiagram = true;
            XArray = "20, 30, 40, 50, 60, 70, 80, 90,100,200,300,400,500,600,700,800,900,1000,2000,3000,4000,5000,6000,7000,8000,9000,10000,20000";
            YArray = "-36, -30, -24, -18, -12,-6,0,6";
            _pixelsPerDip = 1;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            // Runs after the axis setup above, so its YArray of -20 to 20 replaces the earlier
            // one.
            InitializeComponent();
            SectionGain.Clear();
            // One flat 0 dB section per fixed frequency, indexed 0 to 30 to match _eqFreq.
            for (int i = 0; i < _eqFreq.Length; i++)
            {
                var model = new SectionViewModel(0, i, Services.DspParamType.InputGEQ);
                SectionGain.Add(model);
            }
            // Hooks each section's Gain so that later edits made outside the chart rebuild the
            // filters.
            SectionGainChanged();

            _mBpFilter = new BiquadParam[2];

            BypassAll = false;
            // Replaces the two-slot array with one filter per section.
            UpdateParam();
        }

        #region 公共

        #region 公共成员变量

        public event EventHandler? CurrentEqIndexChanged;

        public event EventHandler IsParamChanged
        {
            add { AddHandler(IsParamChangeEvent, value); }
            remove { RemoveHandler(IsParamChangeEvent, value); }
        }
        public double Bandwidth
        {
            get => GetValue(BandwidthProperty);
            set => SetValue(BandwidthProperty, value);
        }

        /// <summary>
        /// 是否全部旁通
        /// </summary>
        public bool BypassAll
        {
            get => GetValue(BypassAllProperty);
            set => SetValue(BypassAllProperty, value);
        }

        public bool CanChangeFreq
        {
            get => GetValue(CanChangeFreqProperty);
            set => SetValue(CanChangeFreqProperty, value);
        }

        public bool CanChangeGain
        {
            get => GetValue(CanChangeGainProperty);
            set => SetValue(CanChangeGainProperty, value);
        }

        public bool CanChangeQ
        {
            get => GetValue(CanChangeQProperty);
            set => SetValue(CanChangeQProperty, value);
        }

        /// <summary>
        /// Raises CurrentEqIndexChanged on every assignment, even with an unchanged index, so it
        /// fires at each applied drag step.
        /// </summary>
        public int CurrentEqIndex
        {
            get => _currentEqIndex;
            set
            {
                _currentEqIndex = value;
                CurrentEqIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int FilterNum
        {
            get => GetValue(FilterNumProperty);
            set => SetValue(FilterNumProperty, value);
        }

        /// <summary>
        /// 是否为Db百分比
        /// </summary>
        public bool IsDbWidth
        {
            get => GetValue(IsDbWidthProperty);
            set => SetValue(IsDbWidthProperty, value);
        }

        #endregion

        #region 公共事件

        /// <summary>
        /// Bubbling routed event, raised once per applied drag step.
        /// </summary>
        public static readonly RoutedEvent IsParamChangeEvent =
       RoutedEvent.Register<ParamEqualizerDiagram, RoutedEventArgs>(nameof(IsParamChangeEvent), RoutingStrategies.Bubble);

        /// <summary>
        /// 均衡器各段增益
        /// </summary>
        public ObservableCollection<SectionViewModel> SectionGain
        {
            get => _sectionGain;
            // Assigning a new collection rebuilds the filters from it and hooks its Gain changes
            // before repainting.
            set
            {
                if (_sectionGain != null)
                {
                    foreach (var model in _sectionGain)
                    {
                        model.Gain.PropertyChanged -= Obj_PropertyChanged;
                    }
                }
                _sectionGain = value;
                UpdateParam();
                SectionGainChanged();
                InvalidateVisual();
            }
        }



        #endregion

        #region 公共方法

        public void InitializeComponent()
        {
            YArray = "-20,-15,-10,-5,0,5,10,15,20";
            CanChangeFreq = false;
            CanChangeGain = true;
            CanChangeQ = true;

            CanChangeValue = true;
        }

        /// <summary>
        /// Any section gain change rebuilds every band from SectionGain, not only the changed one.
        /// </summary>
        public void Obj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateParam();
        }

        #endregion

        #endregion

        #region 保护方法

        #region  移动

        /// <summary>
        /// 鼠标按下与移动
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            _isMouseDown = true;
            // Hit rectangles come from the last DrawGainPoint, so presses are matched against the
            // layout currently on screen.
            _mouseDownPoint = new Point(e.GetPosition(this).X, e.GetPosition(this).Y);

            CurrentMoveParam = _mBpFilter.FirstOrDefault(c => c != null && c.RectPoint.Contains(_mouseDownPoint));
            if (CurrentMoveParam == null)
            {
                // The Q handles are tested only when no band point is hit, the left handle (index
                // 0) before the right (index 1).
                var param = _mBpFilter.FirstOrDefault(c => c?.QParam != null && c.QParam[0].RectPt.Contains(_mouseDownPoint));
                if (param != null)
                {
                    _currentQParam = param.QParam[0];
                    e.Handled = true;
                    return;
                }
                param = _mBpFilter.FirstOrDefault(c => c?.QParam != null && c.QParam[1].RectPt.Contains(_mouseDownPoint));
                if (param != null)
                {
                    _currentQParam = param.QParam[1];
                    e.Handled = true;
                    return;
                }
            }
            else
            {//显示当前曲线的Q按钮
                // Only the pressed band keeps its Q handles shown. DrawGainPoint positions handles
                // only for bands whose first QParam is shown.
                foreach (var bp in _mBpFilter)
                {
                    bp.QParam[0].IsShow = bp.Equals(CurrentMoveParam);
                }
                CurrentEqIndex = CurrentMoveParam.Index;
                e.Handled = true;
            }
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            Dispatcher.UIThread.Invoke(() =>
            {
                var mouseOnPoint = e.GetPosition(this);

                var curve = _mBpFilter.FirstOrDefault(c => c != null && c.RectPoint.Contains(mouseOnPoint));
                BiquadParam.QvParam? qParam = null;
                if (curve == null)
                {
                    var param = _mBpFilter.FirstOrDefault(c => c?.QParam != null && c.QParam[0].RectPt.Contains(mouseOnPoint));
                    if (param != null)
                    {
                        qParam = param.QParam[0];
                    }
                    else
                    {
                        param = _mBpFilter.FirstOrDefault(c => c?.QParam != null && c.QParam[1].RectPt.Contains(mouseOnPoint));
                        if (param != null)
                        {
                            qParam = param.QParam[1];
                        }
                    }
                }
                if (_isMouseDown) //鼠标按下时
                {
                    // ElapsedMilliseconds is never negative, so the mask leaves it unchanged.
                    // Example: with the last step at 1000 ms, a move at 1020 ms gives a span of 20
                    // and is ignored, while one at 1031 ms is applied and becomes the new
                    // _tickCount.
                    var span = (_stopwatch.ElapsedMilliseconds & long.MaxValue) - (_tickCount & long.MaxValue);
                    if (span >= 30) //时间间隔
                    {
                        _tickCount = _stopwatch.ElapsedMilliseconds & long.MaxValue;
                        var newPoint = e.GetPosition(this);

                        // X is held between the 0 Hz and 20 kHz positions. Only Y feeds the gain,
                        // because band frequencies are fixed.
                        var pMax = GetX(20000);
                        var pMin = GetX(0);
                        if (newPoint.X > pMax)
                        {
                            newPoint = new Point(pMax, newPoint.Y);
                        }
                        else if (newPoint.X < pMin)
                        {
                            newPoint = new Point(pMin, newPoint.Y);
                        }

                        if (CurrentMoveParam != null)
                        {
                            var gain = GetD(newPoint.Y);
                            // Example: GetD returning 18.2 stores 15, -20 stores -15, and 7.5
                            // stays 7.5.
                            CurrentMoveParam.Gain = gain > _gainMax ? _gainMax : gain < _gainMin ? _gainMin : gain;
                            CurrentEqIndex = CurrentMoveParam.Index;
                            // The section at the band's Index is the one this band was built from
                            // in UpdateParam.
                            SectionGain[CurrentMoveParam.Index].Gain.Value = CurrentMoveParam.Gain;
                            CurrentMoveParam = _mBpFilter[CurrentMoveParam.Index];
                            CurrentMoveParam.QParam[0].IsShow = true;
                            CurrentMoveParam.Bypass = false;

                            RaiseEvent(new RoutedEventArgs(IsParamChangeEvent));
                        }
                    }
                }
            });
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            // Ends the drag. CurrentMoveParam is kept, so the repaint still shows the pressed band
            // in the focus colour.
            _isMouseDown = false;
            InvalidateVisual();
        }

        #endregion

        #region 绘制

        public override void Render(DrawingContext drawingContext)
        {
            IsFlat = false;
            base.Render(drawingContext);
            DrawCurve(drawingContext);
            // Band points, and with them the hit rectangles that presses use, are drawn only when
            // both values and gain may change.
            if (CanChangeValue)
            {
                if (CanChangeGain)
                {
                    DrawGainPoint(drawingContext);
                }
            }
        }

        private void DrawCurve(DrawingContext g)
        {
            var curveRect = CoordinateRect;
            // The curve is recomputed on every render, so it follows the current plot size and
            // band values.
            UpdateCurve();
            var regionRect = new StreamGeometry();
            using (var geometryContext = regionRect.Open())
            {
                // The figure runs along the curve, then down to the bottom corners and back. Those
                // three closing edges are not stroked, so the pen outlines only the response while
                // the fill covers the area below it.
                geometryContext.BeginFigure(_mPtCurve.First(), true);

                foreach (var point in _mPtCurve)
                {
                    geometryContext.LineTo(point, true);
                }
                geometryContext.LineTo(new Point(curveRect.Right, curveRect.Bottom), false);

                geometryContext.LineTo(new Point(curveRect.Left, curveRect.Bottom), false);
                geometryContext.LineTo(_mPtCurve.First(), false);
            }
            var region = new SolidColorBrush(ColorScheme.DiagramCurveColor, 1);
            var lineColor = new SolidColorBrush(ColorScheme.ConnectLineColor, 1);
            // Bypass only swaps the fill colour. The curve shape still reflects the band gains.
            if (BypassAll)
            {
                region = new SolidColorBrush(ColorScheme.DiagramPassCurveColor, 1);
            }
            g.DrawGeometry(region, new Pen(lineColor, 2), regionRect);
        }

        private void DrawGainPoint(DrawingContext g)
        {
            foreach (var bp in _mBpFilter)
            {
                if (bp != null)
                {
                    // Render calls this only when CanChangeGain is true, so every band gets
                    // CanChangeGain set here.
                    if (bp.Gain != 0 || CanChangeGain)
                    {
                        bp.CanChangeGain = true;
                    }
                    if (bp.CanChangeGain)
                    {
                        var curPoint = new Point(GetX(bp.Freq), GetY(bp.Gain));

                        var curveRect = new Rect(curPoint.X - PointWidth / 2, curPoint.Y - PointWidth / 2, PointWidth, PointWidth);
                        var curveInnerRect = new Rect(curPoint.X - PointInnerWidth / 2, curPoint.Y - PointInnerWidth / 2, PointInnerWidth, PointInnerWidth);

                        var ellipseOuter = new EllipseGeometry(curveRect);
                        var ellipseInner = new EllipseGeometry(curveInnerRect);

                        // An even-odd fill of two concentric ellipses paints only the ring between
                        // them.
                        var myGeometryGroup = new GeometryGroup()
                        {
                            FillRule = FillRule.EvenOdd
                        };
                        myGeometryGroup.Children.Add(ellipseOuter);
                        myGeometryGroup.Children.Add(ellipseInner);

                        var pntColor = ColorScheme.PointColor;
                        if (bp.Equals(CurrentMoveParam))
                        {
                            pntColor = ColorScheme.FocusPointColor;
                        }
                        g.DrawGeometry(new SolidColorBrush(pntColor, 1), new Pen(new SolidColorBrush(ColorScheme.PointPenColor, 1), 1), myGeometryGroup);

                        // Bands are labelled 1 to 31.
                        var str = (bp.Index + 1).ToString();
                        var text = GetFormattedText(str, 10);

                        g.DrawText(text, new Point(curPoint.X - text.Width / 2, curPoint.Y - PointInnerWidth / 2));
                        // The press hit area is a PointOuterWidth square centred on the point, set
                        // apart from the drawn ring sizes.
                        bp.RectPoint = new Rect(curPoint.X - PointOuterWidth / 2, curPoint.Y - PointOuterWidth / 2, PointOuterWidth, PointOuterWidth);
                        if (CanChangeQ)
                        {
                            if (bp.QParam[0].IsShow)
                            {
                                // 4-pixel handles sit left and right of the point at a distance
                                // that shrinks as Q grows.
                                bp.QParam[0].RectPt = new Rect(curPoint.X - GetQxDistance(bp.Q), curPoint.Y, 4, 4);
                                bp.QParam[1].RectPt = new Rect(curPoint.X + GetQxDistance(bp.Q), curPoint.Y, 4, 4);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        #region 私有方法

        #region 事件

        /// <summary>
        /// Hooks Obj_PropertyChanged to the Gain of each section in the current collection.
        /// </summary>
        private void SectionGainChanged()
        {
            foreach (var model in SectionGain)
            {
                model.Gain.PropertyChanged += Obj_PropertyChanged;
            }
        }

        #endregion

        #region 辅助

        private float GetQValue(ushort bdvalue)
        {
            switch (bdvalue)
            {
                case 0:
                    return 0.2f;
                case 1:
                    return 0.4f;
                case 2:
                    return 0.6f;
                default:
                    return 0.2f;
            }
        }

        /// <summary>
        /// Maps Q linearly from 150 pixels at Q 0.02 to 15 pixels at Q 50. Example, Q 1.41: 150 -
        /// 135 × 1.39 / 49.98 ≈ 146.2. Above Q 50 the distance drops below 15, and it turns
        /// negative past about 55.55.
        /// </summary>
        private double GetQxDistance(double q)
        {
            var min = 150;
            var step = 15;

            return min - ((min - step) * (q - 0.02) / (50 - 0.02));
        }

        /// <summary>
        /// 计算Biquad滤波器的幅频响应并累加到增益数组
        /// </summary>
        /// <param name="fc"></param>
        /// <param name="gain"></param>
        /// <param name="q"></param>
        /// <param name="ax"></param>
        /// <param name="ay"></param>
        private void UpdateBiquad(double fc, double gain, double q, double[] ax, ref double[] ay)
        {
            // Adds one peaking section's magnitude in dB to ay[i] at each frequency ax[i]. Summing
            // in dB is the same as multiplying the magnitudes of cascaded sections. The result is
            // 20·log10(√(A² + B²) / C).
            var wc = 2 * Math.PI * fc;
            var wcSquared = wc * wc;
            var wcCubed = wc * wc * wc;
            // k is 10^(gain/40), so k² is the linear amplitude for gain dB. At gain 0, k is 1 and
            // a0Inv is 0, so A equals C, B is 0 and the band adds nothing.
            var k = Math.Pow(10.0, gain / 40.0);
            var kPow2 = k * k;
            var qsquared = q * q;
            var a0Inv = (kPow2 - 1) / (k * q);
            // 迭代频率数组
            for (var index = 0L; index < ax.Length; index++)
            {
                var f = ax[index];
                var w = 2 * Math.PI * f;
                var wsquared = w * w;
                var wCubed = w * w * w;

                // At f = fc this difference is zero and B vanishes, leaving A / C = k², which is
                // exactly gain dB. Example, gain 6: k ≈ 1.413, k² ≈ 1.995, 20·log10(1.995) ≈ 6.
                // Far from fc the squared difference dominates A and C, so the section tends to 0
                // dB.
                var wctmpsq = (wcSquared - wsquared);

                var wcSqDiffSquared = wctmpsq * wctmpsq;
                var num2 = (wcSquared / qsquared) * wsquared;
                //分子
                var A = wcSqDiffSquared + num2;

                //分子
                var B = a0Inv * (wcCubed * w - (wc) * wCubed);

                //分母
                var C = wcSqDiffSquared + num2 / kPow2;

                // 计算增益
                ay[index] += 20.0 * Math.Log10(Math.Sqrt(A * A + B * B) / C); // Biquad的增益 (in dB)
            }
        }

        private void UpdateCurve()
        {
            long step = 1;
            // One sample per pixel column plus one per band centre. Example: a 600-pixel-wide plot
            // with 31 bands gives 631 samples.
            var pxCount = (int)Math.Ceiling((CoordinateRect.Right - CoordinateRect.Left) / step);
            pxCount = pxCount + _mBpFilter.Length;
            var ax = new double[pxCount];
            long index = 0;
            // Centre frequencies go in first, so the curve passes through each band's exact peak
            // rather than only the nearest pixel column.
            for (; index < _mBpFilter.Length; index++)
            {
                if (_mBpFilter[index] != null)
                {
                    ax[index] = _mBpFilter[index].Freq;
                }
            }

            var startX = (long)CoordinateRect.Left;
            for (; index < pxCount; index++)
            {
                // Keeps the last sample at the right edge when Ceiling has rounded a fractional
                // width up.
                if (startX > CoordinateRect.Right)
                {
                    startX = (long)CoordinateRect.Right;
                }
                ax[index] = GetF(startX);

                startX += step;
            }

            // Sorting by frequency interleaves the centre samples with the pixel samples, so the
            // points run left to right.
            Array.Sort(ax);

            var ay = new double[pxCount];
            for (index = 0; index < ay.Length; index++)
            {
                ay[index] = 0;
            }
            // 计算
            for (index = 0; index < _mBpFilter.Length; index++)
            {
                if (_mBpFilter[index] != null)
                {
                    // A bypassed band is evaluated at 0 dB and so adds nothing.
                    var gain = _mBpFilter[index].Bypass ? 0 : _mBpFilter[index].Gain;
                    UpdateBiquad(_mBpFilter[index].Freq, gain, _mBpFilter[index].Q, ax, ref ay);
                }
            }

            // 转换峰值到y轴值
            _mPtCurve = new Point[pxCount];
            for (index = 0; index < ay.Length; index++)
            {
                _mPtCurve[index] = new Point(GetX(ax[index]), GetY(ay[index]));

                var t = _mPtCurve[index];
                // Clamping Y keeps gains beyond the visible axis on the plot border instead of
                // drawing outside it.
                if (t.Y < CoordinateRect.Top)
                {
                    _mPtCurve[index] = new Point(t.X, CoordinateRect.Top);
                }
                if (t.Y > CoordinateRect.Bottom)
                {
                    _mPtCurve[index] = new Point(t.X, CoordinateRect.Bottom);
                }
            }
        }

        private void UpdateParam()
        {
            if (SectionGain != null)
            {
                // UpdateParam skips the whole rebuild when SectionGain is null.
                IsFilterChanging = true;
                _mBpFilter = new BiquadParam[SectionGain.Count];
                for (var i = 0; i < SectionGain.Count; i++)
                {
                    _mBpFilter[i] = new BiquadParam();
                    // Each band's gain comes from its section and its Q from Bandwidth. Bypass is
                    // reset so that every band counts in UpdateCurve.
                    _mBpFilter[i].Freq = _eqFreq[i];
                    _mBpFilter[i].Gain = SectionGain[i].Gain.Value;
                    _mBpFilter[i].Index = i;
                    _mBpFilter[i].QParam[0].Index = i;
                    _mBpFilter[i].QParam[1].Index = i;
                    _mBpFilter[i].Bypass = false;
                    _mBpFilter[i].Q = Bandwidth;
                }
                IsFilterChanging = false;
                InvalidateVisual();
            }
        }

        #endregion

        #endregion
    }
}
