/*
 * Draws a vertical tick scale beside a slider: 37 horizontal ticks spaced evenly down the control.
 * Every sixth tick is full width with a numeric label to its right, and the rest are inset. Labels
 * run from Maximum at the top to Minimum at the last tick. The scale is redrawn whenever the
 * control's size changes.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Media;
using System;
using SpeakerManager.SKPaintHelper;
namespace SpeakerManager.Controls
{
    public class SliderTickBar : RangeBase
    {
        #region Private members

        /// <summary>
        /// 6 large ticks, each split into 6 small ticks, give 36 intervals, and Render adds one
        /// closing tick.
        /// </summary>
        private int _largeTickCount = 6;
        private int _smallTickCount = 6;
        private Brush _tickBrush;
        private Brush _tickBrush2;
        private Brush _textBrush;
        private Color _tickColor2 = Color.Parse("#FF171C20");
        private Color _tickColor = Color.Parse("#FF39464E");
        private Color _textColor = Color.Parse("#FFCACACA");
        private double _textSize = 10.0;

        #endregion

        public SliderTickBar()
        {
            SizeChanged += SliderTickBar_SizeChanged;
            _tickBrush = new SolidColorBrush(_tickColor, 1.0);
            _tickBrush2 = new SolidColorBrush(_tickColor2, 1.0);
            _textBrush = new SolidColorBrush(_textColor, 1.0);

        }

        #region Event handlers

        /// <summary>
        /// Tick positions depend on Bounds, so a resize must trigger a redraw.
        /// </summary>
        private void SliderTickBar_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            InvalidateVisual();
        }

        #endregion

        #region Overriden members

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            var bounds = Bounds;
            // 40 units of height are kept out of the tick area. Ticks start at 40 / 2 - 4 = 16 and
            // advance by step before each draw. With a height of 400, step is 360 / 36 = 10, so
            // ticks fall at 26, 36 and so on, with the last at 386.
            float size = 40;
            double w = bounds.Width;
            double h = (bounds.Height - size);




            int horizontalLineLength = 4;
            float tickMargin = 5;
            int tickWidth = 16;
            float x1 = 2;
            float y1 = size / 2 - horizontalLineLength;
            float x2 = 0;
            float y2 = size / 2 - horizontalLineLength;
            float left = 0;
            // The right edge leaves 16 units for labels, which are drawn one unit past it.
            float right = (float)(w - tickWidth);
            float xStart = left + tickMargin;
            float xEnd = right - tickMargin;
            double step = h / (_largeTickCount * _smallTickCount);

            //
            // Top to bottom.
            //
            bool leftAligned = true;
            for (int largeTick = 0; largeTick < _largeTickCount; ++largeTick)
            {
                for (int smallTick = 0; smallTick < _smallTickCount; ++smallTick)
                {
                    x1 = leftAligned ? left : xStart;
                    x2 = leftAligned ? right : xEnd;
                    y1 += (float)step;
                    y2 += (float)step;

                    // Each tick is drawn as two lines in the two tick colours, the second one unit
                    // lower.
                    context.DrawLine(new Pen(_tickBrush), new Point(x1, y1), new Point(x2, y2));
                    context.DrawLine(new Pen(_tickBrush2), new Point(x1, y1 + 1), new Point(x2, y2 + 1));

                    if (leftAligned)
                    {
                        // Draw tick label on large ticks.      
                        var tickText = Math.Round(Maximum - (Maximum - Minimum) / _largeTickCount * largeTick, 0).ToString();
                        // The label steps down from Maximum by a sixth of the range per large tick
                        // and is rounded to a whole number, with midpoints going to even. Minimum
                        // 0 and Maximum 60 give 60, 50, 40, 30, 20, 10.
                        var formattedTickText = SKPaintHelper.PaintHelper.GetFormattedText(tickText, FontFamily, _textBrush, _textSize);
                        context.DrawText(formattedTickText, new Point(x2 + 1, y2 - formattedTickText.Height / 2));
                    }
                    leftAligned = false;
                }
                leftAligned = true;
            }

            //
            // Draw last tick.
            //
            x1 = leftAligned ? left : xStart;
            // After the loop leftAligned is true again, so the closing tick is full width and gets
            // the Minimum label.
            x2 = leftAligned ? right : xEnd;
            y1 += (float)step;
            y2 += (float)step;

            context.DrawLine(new Pen(new SolidColorBrush(_tickColor, 1.0)), new Point(x1, y1), new Point(x2, y2));
            context.DrawLine(new Pen(new SolidColorBrush(_tickColor2, 1.0)), new Point(x1, y1 + 1), new Point(x2, y2 + 1));

            // Draw tick label for the last large tick.

            double tickText2 = Math.Round(Minimum, 0);
            var formattedTickText2 = SKPaintHelper.PaintHelper.GetFormattedText(tickText2.ToString(), FontFamily, _textBrush, _textSize);
            context.DrawText(formattedTickText2, new Point(x2 + 1, y2 - formattedTickText2.Height / 2));
        }

        #endregion
    }
}
