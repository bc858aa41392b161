/*
 * Lays out one line of rich text made of glyphs, inline formulas and tables, and answers geometry
 * questions about it. While the line is built, SetGlyphInfo appends glyphs to currentTextBlock,
 * and TextBlockEnd or AddVisualBlock closes that block into Blocks. Each append advances Width,
 * recomputes Height through UpdateHeight and extends Text, so Length always equals Text.Length.
 * Model positions run from Location to End, and every formula or table takes one position and one
 * placeholder space in Text. The caret and selection methods map between those positions and X
 * offsets inside the line.
 */
using ELLEDEX.Mind.FormulaLib.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    /// <summary>
    /// 每一行的布局。每一行都包含一堆内容。
    /// </summary>
    public class GlyphRunLine
    {
        /// <summary>
        /// 每一行都包含一堆字。
        /// </summary>
        internal List<BlockBase> Blocks { get;  set; }

        //最右边的换行符
        internal TextBlock EndofLineMark { get; set; }

        //获得字体的基本属性信息
        internal GlyphTypeface Typeface;

        /// <summary>
        /// Left edge of the line; GetSelectedRect uses it for whole-line selections and TextPlace
        /// starts the caret X from it, while each block keeps its own X offset set from Width when
        /// it is added.
        /// </summary>
        internal double X { get; set; }
        internal double Y { get; set; }
        /// <summary>
        /// Running sum of the widths of all glyphs, formulas and tables appended so far; it is also
        /// the X at which the next block is placed.
        /// </summary>
        internal double Width { get; set; }

        /// <summary>
        /// 所有文字对应的最大高度
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// 该行所有的text中，最大的字体。
        /// </summary>
        public double MaxFontSize { get; private set; } = 8;

        /// <summary>
        /// Extra vertical space that UpdateHeight adds on top of the largest ascent and descent,
        /// and that getEmptyLineHeight adds for lines without content.
        /// </summary>
        public double LineGap { get; set; }

        //if is a table line
        internal bool isTableLine { get; set; }

        /// <summary>
        /// Text block being filled by SetGlyphInfo. It is not in Blocks until TextBlockEnd closes
        /// it, so the three block-finding helpers check it separately, while GetContentWidthByRange
        /// and the selection methods see only closed blocks.
        /// </summary>
        internal TextBlock currentTextBlock;

        public static readonly double RenderYOffset = 1;

        /// <summary>
        /// Formulas and tables are kept here as well as in Blocks; the whole-line branch of
        /// GetSelectedRect walks only these two lists.
        /// </summary>
        internal List<FormulaBlock> FormulaBlocks { get;  set; }

        internal List<TableBlock> TableBlocks { get;  set; }

        /// <summary>
        /// Height starts at fontSize and stays there until the line has content, because
        /// UpdateHeight leaves it unchanged when no block qualifies; the first text block starts at
        /// the given model location and at X 0.
        /// </summary>
        public GlyphRunLine(double fontSize, GlyphTypeface typeface, int location)
        {
            this.Width = 0;
            this.Height = fontSize;
            this.Length = 0;
            this.Typeface = typeface;
            Blocks = new List<BlockBase>();
            currentTextBlock = new TextBlock(typeface, location, fontSize);
            currentTextBlock.SetXPositioninLine(Width);
            Text = "";
            this.Location = location;
            FormulaBlocks = new List<FormulaBlock>();
            TableBlocks = new List<TableBlock>();
        }

        /// <summary>
        /// Half-open model range [Location, End) covered by the line; the end-of-line mark has its
        /// own range and is counted separately by TextPlace and SelectedRect.
        /// </summary>
        internal Business.Model.Basic.Range Range => new Business.Model.Basic.Range(Location, Length);
        internal string Text { get; set; }
        internal int Location { get; set; }
        internal int Length { get; set; }
        internal int End => Location + Length; //同  Location + Range.Length
        /// <summary>
        /// 获取长为length文字占用宽度
        /// </summary>
        /// <param name="start">起始的位置,用来坐标定位座位定位 this.BlockList[start]</param>
        /// <param name="length"></param>
        public double GetContentWidthByRange(int start, int length = 1)
        {
            // A line with no closed blocks has nothing to measure: with an end-of-line mark it
            // reports a nominal width of 10% of Height (3 for a 30-high line), otherwise 0.
            if (Blocks.Count == 0)
            {
                if (EndofLineMark != null)
                {
                    return Height * 0.1;
                }
                return 0;
            }
            if (length <= 0)
                return 0;
            int lineStart = this.Location;
            double width = 0;
            // i is the next model position to measure and only advances when a block covering it
            // is found, so the scan depends on Blocks being in position order, as the add methods
            // append them. Example: a text block at [10,13) with advance widths 5, 6, 7, start 11
            // and length 2 gives 6 + 7 = 13.
            int i = start;

            for (int j = 0; j < Blocks.Count; j++)
            {
                var block = Blocks[j];
                if (block is TextBlock textBlock)
                {
                    // A position past this block leaves every iteration idle so the next block is
                    // tried; a position before the block means a gap, which stops the scan here
                    // with i unchanged, and no later block can add width either.
                    int location = textBlock.Range.Location;
                    int textlength = textBlock.Range.Length;
                    for (int l = 0; l < textBlock.Length; l++)
                    {
                        if (i >= start + length)
                            break;
                        if (i >= location && i < location + textlength)
                        {
                            //block.Text.Length the length of  text<not block>
                            int index = i - textBlock.Range.Location;
                            double adWidth = textBlock.m_advanceWidths[index];
                            width += adWidth;
                            i++;
                        }
                        else if (i < location)
                        { 
                            break;
                        }
                    }
                }
                else if (block is FormulaBlock || block is TableBlock)
                {
                    // A formula or table occupies one position and adds its whole Width only when
                    // i has reached exactly that position.
                    if (i >= start + length)
                        break;
                    if (i == block.Location)
                    {
                        width += block.Width;
                        i++;
                    }

                }
            }

            return width;
        }

        /// <summary>
        /// 获取该行的baseline基线
        /// </summary>
        /// <returns></returns>
        public double GetBaseline()
        {
            double y = 0;

            // The baseline comes from the block with the largest ascent and is moved down by half
            // the spare height to centre it; e.g. Height 30 and ascent 16 give 16 + (30 - 16) / 2
            // = 23. A formula is centred by its full height instead, and a table or a line with no
            // content yields 0.
            var baselineBlock = GetBaselineBlock();

            if (baselineBlock is TextBlock t)
            {
                var tBaseline = t.getBaseLine();
                y = tBaseline + (this.Height - tBaseline) / 2;
            }
            else if (baselineBlock is FormulaBlock f)
            {
                y = f.getBaseLine() + (this.Height - f.Height) / 2;
            }

            return y;
        }

        /// <summary>
        /// 获取距离顶部最大值的block。
        /// </summary>
        /// <returns></returns>
        protected BlockBase GetBaselineBlock()
        {
            // The strict comparison keeps the first block on ties; the open currentTextBlock
            // counts only when it has glyphs, and null is returned for a line with no content.
            double baselineMax = -1;
            BlockBase blockTop = null;
            if (Blocks != null && Blocks.Count > 0)
            {
                foreach (var b in Blocks)
                {
                    if (b.getBaseLine() > baselineMax)
                    {
                        baselineMax = b.getBaseLine();
                        blockTop = b;
                    }
                }
            }
            if (currentTextBlock.Length > 0)
            {
                if (blockTop == null)
                    blockTop = currentTextBlock;
                else if (currentTextBlock.getBaseLine() > blockTop.getBaseLine())
                    blockTop = currentTextBlock;
            }

            return blockTop;
        }

        /// <summary>
        /// 获取距离底部最大值的block。
        /// </summary>
        /// <returns></returns>
        protected BlockBase GetBaseLineBottomBlock()
        {
            // Same choice as GetBaselineBlock but by depth below the baseline, so the largest
            // ascent and the deepest descent may come from different blocks.
            double baselineHeightReserveMax = -1;
            BlockBase blockBottom = null;

            if (Blocks != null && Blocks.Count > 0)
            {
                foreach (var b in Blocks)
                {
                    if (b.getBaseLineBottom() > baselineHeightReserveMax)
                    {
                        baselineHeightReserveMax = b.getBaseLineBottom();
                        blockBottom = b;
                    }
                }
            }
            if (currentTextBlock.Length > 0)
            {
                if (blockBottom == null)
                    blockBottom = currentTextBlock;
                else if (currentTextBlock.getBaseLineBottom() > blockBottom.getBaseLineBottom())
                    blockBottom = currentTextBlock;
            }

            return blockBottom;
        }

        /// <summary>
        /// 获取Height最高的组件
        /// </summary>
        /// <returns></returns>
        protected BlockBase GetMaxHeightBlock()
        {
            // Fallback for UpdateHeight: the block with the greatest total Height, again including
            // a non-empty currentTextBlock.
            double heightMax = -1;
            BlockBase blockBottom = null;

            if (Blocks != null && Blocks.Count > 0)
            {
                foreach (var b in Blocks)
                {
                    if (b.Height > heightMax)
                    {
                        heightMax = b.Height;
                        blockBottom = b;
                    }
                }
            }
            if (currentTextBlock.Length > 0)
            {
                if (blockBottom == null)
                    blockBottom = currentTextBlock;
                else if (currentTextBlock.Height > blockBottom.Height)
                    blockBottom = currentTextBlock;
            }

            return blockBottom;
        }

        public void UpdateHeight()
        {
            // Height becomes the largest ascent plus the largest descent plus LineGap, e.g. 16 + 4
            // + 2 = 22; when neither block is found the tallest block is used, and on a line with
            // no content Height keeps its previous value.
            var topBlock = GetBaselineBlock();
            var bottomBlock = GetBaseLineBottomBlock();
            if (topBlock != null && bottomBlock != null)
            {
                this.Height = topBlock.getBaseLine();
                this.Height += bottomBlock.getBaseLineBottom();
                this.Height += LineGap;
            }
            else
            {
                var maxHeightBlock = GetMaxHeightBlock();
                if (maxHeightBlock != null)
                {
                    this.Height = maxHeightBlock.Height;
                    this.Height += LineGap;
                }
            }
        }

        public BlockBase GetBlockInLocation(int location, bool excludeFormulaBlock = false)
        {
            // location is relative to the line start and is turned into a model position. A text
            // block matches anywhere in [Location, End] inclusive, so a caret at a block's end
            // resolves to it and, on a boundary between two text blocks, the earlier one wins; a
            // formula or table matches only when the caret sits right after its single position,
            // and excludeFormulaBlock makes formulas never match.
            int modelLocation = location + this.Location;
            if (null != Blocks && Blocks.Count > 0)
            {
                foreach (var b in Blocks)
                {
                    if (b is TextBlock textBlock)
                    {
                        if (modelLocation < textBlock.Range.Location || modelLocation > textBlock.Range.End)
                        {
                            continue;
                        }
                        return textBlock;
                    }
                    else if (b is FormulaBlock formulaAtom && !excludeFormulaBlock)
                    {
                        if (modelLocation != formulaAtom.Location + 1)
                        {
                            continue;
                        }
                        return formulaAtom;
                    }
                    else if (b is TableBlock tableBlock)
                    {
                        if (modelLocation == tableBlock.Location + 1)
                        {
                            return tableBlock;
                        }
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// IME：输入法
        /// </summary>
        /// <param name="glyphInfo"></param>
        /// <param name="index"></param>
        /// <param name="charInIME"></param>
        public void SetGlyphInfo(GlyphRunTextDrawer.GlyphInfo glyphInfo, int index, bool charInIME)
        {
            // The glyph goes into the open text block; Width grows by its measured width, Height
            // is recomputed to fit it, and Text gains the character so that Length follows
            // Text.Length.
            var currentWidth = currentTextBlock.SetGlyphInfo(glyphInfo, index, currentTextBlock.FontSize);
            // The flag is overwritten for every glyph, so the latest glyph's IME state applies to
            // the whole open block.
            currentTextBlock.IsIMETextBlock = charInIME;

            // MaxFontSize only grows and never drops below its initial 8.
            if (currentTextBlock.FontSize > MaxFontSize)
            {
                MaxFontSize = currentTextBlock.FontSize;
            }
            Width += currentWidth.Width;

            UpdateHeight();

            Text += glyphInfo.Character.ToString();
            Length = Text.Length;

        }

        internal void AddVisualBlock(BlockBase visualBlock, ref int currentStartIndex, int location, double fontSize)
        {
            // The visual block is placed at the current right edge before Width moves past it.
            visualBlock.SetXPositioninLine(Width);
            visualBlock.Line = this;
            Width += visualBlock.Width;

            UpdateHeight();

            if (visualBlock is FormulaBlock formulaBlock)
            {
                if (FormulaBlocks == null)
                {
                    FormulaBlocks = new List<FormulaBlock>();
                }
                FormulaBlocks.Add(formulaBlock);
            }
            else if (visualBlock is TableBlock tableBlock)
            {
                if (TableBlocks == null)
                {
                    TableBlocks = new List<TableBlock>();
                }
                TableBlocks.Add(tableBlock);
            }


            //end old currentTextBlock
            this.Length++;

            // The open text block is closed before the visual block is added, which keeps Blocks
            // in left-to-right order; the new text block starts at Width, which already includes
            // the visual block. The one position taken by the formula or table is matched by the
            // placeholder space added to Text.
            TextBlockEnd(Typeface, ref currentStartIndex, location, fontSize);
            AddBlock(visualBlock);

            Text += " ";
        }

        /// <summary>
        /// new a currentTextBlock
        /// 正常的文本块结束。返回一个新的当前文本块。
        /// </summary>
        /// <param name="fontSize"></param>
        public void TextBlockEnd(GlyphTypeface typeface, ref int currentStartIndex, int location, double fontSize = 8, bool charInIME = false)
        {
            // An empty open block is dropped rather than stored; the replacement starts at the
            // given model location and at X = Width, and the caller's currentStartIndex is reset
            // to 0 through the ref parameter.
            if (currentTextBlock.Length > 0)
                AddBlock(currentTextBlock);

            currentTextBlock = new TextBlock(typeface, location, fontSize);
            currentTextBlock.IsIMETextBlock = charInIME;
            currentTextBlock.SetXPositioninLine(Width);
            currentStartIndex = 0;
        }

        public void AddBlock(BlockBase block)
        {
            if (Blocks == null)
            {
                Blocks = new List<BlockBase>();
            }
            Blocks.Add(block);
            // Every stored block gets a back-reference to this line.
            block.Line = this;
        }

        #region Select
        public Rect GetSelectedRect(Business.Model.Basic.Range selectRange)
        {
            // Only the horizontal extent of the selection in this line is computed; the returned
            // Rect has Y and height 0. minX starts at MaxValue and maxX at 0 so that any covered
            // block narrows them.
            double minX = double.MaxValue;
            double maxX = 0;
            int rangeStart = selectRange.Location;
            int rangeEnd = selectRange.Location + selectRange.Length;

            // When the selection spans the whole line, its full width is taken and each formula or
            // table is marked selected, and those not totally covered are trimmed off by
            // SelectFormulaBlock.
            if (rangeStart <= this.Location && rangeEnd >= this.End)
            {
                //整行都被选中
                minX = X;
                maxX = X + Width;
                foreach (var f in FormulaBlocks)
                {
                    SelectFormulaBlock(f, ref minX, ref maxX);
                }
                foreach (var f in TableBlocks)
                {
                    SelectFormulaBlock(f, ref minX, ref maxX);
                }
            }
            else
            {
                // Otherwise blocks are visited in position order; fully covered formulas and
                // tables are marked selected but widen the extent only when their own cover type
                // is TotalCover.
                var listOrder = Blocks.OrderBy(p => p.Location).ToList();
                foreach (var atom in listOrder)
                {
                    //遍历，判断范围是否覆盖
                    if (rangeStart <= (atom.Location) && rangeEnd >= (atom.End))
                    {
                        //完全被选中
                        if (atom is FormulaBlock f)
                        {
                            f.Formula.IsSelected = true;
                            if (f.Formula.SelectCoverType != Constant.Enums.SelectCoverType.TotalCover)
                                continue;
                        }
                        if (atom is TableBlock t)
                        {
                            t.Table.IsSelected = true;
                            if (t.Table.SelectCoverType != Constant.Enums.SelectCoverType.TotalCover)
                                continue;
                        }
                        minX = Math.Min(minX, atom.X);
                        maxX = Math.Max(maxX, atom.X + atom.Width);
                    }
                    else if (atom is TextBlock t
                         && t.Location < rangeEnd
                         && t.Location + t.Length > rangeStart)
                    {
                        //部分选中
                        int s = Math.Max(rangeStart, t.Location);
                        // For a partly selected text block, left adds the advance widths before
                        // the selection start and right adds those inside it. Example: a block at
                        // 10 with widths 5, 6, 7 and range [11,13) gives s 11, e 13, left = X + 5
                        // and right = X + 5 + 13.
                        int e = Math.Min(rangeEnd, t.Location + t.Length);
                        double left = t.X;
                        double right;

                        for (int j = 0; j < s - t.Location; j++)
                        {
                            left += t.m_advanceWidths[j];
                        }
                        right = left;

                        for (int j = s - t.Location; j < e - t.Location; j++)
                        {
                            right += t.m_advanceWidths[j];
                        }

                        minX = Math.Min(minX, left);
                        maxX = Math.Max(maxX, right);

                    }
                }

            }

            // When nothing was covered, maxX stays below minX and the result collapses to an empty
            // rect at 0.
            if (maxX < minX)
            {
                maxX = minX = 0;
            }

            Rect rect = new Rect(minX, 0, maxX - minX, 0);

            return rect;
        }

        private void SelectFormulaBlock(BlockBase visualBlock, ref double minX, ref double maxX)
        {
            // Marks the formula or table selected; unless it is totally covered, its width is
            // taken off the left side when it starts the line and off the right side in every
            // other case.
            var selectCoverType = Constant.Enums.SelectCoverType.TotalCover;
            if (visualBlock is FormulaBlock f)
            {
                selectCoverType = f.Formula.SelectCoverType;
                f.Formula.IsSelected = true;
            }
            else if (visualBlock is TableBlock t)
            {
                selectCoverType = t.Table.SelectCoverType;
                t.Table.IsSelected = true;
            }

            if (selectCoverType == Constant.Enums.SelectCoverType.TotalCover)
                return;

            //Empty   HalfCover
            if (visualBlock.Location == Location)
            {
                minX += visualBlock.Width;
            }
            else
            {
                maxX -= visualBlock.Width;
            }
        }

        /// <summary>
        /// 选中公式的判定
        /// </summary>
        /// <param name="selectedRect"></param>
        /// <param name="selectRange"></param>
        /// <param name="selectedFormulas"></param>
        /// <param name="selectedTables"></param>
        public void SelectedRect(Rect selectedRect, ref Business.Model.Basic.Range selectRange, out List<FormulaBlock> selectedFormulas, out List<TableBlock> selectedTables)
        {

            // Hit-tests a rectangle against the blocks from left to right and grows selectRange by
            // what it covers. contantSelected turns true at the first hit and rangeSelecteOver at
            // the first miss after it, so only one contiguous run of the line is collected.
            double left = selectedRect.X;
            double right = selectedRect.Right;
            // A text block that ends the line also pulls in the end-of-line mark when the
            // rectangle reaches 20% of the block's height past its right edge; e.g. a height of 20
            // needs 4 more units.
            double amendmentRate = 0.2;
            bool rangeSelecteOver = false;
            bool contantSelected = false;
            selectedFormulas = new List<FormulaBlock>();
            selectedTables = new List<TableBlock>();

            foreach (var block in Blocks)
            {
                if (rangeSelecteOver)
                    break;

                if (block is TextBlock textBlock)
                {
                    if (textBlock.X >= left && textBlock.X + textBlock.Width <= right)
                    {
                        //完全覆盖
                        if (!contantSelected)
                            contantSelected = true;

                        selectRange = selectRange.Add(textBlock.Range);
                        //完全覆盖， 并尝试把行尾添加进去
                        if (textBlock.Location + textBlock.Length == this.Location + this.Length
                            && this.EndofLineMark != null
                            && textBlock.X + textBlock.Width + textBlock.Height * amendmentRate <= right)
                        {
                            selectRange = selectRange.Add(this.EndofLineMark.Range);
                        }

                    }
                    else
                    {
                        // A block wholly outside the rectangle ends the run once something is
                        // selected; before that it still goes through the glyph scan, which finds
                        // nothing.
                        if (textBlock.X >= right || textBlock.X + textBlock.Width < left)
                        {
                            if (contantSelected)
                            {
                                rangeSelecteOver = true;
                                break;
                            }
                        }

                        //部分覆盖 精确执行。
                        double left2X = textBlock.X;
                        // startIndex is 0 when the run began in an earlier block, so this block is
                        // taken from its first glyph; otherwise it is the first glyph
                        // GlyphAtIndexContainXPosition accepts. endIndex is the first glyph
                        // rejected after that, or the block length when none is, and both are
                        // shifted by textBlock.Location when added.
                        int startIndex = -1;
                        if (contantSelected)
                            startIndex = 0;

                        int endIndex = -1;

                        for (int i = 0; i < textBlock.Length; i++)
                        {
                            try
                            {

                                double width = textBlock.m_advanceWidths[i];
                                if (textBlock.GlyphAtIndexContainXPosition(i, left2X, left, right))
                                {
                                    if (!contantSelected)
                                    {
                                        contantSelected = true;
                                        startIndex = i;
                                    }
                                }
                                else if (contantSelected)
                                {
                                    endIndex = i;
                                    rangeSelecteOver = true;
                                    break;
                                }
                                left2X += width;
                            }
                            catch (Exception)
                            {

                            }
                        }
                        if (!rangeSelecteOver)
                        {
                            endIndex = textBlock.Length;
                        }
                        if (startIndex != -1 && endIndex != -1 && endIndex > startIndex)
                        {
                            selectRange = selectRange.Add(new Business.Model.Basic.Range(startIndex + textBlock.Location, endIndex - startIndex));
                        }

                        //完全覆盖， 并尝试把行尾添加进去
                        if (textBlock.Location + textBlock.Length == this.Location + this.Length
                            && this.EndofLineMark != null
                            && textBlock.X + textBlock.Width + textBlock.Height * amendmentRate <= right)
                        {
                            selectRange = selectRange.Add(this.EndofLineMark.Range);
                        }

                    }
                }
                else if (block is FormulaBlock formula)
                {
                    // Formulas and tables are hit-tested by rectangle overlap and add their single
                    // position; the first miss after a hit ends the run here as well.
                    if (IsSelectedFormula(selectedRect, formula))
                    {
                        if (!contantSelected)
                        {
                            contantSelected = true;
                        }
                        selectedFormulas.Add(formula);
                        formula.Formula.IsSelected = true;
                        selectRange = selectRange.Add(new Business.Model.Basic.Range(formula.Location, 1));
                    }
                    else if (contantSelected)
                    {
                        rangeSelecteOver = true;
                        break;
                    }
                }
                else if (block is TableBlock tableBlock)
                {
                    if (IsSelectedTable(selectedRect, tableBlock))
                    {
                        if (!contantSelected)
                            contantSelected = true;
                        selectedTables.Add(tableBlock);

                        tableBlock.Table.IsSelected = true;
                        selectRange = selectRange.Add(new Business.Model.Basic.Range(tableBlock.Location, 1));
                    }
                    else if (contantSelected)
                    {
                        rangeSelecteOver = true;
                        break;
                    }

                }
            }
        }

        private bool IsSelectedFormula(Rect selectRect, FormulaBlock formulaAtom)
        {
            //验证公式是否包含在选区里面
            var _formulaAtomStartPoint = new System.Windows.Point(formulaAtom.X, 0);
            var _formulaVisual = formulaAtom.Formula;
            // The formula's rect is placed at its X in the line with top 0, so selectRect must use
            // the same line-local coordinates; any overlap counts as selected.
            Size formulaAtomSize = new Size(formulaAtom.Formula.FormulaWidth, formulaAtom.Formula.FormulaHeight);
            Rect formulaRect = new Rect(_formulaAtomStartPoint, formulaAtomSize);
            if (selectRect.IntersectsWith(formulaRect))
            {
                return true;
            }
            return false;
        }

        private bool IsSelectedTable(Rect selectRect, TableBlock tableBlock)
        {
            //验证表格是否包含在选区里面
            var _formulaAtomStartPoint = new System.Windows.Point(tableBlock.X, 0);
            var _formulaVisual = tableBlock.Table;
            // A table uses its own Size at its X with top 0, and the same overlap rule.
            Size formulaAtomSize = new Size(_formulaVisual.Size.Width, _formulaVisual.Size.Height);
            Rect formulaRect = new Rect(_formulaAtomStartPoint, formulaAtomSize);
            if (selectRect.IntersectsWith(formulaRect))
            {
                return true;
            }
            return false;
        }
        #endregion

        public override string ToString()
        {
            // The range is printed half-open as [Location, End).
            return $"{this.GetType().Name}:Rect[{(int)this.X},{(int)this.Y},{this.Width},{this.Height}],Range:[{this.Location},{this.End}),Text(\"{this.Text}\")";
        }

        public void DrawBorder(DrawingContext dc, double X, double Y, Brush brush)
        {
            // The X and Y parameters, not the line's own X and Y, position the outline, drawn with
            // a 2-unit pen around Width by Height.
            var pen = new Pen(brush, 2);
            System.Windows.Point p1, p2, p3, p4;
            p1 = new System.Windows.Point(X, Y);
            p2 = new System.Windows.Point(X + this.Width, Y);
            p3 = new System.Windows.Point(X + this.Width, Y + this.Height);
            p4 = new System.Windows.Point(X, Y + this.Height);
            dc.DrawLine(pen, p1, p2);
            dc.DrawLine(pen, p2, p3);
            dc.DrawLine(pen, p3, p4);
            dc.DrawLine(pen, p4, p1);
        }

        public void DrawBaseLine(DrawingContext dc, double X, double Y, double baseLine, Brush brush)
        {
            var pen = new Pen(brush, 1);
            System.Windows.Point p1, p2;
            // baseLine is an offset from Y, such as the value returned by GetBaseline.
            p1 = new System.Windows.Point(X, Y + baseLine);
            p2 = new System.Windows.Point(X + this.Width, Y + baseLine);
            dc.DrawLine(pen, p1, p2);
        }

        /// <summary>
        /// Sample character used to measure lines that have no glyphs of their own.
        /// </summary>
        static char EmptyChar = '1';

        public double getEmptyLineHeight()
        {
            var glyphInfo = new GlyphRunTextDrawer.GlyphInfo(this.Typeface, EmptyChar);
            // The sample glyph's height is scaled by Height, which on a line without content is
            // still the constructor's fontSize, and LineGap is added on top.
            return glyphInfo.Height * this.Height + LineGap;
        }
        public double getEmptyCaretSize()
        {
            var glyphInfo = new GlyphRunTextDrawer.GlyphInfo(this.Typeface, EmptyChar);
            return glyphInfo.Height * this.Height;
        }
        public double getEmptyLineBaseline()
        {
            new GlyphRunTextDrawer.GlyphInfo(this.Typeface, EmptyChar);
            // The typeface baseline is scaled by Height in the same way as getEmptyLineHeight.
            return this.Typeface.Baseline * this.Height;
        }

        public bool IsTable()
        {
            // True only when every closed block is a table, which also holds for a line with no
            // blocks, so TextPlace.GetEditPoint keeps the caret at the top of such lines too.
            foreach (var block in this.Blocks)
            {
                if (!(block is TableBlock))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
