/*
 * Keeps one cached connection to the guest formula keyboard database in the base folder and
 * creates its group and item tables. Unlike the account-bound manager, it is built once and never
 * compares accounts. A failed build leaves the cache null, so that call returns null and the next
 * call tries again.
 */
using System;
using System.IO;
using SQLite;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 公式键盘数据管理
    /// </summary>
    public class GuestFormulaDataManager:IDataManager
    {
        private static IDataManager _mg = null;

        private static string DBName = "formulaKeyboardData.sqlite";

        private GuestFormulaDataManager():base()
        {
        }

        /// <summary>
        /// create singleton obejct.
        /// </summary>
        /// <returns></returns>
        public static GuestFormulaDataManager ShareManager()
        {
            try
            {
                if (_mg == null)
                {
                    GuestFormulaDataManager mg = new GuestFormulaDataManager();
                    // Writes the shared static _path, which the other managers also overwrite
                    // before opening their own files.
                    _path = _basePath + DBName;
                    Logger.LogDebug("initail or load database form！");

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
                Logger.LogException("create formula database table error！", e);
            }
            return _mg as GuestFormulaDataManager;
        }
    }
}
