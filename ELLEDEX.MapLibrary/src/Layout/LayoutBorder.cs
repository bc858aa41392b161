using System;
using System.Collections.Generic;
using System.Windows;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// Outline of a subtree on one side: the edges of all its topics. The left border faces the
    /// previous sibling, the right border the next one.
    /// </summary>
    internal class LayoutBorder
    {
        private readonly List<LayoutLine> lines = new List<LayoutLine>();

        /// <summary>
        /// Either side keeps every edge; GetMinDistance takes the nearest pair, so the side needs no other handling.
        /// </summary>
        public static LayoutBorder NewBorder(bool isRight)
        {
            return new LayoutBorder();
        }

        public void AddBorderLine(LayoutLine line)
        {
            lines.Add(line);
        }

        public void AddBorder(LayoutBorder border)
        {
            if (border != null && border != this)
                lines.AddRange(border.lines);
        }

        public void translationByOffset(Point offset)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i] = lines[i].Offset(offset);
            }
        }

        /// <summary>
        /// Smallest left.X - right.X over the spans both borders cover; gap when they cover no common span.
        /// </summary>
        public static double GetMinDistance(LayoutBorder left, LayoutBorder right, double gap)
        {
            double min = double.PositiveInfinity;
            foreach (var l in left.lines)
            {
                double lTop = Math.Min(l.Start.Y, l.End.Y), lBottom = Math.Max(l.Start.Y, l.End.Y);
                foreach (var r in right.lines)
                {
                    double rTop = Math.Min(r.Start.Y, r.End.Y), rBottom = Math.Max(r.Start.Y, r.End.Y);
                    if (lTop < rBottom && rTop < lBottom)
                    {
                        min = Math.Min(min, l.Start.X - r.Start.X);
                    }
                }
            }
            return double.IsPositiveInfinity(min) ? gap : min;
        }
    }
}
