/*
 * Holds a box's location and size, a center point computed from them, and a cross gap that
 * defaults to 3.
 */
using System.Windows;
using ELLEDEX.Mind.FormulaLib.Commons;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    class VisualBox : EditorInnerVisual
    {
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Point Center { get { return new Point(Location.X + Size.Width / 2, Location.Y + Size.Height / 2); } }
        public int CrossGap { get; set; } = 3;
    }
}
