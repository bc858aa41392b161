/*
 * Merges pasted attribute runs (text style, foreground colour, background colour, mark lines) into
 * the editor's per-type lists, and answers queries about which runs touch the selection. On paste,
 * each typed wrapper upcasts its list and calls updateAttributeInfosByPaste. That method clears
 * existing runs of the type inside the inserted range. It then clones the pasted runs, shifts them
 * from paste-relative to document offsets, joins them with equal neighbours at either edge, and
 * appends them to the matching list before re-merging it. The query methods use _SelectedRange, or
 * the whole of m_originalText when ignoreSelectedRange is true, and keep runs that intersect it.
 * The Contain methods also check tables anchored inside that range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ELLEDEX.Business.Undo;
using ELLEDEX.Business.Model.Basic;
using Range= ELLEDEX.Business.Model.Basic.Range;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {
        /// <summary>
        /// The ranges in attributeInfos are expected to be relative to the start of the pasted
        /// text. For example, with insertedRange at location 10 and length 5, a pasted run at (2,
        /// 3) is stored at (12, 3).
        /// </summary>
        private void updateAttributeInfosByPaste(Range insertedRange, List<BaseAttributeInfo> attributeInfos, AttributeType attributeType)
        {
            // A negative location or an empty insertion leaves every list untouched, so nothing is
            // cleared either.
            if (insertedRange.Location < 0 || insertedRange.Length <= 0)
            {
                return;
            }

            // Any exception silently ends the update, and steps already done are not rolled back.
            // For example, if a Cast below throws, the runs cleared in the inserted range stay
            // cleared and no pasted runs are added.
            try
            {
                // Clearing happens before the null and empty check. So a paste that carries no
                // attributes of this type still strips existing runs of this type from the
                // inserted text.
                clearAttributeInfosWithSelectedRange(insertedRange, attributeType);
                if (attributeInfos == null || attributeInfos.Count == 0)
                {
                    return;
                }

                int insertStart = insertedRange.Location;
                int insertEnd = insertedRange.End;

                // The caller's objects are cloned so the range shift below does not mutate them.
                // This also means the stored runs are not shared with the caller's list.
                List<BaseAttributeInfo> copyInfos = new List<BaseAttributeInfo>();
                foreach (BaseAttributeInfo attributeInfo in attributeInfos)
                {
                    copyInfos.Add(attributeInfo.Clone());
                }

                //update ranges.
                foreach (BaseAttributeInfo info in copyInfos)
                {
                    // Only the location moves; the length is kept as pasted.
                    info.Range = new Range(insertStart + info.Range.Location, info.Range.Length);
                }

                // The pasted copies are merged among themselves first, so the edge matching below
                // sees the merged runs.
                valiateCheckAndMergeAttributeInfo(copyInfos, attributeType);

                //split styled start.
                BaseAttributeInfo info1 = findAttributeInfoInRangeStartOrEnd(insertStart, false, attributeType);
                // When an existing run is found at the paste start and a pasted run begins exactly
                // at insertStart with equal content, the existing run is stretched to the pasted
                // run's end and the copy is dropped. For example, an existing run spanning 5 to 10
                // and a pasted run spanning 10 to 13 become one run spanning 5 to 13.
                if (info1 != null)
                {
                    BaseAttributeInfo temp1 = copyInfos.FirstOrDefault((BaseAttributeInfo p) => p.Range.Location == insertStart);
                    if (temp1 != null && info1.ContentEquals(temp1))
                    {
                        Range rg = Range.NewRange(info1.Range.Location, temp1.Range.End);
                        info1.Range = rg;
                        copyInfos.Remove(temp1);
                    }
                }
                //split styled start.End




                //split styled end
                BaseAttributeInfo info2 = findAttributeInfoInRangeStartOrEnd(insertEnd, true, attributeType);
                // This mirrors the start case at insertEnd. An equal pasted run ending exactly
                // there is absorbed by stretching the existing run back to the pasted run's start.
                // For example, pasted 10 to 15 plus existing 15 to 20 becomes 10 to 20.
                if (info2 != null)
                {
                    BaseAttributeInfo temp2 = copyInfos.FirstOrDefault((BaseAttributeInfo p) => p.Range.End == insertEnd);
                    if (temp2 != null && info2.ContentEquals(temp2))
                    {
                        Range rg = Range.NewRange(temp2.Range.Location, info2.Range.End);
                        info2.Range = rg;
                        copyInfos.Remove(temp2);
                    }
                }
                //split styled end.End



                switch (attributeType)
                {
                    // Each branch casts the copies to the list's concrete type, appends them and
                    // re-merges the whole list. A copy of another type makes Cast throw, which the
                    // catch above swallows. Attribute types without a case here are cleared by the
                    // earlier step but not re-added.
                    case AttributeType.TextStyle:
                        {
                            List<TextAttributeInfo> temp = copyInfos.Cast<TextAttributeInfo>().ToList();
                            this.TextAttributeInfos.AddRange(temp);
                            this.valiateCheckAndMergeTextAttributeInfo(this.TextAttributeInfos);

                            break;
                        }

                    case AttributeType.FGColor:
                        {
                            List<FgColorInfo> temp = copyInfos.Cast<FgColorInfo>().ToList();
                            this.FgColorInfos.AddRange(temp);
                            this.valiateCheckAndMergeFgColorInfo(this.FgColorInfos);
                            break;
                        }

                    case AttributeType.BGColor:
                        {
                            List<BgColorInfo> temp = copyInfos.Cast<BgColorInfo>().ToList();
                            this.BgColorInfos.AddRange(temp);
                            this.valiateCheckAndMergeBgColorInfo(this.BgColorInfos);
                            break;
                        }

                    case AttributeType.MarkLine:
                        {
                            List<MarkLineInfo> temp = copyInfos.Cast<MarkLineInfo>().ToList();
                            this.MarkLineInfos.AddRange(temp);
                            this.valiateCheckAndMergeMarkLineInfo(this.MarkLineInfos);
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each typed wrapper only upcasts and delegates; a null list makes Cast throw before the
        /// shared method runs.
        /// </summary>
        private void updateTextAttributeInfoByPaste(Range insertedRange, List<TextAttributeInfo> textAttributeInfos)
        {
            List<BaseAttributeInfo> infos = textAttributeInfos.Cast<BaseAttributeInfo>().ToList();
            updateAttributeInfosByPaste(insertedRange, infos, AttributeType.TextStyle);
        }

        private void updateMarkLineInfosByPaste(Range insertedRange, List<MarkLineInfo> markLineInfos)
        {
            List<BaseAttributeInfo> infos = markLineInfos.Cast<BaseAttributeInfo>().ToList();
            updateAttributeInfosByPaste(insertedRange, infos, AttributeType.MarkLine);
        }

        private void updateBgColorInfoByPaste(Range insertedRange, List<BgColorInfo> pasteColorInfos)
        {
            List<BaseAttributeInfo> infos = pasteColorInfos.Cast<BaseAttributeInfo>().ToList();
            updateAttributeInfosByPaste(insertedRange, infos, AttributeType.BGColor);
        }

        private void updateFgColorInfoByPaste(Range insertedRange, List<FgColorInfo> pasteColorInfos)
        {
            List<BaseAttributeInfo> infos = pasteColorInfos.Cast<BaseAttributeInfo>().ToList();
            updateAttributeInfosByPaste(insertedRange, infos, AttributeType.FGColor);
        }

        /// <summary>
        /// Returns the background runs that intersect the selection, or the whole text when
        /// ignoreSelectedRange is true. FindAll builds a new list holding the same run objects, so
        /// editing a returned run edits the editor's state. An empty list is returned when no runs
        /// exist or none intersect.
        /// </summary>
        public List<BgColorInfo> GetSelectionBgColorInfos(bool ignoreSelectedRange)
        {
            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                // This range covers every character of the plain text, from 0 to
                // m_originalText.Length.
                range = new Range(0, m_originalText.Length);
            }
            List<BgColorInfo> bgColorInfos = new List<BgColorInfo>();

            if (this.BgColorInfos != null && this.BgColorInfos.Count > 0)
            {
                bgColorInfos = this.BgColorInfos.FindAll((BgColorInfo p) => p.Range.IntersectWithRange(range));
            }

            return bgColorInfos;
        }

        /// <summary>
        /// Same filtering as GetSelectionBgColorInfos, applied to the foreground colour runs.
        /// </summary>
        public List<FgColorInfo> GetSelectionFgColorInfos(bool ignoreSelectedRange)
        {
            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }
            List<FgColorInfo> fgColorInfos = new List<FgColorInfo>();

            if (this.FgColorInfos != null && this.FgColorInfos.Count > 0)
            {
                fgColorInfos = this.FgColorInfos.FindAll((FgColorInfo p) => p.Range.IntersectWithRange(range));
            }

            return fgColorInfos;
        }

        /// <summary>
        /// Returns true when a foreground run intersects the range. Failing that, it returns true
        /// when any table block anchored inside the range reports foreground colour. A table counts
        /// only by its Location, not by its extent.
        /// </summary>
        public bool ContainFgColorInSelectionRange(bool ignoreSelectedRange)
        {
            if (GetSelectionFgColorInfos(ignoreSelectedRange).Count > 0)
            {
                return true;
            }

            // The range is rebuilt here because GetSelectionFgColorInfos computes its own copy and
            // does not return it.
            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }

            foreach (TableBlock tableBlock in this.Tables)
            {
                if (range.ContainLocation(tableBlock.Location) && tableBlock.Table.ContainFgColorInfo())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same two-step check as ContainFgColorInSelectionRange, using background colour runs and
        /// the table's background check.
        /// </summary>
        public bool ContainBgColorInSelectionRange(bool ignoreSelectedRange)
        {
            if (GetSelectionBgColorInfos(ignoreSelectedRange).Count > 0)
            {
                return true;
            }

            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }

            foreach (TableBlock tableBlock in this.Tables)
            {
                if (range.ContainLocation(tableBlock.Location) && tableBlock.Table.ContainTextBgColorInfo())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same two-step check, using text style runs and the table's text-attribute check.
        /// </summary>
        public bool ContainTextAttributeInfosInSelectionRange(bool ignoreSelectedRange)
        {
            if (GetSelectionTextAttributeInfos(ignoreSelectedRange).Count > 0)
            {
                return true;
            }

            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }

            foreach (TableBlock tableBlock in this.Tables)
            {
                if (range.ContainLocation(tableBlock.Location) && tableBlock.Table.ContainTextAttributeInfo())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same two-step check, using mark line runs and the table's mark-line check.
        /// </summary>
        public bool ContainTextMarkLineInfosInSelectionRange(bool ignoreSelectedRange)
        {
            if (GetSelectionTextMarkLineInfos(ignoreSelectedRange).Count > 0)
            {
                return true;
            }

            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }

            foreach (TableBlock tableBlock in this.Tables)
            {
                if (range.ContainLocation(tableBlock.Location) && tableBlock.Table.ContainTextMarklineInfo())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same two-step check, but only mark line runs with an underline count, and tables are
        /// asked about underlines specifically.
        /// </summary>
        public bool ContainUnderlineInfoInSelectionRange(bool ignoreSelectedRange)
        {
            if (GetSelectionUnderlineInfos(ignoreSelectedRange).Count > 0)
            {
                return true;
            }

            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }

            foreach (TableBlock tableBlock in this.Tables)
            {
                if (range.ContainLocation(tableBlock.Location) && tableBlock.Table.ContainUnderlineInfo())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same two-step check, limited to mark line runs with a strike-through and tables that
        /// report strike-through.
        /// </summary>
        public bool ContainStrikeThroughInfoInSelectionRange(bool ignoreSelectedRange)
        {
            if (GetSelectionStrikeThroughInfos(ignoreSelectedRange).Count > 0)
            {
                return true;
            }

            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }

            foreach (TableBlock tableBlock in this.Tables)
            {
                if (range.ContainLocation(tableBlock.Location) && tableBlock.Table.ContainStrikeThroughInfo())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the text style runs that intersect the range as a new list of the same objects,
        /// or an empty list when there are none.
        /// </summary>
        public List<TextAttributeInfo> GetSelectionTextAttributeInfos(bool ignoreSelectedRange)
        {
            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }
            List<TextAttributeInfo> result = new List<TextAttributeInfo>();

            if (this.TextAttributeInfos != null && this.TextAttributeInfos.Count > 0)
            {
                result = this.TextAttributeInfos.FindAll((TextAttributeInfo p) => p.Range.IntersectWithRange(range));
            }

            return result;
        }

        /// <summary>
        /// Returns the mark line runs intersecting the range; GetSelectionUnderlineInfos and
        /// GetSelectionStrikeThroughInfos build on this.
        /// </summary>
        public List<MarkLineInfo> GetSelectionTextMarkLineInfos(bool ignoreSelectedRange)
        {
            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }

            List<MarkLineInfo> result = new List<MarkLineInfo>();

            if (this.MarkLineInfos != null && this.MarkLineInfos.Count > 0)
            {
                result = this.MarkLineInfos.FindAll((MarkLineInfo p) => p.Range.IntersectWithRange(range));
            }

            return result;
        }


        /// <summary>
        /// Gathers the intersecting mark line runs and passes them, with the range itself, to
        /// MarkLineInfo.GetCommonMarkLine, which decides the result.
        /// </summary>
        public MarkLineInfo GetCommonTextMarkInfo(bool ignoreSelectedRange)
        {
            Range range = _SelectedRange;
            if (ignoreSelectedRange)
            {
                range = new Range(0, m_originalText.Length);
            }

            List<MarkLineInfo> infos = new List<MarkLineInfo>();

            if (this.MarkLineInfos != null && this.MarkLineInfos.Count > 0)
            {
                infos = this.MarkLineInfos.FindAll((MarkLineInfo p) => p.Range.IntersectWithRange(range));
            }

            return MarkLineInfo.GetCommonMarkLine(infos, range);
        }

        /// <summary>
        /// Narrows the intersecting mark line runs to those with UnderLineExist set; runs without
        /// an underline are left out.
        /// </summary>
        public List<MarkLineInfo> GetSelectionUnderlineInfos(bool ignoreSelectedRange)
        {
            List<MarkLineInfo> result = new List<MarkLineInfo>();

            List<MarkLineInfo> infos = GetSelectionTextMarkLineInfos(ignoreSelectedRange);
            if (infos != null && infos.Count > 0)
            {
                result = infos.FindAll((MarkLineInfo p) => p.UnderLineExist);
            }

            return result;
        }

        /// <summary>
        /// Narrows the intersecting mark line runs to those with StrikeThroughExist set.
        /// </summary>
        public List<MarkLineInfo> GetSelectionStrikeThroughInfos(bool ignoreSelectedRange)
        {
            List<MarkLineInfo> result = new List<MarkLineInfo>();
            List<MarkLineInfo> infos = GetSelectionTextMarkLineInfos(ignoreSelectedRange);
            if (infos != null && infos.Count > 0)
            {
                result = infos.FindAll((MarkLineInfo p) => p.StrikeThroughExist);
            }

            return result;
        }
    }
}
