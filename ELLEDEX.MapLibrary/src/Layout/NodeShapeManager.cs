/*
 * Works out where a connector line between mind-map nodes meets a node's border and draws the
 * arrowheads at line ends on a WPF DrawingContext. GetCenterEndPoint aims from an outside point at
 * the centre of a node's content rectangle. It then hands that line to the rectangle, ellipse,
 * circle or rounded-rectangle intersection routine chosen by the node's BorderType. DrawLineCap
 * picks the parent or child node as the cap's owner and, by line type, draws one of three things
 * or nothing: an arrow along the real line, an axis-aligned arrow aimed by GetAngleofPoly, or an
 * arrow clipped to the border. Both arrow overloads take the end point by ref and leave it at the
 * arrowhead's base.
 */
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Constant.Enums;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// 节点形状管理器（线的样式）
    /// </summary>
    public class NodeShapeManager
    {
        protected const double _ArrowAngle = 45d;

        /// <summary>
        /// Uses the centre of the node's ContentRect as the line's end and the node's BorderType as
        /// the shape; e.g. a Rectangle node at (0,0,100,50) seen from (250,75) yields (100,37.5).
        /// </summary>
        public static Point GetCenterEndPoint(MindBaseNode node, Point outterPoint)
        {
            Rect rect = node.ContentRect;

            var borderType = node.NodeModel.BorderType;

            Point center = MathUtils.Center(rect);

            return GetCenterEndPoint(outterPoint, center, rect, borderType);

        }

        /// <summary>
        /// 指定一个矩形边框，获取从一个外部点到这个矩形中心的线终点
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        protected static Point GetCenterEndPoint(Point startPoint, Point endPoint, Rect rect, MMBorderType borderType)
        {
            // startPoint is the outside point and endPoint the shape's centre; the ellipse routine
            // measures from endPoint, while the circle and rounded-rectangle routines also read
            // rect's own centre.
            Point cp = endPoint;

            // Identical points give no direction, so the point is returned as is and no helper
            // sees a zero-length line.
            if (startPoint == endPoint)
            {
                return cp;
            }

            // An endPoint within 1 unit of any edge line is taken as already on the border and
            // returned unchanged; only one coordinate has to match.
            if (Math.Abs(endPoint.X - rect.Left) < 1d
                || Math.Abs(endPoint.X - rect.Right) < 1d
                || Math.Abs(endPoint.Y - rect.Top) < 1d
                || Math.Abs(endPoint.Y - rect.Bottom) < 1d)
            {
                return cp;
            }

            switch (borderType)
            {
                case MMBorderType.Rectangle:
                    {
                        cp = GetRectCrossPoint(startPoint, endPoint, rect);
                        break;
                    }

                case MMBorderType.Ellipse:
                    {
                        cp = GetOvalCrossPoint(startPoint, endPoint, rect);
                        break;
                    }

                case MMBorderType.Circle:
                    {
                        cp = GetCircleCrossPoint(startPoint, endPoint, rect);
                        break;
                    }

                // Fold borders are intersected as circles.
                case MMBorderType.Fold:
                    {
                        cp = GetCircleCrossPoint(startPoint, endPoint, rect);
                        break;
                    }

                case MMBorderType.CircleRect:
                    {
                        // Half the height is used as the corner radius, so the ends are fully
                        // rounded; a rect no wider than its height gets endPoint back unchanged.
                        cp = GetCircleRectCrossPoint(startPoint, endPoint, rect, rect.Height / 2);
                        break;
                    }

                // Border types not listed fall back to the rectangle edge.
                default:
                    {
                        cp = GetRectCrossPoint(startPoint, endPoint, rect);
                        break;
                    }
            }
            return cp;
        }

        /// <summary>
        /// 获取 起点到终点的线 和 矩形边框的交点
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        protected static Point GetRectCrossPoint(Point startPoint, Point endPoint, Rect rect)
        {
            Point cp = endPoint;
            // Bounding box of the segment, used to tell which horizontal and vertical edge lines
            // the segment spans.
            double maxY = Math.Max(startPoint.Y, endPoint.Y);
            double minY = Math.Min(startPoint.Y, endPoint.Y);

            double maxX = Math.Max(startPoint.X, endPoint.X);
            double minX = Math.Min(startPoint.X, endPoint.X);

            double saX = 0d;
            double saY = 0d;

            //计算线的x 和 矩形边界的交点
            if ((rect.Top - maxY) * (rect.Top - minY) <= 0d)
            {
                //rect.Top < maxY  && rect.Top > minY
                saY = rect.Top;
            }
            else
            {
                // If the segment does not span Top, Bottom is used; Left/Right below is chosen the
                // same way, so a segment spanning neither still gets Bottom and Right.
                saY = rect.Bottom;
            }
            //计算线和矩形边界的交点 y 和 矩形边界的交点
            if ((rect.Left - maxX) * (rect.Left - minX) <= 0d)
            {
                saX = rect.Left;
            }
            else
            {
                saX = rect.Right;
            }

            //特殊处理 起点和终点的 垂直水平线
            //如果是垂直的线
            if (startPoint.X == endPoint.X)
            {
                // Vertical line: it crosses the chosen horizontal edge at its own X; handled here
                // because the slope below would divide by zero.
                cp.X = startPoint.X;
                cp.Y = saY;
                return cp;
            }

            //如果是水平的线
            if (startPoint.Y == endPoint.Y)
            {
                // Horizontal line: it crosses the chosen vertical edge at its own Y; k would be 0
                // and (saY - b) / k would divide by zero.
                cp.Y = startPoint.Y;
                cp.X = saX;
                return cp;
            }

            //y= kx + b k = (y1-y2)/(x1-x2) = (y-y2)/(x-x2);
            double k = (startPoint.Y - endPoint.Y) / (startPoint.X - endPoint.X);
            // y = kx + b through both points; here the points differ in both X and Y.
            double b = endPoint.Y - k * endPoint.X;
            bool xFokus = false;
            bool yFokus = false;
            Point fokusP1 = new Point();
            Point fokusP2 = new Point();

            // fokusP1 is where the line meets the vertical edge x = saX, fokusP2 where it meets
            // the horizontal edge y = saY; each counts only if it falls within that side's span.
            fokusP1.X = saX;
            fokusP1.Y = k * saX + b;

            fokusP2.Y = saY;
            fokusP2.X = (saY - b) / k;

            if (fokusP1.Y >= rect.Top && fokusP1.Y <= rect.Bottom)
            {
                //P1 && Y 交点 大于0 小于矩形高度 有效
                xFokus = true;
            }
            if (fokusP2.X >= rect.Left && fokusP2.X <= rect.Right)
            {
                //P2 && X 交点 大于0 小于矩形宽度 有效
                yFokus = true;
            }
            // Both valid means the line passes a corner region; wide rectangles take the
            // horizontal-edge point, others the vertical-edge point.
            if (xFokus && yFokus)
            {
                if (rect.Width > rect.Height)
                {
                    cp = fokusP2;
                }
                else
                {
                    cp = fokusP1;
                }
            }
            else if (xFokus)
            {
                // Example: rect (0,0,100,50), end (50,25), start (250,75): k = 0.25, b = 12.5, saX
                // = 100, saY = 50; fokusP1 = (100,37.5) lies within 0..50, fokusP2 = (150,50) lies
                // past Right, so (100,37.5) is returned.
                cp = fokusP1;
            }
            else
            {
                // With neither point valid, fokusP2 is returned without a range check.
                cp = fokusP2;
            }
            return cp;
        }

        //求椭圆矩形边界交点
        protected static Point GetOvalCrossPoint(Point startPoint, Point endPoint, Rect rect)
        {
            Point cp = endPoint;
            double endX = endPoint.X;
            double endY = endPoint.Y;

            // Semi-axes of the ellipse inscribed in rect; the ellipse is centred on endPoint.
            double A = rect.Width / 2;
            double B = rect.Height / 2;

            //垂直水平特殊情况
            //垂直
            if (startPoint.X == endX)
            {
                // Vertical line: the top or bottom vertex facing startPoint; Y grows downward, so
                // a start below the centre gives endY + B.
                cp.X = endX;
                if (startPoint.Y > endY)
                {
                    cp.Y = endY + B;
                }
                else
                {
                    cp.Y = endY - B;
                }
                return cp;
            }

            //水平
            if (startPoint.Y == endY)
            {
                // Horizontal line: the left or right vertex facing startPoint.
                cp.Y = endY;
                if (startPoint.X > endX)
                {
                    cp.X = endX + A;
                }
                else
                {
                    cp.X = endX - A;
                }
                return cp;
            }

            //一般情况
            //求斜率
            double k = (startPoint.Y - endY) / (startPoint.X - endX);
            // A point (A cos t, B sin t) lies on the line of slope k through the centre when tan t
            // = k·A/B; t and t + π give its two crossings.
            double angle = Math.Atan(k * A / B);
            double x1 = A * Math.Cos(angle);
            double y1 = B * Math.Sin(angle);
            double x2 = A * Math.Cos(angle + Math.PI);
            double y2 = B * Math.Sin(angle + Math.PI);

            x1 = endX + x1;
            y1 = endY + y1;

            x2 = endX + x2;
            y2 = endY + y2;

            // Keeps the candidate whose X lies strictly between start and centre, the crossing
            // facing startPoint; e.g. A = 50, B = 25, centre (50,25), start (250,75): k = 0.25, t
            // = atan(0.5), candidates (94.72,36.18) and (5.28,13.82), and the first is returned.
            if ((x1 - startPoint.X) * (x1 - endX) < 0)
            {
                cp.X = x1;
                cp.Y = y1;
            }
            else
            {
                cp.X = x2;
                cp.Y = y2;
            }
            return cp;
        }

        //求圆形矩形边界交点
        protected static Point GetCircleCrossPoint(Point startPoint, Point endPoint, Rect rect)
        {
            Point cp = endPoint;
            double endX = endPoint.X;
            double endY = endPoint.Y;


            // Radius comes from the width only; a rect taller than wide is still treated as a
            // circle of half its width.
            double R = rect.Width / 2;

            Point center = MathUtils.Center(rect);

            //垂直水平 特殊情况
            //垂直
            if (startPoint.X == endX)
            {
                // The vertical and horizontal cases offset R from endPoint, while the general case
                // below offsets from rect's centre; the two agree when endPoint is that centre.
                cp.X = endX;
                if (startPoint.Y > endY)
                {
                    cp.Y = endY + R;
                }
                else
                {
                    cp.Y = endY - R;
                }
                return cp;
            }

            //水平
            if (startPoint.Y == endY)
            {
                cp.Y = endY;
                if (startPoint.X > endX)
                {
                    cp.X = endX + R;
                }
                else
                {
                    cp.X = endX - R;
                }
                return cp;
            }

            // atan only covers -π/2..π/2, so the opposite crossing at angle + π is computed as
            // well and the one facing startPoint is kept, as in the ellipse case.
            double angle = Math.Atan((startPoint.Y - endY) / (startPoint.X - endX));
            double x1 = R * Math.Cos(angle);
            double y1 = R * Math.Sin(angle);
            double x2 = R * Math.Cos(angle + Math.PI);
            double y2 = R * Math.Sin(angle + Math.PI);

            x1 = center.X + x1;
            y1 = center.Y + y1;

            x2 = center.X + x2;
            y2 = center.Y + y2;

            if ((x1 - startPoint.X) * (x1 - endX) < 0)
            {
                cp.X = x1;
                cp.Y = y1;
            }
            else
            {
                cp.X = x2;
                cp.Y = y2;
            }
            return cp;
        }
        //求圆角矩形边界交点
        //情况1  假设圆角矩形的矩形宽度一定小于圆角矩形的弧形组成的半圆直径和 2*R,则这种情况退化为圆形，计算方式可以转为第二种
        //情况2  假设圆角矩形的矩形宽度一定大于等于 2*R,则这是正常条件下的圆角矩形，这种情况还可以分为两种子情况
        //          2.1 情况1 线的终点在矩形的四条边，终点在圆弧部分
        //          2.2 情况1 线的终点在圆弧上，终点不在矩形四条边上，计算方式可以转为 圆型部分
        protected static Point GetCircleRectCrossPoint(Point startPoint, Point endPoint, Rect rect, double radias)
        {
            // A rect no wider than two radii has no straight section, and endPoint comes back
            // unchanged.
            if (rect.Width <= 2 * radias)
            {
                return endPoint;
            }
            Point cp = endPoint;
            Point center = MathUtils.Center(rect);
            double endX = endPoint.X;
            // rectChildWidth is the straight stretch between the two end arcs; tanValue is the
            // slope from the centre to that stretch's corners, e.g. 200×50 with radius 25 gives
            // 150 and 50/150 ≈ 0.333.
            double rectChildWidth = rect.Width - 2 * radias;
            double tanValue = (rect.Height / rectChildWidth);//矩形区域的斜率tan值
            double k = (startPoint.Y - endPoint.Y) / (startPoint.X - endPoint.X);//线的斜率
            double halfRectChildWidth = (rectChildWidth / 2);
            double minX = rect.Left + radias;
            bool leftDirection = false;//线是否指向矩形左边
            // minX is the left arc's centre X; the line heads left when that X lies strictly
            // between endX and the start.
            if ((minX - endX) * (minX - startPoint.X) < 0)
            {
                leftDirection = true;
            }

            // Lines at least as steep as the corner slope leave through the flat top or bottom, so
            // the rectangle routine is used; a vertical line's infinite k also lands here.
            if (Math.Abs(k) >= tanValue)
            {
                cp = GetRectCrossPoint(startPoint, endPoint, rect);
                return cp;
            }
            // Law of sines in the triangle of shape centre, arc centre (half the straight width
            // away) and crossing: beta is the angle at the crossing, angle the angle at the arc
            // centre.
            double radianTanValue = Math.Abs(Math.Atan(k));//获取斜率的弧度数
            double beta = Math.Asin(Math.Sin(radianTanValue) * halfRectChildWidth / radias);//计算弧度变化
            double angle = Math.PI - beta - radianTanValue;
            Point center1 = new Point(center.X - halfRectChildWidth, center.Y);
            Point center2 = new Point(center.X + halfRectChildWidth, center.Y);

            // The four branches turn angle into the quadrant matching the slope sign and the
            // chosen arc, with Y downward; e.g. rect (0,0,200,50), radius 25, start (400,75): k ≈
            // 0.167, beta ≈ 0.516, angle ≈ 2.461, right arc centre (175,25), crossing ≈
            // (194.4,40.7), which lies on the line.
            if (k < 0)
            {
                if (leftDirection)
                {
                    cp.X = center1.X + radias * Math.Cos(angle);
                    cp.Y = center1.Y + radias * Math.Sin(angle);
                }
                else
                {
                    cp.X = center2.X + radias * Math.Cos(angle - Math.PI);
                    cp.Y = center2.Y + radias * Math.Sin(angle - Math.PI);
                }
            }
            else if (k >= 0)
            {
                if (leftDirection)
                {
                    cp.X = center1.X + radias * Math.Cos(2 * Math.PI - angle);
                    cp.Y = center1.Y + radias * Math.Sin(2 * Math.PI - angle);
                }
                else
                {
                    cp.X = center2.X + radias * Math.Cos(Math.PI - angle);
                    cp.Y = center2.Y + radias * Math.Sin(Math.PI - angle);
                }
            }
            return cp;
        }

        /// <summary>
        /// 不考虑 是平着画：0，画等。
        /// 依照角度画
        /// </summary>
        /// <param name="thickness"></param>
        /// <param name="endPoint"></param>
        /// <param name="lineColor"></param>
        /// <param name="drawer"></param>
        /// <param name="scale"></param>

        public static void DrawSolidLineArrow(double thickness, ref Point endPoint, int angleofLine,
            Brush lineColor, DrawingContext drawer, int scale = 1)
        {
            var lineP = new Pen(lineColor, thickness);
            if (scale <= 0)
            {
                scale = 1;
            }

            // Direction comes from a made-up start point 100 units from endPoint; the overload
            // called below sizes the arrow itself, so only the direction matters.
            float arrowLength = 100;

            double angle = (angleofLine / 180d * Math.PI);


            //如果角度是90的整数倍
            Point startPoint = new Point();
            // Axis-aligned angles: 0 and multiples of 360 put the start to the left, other
            // multiples of 180 to the right, 90 above and 270 below; with Y downward, 90 points
            // the arrow down and 270 up.
            if (angleofLine % 90 == 0)
            {
                if (angleofLine % 180 == 0)
                {
                    startPoint.Y = endPoint.Y;


                    if (angleofLine % 360 == 0)
                    {
                        startPoint.X = endPoint.X - arrowLength;
                    }
                    else
                    {
                        startPoint.X = endPoint.X + arrowLength;
                    }
                }
                else
                {
                    startPoint.X = endPoint.X;

                    if ((angleofLine - 90) % 360 == 0)
                    {
                        startPoint.Y = endPoint.Y - arrowLength;
                    }
                    else
                    {
                        startPoint.Y = endPoint.Y + arrowLength;
                    }
                }
            }
            else
            {
                //不是90的整数倍,计算反正切值
                var count = Math.Tan(angle);
                // Other angles always put the start to the left, so the arrow points rightward; 45
                // gives start (end.X - 100, end.Y - 100), and 225 gives the same point.
                startPoint.X = endPoint.X - arrowLength;
                startPoint.Y = endPoint.Y - arrowLength * count;
            }

            // endPoint is passed on by ref, so the caller receives the arrow-base point.
            DrawSolidLineArrow(thickness, startPoint, ref endPoint, lineColor, drawer, 1);

        }
        /// <summary>
        /// 画实线的箭头线
        /// </summary>
        /// <param name="thickness"></param>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="lineColor"></param>
        /// <param name="drawer"></param>
        /// <param name="scale"></param>
        public static void DrawSolidLineArrow(double thickness, Point startPoint, ref Point endPoint,
            Brush lineColor, DrawingContext drawer, int scale = 1)
        {
            // arrowLength is the width of the arrowhead's base.
            float arrowLength = 5;

            //计算角度
            double angle = Math.Atan(Math.Abs((startPoint.Y - endPoint.Y) / (startPoint.X - endPoint.X)));

            //修正终点：终点这个变量会用于 绘制箭头
            if (startPoint.X < endPoint.X)
            {
                // The tip is pulled back toward the start by the pen thickness along the line; a
                // vertical line's infinite slope gives angle π/2, so only Y moves.
                endPoint.X = endPoint.X - thickness * Math.Cos(angle);
            }
            else if (startPoint.X > endPoint.X)
            {
                endPoint.X = endPoint.X + thickness * Math.Cos(angle);
            }

            if (startPoint.Y < endPoint.Y)
            {
                endPoint.Y = endPoint.Y - thickness * Math.Sin(angle);
            }
            else if (startPoint.Y > endPoint.Y)
            {
                endPoint.Y = endPoint.Y + thickness * Math.Sin(angle);
            }

            Pen p = new Pen(lineColor, thickness);
            if (scale <= 0)
            {
                scale = 1;
            }
            // A 45° tip over a 5-unit base puts the base centre 2.5 / tan(22.5°) ≈ 6.04 units
            // behind the tip.
            double tipAngle = Math.PI / 4;
            double arrowSideLength = arrowLength / 2 / Math.Tan(tipAngle / 2);
            // v2 is the unit direction from start to end; middlePoint is the base centre, and
            // point and point3 lie 2.5 units either side of it along the perpendicular v1.
            Vector v2 = new Vector(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y);
            v2.Normalize();
            Vector tv2 = arrowSideLength * (-v2);
            Point middlePoint = new Point(endPoint.X + tv2.X, endPoint.Y + tv2.Y);

            Vector v1 = new Vector(-v2.Y, v2.X);
            v1.Normalize();
            Vector tv1 = (arrowLength / 2) * v1;
            Point point = new Point(middlePoint.X - tv1.X, middlePoint.Y - tv1.Y);

            Vector v3 = (arrowLength / 2) * (-v1);
            Point point3 = new Point(middlePoint.X - v3.X, middlePoint.Y - v3.Y);
            endPoint = new Point(endPoint.X, endPoint.Y);
            // With no DrawingContext nothing is drawn, but endPoint is still moved to the base
            // centre.
            if (drawer != null)
            {
                PathGeometry pathGeometry = new PathGeometry();

                PathFigure pathFigure = new PathFigure();
                // A closed triangle from the tip through point and point3, filled with lineColor
                // and outlined with the pen.
                pathFigure.StartPoint = endPoint;
                pathFigure.IsClosed = true;
                PolyLineSegment pathSegment = new PolyLineSegment(new[] { point, point3 }, true);
                pathFigure.Segments.Add(pathSegment);

                pathGeometry.Figures.Add(pathFigure);

                drawer.DrawGeometry(lineColor, p, pathGeometry);
            }

            // endPoint returns as the base centre, so a line drawn to it afterwards stops at the
            // arrowhead's base instead of under its tip.
            endPoint = middlePoint;
        }

        /// <summary>
        /// Within 5 units of the centre's X the end counts as vertical: 90 (down) when nearer the
        /// top edge, 270 (up) when nearer the bottom. Otherwise, within 5 of the centre's Y: 0
        /// (right) when nearer the left edge, 180 otherwise. Any other position gives 0, and the
        /// vertical test wins when both hold.
        /// </summary>
        protected static int GetAngleofPoly(Rect rect, Point endPoint)
        {
            int angleofLine = 0;
            Point center = MathUtils.Center(rect);
            if (Math.Abs(endPoint.X - center.X) < 5)
            {
                //垂直
                var diffToTop = Math.Abs(endPoint.Y - rect.Bottom);
                var diffToBottom = Math.Abs(endPoint.Y - rect.Top);
                if (diffToTop < diffToBottom)
                {
                    angleofLine = 270;
                }
                else
                {
                    angleofLine = 90;
                }

            }
            else if (Math.Abs(endPoint.Y - center.Y) < 5)
            {
                //水平
                var l = Math.Abs(endPoint.X - rect.Left);
                var r = Math.Abs(endPoint.X - rect.Right);
                if (l < r)
                {
                    angleofLine = 0;
                }
                else
                {
                    angleofLine = 180;
                }

            }
            return angleofLine;
        }

        /// <summary>
        /// The cap belongs to node when isFatherCap, else to childnode; endPoint is updated in
        /// place wherever an arrow is drawn, and childnode is returned in every case.
        /// </summary>
        public static MindBaseNode DrawLineCap(double thickness, MindBaseNode node, MindBaseNode childnode,
            Brush lineColor, DrawingContext drawer,
            MMLineType lineType, Point startPoint, ref Point endPoint, bool isFatherCap = false)
        {
            MindBaseNode capnode = null;

            if (isFatherCap)
            {
                capnode = node;
            }
            else
            {
                capnode = childnode;
            }
            int angleofLine = 0;

            switch (lineType)
            {
                case MMLineType.ArrowLine:
                    // Arrow along the real direction from startPoint.
                    DrawSolidLineArrow(thickness, startPoint, ref endPoint, lineColor, drawer);
                    break;
                case MMLineType.DirectLineNoArrow:
                    // These types draw an axis-aligned arrow aimed by the cap node's rect; with no
                    // cap node the angle stays 0, a rightward arrow.
                    if (capnode != null)
                    {
                        angleofLine = GetAngleofPoly(capnode.ContentRect, endPoint);
                    }
                    DrawSolidLineArrow(thickness, ref endPoint, angleofLine, lineColor, drawer);
                    break;
                case MMLineType.DirectLine:
                case MMLineType.DependParent:
                    if (capnode != null)
                    {
                        angleofLine = GetAngleofPoly(capnode.ContentRect, endPoint);
                    }
                    DrawSolidLineArrow(thickness, ref endPoint, angleofLine, lineColor, drawer);
                    break;
                // No arrow for a root cap node, nor for a bracket node at the parent end;
                // otherwise drawn as in the cases above.
                case MMLineType.DependParentNoCap:
                    {
                        // A missing capnode is drawn the same way as in the other branches.
                        if (capnode == null || !capnode.IsRootNode())
                        {
                            if (!isFatherCap || capnode == null || !capnode.IsBracketNode())
                            {
                                if (capnode != null)
                                {
                                    angleofLine = GetAngleofPoly(capnode.ContentRect, endPoint);
                                }
                                DrawSolidLineArrow(thickness, ref endPoint, angleofLine, lineColor, drawer);
                            }
                        }
                        break;
                    }
                case MMLineType.AncestorsNoCap:
                    {
                        // Only the child end gets an arrow; the parent end is left bare.
                        if (!isFatherCap)
                        {
                            if (capnode != null)
                            {
                                angleofLine = GetAngleofPoly(capnode.ContentRect, endPoint);
                            }
                            DrawSolidLineArrow(thickness, ref endPoint, angleofLine, lineColor, drawer);
                        }
                        break;
                    }
                case MMLineType.Boundary:
                    {
                        if (capnode != null)
                        {
                            var borderType = capnode.NodeModel.BorderType;
                            // endPoint is first clipped to the cap node's border, so the arrow tip
                            // sits on that border.
                            endPoint = GetCenterEndPoint(startPoint, endPoint, capnode.ContentRect, borderType);
                        }
                        DrawSolidLineArrow(thickness, startPoint, ref endPoint, lineColor, drawer);
                        break;
                    }
                // These types draw no cap and leave endPoint unchanged.
                case MMLineType.BoundaryNoArrow:
                    break;
                case MMLineType.BracketChildLine:
                    break;
                case MMLineType.BracketLine:
                    break;
            }
            return childnode;
        }
        /// <summary>
        /// startPoint is not used; the arrow is always axis-aligned from the given angle, and
        /// endPoint is moved to its base.
        /// </summary>
        public static void DrawFlowChartLineCap(double thickness, Brush lineColor, DrawingContext drawer,
            Point startPoint, ref Point endPoint, int angle)
        {
            DrawSolidLineArrow(thickness, ref endPoint, angle, lineColor, drawer);
        }
    }
}
