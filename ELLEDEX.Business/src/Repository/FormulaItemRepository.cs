/*
 * Persists formula items as rows that hold only the identifier, group identifier, key and item
 * index, through one FormulaItemTableDAL instance. Reads return the DAL's table rows directly
 * rather than models, while saves convert models through ToTable.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.DAL;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 公式项的读写：只存键和顺序
    /// </summary>
    public class FormulaItemRepository
    {
        private readonly FormulaItemTableDAL itemDal = new FormulaItemTableDAL();

        /// <summary>
        /// 分组中按 itemindex 升序的公式项
        /// </summary>
        public List<FormulaItemTable> GetAllByGroupId(string groupIdentifier)
        {
            return itemDal.GetAllOrderByIndex(groupIdentifier);
        }

        public bool SaveToDatabase(FormulaItemModel model)
        {
            return itemDal.Save(ToTable(model));
        }

        public bool SaveToDatabase(IEnumerable<FormulaItemModel> models)
        {
            return itemDal.Save(models.Select(ToTable).ToList());
        }

        /// <summary>
        /// Removes every item row of the given group. This is the same DAL call that
        /// FormulaGroupRepository.Delete makes through its own DAL instance.
        /// </summary>
        public bool DeleteByGroupFile(string groupIdentifier)
        {
            return itemDal.DeleteByGroup(groupIdentifier);
        }

        private static FormulaItemTable ToTable(FormulaItemModel model)
        {
            return new FormulaItemTable { identifier = model.Identifier, groupIdentifier = model.GroupIdentifier, key = model.Key, itemindex = model.ItemIndex };
        }
    }
}
