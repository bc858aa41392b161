/*
 * A DrawingVisual that shows one layout aid at a time: a dashed guideline, a dimension arrow
 * between two points, or a dashed outline around a node. Each drawing method calls RenderOpen,
 * which replaces whatever was drawn before, and stores the given brush in BorderBrush. A null
 * brush leaves the pen null.
 */
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary
{
    public class VisualMark : DrawingVisual
    {
        public MarkType Type { get; set; }
        public double LineExtendGap { get; set; } = 3;

        public Brush BorderBrush;
        public Point Position;

        public MindBaseNode Node;
        public LayoutGuidelineInfo LayoutGuidelineInfo;

        public VisualMark(MindBaseNode node)
        {
            this.Node = node;
            // Position is copied from the node only once, and Render reads Node.Location directly.
            Position = node.Location;
        }

        public VisualMark()
        {
        }


        public void RenderGuidline(Brush brush, Point start, Point end)
        {
            using (DrawingContext dc = RenderOpen())
            {
                this.BorderBrush = brush;
                Pen pen = null;
                if (BorderBrush != null)
                {
                    // Dash lengths are multiples of the pen thickness, so with a 0.5 pen each
                    // 10-unit dash and gap is 5 units long.
                    pen = new Pen(BorderBrush, 0.5);
                    var dashs = new List<double> { 10, 10 };
                    pen.DashStyle = new DashStyle(dashs, 0d);
                }
                dc.DrawLine(pen, start, end);
            }
        }

        public void RenderArrow(Brush brush, Point start, Point end)
        {
            // Only exactly horizontal or vertical segments longer than 20 units get an arrow; any
            // other pair returns without calling RenderOpen, so the previous drawing stays.
            if (start.Y == end.Y && Math.Abs(end.X - start.X) > 20)
            {
                // Swapping makes start the left end, so (100,50) to (40,50) becomes (40,50) to
                // (100,50).
                if (start.X > end.X)
                {
                    Point temp = start;
                    start = end;
                    end = temp;
                }
                DrawHorizonArrow(brush, start, end);
            }
            else if (start.X == end.X && Math.Abs(start.Y - end.Y) > 20)
            {
                // Swapping makes start the top end, matching the orientation DrawVerticalArrow
                // expects.
                if (start.Y > end.Y)
                {
                    Point temp = start;
                    start = end;
                    end = temp;
                }
                DrawVerticalArrow(brush, start, end);
            }
        }

        #region method
        public void DrawHorizonArrow(Brush brush, Point start, Point end)
        {
            using (DrawingContext dc = RenderOpen())
            {
                this.BorderBrush = brush;
                Pen pen = null;
                if (BorderBrush != null)
                {
                    pen = new Pen(BorderBrush, 0.5);
                }

                LineGeometry[] lineGeometries = new LineGeometry[6];
                GeometryGroup geometryGroup = new GeometryGroup();
                // Two strokes, each 5 units along and 4 across, form an outward-pointing head at
                // each end, and the last two lines are 16-unit vertical ticks marking the ends.
                lineGeometries[0] = new LineGeometry(new Point(start.X, start.Y), new Point(start.X + 5, start.Y - 4));
                lineGeometries[1] = new LineGeometry(new Point(start.X, start.Y), new Point(start.X + 5, start.Y + 4));
                lineGeometries[2] = new LineGeometry(new Point(end.X, end.Y), new Point(end.X - 5, end.Y - 4));
                lineGeometries[3] = new LineGeometry(new Point(end.X, end.Y), new Point(end.X - 5, end.Y + 4));
                lineGeometries[4] = new LineGeometry(new Point(start.X, start.Y - 8), new Point(start.X, start.Y + 8));
                lineGeometries[5] = new LineGeometry(new Point(end.X, end.Y - 8), new Point(end.X, end.Y + 8));
                foreach (LineGeometry lineGeometry in lineGeometries)
                {
                    geometryGroup.Children.Add(lineGeometry);
                }

                // Line geometries enclose no area, so the pen strokes them and the brush fills
                // nothing.
                dc.DrawGeometry(brush, pen, geometryGroup);
                dc.DrawLine(pen, start, end);
            }
        }

        public void DrawVerticalArrow(Brush brush, Point start, Point end)
        {
            using (DrawingContext dc = RenderOpen())
            {
                this.BorderBrush = brush;
                Pen pen = null;
                if (BorderBrush != null)
                {
                    pen = new Pen(BorderBrush, 0.5);
                }
                GeometryGroup geometryArrow = new GeometryGroup();
                // This is the horizontal layout turned vertical: heads are 4 across and 5 along,
                // and the ticks are 16-unit horizontal lines.
                LineGeometry[] lineGeomerty = new LineGeometry[] {
                    new LineGeometry(new Point(start.X, start.Y), new Point(start.X + 4, start.Y + 5)),
                    new LineGeometry(new Point(start.X, start.Y), new Point(start.X - 4, start.Y + 5)),
                    new LineGeometry(new Point(end.X, end.Y), new Point(end.X + 4, end.Y - 5)),
                    new LineGeometry(new Point(end.X, end.Y), new Point(end.X - 4, end.Y - 5)),
                    new LineGeometry(new Point(start.X - 8, start.Y), new Point(start.X +8 , start.Y)),
                    new LineGeometry(new Point(end.X - 8, end.Y), new Point(end.X + 8, end.Y))
                };

                foreach (LineGeometry lineGeometry in lineGeomerty)
                {
                    geometryArrow.Children.Add(lineGeometry);
                }

                dc.DrawGeometry(brush, pen, geometryArrow);
                dc.DrawLine(pen, start, end);
            }
        }

        public void Render(Brush brush)
        {
            if (this.Node == null)
            {
                // With no node, no outline is drawn and the earlier drawing is left as it was.
                return;
            }
            
            using (DrawingContext dc = RenderOpen())
            {
                this.BorderBrush = brush;
                Pen pen = null;
                if (BorderBrush != null)
                {
                    pen = new Pen(BorderBrush, 0.5);
                    var dashs = new List<double> { 10, 10 };
                    pen.DashStyle = new DashStyle(dashs, 0d);
                }

                // The node's position and size are truncated to whole units and grown by 1; a node
                // at (10.7,20.2) sized 99.6x30.9 gives rect (11,21) with size 100x31.
                Rect rect = new Rect(new Point((int)this.Node.Location.X + 1, (int)this.Node.Location.Y + 1), new Size((int)this.Node.Width + 1, (int)this.Node.Height + 1));



                // Guidelines snap the half-unit dashed border to device pixels so it renders
                // sharp; the set stays pushed until the context closes.
                dc.PushGuidelineSet(GenerateClearGuidelines(rect.Location, rect.Size));
                dc.DrawRectangle(Brushes.Transparent, pen, rect);
            }
        }

        protected GuidelineSet GenerateClearGuidelines(Point location, Size size)
        {
            // The guides sit half a unit outside each edge; for the rect above, the X guides are
            // 10.5 and 111.5 and the Y guides are 20.5 and 52.5.
            return new GuidelineSet()
            {
                GuidelinesX =
                    {
                        location.X - 0.5,
                        location.X + size.Width + 0.5
                    },
                GuidelinesY =
                    {
                        location.Y - 0.5,
                        location.Y + size.Height + 0.5
                    }
            };
        }
        #endregion
    }
}
