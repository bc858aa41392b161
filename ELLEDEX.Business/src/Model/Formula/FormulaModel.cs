/*
 * Plain data with no logic; a new instance has a null formulaLatex and location zero.
 */
namespace ELLEDEX.Business.Model.Formula
{
    /// <summary>
    /// 节点文本中的公式：LaTeX 及其在文本中占位的位置
    /// </summary>
    public class FormulaModel
    {
        public string formulaLatex { get; set; }

        public int formulaLocation { get; set; }
    }
}
