/*
 * Describes underline and strike-through formatting over text ranges and pairs it with a brush for
 * drawing. MarkLineInfo follows the BaseAttributeInfo contract through Clone, IsValid and
 * ContentEquals. GetCommonMarkLine folds the mark lines touching a selection into one state for
 * display. It reports a style only when the selection is fully covered and every mark line agrees
 * on that style.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 下划线删除线信息
    /// </summary>
    public class MarkLineDrawingInfo
    {
        /// <summary>
        /// 前景色专属属性
        /// </summary>
        public MarkLineInfo MarkLineInfo { get; set; }

        /// <summary>
        /// 前景色
        /// </summary>
        public Brush MarkColor { get; set; }

        public MarkLineDrawingInfo()
        {
        }

        /// <summary>
        /// Stores both references as given; nothing is copied.
        /// </summary>
        public MarkLineDrawingInfo(MarkLineInfo markLineInfo, Brush markColor)
        {
            MarkLineInfo = markLineInfo;
            MarkColor = markColor;
        }
    }

    /// <summary>
    /// 下划线删除线属性信息
    /// </summary>
    public class MarkLineInfo : BaseAttributeInfo
    {
        /// <summary>
        /// 是否存在下划线
        /// </summary>
        public bool UnderLineExist { get; set; }

        /// <summary>
        /// 是否存在删除线
        /// </summary>
        public bool StrikeThroughExist { get; set; }

        public MarkLineInfo()
        {
        }

        public MarkLineInfo(Range range, bool underLineExist, bool strikeThroughExist)
        {
            Range = range;
            UnderLineExist = underLineExist;
            StrikeThroughExist = strikeThroughExist;
        }

        /// <summary>
        /// Range is passed through as it is; the other two fields are plain bools.
        /// </summary>
        public override BaseAttributeInfo Clone()
        {
            return new MarkLineInfo(Range, UnderLineExist, StrikeThroughExist);
        }

        public override bool IsValid()
        {
            // A run needs a non-negative start and at least one character.
            if (Range.Location < 0 || Range.Length <= 0)
            {
                return false;
            }

            // A run with neither line adds no formatting, so it is treated as invalid.
            if (!UnderLineExist && !StrikeThroughExist)
            {
                return false;
            }

            return true;
        }

        public bool Equals(MarkLineInfo markLineInfo)
        {
            // Start and end positions must both match before the styles are compared.
            if (Range.Location != markLineInfo.Range.Location || Range.End != markLineInfo.Range.End)
            {
                return false;
            }

            return ContentEquals(markLineInfo);
        }

        public override bool ContentEquals(BaseAttributeInfo baseAttribute)
        {
            // The type must match exactly, so a derived type never counts as equal content even
            // when its flags match.
            if (baseAttribute.GetType() != typeof(MarkLineInfo))
            {
                return false;
            }

            var markLineInfo = baseAttribute as MarkLineInfo;
            return ContentEquals(markLineInfo);
        }

        /// <summary>
        /// Only the two flags are compared and the range is ignored, so runs at different positions
        /// count as the same style.
        /// </summary>
        private bool ContentEquals(MarkLineInfo markLineInfo)
        {
            if (UnderLineExist != markLineInfo.UnderLineExist ||
                StrikeThroughExist != markLineInfo.StrikeThroughExist)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 获取共同的下划线删除线信息
        /// 规则：受影响范围的markLines统一状态则显示为统一状态，否则默认显示为不带任何样式
        /// </summary>
        /// <param name="markLineInfos"></param>
        /// <param name="selectRange"></param>
        /// <returns></returns>
        public static MarkLineInfo GetCommonMarkLine(List<MarkLineInfo> markLineInfos, Range selectRange)
        {
            var coveredLength = 0;
            var underLineList = new List<bool>();
            var strickThroughList = new List<bool>();
            var underLineExist = false;
            var strickThroughExist = false;
            if (markLineInfos != null)
            {
                foreach (var markLineInfo in markLineInfos)
                {
                    var markLineRange = markLineInfo.Range;
                    // Only the part of each mark line that lies inside the selection adds to the
                    // covered length.
                    var intersectionRange = selectRange.IntersectRangeWithRange(markLineRange);

                    coveredLength += intersectionRange.Length;
                    // Each list gathers the distinct flag values seen, so a count of 1 means every
                    // mark line agrees.
                    if (!underLineList.Contains(markLineInfo.UnderLineExist))
                    {
                        underLineList.Add(markLineInfo.UnderLineExist);
                    }

                    if (!strickThroughList.Contains(markLineInfo.StrikeThroughExist))
                    {
                        strickThroughList.Add(markLineInfo.StrikeThroughExist);
                    }
                }
            }

            // Example: a 10-character selection covered by runs 0–5 and 5–10, both underlined
            // without strike-through, gives coveredLength 10 and single-value lists, so underline
            // is true and strike-through false. If one run lacked the underline, the underline
            // list would hold two values and underline would stay false.
            if (coveredLength != 0 && coveredLength == selectRange.Length) //没有混合文字并且没有空文字
            {
                if (underLineList.Count == 1)
                {
                    underLineExist = underLineList.FirstOrDefault();
                }

                if (strickThroughList.Count == 1)
                {
                    strickThroughExist = strickThroughList.FirstOrDefault();
                }
            }
            else if (coveredLength == 0)
            {
                underLineExist = false;
                strickThroughExist = false;
            }

            // The result carries a default range, so only its two flags mean anything. Partly
            // covered selections reach here with both flags still false.
            return new MarkLineInfo(default(Range), underLineExist, strickThroughExist);
        }
    }
}
