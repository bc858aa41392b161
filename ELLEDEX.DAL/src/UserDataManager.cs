/*
 * Keeps one SQLite connection to the main user database for the account in DataAccount.Account,
 * reopening it when that account changes. A missing, blank or guest account uses DBName directly
 * under _basePath; any other trimmed account uses a subfolder of that name. FileTable and
 * NodeTable are created if absent, and any failure is logged, clears the cached instance and makes
 * ShareManager return null.
 */
using ELLEDEX.Constant;
using ELLEDEX.DAL.Entity;
using ELLEDEX.Infrastructure.Log;
using SQLite;
using System;
using System.IO;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// SQLITE 数据库管理类
    /// </summary>
    public class UserDataManager : IDataManager
    {
        /// <summary>
        /// 多线程使用时建议启用共享
        /// </summary>
        private static IDataManager _mg = null;

        private UserDataManager()
        {

        }

        public static UserDataManager ShareManager()
        {
            try
            {
                // The stored Account is the untrimmed value, so a change only in surrounding
                // spaces also triggers a reopen, even though it maps to the same file.
                if (_mg == null || DataAccount.Account != _mg.Account)
                {
                    UserDataManager dataManager = new UserDataManager();
                    dataManager.Account = DataAccount.Account;

                    var account = DataAccount.Account?.Trim();
                    if (!string.IsNullOrEmpty(account))
                    {
                        if (account == "guest")
                        {
                            _path = _basePath + DBName;
                        }
                        else
                        {
                            // For example, account "u1" maps to _basePath + u1\ + DBName, with the
                            // folder joined by a backslash.
                            _path = _basePath + account + "\\" + DBName;
                        }
                    }
                    else
                    {
                        _path = _basePath + DBName;
                    }
                    Logger.LogDebug("initail or load database form!" + _path, null);
                    try
                    {
                        // If this fails, DataBase stays null, the next lines throw, and the outer
                        // catch clears any earlier instance.
                        dataManager.DataBase = new SQLiteConnection(_path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("create user database error ！", ex);
                    }

                    dataManager.DataBase.CreateTable<FileTable>();
                    dataManager.DataBase.CreateTable<NodeTable>();
                    _mg = dataManager;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("create user database error ！", ex);
                // Clearing the cache makes the next call retry rather than return an instance
                // built for an earlier account.
                _mg = null;
            }

            return _mg as UserDataManager;
        }
    }
}
