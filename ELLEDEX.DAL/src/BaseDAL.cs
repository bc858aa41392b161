/*
 * Generic data access that maps an entity type T to a SQLite table named after the type and runs
 * every read and write through the DataBase connection of one data manager. The constructor picks
 * that manager from the database kind. Derived classes can reassign dataManager afterwards to
 * point the same methods at another store. Both Save overloads log failures and return false,
 * while Delete and the query methods let exceptions from the connection reach the caller.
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
    /// base Dal This class contains the catomory methods of entities.
    /// </summary>
    public abstract class BaseDal<T> where T : class
    {
        /// <summary>
        /// Every method below goes through this manager's DataBase, so it must hold an open
        /// connection before any call.
        /// </summary>
        protected IDataManager dataManager;

        public BaseDal(DatabaseType database = DatabaseType.User)
        {
            switch (database)
            {
                case DatabaseType.User:
                    dataManager = UserDataManager.ShareManager();
                    break;
                case DatabaseType.Temp:
                    dataManager = TempDataManager.ShareManager();
                    break;
                case DatabaseType.Recycle:
                    dataManager = RecycleDataManager.ShareManager();
                    break;
                // Any value outside the three known kinds uses the user database, the same as
                // User.
                default:
                    dataManager = UserDataManager.ShareManager();
                    break;
            }
        }

        /// <summary>
        /// 添加，如果已存在则会覆盖（“replaces”）。
        /// </summary>
        public virtual bool Save(T obj)
        {
            try
            {
                // InsertOrReplace returns the number of affected rows, so true means a row was
                // written; an existing row with the same primary key is replaced.
                return dataManager.DataBase.InsertOrReplace(obj) > 0;
            }
            catch (Exception e)
            {
                Logger.LogException("dal save error！", e);
                return false;
            }
        }

        /// <summary>
        /// 添加，如果已存在则会覆盖（“replaces”）。
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public virtual bool Save(IEnumerable<T> list)
        {
            try
            {
                // Joins the caller's open transaction: items are written without Begin or Commit
                // here, so the caller decides when they are committed.
                if (dataManager.DataBase.IsInTransaction)
                {
                    //has transaction
                    foreach (T item in list)
                    {
                        dataManager.DataBase.InsertOrReplace(item);
                    }
                }
                else
                {
                    //no transaction
                    dataManager.DataBase.BeginTransaction();
                    // Opens its own transaction so the whole list is committed at once; an empty
                    // list commits an empty transaction and returns true.
                    foreach (T item in list)
                    {
                        dataManager.DataBase.InsertOrReplace(item);
                    }
                    dataManager.DataBase.Commit();
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Transaction run fail！", e);
                try
                {
                    // Rollback undoes the whole open transaction, including one a caller began
                    // before this method joined it, so the caller's earlier writes are lost too.
                    dataManager.DataBase.Rollback();
                }
                catch (Exception ex)
                {
                    Logger.LogException("Roll back fail！", ex);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 回滚
        /// </summary>
        public void RollBack()
        {
            try
            {
                // Rolls back only when a transaction is open, so a call with none does nothing;
                // failures are logged, not thrown.
                if (dataManager.DataBase.IsInTransaction)
                {
                    dataManager.DataBase.Rollback();
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Roll back fail！", e);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public virtual bool Delete(string identity)
        {
            // Deletes by T's primary key; a missing key yields false.
            return dataManager.DataBase.Delete<T>(identity) > 0;
        }

        /// <summary>
        /// 获取对象
        /// </summary>
        public virtual T GetModel(string identity)
        {
            // The identity is bound as a parameter. FirstOrDefault gives null when no row has that
            // IDENTIFIER.
            String sqlCommand = "SELECT * FROM " + typeof(T).Name + " WHERE IDENTIFIER = ?";
            return dataManager.DataBase.CreateCommand(sqlCommand, identity).ExecuteQuery<T>().FirstOrDefault();
        }

        /// <summary>
        /// get all list of T
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<T> GetAll()
        {
            string sqlCommand = string.Format("SELECT * FROM " + typeof(T).Name);
            // Deferred query: rows are read as the caller enumerates the result, not when this
            // method returns.
            return dataManager.DataBase.CreateCommand(sqlCommand).ExecuteDeferredQuery<T>();
        }

        /// <summary>
        /// Does the entity exist?
        /// </summary>
        public virtual bool Exist(string identity)
        {
            string sql = "select count(*) from " + typeof(T).Name + " where IDENTIFIER = ?";
            return dataManager.DataBase.CreateCommand(sql, identity).ExecuteScalar<int>() > 0;
        }

        /// <summary>
        /// 根据字段获取
        /// </summary>
        public virtual IEnumerable<T> GetListByCondition(string identity, string columnname)
        {
            // The column name is put into the SQL text while the value is bound, so columnname
            // must be a real column of T.
            String sqlCommand = string.Format("SELECT * FROM " + typeof(T).Name + " WHERE {0} = ?", columnname);
            return dataManager.DataBase.CreateCommand(sqlCommand, identity).ExecuteDeferredQuery<T>();
        }

        /// <summary>
        /// 根据内容获取 内容包含则返回
        /// </summary>
        public virtual IEnumerable<T> GetListByContent(string content, string columnname)
        {
            String sqlCommand = string.Format("SELECT * FROM " + typeof(T).Name + " WHERE {0} like ?", columnname);
            // Wrapping the value in % gives a substring match, so "ab" matches "xaby"; % and _
            // inside content also act as wildcards.
            return dataManager.DataBase.CreateCommand(sqlCommand, "%" + content + "%").ExecuteDeferredQuery<T>();
        }

        /// <summary>
        /// 根据ID集合获取对象
        /// </summary>
        public virtual List<T> GetListByIdList(List<string> idlist)
        {
            if (idlist.Any())
            {
                List<string> nonEmptyIds = new List<string>();
                foreach (string item in idlist)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        nonEmptyIds.Add(item);
                    }
                }
                if (nonEmptyIds.Any())
                {
                    // One ? per remaining id, joined by commas: for ["a", "", "b"] the empty id is
                    // dropped and the clause becomes IN (?,?) with "a" and "b" bound.
                    string ids = nonEmptyIds.Select(m => "?").Aggregate((m, n) => m + "," + n);
                    String sqlCommand = string.Format("SELECT * FROM " + typeof(T).Name + " WHERE IDENTIFIER IN ({0})", ids);
                    return dataManager.DataBase.CreateCommand(sqlCommand, nonEmptyIds.ToArray()).ExecuteDeferredQuery<T>().ToList();
                }
                // An empty list, never null, when no usable ids remain.
                return new List<T>();
            }
            return new List<T>();
        }

        /// <summary>
        /// 根据parentID获取所有节点
        /// </summary>
        public virtual List<T> GetListByParentId(string parentId)
        {
            String sqlCommand = "SELECT * FROM " + typeof(T).Name + " WHERE parentId = ?";
            // Materialized with ToList, unlike the deferred results of GetAll and
            // GetListByCondition.
            return dataManager.DataBase.CreateCommand(sqlCommand, parentId).ExecuteDeferredQuery<T>().ToList();
        }
    }
}
