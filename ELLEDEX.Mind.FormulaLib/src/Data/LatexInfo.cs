using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Mind.FormulaLib.Data
{
    /// <summary>
    /// 要插入的公式：LaTeX、被替换的文本范围、插入后光标回退的字符数
    /// </summary>
    public class LatexInfo
    {
        public string Latex { get; set; }

        public Range ReplaceRange { get; set; }

        public int MoveFor { get; set; }

        /// <summary>
        /// Latex and ReplaceRange stay null and MoveFor stays 0 until they are set.
        /// </summary>
        public LatexInfo()
        {
        }

        public LatexInfo(string latex, Range replaceRange, int moveFor)
        {
            Latex = latex;
            ReplaceRange = replaceRange;
            MoveFor = moveFor;
        }
    }
}
