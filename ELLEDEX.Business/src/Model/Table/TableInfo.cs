/*
 * Describes a table embedded in node text: its place, size, row and column measures, and cells. It
 * can search cell text for a keyword and build a default table.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Business.Model.Table
{
    /// <summary>
    /// 节点文本中的表格：loc 为占位位置，rowH/colW 为行高列宽的 JSON 数组
    /// </summary>
    public class TableInfo
    {
        public int loc { get; set; }

        public int row { get; set; }

        public int col { get; set; }

        public string rowH { get; set; }

        public string colW { get; set; }

        public List<CellInfo> cells { get; set; }

        /// <summary>
        /// 第一个含关键字的单元格文本，没有时为 null
        /// </summary>
        public string ContainKeyword(string keyword)
        {
            // Returns the whole cell text, not the keyword. A null cell list or a null text is
            // skipped, and Contains is ordinal and case-sensitive.
            return cells?.FirstOrDefault(p => p.txt != null && p.txt.Contains(keyword))?.txt;
        }

        /// <summary>
        /// 新建表格节点时的默认表格：文本首位的 3 行 3 列空表格
        /// </summary>
        public static TableInfo DefaultTableInfo()
        {
            // rowH and colW stay null and cells starts empty; only row and col give the 3 by 3
            // size.
            return new TableInfo { loc = 0, row = 3, col = 3, cells = new List<CellInfo>() };
        }
    }
}
