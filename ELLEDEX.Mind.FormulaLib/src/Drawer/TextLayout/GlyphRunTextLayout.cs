/*
 * Lays out a string with embedded formula and table placeholders, link ranges, per-range font
 * attributes and pending IME composition text into a list of GlyphRunLine rows, then answers caret
 * and selection queries against those rows. Layout walks the text in up to three passes (before
 * the insertion point, the IME text, the remaining text), sending each position to AddFormula,
 * AddTable or AddCharToLayout. AddCharToLayout hands each glyph to AddGlyphInfo, which splits
 * blocks, wraps lines and rewraps to keep ASCII words whole. Composed positions after
 * InsertLocation are shifted by the IME length, while attribute lookups map back to Text
 * positions. Layout must run first: GetEditPlace, GetSelectedRange, GetSelectedRect and
 * GetOtherLineNearestPlace all read the GlyphRunLines and line heights it builds.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Mind.FormulaLib.Render;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    /// <summary>
    /// Holds the layout state between calls: one Layout call drives the formula, table and line
    /// cursors, m_currentLine and the totals, and the hit-testing methods read the lines it
    /// produced.
    /// </summary>
    public class GlyphRunTextLayout
    {
        internal TextAlignment textAlignment;
        /// <summary>
        /// Set by Layout right after the IME text is placed. With IME text it is the bounds of the
        /// last block on the line under construction; otherwise it is a 5-unit-wide rect just past
        /// that block. Y is the summed height of committed lines, which is the top of that line.
        /// </summary>
        internal Rect ImeLastTextRect;
        /// <summary>
        /// Cursor into the sorted formula list: the Text position of the next formula to place and
        /// its index. layoutFormula compares each visited position with m_nextFormulaLocation and
        /// advances both when they match.
        /// </summary>
        private int m_nextFormulaLocation;
        private int m_nextFormulaIndex;
        /// <summary>
        /// Same cursor pair for the sorted table list, advanced by layoutTable.
        /// </summary>
        private int m_nextTableLocation;
        private int m_nextTableIndex;
        /// <summary>
        /// Wrap width compared against the line width in AddGlyphInfo and AddFormula; a glyph or
        /// formula that would push a non-empty line past it starts a new line.
        /// </summary>
        private int m_lineMaxWidth;
        /// <summary>
        /// Vertical gap applied to every committed line in Addline; the constructor default of 4 is
        /// replaced by the lineGap argument on each Layout.
        /// </summary>
        private double m_lineGap;
        /// <summary>
        /// Width of the widest committed line and summed height of committed lines. Both are reset
        /// at the start of Layout and grow only in Addline, and together they form the Size that
        /// Layout returns.
        /// </summary>
        private double m_TotalWidth;
        private double m_TotalHeight;
        /// <summary>
        /// Number of glyphs placed in the open text block. It is passed by ref to TextBlockEnd and
        /// used as the glyph slot for SetGlyphInfo, and reset to 0 when AddCharToLayout or the
        /// rewrap path starts a new block.
        /// </summary>
        private int m_curTextBlockLength;
        /// <summary>
        /// Line currently receiving glyphs, formulas and tables. It reaches GlyphRunLines only
        /// through Addline, when a break, wrap, formula or table finishes it or when Layout ends.
        /// </summary>
        internal GlyphRunLine m_currentLine;
        private int offset;

        /// <summary>
        /// Committed lines in top-to-bottom order. Every hit-testing method walks this list and
        /// adds up line heights to find vertical positions, so the list must reflect the last
        /// Layout.
        /// </summary>
        internal List<GlyphRunLine> GlyphRunLines { get; set; }
        internal GlyphRunTextDrawer glyphRunTextDrawer { get; set; }

        /// <summary>
        /// Committed text. Each formula and table placeholder occupies one position in it; Layout
        /// skips the character at such a position and places the block instead.
        /// </summary>
        internal string Text { get; set; }

        /// <summary>
        /// Formulas and tables keyed by their Location in Text. Layout works on sorted copies, so
        /// these lists may be in any order.
        /// </summary>
        internal List<FormulaBlock> Formulas { get; set; }
        internal List<TableBlock> Tables { get; set; }

        /// <summary>
        /// Link ranges as stored, without any IME shift. Layout adjusts them for the IME text, and
        /// getLinkRangeAtIndex searches them unsorted during rewrap.
        /// </summary>
        internal List<LinkInfo> LinkInfos { get; set; }

        //文字颜色列表
        internal List<FgColorInfo> FgColorInfos { get; set; }
        //背景颜色列表
        internal List<BgColorInfo> BgColorInfos { get; set; }
        // 文字属性
        internal List<TextAttributeInfo> TextAttributeInfos { get; set; }

        /// <summary>
        /// Uncommitted IME composition text. It is laid out at InsertLocation without being part of
        /// Text, so every composed position at or after InsertLocation equals its Text position
        /// plus this length.
        /// </summary>
        internal string ImeTempText { get; set; }

        /// <summary>
        /// Caret position in Text where the IME text is inserted; Layout clamps it to Text.Length
        /// when Text is non-empty.
        /// </summary>
        internal int InsertLocation { get; set; }

        /// <summary>
        /// Caret place (line number and index within the line), recomputed by UpdateEditPlace at
        /// the end of each Layout from InsertLocation plus the IME length.
        /// </summary>
        public TextPlace EditPlace { get; set; }

        /// <summary>
        /// Used wherever no attribute range sets a positive FSize; Layout overwrites it with its
        /// fontSize argument.
        /// </summary>
        public double FontSize { get; set; } = 14;   // 字号

        /// <summary>
        /// Filled by the selection helpers: GetSelectedRange replaces SelectedFormulas with a new
        /// list on each call, and GetSelectionRectFromLine appends the formulas and tables that
        /// line.SelectedRect reports.
        /// </summary>
        public List<FormulaBlock> SelectedFormulas = new List<FormulaBlock>();
        public List<TableBlock> SelectedTables = new List<TableBlock>();

        /// <summary>
        /// Split point inside a glyph's advance for click hit-testing: a click in the left 60% puts
        /// the caret before the glyph, a click in the rest puts it after.
        /// </summary>
        private double radio = 0.6;

        /// <summary>
        /// Starts with no lines and an edit place built over the GlyphRunLines list instance
        /// created here.
        /// </summary>
        internal GlyphRunTextLayout()
        {
            m_lineGap = 4;
            GlyphRunLines = new List<GlyphRunLine>();
            EditPlace = new TextPlace(GlyphRunLines, this);
        }

        // ************************** 处理文字属性

        public string FindTextFontNameInLocation(int location)
        {
            // Starts from the default drawer's font and takes the attribute's font name only when
            // the attribute covering location sets a non-empty one.
            string fName = glyphRunTextDrawer.FontName;
            var textAttriInfo = FindTextAttributeInfosInLocation(location);
            if(textAttriInfo != null && !string.IsNullOrEmpty(textAttriInfo.FName))
            {
                fName = textAttriInfo.FName;
            }
            return fName;
        }

        /// <summary>
        /// Ranges are half-open: location must be at least Range.Location and below Range.End. When
        /// ranges overlap, the first in list order wins; a null list, an empty list or no match
        /// gives null.
        /// </summary>
        public TextAttributeInfo FindTextAttributeInfosInLocation(int location)
        {
            if (this.TextAttributeInfos != null && this.TextAttributeInfos.Count > 0)
            {
                return TextAttributeInfos.FirstOrDefault(p => location >= p.Range.Location && location < p.Range.End);
            }
            return null;
        }

        /// <summary>
        /// Returns a drawer only when an attribute covers the position and the drawer found or
        /// registered for its font name and style has a glyph typeface. Every other case yields
        /// null, so callers fall back to the default drawer.
        /// </summary>
        public GlyphRunTextDrawer GetGlyphRunDrawerInLocation(int currentCharIndex)
        {
            if (this.TextAttributeInfos != null && this.TextAttributeInfos.Count > 0)
            {
                var currentTextAtr = FindTextAttributeInfosInLocation(currentCharIndex);
                if (currentTextAtr != null)
                {
                    // Drawers are shared through the NodeRender instance and looked up by font
                    // name and style index; an unknown combination is registered on first use.
                    var glyphRunTextDrawer = NodeRender.GetInstance().FindTextDrawer(currentTextAtr.FName, (int)currentTextAtr.FStyle);
                    // 找不到，说明不在列表里，添加进去
                    if (glyphRunTextDrawer == null)
                    {
                        glyphRunTextDrawer = NodeRender.GetInstance().AddTextDrawerByFontIfNot(currentTextAtr.FName, (int)currentTextAtr.FStyle);
                    } 
                    if (glyphRunTextDrawer != null && glyphRunTextDrawer.GlyphTypeface != null)
                    {
                        return glyphRunTextDrawer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Default drawer's typeface, unless GetGlyphRunDrawerInLocation supplies one for this
        /// position.
        /// </summary>
        public GlyphTypeface GetCurrentGlyphTypeFaceInLocation(int location)
        {
            var glyphTypeface = glyphRunTextDrawer.GlyphTypeface;
            var newDrawer = GetGlyphRunDrawerInLocation(location);
            if (newDrawer != null)
            {
                glyphTypeface = newDrawer.GlyphTypeface;
            }
            return glyphTypeface;
        }

        /// <summary>
        /// A missing attribute or a non-positive FSize leaves the layout-wide FontSize.
        /// </summary>
        public double GetCurrentFontSizeInLocation(int location)
        {
            double fontSize = this.FontSize;
            var currentTextAtr = FindTextAttributeInfosInLocation(location);
            if (currentTextAtr != null && currentTextAtr.FSize > 0)
            {
                fontSize = currentTextAtr.FSize;
            }
            return fontSize;
        }

        // 为了兼容文字属性更改后的渲染
        private void ChangeTextAttributeForRenderTextIfNeed(int currentCharIndex, int indexOffset, bool charInIME = false)
        {
            // 当前文字属性发生了改变，结束当前的TextBlock
            if (this.TextAttributeInfos != null && this.TextAttributeInfos.Count > 0 && currentCharIndex > 0 )
            {
                // Compares the format of this position with the one before it; the guard excludes
                // position 0, so the lookup at currentCharIndex - 1 never goes negative.
                var nextGlyphTypeFace = GetCurrentGlyphTypeFaceInLocation(currentCharIndex);
                var lastGlyphTypeFace = GetCurrentGlyphTypeFaceInLocation(currentCharIndex - 1);
                var nextFontSize = GetCurrentFontSizeInLocation(currentCharIndex);
                var lastFontSize = GetCurrentFontSizeInLocation(currentCharIndex - 1);
                if (!nextGlyphTypeFace.Equals(lastGlyphTypeFace) || nextFontSize != lastFontSize)
                {
                    // A change in typeface or size closes the open block here. indexOffset turns
                    // the end into a composed position: for example, Text position 7 after a
                    // 3-character IME span ends the block at 10.
                    m_currentLine.TextBlockEnd(nextGlyphTypeFace, ref this.m_curTextBlockLength, currentCharIndex + indexOffset, nextFontSize, charInIME);
                }
            }
        }

        /// <summary>
        /// Rebuilds the layout for Text plus ImeTempText using the given default drawer, wrap
        /// width, font size and line gap. It returns the width of the widest line and the summed
        /// line heights. The sorted formula, table and link lists and the current line are rebuilt
        /// on each call.
        /// </summary>
        internal Size Layout(GlyphRunTextDrawer drawer, int lineMaxWidth, double fontSize, double lineGap)
        {
            try
            {
                glyphRunTextDrawer = drawer;
                FontSize = fontSize;
                m_lineMaxWidth = lineMaxWidth;
                m_lineGap = lineGap;
                m_TotalWidth = 0;
                m_TotalHeight = 0;
                // Clamping keeps the first pass, which indexes Text up to InsertLocation, inside
                // the string.
                if (!string.IsNullOrEmpty(Text) && InsertLocation > Text.Length)
                {
                    InsertLocation = Text.Length;
                }

                // The first line takes its typeface and size from position 0, so text that starts
                // inside an attribute range begins with that format.
                var glyphTypeface = GetCurrentGlyphTypeFaceInLocation(0);
                var currentFontSize = GetCurrentFontSizeInLocation(0);
                m_currentLine = new GlyphRunLine(currentFontSize, glyphTypeface , 0);
                m_currentLine.LineGap = lineGap;
                m_currentLine.Location = 0;

                int textLength = 0;
                // Nothing to lay out: a zero size is returned before any line is added or
                // EditPlace is updated.
                if (string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(ImeTempText))
                {
                    return new Size(0, 0);
                }
                else
                {
                    if (!string.IsNullOrEmpty(Text))
                    {
                        textLength = Text.Length;
                    }
                }
                Range linkRange;
                int imeTextLength = 0;
                if (!string.IsNullOrEmpty(ImeTempText))
                {
                    imeTextLength = ImeTempText.Length;
                }
                else
                {
                    // Setting a null IME text to empty lets the final format lookup read
                    // ImeTempText.Length without a null check.
                    ImeTempText = "";
                }

                // The cursor starts at the first formula's position. With no formulas,
                // hasLayoutFormula stays false and layoutFormula is never called.
                var formulaAtoms = this.SortFormula();
                m_nextFormulaLocation = 0;
                m_nextFormulaIndex = 0;
                bool hasLayoutFormula = false;
                if (formulaAtoms != null && formulaAtoms.Count > 0)
                {
                    hasLayoutFormula = true;
                    m_nextFormulaLocation = formulaAtoms[0].Location;
                }

                // Same setup for tables; without tables, layoutTable is never called.
                var tableBlockLs = this.SortTable();
                bool hasLayoutTable = false;
                this.m_nextTableLocation = 0;
                this.m_nextTableIndex = 0;
                if (tableBlockLs != null && tableBlockLs.Count > 0)
                {
                    hasLayoutTable = true;
                    this.m_nextTableLocation = tableBlockLs[0].Location;
                }

                // Links are walked in ascending start order alongside the text. currentLink and
                // m_linkIndex track the link being matched, linkRange holds its range in composed
                // coordinates, and linkLoss carries its Lost flag.
                var sortLinkInfos = this.SortLink();
                var hasLink = sortLinkInfos != null && sortLinkInfos.Count > 0;
                int m_linkIndex = 0;
                LinkInfo currentLink = null;
                linkRange = new Range();
                bool linkLoss = false;
                // Called with each Text position before it is placed. Once the position reaches
                // the current link's unshifted End, it steps to the next link, at most one link
                // per call. If the position lies before the current link's End, linkRange is
                // refreshed and adjusted for the IME text as in the setup below; otherwise
                // linkRange keeps its previous value.
                Action<int> updateLinkRange = (int by) =>
                     {
                         if (currentLink != null)
                         {
                             if (by < currentLink.LinkRange.End)
                             {
                                 linkRange = currentLink.LinkRange;
                             }
                             else
                             {
                                 if (sortLinkInfos.Count > m_linkIndex + 1)
                                 {
                                     currentLink = sortLinkInfos[++m_linkIndex];
                                 }
                                 else
                                 {
                                     currentLink = null;
                                 }
                             }
                         }
                         if (currentLink != null)
                         {
                             if (by < currentLink.LinkRange.End)
                             {
                                 linkRange = currentLink.LinkRange;
                                 if (linkRange.Location < InsertLocation && linkRange.End > InsertLocation && imeTextLength > 0)
                                 {
                                     linkRange = new Range(linkRange.Location, linkRange.Length + imeTextLength);
                                 }
                                 else if (linkRange.Location >= InsertLocation)
                                 {
                                     linkRange = new Range(linkRange.Location + imeTextLength, linkRange.Length);
                                 }
                                 linkLoss = currentLink.Lost;
                             }
                         }
                     };
                if (hasLink)
                {
                    if (sortLinkInfos.Count > m_linkIndex)
                    {
                        currentLink = sortLinkInfos[m_linkIndex];

                    }
                }

                if (currentLink != null)
                {
                    linkRange = currentLink.LinkRange;
                    // Worked shift with InsertLocation 3 and 2 IME characters: a link (2, 4) that
                    // contains the insertion point grows to (2, 6), while a link (10, 5) that
                    // starts after it moves to (12, 5).
                    if (linkRange.Location < InsertLocation && linkRange.End > InsertLocation && imeTextLength > 0)
                    {
                        linkRange = new Range(linkRange.Location, linkRange.Length + imeTextLength);
                    }
                    else if (linkRange.Location >= InsertLocation)
                    {
                        linkRange = new Range(linkRange.Location + imeTextLength, linkRange.Length);
                    }
                }

                // First pass: Text positions before the insertion point, placed at their own
                // positions (offset 0). A position holding a formula or table is consumed by that
                // block, and its character is not drawn.
                for (int i = 0; i < InsertLocation; i++)
                {
                    updateLinkRange(i);
                    if (hasLayoutFormula && layoutFormula(i, 0, formulaAtoms, linkRange, linkLoss))
                    {
                        continue;
                    }

                    if (hasLayoutTable && layoutTable(i, 0, tableBlockLs))
                    {
                        continue;
                    }

                    char c = Text[i];
                    // 在光标前一个位置 获取当前格式
                    AddCharToLayout(c, Text, drawer, 0, ref i, linkRange, linkLoss);

                }
                #region 写IME的文字
                // Second pass: the IME text. The open block is closed at InsertLocation with the
                // IME flag set. The IME characters take their format from the character just
                // before the insertion point, or from position 0 when inserting at the start.
                if (imeTextLength > 0)
                {
                    int preIndex = Math.Max(InsertLocation - 1, 0);
                    glyphTypeface = GetCurrentGlyphTypeFaceInLocation(preIndex);
                    currentFontSize = GetCurrentFontSizeInLocation(preIndex);
                    m_currentLine.TextBlockEnd(glyphTypeface, ref this.m_curTextBlockLength, InsertLocation, currentFontSize, true);
                    for (int i = 0; i < imeTextLength; i++)
                    {
                        char c = ImeTempText[i];
                        // 在光标前一个位置 获取当前格式
                        AddCharToLayout(c, ImeTempText, drawer, InsertLocation, ref i, new Range(), linkLoss);

                    }
                    glyphTypeface = GetCurrentGlyphTypeFaceInLocation(InsertLocation);
                    currentFontSize = GetCurrentFontSizeInLocation(InsertLocation);
                    // Closes the IME block at the end of the composed IME span, so the following
                    // Text starts a non-IME block with the format found at InsertLocation.
                    m_currentLine.TextBlockEnd(glyphTypeface, ref this.m_curTextBlockLength, InsertLocation + imeTextLength, currentFontSize, false);
                }
                #endregion
                if (m_currentLine.Blocks.Count > 0)
                {
                    var lastBlock = m_currentLine.Blocks.Last();
                    if (imeTextLength > 0)
                    {
                        ImeLastTextRect = new System.Windows.Rect(lastBlock.X, m_TotalHeight, lastBlock.Width, lastBlock.Height);
                    }
                    else
                    {
                        ImeLastTextRect = new System.Windows.Rect(lastBlock.X + lastBlock.Width, m_TotalHeight, 5, lastBlock.Height);
                    }
                }
                else
                {
                    ImeLastTextRect = new Rect();
                }

                // Third pass: the rest of Text, placed at its position plus the IME length so that
                // composed positions continue without a gap after the IME span.
                if (InsertLocation < textLength)
                {
                    for (int i = InsertLocation; i < textLength; i++)
                    {
                        updateLinkRange(i);
                        if (hasLayoutFormula && layoutFormula(i, imeTextLength, formulaAtoms, linkRange, linkLoss))
                        {
                            continue;
                        }
                        if (hasLayoutTable && layoutTable(i, imeTextLength, tableBlockLs))
                        {
                            continue;
                        }

                        char c = Text[i];
                        AddCharToLayout(c, Text, drawer, imeTextLength, ref i, linkRange, linkLoss);

                    }
                }
                // The final block end uses textLength as its location, not textLength plus the
                // IME length. Only the format lookup just above includes the IME length.
                glyphTypeface = GetCurrentGlyphTypeFaceInLocation(textLength + ImeTempText.Length);
                currentFontSize = GetCurrentFontSizeInLocation(textLength + ImeTempText.Length);
                m_currentLine.TextBlockEnd(glyphTypeface, ref this.m_curTextBlockLength, textLength, currentFontSize, false);
                // The last line is committed even when empty if the previous line ended with a
                // line break, which gives a trailing newline its own line. UpdateEditPlace needs
                // the completed list.
                this.Addline(m_currentLine);
                UpdateEditPlace();
                return new Size(m_TotalWidth, m_TotalHeight);
            }
            catch(Exception ex)
            {
                // A failure is shown to the user, logged and rethrown, so callers still receive
                // the exception.
                System.Windows.MessageBox.Show("加载节点内容失败！");
                Logger.LogException("渲染节点内容出错", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Locates the caret at composed position InsertLocation plus the IME length. Line and
        /// block bounds are compared inclusively, so a caret that is both the end of one line and
        /// the start of the next goes to the earlier line. If the line has blocks but none contains
        /// the caret, IndexAtLine keeps its previous value.
        /// </summary>
        private void UpdateEditPlace()
        {
            int imeLength = 0;
            if (!string.IsNullOrEmpty(ImeTempText))
            {
                imeLength = ImeTempText.Length;
            }
            if (this.GlyphRunLines != null && GlyphRunLines.Count > 0)
            {
                int lineIndex = 0;
                foreach (var line in GlyphRunLines)
                {
                    if (line.Location <= InsertLocation + imeLength && line.End >= InsertLocation + imeLength)
                    {
                        EditPlace.LineNum = lineIndex;
                        if (line.Blocks.Count > 0)
                        {
                            foreach (var block in line.Blocks)
                            {
                                if (block.Location <= InsertLocation + imeLength && block.End >= InsertLocation + imeLength)
                                {
                                    // IndexAtLine is the offset from the line start: for example,
                                    // caret 13 on a line starting at 10 gives 3.
                                    EditPlace.IndexAtLine = InsertLocation + imeLength - line.Location;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            EditPlace.IndexAtLine = 0;
                        }
                        break;
                    }
                    lineIndex++;
                }
            }
        }

        /// <summary>
        /// Linear search over LinkInfos in list order for a half-open range containing index; no
        /// match gives a default Range and linkLost false. Used during rewrap, where positions are
        /// read back from an existing line.
        /// </summary>
        private Range getLinkRangeAtIndex(int index, out bool linkLost)
        {
            linkLost = false;
            Range linkRange = new Range();
            if (this.LinkInfos != null)
            {
                foreach (var link in this.LinkInfos)
                {
                    if (index < link.LinkRange.End && index >= link.LinkRange.Location)
                    {
                        linkRange = link.LinkRange;
                        linkLost = link.Lost;
                        break;
                    }
                }
            }
            return linkRange;
        }

        /// <summary>
        /// OrderBy is stable, so formulas sharing a Location keep their list order. The result is
        /// always a new list, and it is empty when Formulas is null or empty.
        /// </summary>
        private List<FormulaBlock> SortFormula()
        {
            List<FormulaBlock> atomList;
            if (this.Formulas != null && Formulas.Count > 0)
            {
                atomList = Formulas.OrderBy(u => u.Location).ToList();
            }
            else
            {
                atomList = new List<FormulaBlock>();
            }
            return atomList;
        }

        private List<TableBlock> SortTable()
        {
            List<TableBlock> atomList;
            if (this.Tables != null && this.Tables.Count > 0)
            {
                atomList = this.Tables.OrderBy(t => t.Location).ToList();
            }
            else
            {
                atomList = new List<TableBlock>();
            }
            return atomList;
        }

        /// <summary>
        /// Orders links by start position for the single forward walk in Layout, and returns an
        /// empty list rather than null.
        /// </summary>
        internal List<LinkInfo> SortLink()
        {
            if (this.LinkInfos != null && LinkInfos.Count > 0)
            {
                return this.LinkInfos.OrderBy(u => u.LinkRange.Location).ToList();
            }
            return new List<LinkInfo>();
        }

        /// <summary>
        /// Called for each visited Text position while formulas remain. On a match it marks the
        /// formula as a link, copying the Lost flag, when its composed position index + imeLength
        /// falls in linkRange. It then places the formula, advances the cursor and returns true so
        /// the caller skips the placeholder character.
        /// </summary>
        private bool layoutFormula(int index, int imeLength, IList<FormulaBlock> formulaAtoms, Range linkRange, bool linkLost)
        {
            if (index == m_nextFormulaLocation)
            {
                FormulaBlock atom = formulaAtoms[m_nextFormulaIndex];
                if (index + imeLength >= linkRange.Location && index + imeLength < linkRange.End)
                {
                    atom.isLink = true;
                    atom.LinkLoss = linkLost;
                }
                else
                {
                    atom.isLink = false;
                    atom.LinkLoss = false;
                }
                this.AddFormula(atom, index + imeLength);
                int cnt = formulaAtoms.Count;
                // After the last formula the location is left unchanged; positions only increase,
                // so no later position matches it again.
                if (m_nextFormulaIndex < cnt - 1)
                {
                    m_nextFormulaLocation = formulaAtoms[m_nextFormulaIndex + 1].Location;
                }
                m_nextFormulaIndex++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Table counterpart of layoutFormula: a match places the table at index + imeLength, moves
        /// to the next table's Location if there is one, and returns true so the placeholder
        /// character is skipped.
        /// </summary>
        private bool layoutTable(int index, int imeLength, List<TableBlock> tableBlocks)
        {
            if (index == this.m_nextTableLocation)
            {
                var table = tableBlocks[m_nextTableIndex];
                this.AddTable(table, index + imeLength);

                int tableCount = tableBlocks.Count;
                ++m_nextTableIndex;
                if (m_nextTableIndex < tableCount)
                {
                    m_nextTableLocation = tableBlocks[m_nextTableIndex].Location;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Places one character. index is its position inside text, and startIndex is added to get
        /// the composed position. Format lookups use locationForGlyph, the matching Text position
        /// instead. index is passed by ref so a \r\n pair can move the caller's loop past the \n.
        /// </summary>
        private void AddCharToLayout(char c, string text, GlyphRunTextDrawer drawer, int startIndex, ref int index, Range linkRange, bool linkLost)
        {
            try
            {
                bool isEndofLine = CheckCharNeedToBreakLine(c, text, index, out TextBlock endofLine);
                int locationForGlyph = index + startIndex;
                bool charInIME = false;

                int indexOffset = 0;
                if (!string.IsNullOrEmpty(ImeTempText))
                {
                    // Mapping with InsertLocation 5 and 3 IME characters: IME character 1
                    // (startIndex 5, composed 6) reads its format from Text position 4. Trailing
                    // Text position 7 (startIndex 3, composed 10) gets indexOffset 3 and reads its
                    // format from position 7.
                    var imeRange = new Range(InsertLocation, ImeTempText.Length);
                    if (imeRange.ContainLocation(startIndex + index))
                    {
                        locationForGlyph = Math.Max(InsertLocation - 1, 0);
                        charInIME = true;
                    }
                    if (!charInIME && locationForGlyph >= InsertLocation)
                    {
                        indexOffset = imeRange.Length;
                        locationForGlyph -= indexOffset;
                    }
                }
                // Runs before the glyph is built, so an attribute boundary closes the open block
                // even when only the size changes; the typeface check below would not catch that.
                this.ChangeTextAttributeForRenderTextIfNeed(locationForGlyph, indexOffset, false);
                // 假如位置在字体属性中，使用字体属性替代
                var nextDrawer = GetGlyphRunDrawerInLocation(locationForGlyph);
                GlyphRunTextDrawer useDrawer = drawer;
                if (nextDrawer != null)
                {
                    useDrawer = nextDrawer;
                }
                GlyphRunTextDrawer.GlyphInfo info = new GlyphRunTextDrawer.GlyphInfo(useDrawer.GlyphTypeface, c);
                // A zero width or height means the font has no usable glyph. Line breaks are
                // excluded because AddGlyphInfo records them as end-of-line marks and never adds
                // them as glyphs.
                if (!isEndofLine && (info.Width == 0 || info.Height == 0))
                {
                    // 降级渲染，找到平替字体
                    info = GetGlyphInfoInDefaultFont(c, useDrawer.FontStyleIndex);
                }

                // For a line break, the block and the next line start after the break characters:
                // with \r\n at composed 2 and 3 the location becomes 4, so the next line begins
                // with the character after \n.
                int locationForTextBlock = index + startIndex;
                if (endofLine != null)
                {
                    locationForTextBlock += endofLine.Length;
                }

                // A different typeface, for example after glyph fallback, or a switch into or out
                // of IME text closes the block, so each block keeps one typeface and one IME
                // state.
                if ((info.Typeface != null && !m_currentLine.currentTextBlock.Typeface.Equals(info.Typeface)) || m_currentLine.currentTextBlock.IsIMETextBlock != charInIME)
                {
                    double currentLocationFontSize = GetCurrentFontSizeInLocation(locationForGlyph);
                    m_currentLine.TextBlockEnd(info.Typeface, ref this.m_curTextBlockLength, locationForTextBlock, currentLocationFontSize, charInIME);
                    m_curTextBlockLength = 0;
                }
                AddGlyphInfo(info, drawer, endofLine, startIndex, locationForTextBlock, linkRange, linkLost, charInIME);

                // \r\n 占两个字符，跳过后面的\n
                if (endofLine != null && endofLine.Length == 2)
                {
                    index = index + 1;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("渲染节点内容出错", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Detects \r or \n at index and describes it as a one-character end-of-line block, or a
        /// two-character block when \r is directly followed by \n within text. The block's Location
        /// is index inside the given string, not the composed position.
        /// </summary>
        private bool CheckCharNeedToBreakLine(Char c, string text, int index, out TextBlock endofLine)
        {
            bool isEndofLine = false;
            endofLine = null;
            if (c == Convert.ToChar("\r") || c == Convert.ToChar("\n"))
            {
                endofLine = new TextBlock(null, index, 8);
                endofLine.Text = c + "";
                endofLine.Length = 1;
                if (c == Convert.ToChar("\r") && (index + 1) < text.Length
                    && text[index + 1] == Convert.ToChar("\n"))
                {
                    String str = new StringBuilder("\r\n").ToString();
                    endofLine.Text = str + "";
                    endofLine.Length = 2;
                }
                isEndofLine = true;
            }
            return isEndofLine;
        }
        /// <summary>
        /// 获取默认字体的字形信息
        /// </summary>
        /// <param name="c"></param>
        /// <param name="fontStyle"></param>
        /// <returns></returns>
        private GlyphRunTextDrawer.GlyphInfo GetGlyphInfoInDefaultFont(Char c, int fontStyle )
        {
            // Fallback chain for characters the chosen font cannot draw. It tries the default
            // typeface for the same style index when that index is within
            // FontUtil.default_typefaces, then FontUtil.final_typeface, and finally a space in
            // final_typeface so the character still takes up a glyph.
            GlyphRunTextDrawer.GlyphInfo glyphInfo = new GlyphRunTextDrawer.GlyphInfo();
            var list = FontUtil.default_typefaces;
            if(fontStyle < list.Count && fontStyle >= 0)
            {
                var typeface = list[fontStyle];
                glyphInfo = new GlyphRunTextDrawer.GlyphInfo(typeface, c);
            }

            if (glyphInfo.Width == 0 || glyphInfo.Height == 0)
            {
                // 找不到，使用最终兜底字体找符号
                var typeface = FontUtil.final_typeface;
                glyphInfo = new GlyphRunTextDrawer.GlyphInfo(typeface, c);
            }

            if (glyphInfo.Width == 0 || glyphInfo.Height == 0)
            {
                // 如果是还找不到，说明可能是换行符，返回空格的字形
                var typeface = FontUtil.final_typeface;
                glyphInfo = new GlyphRunTextDrawer.GlyphInfo(typeface, (char)32);
            }
            return glyphInfo;
        }

        /// <summary>
        /// Only ASCII a–z and A–Z count. The word-keeping wrap treats every other character,
        /// including digits and non-Latin letters, as a possible break point.
        /// </summary>
        private bool IsLetter(char ch)
        {
            //小写字母
            if (ch >= 'a' && ch <= 'z')
            {
                return true;
            }
            //大写字母
            if (ch >= 'A' && ch <= 'Z')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends one glyph to the current line and handles everything that can end a line: a line
        /// break, a line holding a table, or overflow of m_lineMaxWidth. On overflow inside an
        /// ASCII word it rebuilds the line so the partial word moves down, then calls itself again
        /// for the pending glyph. location is the composed position used for block and line bounds.
        /// </summary>
        private void AddGlyphInfo(GlyphRunTextDrawer.GlyphInfo info, GlyphRunTextDrawer drawer, TextBlock endofline, int startIndex,
            int location, Range linkRange, bool linkLost, bool charInIME)
        {
            try
            {
                // Format comes from Text coordinates: IME glyphs use the character before the
                // insertion point, and other glyphs are shifted back by the IME length through
                // GetAttributeIndex.
                var locationForFormat = location;
                if (charInIME)
                {
                    locationForFormat = Math.Max(InsertLocation - 1, 0);
                }
                locationForFormat = GetAttributeIndex(locationForFormat);
                var currLocationTypeface = GetCurrentGlyphTypeFaceInLocation(locationForFormat);
                var currLocationFontSize = GetCurrentFontSizeInLocation(locationForFormat);

                GlyphRunLine current = m_currentLine;
                if (endofline != null || current.isTableLine ||  (current.Width > 0 && current.Width + info.Width * currLocationFontSize > m_lineMaxWidth))
                {
                    current.EndofLineMark = endofline;
                    // The word-keeping rewrap applies only to width overflow; line breaks and
                    // table lines go straight to the plain line end below.
                    if (endofline == null && !current.isTableLine)
                    {
                        string lineText = current.Text;
                        // Scans the line text backwards from the last character down to position 1
                        // for the last non-letter. i stays at the last position when the line ends
                        // in a non-letter or has no non-letter after position 0, and it stays -1
                        // for an empty line.
                        int i = -1;
                        int start = current.Location;
                        if (current.Length > 0)
                        {
                            i = lineText.Length - 1;
                            for (int v = lineText.Length - 1; v > 0; v--)
                            {
                                if (!IsLetter(lineText[v]))
                                {
                                    i = v;
                                    break;
                                }
                            }
                        }
                        char c = info.Character;
                        m_curTextBlockLength = 0;
                        // Rewraps only when the incoming glyph is a letter and the last non-letter
                        // sits strictly inside the line. Example: line "hello wor" at 20 receiving
                        // 'l' gives i = 5 (the space), so "hello " stays and "wor" moves down. A
                        // one-word or one-character line is cut at the limit instead.
                        if (i != 0 && i != current.Length - 1 && IsLetter(c))
                        {
                            var currFontSize = GetFontSizeAtIndex(start);
                            //後半語切断を避けるには現在の行に属する最後のBlock～iまで次の行に移動させれば良い。
                            m_curTextBlockLength = 0;
                            // The old line stays in current as the source, and a fresh line with
                            // the same start is rebuilt from its first i + 1 positions.
                            m_currentLine = new GlyphRunLine(currFontSize, current.Typeface, start);
                            if (info.Typeface != null)
                            {
                                current.currentTextBlock.Typeface = info.Typeface;
                            }
                            // Re-adds positions 0 to i. A formula whose offset in the old line
                            // equals t is re-added as a formula. Other positions are laid out
                            // again as characters, with their link found by getLinkRangeAtIndex,
                            // and with start as startIndex so they keep their composed positions.
                            for (int t = 0; t < (i + 1); t++)
                            {
                                bool preLeaveBlock = false;   //是否有公式块停留
                                #region foreach (FormulaBlock block in current.FormulaBlocks)
                                foreach (FormulaBlock block in current.FormulaBlocks)
                                {
                                    if (block.Location + startIndex - start == t)
                                    {
                                        preLeaveBlock = true;
                                        AddFormula(block, start + t);
                                    }
                                }
                                #endregion
                                if (!preLeaveBlock)
                                {
                                    char c1 = current.Text[t];
                                    var range = getLinkRangeAtIndex(t + start, out bool cLinkLost);
                                    this.AddCharToLayout(c1, current.Text, drawer, start, ref t, range, cLinkLost);
                                }
                            }
                            // tailStart is the absolute location just after the kept prefix. For example,
                            // with start 20 and i 5, the prefix ends and the tail line starts at
                            // 26.
                            int tailStart = start + i + 1;
                            currFontSize = GetFontSizeAtIndex(tailStart);
                            if (info.Typeface != null)
                            {
                                m_currentLine.TextBlockEnd(info.Typeface, ref this.m_curTextBlockLength, tailStart, currFontSize, charInIME);
                            }
                            else
                            {
                                m_currentLine.TextBlockEnd(current.Typeface, ref this.m_curTextBlockLength, tailStart, currFontSize, charInIME);
                            }
                            // Commits the rebuilt prefix line; the tail line begins at the first
                            // letter of the moved word.
                            Addline(m_currentLine);
                            start = start + i + 1;

                            var currDatFontSize = GetFontSizeAtIndex(start);
                            m_currentLine = new GlyphRunLine(currDatFontSize, current.Typeface, start);
                            if (charInIME)
                            {
                                m_currentLine.currentTextBlock.IsIMETextBlock = true;
                            }
                            // Moves the characters after i, from composed start up to the old
                            // line's End, onto the new line, reading current.Text at t + i + 1. In
                            // the example, End 29 and start 26 move the three characters of "wor".
                            int len = current.End;
                            int k = i + 1;
                            for (int t = 0; t < (len - start); t++)
                            {
                                char c1 = current.Text[t + k];
                                var range = getLinkRangeAtIndex(start + t, out bool cLinkLost);
                                this.AddCharToLayout(c1, current.Text, drawer, start, ref t, range, cLinkLost);
                            }
                            // With the tail in place, the pending glyph is placed again; the new
                            // line is non-empty, so it wraps again if the moved word plus the
                            // glyph is still too wide.
                            this.AddGlyphInfo(info, drawer, endofline, startIndex, location, linkRange, linkLost, charInIME);
                            return;
                        }
                    }
                    // 结束前一行的Block
                    if (info.Typeface != null)
                    {
                        // Plain line end: close the open block at location, commit the line, and
                        // start a new line at location with that position's format. A line break
                        // is already stored as the finished line's EndofLineMark and is not added
                        // as a glyph.
                        m_currentLine.TextBlockEnd(info.Typeface, ref this.m_curTextBlockLength, location, currLocationFontSize, charInIME);
                    }
                    else
                    {
                        m_currentLine.TextBlockEnd(m_currentLine.Typeface, ref this.m_curTextBlockLength, location, currLocationFontSize, charInIME);
                    }
                    Addline(m_currentLine);
                    m_currentLine = new GlyphRunLine(currLocationFontSize, currLocationTypeface, location);
                    if (charInIME)
                    {
                        m_currentLine.currentTextBlock.IsIMETextBlock = true;
                    }
                    if(info.Typeface != null)
                    {
                        m_currentLine.currentTextBlock.Typeface = info.Typeface;
                    }
                    if (endofline != null)
                    {
                        return;
                    }
                }
                m_currentLine.currentTextBlock.isLink = false;
                m_currentLine.currentTextBlock.LinkLoss = false;
                m_currentLine.SetGlyphInfo(info, this.m_curTextBlockLength, charInIME);
                // Long runs are split: once the block's glyph counter exceeds 400, the block is
                // closed at this location and the next glyph goes into a new block with the same
                // format.
                if (this.m_curTextBlockLength > 400)
                {
                    m_currentLine.TextBlockEnd(currLocationTypeface, ref this.m_curTextBlockLength, location, currLocationFontSize, charInIME);
                }
                ++m_curTextBlockLength;
            }
            catch(Exception ex)
            {
                Logger.LogException("渲染节点内容出错", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Font size for a composed position: IME positions use the character before the insertion
        /// point, and other positions are mapped back to Text first.
        /// </summary>
        private double GetFontSizeAtIndex(int index)
        {
            int locationForFormat = index;
            if (isIMECharAtIndex(index))
            {
                locationForFormat = Math.Max(InsertLocation - 1, 0);
            }
            else
            {
                locationForFormat = GetAttributeIndex(index);
            }
            return GetCurrentFontSizeInLocation(locationForFormat);
        }

        /// <summary>
        /// Converts a composed position to a Text position by removing the IME length at or after
        /// InsertLocation. With InsertLocation 5 and 3 IME characters, composed 9 becomes 6 and
        /// composed 4 stays 4. Positions inside the IME span also shift, so callers handle IME
        /// positions first.
        /// </summary>
        private int GetAttributeIndex( int index)
        {
            // 如果在标记之后，需要判断IME输入的文字 哪些是处于属性当中的
            int locationForFormat = index;
            int indexOffset = 0;
            if (!string.IsNullOrEmpty(ImeTempText))
            {
                var imeRange = new Range(InsertLocation, ImeTempText.Length);
                if (locationForFormat >= InsertLocation)
                {
                    indexOffset = imeRange.Length;
                    locationForFormat -= indexOffset;
                }
            }
            return locationForFormat;
        }

        /// <summary>
        /// True when ContainLocation reports the composed position inside the IME span starting at
        /// InsertLocation; always false without IME text.
        /// </summary>
        private bool isIMECharAtIndex(int index)
        {
            if (!string.IsNullOrEmpty(ImeTempText))
            {
                var imeRange = new Range(InsertLocation, ImeTempText.Length);
                if (imeRange.ContainLocation(index))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a drag between two points to a character range. Points are clamped to non-negative
        /// coordinates and ordered. Lines strictly between them are taken whole, the start line
        /// from the start point to its end, and the end line from its start to the end point; a
        /// single line runs between the points. Formula IsSelected flags are cleared and
        /// SelectedFormulas is replaced first.
        /// </summary>
        public Range GetSelectedRange(Point startPoint, Point endPoint)
        {
            Range selectedRange = new Range();
            SelectedFormulas = new List<FormulaBlock>();
            foreach (var formulaBlock in Formulas ?? new List<FormulaBlock>())
            {
                formulaBlock.Formula.IsSelected = false;
            }

            startPoint = new Point(Math.Max(startPoint.X, 0), Math.Max(startPoint.Y, 0));
            endPoint = new Point(Math.Max(endPoint.X, 0), Math.Max(endPoint.Y, 0));

            int startLine = -1;
            int endLine = -1;

            this.GetStartLineAndEndLineIndex(ref startPoint, ref endPoint,
                ref startLine, ref endLine);
            
            // An index stays -1 when GetLineNumForPoint finds no line, as with an empty line list;
            // the empty Range is then returned.
            if (startLine == -1 || endLine == -1)
            {
                return selectedRange;
            }

            double h = 0;
            int i = 0;
            foreach (var line in GlyphRunLines)
            {
                if (i > startLine && i < endLine)
                {
                    selectedRange = selectedRange.Add(line.Range);
                }
                else
                {
                    if (startLine == endLine && startLine == i)
                    {
                        Range r = this.GetSelectionRectFromLine(line, startPoint, true, endPoint, true);
                        if (r.Length > 0)
                        {
                            selectedRange = selectedRange.Add(r);
                        }
                    }
                    else
                    {
                        if (i == startLine)
                        {
                            Range r = this.GetSelectionRectFromLineStart(line, startPoint);
                            if (r.Length > 0)
                            {
                                selectedRange = selectedRange.Add(r);
                            }

                        }
                        else if (i == endLine)
                        {
                            Range r = GetSelectionRectFromLineEnd(line, endPoint);
                            if (r.Length > 0)
                            {
                                selectedRange = selectedRange.Add(r);
                            }
                        }
                    }
                    // Lines past the end line end the walk.
                    if (i > endLine)
                    {
                        break;
                    }
                }
                h += line.Height;
                ++i;
            }

            return selectedRange;
        }

        /// <summary>
        /// Orders the two points so the start comes first, by line and then by X on the same line.
        /// The points are swapped together with their line numbers.
        /// </summary>
        private void GetStartLineAndEndLineIndex(ref Point startPoint, ref Point endPoint,
            ref int startLine, ref int endLine)
        {
            GetLineNumForPoint(startPoint, out startLine);
            GetLineNumForPoint(endPoint, out endLine);

            if (startLine > endLine || (startLine == endLine && startPoint.X > endPoint.X))
            {
                //switch
                Point tmpP = new Point(startPoint.X, startPoint.Y);
                startPoint = new Point(endPoint.X, endPoint.Y);
                endPoint = tmpP;
                int tmpS = startLine;
                startLine = endLine;
                endLine = tmpS;
            }
        }
        /// <summary>
        /// Finds the line whose vertical band holds pt. The test rect spans x from 0 to pt.X, so
        /// only Y matters for a non-negative X. Bands include both edges, so a boundary Y goes to
        /// the upper line, and a point below every line maps to the last one. With heights 20 and
        /// 20: Y 20 gives 0, and Y 30 or 500 gives 1.
        /// </summary>
        public void GetLineNumForPoint(Point pt, out int lineNum)
        {
            lineNum = -1;
            double lineStart = 0.0;
            double startX = 0.0;
            int count = this.GlyphRunLines.Count;
            int i = 0;
            foreach (GlyphRunLine l in this.GlyphRunLines)
            {
                bool lastLine = i == count - 1;
                Rect curRect = new Rect(startX, lineStart, pt.X - startX, l.Height);
                if (curRect.Contains(pt) || (lastLine && lineNum == -1 && pt.Y > lineStart))
                {
                    lineNum = i;
                    if (lineNum >= 0)
                    {
                        break;
                    }
                }
                lineStart += l.Height;
                i++;
            }
        }

        /// <summary>
        /// Builds one highlight rect per line that overlaps the range, each spanning the full line
        /// height at its vertical offset from GlyphRunLine.RenderYOffset. selectLength holds the
        /// range end. Lines outside [start, end) only add their height, and a zero-width result
        /// from a line is dropped.
        /// </summary>
        public List<Rect> GetSelectedRect(Range selectRange)
        {
            List<Rect> rect = new List<Rect>();

            double offsetY = GlyphRunLine.RenderYOffset;
            int selectStart = selectRange.Location;
            int selectLength = selectRange.Location + selectRange.Length;
            foreach (var line in GlyphRunLines)
            {
                if (line.Location >= selectLength || line.Location + line.Length <= selectStart)
                {
                    offsetY += line.Height;
                    continue;
                }
                var tmpRect = line.GetSelectedRect(selectRange);
                if (tmpRect.Width != 0)
                {
                    tmpRect = new Rect(tmpRect.X, offsetY, tmpRect.Width, line.Height);
                    rect.Add(tmpRect);
                }
                offsetY += line.Height;
            }
            return rect;
        }

        /// <summary>
        /// Used when moving the caret to another line: scans editPlace's line for the caret index
        /// whose edit point X is nearest idealPoint.X and writes it to editPlace.IndexAtLine and
        /// resultPoint. The search starts from the line start (IndexAtLine 0), and ties keep the
        /// earlier candidate.
        /// </summary>
        internal void GetOtherLineNearestPlace(TextPlace editPlace, double caretSize,
            Point idealPoint, out Point resultPoint)
        {
            editPlace.IndexAtLine = 0;
            int lineNum = editPlace.LineNum;
            GlyphRunLine curLine = GlyphRunLines[lineNum];
            int blockCount = curLine.Blocks.Count;
            int startLocation = curLine.Location;
            int tmpIndex = startLocation;
            var currentPoint = editPlace.GetEditPoint(caretSize);
            // The starting distance is signed: if idealPoint lies left of the line start it is
            // negative, no candidate can be closer, and the line start is kept.
            double distance = idealPoint.X - currentPoint.X;
            Point tmpPoint = currentPoint;

            var tmpPlace = new TextPlace(this.GlyphRunLines, this);
            tmpPlace.IndexAtLine = 0;
            tmpPlace.LineNum = lineNum;
            resultPoint = currentPoint;

            if (blockCount != 0)
            {
                for (int index = 0; index < blockCount; ++index)
                {
                    BlockBase block = curLine.Blocks[index];
                    if (block is TextBlock)
                    {
                        TextBlock textBlock = block as TextBlock;
                        for (int tmpCharIndex = 0; tmpCharIndex < textBlock.Length; ++tmpCharIndex)
                        {
                            // tmpIndex advances one position per character and one per formula; a
                            // character becomes a candidate only when tmpIndex lies inside this
                            // block.
                            if (tmpIndex >= textBlock.Location && tmpIndex < textBlock.End)
                            {
                                tmpPlace.IndexAtLine = tmpIndex - startLocation;
                                tmpPoint = tmpPlace.GetEditPoint(caretSize);
                                if (Math.Abs(tmpPoint.X - idealPoint.X) < distance)
                                {
                                    distance = Math.Abs(tmpPoint.X - idealPoint.X);
                                    resultPoint = tmpPoint;
                                    editPlace.IndexAtLine = tmpPlace.IndexAtLine;
                                }
                                // currentPoint is the line start and does not change in the loop,
                                // so when the line start already lies right of idealPoint the scan
                                // stops after the first character candidate.
                                if (currentPoint.X - idealPoint.X > 0)
                                {
                                    return;
                                }

                            }
                            ++tmpIndex;
                        }
                    }
                    else if (block is FormulaBlock)
                    {
                        // A formula occupies one position and is tested at its own index.
                        tmpPlace.IndexAtLine = tmpIndex - startLocation;
                        tmpPoint = tmpPlace.GetEditPoint(caretSize);
                        if (Math.Abs(tmpPoint.X - idealPoint.X) < distance)
                        {
                            distance = Math.Abs(tmpPoint.X - idealPoint.X);
                            resultPoint = tmpPoint;
                            editPlace.IndexAtLine = tmpPlace.IndexAtLine;
                        }
                        ++tmpIndex;
                    }
                }
            }
            //行尾
            tmpPoint.X = curLine.Width + curLine.X;
            // The line end is the last candidate, at X = line.X + Width. Its index is the
            // end-of-line mark's Location relative to the line start when the line ended with a
            // break, and otherwise the line length.
            if (Math.Abs(tmpPoint.X - idealPoint.X) < distance)
            {
                resultPoint = tmpPoint;
                if (curLine.EndofLineMark != null)
                {
                    editPlace.IndexAtLine = curLine.EndofLineMark.Location - startLocation;
                }
                else
                {
                    editPlace.IndexAtLine = curLine.Location + curLine.Length - startLocation;
                }
            }
        }

        public int MaxWidth { get; set; }

        /// <summary>
        /// Converts a point to a caret place. Lines are stacked from Y 0. A point over a line's
        /// content is resolved within that line, a point in the line's band but right of its
        /// content goes to the line end, and a point below all lines goes to the last line with X
        /// clamped to that line's end. Coordinates are clamped to non-negative first.
        /// </summary>
        public TextPlace GetEditPlace(Point startPoint)
        {
            startPoint = new Point(Math.Max(startPoint.X, 0), Math.Max(startPoint.Y, 0));

            var editPlace = new TextPlace(this.GlyphRunLines, this);
            editPlace.IndexAtLine = 0;
            double startHeight = 0;
            double startX = 0;
            int i = 0;
            foreach (var line in GlyphRunLines)
            {
                // curRect spans from x 0 to the line's right edge; maxxerRect spans from 0 to the
                // point's own X, so it holds any point within this line's band.
                Rect curRect = new Rect(startX, startHeight, line.X + line.Width, line.Height);
                Rect maxxerRect = new Rect(startX, startHeight, startPoint.X - startX, line.Height);
                editPlace.LineNum = GlyphRunLines.IndexOf(line);
                if (curRect.Contains(startPoint))
                {
                    //行内(包含最前或者最后)
                    GetEditPlaceInLine(line, new Point(startPoint.X, startHeight), ref editPlace);
                    return editPlace;
                }

                if (maxxerRect.Contains(startPoint))
                {
                    startX = line.X + line.Width;
                    GetEditPlaceInLine(line, new Point(startX, startHeight), ref editPlace);
                    return editPlace;
                }
                if (i == GlyphRunLines.Count - 1)
                {
                    if (startPoint.X > line.Width + line.X)
                    {
                        startX = line.Width + line.X;
                    }
                    else
                    {
                        startX = startPoint.X;
                    }
                    GetEditPlaceInLine(line, new Point(startX, startHeight), ref editPlace);
                    return editPlace;
                }
                startHeight += line.Height;
                i++;
            }
            return editPlace;
        }


        /// <summary>
        /// Start line of a multi-line selection: from the start point to past the line end.
        /// </summary>
        private Range GetSelectionRectFromLineStart(GlyphRunLine line, Point startPoint)
        {
            return this.GetSelectionRectFromLine(line, startPoint, true, default(Point), false);
        }

        /// <summary>
        /// End line of a multi-line selection: from line.X to the end point.
        /// </summary>
        private Range GetSelectionRectFromLineEnd(GlyphRunLine line, Point endPoint)
        {
            return this.GetSelectionRectFromLine(line, default(Point), false, endPoint, true);
        }

        /// <summary>
        /// Collects the characters, end-of-line mark, formulas and tables of one line between two X
        /// positions. Without a start the span begins at line.X. Without an end it reaches 20% of
        /// the line height past the right edge: a line at X 0, 100 wide and 20 high ends at 104.
        /// </summary>
        private Range GetSelectionRectFromLine(GlyphRunLine line, Point startPoint, bool needStart,
            Point endPoint, bool needEnd)
        {
            Range range = new Range();
            double startX = line.X;
            var ratio = 0.2;
            double lineEnd = line.Width + line.Height * ratio + line.X;
            if (needStart)
            {
                startX = startPoint.X;
            }
            if (needEnd)
            {
                lineEnd = endPoint.X;
            }

            // An empty line has no glyphs to hit, so its end-of-line mark is selected directly
            // when the span reaches 20% of the line height past line.X: for a 20-high line at X 0,
            // the end must be at least 4.
            if ((line.Blocks.Count == 0) && (line.EndofLineMark != null) &&
                lineEnd >= (line.Height * ratio + line.X))
            {
                range = range.Add(line.EndofLineMark.Range);
            }

            // The hit rect covers the full line height between the two X positions, so only
            // horizontal overlap decides what line.SelectedRect returns.
            Rect r = this.PointToRect(new Point(startX, 0), new Point(lineEnd, line.Height));
            List<FormulaBlock> selFormulas;
            List<TableBlock> selTables;
            line.SelectedRect(r, ref range, out selFormulas, out selTables);
            SelectedFormulas.AddRange(selFormulas);
            SelectedTables.AddRange(selTables);
            return range;
        }

        /// <summary>
        /// Builds a rect from two corners in any order by taking the smaller and larger X and Y;
        /// identical points give Rect.Empty rather than a zero-size rect.
        /// </summary>
        private Rect PointToRect(Point startPoint, Point endPoint)
        {
            if (startPoint.X == endPoint.X && startPoint.Y == endPoint.Y)
            {
                return Rect.Empty;
            }

            Point start = new Point();
            Point end = new Point();

            if (startPoint.X <= endPoint.X)
            {

                start.X = startPoint.X;
                end.X = endPoint.X;
            }
            else
            {
                end.X = startPoint.X;
                start.X = endPoint.X;
            }

            if (startPoint.Y <= endPoint.Y)
            {
                start.Y = startPoint.Y;
                end.Y = endPoint.Y;

            }
            else
            {
                end.Y = startPoint.Y;
                start.Y = endPoint.Y;
            }

            return new Rect(start, end);
        }

        /// <summary>
        /// Sets place.IndexAtLine, relative to the line's Location, from X alone. Points left of
        /// the first block or right of the last block snap to the line's first or last position,
        /// and an empty line gives 0.
        /// </summary>
        private void GetEditPlaceInLine(GlyphRunLine line, Point startPoint, ref TextPlace place)
        {
            double x = startPoint.X;
            place.IndexAtLine = 0;
            int lineStartLocation = 0;
            if (line.Blocks.Count != 0)
            {
                lineStartLocation = line.Location;
            }
            else
            {
                place.IndexAtLine = 0;
                return;
            }
            var lastBlock = line.Blocks.Last();
            var firstBlock = line.Blocks.First();
            if (x >= lastBlock.X + lastBlock.Width)
            {
                place.IndexAtLine = lastBlock.Location + lastBlock.Length - lineStartLocation;
                return;
            }
            else if (x <= firstBlock.X)
            {
                place.IndexAtLine = firstBlock.Location - lineStartLocation;
                return;
            }
            foreach (BlockBase block in line.Blocks)
            {
                if (block is TextBlock)
                {
                    TextBlock textBlock = block as TextBlock;
                    if (x >= (textBlock.X) && x <= (textBlock.X + textBlock.Width))
                    {
                        double currentBlockX = textBlock.X;
                        for (int index2 = 0; index2 < textBlock.Length; index2++)
                        {
                            try
                            {
                                var gpAWidth = textBlock.m_advanceWidths[index2];
                                // Inside a glyph, the left 60% of its advance places the caret
                                // before it and the rest places it after. Example: for a glyph at
                                // X 100 with advance 10, x 104 gives the index before it and x 107
                                // the index after it.
                                if (x >= currentBlockX && x < currentBlockX + gpAWidth * radio)
                                {
                                    place.IndexAtLine = index2 + (textBlock.Range.Location) - lineStartLocation;
                                    return;
                                }
                                else if (x > (currentBlockX + gpAWidth * radio) &&
                                    x <= currentBlockX + gpAWidth)
                                {
                                    place.IndexAtLine = index2 + (textBlock.Range.Location) -
                                       lineStartLocation + 1;
                                    return;
                                }
                                currentBlockX += gpAWidth;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else if (block is FormulaBlock)
                {
                    FormulaBlock formulaBlock = block as FormulaBlock;
                    // Formulas split at their midpoint: the left half places the caret before, the
                    // right half after. The loop continues, so a later text block containing x
                    // overrides this, and among formulas left of x the last one wins.
                    if (x > formulaBlock.X &&
                            x <= formulaBlock.X + formulaBlock.Width / 2)
                    {
                        place.IndexAtLine = formulaBlock.Location - formulaBlock.Line.Location;
                    }
                    else if (x > formulaBlock.X + formulaBlock.Width / 2)
                    {
                        place.IndexAtLine = formulaBlock.Location -
                                        formulaBlock.Line.Location + 1;
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Places a formula at a composed location: the open text block is closed there and the
        /// formula is scaled to the font size at the matching Text position. It moves to a new line
        /// when the current line is non-empty and either the formula would pass m_lineMaxWidth or
        /// the line holds a table.
        /// </summary>
        private void AddFormula(FormulaBlock formula, int location)
        {
            int locationForFormat = location;
            if (!string.IsNullOrEmpty(ImeTempText) && location >= InsertLocation)
            {
                locationForFormat = location - ImeTempText.Length;
            }
            var currLocationTypeface = GetCurrentGlyphTypeFaceInLocation(locationForFormat);
            var currLocationFontSize = GetCurrentFontSizeInLocation(locationForFormat);
            m_currentLine.TextBlockEnd(currLocationTypeface, ref this.m_curTextBlockLength, location, currLocationFontSize, false);

            // 设置公式的字号，按照文本库里字体设置的来

            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                // 设置公式的字体大小
                formula.Formula.Scale = currLocationFontSize;
            });

            // 获取竖直方向上的偏移
            var glyphTypeface = GetCurrentGlyphTypeFaceInLocation(locationForFormat);
            // Dispatcher.Invoke above runs synchronously, so Scale is already set when the size is
            // measured here against the typeface baseline; when Application.Current is null the
            // scale assignment is skipped.
            Size formulaSize = formula.GetFormulaSize(glyphTypeface.Baseline);
            if (m_currentLine.Width > 0)
            {
                if (m_currentLine.Width + formulaSize.Width > m_lineMaxWidth ||
                    m_currentLine.isTableLine)
                {
                    Addline(m_currentLine);
                    m_currentLine = new GlyphRunLine(currLocationFontSize, m_currentLine.Typeface, location);
                }
            }

            // The formula takes one position, so location + 1 is passed as the position after it.
            m_currentLine.AddVisualBlock(formula, ref m_curTextBlockLength, location + 1, currLocationFontSize);
        }
        /// <summary>
        /// Places a table on a line of its own: a non-empty current line is committed first, and
        /// isTableLine makes the next glyph or formula start a new line.
        /// </summary>
        private void AddTable(TableBlock table, int location)
        {
            int locationForFormat = location;
            if (!string.IsNullOrEmpty(ImeTempText) && location >= InsertLocation)
            {
                locationForFormat = location - ImeTempText.Length;
            }
            var currLocationTypeface = GetCurrentGlyphTypeFaceInLocation(locationForFormat);
            var currLocationFontSize = GetCurrentFontSizeInLocation(locationForFormat);
            m_currentLine.TextBlockEnd(currLocationTypeface, ref this.m_curTextBlockLength, location, currLocationFontSize, false);
            // 目标节点表格渲染
            if (m_currentLine.Width > 0)
            {
                Addline(m_currentLine);
                m_currentLine = new GlyphRunLine(currLocationFontSize, m_currentLine.Typeface, location);
            }
            location = location + 1;
            m_currentLine.AddVisualBlock(table, ref m_curTextBlockLength, location, currLocationFontSize);
            m_currentLine.isTableLine = true;
        }
        /// <summary>
        /// Commits a line and updates the totals. An empty line without an end-of-line mark is
        /// dropped unless the previous line ended with a break. For "ab\n", the empty line after
        /// the break is kept, while an empty first line is dropped.
        /// </summary>
        private void Addline(GlyphRunLine line)
        {
            bool ignore = false;
            if (line.Length <= 0 && line.EndofLineMark == null)
            {
                if (this.GlyphRunLines.Count > 0)
                {
                    if (GlyphRunLines.Last().EndofLineMark == null)
                    {
                        ignore = true;
                    }
                }
                else
                {
                    ignore = true;
                }
            }
            if (ignore)
            {
                return;
            }
            // Height is computed only now, after the gap is applied, and the end-of-line mark is
            // placed at the line's right edge.
            line.LineGap = m_lineGap;
            line.UpdateHeight();
            if (line.EndofLineMark != null)
            {
                line.EndofLineMark.SetXPositioninLine(line.Width);
            }

            m_TotalWidth = Math.Max(line.Width, m_TotalWidth);
            m_TotalHeight += line.Height;
            this.GlyphRunLines.Add(line);
        }

        /// <summary>
        /// Returns an empty, uncommitted line with the format at location and the current gap; the
        /// line itself starts at position 0 whatever location is.
        /// </summary>
        public GlyphRunLine createEmptyLine(int location)
        {
            var glyphTypeface = GetCurrentGlyphTypeFaceInLocation(location);
            return new GlyphRunLine(GetCurrentFontSizeInLocation(location), glyphTypeface, 0)
            {
                LineGap = m_lineGap
            };
        }
    }
}
