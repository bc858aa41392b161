/*
 * Background color of a text range, stored as a color string.
 */
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 背景色属性信息（ARGB 字符串）
    /// </summary>
    public class BgColorInfo : BaseAttributeInfo
    {
        public string BColor { get; set; }

        public BgColorInfo(Range range, string bColor)
        {
            Range = range;
            BColor = bColor;
        }

        public override BaseAttributeInfo Clone()
        {
            return new BgColorInfo(Range, BColor);
        }

        public override bool IsValid()
        {
            // Usable only when the range starts at 0 or later, covers at least one character and a
            // color is set.
            return Range.Location >= 0 && Range.Length > 0 && !string.IsNullOrEmpty(BColor);
        }

        public override bool ContentEquals(BaseAttributeInfo baseAttribute)
        {
            // Only the color is compared, not the range. A null color equals an empty one, and any
            // other attribute type is unequal.
            return baseAttribute is BgColorInfo info && string.Equals(BColor ?? "", info.BColor ?? "");
        }
    }
}
