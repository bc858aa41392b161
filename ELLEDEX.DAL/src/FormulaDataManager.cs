/*
 * Keeps one cached SQLite connection to the formula keyboard database for the current account and
 * creates its group and item tables. ShareManager rebuilds the manager whenever
 * DataAccount.Account differs from the account stored on the cached one, so switching accounts
 * opens that account's own file. The file path goes through the static _path shared with the other
 * data managers. A failure is logged and clears the cache, so the call returns null.
 */
using SQLite;
using System;
using System.IO;

using ELLEDEX.Infrastructure.Log;
using ELLEDEX.DAL.Entity;
using ELLEDEX.Constant;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 公式键盘数据管理
    /// </summary>
    public class FormulaDataManager : IDataManager
    {
        private static IDataManager _mg = null;

        /// <summary>
        /// Hides the base class DBName, so this manager opens formulaKeyboardData.sqlite.
        /// </summary>
        private static string DBName = "formulaKeyboardData.sqlite";

        private FormulaDataManager() : base()
        {
        }

        /// <summary>
        /// create singleton obejct.
        /// </summary>
        /// <returns></returns>
        public static FormulaDataManager ShareManager()
        {
            try
            {
                if (_mg == null || DataAccount.Account != _mg.Account)
                {
                    FormulaDataManager mg = new FormulaDataManager();
                    mg.Account = DataAccount.Account;
                    // The trimmed value picks the folder, but the untrimmed value is stored for
                    // the next comparison. For example, account "u1" gives _basePath +
                    // "u1\\formulaKeyboardData.sqlite", while "guest", empty or null use the base
                    // folder itself.
                    string account = DataAccount.Account?.Trim();
                    if (!string.IsNullOrEmpty(account))
                    {
                        if (account == "guest")
                        {
                            _path = _basePath + DBName;
                        }
                        else
                        {
                            _path = _basePath + account + "\\" + DBName;
                        }
                    }
                    else
                    {
                        _path = _basePath + DBName;
                    }

                    Logger.LogDebug("initail or load database form！");

                    // If opening fails, DataBase stays null and the CreateTable call below throws;
                    // the outer catch logs it and clears the cached manager.
                    try
                    {
                        mg.DataBase = new SQLiteConnection(_path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true);
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("create formula database error！", e);
                    }

                    //create table
                    mg.DataBase.CreateTable<FormulaGroupTable>();
                    mg.DataBase.CreateTable<FormulaItemTable>();
                    _mg = mg;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("create formula database error！", e);
                _mg = null;
            }
            return _mg as FormulaDataManager;
        }
    }
}
