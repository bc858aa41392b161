/*
 * Applies a style change to a character range by rebuilding one of the editor's four style lists
 * (foreground color, background color, mark line, text attribute), and provides lookups on those
 * lists. The two update methods keep the infos outside the range, then walk the overlapping infos
 * in start order with a cursor that moves from range start to range end. That walk splits each
 * overlapping info into an unchanged part and a changed part, and fills any gap no info covers
 * with the default info plus the change. The sorted pieces are merged and written back into the
 * shared list. The color setters instead clear the range, add one new info and merge.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Undo;
using ELLEDEX.Mind.FormulaLib.Commons;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    /// <summary>
    /// 编辑器文本样式功能
    /// </summary>
    public partial class VisualTextEditor : EditorInnerVisual
    {

        #region 更新AttributeInfo
        /// <summary>
        /// 更新AttributeInfo
        /// </summary>
        /// <param name="range"></param>
        /// <param name="customAttribute"></param>
        /// <param name="changeType"></param>
        private void updateAttributeInfoWithAttribute(Range range, CustomAttribute customAttribute, AttributeChangeType changeType)
        {
            // Any exception is logged and swallowed; because the typed Cast runs before Clear, a
            // failure in that step leaves the stored list as it was.
            try
            {
                int location = range.Location;
                int end = range.End;
                // The attribute type picks which of the four collections is read here and replaced
                // at the end.
                var attributeType = Convertor.GetAttributeTypeWithAttributeChangeType(changeType);
                
                // The default info gets the same change, so a gap no info covers still receives
                // the new attribute on top of default styling.
                BaseAttributeInfo normalAttributeInfo = this.GetNormalAttributeInfo(attributeType);
                this.updateAttributeInfo(normalAttributeInfo, customAttribute, changeType);

                // This list is the base of the result; every piece built in the loop is added to
                // it, and it replaces the stored collection at the end.
                var rangeIntersectAttributeInfos = FindAttributeInfosIntersectWithRange(range, attributeType, false);

                // The loop depends on this start order: each pass moves the cursor to the current
                // info's end, so a gap before the next info is filled on the next pass.
                var relatedAttributeInfos = FindAttributeInfosIntersectWithRange(range, attributeType, true).OrderBy(p => p.Range.Location).ToList();

                if (relatedAttributeInfos.Count > 0)
                {
                    for (int i = 0; i < relatedAttributeInfos.Count; i++)
                    {
                        var attributeInfo = relatedAttributeInfos[i];
                        // The clone receives the change, so this variable holds the changed form
                        // of the info while attributeInfo keeps the old form for the parts outside
                        // the range.
                        var originAttributeInfo = attributeInfo.Clone();
                        this.updateAttributeInfo(originAttributeInfo, customAttribute, changeType);

                        var attributeRange = attributeInfo.Range;
                        var attributeStart = attributeRange.Location;
                        var attributeEnd = attributeRange.End;

                        // The range starts strictly inside this info, so the info's head must stay
                        // as it was. Example: range [5,15) with info [0,8) gives [0,5) unchanged
                        // and [5,8) changed.
                        if (location > attributeStart && location < attributeEnd)//当前info包含location
                        {
                            // If applying the change gives back equal content, the info needs no
                            // split and is kept whole.
                            if (!attributeInfo.ContentEquals(originAttributeInfo))
                            {
                                var newAttributeInfo1 = attributeInfo.Clone();
                                newAttributeInfo1.Range = Range.NewRange(attributeStart, location);
                                rangeIntersectAttributeInfos.Add(newAttributeInfo1);

                                // The range ends inside or at the end of this info, so the changed
                                // piece is [location,end) and any rest after end keeps the old
                                // content.
                                if (end <= attributeEnd)
                                {
                                    var newAttributeInfo2 = originAttributeInfo.Clone();
                                    newAttributeInfo2.Range = Range.NewRange(location, end);
                                    rangeIntersectAttributeInfos.Add(newAttributeInfo2);

                                    if (end < attributeEnd)
                                    {
                                        var newAttributeInfo3 = attributeInfo.Clone();
                                        newAttributeInfo3.Range = Range.NewRange(end, attributeEnd);
                                        rangeIntersectAttributeInfos.Add(newAttributeInfo3);
                                    }
                                }
                                else
                                {
                                    var newAttributeInfo2 = originAttributeInfo.Clone();
                                    newAttributeInfo2.Range = Range.NewRange(location, attributeEnd);
                                    rangeIntersectAttributeInfos.Add(newAttributeInfo2);

                                    // Only the last info fills the tail [attributeEnd,end) with
                                    // the default info; for earlier infos, the next pass fills
                                    // that gap from its own cursor.
                                    if (i == relatedAttributeInfos.Count - 1)
                                    {
                                        var newAttributeInfo3 = normalAttributeInfo.Clone();
                                        newAttributeInfo3.Range = Range.NewRange(attributeEnd, end);
                                        rangeIntersectAttributeInfos.Add(newAttributeInfo3);
                                    }
                                }
                            }
                            else
                            {
                                // The existing object is reused, not a copy, because its content
                                // is unchanged.
                                rangeIntersectAttributeInfos.Add(attributeInfo);

                                if(end > attributeEnd && i == relatedAttributeInfos.Count - 1)
                                {
                                    var newAttributeInfo3 = normalAttributeInfo.Clone();
                                    newAttributeInfo3.Range = Range.NewRange(attributeRange.End, end);
                                    rangeIntersectAttributeInfos.Add(newAttributeInfo3);                                    
                                }
                            }

                        }
                        else if (location <= attributeRange.Location)
                        {
                            // A positive gap between the cursor and this info's start is covered
                            // by no info, so it gets the changed default. Continuing the example,
                            // with info [10,20) and the cursor at 8, the gap is [8,10).
                            if (location < attributeRange.Location)
                            {
                                var normalAttributeInfo1 = normalAttributeInfo.Clone();
                                normalAttributeInfo1.Range = Range.NewRange(location, attributeInfo.Range.Location);
                                rangeIntersectAttributeInfos.Add(normalAttributeInfo1);
                            }

                            // No Range is assigned here, so the piece relies on Clone carrying
                            // over the info's full range, which lies wholly inside the changed
                            // range.
                            if(attributeRange.End <= end)
                            {
                                var newAttributeInfo2 = originAttributeInfo.Clone();
                                rangeIntersectAttributeInfos.Add(newAttributeInfo2);

                                if(attributeRange.End < end && i == relatedAttributeInfos.Count - 1)
                                {
                                    var normalAttributeInfo1 = normalAttributeInfo.Clone();
                                    normalAttributeInfo1.Range = Range.NewRange(attributeRange.End, end);
                                    rangeIntersectAttributeInfos.Add(normalAttributeInfo1);
                                }
                            }
                            else
                            {
                                // The range ends inside this info: [start,end) takes the change
                                // and [end,attributeEnd) keeps the old content. In the example
                                // this gives [10,15) and [15,20).
                                var newAttributeInfo2 = originAttributeInfo.Clone();
                                newAttributeInfo2.Range = Range.NewRange(attributeRange.Location, end);
                                rangeIntersectAttributeInfos.Add(newAttributeInfo2);
                                
                                var newAttributeInfo3 = attributeInfo.Clone();
                                newAttributeInfo3.Range = Range.NewRange(end, attributeRange.End);
                                rangeIntersectAttributeInfos.Add(newAttributeInfo3);
                            }
                        }

                        // The cursor moves to this info's end, so the next info's gap test starts
                        // there.
                        location = attributeInfo.Range.End;
                    }
                }
                else
                {
                    // No info overlaps, so the whole range becomes a single changed default info.
                    var newAttributeInfo = normalAttributeInfo.Clone();
                    newAttributeInfo.Range = range;
                    rangeIntersectAttributeInfos.Add(newAttributeInfo);
                }

                // Pieces were added out of order (outside infos first, then loop pieces), so they
                // are sorted by start before merging.
                rangeIntersectAttributeInfos = rangeIntersectAttributeInfos.OrderBy(p => p.Range.Location).ToList();

                // The merge works on the local list here, before the result is written back.
                this.valiateCheckAndMergeAttributeInfo(rangeIntersectAttributeInfos, attributeType);
                
                switch (attributeType)
                {
                    case AttributeType.FgColor:
                        // Cast throws if any element is not the expected subtype; the catch block
                        // then logs the error.
                        var fgColorInfos = rangeIntersectAttributeInfos.Cast<FgColorInfo>().ToList();
                        this.FgColorInfos.Clear();
                        this.FgColorInfos.AddRange(fgColorInfos);
                        break;
                    case AttributeType.BgColor:
                        var bgColorInfos = rangeIntersectAttributeInfos.Cast<BgColorInfo>().ToList();
                        this.BgColorInfos.Clear();
                        this.BgColorInfos.AddRange(bgColorInfos);
                        break;
                    case AttributeType.MarkLine:
                        var marklineInfos = rangeIntersectAttributeInfos.Cast<MarkLineInfo>().ToList();
                        this.MarkLineInfos.Clear();
                        this.MarkLineInfos.AddRange(marklineInfos);
                        break;
                    case AttributeType.Text:
                        var textAttributeInfos = rangeIntersectAttributeInfos.Cast<TextAttributeInfo>().ToList();
                        this.TextAttributeInfos.Clear();
                        this.TextAttributeInfos.AddRange(textAttributeInfos);
                        break;
                    // Any other attribute type leaves every collection untouched, so the work
                    // above is discarded.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("改变文本自定义属性时出错！", ex);
            }
        }
        #endregion

        #region 更新TextAttributeInfo
        /// <summary>
        /// 更新TextAttributeInfo
        /// </summary>
        /// <param name="range"></param>
        /// <param name="customAttribute"></param>
        /// <param name="changeType"></param>
        public void updateTextAttributeWithAttribute(Range range, CustomAttribute customAttribute, AttributeChangeType changeType)
        {
            // This method is the text-attribute form of the method above. It filters
            // TextAttributeInfos directly and casts clones to TextAttributeInfo. Unlike the method
            // above, it writes the list back first and merges the stored list afterwards.
            try
            {
                int location = range.Location;
                int end = range.End;

                TextAttributeInfo normalAttributeInfo = this.GetNormalTextAttributeInfo();
                this.updateTextAttributeInfo(normalAttributeInfo, customAttribute, changeType);

                // Infos ending at or before the range start, or starting at or after its end, are
                // kept as they are. Example: for range [5,10), infos [0,5) and [10,12) count as
                // outside.
                List<TextAttributeInfo> rangeIntersectAttributeInfos = this.TextAttributeInfos.FindAll(p =>
                 p.Range.End <= range.Location || p.Range.Location >= range.End).ToList();

                // Infos that IntersectWithRange reports as overlapping are sorted by start so the
                // cursor walk below can fill gaps in order.
                var relatedAttributeInfos = this.TextAttributeInfos.FindAll(p => p.Range.IntersectWithRange(range)).ToList().OrderBy(p => p.Range.Location).ToList();

                if (relatedAttributeInfos.Count > 0)
                {
                    for (int i = 0; i < relatedAttributeInfos.Count; i++)
                    {
                        var attributeInfo = relatedAttributeInfos[i];
                        // The clone holds the info after the change; attributeInfo keeps the old
                        // content for the parts outside the range.
                        var originAttributeInfo = (TextAttributeInfo)attributeInfo.Clone();
                        this.updateTextAttributeInfo(originAttributeInfo, customAttribute, changeType);

                        var attributeRange = attributeInfo.Range;
                        var attributeStart = attributeRange.Location;
                        var attributeEnd = attributeRange.End;

                        // The range begins strictly inside this info, so the info is split at
                        // location when the change alters its content.
                        if (location > attributeStart && location < attributeEnd)//当前info包含location
                        {
                            if (!attributeInfo.ContentEquals(originAttributeInfo))
                            {
                                var newAttributeInfo1 = (TextAttributeInfo)attributeInfo.Clone();
                                newAttributeInfo1.Range = Range.NewRange(attributeStart, location);
                                rangeIntersectAttributeInfos.Add(newAttributeInfo1);

                                // The range ends within this info, so the changed piece is
                                // [location,end) and a remainder [end,attributeEnd) keeps the old
                                // content.
                                if (end <= attributeEnd)
                                {
                                    var newAttributeInfo2 = (TextAttributeInfo)originAttributeInfo.Clone();
                                    newAttributeInfo2.Range = Range.NewRange(location, end);
                                    rangeIntersectAttributeInfos.Add(newAttributeInfo2);

                                    if (end < attributeEnd)
                                    {
                                        var newAttributeInfo3 = (TextAttributeInfo)attributeInfo.Clone();
                                        newAttributeInfo3.Range = Range.NewRange(end, attributeEnd);
                                        rangeIntersectAttributeInfos.Add(newAttributeInfo3);
                                    }
                                }
                                else
                                {
                                    var newAttributeInfo2 = (TextAttributeInfo)originAttributeInfo.Clone();
                                    newAttributeInfo2.Range = Range.NewRange(location, attributeEnd);
                                    rangeIntersectAttributeInfos.Add(newAttributeInfo2);

                                    // Only the final overlapping info adds the default-based tail
                                    // up to end; earlier gaps are filled by the next pass.
                                    if (i == relatedAttributeInfos.Count - 1)
                                    {
                                        var newAttributeInfo3 = (TextAttributeInfo)normalAttributeInfo.Clone();
                                        newAttributeInfo3.Range = Range.NewRange(attributeEnd, end);
                                        rangeIntersectAttributeInfos.Add(newAttributeInfo3);
                                    }
                                }
                            }
                            else
                            {
                                // Unchanged content keeps the original object and its full range.
                                rangeIntersectAttributeInfos.Add(attributeInfo);

                                if (end > attributeEnd && i == relatedAttributeInfos.Count - 1)
                                {
                                    var newAttributeInfo3 = (TextAttributeInfo)normalAttributeInfo.Clone();
                                    newAttributeInfo3.Range = Range.NewRange(attributeRange.End, end);
                                    rangeIntersectAttributeInfos.Add(newAttributeInfo3);
                                }
                            }

                        }
                        else if (location <= attributeRange.Location)
                        {
                            // The cursor is before this info, so the uncovered stretch
                            // [location,start) gets the changed default info.
                            if (location < attributeRange.Location)
                            {
                                var normalAttributeInfo1 = (TextAttributeInfo)normalAttributeInfo.Clone();
                                normalAttributeInfo1.Range = Range.NewRange(location, attributeInfo.Range.Location);
                                rangeIntersectAttributeInfos.Add(normalAttributeInfo1);
                            }

                            if (attributeRange.End <= end)
                            {
                                var newAttributeInfo2 = (TextAttributeInfo)originAttributeInfo.Clone();
                                // The info lies fully inside the range, so the changed clone keeps
                                // the range carried over by Clone.
                                rangeIntersectAttributeInfos.Add(newAttributeInfo2);

                                if (attributeRange.End < end && i == relatedAttributeInfos.Count - 1)
                                {
                                    var normalAttributeInfo1 = (TextAttributeInfo)normalAttributeInfo.Clone();
                                    normalAttributeInfo1.Range = Range.NewRange(attributeRange.End, end);
                                    rangeIntersectAttributeInfos.Add(normalAttributeInfo1);
                                }
                            }
                            else
                            {
                                // The info runs past the range end, so it is cut at end: the
                                // changed part comes before end, the old content after it.
                                var newAttributeInfo2 = (TextAttributeInfo)originAttributeInfo.Clone();
                                newAttributeInfo2.Range = Range.NewRange(attributeRange.Location, end);
                                rangeIntersectAttributeInfos.Add(newAttributeInfo2);

                                var newAttributeInfo3 = (TextAttributeInfo)attributeInfo.Clone();
                                newAttributeInfo3.Range = Range.NewRange(end, attributeRange.End);
                                rangeIntersectAttributeInfos.Add(newAttributeInfo3);
                            }
                        }

                        // The cursor advances to this info's end; gaps are always measured from
                        // the previous info's end.
                        location = attributeInfo.Range.End;
                    }
                }
                else
                {
                    var newAttributeInfo = (TextAttributeInfo)normalAttributeInfo.Clone();
                    newAttributeInfo.Range = range;
                    rangeIntersectAttributeInfos.Add(newAttributeInfo);
                }

                // The stored list is replaced with the sorted pieces before merging, because the
                // merge call below works on TextAttributeInfos itself.
                rangeIntersectAttributeInfos = rangeIntersectAttributeInfos.OrderBy(p => p.Range.Location).ToList();
                this.TextAttributeInfos.Clear();
                this.TextAttributeInfos.AddRange(rangeIntersectAttributeInfos); 

                //进行合并     
                this.valiateCheckAndMergeTextAttributeInfo(this.TextAttributeInfos);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("改变文本自定义属性时出错！", ex);
            }
        }
        #endregion

        #region this.BgColorInfos

        /// <summary>
        /// 更新范围内的BgColorInfo
        /// </summary>
        /// <param name="range"></param>
        /// <param name="color"></param>
        public void updateBgColorInfoWithSelectedColor(Range range, string color)
        {
            // An empty range or a null or empty color does nothing, so no zero-length or colorless
            // info is added.
            if (range.Length == 0 || string.IsNullOrEmpty(color))
            {                
                return;
            }

            try
            {
                // Clearing first removes background color from the range, so the new info does not
                // overlap older ones there.
                clearBgColorInfoWithSeletedRange(range);
                var bgColorInfo = new BgColorInfo(range, color);
                // The new info is appended at the end of the list, and the merge step is left to
                // handle its place among its neighbours.
                this.BgColorInfos.Add(bgColorInfo);

                //进行合并
                this.valiateCheckAndMergeBgColorInfo(this.BgColorInfos);

            }
            catch (Exception ex)
            {
                // The failure is only logged; depending on where it occurred, the clear may
                // already have taken effect.
                Infrastructure.Log.Logger.LogException("更新指定选中区间内文本背景色时出错！", ex);
            }            
        }
        #endregion

        #region this.FgColorInfos

        /// <summary>
        /// 更新范围内的FgColorInfo
        /// </summary>
        /// <param name="range"></param>
        /// <param name="color"></param>
        public void updateFgColorInfoWithSelectedColor(Range range, string color)
        {
            // This uses the same guard as the background setter: an empty range or missing color
            // leaves FgColorInfos unchanged.
            if (range.Length == 0 || string.IsNullOrEmpty(color))
            {
                return;
            }

            try
            {
                // The foreground color is removed from the range before the new info is added, so
                // the range ends up with one color only.
                this.clearFgColorInfoWithSeletedRange(range);

                var fgColorInfo = new FgColorInfo(range, color);
                // The new info is appended and then merged with the rest of the list.
                this.FgColorInfos.Add(fgColorInfo);
                //进行合并
                this.valiateCheckAndMergeFgColorInfo(this.FgColorInfos);
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("更新指定选中区间内文本前景色时出错！", ex);
            }
        }
        #endregion        

        #region 清空指定AttributeInfo
        /// <summary>
        /// 清空指定Range内的AttributeInfo
        /// </summary>
        /// <param name="range"></param>
        /// <param name="attributeType"></param>
        private void clearAttributeInfosWithSelectedRange(Range range, AttributeType attributeType)
        {
            // A negative start or a non-positive length returns at once, so no clear method sees
            // an empty or invalid range.
            if (range.Location < 0 || range.Length <= 0) return;

            switch (attributeType)
            {
                case AttributeType.Text:
                    this.clearTextAttributeInfoWithSelectedRange(range);
                    break;
                case AttributeType.FgColor:
                    this.clearFgColorInfoWithSeletedRange(range);
                    break;
                case AttributeType.BgColor:
                    this.clearBgColorInfoWithSeletedRange(range);
                    break;
                case AttributeType.MarkLine:
                    // For mark lines, only infos of MarklineType.Line are passed to the clear
                    // call.
                    this.clearMarklineInfoWithSelectedRange(range, MarklineType.Line);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 查询指定Location位置处的AttributeInfo
        /// <summary>
        /// 查询指定Location位置处的AttributeInfo
        /// </summary>
        /// <param name="location"></param>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        private BaseAttributeInfo findAttributeInLocation(int location, AttributeType attributeType)
        {
            // Null is returned when no info matches or when the attribute type has no case below.
            BaseAttributeInfo attributeInfo = null;
            switch (attributeType)
            {
                case AttributeType.Text:
                    // Both bounds are inclusive, so a location equal to an info's End matches.
                    // With adjacent infos [0,5) and [5,9), location 5 returns whichever of them
                    // comes first in the list.
                    attributeInfo = this.TextAttributeInfos.FirstOrDefault(p => p.Range.Location <= location && p.Range.End >= location); 
                    break;
                case AttributeType.FgColor:
                    // This uses the same inclusive test on the foreground list; the first match in
                    // list order wins.
                    attributeInfo = this.FgColorInfos.FirstOrDefault(p => p.Range.Location <= location && p.Range.End >= location);
                    break;
                case AttributeType.BgColor:
                    // This uses the same inclusive test on the background list.
                    attributeInfo = this.BgColorInfos.FirstOrDefault(p => p.Range.Location <= location && p.Range.End >= location); 
                    break;
                case AttributeType.MarkLine:
                    // Mark lines of every kind are searched here, with no filter on line type.
                    attributeInfo = this.MarkLineInfos.FirstOrDefault(p => p.Range.Location <= location && p.Range.End >= location); 
                    break;
                default:
                    break;
            }

            return attributeInfo;
        }

        /// <summary>
        /// 查询指定Location位置处的AttributeInfoRange的开头或结尾
        /// </summary>
        /// <param name="location"></param>
        /// <param name="attributeType"></param>
        /// <param name="rangeStart"></param>
        /// <returns></returns>
        private BaseAttributeInfo findAttributeInfoInRangeStartOrEnd(int location, bool rangeStart, AttributeType attributeType)
        {
            // The result stays null if no info starts or ends exactly at location, or if the type
            // is unhandled.
            BaseAttributeInfo attributeInfo = null;
            switch (attributeType)
            {
                case AttributeType.Text:
                    // When rangeStart is true, location is matched against an info's start;
                    // otherwise it is matched against its End. Both matches are exact, not
                    // containment.
                    if (rangeStart)
                    {
                        // Example: with info [3,8), location 3 finds it only when rangeStart is
                        // true, and location 8 only when it is false.
                        attributeInfo = this.TextAttributeInfos.FirstOrDefault(p => p.Range.Location == location);
                    }
                    else
                    {
                        attributeInfo = this.TextAttributeInfos.FirstOrDefault(p => p.Range.End == location);
                    }

                    break;
                case AttributeType.FgColor:
                    if (rangeStart)
                    {
                        // This uses the same exact start match on the foreground list; the first
                        // match in list order is returned.
                        attributeInfo = this.FgColorInfos.FirstOrDefault(p => p.Range.Location == location);
                    }
                    else
                    {
                        attributeInfo = this.FgColorInfos.FirstOrDefault(p => p.Range.End == location);
                    }

                    break;
                case AttributeType.BgColor:
                    if (rangeStart)
                    {
                        // This uses the same exact start match on the background list.
                        attributeInfo = this.BgColorInfos.FirstOrDefault(p => p.Range.Location == location);
                    }
                    else
                    {
                        attributeInfo = this.BgColorInfos.FirstOrDefault(p => p.Range.End == location);
                    }
                    break;
                case AttributeType.MarkLine:
                    if (rangeStart)
                    {
                        // Mark lines are matched on start or end regardless of line type.
                        attributeInfo = this.MarkLineInfos.FirstOrDefault(p => p.Range.Location == location);
                    }
                    else
                    {
                        attributeInfo = this.MarkLineInfos.FirstOrDefault(p => p.Range.End == location);
                    }       
                    
                    break;
                default:
                    break;
            }

            // The caller must handle a null result.
            return attributeInfo;
        }
        #endregion

    }
}
