/*
 * Keeps shared data state in one eagerly created instance: a thread-safe count of running data
 * tasks and the account that was read most recently. TaskStarted raises the count and TaskFinished
 * lowers it. Only the decrement that reaches zero raises DataTaskCompleteEvent, so every
 * TaskStarted must be matched by exactly one TaskFinished.
 */
using System;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 本地数据状态：正在执行的数据事务数（全部结束时发出 DataTaskCompleteEvent），及按当前账户读取的根文件夹
    /// </summary>
    public class ORMDataManager
    {
        private static readonly ORMDataManager instance = new ORMDataManager();
        private int runningTasks;

        public event Action DataTaskCompleteEvent;

        /// <summary>
        /// 最近一次读取数据所属的账户
        /// </summary>
        public string UserAccount { get; private set; }

        public static ORMDataManager GetInstance()
        {
            return instance;
        }

        public bool IsDataTaskComplete()
        {
            return runningTasks == 0;
        }

        /// <summary>
        /// 从当前账户数据库读取根文件夹；ignoreNodes 时不读节点
        /// </summary>
        public MapModel GetORMMapModel(bool ignoreNodes)
        {
            // The account is recorded before the load starts, so UserAccount is already updated
            // even if LoadAllData throws.
            UserAccount = DataAccount.Account;
            return new MapRepository().LoadAllData(ignoreNodes);
        }

        internal void TaskStarted()
        {
            System.Threading.Interlocked.Increment(ref runningTasks);
        }

        internal void TaskFinished()
        {
            if (System.Threading.Interlocked.Decrement(ref runningTasks) == 0)
            {
                // The event runs on whichever thread finishes the last task, and only when a
                // decrement lands exactly on zero.
                DataTaskCompleteEvent?.Invoke();
            }
        }
    }
}
