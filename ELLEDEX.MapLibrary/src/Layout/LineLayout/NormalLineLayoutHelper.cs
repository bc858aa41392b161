/*
 * Turns one mind-map connector into WPF path geometry: GetPathFigureForLine reads the line's
 * attached child node, packs the passed start and end points together with the line's own stored
 * points into a LineLayoutData, and hands it to one builder chosen by line type. Each builder
 * branches on the child's page layout, treating Left as a vertical-first route and Right and
 * RightAdaptive as horizontal-first ones, and returns an open single-figure list. Poly and fold
 * builders use the stored points to decide direction and alignment, and the passed points to
 * decide where the legs are drawn. The static fields act as fixed geometry settings, and nothing
 * is mutated between calls.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout.LineLayout
{
    /// <summary>
    /// 连接线布局辅助类
    /// </summary>
    public class NormalLineLayoutHelper
    {

        /// <summary>
        /// Fixed distances in device-independent units: the elbow depth of poly lines and the fold
        /// depth for normal and top-level fold lines.
        /// </summary>
        private static double PolyLineHeight = 22;
        private static double FoldLineHeight = 13;
        private static double BigFoldLineHeight = 16;

        /// <summary>
        /// RoundOffsetRatio is how many units of vertical distance count as one step when shrinking
        /// round-line offsets; _arcR is the corner radius.
        /// </summary>
        private static double RoundOffsetRatio = 80;
        private static double RoundOffsetMax = 40;
        private static double _arcR = 3;

        /// <summary>
        /// Bezier control-point fractions: xFactorH is applied along the main axis and yFactorH
        /// (slightly negative) across it.
        /// </summary>
        protected static float xFactorH = 0.6f;
        protected static float yFactorH = -0.02f;
        protected static float factor = 0.5f;
        protected static double MaxDegress = 10;


        /// <summary>
        /// Builds the connector for one child; an unsupported or None type yields an empty list
        /// rather than null.
        /// </summary>
        public static List<PathFigure> GetPathFigureForLine(MindLine mindLine, Point startPoint, Point endPoint)
        {
            // The attached node is treated as the child end; its main-node status, its layout type
            // and its parent chain drive every choice below.
            MindBaseNode childNode = mindLine.AttachedNode;
            MMLineType lineType = mindLine.LineType;
            double roundOffsetMax = RoundOffsetMax;
            // Only main-node children get a round offset, 80% of the parent's content width;
            // deeper levels get 0, which selects the short straight lead-in in the round style.
            if (childNode.IsMainNode())
            {
                // This branch assumes a main node's parent exists; a parent content width of 100
                // gives a budget of 80, which the round style then scales down by vertical
                // distance.
                Rect rect = childNode.ParentNode.ContentRect;
                roundOffsetMax = rect.Width * 0.8;
            }
            else
            {
                roundOffsetMax = 0;
            }
            // Both point pairs travel together because poly and fold builders measure how far the
            // passed start has drifted from the stored start and shorten the first leg by that
            // amount.
            LineLayoutData data = new LineLayoutData()
            {
                LineType = lineType,
                LayoutType = childNode.LayoutType,
                StartPoint = startPoint,
                EndPoint = endPoint,
                RoundOffsetMax = roundOffsetMax,
                OriginStartPoint = mindLine.StartPoint,
                OriginEndPoint = mindLine.EndPoint
            };

            // Round2 and Fold2_6 reuse the straight builder, while None, Fold2_1 to Fold2_5,
            // Fold2_7 and FoldBigRoot leave the switch and fall through to the empty list at the
            // end.
            switch (lineType)
            {
                case MMLineType.None:
                    break;
                case MMLineType.Straight:
                    return GetStraightLinePathFigureWithData(data);
                case MMLineType.Poly:
                    return GetPolyLinePathFigureWithData(data);
                case MMLineType.Curve:
                    return GetCurveLinePathFigureWithData(data);
                case MMLineType.Round:
                    return GetRoundLinePathFigureWithData(data);
                case MMLineType.Round2:
                    return GetStraightLinePathFigureWithData(data);
                case MMLineType.Fold2_1:
                    break;
                case MMLineType.Fold2_2:
                    break;
                case MMLineType.Fold2_3:
                    break;
                case MMLineType.Fold2_4:
                    break;
                case MMLineType.Fold2_5:
                    break;
                case MMLineType.Fold2_6:
                    return GetStraightLinePathFigureWithData(data);
                case MMLineType.Fold2_7:
                    break;
                case MMLineType.FoldBigRoot:
                    break;
                case MMLineType.Fold4:
                    // A Fold4 line whose parent has no parent hangs off the root, so it uses the
                    // deeper 16-unit fold and moves the start back by 20.
                    MindBaseNode levelNode = childNode.ParentNode;
                    // The null-conditional also sends a child whose own parent is null down the
                    // 16-unit branch, since lvlNode is then null as well.
                    MindBaseNode lvlNode = levelNode?.ParentNode;
                    if(lvlNode == null)
                    {
                        return GetFoldLinePathFigureWithData(data, BigFoldLineHeight, 20);
                    }
                    return GetFoldLinePathFigureWithData(data, FoldLineHeight);
            }

            return new List<PathFigure>();
        }

        /// <summary>
        /// Draws a single straight segment from start to end, whatever the layout.
        /// </summary>
        private static List<PathFigure> GetStraightLinePathFigureWithData(LineLayoutData data)
        {
            PageLayoutType pageLayoutType = data.LayoutType;
            MMLineType lineType = data.LineType;
            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            List<PathFigure> result = new List<PathFigure>();
            LineSegment lineSegment = new LineSegment(endPoint, true);
            List<LineSegment> lineSegmentCollection = new List<LineSegment>();
            lineSegmentCollection.Add(lineSegment);
            // The false flag leaves the figure open, so stroking draws only the segment with no
            // closing edge back to the start.
            PathFigure seg1 = new PathFigure(startPoint, lineSegmentCollection, false);
            result.Add(seg1);
            return result;
        }

        /// <summary>
        /// Draws one cubic Bezier from start to end whose control points are fixed fractions of the
        /// start-to-end span, so the bend scales with distance.
        /// </summary>
        private static List<PathFigure> GetCurveLinePathFigureWithData(LineLayoutData data)
        {
            PageLayoutType pageLayoutType = data.LayoutType;
            MMLineType lineType = data.LineType;
            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            double p1x = 0, p1y = 0, p2x = 0, p2y = 0;
            Point point1 = new Point(p1x, p1y);
            Point point2 = new Point(p2x, p2y);
            // Layouts other than Left, Right and RightAdaptive leave both control points at the
            // origin, bending the curve toward (0,0).
            switch (pageLayoutType)
            {
                case PageLayoutType.Left:
                    // For Left the factors are swapped so the curve bends along Y; e.g. start
                    // (0,0), end (100,200) gives control points (-2,120) and (102,80).
                    p1x = startPoint.X + (endPoint.X - startPoint.X) * yFactorH;
                    p1y = startPoint.Y + (endPoint.Y - startPoint.Y) * xFactorH;
                    p2x = endPoint.X - (endPoint.X - startPoint.X) * yFactorH;
                    p2y = endPoint.Y - (endPoint.Y - startPoint.Y) * xFactorH;
                    point1 = new Point(p1x, p1y);
                    point2 = new Point(p2x, p2y);
                    break;
                case PageLayoutType.Right:
                    // For Right, the first control point sits 60% of the way along X and slightly
                    // back in Y, and the second mirrors it from the end; start (0,0) and end
                    // (100,200) give roughly (60,-4) and (40,204), an S-shape that leaves and
                    // enters horizontally.
                    p1x = startPoint.X + (endPoint.X - startPoint.X) * xFactorH;
                    p1y = startPoint.Y + (endPoint.Y - startPoint.Y) * yFactorH;
                    p2x = endPoint.X - (endPoint.X - startPoint.X) * xFactorH;
                    p2y = endPoint.Y - (endPoint.Y - startPoint.Y) * yFactorH;
                    point1 = new Point(p1x, p1y);
                    point2 = new Point(p2x, p2y);
                    break;
                // RightAdaptive repeats the Right formulas exactly.
                case PageLayoutType.RightAdaptive:
                    p1x = startPoint.X + (endPoint.X - startPoint.X) * xFactorH;
                    p1y = startPoint.Y + (endPoint.Y - startPoint.Y) *  yFactorH;
                    p2x = endPoint.X - (endPoint.X - startPoint.X) * xFactorH;
                    p2y = endPoint.Y - (endPoint.Y - startPoint.Y) *  yFactorH;
                    point1 = new Point(p1x, p1y);
                    point2 = new Point(p2x, p2y);
                    break;
                default:
                    break;
            }
            List<PathFigure> result = new List<PathFigure>();
            // The curve passes through neither control point, only through start and end.
            BezierSegment lineSegment = new BezierSegment(point1, point2,
                endPoint, true);
            List<BezierSegment> lineSegmentCollection = new List<BezierSegment>();
            lineSegmentCollection.Add(lineSegment);

            PathFigure figure = new PathFigure(startPoint, lineSegmentCollection,
                false);
            result.Add(figure);
            return result;
        }

        /// <summary>
        /// Draws a rounded corner between parent and child as one Bezier whose first control point
        /// keeps the start's X and whose second keeps the end's Y, optionally preceded by a short
        /// straight lead-in.
        /// </summary>
        private static List<PathFigure> GetRoundLinePathFigureWithData(LineLayoutData data)
        {
            PageLayoutType pageLayoutType = data.LayoutType;
            MMLineType lineType = data.LineType;
            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            double p1x = 0, p1y = 0, p2x = 0, p2y = 0;
            Point point1 = new Point(p1x, p1y);
            Point point2 = new Point(p2x, p2y);
            // Segments are collected in drawing order; the lead-in line must come before the
            // Bezier because each segment continues from where the previous one ended.
            List<PathSegment> figures = new List<PathSegment>();
            // tp is the point the Bezier bends from; it stays at (0,0) only in the Left and
            // default branches, which never read it.
            Point tp = new Point();
            switch (pageLayoutType)
            {
                case PageLayoutType.Left:
                    // Left swaps start and end, so the figure runs from child to parent.
                    startPoint = data.EndPoint;
                    endPoint = data.StartPoint;

                    // Example: parent start (100,0) and child end (0,100) become start (0,100) and
                    // end (100,0), giving controls (0,50) and (50,0), so the curve leaves
                    // vertically and arrives horizontally at the parent.
                    p1x = startPoint.X;
                    p1y = endPoint.Y + (startPoint.Y - endPoint.Y)* factor;
                    p2x = endPoint.X - (endPoint.X - startPoint.X) * factor;
                    p2y = endPoint.Y;
                    point1 = new Point(p1x, p1y);
                    point2 = new Point(p2x, p2y);
                    break;
                case PageLayoutType.Right:
                case PageLayoutType.RightAdaptive:
                    // The vertical gap is never negative, so offsetCount below is never negative
                    // either, and the truncating cast puts every gap under 80 in step 0.
                    double offsetY = Math.Abs(startPoint.Y-endPoint.Y);
                    double offsetMax = data.RoundOffsetMax;
                    double offsetX = 0;
                    if (offsetMax > 0)
                    {
                        // The offset fraction grows with distance: 0.5 - 0.5^(n+2) capped at 0.5,
                        // so n=0 gives 0.25, n=1 gives 0.375, approaching 0.5.
                        int offsetCount =(int) (offsetY / RoundOffsetRatio);
                        double a = Math.Min(factor - Math.Pow(factor, offsetCount + 2), 0.5);
                        // Moves the start toward the child side by that fraction of offsetMax, so
                        // the curve leaves the parent already shifted.
                        if (startPoint.X > endPoint.X)
                        {
                            offsetX = -a * offsetMax;
                        }
                        else
                        {
                            offsetX = a * offsetMax;
                        }
                        // Example: a budget of 80 and a gap of 100 give a = 0.375, so the start
                        // moves 30 units toward the child, and the figure begins there with no
                        // lead-in segment.
                        startPoint = new Point(startPoint.X+offsetX, startPoint.Y);
                        tp = startPoint;
                    }
                    else
                    {
                        // Without an offset budget the line first runs 13 units straight out
                        // toward the child, then curves from that point.
                        if (startPoint.X > endPoint.X)
                        {
                            offsetX = -FoldLineHeight;
                        }
                        else
                        {
                            offsetX  = FoldLineHeight;
                        }
                        tp = new Point(startPoint.X + offsetX, startPoint.Y);
                        // The figure still begins at the unshifted start, so this segment draws
                        // the 13-unit lead-in before the curve.
                        LineSegment ls = new LineSegment(tp, true);
                        figures.Add(ls);
                    }
                    // The controls sit halfway along each axis from tp; tp (113,0) and end
                    // (213,100) give (113,50) and (163,100).
                    p1x =  tp.X;
                    p1y = tp.Y  - (tp.Y - endPoint.Y) * factor;
                    p2x = endPoint.X+(tp.X - endPoint.X) * factor;
                    p2y = endPoint.Y;
                    point1 = new Point(p1x, p1y);
                    point2 = new Point(p2x, p2y);
                    break;
                // Other layouts keep the passed points and both controls at (0,0), so the curve
                // bows toward the origin.
                default:
                    break;
            }

            BezierSegment bezier = new BezierSegment(point1, point2,
                endPoint, true);

            figures.Add(bezier);

            PathFigure figure = new PathFigure(startPoint, figures, false);

            return new List<PathFigure>() { figure };
        }

        /// <summary>
        /// Draws an elbow connector: out from the start by a fixed depth, across to the child's
        /// column or row, through an optional 3-unit corner arc, then into the end.
        /// </summary>
        private static List<PathFigure> GetPolyLinePathFigureWithData(LineLayoutData data)
        {
            PageLayoutType pageLayoutType = data.LayoutType;
            MMLineType lineType = data.LineType;
            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;
            // The stored points set the direction of each leg and whether the ends count as
            // aligned, while the passed points set where the legs are drawn.
            Point originStartPoint = data.OriginStartPoint;
            Point originEndPoint = data.OriginEndPoint;

            double p1x = 0, p1y = 0, p2x = 0, p2y = 0;
            Point point1 = new Point(p1x, p1y);
            Point point2 = new Point(p2x, p2y);
            Point bapoint = new Point();
            // Clockwise is the default sweep; a branch switches to counterclockwise only where the
            // corner turns the other way on screen.
            SweepDirection direction = SweepDirection.Clockwise;

            switch (pageLayoutType)
            {
                case PageLayoutType.Left:
                    // In Left the first leg is vertical and the second horizontal, so ox decides
                    // whether there is a corner and oy decides which side the elbow is on.
                    double ox = originEndPoint.X - originStartPoint.X;
                    double oy = originEndPoint.Y - originStartPoint.Y;
                    // Ends within the arc radius of being aligned are snapped flat, since a 3-unit
                    // arc would not fit; ox 0 then skips the corner.
                    if (ox < _arcR && ox > -_arcR)
                    {
                        originEndPoint = new Point(originStartPoint.X, originEndPoint.Y);
                        endPoint = new Point(startPoint.X, endPoint.Y);
                        ox = 0;
                    }
                    // The elbow sits 22 units from the original start, minus however far the
                    // adjusted start has already moved, e.g. a 5-unit shift leaves 17.
                    double vHeight = PolyLineHeight - Math.Abs(startPoint.Y - originStartPoint.Y);
                    // An oy of zero counts as upward, so an end level with the start puts the
                    // elbow above it; if the start has drifted more than 22 units, vHeight turns
                    // negative and the elbow lands on the other side.
                    if (oy > 0)
                    {
                        oy = vHeight;
                    }
                    else
                    {
                        oy = 0 - vHeight;
                    }
                    // point1 ends the vertical leg, and point2 runs across at the elbow's level to
                    // the child's X.
                    point1 = new Point(startPoint.X, startPoint.Y + oy);
                    point2 = new Point(endPoint.X, startPoint.Y + oy);
                    if (ox != 0)
                    {
                        if (ox > 0)
                        {
                            // The run stops 3 units short of the child's X and the arc ends 3
                            // units below the elbow level; with the start at (50,0), a 22-unit
                            // elbow and end X 100, this gives (97,22) and (100,25).
                            point2 = new Point(endPoint.X - _arcR, startPoint.Y + oy);
                            bapoint = new Point(endPoint.X, startPoint.Y + oy + _arcR);
                        }
                        else
                        {
                            // Running leftward, the same downward turn sweeps the other way on
                            // screen.
                            direction = SweepDirection.Counterclockwise;
                            point2 = new Point(endPoint.X + _arcR, startPoint.Y + oy);
                            bapoint = new Point(endPoint.X, startPoint.Y + oy + _arcR);
                        }
                    }
                    break;
                case PageLayoutType.Right:
                case PageLayoutType.RightAdaptive:
                    // In Right the legs swap: the first is horizontal and the second vertical, so
                    // oy1 decides whether there is a corner and ox1 decides which side the elbow
                    // is on.
                    double ox1 = (originEndPoint.X - originStartPoint.X);
                    double oy1 = (originEndPoint.Y - originStartPoint.Y);
                    // Rows within 3 units are flattened onto the start's Y, so the path becomes
                    // one straight horizontal line with no arc.
                    if (oy1 < _arcR && oy1 > -_arcR)
                    {
                        originEndPoint = new Point(originEndPoint.X, originStartPoint.Y);
                        endPoint = new Point(endPoint.X, startPoint.Y);
                        oy1 = 0;
                    }
                    // Example: a start drifted 4 units from the stored start leaves an 18-unit
                    // first leg; a stored X gap of zero counts as leftward.
                    double hHeight = PolyLineHeight - Math.Abs(startPoint.X - originStartPoint.X);
                    if (ox1 > 0)
                    {
                        ox1 = hHeight;
                    }
                    else
                    {
                        ox1 = 0 - hHeight;
                    }
                    point1 = new Point(startPoint.X + ox1, startPoint.Y);
                    point2 = new Point(startPoint.X + ox1, endPoint.Y);

                    // Going down, the vertical leg stops 3 units above the end row, and going up
                    // it stops 3 units below, so the arc can turn outward onto the row in the same
                    // direction as the first leg.
                    if (oy1 !=0)
                    {
                        if (oy1 > 0)
                        {
                            point2 = new Point(startPoint.X + ox1, endPoint.Y - _arcR);
                            if (ox1 > 0)
                            {
                                bapoint = new Point(startPoint.X + ox1 + _arcR, endPoint.Y);
                                direction = SweepDirection.Counterclockwise;
                            }
                            else
                            {
                                bapoint = new Point(startPoint.X + ox1 - _arcR, endPoint.Y);
                            }
                        }
                        else
                        {
                            point2 = new Point(startPoint.X + ox1, endPoint.Y + _arcR);
                            if (ox1 > 0)
                            {
                                bapoint = new Point(startPoint.X + ox1 + _arcR, endPoint.Y);
                            }
                            else
                            {
                                direction = SweepDirection.Counterclockwise;
                                bapoint = new Point(startPoint.X + ox1 - _arcR, endPoint.Y);
                            }
                        }
                    }
                    break;
                // Other layouts send both legs through (0,0) and draw no arc.
                default:
                    break;
            }

            List<PathFigure> result = new List<PathFigure>();
            List<PathSegment> figures = new List<PathSegment>();
            LineSegment lineSegment1 = new LineSegment(point1, true);
            figures.Add(lineSegment1);

            LineSegment lineSegment2 = new LineSegment(point2, true);
            figures.Add(lineSegment2);

            // A bapoint still at (0,0) means no corner was set, so no arc is added; a true corner
            // at the origin would also be skipped.
            if (bapoint.X != 0 || bapoint.Y != 0)
            {
                // The arc turns 90 degrees with radius _arcR; direction was chosen above so it
                // bends the same way as the line.
                ArcSegment arcSegment = new ArcSegment(bapoint, new Size(_arcR, _arcR), 90, false, direction, true);
                figures.Add(arcSegment);
            }

            // The last leg runs from the arc end, or from point2 when no arc was added, to the end
            // point, which may have been snapped.
            LineSegment lineSegment3 = new LineSegment(endPoint, true);
            figures.Add(lineSegment3);

            PathFigure figure = new PathFigure(startPoint, figures, false);
            result.Add(figure);
            return result;
        }

        /// <summary>
        /// Draws a three-leg step: out from the start by foldLineHeight, across to a point the same
        /// depth short of the child, then into the end; unlike poly lines, it has no arc.
        /// </summary>
        private static List<PathFigure> GetFoldLinePathFigureWithData(LineLayoutData data, double foldLineHeight, double startPointOffset = 0)
        {
            PageLayoutType pageLayoutType = data.LayoutType;
            MMLineType lineType = data.LineType;
            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;
            Point originStartPoint = data.OriginStartPoint;
            Point originEndPoint = data.OriginEndPoint;

            double p1x = 0, p1y = 0, p2x = 0, p2y = 0;
            Point point1 = new Point(p1x, p1y);
            Point point2 = new Point(p2x, p2y);
            switch (pageLayoutType)
            {
                case PageLayoutType.Left:
                    double ox = originEndPoint.X - originStartPoint.X;
                    double oy = originEndPoint.Y - originStartPoint.Y;
                    // Near-aligned columns are snapped as in poly lines, putting the end straight
                    // below or above the start so every leg shares one X.
                    if (ox < _arcR && ox > -_arcR)
                    {
                        originEndPoint = new Point(originStartPoint.X, originEndPoint.Y);
                        endPoint = new Point(startPoint.X, endPoint.Y);
                        ox = 0;
                    }
                    // Like poly lines, the fold depth is measured from the original start, and
                    // startPointOffset pushes the start back the opposite way.
                    double vHeight = foldLineHeight - Math.Abs(startPoint.Y - originStartPoint.Y);
                    if (oy > 0)
                    {
                        oy = vHeight;
                        // The shift is applied after vHeight is taken, so the first leg keeps its
                        // full depth and only its position moves back.
                        startPoint = new Point(startPoint.X, startPoint.Y - startPointOffset);
                    }
                    else
                    {
                        oy = 0 - vHeight;
                        startPoint = new Point(startPoint.X, startPoint.Y + startPointOffset);
                    }
                    point1 = new Point(startPoint.X, startPoint.Y + oy);
                    // The second point mirrors the first about the end, giving a symmetric step of
                    // depth foldLineHeight on each side.
                    point2 = new Point(endPoint.X, endPoint.Y - oy);
                    break;
                case PageLayoutType.Right:
                case PageLayoutType.RightAdaptive:
                    double ox1 = (originEndPoint.X - originStartPoint.X);
                    double oy1 = (originEndPoint.Y - originStartPoint.Y);
                    if (oy1 < _arcR && oy1 > -_arcR)
                    {
                        originEndPoint = new Point(originEndPoint.X, originStartPoint.Y);
                        endPoint = new Point(endPoint.X, startPoint.Y);
                        oy1 = 0;
                    }
                    // Example for a root-level Fold4 line going right from (100,50): hHeight is
                    // 16, the start moves to (80,50) and point1 is (96,50), four units short of
                    // the passed start, while point2 sits 16 units before the end's X on the end's
                    // row.
                    double hHeight = foldLineHeight - Math.Abs(startPoint.X - originStartPoint.X);
                    if (ox1 > 0)
                    {
                        ox1 = hHeight;
                        startPoint = new Point(startPoint.X - startPointOffset, startPoint.Y);
                    }
                    else
                    {
                        ox1 = 0 - hHeight;
                        startPoint = new Point(startPoint.X + startPointOffset, startPoint.Y);
                    }
                    point1 = new Point(startPoint.X + ox1, startPoint.Y);
                    // When the rows were snapped, the start, point1, point2 and the end all share
                    // one row, so the path is a straight horizontal line.
                    point2 = new Point(endPoint.X - ox1, endPoint.Y);
                    break;
                default:
                    break;
            }

            List<PathFigure> result = new List<PathFigure>();
            List<PathSegment> figures = new List<PathSegment>();
            LineSegment lineSegment1 = new LineSegment(point1, true);
            figures.Add(lineSegment1);
            LineSegment lineSegment2 = new LineSegment(point2, true);
            figures.Add(lineSegment2);
            LineSegment lineSegment3 = new LineSegment(endPoint, true);
            figures.Add(lineSegment3);
            // The figure starts at the shifted start, so with a startPointOffset the drawn line
            // begins behind the passed start point.
            PathFigure figure = new PathFigure(startPoint, figures, false);
            result.Add(figure);
            return result;
        }

    }
}
