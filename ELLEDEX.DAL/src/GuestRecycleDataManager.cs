/*
 * Keeps one cached connection to the guest recycle-bin database, recycleData.sqlite in the base
 * folder, and creates its FileTable, NodeTable and RecycleTable tables. It is built once, with no
 * account check. If opening or table creation fails, the exception is logged, _mg stays null, and
 * the next call tries again.
 */
using System;
using SQLite;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 回收站数据管理
    /// </summary>
    public class GuestRecycleDataManager : IDataManager
    {
        private static IDataManager _mg = null;

        private GuestRecycleDataManager()
        {
        }
        
        /// <summary>
        /// create singleton obejct.
        /// </summary>
        /// <returns></returns>
        public static GuestRecycleDataManager ShareManager()
        {
            try
            {
                if (_mg == null)
                {
                    GuestRecycleDataManager mg = new GuestRecycleDataManager();
                    _path = _basePath + "recycleData.sqlite";
                    try
                    {
                        mg.DataBase = new SQLiteConnection(_path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true);
                    }
                    catch(Exception e)
                    {
                        Logger.LogException("create recycle database fail！", e);
                    }

                    // Throws into the outer catch when the connection above could not be opened,
                    // since DataBase is then null.
                    mg.DataBase.CreateTable<FileTable>();
                    mg.DataBase.CreateTable<NodeTable>();
                    mg.DataBase.CreateTable<RecycleTable>();

                    _mg = mg;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("create recycle database fail！", e);
            }
            return _mg as GuestRecycleDataManager;
        }
    }
}
