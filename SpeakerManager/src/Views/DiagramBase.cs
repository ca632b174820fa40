/*
 * Draws a chart that has a background, a labelled grid, an optional right-hand level scale and an
 * optional filled spectrum curve, and converts between screen positions and frequency or gain.
 * Comma-separated strings for the X, Y and right-Y ticks are parsed into int arrays, both in the
 * constructor and whenever those properties change. Those arrays set the axis ranges, and the
 * conversion methods read the ranges. Render rebuilds CoordinateRect from the padding and the
 * control size before anything is drawn, so every conversion depends on the last render.
 * IsEqDiagram switches the axes between a linear mode and a logarithmic-frequency EQ mode. The
 * static helpers map integer filter codes to filter enums and say which filter types expose Q or
 * gain.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using static SpeakerManager.Views.Filters;
using System.Globalization;
using Avalonia.Controls.Primitives;
using Avalonia.Controls;
using SpeakerManager.Services;
using Avalonia;
using System.Linq;

namespace SpeakerManager.Views
{
    /// <summary>
    /// Each change to the tick strings re-parses them, recomputes the ranges and redraws. A change
    /// to IsEnabled rebuilds the colour scheme, either from the user colours or from a fixed
    /// translucent grey set.
    /// </summary>
    public class DiagramBase : TemplatedControl
    {
        #region Properties

        /// <summary>
        /// Default base colour, given as ARGB hex. It is copied into the ColorHelper whenever the
        /// scheme is rebuilt.
        /// </summary>
        public static readonly StyledProperty<Color> BaseBrushProperty = AvaloniaProperty.Register<DiagramBase,
            Color>(nameof(BaseBrush), Color.Parse("#60279cbe"));

        public static readonly StyledProperty<bool> CanChangeValueProperty = AvaloniaProperty.Register<DiagramBase,
                bool>(nameof(CanChangeValue), true);

        public static readonly StyledProperty<bool> ChanIndexChangedProperty = AvaloniaProperty.Register<DiagramBase,
            bool>("ChanIndexChanged", true);

        public static readonly StyledProperty<bool> IsDrawSpectrumProperty = AvaloniaProperty.Register<DiagramBase,
                bool>(nameof(IsDrawSpectrum), false);

        public static readonly StyledProperty<bool> IsDrawRightMarkProperty = AvaloniaProperty.Register<DiagramBase,
                bool>(nameof(IsDrawRightMark), false);

        public static readonly StyledProperty<int> ChanIndexProperty = AvaloniaProperty.Register<DiagramBase,
            int>(nameof(ChanIndex), 0);

        public static readonly StyledProperty<ColorHelper> ColorSchemeProperty = AvaloniaProperty.Register<DiagramBase,
            ColorHelper>(nameof(ColorScheme), new ColorHelper());

        public static readonly StyledProperty<Color> FontColorProperty = AvaloniaProperty.Register<DiagramBase,
            Color>(nameof(FontColor), Colors.White);

        public static readonly StyledProperty<bool> IsFlatProperty = AvaloniaProperty.Register<DiagramBase,
            bool>(nameof(IsFlat), true);

        public static readonly StyledProperty<Color> MainBrushProperty =
            AvaloniaProperty.Register<DiagramBase, Color>(nameof(MainBrush), Colors.Aqua);

        public static readonly StyledProperty<int> MaxChanCountProperty = AvaloniaProperty.Register<DiagramBase,
            int>("MaxChanCount", 2);

        public static readonly StyledProperty<Thickness> RectPaddingProperty =
            AvaloniaProperty.Register<DiagramBase, Thickness>(nameof(RectPadding),
                new Thickness(30, 20, 20, 30));

        public static readonly StyledProperty<bool> ShowCoordinateProperty =
            AvaloniaProperty.Register<DiagramBase, bool>(nameof(ShowCoordinate), true);

        /// <summary>
        /// Comma-separated integer ticks for the bottom axis, ordered left to right. In EQ mode the
        /// entries are frequencies. Any entry that is not an integer makes int.Parse throw when the
        /// string is parsed.
        /// </summary>
        public static readonly StyledProperty<string> XArrayProperty =
            AvaloniaProperty.Register<DiagramBase, string>(nameof(XArray), "-48,0");


        /// <summary>
        /// Comma-separated integer gain ticks. Their minimum and maximum also become GainMin and
        /// GainMax, so the list decides the vertical range as well as the grid lines.
        /// </summary>
        public static readonly StyledProperty<string> YArrayProperty =
            AvaloniaProperty.Register<DiagramBase, string>(nameof(YArray), "-48,0");



        /// <summary>
        /// Comma-separated ticks for the right-hand level scale. Their range sets RightGainMin and
        /// RightGainMax, which GetRightY and the spectrum curve use.
        /// </summary>
        public static readonly StyledProperty<string> RightYArrayProperty =
            AvaloniaProperty.Register<DiagramBase, string>(nameof(RightYArray), "-48,0");




        /// <summary>
        /// Plot area inside RectPadding, recomputed on every Render. Before the first render it is
        /// an empty rect, and a Height or Width of zero turns the conversions into division by
        /// zero.
        /// </summary>
        public Rect CoordinateRect;


        /// <summary>
        /// Number of decades that the logarithmic EQ axis spans from its 10 Hz origin to the right
        /// edge. GetEqX and GetF both divide or multiply by it, so they stay inverses of each
        /// other.
        /// </summary>
        private const double MaxF = 3.38897;

        private readonly double _pixelsPerDip;
        /// <summary>
        /// Re-entrance flag for DrawEqBase. It is set while the EQ grid is drawing and cleared
        /// afterwards.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Parsed tick values. They are always replaced with a new array on re-parse and never
        /// edited in place.
        /// </summary>
        private int[] _xArray;
        private int[] _yArray;
        private int[] _rightYArray;


        //频谱曲线坐标
        private Point[] _spectrumCurve;

        //频谱采样参数值列表
        private List<FFTResult> _spectrumParams;

        #region member

        /// <summary>
        /// 采样率
        /// </summary>
        public double SampleRate { get; protected set; } = 48000;
        /// <summary>
        /// 左侧最大频率
        /// </summary>
        public double MaxX { get; protected set; }

        /// <summary>
        /// 左侧最大增益
        /// </summary>
        public double MaxY { get; protected set; }

        /// <summary>
        /// 左侧最小频率
        /// </summary>
        public double MinX { get; protected set; }

        /// <summary>
        /// 左侧最小增益
        /// </summary>
        public double MinY { get; protected set; }

        /// <summary>
        /// 左侧最大dB
        /// </summary>
        public double GainMax { get; protected set; } = 18;

        /// <summary>
        /// Lower gain limit. UpdateRangeY overwrites it with the minimum of the Y ticks, so the
        /// initial -18 only holds until the constructor runs.
        /// </summary>
        public double GainMin { get; protected set; } = -18;
        /// <summary>
        /// 右侧最大dB
        /// </summary>
        public double RightGainMax { get; protected set; }


        /// <summary>
        /// 右侧最小dB
        /// </summary>
        public double RightGainMin { get; protected set; } = -90;




        public double PointWidth { get; } = 20;

        public double PointInnerWidth { get; } = 16;

        public double PointOuterWidth { get; } = 24;
        #endregion


        #endregion

        /// <summary>
        /// The handlers are registered once per type and run for every instance. Each tick handler
        /// parses the new string, updates the matching range and invalidates the control so it
        /// redraws with the new grid.
        /// </summary>
        static DiagramBase()
        {
            // Rebuilds the colour scheme as soon as the enabled state flips, so the next render
            // uses the normal or the greyed colours.
            IsEnabledProperty.Changed.AddClassHandler<DiagramBase>((diagramBase, ea) =>
            {
                diagramBase.IsEnableChanged();
            });
            BaseBrushProperty.Changed.AddClassHandler<DiagramBase>((diagramBase, ea) =>
          {
          });



            YArrayProperty.Changed.AddClassHandler<DiagramBase>((diagramBase, ea) =>
            {
                var base0 = diagramBase;
                if (base0 != null)
                {
                    // Split always returns at least one element, so Max and Min in the range
                    // update never see an empty array. An empty string still reaches int.Parse as
                    // one empty entry and throws.
                    var strArr = diagramBase.YArray.Split(',');
                    base0._yArray = new int[strArr.Length];
                    for (var i = 0; i < strArr.Length; i++)
                        base0._yArray[i] = int.Parse(strArr[i]);
                    base0.UpdateRangeY();
                    base0.InvalidateVisual();
                }
            });

            RightYArrayProperty.Changed.AddClassHandler<DiagramBase>((diagramBase, ea) =>
            {
                var base0 = diagramBase;
                if (base0 != null)
                {
                    var strArr = diagramBase.RightYArray.Split(',');
                    base0._rightYArray = new int[strArr.Length];
                    for (var i = 0; i < strArr.Length; i++)
                        base0._rightYArray[i] = int.Parse(strArr[i]);
                    base0.UpdateRightRangeY();
                    base0.InvalidateVisual();
                }
            });

            XArrayProperty.Changed.AddClassHandler<DiagramBase>((diagramBase, ea) =>
            {
                var base0 = diagramBase;
                if (base0 != null)
                {
                    var strArr = diagramBase.XArray.Split(',');
                    base0._xArray = new int[strArr.Length];
                    for (var i = 0; i < strArr.Length; i++)
                        base0._xArray[i] = int.Parse(strArr[i]);
                    base0.UpdateRangeX();
                    base0.InvalidateVisual();
                }
            });
        }
        /// <summary>
        /// Replaces ColorScheme with a fresh ColorHelper instead of editing the current one, so no
        /// colour left from the other state carries over. When enabled, it takes the base, main,
        /// background and font colours from the styled properties. When disabled, every line, point
        /// and curve colour is forced to a translucent near-white, and the scale brush for the
        /// labels is set the same way.
        /// </summary>
        public void IsEnableChanged()
        {
            if (IsEnabled)
            {
                ColorScheme = new ColorHelper();
                ColorScheme.SetBaseColor(BaseBrush);
                ColorScheme.SetMainColor(MainBrush);
                ColorScheme.SetBackground(Background);
                ColorScheme.ScaleBrush = new SolidColorBrush(FontColor);
            }
            else
            {

                ColorScheme = new ColorHelper();
                ColorScheme.SetBaseColor(BaseBrush);
                ColorScheme.SetMainColor(Color.Parse("#5DFEFEFE"));
                ColorScheme.SetBackground(Background);
                ColorScheme.ScaleBrush = new SolidColorBrush((Color.Parse("#5DFEFEFE")));
                ColorScheme.LineColor = Color.Parse("#5DFEFEFE");
                ColorScheme.MainLineColor = Color.Parse("#5DFEFEFE");
                ColorScheme.LineColor = Color.Parse("#5DFEFEFE");
                ColorScheme.ConnectLineColor = Color.Parse("#5DFEFEFE");
                ColorScheme.PointColor = Color.Parse("#5DFEFEFE");
                // The curve colours use a lower alpha than the grid lines. The pass-curve alpha is
                // zero, which makes that curve invisible while disabled.
                ColorScheme.DiagramCurveColor = Color.Parse("#33FEFEFE");
                ColorScheme.DiagramPassCurveColor = Color.Parse("#00FEFEFE");
                ColorScheme.SpectrumCurveColor = Color.Parse("#33FEFEFE");
            }
        }
        /// <summary>
        /// Styled-property Changed handlers do not fire for default values, so the constructor
        /// parses the default tick strings itself. It must do this before UpdateRange, because Max
        /// and Min on a null array would throw.
        /// </summary>
        public DiagramBase()
        {
            IsHitTestVisible = true;
            _pixelsPerDip = 1;
            var strArr = XArray.Split(',');
            _xArray = new int[strArr.Length];
            for (var i = 0; i < strArr.Length; i++)
                _xArray[i] = int.Parse(strArr[i]);
            strArr = YArray.Split(',');
            _yArray = new int[strArr.Length];
            for (var i = 0; i < strArr.Length; i++)
                _yArray[i] = int.Parse(strArr[i]);
            strArr = RightYArray.Split(',');
            _rightYArray = new int[strArr.Length];
            for (var i = 0; i < strArr.Length; i++)
                _rightYArray[i] = int.Parse(strArr[i]);
            UpdateRange();
            // Background is set before the scheme is built so that SetBackground receives the dark
            // default and not null.
            Background = new SolidColorBrush(Color.Parse("#FF101419"));
            ColorScheme = new ColorHelper();
            ColorScheme.SetBaseColor(BaseBrush);
            ColorScheme.SetMainColor(MainBrush);
            ColorScheme.SetBackground(Background);
            ColorScheme.ScaleBrush = new SolidColorBrush(FontColor);
            // UpdateRange covers only X and left Y, so the right-hand range needs its own call.
            // Without it RightGainMax would stay at 0 and RightGainMin at -90.
            UpdateRightRangeY();

            base.PropertyChanged += DiagramBase_PropertyChanged;

            // Styled values set from XAML or styles arrive after construction, so the scheme is
            // rebuilt again on Loaded to pick them up.
            Loaded += DiagramBase_Loaded;
        }

        private void DiagramBase_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            IsEnableChanged();
        }

        /// <summary>
        /// Compares the property by name and rebuilds the colour scheme when IsEnabled changes.
        /// </summary>
        private void DiagramBase_PropertyChanged(object sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property.Name == "IsEnabled")
            {
                IsEnableChanged();
            }
        }

        /// <summary>
        /// Exposes the parsed arrays themselves, not copies, so a caller that changes an element
        /// changes what gets drawn.
        /// </summary>
        public int[] XArrayArr => _xArray;
        public int[] YArrayArr => _yArray;
        public int[] RightYArrayArr => _rightYArray;
        /// <summary>
        /// 范围
        /// </summary>
        private void UpdateRange()
        {
            UpdateRangeX();
            UpdateRangeY();
        }

        /// <summary>
        /// X范围
        /// </summary>
        private void UpdateRangeX()
        {
            MaxX = _xArray.Max();
            MinX = _xArray.Min();
        }

        /// <summary>
        /// Y范围
        /// </summary>
        private void UpdateRangeY()
        {
            // MaxY and MinY mirror GainMax and GainMin. All four come from the same tick array.
            MaxY = _yArray.Max();
            MinY = _yArray.Min();
            GainMax = _yArray.Max();
            GainMin = _yArray.Min();
        }
        /// <summary>
        /// Y右侧范围
        /// </summary>
        private void UpdateRightRangeY()
        {
            RightGainMax = _rightYArray.Max();
            RightGainMin = _rightYArray.Min();
        }

        public Color BaseBrush { get => GetValue(BaseBrushProperty); set => SetValue(BaseBrushProperty, value); }



        public bool CanChangeValue { get => GetValue(CanChangeValueProperty); set => SetValue(CanChangeValueProperty, value); }



        public bool IsDrawSpectrum { get => GetValue(IsDrawSpectrumProperty); set => SetValue(IsDrawSpectrumProperty, value); }



        public bool IsDrawRightMark { get => GetValue(IsDrawRightMarkProperty); set => SetValue(IsDrawRightMarkProperty, value); }



        public int ChanIndex { get => GetValue(ChanIndexProperty); set => SetValue(ChanIndexProperty, value); }



        /// <summary>
        /// Every assignment attaches ColorValueChangeHandle to the new helper. Each IsEnableChanged
        /// call creates a new helper, which then gets its own subscription.
        /// </summary>
        public ColorHelper ColorScheme
        {
            get => GetValue(ColorSchemeProperty);
            set
            {
                SetValue(ColorSchemeProperty, value);
                ColorScheme.ColorValueChange += ColorValueChangeHandle;
            }
        }


        public Color FontColor { get => GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }

        /// <summary>
        /// A plain CLR property, not a styled one. Changing it switches between the linear and
        /// logarithmic conversions and drawing but does not trigger a redraw by itself.
        /// </summary>
        public bool IsEqDiagram { get; set; }



        public bool IsFlat { get => GetValue(IsFlatProperty); set => SetValue(IsFlatProperty, value); }




        public Color MainBrush { get => GetValue(MainBrushProperty); set => SetValue(MainBrushProperty, value); }





        public Thickness RectPadding { get => GetValue(RectPaddingProperty); set => SetValue(RectPaddingProperty, value); }

        public bool ShowCoordinate { get => GetValue(ShowCoordinateProperty); set => SetValue(ShowCoordinateProperty, value); }

        public string XArray { get => GetValue(XArrayProperty); set => SetValue(XArrayProperty, value); }


        public string YArray { get => GetValue(YArrayProperty); set => SetValue(YArrayProperty, value); }


        public string RightYArray { get => GetValue(RightYArrayProperty); set => SetValue(RightYArrayProperty, value); }



        /// <summary>
        /// Receives colour changes from the current ColorHelper. It currently does nothing.
        /// </summary>
        public void ColorValueChangeHandle(object sender, ColorEventArgs e)
        {
        }





        #region 坐标值

        /// <summary>
        /// 获取纵坐标
        /// </summary>
        /// <param name="y">控件中的y坐标</param>
        /// <returns></returns>
        public double GetdB(double y)
        {
            // Inverse of GetY. Example: with GainMax 18, GainMin -18, Top 20 and Height 360, a y
            // of 200 becomes 180, and 18 - 180/360*36 = 0 dB.
            y -= CoordinateRect.Top;
            return GetMaxdB() - y / CoordinateRect.Height * (GetMaxdB() - GetMindB());
        }

        /// <summary>
        /// 通过控件中x坐标获取横坐标
        /// </summary>
        /// <param name="x">控件中的x坐标</param>
        /// <returns></returns>
        public double GetFreq(double x)
        {
            return (x - CoordinateRect.Left) * (GetMaxFreq() - GetMinFreq()) / CoordinateRect.Width + GetMinFreq();
        }

        /// <summary>
        /// 获取 最大的增益dB
        /// </summary>
        /// <returns></returns>
        public double GetMaxdB() { return GainMax; }

        /// <summary>
        /// 获取最大频率
        /// </summary>
        /// <returns></returns>
        public double GetMaxFreq() { return MaxX; }

        /// <summary>
        /// 获取 最小的增益dB
        /// </summary>
        /// <returns></returns>
        public double GetMindB() { return GainMin; }


        /// <summary>
        /// 获取最小频率
        /// </summary>
        /// <returns></returns>
        public double GetMinFreq() { return MinX; }

        /// <summary>
        /// x坐标转化
        /// </summary>
        /// <param name="freq"></param>
        /// <returns></returns>
        public double GetX(double freq)
        {
            // In EQ mode the frequency goes through the logarithmic mapping. Otherwise it is a
            // linear interpolation across the plot width.
            if (IsEqDiagram)
            {
                return GetEqX(freq);
            }
            else
            {
                // Equivalent to Left + (freq - MinX)/(MaxX - MinX)*Width. Example: with MinX -48,
                // MaxX 0, Left 30 and Width 400, freq -24 gives 400 - 0.5*400 + 30 = 230. If all X
                // ticks are equal, the range is zero and the result is not finite.
                return CoordinateRect.Width - (MaxX - freq) / (MaxX - MinX) * CoordinateRect.Width + CoordinateRect.Left;
            }
        }

        /// <summary>
        /// y坐标转化
        /// </summary>
        /// <param name="db">实际值</param>
        /// <returns>坐标</returns>
        public double GetY(double db)
        {
            if (IsEqDiagram)
            {
                return GetEqY(db);
            }
            else
            {
                // Higher gain maps higher on screen. GainMax lands on Top and GainMin on Bottom,
                // and a value outside the range falls outside the plot area.
                return (GainMax - db) / (GainMax - GainMin) * CoordinateRect.Height + CoordinateRect.Top;
            }

        }
        /// <summary>
        /// 右侧控件
        /// </summary>
        /// <param name="db">右侧实际值</param>
        /// <returns>右侧坐标</returns>
        public double GetRightY(double db)
        {
            // Uses the same linear mapping as GetY but with the right-hand range. Example: with
            // RightGainMax 0, RightGainMin -48, Top 20 and Height 360, -24 dB maps to 200. A value
            // of -200 dB lands far below Bottom, so callers clamp it.
            return (RightGainMax - db) / (RightGainMax - RightGainMin) * CoordinateRect.Height + CoordinateRect.Top;

        }

        /// <summary>
        /// 测量文本的大小
        /// </summary>
        /// <param name="ft">格式化文本</param>
        /// <returns></returns>
        public Size Measure(FormattedText ft)
        {

            return new Size(ft.Width, ft.Height);
        }

        // 将屏幕y转换为 分贝
        protected float GetD(double y)
        {
            y -= CoordinateRect.Top;
            return (float)(-(y / CoordinateRect.Height * (GainMax - GainMin)) + GainMax);
        }
        // 将频率转换为横坐标
        protected float GetEqX(double frequen)
        {
            // Logarithmic mapping where 10 Hz (log10 = 1) lands on CoordinateRect.Left. Each
            // decade then takes (Width - Left)/MaxF pixels. This uses the control Width, not the
            // plot width, so the right padding is included. A frequency of zero or below gives a
            // non-finite result from Log10.
            return (float)((Math.Log10(frequen) - 1) / MaxF * (Width - CoordinateRect.Left) + CoordinateRect.Left);
        }

        // 将分贝转换为纵坐标
        protected float GetEqY(double db)
        {
            return (float)((GainMax - db) / (GainMax - GainMin) * CoordinateRect.Height + CoordinateRect.Top);
        }
        // 将屏幕x转换为 频率
        protected float GetF(double x)
        {
            x -= CoordinateRect.Left;
            return (float)Math.Pow(10, x * MaxF / (Width - CoordinateRect.Left) + 1);
        }



        #endregion




        //频谱绘制
        public void DrawSpectrum(DrawingContext drawingContext)
        {
            var rect = CoordinateRect;

            UpdateSpectrumCurve();

            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                // Starts a filled figure at the first curve point. The polyline then drops to the
                // bottom-right and bottom-left corners and returns to the start, closing the area
                // under the spectrum.
                ctx.BeginFigure(_spectrumCurve.First(), true);

                foreach (var point in _spectrumCurve)
                {
                    ctx.LineTo(point, true);
                }

                ctx.LineTo(new Point(rect.Right, rect.Bottom), false);
                ctx.LineTo(new Point(rect.Left, rect.Bottom), false);
                ctx.LineTo(_spectrumCurve.First(), false);

                // The fill and the 1.5-pixel outline use the same scheme colour, so in the
                // disabled state both fade together.
                var brush = new SolidColorBrush(ColorScheme.SpectrumCurveColor);
                var geBrush = new SolidColorBrush(ColorScheme.SpectrumCurveColor);
                brush = new SolidColorBrush(ColorScheme.SpectrumCurveColor);
                drawingContext.DrawGeometry(brush, new Pen(geBrush, 1.5), geometry);

            }
        }

        //频谱参数值列表更新时进行频谱值绘制
        //频谱参数值列表
        public List<FFTResult> SpectrumParams
        {
            get => _spectrumParams;
            set
            {
                _spectrumParams = value;
                InvalidateVisual();
            }
        }

        //强制重置频谱参数值
        public void ResetSpectrumParams()
        {
            // Replaces the list only when it has entries. A null or already empty list is left as
            // it is, which avoids a needless redraw.
            if (SpectrumParams != null && SpectrumParams.Count > 0)
            {
                SpectrumParams = new List<FFTResult>();
            }
        }

        //振幅转换为dB
        private double GetDBAmplitude(float amplitude)
        {
            // Converts a linear amplitude to decibels: 1 gives 0 dB and 0.1 gives -20 dB. Zero
            // gives negative infinity, which later clamps to the bottom of the plot.
            return 20 * Math.Log10(amplitude);
        }

        /// <summary>
        /// 频谱采集数据绘制曲线
        /// </summary>
        private void UpdateSpectrumCurve()
        {
            // One pixel per point when no data is supplied. For example, a 400-pixel-wide plot
            // produces 400 points.
            var step = 1;
            int count = SpectrumParams?.Count ?? 0;
            //没有频谱参数就绘制最低电平的频谱
            if ((SpectrumParams?.Count ?? 0) == 0)
            {
                count = (int)Math.Ceiling((CoordinateRect.Right - CoordinateRect.Left) / step);
            }

            //频谱参数
            var frequencies = new double[count];
            var amplitudes = new double[count];

            // With data, points are taken in list order until the first frequency above 22000 Hz.
            // The curve is then sized to that count, so the remaining array slots are ignored.
            if ((SpectrumParams?.Count ?? 0) > 0)
            {
                var drawSpectraCount = 0; //绘制的长度
                for (var i = 0; i < amplitudes.Length; i++)
                {
                    var value = SpectrumParams[i].Frequency;
                    if (value > 22000) break;
                    drawSpectraCount++;
                    frequencies[i] = value;
                    var amplitude = SpectrumParams[i].Amplitude;
                    amplitudes[i] = GetDBAmplitude(amplitude);
                }

                _spectrumCurve = new Point[drawSpectraCount];
            }
            else
            {
                // With no data, it builds a silent baseline. Each pixel column from Left to Right
                // is converted back to a frequency, and every amplitude is set to -200 dB, below
                // any right-scale range, so the whole line clamps onto the bottom edge.
                _spectrumCurve = new Point[count];
                long i = 0;
                long x = (long)CoordinateRect.Left;
                while (i < count)
                {
                    // Ceiling can make count one more than the pixel width. Clamping to Right
                    // keeps that last x from stepping past the plot.
                    if (x > CoordinateRect.Right) x = (long)CoordinateRect.Right;
                    frequencies[i] = GetF(x);
                    x = x + step;
                    i++;
                }

                // GetF rises with x, so the frequencies are already ascending and the sort leaves
                // them unchanged.
                Array.Sort(frequencies);
                for (var i1 = 0; i1 < amplitudes.Length; i1++)
                {
                    amplitudes[i1] = -200;
                }
            }

            // Amplitudes are placed on the right-hand level scale, not the left gain scale. Both
            // coordinates are clamped into CoordinateRect, so out-of-range values trace along the
            // edges instead of spilling over the padding.
            for (long i = 0; i < _spectrumCurve.Length; i++)
            {
                var x1 = GetX(frequencies[i]);
                var y1 = GetRightY(amplitudes[i]);
                y1 = y1 < CoordinateRect.Top ? CoordinateRect.Top : y1 > CoordinateRect.Bottom ? CoordinateRect.Bottom : y1;
                x1 = x1 < CoordinateRect.Left ? CoordinateRect.Left : x1 > CoordinateRect.Right ? CoordinateRect.Right : x1;
                _spectrumCurve[i] = new Point(x1, y1);
            }
        }




        /// <summary>
        /// 绘制
        /// </summary>
        /// <param name="drawingContext"></param>
        public override void Render(DrawingContext drawingContext)
        {
            base.Render(drawingContext);
            // The plot area is the control's Width and Height minus RectPadding. With the default
            // padding of 30, 20, 20, 30 and a 500 by 400 control, this gives Rect(30, 20, 450,
            // 350). Width and Height must be set explicitly, or the rect is not finite.
            CoordinateRect = new Rect(RectPadding.Left, RectPadding.Top,
                Width - RectPadding.Left - RectPadding.Right,
                Height - RectPadding.Top - RectPadding.Bottom);

            drawingContext.DrawRectangle(
                    Background, null, CoordinateRect);
            // The grid is drawn before the spectrum so that the filled curve paints over the grid
            // lines.
            if (IsEqDiagram)
            {
                if (ShowCoordinate)
                    DrawEqBase(drawingContext);
            }
            else
            {
                if (ShowCoordinate)
                    DrawBase(drawingContext);
            }

            if (IsDrawSpectrum) DrawSpectrum(drawingContext);
        }

        private void Background_Changed(object sender, EventArgs e)
        {
            ColorScheme.SetBackground(Background);
        }
        /// <summary>
        /// Lines are spaced evenly by array index, not by value, so the string order decides which
        /// label sits at the top. The default "-48,0" puts "-48" at Top and "+0" at Bottom.
        /// Non-negative labels get a leading plus sign.
        /// </summary>
        private void DrawBase(DrawingContext g)
        {
            if (_yArray != null)
            {
                var height = CoordinateRect.Height / (_yArray.Length - 1);
                for (var i = 0; i < _yArray.Length; i++)
                {
                    var y = CoordinateRect.Top + i * height;
                    g.DrawLine(new Pen(new SolidColorBrush(Colors.Gray), 0.5), new Point(CoordinateRect.Left, y), new Point(CoordinateRect.Right, y));
                    var text = _yArray[i] >= 0 ? "+" + _yArray[i].ToString() : _yArray[i].ToString();
                    var ft = GetFormattedText(text);
                    var obj = Measure(ft);
                    // Y labels are right-aligned 5 pixels left of the plot and centred vertically
                    // on their line.
                    g.DrawText(ft, new Point(CoordinateRect.Left - obj.Width - 5, y - obj.Height / 2));
                }
            }

            if (_xArray != null)
            {
                var width = CoordinateRect.Width / (_xArray.Length - 1);
                for (var i = 0; i < _xArray.Length; i++)
                {
                    var x = CoordinateRect.Left + i * width;
                    g.DrawLine(new Pen(new SolidColorBrush(Colors.Gray), 0.5), new Point(x, CoordinateRect.Top), new Point(x, CoordinateRect.Bottom));
                    var text = _xArray[i] >= 0 ? "+" + _xArray[i].ToString() : _xArray[i].ToString();
                    var ft = GetFormattedText(text);
                    var obj = Measure(ft);
                    // X labels are centred under their line, 10 pixels below the plot.
                    g.DrawText(ft, new Point(x - obj.Width / 2, CoordinateRect.Bottom + 10));
                }
            }
        }


        /// <summary>
        /// Returns false for the fixed-slope shelf, low-pass and high-pass types and for AP6, whose
        /// Q is not adjustable. Every other type, including any added later, counts as variable.
        /// </summary>
        public static bool IsVariableQ(DspFilterType v)
        {
            if (v == DspFilterType.LS6 || v == DspFilterType.LS12 || v == DspFilterType.HS6 || v == DspFilterType.HS12 || v == DspFilterType.LP6 || v == DspFilterType.LP12 || v == DspFilterType.HP6 || v == DspFilterType.HP12 || v == DspFilterType.AP6)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false for all-pass, band-pass and pass-filter types, which have no gain control.
        /// Shelves, PEQ and any other type count as variable.
        /// </summary>
        public static bool IsVariableGain(DspFilterType v)
        {
            if (v == DspFilterType.AP6 || v == DspFilterType.AP12 || v == DspFilterType.BP || v == DspFilterType.LP_Q || v == DspFilterType.HP_Q || v == DspFilterType.LP6 || v == DspFilterType.LP12 || v == DspFilterType.HP6 || v == DspFilterType.HP12)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Codes 0 and 9 both map to PEQ. Codes not listed, such as 1, 2, 5 and 7, also fall back
        /// to PEQ. This numbering is separate from ConvertToFilterType, so the same integer names
        /// different filters in the two tables.
        /// </summary>
        public static DspFilterType ConvertToDSPFilterType(int fp)
        {
            switch (fp)
            {
                case 0:
                    return DspFilterType.PEQ;

                case 3:
                    return DspFilterType.LP_Q;

                case 4:
                    return DspFilterType.HP_Q;

                case 6:
                    return DspFilterType.BP;

                case 8:
                    return DspFilterType.AP6;

                case 9:
                    return DspFilterType.PEQ;

                case 10:
                    return DspFilterType.LS_Q;

                case 11:
                    return DspFilterType.HS_Q;

                case 12:
                    return DspFilterType.LS6;

                case 13:
                    return DspFilterType.LS12;

                case 14:
                    return DspFilterType.HS6;

                case 15:
                    return DspFilterType.HS12;

                case 16:
                    return DspFilterType.LP6;

                case 17:
                    return DspFilterType.LP12;

                case 18:
                    return DspFilterType.HP6;

                case 19:
                    return DspFilterType.HP12;

                case 20:
                    return DspFilterType.AP12;

                default:
                    {
                        return DspFilterType.PEQ;
                    }
            }
        }

        /// <summary>
        /// Codes 0 to 15 map one-to-one onto the biquad filter types. Any other value, including
        /// negative ones, returns BqEqBpfPq.
        /// </summary>
        public static FilterType ConvertToFilterType(int fp)
        {
            switch (fp)
            {
                case 0:
                    return FilterType.BqEqPeakingEq;

                case 1:
                    return FilterType.BqEqLowshelf6;

                case 2:
                    return FilterType.BqEqLowshelf12;

                case 3:
                    return FilterType.BqEqLowshelf;

                case 4:
                    return FilterType.BqEqHighshelf6;

                case 5:
                    return FilterType.BqEqHighshelf12;

                case 6:
                    return FilterType.BqEqHighshelf;

                case 7:
                    return FilterType.BqEqApf;

                case 8:
                    return FilterType.BqEqApf12;

                case 9:
                    return FilterType.BqEqBpfZero;

                case 10:
                    return FilterType.BqEqLpf6;

                case 11:
                    return FilterType.BqEqLpf12;

                case 12:
                    return FilterType.BqEqLpf;

                case 13:
                    return FilterType.BqEqHpf6;

                case 14:
                    return FilterType.BqEqHpf12;

                case 15:
                    return FilterType.BqEqHpf;

                default:
                    {
                        return FilterType.BqEqBpfPq;
                    }
            }
        }
        #region EQ图


        /// <summary>
        /// Unlike DrawBase, this places each grid line at the position of its value through GetY
        /// and GetX. The tick lists can therefore be uneven, for example 20, 30, 50 and 100 on a
        /// logarithmic axis. The _isBusy flag skips a nested call made while drawing is in
        /// progress.
        /// </summary>
        private void DrawEqBase(DrawingContext g)
        {
            if (!_isBusy)
            {
                _isBusy = true;
                Color color;


                for (long i = 0; i < _yArray.Length; i++)
                {
                    if (_yArray[i] == 0)
                    {
                        color = ColorScheme.LineColor;
                    }
                    else
                    {
                        color = ColorScheme.LineColor;
                    }

                    var y = GetY(_yArray[i]);
                    var msg = _yArray[i] >= 0 ? _yArray[i].ToString() : _yArray[i].ToString();
                    var ft = GetFormattedText(msg);
                    var obj = Measure(ft);
                    g.DrawLine(new Pen(new SolidColorBrush(color), 0.5), new Point(CoordinateRect.Left, y), new Point(CoordinateRect.Right, y));
                    // Left labels show the plain value, right-aligned 5 pixels left of the plot.
                    g.DrawText(ft, new Point(CoordinateRect.Left - obj.Width - 5, y - obj.Height / 2));
                }
                // The right scale draws labels only, 1 pixel right of the plot, positioned with
                // GetRightY. It shares the horizontal lines already drawn for the left scale.
                if (IsDrawRightMark)
                {
                    _isBusy = true;
                    for (long i = 0; i < _rightYArray.Length; i++)
                    {
                        if (_rightYArray[i] == 0)
                        {
                            color = ColorScheme.LineColor;
                        }
                        else
                        {
                            color = ColorScheme.LineColor;
                        }

                        var y = GetRightY(_rightYArray[i]);
                        var msg = _rightYArray[i] >= 0 ? _rightYArray[i].ToString() : _rightYArray[i].ToString();
                        var ft = GetFormattedText(msg);
                        var obj = Measure(ft);
                        g.DrawText(ft, new Point(CoordinateRect.Right + 1, y - obj.Height / 2));
                    }
                }
                for (long i = 0; i < _xArray.Length; i++)
                {
                    // Lines at the decades 100, 1000 and 10000 use MainLineColor so they stand out
                    // from the other frequency lines.
                    if (_xArray[i] == 100 || _xArray[i] == 1000 || _xArray[i] == 10000)
                    {
                        color = ColorScheme.MainLineColor;
                    }
                    else
                    {
                        color = ColorScheme.LineColor;
                    }

                    var x = GetX(_xArray[i]);
                    g.DrawLine(new Pen(new SolidColorBrush(color), 0.5), new Point(x, CoordinateRect.Top), new Point(x, CoordinateRect.Bottom));
                    // Only the 1-2-5 frequencies from 20 to 20000 get a label, which keeps dense
                    // tick lists readable. Every listed value still gets a line.
                    if (_xArray[i] == 20 || _xArray[i] == 50 || _xArray[i] == 100 || _xArray[i] == 200 || _xArray[i] == 500
                        || _xArray[i] == 1000 || _xArray[i] == 2000 || _xArray[i] == 5000 || _xArray[i] == 10000 || _xArray[i] == 20000)
                    {
                        // Integer division shortens the thousands: 2000 shows as "2K" and 20000 as
                        // "20K".
                        var msg = _xArray[i] >= 1000
                            ? (_xArray[i] / 1000) + "K"
                            : _xArray[i].ToString();
                        var ft = GetFormattedText(msg);
                        var obj = Measure(ft);
                        g.DrawText(ft, new Point(x - obj.Width / 2, CoordinateRect.Bottom + 2));
                    }
                }
                _isBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// All scale text uses the current culture, the control's font family, a default size of 13
        /// and ColorScheme.ScaleBrush. Because of that brush, labels turn grey together with the
        /// rest of the chart when it is disabled.
        /// </summary>
        protected FormattedText GetFormattedText(string text, double size = 13)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                   new Typeface(FontFamily), size, ColorScheme.ScaleBrush);
        }
    }
}
