/*
 * Draws a rectangle around FocusNode's area and exposes geometry derived from it. Border grows the
 * node rectangle by BorderOffset on each side, and Frame shrinks Border by FrameInflate. With a
 * node at (100,50) sized 80 by 40 and the default offsets, Border is (70,20) at 140 by 100, and
 * Frame is (80,30) at 120 by 80, which gives Right 200 and Center (140,70).
 */
using ELLEDEX.MapLibrary.Node;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Visualize
{
    public class ControlFrame : DrawingVisual
    {
        public Brush DefaultBrush { get; set; } = Brushes.Transparent;
        public int BorderOffset { get; set; } = 30;
        public int FrameInflate { get; set; } = 10;
        public MindBaseNode FocusNode;

        public Rect ContentRect => new Rect(FocusNode.Location, FocusNode.Size);
        public Rect Border
        {
            get
            {
                // ContentRect reads FocusNode without a check, so the null case is caught here and
                // yields an empty rectangle at the origin.
                if (FocusNode == null)
                {
                    return new Rect();
                }
                var rect = ContentRect;
                rect.Inflate(new Size(BorderOffset, BorderOffset));
                return rect;
            }
        }

        public Rect Frame
        {
            get
            {
                var rect = Border;
                rect.Inflate(-FrameInflate, -FrameInflate);
                return rect;
            }
        }

        public Point Location => Frame.Location;

        public Size Size => Frame.Size;

        public double Left => Location.X;

        public double Right => Location.X + Frame.Width;

        public double Top => Location.Y;

        public double Bottom => Location.Y + Frame.Height;

        public Point Center => new Point(Location.X + Size.Width / 2, Location.Y + Size.Height / 2);

        public ControlFrame()
        {
        }

        public void Render(bool bRender = true)
        {
            if (!bRender)
            {
                using (var dc = RenderOpen()) { }
                return;
            }

            using (var dc = RenderOpen())
            {
                // Returning inside the using still disposes the context, so with no focus node the
                // visual is cleared.
                if (FocusNode == null)
                {
                    return;
                }
                dc.DrawRectangle(DefaultBrush, null, Border);
            }
        }
    }
}
