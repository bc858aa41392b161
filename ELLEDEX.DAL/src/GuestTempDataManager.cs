/*
 * Keeps one shared connection to a fixed file named tempData.sqlite under _basePath and creates
 * the FileTable and NodeTable tables if they are absent. The instance is built on the first
 * successful call and then returned unchanged to every caller, whatever account is current.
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
    public class GuestTempDataManager : IDataManager
    {
        /// <summary>
        /// 多线程使用时建议启用共享
        /// </summary>
        private static IDataManager _mg = null;

        private GuestTempDataManager()
        {

        }

        public static GuestTempDataManager ShareManager()
        {
            try
            {
                if (_mg == null)
                {
                    GuestTempDataManager dataManager = new GuestTempDataManager();
                    _path = _basePath + "tempData.sqlite";
                    try
                    {
                        dataManager.DataBase = new SQLiteConnection(_path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("create database fail！", ex);
                    }
                    // A failed open leaves DataBase unset, so this throws into the outer catch.
                    // _mg then stays null, the method returns null, and a later call retries the
                    // whole setup.
                    dataManager.DataBase.CreateTable<FileTable>();
                    dataManager.DataBase.CreateTable<NodeTable>();
                    _mg = dataManager;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("create temp database fail！", ex);
            }

            return _mg as GuestTempDataManager;
        }
    }
}
