/*
 * Measures and paints rich formula text in WPF: plain runs become glyph runs, formula and table
 * blocks are placed inline, and per-range foreground and background colours, links, underlines and
 * strike-through lines are drawn over them. MeasureSize copies a GlyphFormulaText's content and
 * attribute lists into its TextLayout, widens the width limit to fit the widest formula or table,
 * lays out, and then shifts each line for alignment. DrawFormulaText first locates the IME
 * composition text. It then walks the laid-out lines: for each text block it paints the
 * background, mark lines, link underlines and glyphs in that order, and it hands formulas and
 * tables to their own Render. Attribute ranges do not count IME text, so every helper shifts
 * ranges by the IME length for blocks that lie after it. A single GlyphRun field is rebuilt for
 * each slice by generateGlyphRun and then positioned and drawn by DrawGlyph, so those two calls
 * must come in pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;

namespace ELLEDEX.Mind.FormulaLib.Drawer
{
    /// <summary>
    /// Holds one font (a GlyphTypeface plus its Typeface), a line gap and the IME state found
    /// during the last draw pass; instances come from the Create factories, which return null when
    /// no glyph typeface is available.
    /// </summary>
    public sealed class GlyphRunTextDrawer
    {
        #region struct GlyphInfo

        /// <summary>
        /// Glyph index and advance metrics of one character in a given GlyphTypeface.
        /// </summary>
        public struct GlyphInfo
        {
            public readonly ushort Index;
            public readonly double Width;
            public readonly double Height;
            public readonly GlyphTypeface Typeface;
            public readonly char Character;

            /// <summary>
            /// Looks c up in the typeface's character map; when it is absent every field keeps its
            /// default (index 0, zero width and height, null Typeface, '\0' Character), so a null
            /// Typeface marks a character without a glyph.
            /// </summary>
            public GlyphInfo(GlyphTypeface typeface, char c)
            {
                // Clearing the whole struct first gives every readonly field a value before the
                // early return below.
                this = new GlyphInfo();
                var cmap = typeface.CharacterToGlyphMap;
                var width = typeface.AdvanceWidths;
                var height = typeface.AdvanceHeights;

                ushort ci;
                // TryGetValue handles characters the font lacks without an exception.
                if (!cmap.TryGetValue(c, out ci))
                {
                    Index = 0;
                    Width = 0;
                    Height = 0;
                    Typeface = null;
                    return;
                }

                // GlyphTypeface advance widths and heights are relative to the em size, not device
                // units.
                var cw = width[ci];
                var ch = height[ci];

                Index = ci;
                Width = cw;
                Height = ch;
                Typeface = typeface;
                Character = c;
            }
        }

        #endregion

        #region class ListWrapper

        /// <summary>
        /// Read-only IList view over the first size elements of an array, the shape GlyphRun's
        /// constructor takes for glyph indexes and advance widths. Only Count, the indexer getter,
        /// CopyTo and enumeration work; every mutating member, Contains, IndexOf and even
        /// IsReadOnly throw NotSupportedException.
        /// </summary>
        public sealed class ListWrapper<T> : IList<T>
        {
            private T[] m_array;
            private int m_size;

            /// <summary>
            /// size is stored as given and is not checked against array.Length.
            /// </summary>
            public ListWrapper(T[] array, int size)
            {
                m_array = array;
                m_size = size;
            }

            /// <summary>
            /// Reads straight from the backing array, so the index is bounded by the array's length
            /// rather than by m_size.
            /// </summary>
            public T this[int index]
            {
                get
                {
                    return m_array[index];
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public int Count
            {
                get { return m_size; }
            }

            /// <summary>
            /// Copies exactly m_size items from the start of the backing array into array,
            /// beginning at arrayIndex.
            /// </summary>
            public void CopyTo(T[] array, int arrayIndex)
            {
                Array.Copy(m_array, 0, array, arrayIndex, m_size);
            }

            /// <summary>
            /// SetArray and SetSize change the view in place and independently, so whoever calls
            /// them keeps m_size within the new array's length.
            /// </summary>
            public void SetArray(T[] array)
            {
                m_array = array;
            }

            public void SetSize(int size)
            {
                m_size = size;
            }

            #region NotSupported

            public bool IsReadOnly
            {
                get { throw new NotSupportedException(); }
            }

            public void Add(T item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(T item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Enumerates the whole backing array rather than the first Count items;
            /// generateGlyphRun sizes its arrays to exactly the count, so the two agree there.
            /// </summary>
            public System.Collections.Generic.IEnumerator<T> GetEnumerator()
            {
                return m_array.Cast<T>().GetEnumerator();
            }

            public int IndexOf(T item)
            {
                throw new NotSupportedException();
            }

            public void Insert(int index, T item)
            {
                throw new NotSupportedException();
            }

            public bool Remove(T item)
            {
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return m_array.Cast<T>().GetEnumerator();
            }

            #endregion
        }

        #endregion

        #region private data

        /// <summary>
        /// Non-public GlyphRun init-state properties, looked up once per type; their setters are
        /// turned into delegates below so DrawGlyph can reopen an already built GlyphRun for one
        /// property change.
        /// </summary>
        private static readonly PropertyInfo isInitializingPropertyInfo =
            typeof (GlyphRun).GetProperty("IsInitializing", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// GetSetMethod(true) returns the setter even though it is non-public.
        /// </summary>
        private static readonly MethodInfo isInitializingSetMethod = isInitializingPropertyInfo.GetSetMethod(true);

        private static readonly PropertyInfo isInitializedPropertyInfo =
            typeof (GlyphRun).GetProperty("IsInitialized", BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly MethodInfo isInitializedSetMethod = isInitializedPropertyInfo.GetSetMethod(true);

        /// <summary>
        /// Run built by the latest generateGlyphRun call and drawn by the next DrawGlyph call; one
        /// instance is shared across every block of a draw pass.
        /// </summary>
        private GlyphRun m_glyphRun;
        internal readonly GlyphTypeface GlyphTypeface;
        private readonly double m_baseline;
        /// <summary>
        /// Extra line spacing handed to TextLayout.Layout on each MeasureSize call.
        /// </summary>
        private readonly double m_lineGap;
        /// <summary>
        /// The font name given to Create, or the typeface's FontFamily.Source for the Typeface
        /// overload.
        /// </summary>
        public readonly string FontName;
        public readonly int FontStyleIndex;

        /// <summary>
        /// Open-instance delegates over the reflected setters: the GlyphRun to change is the first
        /// argument, so one delegate serves every run without a reflective Invoke per call.
        /// </summary>
        private readonly Action<GlyphRun, bool> setIsInitializing =
            (Action<GlyphRun, bool>) isInitializingSetMethod.CreateDelegate(typeof (Action<GlyphRun, bool>));

        private readonly Action<GlyphRun, bool> setIsInitialized =
            (Action<GlyphRun, bool>) isInitializedSetMethod.CreateDelegate(typeof (Action<GlyphRun, bool>));

        private ushort[] m_glyphIndexes = new ushort[1];
        private ListWrapper<ushort> m_glyphIndexesList;
        private double[] m_advanceWidths = new double[1];
        private ListWrapper<double> m_advanceWidthsList;

        /// <summary>
        /// IME text block with the smallest Location across all lines, or null when there is none;
        /// set by CheckAndUpdateIMEBlockInfo and read by every range-matching helper during the
        /// same draw pass.
        /// </summary>
        private TextBlock IMETextBlock;
        /// <summary>
        /// Sum of Length over all IME text blocks; attribute ranges move by this amount for text
        /// blocks that lie after IMETextBlock.
        /// </summary>
        private int IMELength;

        #endregion

        /// <summary>
        /// Both Create overloads set this to the Typeface the GlyphTypeface was taken from.
        /// </summary>
        public Typeface Typeface { get; set; }

        public Brush LinkColor { get; set; } = new SolidColorBrush(Colors.Blue);

        #region constructor

        /// <summary>
        /// Reached only through create; the typeface baseline is cached at construction.
        /// </summary>
        private GlyphRunTextDrawer(string fontName, int styleIndex, GlyphTypeface typeface, double lineGap)
        {
            FontStyleIndex = styleIndex;
            GlyphTypeface = typeface;
            m_baseline = typeface.Baseline;
            m_lineGap = lineGap;
            FontName = fontName;
        }

        /// <summary>
        /// Builds a Typeface from a font name and style index through FontUtil; returns null when
        /// that fails or when the typeface yields no GlyphTypeface, so callers must check the
        /// result.
        /// </summary>
        public static GlyphRunTextDrawer Create(string fontName, int styleIndex, double lineGap)
        {
            var newTypeface = FontUtil.CreateTypeface(fontName, styleIndex);
            if (newTypeface == null)
                return null;
            GlyphTypeface glyphTypeface;
            if (!newTypeface.TryGetGlyphTypeface(out glyphTypeface))
                return null;
            var drawer = create(fontName, styleIndex, glyphTypeface, lineGap);
            drawer.Typeface = newTypeface;
            return drawer;
        }

        /// <summary>
        /// Same as the name overload, but starts from an existing Typeface and records its family
        /// Source as FontName; face is dereferenced at once, so it must not be null.
        /// </summary>
        public static GlyphRunTextDrawer Create(Typeface face, int styleIndex, double lineGap)
        {
            GlyphTypeface glyphTypeface;
            if (!face.TryGetGlyphTypeface(out glyphTypeface))
                return null;
            var drawer = create(face.FontFamily.Source, styleIndex, glyphTypeface, lineGap);
            drawer.Typeface = face;
            return drawer;
        }

        private static GlyphRunTextDrawer create(string fontName, int styleIndex, GlyphTypeface typeface, double lineGap)
        {
            return new GlyphRunTextDrawer(fontName, styleIndex, typeface, lineGap);
        }

        #endregion

        #region formula text 相关操作

        /// <summary>
        /// Lays out formulaText in its own TextLayout and returns the overall size, and also writes
        /// EditPlace, TotalWidth and TotalHeight back onto formulaText.
        /// </summary>
        public Size MeasureSize(GlyphFormulaText formulaText, int widthLimit)
        {
            var text = formulaText.Text;
            var formulaBlocks = formulaText.Formulas;
            var tableBlocks = formulaText.TableBlocks;
            var textLayout = formulaText.TextLayout;
            // Alignment, insert location, IME text and every attribute list are copied on each
            // call, so the layout picks up any change made to formulaText since the last measure.
            textLayout.textAlignment = formulaText.Alignment;
            textLayout.InsertLocation = formulaText.InsertLocation;
            textLayout.Formulas = formulaBlocks;
            textLayout.Tables = tableBlocks;
            textLayout.Text = text;
            textLayout.ImeTempText = formulaText.IMEText;
            textLayout.LinkInfos = formulaText.LinkInfos;
            textLayout.FgColorInfos = formulaText.FgColorInfos;
            textLayout.BgColorInfos = formulaText.BgColorInfos;
            textLayout.TextAttributeInfos = formulaText.TextAttributeInfos;

            Size result;
            try
            {
                // widthLimit is raised to one more than the truncated width of the widest formula
                // or table, so the limit handed to Layout is at least as wide as each of them; for
                // example a limit of 100 with a 120.4-wide formula becomes 121. An exception while
                // sizing blocks returns an empty Size without laying out or updating formulaText.
                CaculateLayoutWidthLimitForFormulas(formulaBlocks, ref widthLimit);
                CaculateLayoutWidthLimitForTables(tableBlocks, ref widthLimit);
            }
            catch (Exception)
            {
                return new Size();
            }
            result = textLayout.Layout(this, widthLimit, formulaText.FontSize, m_lineGap);
            formulaText.EditPlace = textLayout.EditPlace;
            formulaText.TotalWidth = result.Width;
            formulaText.TotalHeight = result.Height;
            // Line X offsets depend on TotalWidth, so alignment runs only after TotalWidth has
            // been stored.
            ReCaculateLineXForFormulaText(formulaText);
            return result;
        }

        /// <summary>
        /// Smallest width limit that fits every formula and table block, starting from 0 and using
        /// the same rounding as MeasureSize; text runs do not contribute. If an exception occurs
        /// part way through, it is swallowed and the limit reached so far is returned.
        /// </summary>
        public double GetMinLayoutWidth(GlyphFormulaText formulaText)
        {
            var defaultWidthLimit = 0;
            try
            {
                var formulaBlocks = formulaText.Formulas;
                var tableBlocks = formulaText.TableBlocks;
                CaculateLayoutWidthLimitForFormulas(formulaBlocks, ref defaultWidthLimit);
                CaculateLayoutWidthLimitForTables(tableBlocks, ref defaultWidthLimit);
            }
            catch (Exception)
            {
            }
            return defaultWidthLimit;
        }

        /// <summary>
        /// Raises defaultWidthLimit to (int)width + 1 for each formula wider than the current
        /// limit, and leaves it unchanged for a formula of exactly that width. With a limit of 100
        /// and widths 120.4, 80 and 130, the limit goes to 121 and then to 131. A null or empty
        /// list leaves the limit as it is.
        /// </summary>
        private void CaculateLayoutWidthLimitForFormulas(List<FormulaBlock> formulaBlocks, ref int defaultWidthLimit)
        {
            if (formulaBlocks == null || formulaBlocks.Count == 0)
            { return; }
            if (formulaBlocks != null && formulaBlocks.Count > 0)
            {
                foreach (var formulaBlock in formulaBlocks)
                {
                    // Formula sizes are taken at this drawer's glyph typeface baseline, so they
                    // depend on the drawer's font.
                    var blockSize = formulaBlock.GetFormulaSize(GlyphTypeface.Baseline);
                    if (blockSize.Width > defaultWidthLimit)
                        defaultWidthLimit = (int)blockSize.Width + 1;
                }
            }
        }

        /// <summary>
        /// Applies the same widening rule as the formula version, using the width from each table's
        /// GetTableSize.
        /// </summary>
        private void CaculateLayoutWidthLimitForTables(List<TableBlock> tableBlocks, ref int defaultWidthLimit)
        {
            if (tableBlocks == null || tableBlocks.Count == 0)
            { return; }
            if (tableBlocks != null && tableBlocks.Count > 0)
            {
                foreach (var tableBlock in tableBlocks)
                {
                    var blockSize = tableBlock.GetTableSize();
                    if (blockSize.Width > defaultWidthLimit)
                        defaultWidthLimit = (int)blockSize.Width + 1;
                }
            }
        }

        /// <summary>
        /// Finds the IME composition text across all laid-out lines. IMETextBlock and IMELength are
        /// reset to null and 0 first, so nothing from a previous draw carries over. Must run before
        /// any helper that reads them; DrawFormulaText calls it as its first step.
        /// </summary>
        private void CheckAndUpdateIMEBlockInfo(GlyphFormulaText formulaText)
        {
            IMETextBlock = null;
            IMELength = 0;
            var blocks = new List<BlockBase>();
            var lines = formulaText.TextLayout.GlyphRunLines;
            foreach (var line in lines)
            {
                var imeBlocks = line.Blocks.FindAll(p =>
                {
                    var ime = p as TextBlock;
                    return ime != null && ime.IsIMETextBlock;
                });

                blocks.AddRange(imeBlocks);
            }

            if (blocks.Count > 0)
            {
                // Sorting by Location makes the first entry the earliest IME block, even though
                // blocks were collected line by line.
                blocks = blocks.OrderBy(p => p.Location).ToList();
                var tmpIMETextBlock = blocks.FirstOrDefault() as TextBlock;
                if (tmpIMETextBlock != null)
                {
                    IMETextBlock = tmpIMETextBlock;
                }

                // The lengths of every IME block are added, so a composition split across lines
                // still yields its full length.
                blocks.ForEach(imeBlock =>
                {
                    var ime = imeBlock as TextBlock;
                    if (ime != null)
                    {
                        IMELength += ime.Length;
                    }
                });
            }
        }

        /// <summary>
        /// Sets each line's X from the alignment: Right gives TotalWidth - line.Width, Center gives
        /// half of that, both rounded, and Left or any other value gives 0. For example, TotalWidth
        /// 200 and a 150-wide line give X 50 for Right and 25 for Center.
        /// </summary>
        private void ReCaculateLineXForFormulaText(GlyphFormulaText glyphFormulaText)
        {
            foreach (var line in glyphFormulaText.TextLayout.GlyphRunLines)
            {
                double newLineX = 0;
                switch (glyphFormulaText.Alignment)
                {
                    case TextAlignment.Right:
                        newLineX = Math.Round((double)(glyphFormulaText.TotalWidth - line.Width));
                        break;
                    case TextAlignment.Center:
                        newLineX = Math.Round((double)(glyphFormulaText.TotalWidth - line.Width) / 2);
                        break;
                    case TextAlignment.Left:
                    default:
                        break;
                }
                line.X = newLineX;
            }
        }

        /// <summary>
        /// Returns the links whose range intersects the block, sorted by start, or an empty list
        /// when formulaText has no links. A text block after IMETextBlock has its start moved back
        /// by IMELength so that it lines up with the link ranges; with an IME length of 3, a block
        /// at 20 is matched as if it started at 17. Formula blocks are compared without this shift.
        /// </summary>
        private List<LinkInfo> FindLinkInfosInBlock(GlyphFormulaText formulaText, BlockBase blockBase)
        {
            var linkInfoList = new List<LinkInfo>();
            if (formulaText.LinkInfos != null && formulaText.LinkInfos.Count > 0)
            {
                var blockRange = Range.NewRange(blockBase.Location, blockBase.End);
                if (IMETextBlock != null && blockBase is TextBlock)
                {
                    if (blockBase.Location > IMETextBlock.Location)
                    {
                        // Only the start moves; the length is kept, so the shifted range has the
                        // block's size.
                        blockRange = new Range(blockRange.Location - IMELength, blockRange.Length);
                    }
                }
                linkInfoList = formulaText.LinkInfos.FindAll(p =>
                {
                    return p.LinkRange.IntersectWithRange(blockRange);
                });

                //排序
                linkInfoList = linkInfoList.OrderBy(p => p.LinkRange.Location).ToList();
            }

            return linkInfoList;
        }

        /// <summary>
        /// Returns the first link whose range strictly contains location, exclusive at both ends,
        /// or null when there are no links or none matches; the IME callers pass
        /// IMETextBlock.Location.
        /// </summary>
        private LinkInfo FindLinkInfoInLocation(GlyphFormulaText formulaText, int location)
        {
            var infos = formulaText.LinkInfos;
            if (infos == null)
                return null;
            return infos.FirstOrDefault(p => location > p.LinkRange.Location && location < p.LinkRange.End);
        }

        /// <summary>
        /// Uses the same matching, IME shift and ordering as FindLinkInfosInBlock, applied to
        /// foreground colour ranges.
        /// </summary>
        private List<FgColorInfo> FindFgColorInfosInBlock(GlyphFormulaText formulaText, BlockBase blockBase)
        {
            var fgColorInfoList = new List<FgColorInfo>();
            if (formulaText.FgColorInfos != null && formulaText.FgColorInfos.Count > 0)
            {
                var blockRange = Range.NewRange(blockBase.Location, blockBase.End);
                if (IMETextBlock != null && blockBase is TextBlock)
                {
                    if (blockBase.Location > IMETextBlock.Location)
                    {
                        blockRange = new Range(blockRange.Location - IMELength, blockRange.Length);
                    }
                }
                fgColorInfoList = formulaText.FgColorInfos.FindAll(p =>
                {
                    return p.Range.IntersectWithRange(blockRange);
                });

                //排序
                fgColorInfoList = fgColorInfoList.OrderBy(p => p.Range.Location).ToList();
            }

            return fgColorInfoList;
        }
        /// <summary>
        /// Unlike the link lookup, the end is inclusive and the start exclusive, so a colour range
        /// whose End equals location matches while one starting at location does not.
        /// </summary>
        private FgColorInfo FindFgColorInLocation(GlyphFormulaText formulaText, int location)
        {
            var infos = formulaText.FgColorInfos;
            if (infos == null)
                return null;
            return infos.FirstOrDefault(p => location > p.Range.Location && location <= p.Range.End);
        }

        /// <summary>
        /// Uses the same matching, IME shift and ordering as FindFgColorInfosInBlock, applied to
        /// background colour ranges.
        /// </summary>
        private List<BgColorInfo> FindBgColorInfosInBlock(GlyphFormulaText formulaText, BlockBase blockBase)
        {
            var bgColorInfoList = new List<BgColorInfo>();
            if (formulaText.BgColorInfos != null && formulaText.BgColorInfos.Count > 0)
            {
                var blockRange = Range.NewRange(blockBase.Location, blockBase.End);
                if (IMETextBlock != null && blockBase is TextBlock)
                {
                    if (blockBase.Location > IMETextBlock.Location)
                    {
                        blockRange = new Range(blockRange.Location - IMELength, blockRange.Length);
                    }
                }

                bgColorInfoList = formulaText.BgColorInfos.FindAll(p =>
                {
                    return p.Range.IntersectWithRange(blockRange);
                });

                //排序
                bgColorInfoList = bgColorInfoList.OrderBy(p => p.Range.Location).ToList();
            }

            return bgColorInfoList;
        }
        /// <summary>
        /// Uses the same start-exclusive, end-inclusive test as FindFgColorInLocation.
        /// </summary>
        private BgColorInfo FindBgColorInLocation(GlyphFormulaText formulaText, int location)
        {
            var infos = formulaText.BgColorInfos;
            if (infos == null)
                return null;
            return infos.FirstOrDefault(p => location > p.Range.Location && location <= p.Range.End);
        }

        /// <summary>
        /// Uses the same matching, IME shift and ordering as the colour helpers, applied to
        /// underline and strike-through ranges.
        /// </summary>
        private List<MarkLineInfo> FindMarkLineInfosInBlock(GlyphFormulaText formulaText, BlockBase blockBase)
        {
            var markLineInfoList = new List<MarkLineInfo>();
            if (formulaText.MarkLineInfos != null && formulaText.MarkLineInfos.Count > 0)
            {
                var blockRange = Range.NewRange(blockBase.Location, blockBase.End);
                if (IMETextBlock != null && blockBase is TextBlock)
                {
                    if (blockBase.Location > IMETextBlock.Location)
                    {
                        blockRange = new Range(blockRange.Location - IMELength, blockRange.Length);
                    }
                }

                markLineInfoList = formulaText.MarkLineInfos.FindAll(p =>
                {
                    return p.Range.IntersectWithRange(blockRange);
                });

                //排序
                markLineInfoList = markLineInfoList.OrderBy(p => p.Range.Location).ToList();
            }

            return markLineInfoList;
        }

        /// <summary>
        /// Uses the same start-exclusive, end-inclusive test as FindFgColorInLocation.
        /// </summary>
        private MarkLineInfo FindMarkLineInfoInLocation(GlyphFormulaText formulaText, int location)
        {
            var infos = formulaText.MarkLineInfos;
            if (infos == null)
                return null;
            return infos.FirstOrDefault(p => location > p.Range.Location && location <= p.Range.End);
        }

        /// <summary>
        /// Adds a rectangle covering the whole formula to each link whose range spans the formula
        /// entirely. It then underlines the formula once, coloured by the earliest intersecting
        /// link, even if that link covers it only partly. Does nothing when no link touches the
        /// formula.
        /// </summary>
        private void DrawFormulaBlockLinkUnderline(GlyphFormulaText formulaText, DrawingContext dc, FormulaBlock formula, Point origin, Brush linkColor, Brush linkLossColor)
        {
            var linkInfoList = FindLinkInfosInBlock(formulaText, formula);

            if (linkInfoList != null && linkInfoList.Count > 0)
            {
                foreach (var linkInfo in linkInfoList)
                {
                    var linkStartLocation = linkInfo.LinkRange.Location;
                    var linkEndLocation = linkInfo.LinkRange.End;
                    var formulaTextLocation = formula.Location;
                    var formulaTextEndLocation = formula.End;

                    if (linkStartLocation <= formulaTextLocation && linkEndLocation >= formulaTextEndLocation)
                    {
                        // origin is the formula's render origin, so the rectangle starts there and
                        // spans the formula's Width and Height.
                        var linkRect = new Rect(origin.X, origin.Y, formula.Width, formula.Height);
                        linkInfo.LinkRects.Add(linkRect);
                    }
                }

                // The list is non-empty inside this branch, so a first item exists.
                var linkWithFormulaText = linkInfoList.FirstOrDefault();

                var lineColor = linkColor;
                // A Lost link switches the whole formula underline to linkLossColor.
                if (linkWithFormulaText.Lost)
                {
                    lineColor = linkLossColor;
                }
                DrawTextUnderline(dc, lineColor, formula, formula.Width, origin, true);
            }
        }

        /// <summary>
        /// Underlines the linked parts of a text block and appends a rectangle for each underlined
        /// part to its link's LinkRects. An IME block is treated as a whole, using the link at
        /// IMETextBlock's location; other blocks are cut into segments along each link's range. Any
        /// exception is logged and ends drawing for this block.
        /// </summary>
        private void DrawTextBlockLinkUnderline(GlyphFormulaText formulaText, DrawingContext dc, TextBlock textBlock, Point origin, Brush linkColor, Brush linkLossColor)
        {
            try
            {
                var lineColor = linkColor;
                if (textBlock.IsIMETextBlock)
                {
                    var linkInfo = FindLinkInfoInLocation(formulaText, IMETextBlock.Location);
                    if (linkInfo != null)
                    {
                        if (linkInfo.Lost)
                        {
                            lineColor = linkLossColor;
                        }
                        DrawTextUnderline(dc, lineColor, textBlock, textBlock.Width, origin, true);

                        // origin lies on the baseline, so the rectangle's top is textBlock.Height
                        // above it.
                        var linkRect = new Rect(origin.X, origin.Y - textBlock.Height, textBlock.Width, textBlock.Height);
                        linkInfo.LinkRects.Add(linkRect);
                    }
                }
                else
                {
                    var linkInfoList = FindLinkInfosInBlock(formulaText, textBlock);
                    var textBlockLocation = textBlock.Location;
                    // For blocks after the IME text, link ranges are shifted up by IMELength to
                    // bring them into this block's layout positions, the reverse of the shift
                    // applied when they were found.
                    bool isIMETextBlockAfterText = false;
                    if (IMETextBlock != null)
                    {
                        if (textBlock.Location > IMETextBlock.Location)
                        {
                            isIMETextBlockAfterText = true;
                        }
                    }
                    if (linkInfoList.Count > 0)
                    {
                        // newX is a running pen position: before each link it moves over the
                        // unlinked gap, and then over the linked part, so segments are placed left
                        // to right in link order.
                        double newX = origin.X + textBlock.X;
                        var start = 0;
                        var end = 0;
                        for (int i = 0; i < linkInfoList.Count; i++)
                        {
                            var linkInfo = linkInfoList[i];
                            var linkRange = linkInfo.LinkRange;
                            var linkStartLocation = linkRange.Location;
                            var linkEndLocation = linkRange.End;
                            if (isIMETextBlockAfterText)
                            {
                                linkStartLocation += IMELength;
                                linkEndLocation += IMELength;
                            }
                            // Each segment takes its colour from its own link, so lost and live
                            // links in one block get different colours.
                            if (linkInfo.Lost)
                            {
                                lineColor = linkLossColor;
                            }
                            else
                            {
                                lineColor = linkColor;
                            }
                            // Positions are clamped to 0..Length relative to textBlock.Location.
                            // Take a block at 10 with Length 8 and a link 12..15: start is 2, so
                            // the first two glyphs are skipped, end is 5, and glyphs 2..5 are
                            // underlined. A following link 17..20 skips the gap 5..7 and
                            // underlines 7..8, with its end clamped to the block.
                            if (i == 0)
                            {
                                start = Math.Max(linkStartLocation, textBlockLocation) - textBlockLocation;
                                start = Math.Min(start, textBlock.Length);
                                if (start > 0)
                                {
                                    var glyhRunFirstWidth = getGlyphRunWidth(textBlock, 0, start);
                                    newX += glyhRunFirstWidth;
                                }
                            }
                            else
                            {
                                var previousLinkInfo = linkInfoList[i - 1];
                                var previousLinkEndLocation = previousLinkInfo.LinkRange.End;
                                if (isIMETextBlockAfterText)
                                {
                                    previousLinkEndLocation += IMELength;
                                }
                                start = Math.Max(linkStartLocation, textBlockLocation) - textBlockLocation;
                                // mid is where the previous link ended inside this block; only the
                                // gap between it and this link's start moves the pen, and when
                                // start is not past mid the pen stays where the previous segment
                                // left it.
                                var mid = Math.Max(previousLinkEndLocation, textBlockLocation) - textBlockLocation;
                                start = Math.Min(start, textBlock.Length);
                                if (start > mid)
                                {
                                    var glyhRunIntervalWidth = getGlyphRunWidth(textBlock, mid, start);
                                    newX += glyhRunIntervalWidth;
                                }
                            }

                            // end is clamped to Length, so a link running past the block is
                            // underlined only up to the block's last glyph; a link that ends
                            // before the block gives end <= start and draws nothing.
                            end = Math.Max(linkEndLocation, textBlockLocation) - textBlockLocation;
                            end = Math.Min(end, textBlock.Length);
                            if (end > start)
                            {
                                var glyhRunWidth = getGlyphRunWidth(textBlock, start, end);
                                var newOrigin = new Point(newX, origin.Y);
                                DrawTextUnderline(dc, lineColor, textBlock, glyhRunWidth, newOrigin, true);

                                var linkRect = new Rect(newOrigin.X, newOrigin.Y - textBlock.Height, glyhRunWidth, textBlock.Height);
                                linkInfo.LinkRects.Add(linkRect);
                                newX = newX + glyhRunWidth;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("绘制文本标线(下划线，删除线)时出错！", ex);
            }
        }

        /// <summary>
        /// Draws an underline under a text or formula block; a null brush falls back to black, and
        /// other block types draw nothing. For text the line's y is origin.Y minus the block's
        /// underline baseline, so a negative value moves it down. The line overhangs the given
        /// width by 1 on each side.
        /// </summary>
        private void DrawTextUnderline(DrawingContext dc,
            Brush brush, BlockBase block, double lineWidth, Point origin, bool useDefaultParameters = false)
        {
            const double underlineMoveDown = 3;
            if (brush == null)
            {
                brush = new SolidColorBrush(Colors.Black);
            }
            var textBlock = block as TextBlock;
            if (textBlock != null)
            {
                var thickness = textBlock.GetUnderlineThickness();
                var baseline = textBlock.GetUnderlineBaseline();
                if (useDefaultParameters)
                {
                    thickness = 1;
                    baseline = -3;
                }
                var pen = new Pen(brush, thickness);
                var startPoint = new Point(origin.X - 1, origin.Y - baseline);
                var endPoint = new Point(origin.X + lineWidth + 1, origin.Y - baseline);
                dc.DrawLine(pen, startPoint, endPoint);
            }
            else
            {
                // A formula underline is 1 pixel thick and sits underlineMoveDown (3) below the
                // formula's own baseline measured from origin.Y. It runs from X - 2 to X + Width +
                // 4.
                var formulaBlock = block as FormulaBlock;
                if (formulaBlock != null)
                {
                    var pen = new Pen(brush, 1);
                    var baseline = formulaBlock.Formula.GetBaseline();
                    dc.DrawLine(pen, new Point(origin.X - 2, origin.Y + baseline + underlineMoveDown),
                        new Point(origin.X + 2 + formulaBlock.Width + 2, origin.Y + baseline + underlineMoveDown));
                }
            }
        }

        /// <summary>
        /// Strike-through for text blocks only: it sits at origin.Y minus the block's
        /// strike-through offset and uses the underline thickness with the same 1-pixel overhang.
        /// Formula blocks get none.
        /// </summary>
        private void DrawTextStrikeThroughLine(DrawingContext dc,
            Brush brush, BlockBase block, double lineWidth, Point origin)
        {
            if (brush == null)
            {
                brush = new SolidColorBrush(Colors.Black);
            }
            var textBlock = block as TextBlock;
            if (textBlock != null)
            {
                var thickness = textBlock.GetUnderlineThickness();
                var baseline = textBlock.GetStrikeThroughLine();
                var pen = new Pen(brush, thickness);
                var startPoint = new Point(origin.X - 1, origin.Y - baseline);
                var endPoint = new Point(origin.X + lineWidth + 1, origin.Y - baseline);
                dc.DrawLine(pen, startPoint, endPoint);
            }
        }

        /// <summary>
        /// Draws underline and strike-through marks for a text block. An IME block is marked over
        /// its whole width from the mark-line range at IMETextBlock's location; a link there gives
        /// fixed blue, otherwise a foreground colour range gives its colour, otherwise foreground
        /// is used. Other blocks get segments from AttributeUtil.GetMarkLineDrawingInfos, walked
        /// with the same running pen as link underlines. Exceptions are logged.
        /// </summary>
        private void DrawTextMarkLine(GlyphFormulaText formulaText, DrawingContext dc, TextBlock textBlock, Point origin, Brush foreground)
        {
            try
            {
                // textBlock.X is added here, so origin must be the line's baseline origin at the
                // left edge, which is what DrawFormulaText passes.
                var newX = origin.X + textBlock.X;
                if (textBlock.IsIMETextBlock)
                {
                    // All three lookups use IMETextBlock's location, not this block's.
                    var markLineInfo = FindMarkLineInfoInLocation(formulaText, IMETextBlock.Location);
                    var fgColorInfo = FindFgColorInLocation(formulaText, IMETextBlock.Location);
                    var linkInfo = FindLinkInfoInLocation(formulaText, IMETextBlock.Location);
                    var lineBrush = foreground;
                    if (markLineInfo != null)
                    {
                        if (linkInfo != null)
                        {
                            lineBrush = new SolidColorBrush(Colors.Blue);
                        }
                        else if (fgColorInfo != null)
                        {
                            lineBrush = fgColorInfo.FColor.BrushFromArgbStr();
                        }
                        if (markLineInfo.UnderLineExist)
                        {
                            //下划线
                            var newOrigin = new Point(newX, origin.Y);
                            DrawTextUnderline(dc, lineBrush, textBlock, textBlock.Width, newOrigin);
                        }
                        if (markLineInfo.StrikeThroughExist)
                        {
                            //删除线
                            var newOrigin = new Point(newX, origin.Y);
                            DrawTextStrikeThroughLine(dc, lineBrush, textBlock, textBlock.Width, newOrigin);
                        }
                    }
                }
                else
                {
                    var tmpMarkLineInfoList = FindMarkLineInfosInBlock(formulaText, textBlock);
                    // AttributeUtil is given clones, not the MarkLineInfo instances held by
                    // formulaText.
                    var markLineInfoList = new List<MarkLineInfo>();
                    foreach (var p in tmpMarkLineInfoList)
                    {
                        var item = p.Clone() as MarkLineInfo;
                        markLineInfoList.Add(item);
                    }
                    var fgColorInfoList = FindFgColorInfosInBlock(formulaText, textBlock);
                    var linkInfoList = FindLinkInfosInBlock(formulaText, textBlock);
                    AttributeUtil.CheckLinkModelForMarklineInfos(markLineInfoList, linkInfoList);
                    var foregroundDefault = foreground;
                    // Each drawing info pairs a mark-line range with its brush; the loop below
                    // reads them in list order and measures gaps against the previous entry's end.
                    var markLineDrawingInfos = AttributeUtil.GetMarkLineDrawingInfos(markLineInfoList, fgColorInfoList, linkInfoList, foregroundDefault);
                    if (markLineDrawingInfos.Count > 0)
                    {
                        var start = 0;
                        var end = 0;
                        var textBlockLocation = textBlock.Location;
                        bool isIMETextBlockAfterText = false;
                        if (IMETextBlock != null)
                        {
                            if (textBlock.Location > IMETextBlock.Location)
                            {
                                isIMETextBlockAfterText = true;
                            }
                        }
                        for (int i = 0; i < markLineDrawingInfos.Count; i++)
                        {
                            var markLineDrawingInfo = markLineDrawingInfos[i];
                            var lineInfo = markLineDrawingInfo.MarkLineInfo;
                            var lineBrush = markLineDrawingInfo.MarkColor;
                            var markLineRange = lineInfo.Range;
                            var lineInfoStart = markLineRange.Location;
                            var lineInfoEnd = markLineRange.End;
                            if (isIMETextBlockAfterText)
                            {
                                lineInfoStart += IMELength;
                                lineInfoEnd += IMELength;
                            }
                            // Uses the same clamped start, gap and end walk as
                            // DrawTextBlockLinkUnderline; the underline and strike-through of one
                            // segment share its start point and width.
                            if (i == 0)
                            {
                                start = Math.Max(lineInfoStart, textBlockLocation) - textBlockLocation;
                                start = Math.Min(start, textBlock.Length);
                                if (start > 0)
                                {
                                    var glyhRunFirstWidth = getGlyphRunWidth(textBlock, 0, start);
                                    newX += glyhRunFirstWidth;
                                }
                            }
                            else
                            {
                                var previousInfo = markLineDrawingInfos[i - 1].MarkLineInfo;
                                var previousInfoEnd = previousInfo.Range.End;
                                if (isIMETextBlockAfterText)
                                {
                                    previousInfoEnd += IMELength;
                                }
                                start = Math.Max(lineInfoStart, textBlockLocation) - textBlockLocation;
                                var mid = Math.Max(previousInfoEnd, textBlockLocation) - textBlockLocation;
                                start = Math.Min(start, textBlock.Length);
                                if (start > mid)
                                {
                                    var glyhRunIntervalWidth = getGlyphRunWidth(textBlock, mid, start);
                                    newX += glyhRunIntervalWidth;
                                }
                            }

                            end = Math.Max(lineInfoEnd, textBlockLocation) - textBlockLocation;
                            end = Math.Min(end, textBlock.Length);
                            if (end > start)
                            {
                                var glyhRunWidth = getGlyphRunWidth(textBlock, start, end);
                                if (lineInfo.UnderLineExist)
                                {
                                    //下划线
                                    var newOrigin = new Point(newX, origin.Y);
                                    DrawTextUnderline(dc, lineBrush, textBlock, glyhRunWidth, newOrigin);
                                }
                                if (lineInfo.StrikeThroughExist)
                                {
                                    //删除线
                                    var newOrigin = new Point(newX, origin.Y);
                                    DrawTextStrikeThroughLine(dc, lineBrush, textBlock, glyhRunWidth, newOrigin);
                                }
                                newX = newX + glyhRunWidth;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("绘制文本标线(下划线，删除线)时出错！", ex);
            }
        }

        /// <summary>
        /// Fills the background colour behind a text block. origin here is the top of the line, not
        /// the baseline: rectangles start margin (4) below it and are line.Height - margin tall. An
        /// IME block is filled whole with the colour found at IMETextBlock's location; other blocks
        /// are filled segment by segment with the same clamped walk as the mark lines.
        /// </summary>
        private void DrawBlockBgColor(GlyphFormulaText formulaText, DrawingContext dc, GlyphRunLine line, TextBlock textBlock, Point origin)
        {
            int margin = 4;
            var newX = origin.X + textBlock.X;
            var originY = origin.Y + margin;
            if (textBlock.IsIMETextBlock)
            {
                var bgColorInfo = FindBgColorInLocation(formulaText, IMETextBlock.Location);
                if (bgColorInfo != null)
                {
                    var bgColor = bgColorInfo.BColor.BrushFromArgbStr();
                    // Coordinates are truncated to whole pixels.
                    var newOrigin = new Point((int)newX, (int)originY);
                    var rect = new Rect(newOrigin.X, newOrigin.Y, textBlock.Width, line.Height - margin);
                    DrawGlypnBg(dc, bgColor, rect);
                }
            }
            else
            {
                var bgColorInfoList = FindBgColorInfosInBlock(formulaText, textBlock);
                var linkInfoList = FindLinkInfosInBlock(formulaText, textBlock);

                // CheckLinkModelForBgColorInfos is given clones, not formulaText's own BgColorInfo
                // instances.
                var tmpbgColorInfoList = new List<BgColorInfo>();
                foreach (var p in bgColorInfoList)
                {
                    var item = p.Clone() as BgColorInfo;
                    tmpbgColorInfoList.Add(item);
                }
                bgColorInfoList = tmpbgColorInfoList;

                AttributeUtil.CheckLinkModelForBgColorInfos(bgColorInfoList, linkInfoList);
                if (bgColorInfoList.Count > 0)
                {
                    var start = 0;
                    var end = 0;
                    var textBlockLocation = textBlock.Location;
                    bool isIMETextBlockAfterText = false;
                    if (IMETextBlock != null)
                    {
                        if (textBlock.Location > IMETextBlock.Location)
                        {
                            isIMETextBlockAfterText = true;
                        }
                    }

                    Brush bgColor = new SolidColorBrush(Colors.Transparent);
                    for (int i = 0; i < bgColorInfoList.Count; i++)
                    {
                        var bgColorInfo = bgColorInfoList[i];
                        var bgColorRange = bgColorInfo.Range;
                        var bgColorStart = bgColorRange.Location;
                        var bgColorEnd = bgColorRange.End;
                        if (isIMETextBlockAfterText)
                        {
                            bgColorStart += IMELength;
                            bgColorEnd += IMELength;
                        }
                        // Each segment's brush comes from its own range's ARGB string.
                        bgColor = bgColorInfo.BColor.BrushFromArgbStr();
                        if (i == 0)
                        {
                            start = Math.Max(bgColorStart, textBlockLocation) - textBlockLocation;
                            start = Math.Min(start, textBlock.Length);
                            if (start > 0)
                            {
                                var glyhRunFirstWidth = getGlyphRunWidth(textBlock, 0, start);
                                newX += glyhRunFirstWidth;
                            }
                        }
                        else
                        {
                            var previousInfoEnd = bgColorInfoList[i - 1].Range.End;
                            if (isIMETextBlockAfterText)
                            {
                                previousInfoEnd += IMELength;
                            }
                            start = Math.Max(bgColorStart, textBlockLocation) - textBlockLocation;
                            var mid = Math.Max(previousInfoEnd, textBlockLocation) - textBlockLocation;
                            start = Math.Min(start, textBlock.Length);
                            if (start > mid)
                            {
                                var glyhRunIntervalWidth = getGlyphRunWidth(textBlock, mid, start);
                                newX += glyhRunIntervalWidth;
                            }
                        }

                        end = Math.Max(bgColorEnd, textBlockLocation) - textBlockLocation;
                        end = Math.Min(end, textBlock.Length);
                        if (end > start)
                        {
                            // The segment's origin is captured before newX moves past the
                            // segment's width.
                            var newOrigin = new Point((int)newX, (int)originY);
                            var glyhRunWidth = getGlyphRunWidth(textBlock, start, end);
                            newX += glyhRunWidth;
                            var rect = new Rect(newOrigin.X, newOrigin.Y, glyhRunWidth, line.Height - margin);
                            DrawGlypnBg(dc, bgColor, rect);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges the foreground colour ranges and link ranges touching a block into one list of
        /// FgColorAttributeModel sorted by start, where each entry carries either an FgColorInfo or
        /// a LinkInfo. Colour infos are cloned and passed to AttributeUtil together with the links
        /// before they are wrapped.
        /// </summary>
        private List<FgColorAttributeModel> FindFgColorAttributesInBlock(GlyphFormulaText formulaText, BlockBase blockBase)
        {
            var tmpFgColorInfoList = FindFgColorInfosInBlock(formulaText, blockBase);
            var linkInfoList = FindLinkInfosInBlock(formulaText, blockBase);

            var itemFgColorInfoList = new List<FgColorInfo>();
            foreach (var p in tmpFgColorInfoList)
            {
                var item = p.Clone() as FgColorInfo;
                itemFgColorInfoList.Add(item);
            }
            AttributeUtil.CheckLinkModelForFgColorInfos(itemFgColorInfoList, linkInfoList);
            var allFgColorInfoList = itemFgColorInfoList;
            var fgColorAttributeModelList = new List<FgColorAttributeModel>();
            foreach (var fgColorInfo in allFgColorInfoList)
            {
                var attr = new FgColorAttributeModel(fgColorInfo);
                fgColorAttributeModelList.Add(attr);
            }

            foreach (var linkInfo in linkInfoList)
            {
                var attr = new FgColorAttributeModel(linkInfo);
                fgColorAttributeModelList.Add(attr);
            }
            fgColorAttributeModelList = fgColorAttributeModelList.OrderBy(p => p.Range.Location).ToList();
            return fgColorAttributeModelList;
        }

        /// <summary>
        /// Draws a text block's glyphs, colouring each range from FindFgColorAttributesInBlock and
        /// drawing the rest in foreground, or black when foreground is null. Glyphs sit on the
        /// line's baseline with X and Y truncated to integers. Each slice goes through
        /// generateGlyphRun and then DrawGlyph, and the returned width advances newX, so slices
        /// follow each other without gaps.
        /// </summary>
        private void DrawTextWithSuitableForeground(GlyphFormulaText formulaText, DrawingContext dc, GlyphRunLine line, TextBlock textBlock, Brush foreground, Brush linkColor, Brush linkLossColor, Point origin)
        {
            if (foreground == null)
            {
                foreground = new SolidColorBrush(Colors.Black);
            }

            var baseline = line.GetBaseline();
            var newX = origin.X + textBlock.X;
            var originY = origin.Y + baseline;
            if (textBlock.IsIMETextBlock)
            {
                // For an IME block, a link at the IME location gives linkColor; otherwise a
                // foreground colour range there gives its colour.
                var fgColorInfo = FindFgColorInLocation(formulaText, IMETextBlock.Location);
                var linkInfo = FindLinkInfoInLocation(formulaText, IMETextBlock.Location);
                if (linkInfo != null)
                {
                    foreground = linkColor;
                }
                else if (fgColorInfo != null)
                {
                    foreground = fgColorInfo.FColor.BrushFromArgbStr();
                }
                var newOrigin = new Point((int)newX, (int)originY);
                generateGlyphRun(textBlock, textBlock.FontSize, 0, textBlock.Length);
                DrawGlyph(dc, foreground, textBlock, newOrigin);
            }
            else
            {
                var fgColorAttributeModelList = FindFgColorAttributesInBlock(formulaText, textBlock);
                if (fgColorAttributeModelList.Count > 0)
                {
                    var newOrigin = new Point((int)newX, (int)originY);
                    var start = 0;
                    var end = 0;
                    var textBlockLocation = textBlock.Location;
                    bool isIMETextBlockAfterText = false;
                    if (IMETextBlock != null)
                    {
                        if (textBlock.Location > IMETextBlock.Location)
                        {
                            isIMETextBlockAfterText = true;
                        }
                    }

                    // lineForegroundColor keeps its last value when an entry has neither kind of
                    // info.
                    Brush lineForegroundColor = foreground;
                    for (int i = 0; i < fgColorAttributeModelList.Count; i++)
                    {
                        var fgColorAttr = fgColorAttributeModelList[i];
                        var fgColorRange = fgColorAttr.Range;
                        var fgColorStart = fgColorRange.Location;
                        var fgColorEnd = fgColorRange.End;
                        if (isIMETextBlockAfterText)
                        {
                            fgColorStart += IMELength;
                            fgColorEnd += IMELength;
                        }
                        // A colour entry uses its ARGB string; a link entry uses linkLossColor
                        // when Lost and linkColor otherwise.
                        if (fgColorAttr.FgColorInfo != null)
                        {
                            lineForegroundColor = fgColorAttr.FgColorInfo.FColor.BrushFromArgbStr();
                        }
                        else if (fgColorAttr.LinkInfo != null)
                        {
                            if (fgColorAttr.LinkInfo.Lost)
                            {
                                lineForegroundColor = linkLossColor;
                            }
                            else
                            {
                                lineForegroundColor = linkColor;
                            }
                        }
                        // The glyphs before the first range are drawn in the default foreground at
                        // the block start, where newOrigin already points.
                        if (i == 0)
                        {
                            start = Math.Max(fgColorStart, textBlockLocation) - textBlockLocation;
                            start = Math.Min(start, textBlock.Length);
                            if (start > 0)
                            {
                                newX += generateGlyphRun(textBlock, textBlock.FontSize, 0, start);
                                DrawGlyph(dc, foreground, textBlock, newOrigin);
                            }
                        }
                        else
                        {
                            var previousInfoEnd = fgColorAttributeModelList[i - 1].Range.End;
                            if (isIMETextBlockAfterText)
                            {
                                previousInfoEnd += IMELength;
                            }
                            start = Math.Max(fgColorStart, textBlockLocation) - textBlockLocation;
                            var mid = Math.Max(previousInfoEnd, textBlockLocation) - textBlockLocation;
                            start = Math.Min(start, textBlock.Length);
                            // Gap glyphs between the previous range's end and this range's start
                            // are drawn in the default foreground.
                            if (start > mid)
                            {
                                newOrigin = new Point((int)newX, (int)originY);
                                newX += generateGlyphRun(textBlock, textBlock.FontSize, mid, start);
                                DrawGlyph(dc, foreground, textBlock, newOrigin);
                            }
                        }
                        end = Math.Max(fgColorEnd, textBlockLocation) - textBlockLocation;
                        end = Math.Min(end, textBlock.Length);
                        if (end > start)
                        {
                            newOrigin = new Point((int)newX, (int)originY);
                            // The draw uses the origin captured before generateGlyphRun's returned
                            // width moves newX on to the next slice.
                            newX += generateGlyphRun(textBlock, textBlock.FontSize, start, end);
                            DrawGlyph(dc, lineForegroundColor, textBlock, newOrigin);
                        }

                        // After the last range, any tail past end is drawn in the default
                        // foreground. For a block of Length 10 with one red range covering 3..6 of
                        // it, glyphs 0..3 are drawn in the default colour, 3..6 in red and 6..10
                        // in the default colour.
                        if (i == fgColorAttributeModelList.Count - 1)
                        {
                            if (textBlock.Length > end)
                            {
                                newOrigin = new Point((int)newX, (int)originY);
                                generateGlyphRun(textBlock, formulaText.FontSize, end, textBlock.Length);
                                DrawGlyph(dc, foreground, textBlock, newOrigin);
                            }
                        }
                    }
                }
                else
                {
                    // Without any range, the whole block is one run in the default foreground.
                    var newOrigin = new Point((int)newX, (int)originY);
                    generateGlyphRun(textBlock, textBlock.FontSize, 0, textBlock.Length);
                    DrawGlyph(dc, foreground, textBlock, newOrigin);
                }
            }
        }

        /// <summary>
        /// Renders a formula block. Any intersecting link gives linkColor, or linkLossColor when
        /// the earliest link is Lost; without links the earliest foreground colour range applies,
        /// otherwise foreground. The background is the earliest background colour range, or
        /// transparent. The link underline is then drawn at the same origin.
        /// </summary>
        private void DrawFormulaWithSuitableForeground(GlyphFormulaText formulaText, DrawingContext dc, GlyphRunLine line, FormulaBlock formula, Brush foreground, Brush linkColor, Brush linkLossColor, Point origin, bool isOutContext)
        {
            var tmpFgColorInfoList = FindFgColorInfosInBlock(formulaText, formula);
            var linkInfoList = FindLinkInfosInBlock(formulaText, formula);

            var fgColorInfoList = new List<FgColorInfo>();
            foreach (var p in tmpFgColorInfoList)
            {
                var item = p.Clone() as FgColorInfo;
                fgColorInfoList.Add(item);
            }

            tmpFgColorInfoList = fgColorInfoList;
            AttributeUtil.CheckLinkModelForFgColorInfos(tmpFgColorInfoList, linkInfoList);
            var baseline = line.GetBaseline();
            var formulaTextBaseLine = formula.getBaseLine();
            var newX = origin.X + formula.X;
            double newY = 0;
            if (formulaTextBaseLine != 0)
            {
                newY = (int)(origin.Y + (int)((line.Height - formulaText.FontSize) / 2) + 0) - formulaTextBaseLine;
            }
            else
            {
                newY = origin.Y + (int)((line.Height - formula.Formula.FormulaHeight) / 2) + 1;
            }
            var newOrigin = new Point(newX, newY);
            Brush foregroundColor = foreground;
            Brush backgroundColor = new SolidColorBrush(Colors.Transparent);
            // Links take precedence over explicit foreground colours for the formula.
            if (linkInfoList != null && linkInfoList.Count > 0)
            {
                foregroundColor = linkColor;
                var linkInfo = linkInfoList.FirstOrDefault();
                if (linkInfo != null)
                {
                    if (linkInfo.Lost)
                    {
                        foregroundColor = linkLossColor;
                    }
                }
            }
            else if (tmpFgColorInfoList != null && tmpFgColorInfoList.Count > 0)
            {
                foregroundColor = tmpFgColorInfoList.FirstOrDefault().FColor.BrushFromArgbStr();
            }
            var bgColorInfoList = FindBgColorInfosInBlock(formulaText, formula);
            if (bgColorInfoList != null && bgColorInfoList.Count > 0)
            {
                backgroundColor = bgColorInfoList.FirstOrDefault().BColor.BrushFromArgbStr();
            }
            // Aligns the formula's baseline with the line's: a line baseline of 22 and a formula
            // baseline of 12 put the render origin at origin.Y + 10.
            if (formulaTextBaseLine > 0)
            {
                newOrigin.Y = origin.Y + baseline - formulaTextBaseLine;
            }
            formula.Render(dc, newOrigin, foregroundColor, backgroundColor, isOutContext);
            DrawFormulaBlockLinkUnderline(formulaText, dc, formula, newOrigin, linkColor, linkLossColor);
        }

        /// <summary>
        /// Paints formulaText with origin as the top-left of the first line, moving down by each
        /// line's Height. Resets every link's LinkRects first, so afterwards they hold only the
        /// rectangles produced by this pass.
        /// </summary>
        public void DrawFormulaText(
            GlyphFormulaText formulaText, Range selectedRange, Brush selectedColor, Point origin, Brush foreground, Brush background, Brush linkColor, Brush linkLossColor, DrawingContext dc, bool isOutContext)
        {
            // Must precede all block drawing, because every helper below reads IMETextBlock and
            // IMELength.
            CheckAndUpdateIMEBlockInfo(formulaText);

            // TextLayout.LinkInfos is the list MeasureSize copied from formulaText, so clearing
            // its rectangles here clears the ones the helpers add during this pass.
            var linkInfoList = formulaText.TextLayout.LinkInfos;
            if (linkInfoList != null)
            {
                if (linkInfoList.Count > 0)
                {
                    foreach (var linkInfo in linkInfoList)
                    {
                        linkInfo.LinkRects = new List<Rect>();
                    }
                }
            }

            var lines = formulaText.TextLayout.GlyphRunLines;
            foreach (var line in lines)
            {
                var currentLineBaseline = line.GetBaseline();
                var blocks = line.Blocks;
                foreach (var block in blocks)
                {
                    var textBlock = block as TextBlock;
                    if (textBlock != null)
                    {
                        // Baseline origin for mark lines and link underlines; the background and
                        // glyph helpers take origin instead and add the line offsets themselves.
                        double newY = origin.Y + currentLineBaseline;
                        double newX = origin.X;
                        var newOrigin = new Point((int)newX, (int)newY);

                        //将颜色放在最底层，防止标线等被颜色属性遮盖
                        DrawBlockBgColor(formulaText, dc, line, textBlock, origin);

                        // Mark lines and link underlines are drawn before the glyphs, so the text
                        // is painted on top of them.
                        DrawTextMarkLine(formulaText, dc, textBlock, newOrigin, foreground);
                        DrawTextBlockLinkUnderline(formulaText, dc, textBlock, newOrigin, linkColor, linkLossColor);

                        DrawTextWithSuitableForeground(formulaText, dc, line, textBlock, foreground, linkColor, linkLossColor, origin);
                    }
                    else
                    {
                        var formula = block as FormulaBlock;
                        if (formula != null)
                        {
                            DrawFormulaWithSuitableForeground(formulaText, dc, line, formula, foreground, linkColor, linkLossColor, origin, isOutContext);
                        }
                        else
                        {
                            var tableFormula = block as TableBlock;
                            if (tableFormula != null)
                            {
                                // Tables are centred vertically in the line, 1 pixel lower, and
                                // rendered with a transparent background.
                                var newX = origin.X + tableFormula.X;
                                var newY = origin.Y + (int)((line.Height - tableFormula.Table.Size.Height) / 2) + 1;
                                var newOrigin = new Point(newX, newY);
                                var foregroundColor = foreground;
                                if (foregroundColor == null)
                                {
                                    foregroundColor = new SolidColorBrush(Colors.Black);
                                }
                                tableFormula.Render(dc, newOrigin, foregroundColor, Brushes.Transparent, isOutContext);
                            }
                        }
                    }
                }
                // origin is a local copy of the Point, so advancing it for each line does not
                // affect the caller.
                origin.Y += line.Height;
            }
        }

        #endregion

        #region 文字绘制

        /// <summary>
        /// Sums the advance widths of glyphs start through end - 1; indexes are relative to the
        /// block, and start equal to end gives 0.
        /// </summary>
        private double getGlyphRunWidth(TextBlock textBlock, int start, int end)
        {
            if (end - start == 0)
            {
                return 0;
            }
            double totalWidth = 0;
            // Reads textBlock.m_advanceWidths directly, so end must not exceed the block's glyph
            // count.
            for (int i = start; i < end; i++)
            {
                var width = textBlock.m_advanceWidths[i];
                totalWidth = totalWidth + width;
            }
            return totalWidth;
        }

        /// <summary>
        /// Copies glyphs start through end - 1 into fresh arrays, wraps them in ListWrapper, and
        /// stores a new GlyphRun in m_glyphRun with a (0,0) baseline origin that DrawGlyph moves
        /// later. Returns the slice width for advancing the pen. An empty slice returns 0 and
        /// leaves m_glyphRun as it was.
        /// </summary>
        private double generateGlyphRun(TextBlock textBlock, double fontSize, int start, int end)
        {
            var length = end - start;
            if (length == 0)
            {
                return 0;
            }
            // Fresh arrays on each call give every GlyphRun its own data.
            var glyphIndexes = new ushort[length];
            var advanceWidths = new double[length];
            var index = 0;
            double totalWidth = 0;
            for (int i = start; i < end; i++)
            {
                glyphIndexes[index] = textBlock.m_glyphIndexes[i];
                var width = textBlock.m_advanceWidths[i];
                advanceWidths[index] = width;
                totalWidth = totalWidth + width;
                index++;
            }
            m_glyphIndexesList = new ListWrapper<ushort>(glyphIndexes, length);
            m_advanceWidthsList = new ListWrapper<double>(advanceWidths, length);
            // Bidi level 0 and sideways false give left-to-right horizontal text, sized by
            // textBlock.FontSize.
            m_glyphRun = new GlyphRun(textBlock.Typeface, 0, false, textBlock.FontSize,
                m_glyphIndexesList, new Point(), m_advanceWidthsList, null, null, null, null, null, null);
            return totalWidth;
        }

        /// <summary>
        /// Moves m_glyphRun to fixedOrigin and draws it with foreground inside a guideline set for
        /// pixel snapping. Callers pass whole-number coordinates, and an even X is bumped to the
        /// next odd one, so 10 becomes 11 and 11 stays 11.
        /// </summary>
        private void DrawGlyph(DrawingContext dc, Brush foreground, TextBlock textBlock, Point fixedOrigin)
        {
            if (fixedOrigin.X % 2 == 0)
            {
                fixedOrigin.X += 1;
            }
            dc.PushGuidelineSet(GenerateGuidelines(fixedOrigin, new Size(textBlock.Width, textBlock.Height)));
            // The private flags put the built run back into its initializing state for the
            // BaselineOrigin assignment, and mark it initialized again before it is drawn.
            setIsInitialized(m_glyphRun, false);
            setIsInitializing(m_glyphRun, true);
            m_glyphRun.BaselineOrigin = new Point(fixedOrigin.X, fixedOrigin.Y);
            setIsInitializing(m_glyphRun, false);
            setIsInitialized(m_glyphRun, true);
            dc.DrawGlyphRun(foreground, m_glyphRun);
            // Pops the guideline set pushed above.
            dc.Pop();
        }

        /// <summary>
        /// Fills rect with the brush and outlines it with a 1-pixel pen of the same brush, so the
        /// fill's edge is the same colour.
        /// </summary>
        private void DrawGlypnBg(DrawingContext dc, Brush background, Rect rect)
        {
            var linePen = new Pen(background, 1);
            dc.DrawRectangle(background, linePen, new Rect(rect.X, rect.Y, rect.Width, rect.Height));
        }


        /// <summary>
        /// Places guidelines on the truncated left and right edges and on Y and Y + height,
        /// snapping the glyph box to whole device pixels.
        /// </summary>
        private GuidelineSet GenerateGuidelines(Point location, Size size)
        {
            return new GuidelineSet
            {
                GuidelinesX = { (int)location.X, (int)(location.X + size.Width) } ,
                GuidelinesY = { (int)location.Y, (int)(location.Y + size.Height) }
            };
        }
        #endregion
    }
}
