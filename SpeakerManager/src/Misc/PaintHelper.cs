/*
 * Drawing helpers of the knob and the slider tick bar.
 */
using Avalonia.Layout;
using Avalonia.Media;
using SkiaSharp;

namespace SpeakerManager.SKPaintHelper
{
    public static class PaintHelper
    {
        public static FormattedText GetFormattedText(string text, FontFamily fontFamily, IBrush brush, double fontSize) =>
            new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily), fontSize, brush);

        /// <summary>Draws text aligned inside a width x height box at the canvas origin.</summary>
        public static void DrawText(SKCanvas canvas, string text, float width, float height, float fontSize, SKPaint paint,
            HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            using var font = new SKFont(SKTypeface.Default, fontSize);
            float textWidth = font.MeasureText(text, paint);
            float x = horizontal switch
            {
                HorizontalAlignment.Left => 0,
                HorizontalAlignment.Right => width - textWidth,
                _ => (width - textWidth) / 2,
            };
            float y = vertical switch
            {
                VerticalAlignment.Top => fontSize,
                VerticalAlignment.Bottom => height,
                _ => (height + fontSize * 0.7f) / 2,
            };
            canvas.DrawText(text, x, y, SKTextAlign.Left, font, paint);
        }

        /// <summary>
        /// Draws a round thumb on the knob's track: inset by (insetX, insetY) from the centre's box,
        /// at the track's start (lower left) turned clockwise by angle + 90 degrees.
        /// </summary>
        public static void DrawCircleRotated(SKCanvas canvas, float insetX, float insetY, float centerX, float centerY,
            float radius, float angle, SKPaint paint, bool active)
        {
            float distance = Math.Min(centerX - insetX / 2, centerY - insetY / 2);
            double rad = (angle - 135) * Math.PI / 180;
            canvas.DrawCircle(centerX + (float)(distance * Math.Cos(rad)), centerY + (float)(distance * Math.Sin(rad)),
                Math.Max(radius, 2), paint);
        }
    }
}
