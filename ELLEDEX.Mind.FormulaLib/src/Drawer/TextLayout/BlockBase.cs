/*
 * Base layout unit for a run of content inside a line. It holds a position relative to its
 * GlyphRunLine, a measured size, and a half-open character range [Location, End). Subclasses
 * override the range properties and the baseline methods.
 */
using ELLEDEX.Mind.FormulaLib.Commons;
using System;
using System.Windows;

namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class BlockBase
    {
        double _x;
        internal bool isLink = false;
        internal bool LinkLoss = false;
        public double X {
            get
            {
                // When attached to a line, X is the line's X plus the block's offset. Otherwise it
                // is the raw offset.
                if (Line != null)
                    return  Line.X + _x;
                return _x;
            }
        }
        public double Height { get;protected set; }
        public double Width { get; protected set; }
        public virtual int Location { get; set; }

        public virtual int Length { get; set; }

        internal GlyphRunLine Line { get; set; }

        internal virtual void SetXPositioninLine(double x)
        {
             _x = x;
        }

        public int End {
            // Exclusive end, so a block at Location 5 with Length 3 covers positions 5, 6 and 7.
            get { return Location + Length; }
        }

        public override string ToString()
        {
            return string.Format("{0}:X({1}),Size[{2},{3}],Range[{4},{5})",this.GetType().Name,(int)X,Width,Height,Location,End);
        }
        public virtual double getBaseLine()
        {
            // Returns double.MinValue unless a subclass overrides it.
            return double.MinValue;
        }
        public virtual double getBaseLineBottom()
        {
            return double.MinValue;
        }
    }
}
