/*
 * Builds a run of glyphs in one typeface and font size, one glyph at a time. It tracks glyph
 * indices, advance widths, text, width and height. Decoration and baseline metrics come from the
 * typeface's em-relative values multiplied by FontSize. Advance widths also drive hit-testing for
 * horizontal selection spans.
 */
using ELLEDEX.Business.Model.Basic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class TextBlock : BlockBase
    {
        public TextBlock(GlyphTypeface typeface,int location,double fontSize = 8)
        {
            Typeface = typeface;
            Text = "";
            Location = location;
            FontSize = fontSize;
        }

        internal GlyphTypeface Typeface { get; set; }

        internal Range Range {
            get {
                // The range runs from Location and spans Length positions.
                return new Range(Location, Length);
            }
        }

        internal string Text { get; set; }

        internal double FontSize { get; set; }

        /// <summary>
        /// 获取删除线高度
        /// </summary>
        /// <returns></returns>
        public double GetStrikeThroughLine()
        {
            double strikeLine = 0;
            if(Typeface != null)
                strikeLine = Typeface.StrikethroughPosition * FontSize;
            return strikeLine;
        }

        /// <summary>
        /// 获取删除线宽度
        /// </summary>
        /// <returns></returns>
        public double GetStrikeThroughThickness()
        {
            double strikeThickness = 1;
            if (Typeface != null)
                strikeThickness = Typeface.StrikethroughThickness * FontSize;
            return strikeThickness;
        }

        /// <summary>
        /// 获取下划线高度
        /// </summary>
        /// <returns></returns>
        public double GetUnderlineBaseline()
        {
            double strikeLine = 0;
            if (Typeface != null)
                strikeLine = Typeface.UnderlinePosition * FontSize;
            return strikeLine;
        }

        /// <summary>
        /// 获取下划线宽度
        /// </summary>
        /// <returns></returns>
        public double GetUnderlineThickness()
        {
            double strikeThickness = 1;
            if (Typeface != null)
                strikeThickness = Typeface.UnderlineThickness * FontSize;
            return strikeThickness;
        }
        /// <summary>
        /// Fixed capacity of 512 glyphs. SetGlyphInfo and hit-testing index these arrays directly,
        /// so a glyph index must be below 512.
        /// </summary>
        internal ushort[] m_glyphIndexes = new ushort[512];
        internal double[] m_advanceWidths = new double[512];

        public bool GlyphAtIndexContainXPosition(int glyphIndex, double startLocation, double xStartPosi, double xEndPosi)
        {
            // A glyph counts as hit if it lies fully inside the span, if at least one half lies
            // inside, or if the span lies within the glyph and is wider than a third of it. Glyph
            // at 100 with advance 9 and span [104,120]: hasX is false, but 104.5>=104 and 109<=120
            // make hasXEnd true.
            double aw = m_advanceWidths[glyphIndex];

            Boolean hasX = startLocation >= xStartPosi && startLocation + aw < xEndPosi;
            Boolean hasXEnd = startLocation + aw / 2 >= xStartPosi && startLocation + aw <= xEndPosi
                || startLocation >= xStartPosi && startLocation + aw / 2 <= xEndPosi;

            Boolean hasBetweenX = xStartPosi > startLocation && xEndPosi < startLocation + aw
                && Math.Abs(xEndPosi-xStartPosi) > aw / 3;
            return hasX || hasXEnd || hasBetweenX;
        }

        public Size SetGlyphInfo(GlyphRunTextDrawer.GlyphInfo glyphInfo, int index,double fontSize)
        {
            // Width grows by the difference from the advance already stored at this index, so
            // setting a glyph at the same index again replaces its width instead of adding to it.
            // Old 8 and new 10 add 2.
            double w = glyphInfo.Width * fontSize;
            Size size = new Size(w - m_advanceWidths[index], glyphInfo.Height * fontSize);
            Height = Math.Max(Height, size.Height);
            Width += size.Width;
            m_glyphIndexes[index] = glyphInfo.Index;
            m_advanceWidths[index] = glyphInfo.Width * fontSize;
            // Length grows to cover the highest index set. Lower indices do not shrink it.
            if(Length <= index)
            Length = index +1;
            // The character is appended to Text on every call.
            Text += glyphInfo.Character.ToString();

            return size        ;
        }

        private bool isIMETextBlock = false;
        internal bool IsIMETextBlock {
            get => isIMETextBlock;
            set
            {
                isIMETextBlock = value;
            }
        }

        public override string ToString()
        {
            return base.ToString() + ",Text(\""+Text+"\")";
        }

        public override double getBaseLine()
        {
           // Needs a non-null Typeface, unlike the decoration getters, which fall back to
           // defaults.
           return Typeface.Baseline * FontSize ;
        }
        public override double getBaseLineBottom()
        {
            return Height - getBaseLine();
        }
    }

}
