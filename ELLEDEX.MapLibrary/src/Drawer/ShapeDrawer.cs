/*
 * Paints soft white glow borders onto a WPF DrawingContext. The rounded-rectangle border is built
 * from eight pieces: four straight strips along the edges, each filled with a linear gradient, and
 * four quarter-circle corner wedges, each filled with a radial gradient centred on the corner's
 * arc centre. Together they tile a band cornerRadius wide just inside the rect, with the colour
 * fading from the outer edge inward. The oval border is one ellipse filled with a radial gradient
 * whose stops form a faint ring, tuned to the rect's proportions and size. Nothing is kept between
 * calls; every call builds new brushes and geometry.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Drawer
{
    public class ShapeDrawer
    {
        /// <summary>
        /// The rect must be at least 2 * cornerRadius wide and high, since the strips are sized
        /// width or height minus 2 * cornerRadius and a WPF Rect with a negative size throws.
        /// </summary>
        public static void DrawRoundRectangleGradientBorder(DrawingContext dc, Rect rect, double cornerRadius)
        {
            // These become gradient stops from the inner edge outward: transparent at offset 0,
            // weakColor (alpha 10) at 0.4, middleColor (alpha 35) at 0.7 and strongColor (alpha
            // 70) at 1. The border is therefore brightest on the rect's outer boundary.
            var normalColor = Colors.Transparent;
            var strongColor = Color.FromArgb(70, 255, 255, 255);
            var middleColor = Color.FromArgb(35, 255, 255, 255);
            var weakColor = Color.FromArgb(10, 255, 255, 255);

            // Strip indexes run left (0), top (1), right (2), bottom (3). Each strip covers an
            // edge between two corners.
            DrawLineArea(dc, rect, 0, cornerRadius, normalColor, strongColor, middleColor, weakColor);
            DrawLineArea(dc, rect, 1, cornerRadius, normalColor, strongColor, middleColor, weakColor);
            DrawLineArea(dc, rect, 2, cornerRadius, normalColor, strongColor, middleColor, weakColor);
            DrawLineArea(dc, rect, 3, cornerRadius, normalColor, strongColor, middleColor, weakColor);

            // Corner indexes follow a different order: top-right (0), top-left (1), bottom-left
            // (2), bottom-right (3).
            DrawArcArea(dc, rect, 0, cornerRadius, normalColor, strongColor, middleColor, weakColor);
            DrawArcArea(dc, rect, 1, cornerRadius, normalColor, strongColor, middleColor, weakColor);
            DrawArcArea(dc, rect, 2, cornerRadius, normalColor, strongColor, middleColor, weakColor);
            DrawArcArea(dc, rect, 3, cornerRadius, normalColor, strongColor, middleColor, weakColor);

        }

        public static void DrawOvalGradientBorder(DrawingContext dc, Rect rect)
        {
            // Both end colours are fully transparent, so only the middle stops (alpha 61 and 30)
            // show, giving a thin ring rather than a filled disc.
            var normalColor = Color.FromArgb(0, 255, 255, 255);
            var strongColor = Color.FromArgb(0, 255, 255, 255);
            var middleColor = Color.FromArgb(61, 255, 255, 255);
            var weakColor = Color.FromArgb(30, 255, 255, 255);

            DrawOvalArea(dc, rect, 0, normalColor, strongColor, middleColor, weakColor);

        }

        /// <summary>
        /// Fills one quarter-circle wedge whose radial gradient is centred on the wedge's inner
        /// corner, so its colour bands match the neighbouring strips.
        /// </summary>
        private static void DrawArcArea(DrawingContext dc, Rect rect, int index, double cornerRadius,Color color1,Color color2,Color centerColor1,Color centerColor2)
        {
            var brush = new RadialGradientBrush(color1, color2);
            Point arcTop;
            Point arcBottom;
            Point arcCenter;

            // The radius is relative to the wedge's bounding box, which is a cornerRadius square.
            // A radius of 1 therefore puts offset 1 exactly on the arc.
            brush.RadiusX = 1;
            brush.RadiusY = 1;
            Point center = rect.Location;
            Size size1 = rect.Size;
            switch (index)
            {
                case 0:
                    arcTop = new Point(center.X + size1.Width - cornerRadius, center.Y);
                    arcBottom = new Point(center.X + size1.Width, center.Y + cornerRadius);
                    arcCenter = new Point(center.X + size1.Width - cornerRadius, center.Y + cornerRadius);
                    // Example: rect (0,0,100,50) with cornerRadius 10 gives a wedge spanning
                    // (90,0)-(100,10) with its centre at (90,10). That is the box's bottom-left,
                    // so the relative point is (0,1).
                    brush.Center = new Point(0, 1);
                    brush.GradientOrigin = new Point(0, 1);
                    // WPF places stops by offset, not by the order they are added, so 0.4 still
                    // comes before 0.7.
                    brush.GradientStops.Add(new GradientStop(centerColor1, 0.7));
                    brush.GradientStops.Add(new GradientStop(centerColor2, 0.4));
                    break;
                case 1:
                    arcTop = new Point(center.X, center.Y + cornerRadius);
                    arcBottom = new Point(center.X + cornerRadius, center.Y);
                    arcCenter = new Point(center.X + cornerRadius, center.Y + cornerRadius);
                    brush.GradientOrigin = new Point(1, 1);
                    brush.Center = new Point(1, 1);
                    brush.GradientStops.Add(new GradientStop(centerColor1, 0.7));
                    brush.GradientStops.Add(new GradientStop(centerColor2, 0.4));
                    break;
                case 2:
                    arcTop = new Point(center.X + cornerRadius, center.Y + size1.Height);
                    arcBottom = new Point(center.X, center.Y + size1.Height - cornerRadius);
                    arcCenter = new Point(center.X + cornerRadius, center.Y + size1.Height - cornerRadius);
                    brush.GradientOrigin = new Point(1, 0);
                    brush.Center = new Point(1, 0);
                    brush.GradientStops.Add(new GradientStop(centerColor1, 0.7));
                    brush.GradientStops.Add(new GradientStop(centerColor2, 0.4));
                    break;
                case 3:
                    arcTop = new Point(center.X + size1.Width, center.Y + size1.Height - cornerRadius);
                    arcBottom = new Point(center.X + size1.Width - cornerRadius, center.Y + size1.Height);
                    arcCenter = new Point(center.X + size1.Width - cornerRadius, center.Y + size1.Height - cornerRadius);
                    brush.GradientOrigin = new Point(0, 0);
                    brush.Center = new Point(0, 0);
                    brush.GradientStops.Add(new GradientStop(centerColor1, 0.7));
                    brush.GradientStops.Add(new GradientStop(centerColor2, 0.4));
                    break;
                // An index outside 0-3 draws nothing.
                default:
                    return;
            }




            // The closed figure starts at the arc centre, runs an unstroked line to arcTop, sweeps
            // the small clockwise arc to arcBottom, then returns to the centre.
            PathGeometry pg = new PathGeometry();
            ArcSegment arc = new ArcSegment(arcBottom, new Size(cornerRadius, cornerRadius), 0, false, SweepDirection.Clockwise, true);
            LineSegment ls = new LineSegment(arcTop, false);
            LineSegment ls2 = new LineSegment(arcCenter, false);

            PathFigure pf = new PathFigure();
            pf.StartPoint = arcCenter;
            pf.Segments.Add(ls);
            pf.Segments.Add(arc);
            pf.Segments.Add(ls2);

            pg.Figures.Add(pf);
            // The null pen means the wedge is only filled, so no seam is outlined between pieces.
            dc.DrawGeometry(brush, null, pg);
        }

        /// <summary>
        /// Fills the whole ellipse inscribed in rect. RadiusX and RadiusY are widened slightly
        /// along the longer axis, and the stop offsets are nudged by the rect's average size.
        /// </summary>
        private static void DrawOvalArea(DrawingContext dc, Rect rect, int index,  Color color1, Color color2, Color centerColor1, Color centerColor2)
        {
            var brush = new RadialGradientBrush();
            brush.RadiusX = 1;
            brush.RadiusY = 1;
            Point center = rect.Location;
            Size size = rect.Size;

            double height1 = size.Width / 2;
            double height2 = size.Height / 2;
            //自适应缩放
            var scalingRangeX = 0.8;
            var scalingRangeY = 0.8;
            // Only the longer axis grows, by up to 0.05. Example: 400x200 gives RadiusX 0.8 + (1 -
            // 100/200) * 0.05 = 0.825 and RadiusY 0.8. A square keeps both at 0.8.
            if (height1 > height2)
            {
                scalingRangeX += (1 - height2 / height1) * 0.05;
            }
            else
            {
                scalingRangeY += (1 - height1 / height2) * 0.05;
            }
            brush.RadiusX = scalingRangeX;
            brush.RadiusY = scalingRangeY;

            //自适应大小縮放阴影
            var scalingRangeColor = 0.02 * (1 - 150 / Math.Max((size.Height + size.Width) / 2, 150));

            //设置阴影渐变度
            brush.GradientStops.Add(new GradientStop(color1, 0.55 + scalingRangeColor * 2));
            // With the 300x300 value of 0.01, the offsets come out as 0.57, 0.675, 0.7 and 0.685.
            brush.GradientStops.Add(new GradientStop(centerColor1, 0.67 + scalingRangeColor * 0.5));
            brush.GradientStops.Add(new GradientStop(centerColor2, 0.7));
            brush.GradientStops.Add(new GradientStop(color2, 0.68 + scalingRangeColor * 0.5));

            var eg = new EllipseGeometry(rect);
            dc.DrawGeometry(brush, null, eg);
        }
        /// <summary>
        /// Fills one edge strip with a linear gradient. Its direction is chosen so that offset 0
        /// lies on the inner edge and offset 1 on the rect's outer boundary.
        /// </summary>
        private static void DrawLineArea(DrawingContext dc, Rect rect, int index, double cornerRadius, Color color1, Color color2, Color centerColor1, Color centerColor2)
        {
            var brush = new LinearGradientBrush(color1, color2, new Point(0, 0), new Point(1, 0));
            Rect lineRect;
            Point center = rect.Location;
            Size size = rect.Size;
            switch (index)
            {
                case 0:
                    // Example: rect (0,0,100,50) with cornerRadius 10 gives the left strip
                    // (0,10,10,30), which leaves the corners to the wedges.
                    lineRect = new Rect(center.X, center.Y + cornerRadius, cornerRadius, size.Height - cornerRadius * 2);
                    // The gradient runs right to left here, so the strong colour ends on the outer
                    // left edge.
                    brush.StartPoint = new Point(1, 0);
                    brush.EndPoint = new Point(0, 0);
                    break;
                case 1:
                    lineRect = new Rect(center.X + cornerRadius, center.Y, size.Width - cornerRadius * 2, cornerRadius);
                    brush.StartPoint = new Point(0, 1);
                    brush.EndPoint = new Point(0, 0);
                    break;
                case 2:
                    lineRect = new Rect(center.X + size.Width - cornerRadius, center.Y + cornerRadius, cornerRadius, size.Height - cornerRadius * 2);
                    brush.StartPoint = new Point(0, 0);
                    brush.EndPoint = new Point(1, 0);
                    break;
                case 3:
                    lineRect = new Rect(center.X + cornerRadius, center.Y + size.Height - cornerRadius, size.Width - cornerRadius * 2, cornerRadius);
                    brush.StartPoint = new Point(0, 0);
                    brush.EndPoint = new Point(0, 1);

                    break;
                default:
                    return;
            }
            brush.GradientStops.Add(new GradientStop(centerColor2, 0.4));
            brush.GradientStops.Add(new GradientStop(centerColor1, 0.7));
            dc.DrawRectangle(brush, null, lineRect);
        }
    }
}
