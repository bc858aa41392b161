/*
 * Loads the account's root folder on a background task and runs data changes inside user database
 * transactions. DataTransactionChangeAction wraps one action in
 * TransactionManager.ExecuteTransaction. BeginTransaction and EndTransaction keep one shared
 * transaction open across calls, counting nesting depth under a lock so that only the outermost
 * pair opens and commits it. Both paths report start and finish to ORMDataManager, so its count of
 * running tasks stays balanced.
 */
using System;
using System.Threading.Tasks;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 程序的数据入口：从当前账户数据库载入根文件夹，并在账户数据库事务中执行数据修改
    /// </summary>
    public class DataInstanceManager
    {
        private static readonly DataInstanceManager instance = new DataInstanceManager();
        private static readonly object transactionLocker = new object();
        /// <summary>
        /// Shared across threads, and set only while transactionDepth is above zero.
        /// </summary>
        private static TransactionManager openTransaction;
        /// <summary>
        /// Counts open BeginTransaction calls. For example, Begin, Begin, End, End opens on the
        /// first call and commits on the last.
        /// </summary>
        private static int transactionDepth;

        /// <summary>
        /// 最近一次载入的根文件夹
        /// </summary>
        public MapModel RootMap { get; private set; }

        public static DataInstanceManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 在后台读取根文件夹（含文件树和节点），读完后回调；没有数据时回调 null
        /// </summary>
        public Task InitDataFromDataBase(Action<MapModel> callback)
        {
            // The callback runs on the pool thread, not on the caller's thread.
            return Task.Run(() =>
            {
                MapModel rootMap = null;
                try
                {
                    rootMap = new MapRepository(DatabaseType.User).LoadAllData();
                }
                catch (Exception ex)
                {
                    // A failed load is logged and swallowed. RootMap becomes null, and the
                    // callback still runs with null.
                    Logger.LogException("读取本地数据失败！", ex);
                }
                RootMap = rootMap;
                callback?.Invoke(rootMap);
            });
        }

        /// <summary>
        /// 在账户数据库的一个事务中执行 action（嵌套时并入外层事务），完成后回调是否成功；
        /// firstInitDataBase 时先打开当前账户的数据库，needTrack 时计入 ORMDataManager 的进行中任务
        /// </summary>
        public static bool DataTransactionChangeAction(Action action, Action<bool> completion = null, bool firstInitDataBase = false, bool needTrack = true)
        {
            // Gets the shared user and recycle data managers before the transaction runs.
            if (firstInitDataBase)
            {
                UserDataManager.ShareManager();
                RecycleDataManager.ShareManager();
            }
            if (needTrack)
            {
                ORMDataManager.GetInstance().TaskStarted();
            }
            bool success;
            try
            {
                // An exception from ExecuteTransaction propagates after the finally block, so
                // completion is not called in that case.
                success = TransactionManager.ExecuteTransaction(action, DatabaseType.User);
            }
            finally
            {
                // The finally keeps ORMDataManager's count balanced even when the transaction
                // throws.
                if (needTrack)
                {
                    ORMDataManager.GetInstance().TaskFinished();
                }
            }
            completion?.Invoke(success);
            return success;
        }

        /// <summary>
        /// 开始（或加深）一个手动事务，须与 EndTransaction 成对调用
        /// </summary>
        public static void BeginTransaction()
        {
            lock (transactionLocker)
            {
                // The post-increment means only the call that moves depth from 0 to 1 opens the
                // transaction and reports a task start.
                if (transactionDepth++ == 0)
                {
                    ORMDataManager.GetInstance().TaskStarted();
                    openTransaction = new TransactionManager(DatabaseType.User);
                    openTransaction.BeginTransaction();
                }
            }
        }

        /// <summary>
        /// 结束手动事务，最外层结束时提交并回调
        /// </summary>
        public static void EndTransaction(Action<bool> completion = null)
        {
            bool success = false;
            lock (transactionLocker)
            {
                // Decrements only when above zero. A depth still above zero means an outer pair is
                // open, so this end reports success without committing; for example, depth 2
                // becomes 1 and gives true. An unmatched end with no open transaction gives false.
                if (transactionDepth > 0 && --transactionDepth > 0)
                {
                    success = true;
                }
                else if (openTransaction != null)
                {
                    try
                    {
                        openTransaction.EndTransaction();
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("提交数据事务失败！", ex);
                    }
                    // Cleared and reported finished even when the commit fails, so the next
                    // BeginTransaction opens a new transaction.
                    openTransaction = null;
                    ORMDataManager.GetInstance().TaskFinished();
                }
            }
            completion?.Invoke(success);
        }
    }
}
