using ELLEDEX.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELLEDEX.MapLibrary.Line
{
    /// <summary>
    /// Routes a flow chart connector as right-angled segments: a short stub out of each side, then the
    /// shortest of the one- and two-bend joins that keeps clear of both nodes. Constraint holds one
    /// value per segment (inner segments: the fixed X or Y they were dragged to); a constraint that
    /// does not fit the route is dropped.
    /// </summary>
    public static class FindLineHelper
    {
        const double StubLength = 20;

        public static void GetRouteKeyPoint(NodeConnector conn)
        {
            Point start = conn.StartPoint.ToPoint();
            Point end = conn.EndPoint.ToPoint();
            Vector startDir = SideVector(conn.StartPoint.Type);
            Vector endDir = SideVector(conn.EndPoint.Type);
            List<Rect> obstacles = conn.GetAllNodes().Select(n => n.ContentRect).Where(r => !r.IsEmpty).ToList();

            Point s = start + startDir * StubLength;
            Point e = end + endDir * StubLength;
            var joins = new List<List<Point>>
            {
                new List<Point> { new Point(e.X, s.Y) },
                new List<Point> { new Point(s.X, e.Y) },
                new List<Point> { new Point((s.X + e.X) / 2, s.Y), new Point((s.X + e.X) / 2, e.Y) },
                new List<Point> { new Point(s.X, (s.Y + e.Y) / 2), new Point(e.X, (s.Y + e.Y) / 2) },
            };

            List<Point> best = null;
            double bestCost = double.MaxValue;
            foreach (var join in joins)
            {
                var route = new List<Point> { start, s };
                route.AddRange(join);
                route.Add(e);
                route.Add(end);
                double cost = Cost(route, obstacles);
                if (cost < bestCost)
                {
                    bestCost = cost;
                    best = route;
                }
            }
            List<Point> points = Simplify(best);

            if (conn.Constraint != null && conn.Constraint.Count > 0)
            {
                if (conn.Constraint.Count == points.Count - 1)
                {
                    // End segments stay on their node sides; inner ones move to the saved coordinate.
                    for (int i = 1; i < points.Count - 2; i++)
                    {
                        int value = conn.Constraint[i];
                        if (value < 0)
                            continue;
                        if (points[i].X == points[i + 1].X)
                        {
                            points[i] = new Point(value, points[i].Y);
                            points[i + 1] = new Point(value, points[i + 1].Y);
                        }
                        else
                        {
                            points[i] = new Point(points[i].X, value);
                            points[i + 1] = new Point(points[i + 1].X, value);
                        }
                    }
                }
                else
                {
                    conn.Constraint = null;
                }
            }

            conn.Points = points;
            conn.IsConflict = Crosses(points, obstacles);
        }

        private static Vector SideVector(PointInNodeType type)
        {
            switch (type)
            {
                case PointInNodeType.Left: return new Vector(-1, 0);
                case PointInNodeType.Right: return new Vector(1, 0);
                case PointInNodeType.Top: return new Vector(0, -1);
                case PointInNodeType.Bottom: return new Vector(0, 1);
                default: return new Vector(0, 0);
            }
        }

        /// <summary>
        /// Length plus a small price per bend; turning back on itself or crossing a node costs far more.
        /// </summary>
        private static double Cost(List<Point> route, List<Rect> obstacles)
        {
            double cost = 0;
            Vector last = new Vector();
            foreach (var seg in Segments(route))
            {
                Vector v = seg.Item2 - seg.Item1;
                cost += v.Length;
                if (last.Length > 0)
                {
                    double dot = last.X * v.X + last.Y * v.Y;
                    if (dot < 0)
                        cost += 100000;
                    else if (dot == 0)
                        cost += 10;
                }
                last = v;
            }
            if (Crosses(route, obstacles))
                cost += 10000;
            return cost;
        }

        private static bool Crosses(List<Point> route, List<Rect> obstacles)
        {
            foreach (var rect in obstacles)
            {
                Rect inner = rect;
                inner.Inflate(-1, -1);
                if (inner.IsEmpty)
                    continue;
                foreach (var seg in Segments(route))
                {
                    Rect box = new Rect(seg.Item1, seg.Item2);
                    if (box.Width == 0)
                        box.Width = 0.1;
                    if (box.Height == 0)
                        box.Height = 0.1;
                    if (inner.IntersectsWith(box))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Consecutive non-zero segments of the route.
        /// </summary>
        private static IEnumerable<Tuple<Point, Point>> Segments(List<Point> route)
        {
            for (int i = 0; i < route.Count - 1; i++)
            {
                if (route[i] != route[i + 1])
                    yield return Tuple.Create(route[i], route[i + 1]);
            }
        }

        /// <summary>
        /// Drops repeated points and points in the middle of a straight run; start and end always stay.
        /// </summary>
        private static List<Point> Simplify(List<Point> route)
        {
            var points = new List<Point> { route[0] };
            for (int i = 1; i < route.Count - 1; i++)
            {
                Point p = route[i];
                if (p == points[points.Count - 1])
                    continue;
                Point next = route[i + 1];
                Point prev = points[points.Count - 1];
                bool straight = (prev.X == p.X && p.X == next.X) || (prev.Y == p.Y && p.Y == next.Y);
                if (!straight)
                    points.Add(p);
            }
            points.Add(route[route.Count - 1]);
            return points;
        }
    }
}
