/*
 * Pairs a text Range with the foreground color string FColor that applies over it.
 */
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Business.Model.Font
{
    /// <summary>
    /// 文本片段的前景色（ARGB 字符串，存于 NodeTable.fgColors）
    /// </summary>
    public class FgColorModel
    {
        public Range Range { get; set; }

        public string FColor { get; set; }
    }
}
