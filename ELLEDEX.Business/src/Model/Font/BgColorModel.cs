/*
 * Pairs a text Range with the background color string BColor that applies over it.
 */
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Business.Model.Font
{
    /// <summary>
    /// 文本片段的背景色（ARGB 字符串，存于 NodeTable.bgColors）
    /// </summary>
    public class BgColorModel
    {
        public Range Range { get; set; }

        public string BColor { get; set; }
    }
}
