using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 前景色属性信息（ARGB 字符串）
    /// </summary>
    public class FgColorInfo : BaseAttributeInfo
    {
        public string FColor { get; set; }

        public FgColorInfo(Range range, string fColor)
        {
            Range = range;
            FColor = fColor;
        }

        public override BaseAttributeInfo Clone()
        {
            return new FgColorInfo(Range, FColor);
        }

        public override bool IsValid()
        {
            // A zero-length range, or a null or empty color, makes the record invalid.
            return Range.Location >= 0 && Range.Length > 0 && !string.IsNullOrEmpty(FColor);
        }

        public override bool ContentEquals(BaseAttributeInfo baseAttribute)
        {
            // Only the color is compared, not the range. Null and empty colors count as equal.
            return baseAttribute is FgColorInfo info && string.Equals(FColor ?? "", info.FColor ?? "");
        }
    }
}
