/*
 * Maps formula groups between FormulaGroupModel and the FormulaGroupTable rows of one
 * FormulaGroupTableDAL instance, casting the group type enum to and from its integer column. Reads
 * come back in the DAL's order, and both save overloads share the ToTable conversion. Deleting a
 * group first clears its formula items through a separate FormulaItemTableDAL and then removes the
 * group row.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 公式分组的读写
    /// </summary>
    public class FormulaGroupRepository
    {
        private readonly FormulaGroupTableDAL groupDal = new FormulaGroupTableDAL();

        /// <summary>
        /// 按 groupindex 升序的全部分组（不含公式项）
        /// </summary>
        public List<FormulaGroupModel> GetAll()
        {
            // When the DAL returns null, an empty list is used instead, so callers get an empty
            // list rather than null when there are no groups. The stored integer type is cast to
            // FormulaGroupType as it is.
            return (groupDal.GetAllOrderByIndex() ?? new List<FormulaGroupTable>()).Select(p => new FormulaGroupModel
            {
                Identifier = p.identifier,
                Name = p.name,
                GroupIndex = p.groupindex,
                Type = (FormulaGroupType)p.type
            }).ToList();
        }

        public bool SaveToDatabase(FormulaGroupModel model)
        {
            return groupDal.Save(ToTable(model));
        }

        public bool SaveToDatabase(List<FormulaGroupModel> models)
        {
            return groupDal.Save(models.Select(ToTable).ToList());
        }

        /// <summary>
        /// 删除分组及其公式项
        /// </summary>
        public bool Delete(FormulaGroupModel model)
        {
            // Item rows go before the group row. The result of this call is discarded, and only
            // the result of the group deletion is returned.
            new FormulaItemTableDAL().DeleteByGroup(model.Identifier);
            return groupDal.Delete(model.Identifier);
        }

        private static FormulaGroupTable ToTable(FormulaGroupModel model)
        {
            return new FormulaGroupTable { identifier = model.Identifier, name = model.Name, groupindex = model.GroupIndex, type = (int)model.Type };
        }
    }
}
