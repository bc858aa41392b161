using System.Windows;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// One edge of a topic's outline: Start.X == End.X is where the edge stands, Start.Y..End.Y the span it covers.
    /// </summary>
    internal class LayoutLine
    {
        public Point Start { get; private set; }
        public Point End { get; private set; }

        public static LayoutLine NewLine(Point start, Point end)
        {
            return new LayoutLine { Start = start, End = end };
        }

        internal LayoutLine Offset(Point offset)
        {
            Vector v = new Vector(offset.X, offset.Y);
            return NewLine(Start + v, End + v);
        }
    }
}
