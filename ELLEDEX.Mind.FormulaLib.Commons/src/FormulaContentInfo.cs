namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 复制/粘贴时携带的公式：LaTeX、在文本中的位置、字号
    /// </summary>
    public class FormulaContentInfo
    {
        public string Latex { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Convertor does not fill this from FormulaModel JSON, so it is 0 there.
        /// </summary>
        public double FontSize { get; set; }
    }
}
