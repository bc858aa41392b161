/*
 * Keeps one cached connection to the current account's recycle-bin database and creates its
 * FileTable, NodeTable and RecycleTable tables. ShareManager rebuilds the manager when
 * DataAccount.Account differs from the account stored on the cached one. A failure is logged and
 * clears the cache, so callers get null and the next call tries again.
 */
using ELLEDEX.DAL.Entity;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Log;
using SQLite;
using System;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 回收站数据管理
    /// </summary>
    public class RecycleDataManager : IDataManager
    {
        private static IDataManager _mg = null;

        private RecycleDataManager()
        {
        }

        /// <summary>
        /// create singleton obejct.
        /// </summary>
        /// <returns></returns>
        public static RecycleDataManager ShareManager()
        {
            try
            {
                if (_mg == null || DataAccount.Account != _mg.Account)
                {
                    RecycleDataManager mg = new RecycleDataManager();
                    mg.Account = DataAccount.Account;
                    // The trimmed account picks the folder: "u1" gives _basePath +
                    // "u1\\recycleData.sqlite", while "guest", empty or null use
                    // recycleData.sqlite in the base folder. The untrimmed value is what the next
                    // call compares against.
                    string account = DataAccount.Account?.Trim();
                    if (!string.IsNullOrEmpty(account))
                    {
                        if (account == "guest")
                        {
                            _path = _basePath + "recycleData.sqlite";

                        }
                        else
                        {
                            _path = _basePath + account + "\\recycleData.sqlite";
                        }
                    }
                    else
                    {
                        _path = _basePath + "recycleData.sqlite";
                    }

                    // If opening fails, DataBase stays null and CreateTable throws; the outer
                    // catch logs it and clears the cached manager.
                    try
                    {
                        // Opens the path just written to the static _path, which the other
                        // managers share and overwrite.
                        mg.DataBase = new SQLiteConnection(_path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true);
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("create recycle database fail！", e);
                    }

                    mg.DataBase.CreateTable<FileTable>();
                    mg.DataBase.CreateTable<NodeTable>();
                    mg.DataBase.CreateTable<RecycleTable>();

                    _mg = mg;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("create recycle database fail！", e);
                _mg = null;
            }
            return _mg as RecycleDataManager;
        }
    }
}
