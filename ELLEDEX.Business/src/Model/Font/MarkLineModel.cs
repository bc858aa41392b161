/*
 * Marks a text Range as underlined, struck through, or both; the two flags are independent.
 */
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Business.Model.Font
{
    /// <summary>
    /// 文本片段的下划线/删除线（存于 NodeTable.markLines）
    /// </summary>
    public class MarkLineModel
    {
        public Range Range { get; set; }

        public bool UnderLineExist { get; set; }

        public bool StrikeThroughExist { get; set; }
    }
}
