/*
 * Keeps the editor's range-based formatting spans (text attributes, foreground and background
 * colours, underline and strike-through mark lines, and links) in step with the text when
 * characters are deleted or when formatting is cleared from a selection. Each typed list is copied
 * into a list of BaseAttributeInfo and edited by a shared routine. The result is then written back
 * into the same list object with Clear and AddRange, so callers holding the property see the
 * change. Deletion goes through updateAttributeInfoByRemoveText, which drops, trims or shifts
 * spans and then merges them. Clearing goes through clearAttributeInfoWithSelectedRange, or
 * through clearUnderlineOrStrikeThroughInfos when only one mark-line flag is removed. Tables whose
 * Location lies in a cleared selection have their cells cleared as well. Every per-type wrapper
 * except the link update logs exceptions instead of rethrowing them.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using System.Windows;

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {
        /// <summary>
        /// Runs the shared validate-and-merge step on text attribute spans. The typed list is
        /// viewed as BaseAttributeInfo and the merged result is written back into the same list
        /// object.
        /// </summary>
        private void valiateCheckAndMergeTextAttributeInfo(List<TextAttributeInfo> textAttributeInfos)
        {
            // A null or empty list has nothing to merge and is left as it is.
            if (textAttributeInfos == null || textAttributeInfos.Count == 0)
            {
                return;
            }

            try
            {
                // The cast copy is what the merge routine edits, so removals or additions it makes
                // appear in the caller's list only through the copy-back below.
                var baseAttributeInfos = textAttributeInfos.Cast<BaseAttributeInfo>().ToList();

                valiateCheckAndMergeAttributeInfo(baseAttributeInfos, AttributeType.Text);

                // Refilling the original list instead of replacing it keeps TextAttributeInfos
                // pointing at the same list instance.
                textAttributeInfos.Clear();
                textAttributeInfos.AddRange(baseAttributeInfos.Cast<TextAttributeInfo>().ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("检查并合并自定义前景色信息时出错！", ex);
            }
        }

        /// <summary>
        /// 当删除文本时更新BaseAttributeInfo信息，已删除的BaseAttributeInfo无需再保留。
        /// </summary>
        private void updateAttributeInfoByRemoveText(List<BaseAttributeInfo> attributeInfos, string text,
                                                     Range range, AttributeType attributeType)
        {
            // A negative start or an empty deletion cannot move any span, so the list is left
            // untouched.
            if (range.Location < 0 || range.Length <= 0)
            {
                return;
            }

            if (attributeInfos == null || attributeInfos.Count == 0)
            {
                return;
            }

            // With no text left, every span is dropped. The snapshot below is taken after this, so
            // the loop then does nothing and only the merge runs.
            if (string.IsNullOrEmpty(text))
            {
                attributeInfos.Clear();
            }

            int delLocation = range.Location;
            int delLength = range.Length;
            int delEndPosition = range.End;
            // Iterates over a snapshot because matching spans are removed from attributeInfos
            // inside the loop. The snapshot holds the same span objects, so Range edits reach the
            // caller's list.
            List<BaseAttributeInfo> targetAttributeInfos = new List<BaseAttributeInfo>();
            targetAttributeInfos.AddRange(attributeInfos);

            foreach (var attributeInfo in targetAttributeInfos)
            {
                int tmpLocation = attributeInfo.Range.Location;
                int tmpLength = attributeInfo.Range.Length;
                int tmpEndPosition = attributeInfo.Range.End;

                // Tests for overlap with the deleted range, treating both ends as exclusive. Spans
                // ending at or before delLocation fall through both branches and are left as they
                // are.
                if (tmpEndPosition > delLocation && tmpLocation < delEndPosition)
                {
                    // Span lies wholly inside the deletion, so it disappears.
                    if (tmpLocation >= delLocation && tmpEndPosition <= delEndPosition)
                    {
                        attributeInfos.Remove(attributeInfo);
                    }
                    else if (tmpLocation <= delLocation && tmpEndPosition >= delEndPosition)
                    {
                        // Span encloses the deletion and loses exactly delLength characters. For
                        // example, span 2..10 (length 8) with 4..7 deleted becomes location 2,
                        // length 5.
                        attributeInfo.Range = new Range(tmpLocation, tmpLength - delLength);
                    }
                    else if (tmpLocation <= delLocation)
                    {
                        // Span starts before the deletion and ends inside it, so it keeps only its
                        // head. For example, span 2..6 with 4..9 deleted becomes 2..4.
                        attributeInfo.Range = new Range(tmpLocation, delLocation - tmpLocation);
                    }
                    else
                    {
                        // Span starts inside the deletion and ends after it. Its tail slides back
                        // to delLocation. For example, span 5..12 with 3..8 deleted becomes
                        // location 3, length 4.
                        attributeInfo.Range = new Range(delLocation, tmpEndPosition - delEndPosition);
                    }
                }
                else if (tmpLocation >= delEndPosition)
                {
                    // Span lies wholly after the deletion and shifts left by delLength. For
                    // example, location 10 with 3..6 deleted becomes location 7, same length.
                    attributeInfo.Range = new Range(tmpLocation - delLength, tmpLength);
                }
            }
            
            // Merging after the edits lets spans that became adjacent or overlapping through the
            // shifts be combined under the rules for attributeType.
            valiateCheckAndMergeAttributeInfo(attributeInfos, attributeType);
        }
        
        /// <summary>
        /// Adjusts mark-line spans for a deletion through the shared routine. The same copy, edit
        /// and write-back pattern is used by the text, foreground and background variants below.
        /// </summary>
        private void updateMarkLineInfoByRemoveText(string text, Range range)
        {
            if (range.Location < 0 || range.Length <= 0)
            {
                return;
            }

            if (MarkLineInfos == null || MarkLineInfos.Count == 0)
            {
                return;
            }

            try
            {
                // The shared routine removes items from this copy, and only the copy-back below
                // carries the result to MarkLineInfos.
                var baseAttributeInfos = MarkLineInfos.Cast<BaseAttributeInfo>().ToList();

                updateAttributeInfoByRemoveText(baseAttributeInfos, text, range, AttributeType.MarkLine);       

                MarkLineInfos.Clear();
                MarkLineInfos.AddRange(baseAttributeInfos.Cast<MarkLineInfo>().ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("删除文本时更新自定义下划线，删除线信息时出错！", ex);
            }
        }

        /// <summary>
        /// Same as the mark-line update, applied to font, size and style spans.
        /// </summary>
        private void updateTextAttributeInfoByRemoveText(string text, Range range)
        {
            if (range.Location < 0 || range.Length <= 0)
            {
                return;
            }

            if (TextAttributeInfos == null || TextAttributeInfos.Count == 0)
            {
                return;
            }

            try
            {
                var baseAttributeInfos = TextAttributeInfos.Cast<BaseAttributeInfo>().ToList();
                
                updateAttributeInfoByRemoveText(baseAttributeInfos, text, range, AttributeType.Text);

                TextAttributeInfos.Clear();
                TextAttributeInfos.AddRange(baseAttributeInfos.Cast<TextAttributeInfo>().ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("删除文本时更新自定义字体，字号，字体样式信息时出错！", ex);
            }
        }

        /// <summary>
        /// Same as the mark-line update, applied to foreground colour spans.
        /// </summary>
        private void updateFgColorInfoByRemoveText(string text, Range range)
        {
            if (range.Location < 0 || range.Length <= 0)
            {
                return;
            }

            if (FgColorInfos == null || FgColorInfos.Count == 0)
            {
                return;
            }

            try
            {
                var baseAttributeInfos = FgColorInfos.Cast<BaseAttributeInfo>().ToList();

                updateAttributeInfoByRemoveText(baseAttributeInfos, text, range, AttributeType.FgColor);

                FgColorInfos.Clear();
                FgColorInfos.AddRange(baseAttributeInfos.Cast<FgColorInfo>().ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("删除文本时更新自定义前景色信息时出错！", ex);
            }
        }

        /// <summary>
        /// Same as the mark-line update, applied to background colour spans.
        /// </summary>
        private void updateBgColorInfoByRemoveText(string text, Range range)
        {
            if (range.Location < 0 || range.Length <= 0)
            {
                return;
            }

            if (BgColorInfos == null || BgColorInfos.Count == 0)
            {
                return;
            }

            try
            {
                var baseAttributeInfos = BgColorInfos.Cast<BaseAttributeInfo>().ToList();

                updateAttributeInfoByRemoveText(baseAttributeInfos, text, range, AttributeType.BgColor);

                BgColorInfos.Clear();
                BgColorInfos.AddRange(baseAttributeInfos.Cast<BgColorInfo>().ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("删除文本时更新自定义背景色信息时出错！", ex);
            }
        }

        /// <summary>
        /// Adjusts link spans for a deletion with the same overlap cases as
        /// updateAttributeInfoByRemoveText, and also refreshes the stored link text of any link
        /// that was cut. There is no range guard and no exception handling here, and no merge step
        /// follows.
        /// </summary>
        private void updateLinkInfoByRemoveText(string text, Range range)
        {
            int delLocation = range.Location;
            int delLength = range.Length;
            int delEndPosition = range.Location + range.Length;

            if (LinkInfos != null && LinkInfos.Count > 0)
            {
                List<LinkInfo> targetLinkInfos = new List<LinkInfo>();
                // Links are removed from LinkInfos inside the loop, so the loop runs over this
                // copy.
                targetLinkInfos.AddRange(LinkInfos);

                foreach (var linkInfo in targetLinkInfos)
                {
                    int tmpLocation = linkInfo.LinkRange.Location;
                    int tmpEndPosition = linkInfo.LinkRange.End;
                    if (tmpEndPosition > delLocation && tmpLocation < delEndPosition)
                    {
                        if (tmpLocation >= delLocation && tmpEndPosition <= delEndPosition)
                        {
                            LinkInfos.Remove(linkInfo);
                        }
                        else
                        {
                            if (tmpLocation <= delLocation && tmpEndPosition >= delEndPosition)
                            {
                                linkInfo.LinkRange = new Range(tmpLocation, linkInfo.LinkRange.Length - delLength);
                            }
                            else if (tmpLocation <= delLocation)
                            {
                                linkInfo.LinkRange = new Range(tmpLocation, delLocation - tmpLocation);
                            }
                            else
                            {
                                linkInfo.LinkRange = new Range(delLocation, tmpEndPosition - delEndPosition);
                            }

                            // Ranges here are already in post-deletion positions, so text must be
                            // indexed the same way. If a range reaches past the end of text,
                            // Substring throws ArgumentOutOfRangeException, and nothing in this
                            // method catches it.
                            linkInfo.Link = text.Substring(linkInfo.LinkRange.Location, linkInfo.LinkRange.Length);
                        }
                    }
                    else if (tmpLocation >= delEndPosition)
                    {
                        // Links wholly after the deletion only move. Their Link text is kept
                        // unchanged.
                        linkInfo.LinkRange = new Range(linkInfo.LinkRange.Location - delLength, linkInfo.LinkRange.Length);
                    }
                }
            }
        }


        /// <summary>
        /// Removes only the underline flag or only the strike-through flag inside range. Spans
        /// crossing the selection edges are split so that the parts outside keep both flags.
        /// </summary>
        private void clearUnderlineOrStrikeThroughInfos(Range range, MarklineType marklineType)
        {
            if (range.Length <= 0)
            {
                return;
            }

            try
            {                
                // Table cells are cleared even when no mark-line spans exist, because the early
                // return comes afterwards.
                clearTablesMarklineInfoWithSelectedRange(range, marklineType);

                // ALL is handled by clearMarklineInfoWithSelectedRange(Range), which deletes spans
                // outright. This method only handles clearing a single flag.
                if (MarkLineInfos == null || MarkLineInfos.Count == 0 || marklineType == MarklineType.ALL)
                {
                    return;
                }
                                
                // orderedInfos is a new list holding the same span objects, so Range and flag
                // changes below act on the live spans. Membership changes take effect only at the
                // final copy-back.
                var orderedInfos = MarkLineInfos.OrderBy(t => t.Range.Location).ToList();
                var targetInfos = new List<MarkLineInfo>();
                // Only the first span that starts before the selection and ends inside it
                // is split here. It is cut to the part before the selection, and a flag-cleared
                // copy covers the overlap up to the smaller of the two ends.
                var firstInfo = orderedInfos.FirstOrDefault(t => t.Range.Location < range.Location && t.Range.End > range.Location && t.Range.End <= range.End);
                if (firstInfo != null)
                {
                    Range tmpRange = firstInfo.Range;                   

                    var part1Info = firstInfo.Clone() as MarkLineInfo;
                    // The selector guarantees that firstInfo ends at or before range.End, so this
                    // Min always yields tmpRange.End. For example, span 2..6 with selection 4..9
                    // gives a cleared copy 4..6, while the original shrinks to 2..4.
                    int part1FinalEnd = Math.Min(tmpRange.End, range.End);
                    Range part1Range = Range.NewRange(range.Location, part1FinalEnd);
                    part1Info.Range = part1Range;
                    if (marklineType == MarklineType.UNDERLINE)
                    {
                        part1Info.UnderLineExist = false;
                    }
                    else if (marklineType == MarklineType.STRIKETHROUGH)
                    {
                        part1Info.StrikeThroughExist = false;
                    }
                    // The cleared copy is kept only if IsValid accepts it after the flag change.
                    if (part1Info.IsValid())
                    {
                        targetInfos.Add(part1Info);
                    }                    

                    Range part2Range = Range.NewRange(tmpRange.Location, range.Location);
                    firstInfo.Range = part2Range;
                }

     
                // The first span that starts inside the selection and ends after it. The copy
                // made from tmpRange.Location to range.End has the flag cleared, and IsValid
                // decides whether it is kept.
                var secondInfo = orderedInfos.FirstOrDefault(t => t.Range.Location >= range.Location && t.Range.Location < range.End && t.Range.End > range.End);
                // For example, span 5..12 with selection 3..8 gives a flag-cleared copy 5..8,
                // while the original keeps its flags and moves to 8..12.
                if (secondInfo != null)
                {
                    Range tmpRange = secondInfo.Range;

                    var part1Info = secondInfo.Clone() as MarkLineInfo;
                    Range part1Range = Range.NewRange(tmpRange.Location, range.End);
                    part1Info.Range = part1Range;
                    if (marklineType == MarklineType.UNDERLINE)
                    {
                        part1Info.UnderLineExist = false;
                    }
                    else if (marklineType == MarklineType.STRIKETHROUGH)
                    {
                        part1Info.StrikeThroughExist = false;
                    }
                    if (part1Info.IsValid())
                    {
                        targetInfos.Add(part1Info);
                    }                    

                    Range part2Range = new Range(range.End, (tmpRange.End - range.End));
                    secondInfo.Range = part2Range;
                }


                // Matches a span that encloses the selection on both sides. The first and second
                // edits cannot produce such a span, since they move spans to end at range.Location
                // or start at range.End. Only the first match is split.
                var thirdInfo = orderedInfos.FirstOrDefault(t => t.Range.Location < range.Location && t.Range.End > range.End);
                if (thirdInfo != null)
                {
                    Range tmpRange = thirdInfo.Range;

                    var part1Info = thirdInfo.Clone() as MarkLineInfo;
                    Range part1Range = Range.NewRange(tmpRange.Location, range.Location);
                    part1Info.Range = part1Range;
                    // The outer pieces keep the original flags unchanged, so they are added
                    // without an IsValid check.
                    targetInfos.Add(part1Info);

                    var part2Info = thirdInfo.Clone() as MarkLineInfo;
                    Range part2Range = Range.NewRange(range.End, tmpRange.End);
                    part2Info.Range = part2Range;
                    targetInfos.Add(part2Info);

                    var part3Info = thirdInfo.Clone() as MarkLineInfo;
                    Range part3Range = Range.NewRange(range.Location, range.End);
                    part3Info.Range = part3Range;
                    if (marklineType == MarklineType.UNDERLINE)
                    {
                        part3Info.UnderLineExist = false;
                    }
                    else if (marklineType == MarklineType.STRIKETHROUGH)
                    {
                        part3Info.StrikeThroughExist = false;
                    }
                    if (part3Info.IsValid())
                    {
                        targetInfos.Add(part3Info);
                    }

                    // Only the enclosing original is dropped. Its three clones wait in targetInfos
                    // until after the middle pass.
                    orderedInfos.Remove(thirdInfo);
                }


                // Spans wholly inside the selection lose the flag in place. FindAll returns a
                // separate list, so removing from orderedInfos during this loop is allowed.
                var middleInfos = orderedInfos.FindAll(t => t.Range.Location >= range.Location && t.Range.End <= range.End);
                foreach (var middleInfo in middleInfos)
                {
                    if (marklineType == MarklineType.UNDERLINE)
                    {
                        middleInfo.UnderLineExist = false;
                    }
                    else if (marklineType == MarklineType.STRIKETHROUGH)
                    {
                        middleInfo.StrikeThroughExist = false;
                    }

                    if (!middleInfo.IsValid())
                    {
                        orderedInfos.Remove(middleInfo);
                    }
                }
                
                // Adding the split pieces only after the middle pass keeps the pieces that were
                // already cleared from being tested again.
                orderedInfos.AddRange(targetInfos);

                // The merge runs before the final ordering, so it sees the spans in Location order
                // with the split pieces appended at the end.
                valiateCheckAndMergeMarkLineInfo(orderedInfos);

                // The final list is ordered by End, not Location, before it replaces the contents
                // of MarkLineInfos.
                orderedInfos = orderedInfos.OrderBy(t => t.Range.End).ToList();
                
                MarkLineInfos.Clear();
                MarkLineInfos.AddRange(orderedInfos);
            }
            catch (Exception ex)
            {
                Logger.LogException("清除指定范围内自定义下划线，删除线信息时出错！", ex);
            }            
        }

        /// <summary>
        /// 清除指定范围内单元格中自定义下划线，删除线信息。
        /// </summary>
        private void clearTablesMarklineInfoWithSelectedRange(Range range, MarklineType marklineType)
        {
            // Only tables whose Location lies inside range are touched, and all cells of each such
            // table are cleared for the chosen flag or flags.
            switch (marklineType)
            {
                case MarklineType.ALL:
                    foreach (var table in Tables)
                    {
                        if (range.ContainLocation(table.Location))
                        {
                            table.Table.ClearAllCellMarkLineInfo();
                        }
                    }
                    break;
                case MarklineType.UNDERLINE:
                    foreach (var table in Tables)
                    {
                        if (range.ContainLocation(table.Location))
                        {
                            table.Table.ClearAllCellUnderline();
                        }
                    }
                    break;
                case MarklineType.STRIKETHROUGH:
                    foreach (var table in Tables)
                    {
                        if (range.ContainLocation(table.Location))
                        {
                            table.Table.ClearAllCellStrikeline();
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Removes every mark-line span from the selected range, whatever its flags. Cell mark
        /// lines of tables in the range are cleared first.
        /// </summary>
        public void clearMarklineInfoWithSelectedRange(Range range)
        {
            if (range.Length <= 0)
            {
                return;
            }

            try
            {
                clearTablesMarklineInfoWithSelectedRange(range, MarklineType.ALL);

                if (MarkLineInfos == null || MarkLineInfos.Count == 0)
                {
                    return;
                }

                var baseAttributeInfos = MarkLineInfos.Cast<BaseAttributeInfo>().ToList();

                clearAttributeInfoWithSelectedRange(baseAttributeInfos, range);

                MarkLineInfos.Clear();
                MarkLineInfos.AddRange(baseAttributeInfos.Cast<MarkLineInfo>().ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("清除指定范围内自定义下划线，删除线信息时出错！", ex);
            }
        }
        /// <summary>
        /// Dispatches by type. ALL deletes spans outright, while UNDERLINE or STRIKETHROUGH clears
        /// only that flag and splits spans at the selection edges.
        /// </summary>
        private void clearMarklineInfoWithSelectedRange(Range range, MarklineType marklineType)
        {
            try
            {
                if (marklineType == MarklineType.ALL)
                {
                    clearMarklineInfoWithSelectedRange(range);
                }
                else
                {
                    clearUnderlineOrStrikeThroughInfos(range, marklineType);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("清除指定范围内自定义下划线，删除线信息时出错！", ex);
            }
        }

        /// <summary>
        /// Cuts range out of every span without shifting positions, so the text stays where it is
        /// and only the formatting coverage shrinks. Spans are trimmed, split or removed in place.
        /// </summary>
        private void clearAttributeInfoWithSelectedRange(List<BaseAttributeInfo> attributeInfos, Range range)
        {
            // Only a zero length is rejected here. The public callers also return early on a zero
            // length.
            if (attributeInfos == null || attributeInfos.Count == 0 || range.Location < 0 || range.Length == 0)
            {
                return;
            }

            // Sorting ensures that each FirstOrDefault below picks the leftmost matching span.
            var orderedInfos = attributeInfos.OrderBy(t => t.Range.Location).ToList();

            var firstInfo = orderedInfos.FirstOrDefault(t => t.Range.Location < range.Location && t.Range.End > range.Location && t.Range.End <= range.End);
            if (firstInfo != null)
            {               
                // Span starts before the selection and ends inside it, so it keeps only its head.
                // For example, span 2..6 with selection 4..9 becomes 2..4.
                Range part1Range = Range.NewRange(firstInfo.Range.Location, range.Location);
                firstInfo.Range = part1Range;
            }

           
            var secondInfo = orderedInfos.FirstOrDefault(t => t.Range.Location >= range.Location && t.Range.Location < range.End && t.Range.End > range.End);
            if (secondInfo != null)
            {               
                // A span starting inside the selection and ending after it keeps only its part
                // after the selection.
                Range part2Range = new Range(range.End, (secondInfo.Range.End - range.End));
                secondInfo.Range = part2Range;
            }


            // A span enclosing the selection on both sides is left by the edits above and is
            // split here into its parts before and after the selection.
            var thirdInfo = orderedInfos.FirstOrDefault(t => t.Range.Location < range.Location && t.Range.End > range.End);
            // For example, span 2..12 with selection 4..8 is replaced by clones 2..4 and 8..12.
            // Both clones are appended at the end, so the list is no longer fully ordered by
            // Location.
            if (thirdInfo != null)
            {
                var part1Info = thirdInfo.Clone();
                Range part1Range = Range.NewRange(thirdInfo.Range.Location, range.Location);
                part1Info.Range = part1Range;
                orderedInfos.Add(part1Info);

                var part2Info = thirdInfo.Clone();
                Range part2Range = Range.NewRange(range.End, thirdInfo.Range.End);
                part2Info.Range = part2Range;
                orderedInfos.Add(part2Info);

                orderedInfos.Remove(thirdInfo);
            }
            
            // Spans wholly inside the selection lose all their formatting there and are deleted.
            // The clones added above never match this test.
            var middleInfos = orderedInfos.FindAll(t => t.Range.Location >= range.Location && t.Range.End <= range.End);
            foreach (var middleInfo in middleInfos)
            {
                orderedInfos.Remove(middleInfo);
            }

            // Unlike the deletion path, no merge step runs after clearing.
            attributeInfos.Clear();
            attributeInfos.AddRange(orderedInfos);
        }

        /// <summary>
        /// 清除指定范围内的字体，字号，字体样式信息。
        /// </summary>
        public void clearTextAttributeInfoWithSelectedRange(Range range)
        {
            // An empty selection returns before any table or span is touched.
            if (range.Length == 0)
            {
                return;
            }


            try
            {
                // Tables anchored inside the selection have all their cell text attributes
                // cleared, even when TextAttributeInfos is empty.
                foreach (var table in Tables)
                {
                    if (range.ContainLocation(table.Location))
                    {
                        table.Table.ClearAllCellTextAttribute();
                    }
                }

                if (TextAttributeInfos == null || TextAttributeInfos.Count == 0)
                {
                    return;
                }

                var baseAttributeInfos = TextAttributeInfos.Cast<BaseAttributeInfo>().ToList();

                // Font, size and style spans inside the selection are removed, and spans crossing
                // its edges are trimmed or split.
                clearAttributeInfoWithSelectedRange(baseAttributeInfos, range);

                TextAttributeInfos.Clear();
                TextAttributeInfos.AddRange(baseAttributeInfos.Cast<TextAttributeInfo>().ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("清除指定范围内自定义字体，字号，字体样式信息时出错！", ex);
            }
        }

        /// <summary>
        /// 清除指定范围内的背景色信息。
        /// </summary>
        public void clearBgColorInfoWithSeletedRange(Range range)
        {
            // Follows the same pattern as clearTextAttributeInfoWithSelectedRange, applied to
            // background colours: an empty selection returns at once.
            if (range.Length == 0)
            {
                return;
            }
            
            try
            {
                foreach (var table in Tables)
                {
                    if (range.ContainLocation(table.Location))
                    {
                        // Cell background colours of anchored tables are cleared before the span
                        // list is checked.
                        table.Table.ClearAllCellTextBackColor();
                    }
                }

                if (BgColorInfos == null || BgColorInfos.Count == 0)
                {
                    return;
                }

                var baseAttributeInfos = BgColorInfos.Cast<BaseAttributeInfo>().ToList();

                // Background spans inside the selection are removed, and spans crossing its edges
                // are trimmed or split.
                clearAttributeInfoWithSelectedRange(baseAttributeInfos, range);

                BgColorInfos.Clear();
                BgColorInfos.AddRange(baseAttributeInfos.Cast<BgColorInfo>().ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("清除指定范围内自定义背景色信息时出错！", ex);
            }
        }
    }
}
