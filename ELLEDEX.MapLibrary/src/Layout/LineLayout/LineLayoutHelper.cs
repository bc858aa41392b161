/*
 * Turns one mind-map connector into WPF path figures. GetPathFigureForLine reads the line's
 * attached node and that node's parent into a LineLayoutData, picks a builder by line type, and
 * returns that builder's list of open PathFigures. Each builder is a static function of that data
 * plus the tuning constants declared here, so calls share no state and can come in any order. Most
 * builders return one figure; the MMSubNode case of _PathGeometry_linePathData returns two.
 * Unmatched line types, and the path-geometry builder for unhandled layouts, return an empty list.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Line;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout.LineLayout
{
    public class LineLayoutHelper
    {
        /// <summary>
        /// When set, _FoldPathData passes its finished segments to DumpPathSegment.
        /// </summary>
        static bool DebugLog = false;
        //polylinje参数
        static double PolyLineHeight = 22;

        /// <summary>
        /// Stub length for Fold lines below the root's direct children, and the straight stub
        /// _RoundPathData uses when the offset cap is 0.
        /// </summary>
        static double FoldLineHeight = 13;
        //大纲节点额外异常计算高度
        static double BigFoldLineHeight = 16;

        //raond算法参数
        static double RoundOffsetRatio = 80;        //距离偏移比例
        static double RoundOffsetMax = 40;          //偏移值最大值

        /// <summary>
        /// Radius of the rounded corner in Poly lines, and also the distance under which a child
        /// counts as aligned with its parent so that Poly and Fold lines snap straight.
        /// </summary>
        static double _arcR = 3;

        /// <summary>
        /// Cubic control-point fractions for _CurvePathData. Horizontal layouts apply yFactorH to X
        /// and xFactorH to Y, and vertical layouts swap them.
        /// </summary>
        protected static float xFactorH = 0.60f;
        protected static float yFactorH = -0.02f;

        /// <summary>
        /// Half-way fraction for Round control points, and also the base of the power series that
        /// sizes the Round start offset.
        /// </summary>
        protected static float factor = 0.5f;
        protected static double MaxDegress = 10;

        /// <summary>
        /// 计算一个线段弧度的偏移系数，配合HyperbolicOffset使用
        /// </summary>
        protected static double HyperbolicOffset = 0.10f;
        #region label线段座标 
        //在label.rows==0时，点为线段的中间去掉1/4
        protected static double LabelOffset = 1f / 8;
        /// <summary>
        /// Cap on a label's spread: LabelOffset is 1/8 of the child size, so a height of 40 gives
        /// 5, while 120 gives 15 and is capped to 10.
        /// </summary>
        protected static double LabelMaxOffset = 10;


        /// <summary>
        /// Casting to int truncates toward zero, so a point at (12.7, -3.4) prints as "[12,-3]".
        /// </summary>
        public static string LineSegmentToString(LineSegment seg)
        {
            Point pt = seg.Point;
            return string.Format("[{0},{1}]", (int)pt.X, (int)pt.Y);
        }

        /// <summary>
        /// Visits each segment and casts the LineSegment ones; arcs and Bezier segments are passed
        /// over.
        /// </summary>
        public static void DumpPathSegment(Point start, List<PathSegment> lineSegments, string strHeader)
        {
            for (int i = 0; i < lineSegments.Count; i++)
            {
                if (lineSegments[i] is LineSegment)
                {
                    LineSegment curSeg = (LineSegment)lineSegments[i];
                }
            }
        }

        // EX 通过线条信息和节点布局信息，生成线条的段落图形信息
        public static List<PathFigure> GetPathFigureForLine(MindLine mindLine, Point startPoint, Point endPoint)
        {
            // The parent node is read below for size and center, so the attached node must have
            // one.
            var curNode = mindLine.AttachedNode;
            var lineType = mindLine.LineType;

            //根节点布局
            double roundOffsetMax = RoundOffsetMax;
            // A main node caps the Round offset at 80% of its parent's content width, so a width
            // of 200 gives 160. Any other node gets 0, which sends _RoundPathData into its
            // straight-stub branch.
            if (curNode.IsMainNode() == true)
            {
                roundOffsetMax = curNode.ParentNode.ContentRect.Width * 0.8;
            }
            else
            {
                roundOffsetMax = 0;
            }

            // The label override below changes only the local used for dispatch, so data.LineType
            // keeps the configured type.
            LineLayoutData data = new LineLayoutData()
            {
                LineType = lineType,
                LayoutType = curNode.LayoutType,
                StartPoint = startPoint,
                EndPoint = endPoint,
                RoundOffsetMax = roundOffsetMax,
                OriginStartPoint = mindLine.StartPoint,
                OriginEndPoint = mindLine.EndPoint,
                StartSize = curNode.ParentNode.Size,
                EndSize = curNode.Size,
                StartCenterPoint = curNode.ParentNode.Center,
                EndCenterPoint = curNode.Center
            };

            // Stays empty when the switch falls to its default case.
            List<PathFigure> lines = new List<PathFigure>();

            // Label nodes are drawn as labels whatever line type is configured.
            if (curNode.NodeModel.NodeType == MMNodeType.LabelNode)
            {
                lineType = MMLineType.Label;
            }

            switch (lineType)
            {
                case MMLineType.Normal:
                    lines = _NormalPathData(data);
                    break;
                case MMLineType.Poly:
                    lines = _PolyPathData(data);
                    break;
                case MMLineType.Hyperbolic:
                    lines = _CurvePathData(data);
                    break;
                case MMLineType.Round:
                    lines = _RoundPathData(data);
                    break;
                case MMLineType.Fold:
                    // A node whose parent has no parent hangs off the root, so it gets the taller
                    // 16px stub and a 20px start shift; deeper nodes get 13px and no shift.
                    if (curNode.ParentNode?.ParentNode == null)
                        lines = _FoldPathData(data, BigFoldLineHeight, 20);
                    else
                        lines = _FoldPathData(data, FoldLineHeight);
                    break;
                // RoundEx1 and Special are drawn as plain straight lines.
                case MMLineType.RoundEx1:
                    lines = _NormalPathData(data);
                    break;
                case MMLineType.Special:
                    lines = _NormalPathData(data);
                    break;
                case MMLineType.PathGeometryLine:
                    lines = _PathGeometry_linePathData(data);
                    break;
                case MMLineType.Label:
                    lines = _LabelPathData(data);
                    break;
                default:
                    break;
            }
            return lines;
        }

        /// <summary>
        /// Draws an open wedge: from a point just past the child, to the parent point, and back to
        /// a point just before the child. With a left offset of 5, the figure starts at (ex+5, ey),
        /// runs to the parent and ends at (ex-5, ey), so the base is twice the offset wide.
        /// </summary>
        private static List<PathFigure> _LabelPathData(LineLayoutData data)
        {
            var pageLayoutType = data.LayoutType;
            var lineType = data.LineType;

            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;
            double _leftOffset = 0;
            double _topOffset = 0;

            //label是平行于上下节点的横向布局
            if (data.LayoutType == PageLayoutType.VerticalDown
                    || data.LayoutType == PageLayoutType.VerticalUp)
            {
                // Ceiling is used so that rows differing only in their fractions still count as
                // the same row; the spread then runs vertically.
                if (System.Math.Ceiling(startPoint.Y) == System.Math.Ceiling(endPoint.Y))
                {
                    startPoint = data.StartPoint;
                    endPoint = data.EndPoint;

                    _topOffset = (data.EndSize.Height * LabelOffset) > LabelMaxOffset ? LabelMaxOffset : (data.EndSize.Height * LabelOffset);
                   
                    // Jumps past the horizontal test so that its else branch cannot replace these
                    // edge points with centers.
                    goto END_LabelPathData;
                }
            }
            // In a horizontal layout, a child in the same column gets a horizontal spread between
            // the edge points.
            if ((data.LayoutType == PageLayoutType.Horizontal) && (startPoint.X == endPoint.X))
            {
                startPoint = data.StartPoint;
                endPoint = data.EndPoint;

                _leftOffset = (data.EndSize.Width * LabelOffset) > LabelMaxOffset ? LabelMaxOffset : (data.EndSize.Width * LabelOffset);
            }
            else   //label.横纵向布局
            {
                // The remaining cases work from node centers instead of edge points.
                startPoint = data.StartCenterPoint; //起点是父节点
                endPoint = data.EndCenterPoint;     //终点是子节点

                // A child whose center X lies strictly inside the parent's width sits above or
                // below it, so it spreads sideways. For a parent centered at 100 with width 80 the
                // span is 60..140: a child at 120 gets a left offset, and one at 150 a top offset.
                if ((endPoint.X < (startPoint.X + data.StartSize.Width / 2)) && (endPoint.X > (startPoint.X - data.StartSize.Width / 2)))
                {
                    _leftOffset = (data.EndSize.Width * LabelOffset) > LabelMaxOffset ? LabelMaxOffset : (data.EndSize.Width * LabelOffset);
                }
                else
                {
                    _topOffset = (data.EndSize.Height * LabelOffset) > LabelMaxOffset ? LabelMaxOffset : (data.EndSize.Height * LabelOffset);
                }
            }
            END_LabelPathData:
            List<PathFigure> lines = new List<PathFigure>();
            LineSegment xLineSeg2 = new LineSegment(startPoint, true);
            LineSegment xLineSeg3 = new LineSegment(new Point(endPoint.X - _leftOffset, endPoint.Y - _topOffset), true);

            var arcSegments = new List<LineSegment>();
            arcSegments.Add(xLineSeg2);
            arcSegments.Add(xLineSeg3);

            var xPathFigure = new PathFigure(new Point(endPoint.X + _leftOffset, endPoint.Y + _topOffset), arcSegments, false);
            
            lines.Add(xPathFigure);

            return lines;
        }

        #endregion

        /// <summary>
        /// Builds an out-and-back pair of quadratic curves, shaped like a leaf, whose width comes
        /// from 10% of the start-to-end span.
        /// </summary>
        private static List<PathFigure> _PathGeometry_linePathData(LineLayoutData data)
        {
            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            List<PathFigure> lines = new List<PathFigure>();
            double xOffset = System.Math.Abs(endPoint.X - startPoint.X) * HyperbolicOffset;
            double yOffset = System.Math.Abs(endPoint.Y - startPoint.Y) * HyperbolicOffset;

            // Only xOffset follows the direction, flipping when the child is left of the parent;
            // yOffset stays positive.
            if (startPoint.X > endPoint.X)
            {
                xOffset = -xOffset;
            }

            //子树横向布局
            if (data.LayoutType == PageLayoutType.Horizontal)
            {
                startPoint = data.StartPoint;
                endPoint = data.EndPoint;

                Point newEndPoint = new Point(endPoint.X, startPoint.Y);
                Point newStartPoint = new Point(endPoint.X, startPoint.Y + yOffset);

                var xPathFigure = new PathFigure()
                {
                    IsClosed = false,
                };
                // With start (0,0), end (100,50) and yOffset 5, the figure starts at (0,-5),
                // curves through control (100,0) to (100,50), then returns through control (100,5)
                // to (0,0).
                xPathFigure.StartPoint = new Point(startPoint.X, startPoint.Y - yOffset);
                var xSegmentNormalLine = new QuadraticBezierSegment(newEndPoint, endPoint, true);
                xPathFigure.Segments.Add(xSegmentNormalLine);
                var xQbsLine = new QuadraticBezierSegment(newStartPoint, startPoint, true);
                xPathFigure.Segments.Add(xQbsLine);

                lines.Add(xPathFigure);

            } //子树纵向布局
            else if
                    (data.LayoutType == PageLayoutType.VerticalDown
                    || data.LayoutType == PageLayoutType.VerticalUp)
            {
                startPoint = data.StartPoint;
                endPoint = data.EndPoint;

                Point newEndPoint = new Point(startPoint.X, endPoint.Y);
                // The return curve's control and end point are shifted by xOffset, which opens the
                // vertical leaf sideways.
                Point newStartPoint = new Point(startPoint.X - xOffset, endPoint.Y);

                var xPathFigure = new PathFigure()
                {
                    IsClosed = false,
                };
                xPathFigure.StartPoint = startPoint;
                var xSegmentNormalLine = new QuadraticBezierSegment(newEndPoint, endPoint, true);
                xPathFigure.Segments.Add(xSegmentNormalLine);
                var xQbsLine = new QuadraticBezierSegment(newStartPoint, new Point(startPoint.X - xOffset, startPoint.Y), true);
                xPathFigure.Segments.Add(xQbsLine);
                lines.Add(xPathFigure);
            }
            //思维导图结点连接
            else if (data.LayoutType == PageLayoutType.MMSubNode)
            {
                Point xPt1 = new Point(0, 0);
                // Both ends are moved down by half their node's height, to the vertical middle of
                // each node.
                startPoint = new Point(data.StartPoint.X, data.StartPoint.Y + data.StartSize.Height / 2.0f);
                endPoint = new Point(data.EndPoint.X, data.EndPoint.Y + data.EndSize.Height / 2.0f);

                // The underline runs away from the parent: a child at or left of the parent
                // extends one child-width further left, and otherwise one child-width further
                // right.
                if (data.StartPoint.X >= data.EndPoint.X)
                {
                    xPt1 = new Point(endPoint.X - data.EndSize.Width, endPoint.Y);
                }
                else
                {
                    xPt1 = new Point(endPoint.X + data.EndSize.Width, endPoint.Y);
                }

                Point newEndPoint = new Point(startPoint.X, endPoint.Y);
                Point newStartPoint = new Point(startPoint.X - xOffset, endPoint.Y);

                var xPathFigure = new PathFigure()
                {
                    IsClosed = false,
                };
                xPathFigure.StartPoint = startPoint;
                var xSegmentNormalLine = new QuadraticBezierSegment(newEndPoint, endPoint, true);
                xPathFigure.Segments.Add(xSegmentNormalLine);
                var xQbsLine = new QuadraticBezierSegment(newStartPoint, new Point(startPoint.X - xOffset, startPoint.Y), true);
                xPathFigure.Segments.Add(xQbsLine);
                lines.Add(xPathFigure);

                LineSegment xLineSeg2 = new LineSegment(xPt1, true);

                var xSegments = new List<LineSegment>();
                xSegments.Add(xLineSeg2);

                // A second open figure draws the straight underline from the child's attachment
                // point.
                var xPathLine = new PathFigure(endPoint, xSegments, false);
                lines.Add(xPathLine);
            }

            return lines;
        }


        /// <summary>
        /// One straight segment from start to end. The layout and line type are not used.
        /// </summary>
        private static List<PathFigure> _NormalPathData(LineLayoutData data)
        {
            var pageLayoutType = data.LayoutType;
            var lineType = data.LineType;

            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            List<PathFigure> lines = new List<PathFigure>();

            LineSegment xLineSeg2 = new LineSegment(endPoint, true);

            var arcSegments = new List<LineSegment>();
            arcSegments.Add(xLineSeg2);

            var xPathFigure1 = new PathFigure(startPoint, arcSegments, false);
            lines.Add(xPathFigure1);

            return lines;
        }

        /// <summary>
        /// Draws an elbow: a fixed-height run out from the start, a straight leg across to the
        /// child, a quarter-circle corner of radius _arcR, then a final leg into the child.
        /// </summary>
        private static List<PathFigure> _PolyPathData(LineLayoutData data)
        {
            var pageLayoutType = data.LayoutType;
            var lineType = data.LineType;

            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            Point originNodeStartPoint = data.OriginStartPoint;
            Point originNodeEndPoint = data.OriginEndPoint;

            double xPtX = 0;
            double xPtY = 0;
            double xPtX1 = 0;
            double xPtY1 = 0;
            Point xPt1 = new Point(xPtX, xPtY);
            Point xPt2 = new Point(xPtX1, xPtY1);
            Point xArcPt;
            xArcPt = default(Point);
            SweepDirection xDirection = SweepDirection.Clockwise;
            // Direction comes from the line's original endpoints, not from the drawn points.
            double originXOffset = originNodeEndPoint.X - originNodeStartPoint.X;
            double originYOffset = originNodeEndPoint.Y - originNodeStartPoint.Y;

            //子树横向布局
            if (pageLayoutType == PageLayoutType.Horizontal)
            {
                // A child within 3px of the start's X is snapped to the same column, and the
                // zeroed offset later skips the corner.
                if (System.Math.Abs(originXOffset) < _arcR)
                {
                    originNodeEndPoint = new Point(originNodeStartPoint.X, originNodeEndPoint.Y);
                    endPoint = new Point(startPoint.X, endPoint.Y);
                    originXOffset = 0;
                }

                // The 22px run is shortened by however far the drawn start already sits from the
                // original start. Example: a drawn Y of 10 against an original Y of 4 gives 22-6 =
                // 16.
                double flyPixel = PolyLineHeight - System.Math.Abs(startPoint.Y - originNodeStartPoint.Y);

                if (originYOffset > 0)
                {
                    originYOffset = flyPixel;
                }
                else
                {
                    originYOffset = -flyPixel;
                }

                xPt1 = new Point(startPoint.X, startPoint.Y + originYOffset);
                xPt2 = new Point(endPoint.X, startPoint.Y + originYOffset);

                // Aligned case: xArcPt stays default (0,0), so the path is start, xPt1, xPt2, end
                // with no corner.
                if (originXOffset == 0 )
                {
                    goto END_PolyPathData;
                }

                if (originXOffset > 0)
                {
                    // Example: start (0,10), run 16, end X 50 gives xPt2 (47,26) and a clockwise
                    // arc ending at (50,29).
                    xPt2 = new Point(endPoint.X - _arcR, startPoint.Y + originYOffset);
                    xArcPt = new Point(endPoint.X, startPoint.Y + originYOffset + _arcR);
                }
                else
                {
                    xDirection = SweepDirection.Counterclockwise;
                    xPt2 = new Point(endPoint.X + _arcR, startPoint.Y + originYOffset);
                    xArcPt = new Point(endPoint.X, startPoint.Y + originYOffset + _arcR);
                }
            } //子树纵向布局
            else if
                    (pageLayoutType == PageLayoutType.VerticalDown
                    || pageLayoutType == PageLayoutType.VerticalUp)
            {
                // Vertical layouts mirror the horizontal case: a child within 3px of the start's Y
                // is snapped into the same row, which skips the corner.
                if (System.Math.Abs(originYOffset) < _arcR)
                {
                    originNodeEndPoint = new Point(originNodeEndPoint.X, originNodeStartPoint.Y);
                    endPoint = new Point(endPoint.X, startPoint.Y);
                    originYOffset = 0;
                }

                double xFlyPixel = PolyLineHeight - System.Math.Abs(startPoint.X - originNodeStartPoint.X);

                if (originXOffset > 0)
                {
                    originXOffset = xFlyPixel;
                }
                else
                {
                    originXOffset = -xFlyPixel;
                }

                xPt1 = new Point(startPoint.X + originXOffset, startPoint.Y);
                xPt2 = new Point(startPoint.X + originXOffset, endPoint.Y);

                if (originYOffset == 0)
                {
                    goto END_PolyPathData;
                }

                // The sweep depends on both signs. Only the down-right and up-left combinations
                // turn counterclockwise.
                if (originYOffset > 0)
                {
                    xPt2 = new Point(startPoint.X + originXOffset, endPoint.Y - _arcR);

                    if (originXOffset > 0)
                    {
                        xArcPt = new Point(startPoint.X + originXOffset + _arcR, endPoint.Y);
                        xDirection = SweepDirection.Counterclockwise;
                    }
                    else
                    {
                        xArcPt = new Point(startPoint.X + originXOffset - _arcR, endPoint.Y);
                    }
                }
                else
                {
                    xPt2 = new Point(startPoint.X + originXOffset, endPoint.Y + _arcR);

                    if (originXOffset > 0)
                    {
                        xArcPt = new Point(startPoint.X + originXOffset + _arcR, endPoint.Y);
                    }
                    else
                    {
                        xDirection = SweepDirection.Counterclockwise;
                        xArcPt = new Point(startPoint.X + originXOffset - _arcR, endPoint.Y);
                    }
                }
            }
        END_PolyPathData:
            List<PathFigure> lines = new List<PathFigure>();

            var xSegments = new List<PathSegment>();
            LineSegment xLineSeg2 = new LineSegment(xPt1, true);
            xSegments.Add(xLineSeg2);

            LineSegment xLineSeg3 = new LineSegment(xPt2, true);
            xSegments.Add(xLineSeg3);

            // A default (0,0) point stands for "no corner", so an arc is added only when a corner
            // point was set.
            if (xArcPt.X != 0 || xArcPt.Y != 0)
            {
                // A quarter turn with both radii _arcR, rotation 90 and the small arc.
                ArcSegment xArc = new ArcSegment(xArcPt, new Size(_arcR, _arcR), 90, false, xDirection, true);
                xSegments.Add(xArc);
            }

            LineSegment xLineSeg = new LineSegment(endPoint, true);
            xSegments.Add(xLineSeg);

            var xPathFigure = new PathFigure(startPoint, xSegments, false);
            lines.Add(xPathFigure);

            return lines;
        }


        /// <summary>
        /// A single cubic Bezier from start to end whose control points come from the factor pair.
        /// </summary>
        private static List<PathFigure> _CurvePathData(LineLayoutData data)
        {
            var pageLayoutType = data.LayoutType;
            var lineType = data.LineType;

            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            double xPtX = 0;
            double xPtY = 0;
            double xPtX1 = 0;
            double xPtY1 = 0;
            Point xPt1 = new Point(xPtX, xPtY);
            Point xPt2 = new Point(xPtX1, xPtY1);
            switch (pageLayoutType)
            {
                case PageLayoutType.Horizontal:  // 节点在父节点之右侧
                    // Example for a horizontal layout: start (0,0), end (100,50) gives control
                    // points (-2,30) and (102,20). The small negative fraction pulls the curve
                    // slightly back behind each end.
                    xPtX = startPoint.X + (endPoint.X - startPoint.X) * yFactorH;
                    xPtY = startPoint.Y + (endPoint.Y - startPoint.Y) * xFactorH;
                    xPtX1 = endPoint.X - (endPoint.X - startPoint.X) * yFactorH;
                    xPtY1 = endPoint.Y - (endPoint.Y - startPoint.Y) * xFactorH;
                    xPt1 = new Point(xPtX, xPtY);
                    xPt2 = new Point(xPtX1, xPtY1);
                    break;

                case PageLayoutType.VerticalDown:
                    // The vertical cases are identical. Start (0,0) and end (40,100) give controls
                    // (24,-2) and (16,102).
                    xPtX = startPoint.X + (endPoint.X - startPoint.X) * xFactorH;
                    xPtY = startPoint.Y + (endPoint.Y - startPoint.Y) * yFactorH;
                    xPtX1 = endPoint.X - (endPoint.X - startPoint.X) * xFactorH;
                    xPtY1 = endPoint.Y - (endPoint.Y - startPoint.Y) * yFactorH;
                    xPt1 = new Point(xPtX, xPtY);
                    xPt2 = new Point(xPtX1, xPtY1);
                    break;
                case PageLayoutType.VerticalUp:
                    xPtX = startPoint.X + (endPoint.X - startPoint.X) * xFactorH;
                    xPtY = startPoint.Y + (endPoint.Y - startPoint.Y) * yFactorH;
                    xPtX1 = endPoint.X - (endPoint.X - startPoint.X) * xFactorH;
                    xPtY1 = endPoint.Y - (endPoint.Y - startPoint.Y) * yFactorH;
                    xPt1 = new Point(xPtX, xPtY);
                    xPt2 = new Point(xPtX1, xPtY1);
                    break;
                default:
                    break;
            }

            List<PathFigure> lines = new List<PathFigure>();

            var xSegments = new List<BezierSegment>();
            BezierSegment xNormalLine = new BezierSegment(xPt1, xPt2, endPoint, true);
            xSegments.Add(xNormalLine);

            var xPathFigure = new PathFigure(startPoint, xSegments, false);
            lines.Add(xPathFigure);

            return lines;
        }

        /// <summary>
        /// A cubic Bezier whose control points sit half-way toward the corner between the two ends,
        /// which gives a rounded elbow.
        /// </summary>
        private static List<PathFigure> _RoundPathData(LineLayoutData data)
        {
            var pageLayoutType = data.LayoutType;
            var lineType = data.LineType;

            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            double xPtX = 0;
            double xPtY = 0;
            double xPtX1 = 0;
            double xPtY1 = 0;
            Point xPt1 = new Point(xPtX, xPtY);
            Point xPt2 = new Point(xPtX1, xPtY1);

            List<PathSegment> lineSegments = new List<PathSegment>();

            //子树横向布局
            if (pageLayoutType == PageLayoutType.Horizontal)
            {
                // Horizontal lines are drawn from the child back to the parent. Example: child
                // (100,60), parent (0,0) gives controls (100,30) and (50,0).
                startPoint = data.EndPoint;
                endPoint = data.StartPoint;
                xPt2.X = startPoint.X;
                xPt2.Y = endPoint.Y + (startPoint.Y - endPoint.Y) * factor;

                xPt1.X = endPoint.X - (endPoint.X - startPoint.X) * factor;
                xPt1.Y = endPoint.Y;
            }
            else if (pageLayoutType == PageLayoutType.VerticalDown
                    || pageLayoutType == PageLayoutType.VerticalUp)
            {
                double distanceY = System.Math.Abs(startPoint.Y - endPoint.Y);
                double roundOffsetMax = data.RoundOffsetMax;
                double _offset = 0;
                if (roundOffsetMax> 0)
                {
                    // The cast truncates, so each 80px of vertical distance raises p by one. Then
                    // factorX = 0.5 - 0.5^(p+2), which grows toward 0.5: a distance of 0..79 gives
                    // 0.25, and 100 gives 0.375.
                    int p = (int)(distanceY / RoundOffsetRatio);
                    double factorX = System.Math.Min(factor - System.Math.Pow(factor, p + 2), 0.5f);

                    if (startPoint.X > endPoint.X)
                    {
                        // The shift goes toward the child's side. With a cap of 160 and factorX
                        // 0.375, the start moves 60px.
                        _offset = (-factorX) * roundOffsetMax;
                    }
                    else
                    {
                        _offset = (factorX * roundOffsetMax);
                    }

                    startPoint = new Point(startPoint.X + _offset, startPoint.Y);
                    xPt1 = startPoint;
                }
                else
                {
                    // Nodes with no cap get a fixed 13px straight stub toward the child, and the
                    // curve starts from its end.
                    if (startPoint.X > endPoint.X)
                    {
                        _offset = -FoldLineHeight;
                    }
                    else
                    {
                        _offset = FoldLineHeight;
                    }
                    xPt1 = new Point(startPoint.X + _offset, startPoint.Y);

                    LineSegment xLineSeg1 = new LineSegment(xPt1, true);
                    lineSegments.Add(xLineSeg1);
                }
                // First control: straight above or below the curve's start, half-way to the
                // child's Y.
                xPt2.X = xPt1.X;
                xPt2.Y = xPt1.Y - (xPt1.Y - endPoint.Y) * factor;

                // Second control: level with the child, half-way from the child back toward the
                // curve's start in X.
                xPt1.X = endPoint.X + (xPt1.X - endPoint.X) * factor;
                xPt1.Y = endPoint.Y;
            }

            var xBezierSeg = new BezierSegment(xPt2, xPt1, endPoint, true);
            lineSegments.Add(xBezierSeg);

            // The figure starts at the shifted start (main nodes) or the unshifted one (others),
            // so the stub segment comes first when it is present.
            var xPathFigure = new PathFigure(startPoint, lineSegments, false);

            return new List<PathFigure>
            {
                xPathFigure
            };
        }

        /// <summary>
        /// Draws three straight segments: a stub out from the start, a slanted leg to a point the
        /// same stub length short of the child, then into the child. startPointOffset pushes the
        /// start back against the stub direction.
        /// </summary>
        private static List<PathFigure> _FoldPathData(LineLayoutData data, double foldLineHeight, double startPointOffset = 0)
        {
            var pageLayoutType = data.LayoutType;
            var lineType = data.LineType;

            Point startPoint = data.StartPoint;
            Point endPoint = data.EndPoint;

            Point originNodeStartPoint = data.OriginStartPoint;
            Point originNodeEndPoint = data.OriginEndPoint;

            double xPtX = 0;
            double xPtY = 0;
            double xPtX1 = 0;
            double xPtY1 = 0;
            Point xPt1 = new Point(xPtX, xPtY);
            Point xPt2 = new Point(xPtX1, xPtY1);
            double originXOffset = originNodeEndPoint.X - originNodeStartPoint.X;
            double originYOffset = originNodeEndPoint.Y - originNodeStartPoint.Y;

            //子树横向布局
            if (pageLayoutType == PageLayoutType.Horizontal)
            {
                // Same 3px alignment snap as in Poly lines: the child is put into the parent's
                // column.
                if (System.Math.Abs(originXOffset) < _arcR)
                {
                    originNodeEndPoint = new Point(originNodeStartPoint.X, originNodeEndPoint.Y);
                    endPoint = new Point(startPoint.X, endPoint.Y);
                    originXOffset = 0;
                }
                // The run is taken before the start is shifted, so startPointOffset lengthens the
                // first leg instead of being absorbed. Example: height 16 and offset 20 on start
                // (0,10) going down give start (0,-10) and xPt1 (0,6).
                double flyPixel = foldLineHeight - System.Math.Abs(startPoint.Y - originNodeStartPoint.Y);

                if (originYOffset > 0)
                {
                    originYOffset = flyPixel;
                    startPoint = new Point(startPoint.X, startPoint.Y - startPointOffset);
                }
                else
                {
                    originYOffset = -flyPixel;
                    startPoint = new Point(startPoint.X, startPoint.Y + startPointOffset);
                }

                xPt1 = new Point(startPoint.X, startPoint.Y + originYOffset);
                // The second bend mirrors the first: it sits the same run short of the child, for
                // example (60,64) for a child at (60,80).
                xPt2 = new Point(endPoint.X, endPoint.Y - originYOffset);
            } //子树纵向布局
            else if (pageLayoutType == PageLayoutType.VerticalDown || pageLayoutType == PageLayoutType.VerticalUp)
            {
                // Vertical layouts repeat the fold on the other axis, snapping a child within 3px
                // into the start's row.
                if (System.Math.Abs(originYOffset) < _arcR)
                {
                    originNodeEndPoint = new Point(originNodeEndPoint.X, originNodeStartPoint.Y);
                    endPoint = new Point(endPoint.X, startPoint.Y);
                    originYOffset = 0;
                }

                double xFlyPixel = foldLineHeight - System.Math.Abs(startPoint.X - originNodeStartPoint.X);

                if (originXOffset > 0)
                {
                    originXOffset = xFlyPixel;
                    startPoint = new Point(startPoint.X - startPointOffset, startPoint.Y);
                }
                else
                {
                    originXOffset = -xFlyPixel;
                    startPoint = new Point(startPoint.X + startPointOffset, startPoint.Y);
                }

                xPt1 = new Point(startPoint.X + originXOffset, startPoint.Y);
                xPt2 = new Point(endPoint.X - originXOffset, endPoint.Y);
            }

            List<PathFigure> lines = new List<PathFigure>();

            var xSegments = new List<PathSegment>();
            LineSegment xNormalLine = new LineSegment(xPt1, true);
            xSegments.Add(xNormalLine);

            LineSegment xNormalLine1 = new LineSegment(xPt2, true);
            xSegments.Add(xNormalLine1);

            LineSegment xNormalLine2 = new LineSegment(endPoint, true);
            xSegments.Add(xNormalLine2);

            var xPathFigure = new PathFigure(startPoint, xSegments, false);
            lines.Add(xPathFigure);

            if (DebugLog)
            {
                DumpPathSegment(startPoint, xSegments, "\t");
            }

            return lines;
        }
    }
}
