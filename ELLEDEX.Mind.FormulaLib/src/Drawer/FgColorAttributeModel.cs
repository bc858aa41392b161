using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Mind.FormulaLib.Commons;

namespace ELLEDEX.Mind.FormulaLib.Drawer
{
    /// <summary>
    /// 绘制时决定一段文字前景色的来源：自定义前景色或链接
    /// </summary>
    public class FgColorAttributeModel
    {
        /// <summary>
        /// Each constructor sets only one of the two properties. The other stays null.
        /// </summary>
        public FgColorInfo FgColorInfo { get; }

        public LinkInfo LinkInfo { get; }

        /// <summary>
        /// FgColorInfo takes precedence. If the link constructor was given null, reading Range
        /// throws.
        /// </summary>
        public Range Range => FgColorInfo != null ? FgColorInfo.Range : LinkInfo.LinkRange;

        public FgColorAttributeModel(FgColorInfo fgColorInfo)
        {
            FgColorInfo = fgColorInfo;
        }

        public FgColorAttributeModel(LinkInfo linkInfo)
        {
            LinkInfo = linkInfo;
        }
    }
}
