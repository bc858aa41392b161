/*
 * Reads and deletes formula items in the formula database. It can read all items by ITEMINDEX, or
 * the items of one group selected by the groupIdentifier column.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 数学公式表操作
    /// </summary>
    public class FormulaItemTableDAL : TempBaseDal<FormulaItemTable>
    {
        public FormulaItemTableDAL() : base()
        {
            // Points the inherited methods at the current account's formula database.
            dataManager = FormulaDataManager.ShareManager();
        }

        /// <summary>
        /// 获取所有公式
        /// </summary>
        public List<FormulaItemTable> GetAllOrderByIndex()
        {
            string sqlCommand = string.Format("SELECT * FROM " + typeof(FormulaItemTable).Name + " ORDER BY ITEMINDEX ASC");
            // Unlike the group DAL, errors here are not caught and reach the caller.
            var list = dataManager.DataBase.CreateCommand(sqlCommand).ExecuteDeferredQuery<FormulaItemTable>();

            return list.ToList();
        }

        /// <summary>
        /// 获取指定公式
        /// </summary>
        /// <param name="groupId">公司分组Id</param>
        /// <param name="asc">是否升序</param>
        public List<FormulaItemTable> GetAllOrderByIndex(string groupId, bool asc = true)
        {
            string sqlCommand = string.Empty;
            if (asc)
            {
                sqlCommand = "SELECT * FROM " + typeof(FormulaItemTable).Name + " WHERE groupIdentifier = ? ORDER BY ITEMINDEX ASC";
            }
            else
            {
                sqlCommand = "SELECT * FROM " + typeof(FormulaItemTable).Name + " WHERE groupIdentifier = ? ORDER BY ITEMINDEX DESC";
            }

            // groupId is bound as a parameter; only the sort direction differs between the two SQL
            // texts.
            return dataManager.DataBase.CreateCommand(sqlCommand, groupId).ExecuteQuery<FormulaItemTable>();
        }

        /// <summary>
        /// 根据分组id删除对应的公司列表
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>true:操作函数执行成功; false:操作函数执行失败</returns>
        public bool DeleteByGroup(string groupId)
        {
            string sqlCommand = "DELETE FROM " + typeof(FormulaItemTable).Name + " WHERE groupIdentifier = ?";
            // ExecuteNonQuery returns the deleted row count, so a group with no items yields false
            // even though the command succeeded.
            return dataManager.DataBase.CreateCommand(sqlCommand, groupId).ExecuteNonQuery() > 0;
        }
    }
}
