/*
 * Splits mark-line decorations into drawable coloured segments and cuts link spans out of
 * formatting ranges. GetMarkLineDrawingInfos takes each mark line and picks the foreground-colour
 * ranges that touch it. GetMarkLineDrawingInfosForMarkLineInfo then cuts that mark line into
 * segments coloured by those ranges or by a default brush, and all segments are ordered by start
 * position. Each CheckLinkModelFor* method views its list of mark-line, background-colour or
 * foreground-colour entries as BaseAttributeInfo. It lets checkLinkModelForAttributes drop, trim
 * or split every entry overlapping a link range, then writes the result back into the caller's
 * list. All methods are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Mind.FormulaLib.Commons;
using System.Windows.Media;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.Mind.FormulaLib.Data
{
    /// <summary>
    /// Supporting Utils for Attributes, mainly deal with Markline and Bgcolor.
    /// </summary>
    public class AttributeUtil
    {
        /// <summary>
        /// 根据字体色属性找到相交的字体色信息列表
        /// </summary>
        /// <param name="markLineInfo"></param>
        /// <param name="fgColorInfos"></param>
        /// <returns></returns>
        private static List<FgColorInfo> FindIntersectedFgColorInfos(MarkLineInfo markLineInfo,
            List<FgColorInfo> fgColorInfos)
        {
            var intersectedBg = new List<FgColorInfo>();
            // A null or empty colour list gives an empty result; the ?. makes a null list compare
            // as false instead of throwing.
            if (fgColorInfos?.Count > 0)
            {
                var markLineRange = markLineInfo.Range;
                var marklineStart = markLineRange.Location;
                var marklineEnd = markLineRange.End;
                intersectedBg = fgColorInfos.FindAll(p =>
                      (p.Range.Location <= marklineEnd && p.Range.End >= marklineStart)).ToList();
            }

            return intersectedBg;
        }

        /// <summary>
        /// 根据MarkLineInfo列表和字体色信息确定全部MarkLine绘制段信息
        /// </summary>
        public static List<MarkLineDrawingInfo> GetMarkLineDrawingInfos(List<MarkLineInfo> markLineInfos,
            List<FgColorInfo> fgColorInfos, List<LinkInfo> linkInfos, Brush defaultColor)
        {
            var drawingInfos = new List<MarkLineDrawingInfo>();
            // A null or empty mark-line list returns a fresh empty list without looking at the
            // other arguments.
            if (markLineInfos == null || markLineInfos.Count == 0)
            {
                return drawingInfos;
            }
            try
            {
                foreach (var markLineInfo in markLineInfos)
                {
                    //有相交的FgColors
                    var intersectedFgColor = FindIntersectedFgColorInfos(markLineInfo, fgColorInfos);
                    // Only the colour ranges touching this mark line are passed on, so the
                    // splitter never sees unrelated ranges.
                    var temDrawinginfos =
                        GetMarkLineDrawingInfosForMarkLineInfo(markLineInfo, intersectedFgColor, defaultColor);
                    drawingInfos.AddRange(temDrawinginfos);
                }

                // Segments come out grouped per mark line; sorting on each segment's own range
                // start interleaves them by position so they can be drawn left to right.
                drawingInfos = drawingInfos.OrderBy(p => p.MarkLineInfo.Range.Location).ToList();
            }
            catch (Exception ex)
            {
                // On an exception the segments built so far are returned, possibly unsorted,
                // instead of the error propagating.
                Logger.LogException("GetMarkLineDrawingInfos Exception Occurred !", ex);
            }

            return drawingInfos;
        }

        /// <summary>
        /// 根据MarkLineInfo和FgColorInfos确定MarkLIne绘制段信息
        /// </summary>
        public static List<MarkLineDrawingInfo> GetMarkLineDrawingInfosForMarkLineInfo(MarkLineInfo markLineInfo,
            List<FgColorInfo> fgColorInfos, Brush defaultColor)
        {
            var drawingInfos = new List<MarkLineDrawingInfo>();
            // A null mark line, or one whose IsValid check fails, yields no segments.
            if (markLineInfo == null || !markLineInfo.IsValid())
            {
                return drawingInfos;
            }

            // With no colour ranges the whole mark line is drawn in the default brush as a single
            // cloned segment.
            if (fgColorInfos.Count == 0)
            {
                var drawing = new MarkLineDrawingInfo(markLineInfo.Clone() as MarkLineInfo, defaultColor);
                drawingInfos.Add(drawing);
                return drawingInfos;
            }

            var markLineRange = markLineInfo.Range;
            var startIndex = markLineRange.Location;
            var endIndex = markLineRange.End;

            try
            {
                var orderedFgColorInfos = fgColorInfos.OrderBy(p => p.Range.Location).ToList();
                // If one colour range spans the whole mark line, the first such range in start
                // order colours it entirely and no splitting happens.
                var fgColorInfo = orderedFgColorInfos.FirstOrDefault(p => p.Range.Location <= startIndex && p.Range.End >= endIndex);
                if (fgColorInfo != null) //fgcolor覆盖markline
                {
                    var decorateInfo = markLineInfo.Clone() as MarkLineInfo;
                    var drawerColor = Utils.BrushFromArgbStr(fgColorInfo.FColor);
                    var drawingInfo = new MarkLineDrawingInfo(decorateInfo, drawerColor);
                    drawingInfos.Add(drawingInfo);
                    return drawingInfos;
                }

                for (var i = 0; i < orderedFgColorInfos.Count; i++)
                {
                    var fgcolorInfo = orderedFgColorInfos[i];
                    var range = fgcolorInfo.Range;
                    var location = range.Location;
                    var end = range.End;
                    // The cursor lies strictly inside this colour range, so the colour covers from
                    // the cursor to the range end.
                    if (startIndex > location && startIndex < end) //两者第一个交点在<fgcolorInfo.Range的中间
                    {
                        var decorateInfo = markLineInfo.Clone() as MarkLineInfo;
                        var newRange = Range.NewRange(startIndex, end);
                        decorateInfo.Range = newRange;
                        var drawerColor = Utils.BrushFromArgbStr(fgcolorInfo.FColor);
                        var drawingInfo = new MarkLineDrawingInfo(decorateInfo, drawerColor);
                        drawingInfos.Add(drawingInfo);

                        // Only the last colour range emits the trailing default piece, because an
                        // earlier range may be followed by another that covers the rest.
                        if (end < endIndex && i == orderedFgColorInfos.Count - 1)
                        {
                            var decorateInfoRemain = markLineInfo.Clone() as MarkLineInfo;
                            var newRangeRemain = Range.NewRange(end, endIndex);
                            decorateInfoRemain.Range = newRangeRemain;
                            var drawingInfoRemain = new MarkLineDrawingInfo(decorateInfoRemain, defaultColor);
                            drawingInfos.Add(drawingInfoRemain);
                        }
                    }
                    else if (startIndex <= location) //两者第一个交点在>=fgcolorInfo.Range开始
                    {
                        // A gap between the cursor and the colour range start is drawn in the
                        // default brush; when they coincide nothing is emitted.
                        if (startIndex < location)
                        {
                            var decorateInfoStart = markLineInfo.Clone() as MarkLineInfo;
                            var newRangeStart = Range.NewRange(startIndex, location);
                            decorateInfoStart.Range = newRangeStart;
                            var drawingInfoStart = new MarkLineDrawingInfo(decorateInfoStart, defaultColor);
                            drawingInfos.Add(drawingInfoStart);
                        }

                        // The colour range ends within the mark line, so it is drawn in full from
                        // its start to its end.
                        if (end <= endIndex)
                        {
                            var decorateInfo = markLineInfo.Clone() as MarkLineInfo;
                            var newRange = Range.NewRange(location, end);
                            decorateInfo.Range = newRange;
                            var drawerColor = Utils.BrushFromArgbStr(fgcolorInfo.FColor);
                            var drawingInfo = new MarkLineDrawingInfo(decorateInfo, drawerColor);
                            drawingInfos.Add(drawingInfo);

                            if (range.End < endIndex && i == orderedFgColorInfos.Count - 1)
                            {
                                var decorateInfoRemain = markLineInfo.Clone() as MarkLineInfo;
                                var newRangeRemain = Range.NewRange(end, endIndex);
                                decorateInfoRemain.Range = newRangeRemain;
                                var drawingInfoRemain = new MarkLineDrawingInfo(decorateInfoRemain, defaultColor);
                                drawingInfos.Add(drawingInfoRemain);
                            }
                        }
                        else
                        {
                            // The colour range runs past the mark line end, so its piece is
                            // clipped at endIndex.
                            var decorateInfo = markLineInfo.Clone() as MarkLineInfo;
                            var newRange = Range.NewRange(location, endIndex);
                            decorateInfo.Range = newRange;
                            var drawerColor = Utils.BrushFromArgbStr(fgcolorInfo.FColor);
                            var drawingInfo = new MarkLineDrawingInfo(decorateInfo, drawerColor);
                            drawingInfos.Add(drawingInfo);
                        }
                    }
                    else
                    {
                        // The colour range ends at or before startIndex, so it adds nothing new; if it
                        // is the last one, the remainder after startIndex keeps the default colour.
                        if (startIndex < endIndex && i == orderedFgColorInfos.Count - 1)
                        {
                            var decorateInfoRemain = markLineInfo.Clone() as MarkLineInfo;
                            decorateInfoRemain.Range = Range.NewRange(startIndex, endIndex);
                            drawingInfos.Add(new MarkLineDrawingInfo(decorateInfoRemain, defaultColor));
                        }
                        continue;
                    }

                    // Move the cursor past the colour range just drawn; the last branch above
                    // skips this through continue and leaves the cursor where it was.
                    startIndex = end;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetMarkLineDrawingInfosForMarkLineInfo Exception Occurred !", ex);
            }

            return drawingInfos;
        }



        /// <summary>
        /// 检查标线信息列表，分割其中与LinkInfo有交集的MarklineInfo
        /// </summary>
        /// <param name="markLineInfos"></param>
        /// <param name="linkInfos"></param>
        public static void CheckLinkModelForMarklineInfos(List<MarkLineInfo> markLineInfos, List<LinkInfo> linkInfos)
        {
            if (markLineInfos == null || markLineInfos.Count == 0)
            {
                return;
            }

            if (linkInfos == null || linkInfos.Count == 0)
            {
                return;
            }

            // Viewing the entries as BaseAttributeInfo lets one routine serve all three attribute
            // kinds; the cast back throws InvalidCastException if any element, including clones
            // added by the split, is not a MarkLineInfo.
            var tmpModels = markLineInfos.Cast<BaseAttributeInfo>().ToList();
            checkLinkModelForAttributes(tmpModels, linkInfos, AttributeType.MarkLine);
            var tmpMarklines = tmpModels.Cast<MarkLineInfo>().ToList();
            // The caller's list object is refilled in place, so other references to it see the
            // split result.
            markLineInfos.Clear();
            markLineInfos.AddRange(tmpMarklines);
        }

        /// <summary>
        /// 检查背景色信息列表，分割其中与LinkInfo有交集的背景色信息
        /// </summary>
        /// <param name="bgColorInfos"></param>
        /// <param name="linkInfos"></param>
        public static void CheckLinkModelForBgColorInfos(List<BgColorInfo> bgColorInfos, List<LinkInfo> linkInfos)
        {
            if (bgColorInfos == null || bgColorInfos.Count == 0)
            {
                return;
            }

            if (linkInfos == null || linkInfos.Count == 0)
            {
                return;
            }

            var tmpModels = bgColorInfos.Cast<BaseAttributeInfo>().ToList();
            // Same in-place pattern as for mark lines; the cast back requires every resulting
            // element to be a BgColorInfo.
            checkLinkModelForAttributes(tmpModels, linkInfos, AttributeType.MarkLine);
            var tmpMarklines = tmpModels.Cast<BgColorInfo>().ToList();
            bgColorInfos.Clear();
            bgColorInfos.AddRange(tmpMarklines);
        }

        /// <summary>
        /// 检查字体色列表，分割其中与LinkInfo有交集的字体色信息
        /// </summary>
        public static void CheckLinkModelForFgColorInfos(List<FgColorInfo> fgColorInfos, List<LinkInfo> linkInfos)
        {
            if (fgColorInfos == null || fgColorInfos.Count == 0)
            {
                return;
            }

            if (linkInfos == null || linkInfos.Count == 0)
            {
                return;
            }

            var tmpModels = fgColorInfos.Cast<BaseAttributeInfo>().ToList();
            // Same in-place pattern; every resulting element must be an FgColorInfo for the cast
            // back to succeed.
            checkLinkModelForAttributes(tmpModels, linkInfos, AttributeType.MarkLine);
            var tmpMarklines = tmpModels.Cast<FgColorInfo>().ToList();
            fgColorInfos.Clear();
            fgColorInfos.AddRange(tmpMarklines);
        }


        /// <summary>
        /// 移除Link模型范围的相交的各种格式模型
        /// </summary>
        /// <param name="baseAttributes">格式模型列表</param>
        /// <param name="linkInfos">需要移除的Link模型范围</param>
        /// <param name="attributeType">格式类型</param>
        private static void checkLinkModelForAttributes(List<BaseAttributeInfo> baseAttributes,
          List<LinkInfo> linkInfos, AttributeType attributeType)
        {
            if (linkInfos != null && linkInfos.Count > 0)
            {
                foreach (var linkInfo in linkInfos)
                {
                    var linkInfoRange = linkInfo.LinkRange;
                    // FindAll returns a separate list, so the loop below can remove from and add
                    // to baseAttributes without breaking its own enumeration.
                    var baseAttributeInfos = baseAttributes.FindAll(p => p.Range.IntersectWithRange(linkInfoRange));
                    if (baseAttributeInfos != null && baseAttributeInfos.Count > 0)
                    {
                        foreach (var tempMarkLineModel in baseAttributeInfos)
                        {
                            var baRange = tempMarkLineModel.Range;
                            // An entry lying wholly inside the link is dropped.
                            if (linkInfoRange.ContainsRange(baRange))
                            {
                                baseAttributes.Remove(tempMarkLineModel);
                            }
                            else if (baRange.ContainsRange(linkInfoRange))
                            {
                                // An entry enclosing the link is split in two: the original keeps
                                // the part before the link and a clone takes the part after it.
                                // Example: entry 0–20 with link 5–8 becomes 0–5 and 8–20.
                                var newBaseAttribute = tempMarkLineModel.Clone();
                                newBaseAttribute.Range = Range.NewRange(linkInfoRange.End, baRange.End);
                                // The clone is appended at the end of the list, so links handled
                                // later in the outer loop check it too.
                                baseAttributes.Add(newBaseAttribute);
                                tempMarkLineModel.Range = Range.NewRange(baRange.Location, linkInfoRange.Location);

                            }
                            else if (baRange.Location < linkInfoRange.Location && baRange.End > linkInfoRange.Location)
                            {
                                // The entry starts before the link and ends inside it, so it is
                                // trimmed to end at the link start.
                                tempMarkLineModel.Range = Range.NewRange(baRange.Location, linkInfoRange.Location);
                            }
                            else if (baRange.Location < linkInfoRange.End && baRange.End > linkInfoRange.End)
                            {
                                // The entry starts inside the link and ends after it, so it is
                                // trimmed to start at the link end.
                                tempMarkLineModel.Range = Range.NewRange(linkInfoRange.End, baRange.End);
                            }
                        }
                    }
                }
            }
        }
    }
}
