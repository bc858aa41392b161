/*
 * Holds one table cell's stored fields and compares two cells field by field.
 */
namespace ELLEDEX.Business.Model.Table
{
    /// <summary>
    /// 表格单元格：loc 为按行展开的序号，formula/link 为 JSON，ca 为自定义属性 JSON
    /// </summary>
    public class CellInfo
    {
        public int loc { get; set; }

        public string txt { get; set; }

        public string formula { get; set; }

        public string link { get; set; }

        public string ca { get; set; }

        public string cColor { get; set; }

        public int h_ali { get; set; }

        public int v_ali { get; set; }

        public bool IsEqualWith(CellInfo cellInfo)
        {
            // Compares every field, with strings compared by value. A null argument is never
            // equal, and cells at different loc values never match.
            return cellInfo != null && loc == cellInfo.loc && txt == cellInfo.txt && formula == cellInfo.formula
                && link == cellInfo.link && ca == cellInfo.ca && cColor == cellInfo.cColor
                && h_ali == cellInfo.h_ali && v_ali == cellInfo.v_ali;
        }
    }
}
