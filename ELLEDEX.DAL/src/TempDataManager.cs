/*
 * Keeps one SQLite connection to a temporary database for the account in DataAccount.Account,
 * rebuilding it when that account no longer matches the one the cached instance was made for. A
 * missing, blank or guest account uses tempData.sqlite directly under _basePath; any other account
 * uses a subfolder named after the trimmed account. FileTable and NodeTable are created if absent,
 * and a failure clears the cache and returns null.
 */
using ELLEDEX.Constant;
using ELLEDEX.DAL.Entity;
using ELLEDEX.Infrastructure.Log;
using SQLite;
using System;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// SQLITE 数据库管理类
    /// </summary>
    public class TempDataManager : IDataManager
    {
        /// <summary>
        /// 多线程使用时建议启用共享
        /// </summary>
        private static IDataManager _mg = null;

        private TempDataManager()
        {

        }

        public static TempDataManager ShareManager()
        {
            try
            {
                // The comparison uses the untrimmed account value, so a change only in surrounding
                // spaces also builds a new instance, even though it maps to the same file.
                if (_mg == null || DataAccount.Account != _mg.Account)
                {
                    TempDataManager dataManager = new TempDataManager();
                    dataManager.Account = DataAccount.Account;

                    var account = DataAccount.Account?.Trim();
                    if (!string.IsNullOrEmpty(account))
                    {
                        if (account == "guest")
                        {
                            _path = _basePath + "tempData.sqlite";
                        }
                        else
                        {
                            // For example, account " u1 " is trimmed to u1 and gives _basePath +
                            // u1\tempData.sqlite, a subfolder joined with a backslash.
                            _path = _basePath + account + "\\tempData.sqlite";
                        }
                    }
                    else
                    {
                        _path = _basePath + "tempData.sqlite";
                    }
                    try
                    {
                        // If opening fails, DataBase stays unset, so the CreateTable calls below
                        // throw, the outer catch logs it, and _mg is cleared.
                        dataManager.DataBase = new SQLiteConnection(_path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("create database fail！", ex);
                    }
                    dataManager.DataBase.CreateTable<FileTable>();
                    dataManager.DataBase.CreateTable<NodeTable>();
                    _mg = dataManager;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("create temp database fail！", ex);
                _mg = null;
            }

            return _mg as TempDataManager;
        }
    }
}
