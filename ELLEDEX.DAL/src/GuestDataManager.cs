/*
 * Lazily opens one SQLite database file at _basePath plus DBName and creates the FileTable and
 * NodeTable tables if they are absent. The connection is kept in a static instance that is
 * returned to every later caller. ShareManager is the only way to get an instance because the
 * constructor is private, and no account is checked.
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
    public class GuestDataManager : IDataManager
    {
        /// <summary>
        /// 多线程使用时建议启用共享
        /// </summary>
        private static IDataManager _mg = null;

        private GuestDataManager()
        {

        }

        public static GuestDataManager ShareManager()
        {
            try
            {
                if (_mg == null)
                {
                    GuestDataManager dataManager = new GuestDataManager();
                    _path = _basePath + DBName;
                    Logger.LogDebug("initail or load database form: " + _path, null);
                    try
                    {
                        dataManager.DataBase = new SQLiteConnection(_path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("create user database error ！", ex);
                    }
                    // If the connection could not be opened, DataBase is still unset here, so this
                    // throws into the outer catch. _mg then stays null, null is returned, and the
                    // next call tries again.
                    dataManager.DataBase.CreateTable<FileTable>();
                    dataManager.DataBase.CreateTable<NodeTable>();
                    _mg = dataManager;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("create user database table error ！", ex);
            }
            return _mg as GuestDataManager;
        }
    }
}
