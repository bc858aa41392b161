/*
 * Value type for how one span of composition text is drawn: its range, underline and background
 * colours as uint values, and whether the underline is thick. All four can only be set together
 * through the constructor.
 */
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 合成文本的下划线数据结构
    /// </summary>
    public struct CompositionUnderline
    {
        /// <summary>
        /// 合成文本下划线起始位置
        /// </summary>
        public Range Range { get; private set; }

        /// <summary>
        /// 合成文本下划线颜色（uint）
        /// </summary>
        public uint Color { get; private set; }

        /// <summary>
        /// 合成文本背景颜色（uint）
        /// </summary>
        public uint BackgroundColor { get; private set; }

        /// <summary>
        /// 合成文本下划线颜色是否加粗
        /// </summary>
        public bool Thick { get; private set; }


        public CompositionUnderline(Range range, uint color, uint backGroundColor, bool thick)
        {
            // Assigning default first makes every backing field definitely assigned. The compiler
            // requires this in a struct constructor before auto-property setters can be called.
            this = default(CompositionUnderline);

            Range = range;
            Color = color;
            BackgroundColor = backGroundColor;
            Thick = thick;
        }
    }
}
