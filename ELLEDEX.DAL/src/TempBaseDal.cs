/*
 * Generic base for SQLite data access on one entity type T, run through the connection held by the
 * protected dataManager field. Table names come from typeof(T).Name, and lookups by ID use an
 * IDENTIFIER column. Writes go through InsertOrReplace; the list Save joins a transaction already
 * open on the connection, or else wraps the whole batch in its own. Several reads return deferred
 * queries that run only when the result is enumerated.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// SQLITE 实现数据访问需要继承的公共类
    /// </summary>
    public abstract class TempBaseDal<T> where T : class
    {
        /// <summary>
        /// 数据库管理对象
        /// </summary>
        protected IDataManager dataManager;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TempBaseDal(DatabaseType database = DatabaseType.User)
        {
        }
        /// <summary>
        /// 保存对象
        /// </summary>
        /// <param name="obj">要保存的对象</param>
        /// <returns>保存结果，true 为保存成功</returns>
        public virtual bool Save(T obj)
        {
            try
            {
                // InsertOrReplace returns the number of rows written, so true means at least one
                // row was stored. Any exception is logged and reported as false rather than
                // thrown.
                return dataManager.DataBase.InsertOrReplace(obj) > 0;

            }
            catch (Exception ex)
            {
                Logger.LogException("dal save error！", ex);
                return false;
            }
        }

        /// <summary>
        /// 保存对象列表
        /// </summary>
        /// <param name="list">要保存的对象列表</param>
        /// <returns>保存结果，true 为保存成功</returns>
        public virtual bool Save(IEnumerable<T> list)
        {
            try
            {
                // When a transaction is already open, for example one begun through
                // TransactionManager, rows join it and success leaves the commit to whoever opened
                // it.
                if (dataManager.DataBase.IsInTransaction)
                {
                    foreach (T t in list)
                    {
                        dataManager.DataBase.InsertOrReplace(t);
                    }
                }
                else
                {
                    // Otherwise one transaction covers the whole batch, so either every object is
                    // stored or, after a failure, the rollback below discards all of them.
                    dataManager.DataBase.BeginTransaction();
                    foreach (T t in list)
                    {
                        dataManager.DataBase.InsertOrReplace(t);
                    }
                    dataManager.DataBase.Commit();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // This runs for both branches, so a failure while joined to a caller's open
                    // transaction also undoes that caller's earlier work in it.
                    dataManager.DataBase.Rollback();
                }
                catch (Exception exception)
                {
                    Logger.LogException("dal save error！", ex);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rolls back only when a transaction is open, so calling it with none does nothing; errors
        /// are logged, not thrown.
        /// </summary>
        public void RollBack()
        {
            try
            {
                if (dataManager.DataBase.IsInTransaction)
                {
                    dataManager.DataBase.Rollback();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Roll back fail！", ex);
            }
        }
        /// <summary>
        /// 删除指定 ID 的记录
        /// </summary>
        /// <param name="identity">实体 ID</param>
        /// <returns>删除结果，true 为保存成功</returns>
        public virtual bool Delete(string identity)
        {
            // Deletes by primary key on T's table and returns true when a row was removed, false
            // when none matched; exceptions are not caught here.
            return dataManager.DataBase.Delete<T>(identity) > 0;
        }

        /// <summary>
        /// 删除指定实体记录
        /// </summary>
        /// <param name="obj">实体对象，且 ID 不为 null</param>
        /// <returns>删除结果，true 为保存成功</returns>
        public virtual bool Delete(T obj)
        {
            return dataManager.DataBase.Delete(obj) > 0;

        }

        /// <summary>
        /// 获取指定 ID 的记录
        /// </summary>
        /// <param name="identity">实体 ID</param>
        /// <returns>指定实体对象</returns>
        public virtual T GetModel(string identity)
        {
            // The ID is bound as a parameter, and FirstOrDefault returns null when no row matches.
            var sql = "SELECT * FROM " + typeof(T).Name + " WHERE IDENTIFIER = ?";
            return dataManager.DataBase.CreateCommand(sql, identity).ExecuteQuery<T>().FirstOrDefault();
        }
        /// <summary>
        /// 获取所有列表
        /// </summary>
        /// <returns>所列列表</returns>
        public virtual IEnumerable<T> GetAll()
        {
            var sql = string.Format("SELECT * FROM " + typeof(T).Name);
            // ExecuteDeferredQuery yields rows lazily, so the SQL runs when the caller enumerates
            // the result, not when this method returns.
            return dataManager.DataBase.CreateCommand(sql).ExecuteDeferredQuery<T>();
        }
        /// <summary>
        /// 判断指定 ID 的对象是否存
        /// </summary>
        /// <param name="identity">对象 ID</param>
        /// <returns>存在与否，true 为存在</returns>
        public virtual bool Exist(string identity)
        {
            var sql = "select count(*) from " + typeof(T).Name + " where IDENTIFIER = ?";
            // Counts matching rows, so duplicate rows with the same ID still give true.
            return dataManager.DataBase.CreateCommand(sql, identity).ExecuteScalar<int>() > 0;
        }
        /// <summary>
        /// 获取指定 ID 的记录
        /// </summary>
        /// <param name="identity">object ID</param>
        /// <returns>指定实体对象</returns>
        public virtual IEnumerable<T> GetListByCondition(string identity, string columnname)
        {
            // A column name can't be bound as a parameter, so it is wrapped in double quotes with
            // embedded double quotes doubled; for example, a"b becomes "a""b". The value itself is
            // bound, and the rows are deferred.
            string sql = string.Format("SELECT * FROM " + typeof(T).Name + " WHERE \"{0}\" = ?", columnname?.Replace("\"", "\"\""));
            return dataManager.DataBase.CreateCommand(sql, identity).ExecuteDeferredQuery<T>();
        }

        public virtual List<T> GetListByIdList(List<string> idlist)
        {
            // An empty list returns an empty result without querying; a null list throws here.
            if (idlist.Any())
            {
                List<string> ids = new List<string>();
                foreach (var x in idlist)
                {
                    if (!string.IsNullOrEmpty(x))
                    {
                        // Each non-empty ID becomes a SQL string literal with single quotes
                        // doubled, so ab'c becomes 'ab''c'. Null and empty entries are skipped.
                        ids.Add("'" + x.Replace("'", "''") + "'");
                    }
                }
                if (ids.Any())
                {
                    // Joins the quoted IDs with commas; for example, 'a' and 'b' give 'a','b'
                    // inside the IN list. ToList below runs the query before the method returns.
                    var idstr = ids.Aggregate((m, n) => m + "," + n);
                    string sql = string.Format("SELECT * FROM " + typeof(T).Name + " WHERE IDENTIFIER IN ({0})", idstr);
                    return dataManager.DataBase.CreateCommand(sql).ExecuteDeferredQuery<T>().ToList();
                }
                else
                {
                    // Every entry was null or empty, so there is nothing to match.
                    return new List<T>();
                }

            }
            else
            {
                return new List<T>();
            }
        }


        public virtual List<T> GetListByParentId(string parentId)
        {
            // Unlike most reads here, the rows are materialized with ToList, and parentId is bound
            // as a parameter.
            string sql = "SELECT * FROM " + typeof(T).Name + " WHERE parentId = ?";
            return dataManager.DataBase.CreateCommand(sql, parentId).ExecuteDeferredQuery<T>().ToList();
        }
    }
}
