/*
 * Data for one formula-keyboard group: id, name, GroupIndex and Type. Its items are in
 * FormulaItemModels, which starts as an empty list so items can be added without a null check.
 */
using System.Collections.Generic;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Business.Model.Formula
{
    /// <summary>
    /// 公式键盘的分组（存于 FormulaGroupTable）
    /// </summary>
    public class FormulaGroupModel
    {
        public string Identifier { get; set; }

        public string Name { get; set; }

        public int GroupIndex { get; set; }

        public FormulaGroupType Type { get; set; }

        public List<FormulaItemModel> FormulaItemModels { get; set; } = new List<FormulaItemModel>();
    }
}
