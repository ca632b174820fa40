/*
 * Draws a slider track as a thin full-height bar plus a second bar from the vertical centre to the
 * value. The fill therefore grows outward from the middle in either direction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace SpeakerManager.Controls
{
    public class MirrorTrack : Track
    {
        
        public override void Render(DrawingContext context)
        {
            base.Render(context);
            double height = Bounds.Height;
            double width = Bounds.Width;
            double midPoint = ((Maximum - Minimum) / 2) + Minimum;
            double offset = height / 2d;
            double rectHeight = 0d;
            double rectHeight2 = 0d;
            double trackThickness = 5d;
            double trackMargin = (width - trackThickness) / 2;
            double ratio = height/(Maximum-Minimum);
            // Height 200 and range 0..100 give a ratio of 2. Value 75 draws the second bar from y
            // 50 to 100, and value 25 draws it from 100 to 150.
            if(Value > midPoint)
            {
                rectHeight = (Maximum - Value) * ratio;
                rectHeight2 = ((Value-midPoint)*ratio);
            }
            else
            {
                rectHeight = offset;
                rectHeight2 = (midPoint - Value) * ratio;

            }

            Rect rTop = new Rect(trackMargin, 0, trackThickness, height);
            Rect rBottom = new Rect(trackMargin, rectHeight, trackThickness, rectHeight2);
            context.DrawRectangle(DecreaseButton.Foreground!, null, rTop, 2d, 2d);
            context.DrawRectangle(IncreaseButton.Foreground!, null, rBottom, 0, 0);
        }
    }
}
