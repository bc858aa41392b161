using ELLEDEX.Constant;
using SQLite;
using System;
using System.Collections.Generic;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 数据库管理（suger模式保证多线程下数据安全性）
    /// </summary>
    public class IDataManager
    {
        /// <summary>
        /// 数据表
        /// </summary>
        public SQLiteConnection DataBase { get; protected set; }

        /// <summary>
        /// 数据存储地址
        /// </summary>
        protected static string _path;

        /// <summary>
        /// 数据库文件名
        /// </summary>
        protected static string DBName = "userdata.sqlite";

        /// <summary>
        /// 基础路径
        /// </summary>
        protected static readonly string _basePath =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RensaTro\\1.0.0.0\\";

        /// <summary>
        /// 账户
        /// </summary>
        public string Account;

        /// <summary>
        /// 当前正在执行的操作（暂时不使用）
        /// </summary>
        public Action CurrentAction;

        /// <summary>
        /// A queue of actions kept on each manager, so every database has its own.
        /// </summary>
        public Queue<Action> WaiteToExecute = new Queue<Action>();
        /// <summary>
        /// A lock object per manager, so transactions on different databases do not block each
        /// other.
        /// </summary>
        public object TransacLocker = new object();

        public IDataManager() { }
    }
}
