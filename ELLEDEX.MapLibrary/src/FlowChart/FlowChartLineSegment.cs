/*
 * Describes one axis-aligned piece of a flow-chart line and the hit area around it. The
 * constructor classifies the segment as vertical or horizontal and stores its endpoints in
 * ascending order, while Direction keeps the way the input points ran. It also builds the tracking
 * rectangle that ContainsPoint tests. GetPointInNodeType turns Direction into the node side an end
 * attaches to, and TryToGetOffset reports the segment's position across its axis.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public class FlowChartLineSegment
    {
        public bool IsEndPoint { get; set; }
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public double Length { get; }
        /// <summary>
        /// Fixed coordinate across the segment: the X of a vertical segment or the Y of a
        /// horizontal one.
        /// </summary>
        public int Source { get; }
        /// <summary>
        /// Cross-axis shift set by callers and interpreted by TryToGetOffset.
        /// </summary>
        public int Offset { get; set; } = 0;
        public Point CenterPoint { get; }
        public Orientation Orientation { get; }
        public Vector Direction { get; }
        /// <summary>
        /// Hit-test rectangle, 2 * trackThickness wide across the segment.
        /// </summary>
        private Rect TrackingArea;

        /// <summary>
        /// Points that share neither X nor Y leave the segment horizontal, with Source and Length
        /// at 0.
        /// </summary>
        public FlowChartLineSegment(Point startPoint, Point endPoint, double trackThickness = 5)
        {
            Orientation = Orientation.Horizontal;
            if (startPoint.X == endPoint.X)
            {
                Orientation = Orientation.Vertical;
                Source = (int)startPoint.X;
                Length = Math.Abs(startPoint.Y - endPoint.Y);
            }
            else if (startPoint.Y == endPoint.Y)
            {
                Source = (int)startPoint.Y;
                Length = Math.Abs(startPoint.X - endPoint.X);
            }
            if (Orientation == Orientation.Vertical)
            {
                // Endpoints are stored top to bottom, while Direction records the input's
                // direction, so an input running upward gives (0,-1).
                if (startPoint.Y > endPoint.Y)
                {
                    StartPoint = endPoint;
                    EndPoint = startPoint;
                    Direction = new Vector(0, -1);

                }
                else
                {
                    StartPoint = startPoint;
                    EndPoint = endPoint;
                    Direction = new Vector(0, 1);
                }
                CenterPoint = new Point(StartPoint.X, (StartPoint.Y + EndPoint.Y) / 2);
                // The tracking area is trimmed by trackThickness at each end. For (10,0) to
                // (10,40) with thickness 5, the height is 30 and the area is (5,5,10,30). For a
                // length of 12, the trimmed height of 2 is not above 5, so the full length is
                // used: (5,0,10,12).
                double height = EndPoint.Y - StartPoint.Y - 2 * trackThickness;
                if (height <= trackThickness)
                {
                    height = EndPoint.Y - StartPoint.Y;
                    TrackingArea = new Rect(StartPoint.X - trackThickness, StartPoint.Y, 2 * trackThickness, height);
                }
                else
                {
                    TrackingArea = new Rect(StartPoint.X - trackThickness, StartPoint.Y + trackThickness, 2 * trackThickness ,height);
                }


            }
            else
            {
                if (startPoint.X > endPoint.X)
                {
                    StartPoint = endPoint;
                    EndPoint = startPoint;
                    Direction = new Vector(-1, 0);
                }
                else
                {
                    StartPoint = startPoint;
                    EndPoint = endPoint;
                    Direction = new Vector(1, 0);
                }
                CenterPoint = new Point((StartPoint.X + EndPoint.X) / 2, StartPoint.Y);
                double width = EndPoint.X - StartPoint.X - 2 * trackThickness;

                if (width <= trackThickness)
                {
                    width = EndPoint.X - StartPoint.X;
                    TrackingArea = new Rect(StartPoint.X, StartPoint.Y - trackThickness, width, 2 * trackThickness);
                }
                else
                {
                    TrackingArea = new Rect(StartPoint.X + trackThickness, StartPoint.Y - trackThickness, width, 2 * trackThickness);
                }
            }
        }

        /// <summary>
        /// Maps direction to a node side. A segment that starts a line while running left leaves
        /// from the node's RIGHT side, and one that ends a line while running right enters the
        /// RIGHT side. Vertical segments pair with BOTTRM and TOP in the same way. A zero Direction
        /// gives NONE.
        /// </summary>
        public PointInNodeType GetPointInNodeType(bool isStart)
        {
            if (Direction.X < 0 && isStart || Direction.X > 0 && !isStart)
            {
                return PointInNodeType.RIGHT;
            }
            if (Direction.X > 0 && isStart || Direction.X < 0 && !isStart)
            {
                return PointInNodeType.LEFT;
            }
            if (Direction.Y < 0 && isStart || Direction.Y > 0 && !isStart)
            {
                return PointInNodeType.BOTTRM;
            }
            if (Direction.Y > 0 && isStart || Direction.Y < 0 && !isStart)
            {
                return PointInNodeType.TOP;
            }
            return PointInNodeType.NONE;
        }

        /// <summary>
        /// An end segment succeeds only with a nonzero Offset. Any other segment fails on a
        /// negative Offset and reports Source instead; a zero or positive Offset succeeds as is.
        /// </summary>
        public bool TryToGetOffset(out int offset)
        {
            offset = Offset;
            if (IsEndPoint && Offset != 0)
            {
                return true;
            }
            if (!IsEndPoint)
            {
                if (offset < 0)
                {
                    offset = Source;
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rect.Contains counts points on the border as inside.
        /// </summary>
        public bool ContainsPoint(Point pt)
        {
            if (TrackingArea.Contains(pt))
            {
                return true;
            }
            return false;
        }
    }
}
