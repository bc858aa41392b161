/*
 * Runs local project loads through a waiting queue and a running pool capped at four tasks. Adding
 * a task to the queue, or removing one from the pool, raises a CollectionChanged handler. That
 * handler moves the first queued task into the pool and starts it. Both collections are registered
 * for WPF cross-thread binding with their own locks. ClearAllTasks cancels and empties everything
 * while a flag mutes the handlers. LoadMapsAsync is a separate static helper that loads nodes for
 * given maps in the background and reports through a callback.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// 加载本地项目数据，加载顺序为最近访问的项目优先加载
    /// </summary> 
    public class LocalDataLoader
    {

        /// <summary>
        /// Lazily created single loader, returned by GetInstance.
        /// </summary>
        private static LocalDataLoader instance;
        /// <summary>
        /// Pool size limit, checked by both handlers before starting another task.
        /// </summary>
        private const int MaxConcurrentTasks = 4;
        private object loadQueueLock1 = new object();
        private object loadPoolLock1 = new object();
        /// <summary>
        /// True while ClearAllTasks runs, so events raised by the clearing start no new work.
        /// </summary>
        private bool isClearing;
        /// <summary>
        /// 待加载的本地数据集合
        /// </summary>
        private readonly ObservableCollection<LocalLoadTask> loadQueue1 = new ObservableCollection<LocalLoadTask>();

        /// <summary>
        /// 本地数据加载线程池
        /// </summary>
        private readonly ObservableCollection<LocalLoadTask> loadPool1 = new ObservableCollection<LocalLoadTask>();

        private LocalDataLoader()
        {
            // Lets WPF bindings read these collections from other threads, using the same locks
            // that guard edits here.
            BindingOperations.EnableCollectionSynchronization(loadQueue1, loadQueueLock1);
            BindingOperations.EnableCollectionSynchronization(loadPool1, loadPoolLock1);
            loadQueue1.CollectionChanged += LoadQueue1_CollectionChanged;
            loadPool1.CollectionChanged += LoadPool1_CollectionChanged;
        }

        #region Events
        /// <summary>
        /// Acts only when a task leaves the pool, refilling the freed slot from the queue. The Add
        /// raised when GetLocalLoadTask puts a task into the pool is ignored here.
        /// </summary>
        private void LoadPool1_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.isClearing)
            {
                return;
            }
            if (e.Action != NotifyCollectionChangedAction.Remove)
            {
                return;
            }
            if (loadPool1.Count >= MaxConcurrentTasks)
            {
                return;
            }
            var task = GetLocalLoadTask();
            if (task != null)
            {
                task.LoadFromLocalDatabase();
            }
        }
        /// <summary>
        /// Acts only on Add, so the Remove raised when GetLocalLoadTask takes a task off the queue
        /// does not recurse. Each Add starts at most one task. For example, with 3 tasks in the
        /// pool a new arrival starts at once and the pool reaches 4; with 4, it waits until a pool
        /// Remove.
        /// </summary>
        private void LoadQueue1_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.isClearing)
            {
                return;
            }
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }
            if (loadPool1.Count >= MaxConcurrentTasks)
            {
                return;
            }
            var task = GetLocalLoadTask();
            if (task != null)
            {
                task.LoadFromLocalDatabase();
            }
        }
        #endregion

        /// <summary>
        /// 从加载队列中拿出一个任务并添加到线程池
        /// </summary>
        private LocalLoadTask GetLocalLoadTask()
        {
            // Takes the first task in queue order.
            LocalLoadTask task = loadQueue1.FirstOrDefault();
            if (task == null)
            {
                return task;
            }
            // The task is put into the pool before it leaves the queue. The Contains guards keep a
            // task from being added twice.
            lock (loadPoolLock1)
            {
                if (!loadPool1.Contains(task))
                {
                    loadPool1.Add(task);
                }
            }
            lock (loadQueueLock1)
            {
                if (loadQueue1.Contains(task))
                {
                    this.loadQueue1.Remove(task);
                }
            }
            // The returned task is already in the pool; the caller starts it.
            return task;
        }

        /// <summary>
        /// Creates the loader, and so wires up its handlers, on the first call.
        /// </summary>
        public static LocalDataLoader GetInstance()
        {
            if (instance == null)
            {
                instance = new LocalDataLoader();
            }
            return instance;
        }

        public void ClearAllTasks()
        {
            this.isClearing = true;
            try
            {
                lock (loadQueueLock1)
                {
                    loadQueue1.Clear();
                }
                lock (loadPoolLock1)
                {
                    // Each pooled task is cancelled before the pool is emptied.
                    foreach (var i in loadPool1)
                    {
                        i.Cancel();
                    }
                    loadPool1.Clear();
                }
                this.isClearing = false;
            }
            catch (Exception ex)
            {
                // The error is logged and the flag reset, so the handlers react to later queue
                // additions again.
                ELLEDEX.Infrastructure.Log.Logger.LogException("清理本地数据加载任务时出错！", ex);
                this.isClearing = false;
            }

        }

        /// <summary>
        /// Runs on the thread pool. Each given map is expanded with its descendants, only MMMap
        /// entries are kept, and their nodes are loaded through one NodeRepository. Any exception
        /// reports (null, false). Otherwise the caller's original list is reported with true. The
        /// callback runs on the background thread, and a null callback is allowed.
        /// </summary>
        public static void LoadMapsAsync(List<MapModel> mapModels, DatabaseType databaseType, MapLoadCallback loadCallback)
        {
            Task.Run(() =>
            {
                try
                {
                    var repository = new NodeRepository(databaseType);
                    var maps = new List<MapModel>();
                    foreach (var map in mapModels)
                    {
                        var mapAndChilds = map.GetAllMapModel();
                        maps.AddRange(mapAndChilds);
                    }

                    // Filtering happens after expansion, so MMMap children of other map types are
                    // still loaded.
                    maps = maps.FindAll(m => m.FileType == MMMapType.MMMap);
                    foreach (var map in maps)
                    {
                        repository.GetNodeModelsByMap(map);
                    }
                }
                catch (Exception)
                {
                    loadCallback?.Invoke(null, false);
                    return;
                }
                loadCallback?.Invoke(mapModels, true);
            });
        }

        /// <summary>
        /// mapModels is null whenever success is false.
        /// </summary>
        public delegate void MapLoadCallback(List<MapModel> mapModels, bool success);
    }
}
