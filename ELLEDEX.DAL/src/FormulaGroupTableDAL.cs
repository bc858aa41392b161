/*
 * Reads formula groups from the formula database, sorted by their GROUPINDEX column in either
 * direction.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 数学公式分组表操作
    /// </summary>
    public class FormulaGroupTableDAL : TempBaseDal<FormulaGroupTable>
    {
        public FormulaGroupTableDAL() : base()
        {
            // Replaces whatever manager the base constructor chose, so inherited methods use the
            // current account's formula database.
            dataManager = FormulaDataManager.ShareManager();
        }

        /// <summary>
        /// 获取所有分组公式
        /// </summary>
        /// <param name="asc">是否升序</param>
        public List<FormulaGroupTable> GetAllOrderByIndex(bool asc=true)
        {
            try
            {
                string sqlCommand = string.Empty;
                if (asc)
                {
                    sqlCommand = string.Format("SELECT * FROM " + typeof(FormulaGroupTable).Name + " ORDER BY GROUPINDEX ASC");
                }
                else
                {
                    sqlCommand = string.Format("SELECT * FROM " + typeof(FormulaGroupTable).Name + " ORDER BY GROUPINDEX DESC");
                }

                // ExecuteQuery returns a materialized list. Any error is written to the console
                // and null is returned, so callers must handle null as well as an empty list.
                var list = dataManager.DataBase.CreateCommand(sqlCommand).ExecuteQuery<FormulaGroupTable>();

                return list;
            }
            catch (Exception er)
            {
                Console.WriteLine("error:{0}", er);
                return null;
            }
        }
    }
}
