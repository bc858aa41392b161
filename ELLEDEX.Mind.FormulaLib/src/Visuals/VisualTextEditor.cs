/*
 * Keeps the editor text's formatting as lists of character-position spans for font attributes,
 * foreground and background colors, underline and strike-through marks, and links, and keeps them
 * in step with the text. The copy helpers clip each span list to the current selection and shift
 * it so that position 0 is the selection start, which lets the copied formatting go with the
 * copied text. When text is inserted, the update helpers move spans that lie after the insertion
 * point and lengthen spans that contain it or end at it. The merge helpers drop default and
 * invalid spans, settle overlaps and join equal neighbours. The typed wrappers send each list
 * through shared BaseAttributeInfo code and write the result back into the same list object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {
        //格式化文本和洁净的文本互相转换时，用来调整计算坐标的相对位置
        public List<TextAttributeInfo> TextAttributeInfos;

        /// <summary>
        /// Foreground color spans, changed in place by updateFgColorInfoByAddText and normalized by
        /// valiateCheckAndMergeFgColorInfo.
        /// </summary>
        public List<FgColorInfo> FgColorInfos;

        /// <summary>
        /// Background color spans, kept by the same add-text and merge steps as the foreground
        /// spans.
        /// </summary>
        public List<BgColorInfo> BgColorInfos;

        /// <summary>
        /// Underline and strike-through spans. One entry can carry both flags, and the copy helpers
        /// split such entries into separate underline and strike-through lists.
        /// </summary>
        public List<MarkLineInfo> MarkLineInfos;

        private bool DebugEvent;

        private BlockBase _moveStartBlock = null;

        private int moveStartLineNum = -1;

        private EditorVisual m_hitTestVisual = null;

        private bool IMEStart = false;

        private EditorContentInfo m_currentEditorInfo;

        private VisualTable m_ContextVisual;
        private FormulaBlock m_lastAssociateFormula;

        /// <summary>
        /// Link spans. Each has a LinkRange and a Link string, and the string is read again from
        /// the text when an insertion lands inside the link.
        /// </summary>
        public List<LinkInfo> LinkInfos;

        public List<TableBlock> Tables;
        private IKeyboardOwner _container;
        public EditorInnerVisual TextVisual;
        public EditorInnerVisual SelectionVisual;
        private VisualCaret Caret;
        private Size m_minSize;
        private TextAlignment _alignment;

        private MMNodeType associateNodeType;

        private GlyphRunTextDrawer _textDrawer;

        private string m_originalText = "";

        private List<GlyphRunLine> _lines;

        private int MaxWidth;

        private Brush _Foreground;

        private string imeInputText;

        public Size Size;

        public bool ShouldDrawShadow;

        private bool _isEdting;

        public List<FormulaBlock> Formulas = new List<FormulaBlock>(); //用户输入的公式

        private VisualHost _visualHost;

        public bool IMEActived = false;

        private int m_insertLocationBeforeIME = -1;

        private TextPlace _EditPlace;

        /// <summary>
        /// Current selection. The copy helpers return an empty list while its length is zero, and
        /// they shift copied spans relative to its Location.
        /// </summary>
        private Range _SelectedRange;

        private List<Rect> _SelectionRects;

        private Point contentOffset;

        /// <summary>
        ///     获取格式化的文本
        /// </summary>
        private GlyphFormulaText _formulaText;

        /// <summary>
        /// Never returns null: it falls back to an empty string when there is no drawer or when the
        /// drawer's font name is null or empty.
        /// </summary>
        public string FontName
        {
            get
            {
                if (_textDrawer == null || string.IsNullOrEmpty(_textDrawer.FontName))
                    return "";
                return _textDrawer.FontName;
            }
        }

        public Point Location { get; set; }

        /// <summary>
        /// Replaces the text attribute list and both color span lists with new empty lists;
        /// MarkLineInfos and LinkInfos are left as they are.
        /// </summary>
        protected void InitAttributeInfo()
        {
            TextAttributeInfos = new List<TextAttributeInfo>();
            FgColorInfos = new List<FgColorInfo>();
            BgColorInfos = new List<BgColorInfo>();
        }

        /// <summary>
        /// Returns clones of the text attribute spans that overlap the selection, each cut to the
        /// overlap and moved so that 0 means the selection start; the stored spans keep their
        /// ranges. Example: with a selection from 10 to 15, a span from 8 to 12 gives a clone at 0
        /// with length 2. Because the test uses &lt;= and &gt;=, a span that only touches a
        /// selection edge is returned too, with length 0.
        /// </summary>
        public List<TextAttributeInfo> getTextAttributeInfoForCopyedText()
        {
            var list = new List<TextAttributeInfo>();
            if (_SelectedRange.Length != 0 && TextAttributeInfos != null &&
                TextAttributeInfos.Any())
                foreach (TextAttributeInfo attributeInfo in TextAttributeInfos)
                {
                    var infoLocation = attributeInfo.Range.Location;
                    var infoEnd = attributeInfo.Range.End;
                    if (infoLocation <= _SelectedRange.End && infoEnd >= _SelectedRange.Location)
                    {
                        var cloneAttributeInfo = (TextAttributeInfo)attributeInfo.Clone();
                        var intersectionLocation = Math.Max(infoLocation, _SelectedRange.Location);
                        var intersectionEnd = Math.Min(infoEnd, _SelectedRange.End);

                        // The location is counted from the selection start, and the length is the
                        // size of the overlap.
                        var intersectionRange = new Range(
                            intersectionLocation - _SelectedRange.Location,
                            intersectionEnd - intersectionLocation);
                        cloneAttributeInfo.Range = intersectionRange;
                        list.Add(cloneAttributeInfo);
                    }
                }

            return list;
        }

        /// <summary>
        /// Uses the same clipping and shifting as the text attribute copy, applied to mark-line
        /// spans; the underline and strike-through variants then adjust these clones.
        /// </summary>
        private List<MarkLineInfo> getMarkLineInfosForCopyedText()
        {
            var list = new List<MarkLineInfo>();
            if (_SelectedRange.Length != 0 && MarkLineInfos != null && MarkLineInfos.Any())
                foreach (MarkLineInfo markLineInfo in MarkLineInfos)
                {
                    var infoLocation = markLineInfo.Range.Location;
                    var infoEnd = markLineInfo.Range.End;
                    if (infoLocation <= _SelectedRange.End && infoEnd >= _SelectedRange.Location)
                    {
                        var cloneMarkLineInfo = (MarkLineInfo)markLineInfo.Clone();
                        var intersectionLocation = Math.Max(infoLocation, _SelectedRange.Location);
                        var intersectionEnd = Math.Min(infoEnd, _SelectedRange.End);

                        var intersectionRange = new Range(
                            intersectionLocation - _SelectedRange.Location,
                            intersectionEnd - intersectionLocation);
                        cloneMarkLineInfo.Range = intersectionRange;
                        list.Add(cloneMarkLineInfo);
                    }
                }

            return list;
        }

        private List<MarkLineInfo> getUnderlineInfosForCopyedText()
        {
            // Clears the strike-through flag on each returned clone, then drops every entry that
            // IsValid rejects once that flag is off.
            var list = getMarkLineInfosForCopyedText();
            foreach (MarkLineInfo markLineInfo in list) markLineInfo.StrikeThroughExist = false;

            list.RemoveAll(p => !p.IsValid());
            return list;
        }

        private List<MarkLineInfo> getStrikeThroughInfosForCopyedText()
        {
            // Mirror of the underline variant: clears the underline flag instead, then drops the
            // entries that IsValid rejects.
            var list = getMarkLineInfosForCopyedText();
            foreach (MarkLineInfo markLineInfo in list) markLineInfo.UnderLineExist = false;

            list.RemoveAll(p => !p.IsValid());
            return list;
        }

        /// <summary>
        /// Uses the same clipping and shifting as the text attribute copy, for foreground color
        /// spans.
        /// </summary>
        public List<FgColorInfo> getFgColorInfosForCopyedText()
        {
            var list = new List<FgColorInfo>();
            if (_SelectedRange.Length != 0)
                foreach (FgColorInfo fgColorInfo in FgColorInfos)
                {
                    var infoLocation = fgColorInfo.Range.Location;
                    var infoEnd = fgColorInfo.Range.End;
                    if (infoLocation <= _SelectedRange.End && infoEnd >= _SelectedRange.Location)
                    {
                        var cloneFgColorInfo = (FgColorInfo)fgColorInfo.Clone();
                        var intersectionLocation = Math.Max(infoLocation, _SelectedRange.Location);
                        var intersectionEnd = Math.Min(infoEnd, _SelectedRange.End);

                        var intersectionRange = new Range(
                            intersectionLocation - _SelectedRange.Location,
                            intersectionEnd - intersectionLocation);
                        cloneFgColorInfo.Range = intersectionRange;
                        list.Add(cloneFgColorInfo);
                    }
                }

            return list;
        }

        /// <summary>
        /// Uses the same clipping and shifting as the text attribute copy, for background color
        /// spans.
        /// </summary>
        public List<BgColorInfo> getBgColorInfosForCopyedText()
        {
            var list = new List<BgColorInfo>();
            if (_SelectedRange.Length != 0)
                foreach (BgColorInfo bgColorInfo in BgColorInfos)
                {
                    var infoLocation = bgColorInfo.Range.Location;
                    var infoEnd = bgColorInfo.Range.End;
                    if (infoLocation <= _SelectedRange.End && infoEnd >= _SelectedRange.Location)
                    {
                        var cloneBgColorInfo = (BgColorInfo)bgColorInfo.Clone();
                        var intersectionLocation = Math.Max(infoLocation, _SelectedRange.Location);
                        var intersectionEnd = Math.Min(infoEnd, _SelectedRange.End);

                        var intersectionRange = new Range(
                            intersectionLocation - _SelectedRange.Location,
                            intersectionEnd - intersectionLocation);
                        cloneBgColorInfo.Range = intersectionRange;
                        list.Add(cloneBgColorInfo);
                    }
                }

            return list;
        }

        /// <summary>
        ///     获取当前attributeType的默认属性信息
        /// </summary>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        private BaseAttributeInfo GetNormalAttributeInfo(AttributeType attributeType)
        {
            // Attribute types not listed in the switch leave info null, so callers can get null
            // back.
            BaseAttributeInfo info = null;
            switch (attributeType)
            {
                case AttributeType.CustomAttributeInfo:
                    info = GetNormalTextAttributeInfo();
                    break;
                case AttributeType.CustomFgColor:
                    info = GetNormalFgColorInfo();
                    break;
                case AttributeType.CustomBgColor:
                    info = GetNormalBgColorInfo();
                    break;
                case AttributeType.CustomMarkLine:
                    info = GetNormalMarklineInfo();
                    break;
            }

            return info;
        }

        /// <summary>
        ///     获取当前changeType的默认属性信息
        /// </summary>
        /// <param name="changeType"></param>
        /// <returns></returns>
        private BaseAttributeInfo GetNormalAttributeInfo(AttributeChangeType changeType)
        {
            BaseAttributeInfo info = null;
            // UnderLine and DeleteLine both map to the mark-line default; every change type not
            // listed falls back to the text attribute default built from the current font.
            switch (changeType)
            {
                case AttributeChangeType.FgColorChange:
                    info = GetNormalAttributeInfo(AttributeType.CustomFgColor);
                    break;
                case AttributeChangeType.BgColorChange:
                    info = GetNormalAttributeInfo(AttributeType.CustomBgColor);
                    break;
                case AttributeChangeType.UnderLine:
                case AttributeChangeType.DeleteLine:
                    info = GetNormalAttributeInfo(AttributeType.CustomMarkLine);
                    break;
                default:
                    info = GetNormalAttributeInfo(AttributeType.CustomAttributeInfo);
                    break;
            }

            return info;
        }

        private TextAttributeInfo GetNormalTextAttributeInfo()
        {
            // Combines the current font size, font name and drawer style index in a span of one
            // character at 0; RemoveAttributeInfoEqualsToNormal compares span content against this
            // value.
            var fontsize = FontSize;
            var fontName = FontName;
            var fontStyle = (CustomFontStyle)_textDrawer.FontStyleIndex;
            var range = new Range(0, 1);
            var info = new TextAttributeInfo(range, fontName, fontsize, fontStyle);
            return info;
        }

        private MarkLineInfo GetNormalMarklineInfo()
        {
            var range = new Range(0, 1);
            var info = new MarkLineInfo(range,
                                         false, false);
            return info;
        }

        private BgColorInfo GetNormalBgColorInfo()
        {
            var range = new Range(0, 1);
            var info = new BgColorInfo(range, "");
            return info;
        }

        private FgColorInfo GetNormalFgColorInfo()
        {
            var range = new Range(0, 1);
            var info = new FgColorInfo(range, "");
            return info;
        }

        /// <summary>
        ///     新增文本时更新自定义字体，字号，字体样式信息
        /// </summary>
        /// <param name="text"></param>
        /// <param name="range"></param>
        private void updateAttributeInfoByAddText(List<BaseAttributeInfo> attributeInfos, string text, Range range)
        {
            // Only the position and length of range are used: range.Location is the insertion
            // point and range.Length the number of inserted characters.
            var textLocation = range.Location;
            BaseAttributeInfo preAttributeInfo = null;
            if (attributeInfos != null && attributeInfos.Count > 0)
            {
                foreach (BaseAttributeInfo attributeInfo in attributeInfos)
                {
                    // A span that strictly surrounds the insertion point is remembered and
                    // lengthened after the loop; if several qualify, only the last one found is
                    // lengthened. Example: inserting 2 characters at 2 into a span at 0 with
                    // length 5 gives a span at 0 with length 7.
                    if (attributeInfo.Range.Location < textLocation &&
                        attributeInfo.Range.End > textLocation)
                    {
                        preAttributeInfo = attributeInfo;
                        continue;
                    }

                    // A span that ends exactly at the insertion point grows, so the inserted text
                    // takes its formatting. Example: spans at 0 with length 5 and at 5 with length
                    // 3, after 2 characters are inserted at 5, become 0 with length 7 and 7 with
                    // length 3.
                    if (attributeInfo.Range.End == textLocation)
                    {
                        attributeInfo.Range = new Range(attributeInfo.Range.Location,
                                                        attributeInfo.Range.Length + range.Length);
                    }
                    else if (attributeInfo.Range.Location >= textLocation)
                    {
                        // Spans that start at or after the insertion point move right by the
                        // inserted length; spans that end before it stay as they are.
                        attributeInfo.Range = new Range(attributeInfo.Range.Location + range.Length,
                                                        attributeInfo.Range.Length);
                    }
                }
            }

            if (preAttributeInfo != null)
                preAttributeInfo.Range = new Range(preAttributeInfo.Range.Location,
                                                   preAttributeInfo.Range.Length + range.Length);
        }


        /// <summary>
        ///     新增文本时更新自定义字体，字号，字体样式信息
        /// </summary>
        /// <param name="text"></param>
        /// <param name="range"></param>
        private void updateTextAttributeInfoByAddText(string text, Range range)
        {
            if (TextAttributeInfos == null || TextAttributeInfos.Count == 0)
                return;
            try
            {
                // Runs the shared span logic on a base-typed copy of the list, then rebuilds this
                // list from the result. Any exception is logged and not rethrown.
                var attributeInfos = TextAttributeInfos.Cast<BaseAttributeInfo>().ToList();
                updateAttributeInfoByAddText(attributeInfos, text, range);
                var textAttributeInfos = attributeInfos.Cast<TextAttributeInfo>().ToList();
                TextAttributeInfos.Clear();
                TextAttributeInfos.AddRange(textAttributeInfos);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("新增文本时更新自定义字体，字号，字体样式信息时出错！", ex);
            }
        }

        /// <summary>
        ///     新增文本时更新自定义下划线，删除线信息
        /// </summary>
        /// <param name="text"></param>
        /// <param name="range"></param>
        private void updateMarkLineInfoByAddText(string text, Range range)
        {
            if (MarkLineInfos == null || MarkLineInfos.Count == 0)
                return;
            try
            {
                // Same steps as the text attribute wrapper, for mark-line spans.
                var attributeInfos = MarkLineInfos.Cast<BaseAttributeInfo>().ToList();
                updateAttributeInfoByAddText(attributeInfos, text, range);
                var markLineInfos = attributeInfos.Cast<MarkLineInfo>().ToList();
                MarkLineInfos.Clear();
                MarkLineInfos.AddRange(markLineInfos);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("新增文本时更新自定义下划线，删除线信息时出错！", ex);
            }
        }

        /// <summary>
        ///     新增文本时更新自定义前景色信息
        /// </summary>
        /// <param name="text"></param>
        /// <param name="range"></param>
        private void updateFgColorInfoByAddText(string text, Range range)
        {
            if (FgColorInfos == null || FgColorInfos.Count == 0)
                return;
            try
            {
                // Same steps as the text attribute wrapper, for foreground color spans.
                var attributeInfos = FgColorInfos.Cast<BaseAttributeInfo>().ToList();
                updateAttributeInfoByAddText(attributeInfos, text, range);
                var fgcolorInfos = attributeInfos.Cast<FgColorInfo>().ToList();
                FgColorInfos.Clear();
                FgColorInfos.AddRange(fgcolorInfos);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("新增文本时更新自定义前景色信息时出错！", ex);
            }
        }

        /// <summary>
        ///     新增文本时更新自定义背景色信息
        /// </summary>
        /// <param name="text"></param>
        /// <param name="range"></param>
        private void updateBgColorInfoByAddText(string text, Range range)
        {
            if (BgColorInfos == null || BgColorInfos.Count == 0)
                return;
            try
            {
                // Same steps as the text attribute wrapper, for background color spans.
                var attributeInfos = BgColorInfos.Cast<BaseAttributeInfo>().ToList();
                updateAttributeInfoByAddText(attributeInfos, text, range);
                var bgcolorInfos = attributeInfos.Cast<BgColorInfo>().ToList();
                BgColorInfos.Clear();
                BgColorInfos.AddRange(bgcolorInfos);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("新增文本时更新自定义背景色信息时出错！", ex);
            }
        }

        /// <summary>
        ///     新增文本时更新链接信息
        /// </summary>
        /// <param name="text"></param>
        /// <param name="range"></param>
        private void updateLinkInfoByAddText(string text, Range range)
        {
            // Unlike the attribute spans, a link that ends exactly at the insertion point is not
            // lengthened, so text typed right after a link stays outside it.
            var textLocation = range.Location;
            LinkInfo preLinkInfo = null;
            if (LinkInfos != null && LinkInfos.Count > 0)
            {
                foreach (LinkInfo linkInfo in LinkInfos)
                {
                    if (linkInfo.LinkRange.Location < textLocation &&
                        linkInfo.LinkRange.End > textLocation)
                    {
                        preLinkInfo = linkInfo;
                        continue;
                    }

                    // Links that start at or after the insertion point move right by the inserted
                    // length.
                    if (linkInfo.LinkRange.Location >= textLocation)
                        linkInfo.LinkRange = new Range(linkInfo.LinkRange.Location + range.Length,
                                                       linkInfo.LinkRange.Length);
                }
            }

            if (preLinkInfo != null)
            {
                preLinkInfo.LinkRange =
                    new Range(preLinkInfo.LinkRange.Location, preLinkInfo.LinkRange.Length + range.Length);
                // Link is read again from text at the link's new absolute position, so text must
                // be the whole text after the insertion; a shorter string makes Substring throw.
                // Example: a link at 4 with length 6, after 3 characters are inserted at 7, has
                // length 9, and Link takes the 9 characters starting at 4.
                preLinkInfo.Link = text.Substring(preLinkInfo.LinkRange.Location, preLinkInfo.LinkRange.Length);
            }
        }


        private void RemoveAttributeInfoEqualsToNormal(List<BaseAttributeInfo> attributeInfos,
                                                       AttributeType attributeType)
        {
            // Only text attribute spans are filtered here: a span whose content equals the current
            // default font, size and style adds nothing, so it is removed.
            if (attributeType == AttributeType.CustomAttributeInfo)
            {
                var normalInfo = GetNormalTextAttributeInfo();
                attributeInfos.RemoveAll(p => p.ContentEquals(normalInfo));
            }
        }

        /// <summary>
        /// Removes default text spans and spans that IsValid rejects, sorts the rest by Location,
        /// then for each span looks for another span that starts within it. A span lying wholly
        /// inside another one with different content splits the outer span around it. An
        /// overlapping span that reaches further is cut to start where the current one ends, so the
        /// span that starts earlier keeps the overlap. In either case, equal content is merged into
        /// one span.
        /// </summary>
        private void valiateCheckAndMergeAttributeInfo(List<BaseAttributeInfo> attributeInfos,
                                                       AttributeType attributeType)
        {
            if (attributeInfos == null || attributeInfos.Count == 0)
                return;

            if (attributeType == AttributeType.CustomAttributeInfo) RemoveAttributeInfoEqualsToNormal(attributeInfos, attributeType);
            attributeInfos.RemoveAll(p => !p.IsValid());
            var sortedAttributeInfos = attributeInfos.OrderBy(p => p.Range.Location).ToList();
            for (var i = 0; i < sortedAttributeInfos.Count; i++)
            {
                var attributeInfo = sortedAttributeInfos[i];
                var infoRange = attributeInfo.Range;
                // Picks the first span in list order, other than the current one, whose start lies
                // between the current span's start and end inclusive, so spans that only touch it
                // are found as well.
                var nextAttributeInfo = sortedAttributeInfos.FirstOrDefault(delegate (BaseAttributeInfo p)
                    {
                        if (p.Range.Location <= infoRange.End)
                            if (p.Range.End >= infoRange.Location && p.Range.Location >= infoRange.Location)
                                return p != attributeInfo;

                        return false;
                    });
                if (nextAttributeInfo == null)
                    continue;
                var nextInfoRange = nextAttributeInfo.Range;
                // The found span ends inside the current one, or at the same end.
                if (nextInfoRange.End <= infoRange.End)
                {
                    if (attributeInfo.ContentEquals(nextAttributeInfo))
                    {
                        //合并
                        sortedAttributeInfos.Remove(nextAttributeInfo);
                    }
                    else
                    {
                        // Example: a current span 0 to 10 and a found span 3 to 5 with different
                        // content give a current span 0 to 3 and a clone 5 to 10 added at the end
                        // of the list, which is not sorted again.
                        var leftRange = Range.NewRange(infoRange.Location, nextInfoRange.Location);
                        attributeInfo.Range = leftRange;
                        if (nextInfoRange.End < infoRange.End)
                        {
                            var rightRange = Range.NewRange(nextInfoRange.End, infoRange.End);
                            var newAttributeInfo = attributeInfo.Clone();
                            newAttributeInfo.Range = rightRange;
                            sortedAttributeInfos.Add(newAttributeInfo);
                        }

                        // A found span with the same start leaves an empty left part, so the
                        // current span is removed from index i.
                        if (leftRange.Length == 0)
                            sortedAttributeInfos.RemoveAt(i);
                    }

                    // Looks at the same index again, because the current span lost a neighbour,
                    // became shorter or, when its left part was empty, was removed.
                    --i;
                }
                else
                {
                    // The found span reaches past the current one. Example: red 0 to 6 and red 4
                    // to 9 merge into red 0 to 9, and the same index is examined again.
                    if (attributeInfo.ContentEquals(nextAttributeInfo))
                    {
                        //合并
                        var newRange = Range.NewRange(infoRange.Location, nextInfoRange.End);
                        attributeInfo.Range = newRange;
                        sortedAttributeInfos.Remove(nextAttributeInfo);
                        --i;
                    }
                    else
                    {
                        // For different content, the found span is cut to start at the current
                        // span's end, so 4 to 9 after 0 to 6 becomes 6 to 9. A span that already
                        // starts at that end is left unchanged.
                        var newRange = Range.NewRange(Math.Max(infoRange.End, nextInfoRange.Location),
                                                      nextInfoRange.End);
                        nextAttributeInfo.Range = newRange;
                    }
                }
            }

            // Writes the result back into the caller's list object, and the typed wrappers read it
            // from there.
            attributeInfos.Clear();
            attributeInfos.AddRange(sortedAttributeInfos);
        }

        private void valiateCheckAndMergeMarkLineInfo(List<MarkLineInfo> markLineInfos)
        {
            if (markLineInfos == null || markLineInfos.Count == 0)
                return;
            try
            {
                // Passes the mark-line spans through the shared merge, then rebuilds the caller's
                // list from the merged result; failures are logged and not rethrown.
                var attributeInfos = markLineInfos.Cast<BaseAttributeInfo>().ToList();
                valiateCheckAndMergeAttributeInfo(attributeInfos, AttributeType.CustomMarkLine);
                var markLineInfos1 = attributeInfos.Cast<MarkLineInfo>().ToList();
                markLineInfos.Clear();
                markLineInfos.AddRange(markLineInfos1);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("检查并合并自定义下划线，删除线信息时出错！", ex);
            }
        }

        private void valiateCheckAndMergeFgColorInfo(List<FgColorInfo> fgColorInfos)
        {
            if (fgColorInfos == null || fgColorInfos.Count == 0)
                return;
            try
            {
                // Same steps as the mark-line wrapper, for foreground color spans.
                var attributeInfos = fgColorInfos.Cast<BaseAttributeInfo>().ToList();
                valiateCheckAndMergeAttributeInfo(attributeInfos, AttributeType.CustomFgColor);
                var fgColorInfos1 = attributeInfos.Cast<FgColorInfo>().ToList();
                fgColorInfos.Clear();
                fgColorInfos.AddRange(fgColorInfos1);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("检查并合并自定义字体，字号，字体样式信息时出错！", ex);
            }
        }

        private void valiateCheckAndMergeBgColorInfo(List<BgColorInfo> bgColorInfos)
        {
            if (bgColorInfos == null || bgColorInfos.Count == 0)
                return;
            try
            {
                // Same steps as the mark-line wrapper, for background color spans.
                var attributeInfos = bgColorInfos.Cast<BaseAttributeInfo>().ToList();
                valiateCheckAndMergeAttributeInfo(attributeInfos, AttributeType.CustomBgColor);
                var bgColorInfos1 = attributeInfos.Cast<BgColorInfo>().ToList();
                bgColorInfos.Clear();
                bgColorInfos.AddRange(bgColorInfos1);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("检查并合并自定义背景色信息时出错！", ex);
            }
        }
    }
}
