/*
 * Keeps each drawing colour in a private field behind a property whose setter stores the value and
 * then raises ColorValueChange, so listeners can redraw after any single change. The three Set
 * methods instead write several fields directly and raise the event once, with both sender and
 * arguments null. A handler must therefore tell a single change, where the sender is the new
 * colour or brush and the arguments carry the property name, from a bulk change, where it has to
 * reread every property. ScaleBrush is the only value whose change raises no event.
 */
using Avalonia.Controls;
using Avalonia.Media;
using System;
using Color = Avalonia.Media.Color;

namespace SpeakerManager.Views
{
    public class ColorHelper
    {
        private Color _connectLineColor = Color.Parse("#FF2CAED5");
        private Color _diagramBorderColor = Color.Parse("#FF2CAED5");
        private Color _diagramBorderPenColor = Color.Parse("#FF2CAED5");
        private Color _diagramColor = Color.Parse("#002CAED5");
        private Color _diagramCurveColor = Color.Parse("#402CAED5");
        private Brush _diagramMeterCurveBrush = new SolidColorBrush(Color.Parse("#406CA3D2"));
        private Color _spectrumCurveColor = Color.Parse("#8000FF00");
        /// <summary>
        /// Alpha is 0, so this curve draws fully transparent until a caller assigns a colour with
        /// visible alpha.
        /// </summary>
        private Color _diagramPassCurveColor = Color.FromArgb(0, 091, 091, 091);
        private Color _focusPointColor = Color.FromArgb(255, 255, 000, 000);
        private Color _lineColor = Colors.Gray;
        private Color _mainLineColor = Colors.LightGray;
        private Color _pointColor = Color.Parse("#FF2CAED5");
        private Color _pointPenColor = Color.Parse("#002CAED5");
        /// <summary>
        /// As an auto-property with no event, a new ScaleBrush only shows once something else
        /// triggers a redraw.
        /// </summary>
        public IBrush ScaleBrush { get; set; } = Brushes.White;
        /// <summary>
        /// Raised after the backing field is updated, so a handler that reads the property back
        /// sees the new value.
        /// </summary>
        public event EventHandler<ColorEventArgs>? ColorValueChange;
        public Color ConnectLineColor
        {
            get => _connectLineColor;
            set
            {
                _connectLineColor = value;
                // The new value itself is passed as sender and the name comes from nameof, so
                // renaming the property changes the string that handlers match on.
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(ConnectLineColor)));
            }
        }

        public Color DiagramBorderColor
        {
            get => _diagramBorderColor;
            set
            {
                _diagramBorderColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(DiagramBorderColor)));
            }
        }

        public Color DiagramBorderPenColor
        {
            get => _diagramBorderPenColor;
            set
            {
                _diagramBorderPenColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(DiagramBorderPenColor)));
            }
        }

        public Color DiagramColor
        {
            get => _diagramColor;
            set
            {
                _diagramColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(DiagramColor)));
            }
        }

        public Color DiagramCurveColor
        {
            get => _diagramCurveColor;
            set
            {
                _diagramCurveColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(DiagramCurveColor)));
            }
        }

        /// <summary>
        /// The only brush-typed colour property, so here the sender a handler receives is the Brush
        /// object, not a Color.
        /// </summary>
        public Brush DiagramMeterCurveBrush
        {
            get => _diagramMeterCurveBrush;
            set
            {
                _diagramMeterCurveBrush = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(DiagramMeterCurveBrush)));
            }
        }

        public Color SpectrumCurveColor
        {
            get => _spectrumCurveColor;
            set
            {
                _spectrumCurveColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(SpectrumCurveColor)));
            }
        }

        public Color DiagramPassCurveColor
        {
            get => _diagramPassCurveColor;
            set
            {
                _diagramPassCurveColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(DiagramPassCurveColor)));
            }
        }

        public Color FocusPointColor
        {
            get => _focusPointColor;
            set
            {
                _focusPointColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(FocusPointColor)));
            }
        }

        public Color LineColor
        {
            get => _lineColor;
            set
            {
                _lineColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(LineColor)));
            }
        }

        public Color MainLineColor
        {
            get => _mainLineColor;
            set
            {
                _mainLineColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(MainLineColor)));
            }
        }

        public Color PointColor
        {
            get => _pointColor;
            set
            {
                _pointColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(PointColor)));
            }
        }

        public Color PointPenColor
        {
            get => _pointPenColor;
            set
            {
                _pointPenColor = value;
                ColorValueChange?.Invoke(value, new ColorEventArgs(nameof(PointPenColor)));
            }
        }
        public void SetBackground(IBrush background)
        {
            // Only a SolidColorBrush has a single colour to copy; any other brush leaves every
            // field unchanged and raises no event.
            if (background is SolidColorBrush solidColor)
            {
                _diagramBorderColor = solidColor.Color;
                // Null sender and null arguments mark a bulk refresh, and no property name is
                // available.
                ColorValueChange?.Invoke(null, null!);
            }
        }

        public void SetBaseColor(Color baseColor)
        {
            // Writing the fields directly rather than through the setters makes two changes raise
            // one event instead of two.
            _diagramCurveColor = baseColor;
            _diagramColor = baseColor;
            ColorValueChange?.Invoke(null, null!);
        }

        public void SetMainColor(Color mainColor)
        {
            _pointColor = mainColor;
            // Keeps the main colour's RGB but fixes alpha at 160 of 255, so a main colour of
            // #FF102030 gives a connect line of #A0102030 whatever alpha the input had.
            _connectLineColor = Color.FromArgb(160, mainColor.R, mainColor.G, mainColor.B);
            // Like SetBaseColor, this raises one event for both fields, after both are written.
            ColorValueChange?.Invoke(null, null!);
        }
    }
}
