/*
 * Loads project data from the local database on background threads. LocalDataLoader keeps a queue
 * of waiting LocalLoadTask objects and a pool of running ones, capped at four. Its
 * CollectionChanged handlers move the head of the queue into the pool and start it whenever a task
 * is queued or a pool entry is removed. ClearAllTasks empties both collections and cancels the
 * pooled tasks, while LoadMapAsync separately fills node data for every file-type map in a tree.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;

namespace RensaTro.Data.Sync
{
    public class LocalDataLoader
    {
        private static LocalDataLoader instance;
        private const int MaxConcurrentTasks = 4;
        private bool isClearing;

        private Object loadQueueLock1 = new object();
        private readonly ObservableCollection<LocalLoadTask> loadQueue1 =
            new ObservableCollection<LocalLoadTask>();

        private Object loadPoolLock1 = new object();
        private readonly ObservableCollection<LocalLoadTask> loadPool1 =
            new ObservableCollection<LocalLoadTask>();

        private LocalDataLoader()
        {
            // Lets WPF bindings on these collections be updated from other threads, using the same
            // lock objects the loader takes around its own changes.
            BindingOperations.EnableCollectionSynchronization(loadQueue1, loadQueueLock1);
            BindingOperations.EnableCollectionSynchronization(loadPool1, loadPoolLock1);

            //当loadQueue1发生变化时，loadPool1小于4则从loadQueue1添加一个任务到loadPool1里面
            loadQueue1.CollectionChanged += LoadQueue1_CollectionChanged;

            //当loadPool1发生变化时，loadPool1小于4则从loadQueue1添加一个任务到loadPool1里面
            loadPool1.CollectionChanged += LoadPool1_CollectionChanged;
        }

        /// <summary>
        /// Only a removal frees a slot; the Add raised when GetLocalLoadTask puts a task into the
        /// pool is ignored, which keeps this handler from starting tasks recursively.
        /// </summary>
        private void LoadPool1_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (loadPool1.Count < MaxConcurrentTasks)
                {
                    var task1 = GetLocalLoadTask();
                    task1?.LoadFromLocalDatabase();
                }
            }
        }

        /// <summary>
        /// Example: with three tasks in the pool, queuing task X moves X into the pool as the
        /// fourth and starts it; a task queued after that waits until a pool entry is removed.
        /// </summary>
        private void LoadQueue1_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (loadPool1.Count < MaxConcurrentTasks)
                {
                    var task1 = GetLocalLoadTask();
                    task1?.LoadFromLocalDatabase();
                }
            }
        }

        /// <summary>
        /// Moves the first queued task into the pool, adding it there before removing it from the
        /// queue, and returns it; returns null on an empty queue, which callers handle with ?. The
        /// queue Remove raised here is ignored, since the queue handler reacts only to Add.
        /// </summary>
        private LocalLoadTask GetLocalLoadTask()
        {
            var res = loadQueue1.FirstOrDefault();
            if (res != null)
            {
                lock (loadPoolLock1)
                {
                    if (!loadPool1.Contains(res))
                    {
                        loadPool1.Add(res);
                    }
                }
                lock (loadQueueLock1)
                {
                    if (loadQueue1.Contains(res))
                    {
                        loadQueue1.Remove(res);
                    }
                }
            }
            return res;
        }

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
            // While this flag is set, both handlers return early, so the events raised by clearing
            // cannot start new tasks.
            isClearing = true;
            try
            {
                lock (loadQueueLock1)
                {
                    loadQueue1.Clear();
                }
                lock (loadPoolLock1)
                {
                    foreach (var localLoadTask in loadPool1)
                    {
                        // Cancel only signals each task's token; the pool is then emptied whether
                        // or not the tasks have stopped.
                        localLoadTask.Cancel();
                    }
                    loadPool1.Clear();
                }

                isClearing = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("清理本地数据加载任务时出错！", ex);
                // The flag is reset on failure too; otherwise the handlers would ignore every
                // later change.
                isClearing = false;
            }
        }


        /// <summary>
        /// Calls GetNodeModelsByMap on a thread-pool thread for every map in the tree whose
        /// FileType is File, then reports success with the original map. An exception from that
        /// work surfaces at the await and is reported as (null, false). Because the method is async
        /// void, it returns to the caller before the work finishes.
        /// </summary>
        public static async void LoadMapAsync(MapModel mapModel, DatabaseType databaseType, MapLoadCallback loadCallback)
        {
            try
            {
                await Task.Run(() =>
                {
                    var nodeRep = new NodeRepository(databaseType);
                    foreach (var innerMapModel in mapModel.GetAllMapModel().FindAll(m => m.FileType == MMMapType.File))
                    {
                        nodeRep.GetNodeModelsByMap(innerMapModel);
                    }
                    loadCallback?.Invoke(mapModel, true);
                });
            }
            catch (Exception)
            {
                loadCallback?.Invoke(null, false);
            }
        }

        public delegate void MapLoadCallback(MapModel mapModel, bool success);
    }

    public class LocalLoadTask
    {
        public bool IgnoreNodes { get; set; }

        public LocalLoadSucceedCallback SucceedCallback { get; set; }


        public LocalLoadFailedCallback FailedCallback { get; set; }

        /// <summary>
        /// Replaced on each LoadFromLocalDatabase call, so Cancel affects only the latest run and
        /// does nothing before the first.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        public void Cancel()
        {
            if (cancelTokenSource != null)
            {
                cancelTokenSource.Cancel();
            }
        }

        public void LoadFromLocalDatabase()
        {
            cancelTokenSource = new CancellationTokenSource();
            var cancelToken = cancelTokenSource.Token;

            // The token is only passed to Task.Run: cancelling prevents the work from starting if
            // it has not begun, but a body already running does not check it.
            Task.Run(() =>
            {
                try
                {
                    var mapRep = new MapRepository(DatabaseType.System);
                    var model = mapRep.LoadAllData(IgnoreNodes);
                    // An empty CreateTime or ModifyTime is filled with a fixed default timestamp
                    // string; in the ModifyTime branch the copied value is that same empty field,
                    // so the default is what gets set.
                    if (string.IsNullOrEmpty(model.CreateTime))
                    {
                        model.CreateTime = "2018-1-1 0:0:0";
                    }
                    if (string.IsNullOrEmpty(model.ModifyTime))
                    {
                        var childMapModel = model;
                        if (!string.IsNullOrEmpty(childMapModel.ModifyTime))
                        {
                            model.ModifyTime = childMapModel.ModifyTime;
                        }
                        else
                        {
                            model.ModifyTime = "2018-1-1 0:0:0";
                        }
                    }
                    SucceedCallback?.Invoke(model);
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载本地项目数据时出错！", ex);
                    // Errors are logged and reported with a null model.
                    FailedCallback?.Invoke(null);
                }
            }, cancelToken);
        }
    }
}
