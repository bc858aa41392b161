/*
 * Runs work inside a SQLite transaction on one of the shared connections chosen by DatabaseType,
 * in an account-aware form and a guest form. ExecuteTransaction begins and commits a transaction
 * only when none is open, and otherwise runs the action inside the existing one. BeginTransaction
 * and EndTransaction let callers open and commit one manually across several calls. The
 * account-aware form records, per thread, which connections it opened itself, so a failing nested
 * call rethrows to the outer call instead of handling the failure alone.
 */
using ELLEDEX.Constant.Enums;
using SQLite;
using System;
using System.Collections.Generic;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// Each instance keeps the manager returned by ShareManager at construction, so a later account
    /// change is not seen by an existing instance.
    /// </summary>
    public class TransactionManager
    {
        private IDataManager dataManager;

        /// <summary>
        /// Connections whose transaction an ExecuteTransaction call on this thread opened and is
        /// still running.
        /// </summary>
        [ThreadStatic]
        private static HashSet<SQLiteConnection> opened;

        public bool ExecuteTransaction(Action action)
        {
            var db = this.dataManager.DataBase;
            // joined is true only when the open transaction was started by an enclosing
            // ExecuteTransaction on this thread; a transaction opened through BeginTransaction
            // leaves it false.
            var joined = db.IsInTransaction && opened != null && opened.Contains(db);
            try
            {
                // Nested calls join the outer transaction. Inside an outer ExecuteTransaction a
                // failure is rethrown, so that call rolls back and returns false.
                if (db.IsInTransaction)
                {
                    // No commit happens here; whoever began the transaction commits it.
                    action.Invoke();
                    return true;
                }
                db.BeginTransaction();
                (opened ??= new HashSet<SQLiteConnection>()).Add(db);
                try
                {
                    action.Invoke();
                }
                finally
                {
                    // Removing the connection in finally clears it whether the action returns or
                    // throws, before Commit or the catch's Rollback runs, so a later call on this
                    // thread is not mistaken for a joined one.
                    opened.Remove(db);
                }
                db.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // A joined call rethrows without logging or rolling back, leaving one rollback to
                // the outer ExecuteTransaction that began the transaction.
                if (joined)
                {
                    throw;
                }
                // Reached by the call that began the transaction, or by a call running inside a
                // manually begun one; the failure is logged and false is returned instead of
                // throwing.
                Infrastructure.Log.Logger.LogException("事务性保存出错 ！", ex);
                try
                {
                    // Also rolls back a transaction opened by BeginTransaction that this call
                    // joined.
                    db.Rollback();
                }
                catch (Exception exception)
                {
                    Infrastructure.Log.Logger.LogException("数据库回滚出错 ！", exception);
                }
                return false;
            }
        }
        /// <summary>
        /// Opens a transaction only if none is open, so repeated calls don't nest.
        /// ExecuteTransaction calls made before EndTransaction then run inside it without
        /// committing.
        /// </summary>
        public void BeginTransaction()
        {
            var db = this.dataManager.DataBase;
            if (!db.IsInTransaction)
            {
                db.BeginTransaction();
            }
        }

        /// <summary>
        /// Commits whatever transaction is open on the connection, however it was begun, and does
        /// nothing when none is open.
        /// </summary>
        public void EndTransaction()
        {
            var db = this.dataManager.DataBase;
            if (db.IsInTransaction)
            {
                db.Commit();
            }
        }

        /// <summary>
        /// Builds a one-off instance for the chosen database and returns its result.
        /// </summary>
        public static bool ExecuteTransaction(Action action, DatabaseType database = DatabaseType.User)
        {
            return new TransactionManager(database).ExecuteTransaction(action);
        }

        /// <summary>
        /// Any value other than the four listed falls back to the user database.
        /// </summary>
        public TransactionManager(DatabaseType database = DatabaseType.User)
        {
            switch (database)
            {
                case DatabaseType.User:
                    dataManager = UserDataManager.ShareManager();
                    break;
                case DatabaseType.Temp:
                    dataManager = TempDataManager.ShareManager();
                    break;
                case DatabaseType.Recycle:
                    dataManager = RecycleDataManager.ShareManager();
                    break;
                case DatabaseType.Formula:
                    dataManager = FormulaDataManager.ShareManager();
                    break;
                default:
                    dataManager = UserDataManager.ShareManager();
                    break;
            }
        }
    }

    /// <summary>
    /// Same flow against the guest databases, but without thread tracking. A nested failure rolls
    /// back the whole open transaction and returns false to the nested caller rather than throwing.
    /// </summary>
    public class GuestTransactionManager
    {
        private IDataManager dataManager;

        public bool ExecuteTransaction(Action action)
        {
            var db = this.dataManager.DataBase;
            try
            {
                if (db.IsInTransaction)
                {
                    action.Invoke();
                    return true;
                }
                db.BeginTransaction();
                action.Invoke();
                db.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Infrastructure.Log.Logger.LogException("事务性保存出错 ！", ex);
                try
                {
                    db.Rollback();
                }
                catch (Exception exception)
                {
                    Infrastructure.Log.Logger.LogException("数据库回滚出错 ！", exception);
                }
                return false;
            }
        }
        public void BeginTransaction()
        {
            var db = this.dataManager.DataBase;
            if (!db.IsInTransaction)
            {
                db.BeginTransaction();
            }
        }

        public void EndTransaction()
        {
            var db = this.dataManager.DataBase;
            if (db.IsInTransaction)
            {
                db.Commit();
            }
        }

        /// <summary>
        /// Runs the action on a new instance for the chosen guest database.
        /// </summary>
        public static void ExecuteTransaction(Action action, DatabaseType database = DatabaseType.User)
        {
            new GuestTransactionManager(database).ExecuteTransaction(action);
        }

        /// <summary>
        /// Any value other than the four listed maps to the guest user database.
        /// </summary>
        public GuestTransactionManager(DatabaseType database = DatabaseType.User)
        {
            switch (database)
            {
                case DatabaseType.User:
                    dataManager = GuestDataManager.ShareManager();
                    break;
                case DatabaseType.Temp:
                    dataManager = GuestTempDataManager.ShareManager();
                    break;
                case DatabaseType.Recycle:
                    dataManager = GuestRecycleDataManager.ShareManager();
                    break;
                case DatabaseType.Formula:
                    dataManager = GuestFormulaDataManager.ShareManager();
                    break;
                default:
                    dataManager = GuestDataManager.ShareManager();
                    break;
            }
        }
    }
}
