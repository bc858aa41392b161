/*
 * Holds a caret position in a list of laid-out lines as a line number plus an index within that
 * line, and derives the caret's absolute model position, height and drawing point from it. Setting
 * LineNum or IndexAtLine recomputes TotalIndex, while UpdateByTotalIndex overwrites TotalIndex
 * alone. When Lines is empty, height and position are measured from the layout's m_currentLine
 * instead.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Mind.FormulaLib.Visuals;
using System.Collections.Generic;
using System.Windows;


namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class TextPlace
    {
        readonly GlyphRunTextLayout Layout;

        private static readonly int CaretExtHeight = 0;

        public TextPlace(List<GlyphRunLine> glyphRunLines, GlyphRunTextLayout layout)
        {
            Lines = glyphRunLines;
            Layout = layout;
        }

        public List<GlyphRunLine> Lines { get; protected set; }

        private int TotalIndex { get; set; }

        /// <summary>
        /// 定位到 哪一行 从0开始。 
        /// </summary>
        public int LineNum
        {
            get => m_lineNum;
            set
            {
                m_lineNum = value;
                updateTotalIndex();
            }
        }

        private int m_lineNum;

        /// <summary>
        /// 定位到 该行的第几个索引
        /// </summary>
        public int IndexAtLine
        {
            get => m_indexAtLine;
            set
            {
                m_indexAtLine = value;
                updateTotalIndex();
            }
        }

        private int m_indexAtLine;

        public int LocationCount()
        {
            return TotalIndex;
        }

        private void updateTotalIndex()
        {
            int totalIndex = 0;

            if (LineNum == 0)
            {
                TotalIndex = IndexAtLine;
            }

            for (int i = 0; i < LineNum; i++)
            {
                totalIndex += Lines[i].Length;
                if (Lines[i].EndofLineMark != null)
                {
                    totalIndex += Lines[i].EndofLineMark.Length;
                }
            }
            totalIndex += IndexAtLine;

            TotalIndex = totalIndex;
        }

        /// <summary>
        /// Sets TotalIndex without touching LineNum or IndexAtLine, so the two can disagree until
        /// one of those setters runs.
        /// </summary>
        public void UpdateByTotalIndex(int totalIndex)
        {
            TotalIndex = totalIndex;
        }

        /// <summary>
        /// 获取光标的高度。
        /// </summary>
        public double GetCaretHeight(VisualTextEditor editor)
        {
            bool excludeFormulaBlock = false;
            //Note 可能为空，只是Util函数调来调去的
            if (editor != null)
                excludeFormulaBlock = editor.IsBlockInLocationExcludeFormula();

            // 20 is returned when LineNum is past the last line of a non-empty list, and also when
            // the caret is on a formula block, since only text and table blocks set a height; at
            // index 0 with no block found, the first block's height is used, or the line's Height
            // on an empty line.
            var height = 20d;
            if (LineNum < Lines.Count)
            {
                int lIndex = LineNum;
                int startIndex = IndexAtLine;
                var layout = Lines[lIndex];
                var block = layout.GetBlockInLocation(startIndex, excludeFormulaBlock);
                if (block is TextBlock tblock)
                {
                    height = tblock.Height + CaretExtHeight;
                }
                else if (block is TableBlock f)
                {
                    height = f.Height + CaretExtHeight;
                }

                if (startIndex == 0 && block == null)
                {
                    if (layout.Blocks.Count > 0)
                    {
                        block = layout.Blocks[0];
                        height = block.Height + CaretExtHeight;
                    }
                    else
                    {
                        height = layout.Height + CaretExtHeight;
                    }
                }
            }
            else if (Lines.Count == 0)
            {
                height = Layout.m_currentLine.getEmptyCaretSize();
                height += CaretExtHeight;
            }

            return height;
        }

        /// <summary>
        /// 获取光标的坐标。
        /// </summary>
        public Point GetEditPoint(double caretSize, VisualTextEditor editor = null)
        {
            bool excludeFormulaBlock = false;
            //Note 可能为空，只是Util函数调来调去的
            if (editor != null)
                excludeFormulaBlock = editor.IsBlockInLocationExcludeFormula();

            // Y adds up the heights of the lines above; X is the line's X plus the width of its
            // first IndexAtLine positions.
            Point point = new Point();
            if (LineNum < Lines.Count)
            {
                int lineNum = LineNum;
                int startIndex = IndexAtLine;
                for (int i = 0; i < lineNum; i++)
                {
                    point.Y += Lines[i].Height;
                }
                GlyphRunLine layout = Lines[LineNum];

                point.X = layout.X;
                point.X += layout.GetContentWidthByRange(layout.Location, startIndex);
                // Lines holding only tables, and lines with no blocks, leave the point at the line
                // top.
                if (layout.IsTable())
                {
                    //point 已经构造完成，跳过后续赋值操作,Table在左上角
                    return point;
                }

                // Otherwise the point moves to the line baseline; for a text block it is lifted by
                // that block's ascent so it marks the caret top, and with no block at the caret on
                // a non-empty line it is lifted by 80% of caretSize. A formula at the caret leaves
                // it on the baseline.
                var baseline = layout.GetBaseline();
                point.Y += baseline;

                var block = layout.GetBlockInLocation(startIndex, excludeFormulaBlock);
                if (block is TextBlock textBlock)
                {
                    double blockBaseline = textBlock.getBaseLine();
                    point.Y -= blockBaseline; // custom caret size
                    caretSize = textBlock.Height + CaretExtHeight;
                }
                else if (block == null && layout.Blocks.Count > 0)
                {
                    var yOffset = caretSize * 0.8;
                    point.Y -= yOffset;// 80%
                }
            }
            else if (Lines.Count <= 0)
            {
                if (Lines.Count == 0)
                {
                    // With no lines, Y is half the gap between the empty-line height and its
                    // baseline and X stays 0; a LineNum past the end of a non-empty list returns
                    // (0, 0).
                    double emptyLineheight = Layout.m_currentLine.getEmptyLineHeight();
                    double baseline = Layout.m_currentLine.getEmptyLineBaseline();
                    point.Y += (emptyLineheight - baseline) / 2;
                }
            }

            return point;
        }
    }
}
