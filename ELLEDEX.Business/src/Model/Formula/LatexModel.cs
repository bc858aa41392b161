/*
 * Plain data for one row of a formula list; IsAdded starts false until it is set.
 */
namespace ELLEDEX.Business.Model.Formula
{
    /// <summary>
    /// 公式列表中的一项，IsAdded 表示已在当前分组中
    /// </summary>
    public class LatexModel
    {
        public string Key { get; set; }

        public string Latex { get; set; }

        public string SourceName { get; set; }

        public bool IsAdded { get; set; }
    }
}
