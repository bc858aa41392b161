using System.Collections.Generic;

namespace ELLEDEX.Mind.FormulaLib.Controls
{
    /// <summary>
    /// 交给联想（公式候选）处理的文本及其上下文
    /// </summary>
    public class AssociateTextInfo
    {
        public string AssociateText { get; set; }

        public string OriginText { get; set; }

        public bool isFraction { get; set; }

        public bool isReplace { get; set; }

        /// <summary>
        /// Null until set; nothing in this class creates the list.
        /// </summary>
        public List<string> ReplaceLatexs { get; set; }

        public int LeftGroupLossCount { get; set; }

        public int RightGroupLossCount { get; set; }
    }
}
