/*
 * Schedules image loads for nodes in two stages, first from local disk and then from a remote
 * server, each stage with a waiting queue and a running pool capped at MaxConcurrentTasks.
 * CollectionChanged events drive the scheduling: an Add to a queue, or a Remove from a pool,
 * starts the newest waiting task if the pool has room. The task callbacks built in
 * AddNewImageLoadTask move a task from the local pool to the remote queue and take finished tasks
 * out of the pools. Each added task is queued for the remote stage after either local success or
 * local failure. While CancelAllTasks runs, isClearing stops all of this rescheduling.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary.Data
{
    public class ImageLoader
    {
        /// <summary>
        /// Applies to each pool separately, so up to three local and three remote loads can run at
        /// once.
        /// </summary>
        private const int MaxConcurrentTasks = 3;   //最大并发加载数量
        /// <summary>
        /// 本地图片加载任务等待队列
        /// </summary>
        private readonly ObservableCollection<ImageLoadTask> LocalImageLoadTaskQueue = new ObservableCollection<ImageLoadTask>();

        /// <summary>
        /// 远程图片加载任务等待队列
        /// </summary>
        private readonly ObservableCollection<ImageLoadTask> RemoteImageLoadTaskQueue = new ObservableCollection<ImageLoadTask>();

        /// <summary>
        /// 正在加载的本地图片任务对象集合
        /// </summary>
        private readonly ObservableCollection<ImageLoadTask> LocalImageTaskPool = new ObservableCollection<ImageLoadTask>();

        /// <summary>
        /// 正在加载的远程图片任务对象集合
        /// </summary>
        private readonly ObservableCollection<ImageLoadTask> RemoteImageTaskPool = new ObservableCollection<ImageLoadTask>();

        /// <summary>
        /// Set only during CancelAllTasks; the change handlers and the pool bookkeeping in the task
        /// callbacks return early while it is true, so clearing the collections starts nothing new.
        /// </summary>
        private bool isClearing;  //是否正在clear

        private static ImageLoader instance   ;        

        /// <summary>
        /// Wiring the four CollectionChanged handlers here is what makes adding or removing tasks
        /// start further loads; nothing else polls the queues.
        /// </summary>
        private ImageLoader()
        {
            LocalImageLoadTaskQueue.CollectionChanged += LocalImageLoadTaskQueue_CollectionChanged;
            RemoteImageLoadTaskQueue.CollectionChanged += RemoteImageLoadTaskQueue_CollectionChanged;

            LocalImageTaskPool.CollectionChanged += LocalImageTaskPool_CollectionChanged;
            RemoteImageTaskPool.CollectionChanged += RemoteImageTaskPool_CollectionChanged;
        }

        private void RemoteImageTaskPool_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            // Only removals count here, because a finished or cancelled remote task frees a slot;
            // the Add raised by GetRemoteImageLoadTask itself is ignored, so taking a task does
            // not recurse.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (RemoteImageTaskPool.Count < MaxConcurrentTasks)
                {
                    // The remote load starts synchronously on the thread that raised the change,
                    // unlike local loads, which go through the dispatcher.
                    ImageLoadTask loadTask = GetRemoteImageLoadTask();
                    if (loadTask != null)
                    {
                        loadTask.LoadFromRemoteServer();
                    }
                }
            }
        }

        private void RemoteImageLoadTaskQueue_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            // Example: with 2 tasks running, a new queue entry raises the pool to 3 and starts; a
            // further entry waits until a pool Remove lowers the count below 3. The Remove that
            // GetRemoteImageLoadTask makes on the queue is ignored here.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (RemoteImageTaskPool.Count < MaxConcurrentTasks)
                {
                    ImageLoadTask loadTask = GetRemoteImageLoadTask();
                    if (loadTask != null)
                    {
                        loadTask.LoadFromRemoteServer();
                    }
                }
            }
        }

        private ImageLoadTask GetRemoteImageLoadTask()
        {
            // Works on copies because the Add and Remove below raise CollectionChanged while the
            // method runs. The last (newest) waiting task is taken, so loads run last-in
            // first-out; it is put in the pool unless already there and then dropped from the
            // queue.
            List<ImageLoadTask> tlistQueue = new List<ImageLoadTask>(RemoteImageLoadTaskQueue);
            List<ImageLoadTask> tlstPool = new List<ImageLoadTask>(RemoteImageTaskPool);
            ImageLoadTask loadTask = tlistQueue.LastOrDefault();
            if (loadTask != null)
            {
                if (!tlstPool.Contains(loadTask))
                {
                    RemoteImageTaskPool.Add(loadTask);
                }
                RemoteImageLoadTaskQueue.Remove(loadTask);
            }
            return loadTask;
        }

        private void LocalImageTaskPool_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            // A freed local slot tries to start the next local task; the Add that
            // GetLocalImageLoadTask makes on the pool is ignored.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                LoadNewTask();
            }
        }

        private void LocalImageLoadTaskQueue_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                LoadNewTask();
            }
        }

        private void LoadNewTask()
        {
            // The slot check happens now, but the task is picked and started later on the UI
            // dispatcher; if the queue is empty by then, nothing starts.
            if (LocalImageTaskPool.Count < MaxConcurrentTasks)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(delegate
                {
                    ImageLoadTask loadTask = GetLocalImageLoadTask();
                    if (loadTask != null)
                    {
                        loadTask.LoadFromLocalDisk();
                    }
                }));
            }
        }

        /// <summary>
        /// Same last-in first-out selection as GetRemoteImageLoadTask, applied to the local queue
        /// and pool.
        /// </summary>
        private ImageLoadTask GetLocalImageLoadTask()
        {
            List<ImageLoadTask> tlistQueue = new List<ImageLoadTask>(LocalImageLoadTaskQueue);
            List<ImageLoadTask> tlstPool = new List<ImageLoadTask>(LocalImageTaskPool);
            ImageLoadTask loadTask = tlistQueue.LastOrDefault();
            if (loadTask != null)
            {
                if (!tlstPool.Contains(loadTask))
                {
                    LocalImageTaskPool.Add(loadTask);
                }
                LocalImageLoadTaskQueue.Remove(loadTask);
            }
            return loadTask;
        }

        /// <summary>
        /// Lazily creates the single loader on the first call; the constructor is private, so this
        /// is the only way to get one.
        /// </summary>
        public static ImageLoader GetInstance()
        {
            if (instance == null)
            {
                instance = new ImageLoader();
            }
            return instance;
        }

        /// <summary>
        /// 获取图片丢失图标
        /// </summary>
        public BitmapImage GetImageLostBitmap()
        {
            // Each call builds a new BitmapImage from a resource in the application assembly.
            string imageUri = "pack://application:,,,/RensaTro;component/Resource/Img/ImageNode/img_loss_default@2x.png";
            Uri uri = new Uri(imageUri, UriKind.Absolute);  //由于不使用using在窗口关闭后可能仍然会占用 本地缓存文件 引起文件无法删除的问题 所以使用pack
            BitmapImage bmpImage = new BitmapImage(uri);
            return bmpImage;
        }

        /// <summary>
        /// 获取图片加载失败图标
        /// </summary>
        public BitmapImage GetImageFailedBitmap()
        {
            string imageUri = "pack://application:,,,/RensaTro;component/Resource/Img/ImageNode/img_loadfailed_default@2x.png";
            Uri uri = new Uri(imageUri, UriKind.Absolute);  //由于不使用using在窗口关闭后可能仍然会占用 本地缓存文件 引起文件无法删除的问题 所以使用pack
            BitmapImage bmpImage = new BitmapImage(uri);
            return bmpImage;
        }

        /// <summary>
        /// 获取图片加载中图标
        /// </summary>
        public BitmapImage GetImageLoadingBitmap()
        {
            // Same pattern as the two getters above, for the placeholder shown while an image is
            // loading.
            string imageUri = "pack://application:,,,/RensaTro;component/Resource/Img/ImageNode/img_loading_default@2x.png";
            Uri uri = new Uri(imageUri, UriKind.Absolute);  //由于不使用using在窗口关闭后可能仍然会占用 本地缓存文件 引起文件无法删除的问题 所以使用pack
            BitmapImage bmpImage = new BitmapImage(uri);
            return bmpImage;
        }

        private void AddNewImageLoadTask(NodeModel nodeModel, ImageProgress imageProgress, ImageLoadSuccessResult successCallback, ImageLoadFaildResult failedCallback)
        {
            // The callbacks below capture loadTask itself, so they can find and remove this exact
            // task from the queues and pools.
            ImageLoadTask loadTask = new ImageLoadTask();
            loadTask.NodeModel = nodeModel;
            loadTask.ImageProgress = imageProgress;
            loadTask.SucceedCallback = delegate (NodeModel node, BitmapImage bitmapImage, LoadType loadType)
            {
                // The caller's success callback runs before the isClearing check, so it still
                // fires for a load that finishes during clearing.
                if (successCallback != null)
                {
                    successCallback(node, bitmapImage);
                }
                if (isClearing)
                {
                    return;
                }
                // After a local success the task leaves the local pool, which starts the next
                // local load, and is then queued for the remote stage, which may start its remote
                // load at once.
                if (loadType == LoadType.Local)
                {
                    if (LocalImageTaskPool.Contains(loadTask))
                    {
                        LocalImageTaskPool.Remove(loadTask);
                    }
                    List<ImageLoadTask> tlistQueue = new List<ImageLoadTask>(RemoteImageLoadTaskQueue);
                    if (!tlistQueue.Contains(loadTask))
                    {
                        RemoteImageLoadTaskQueue.Add(loadTask);
                    }
                }
                else if (loadType == LoadType.Remote)
                {
                    // A remote success frees a remote slot, and the pool's Remove handler starts
                    // the next remote task.
                    RemoteImageTaskPool.Remove(loadTask);
                }
            };
            loadTask.LocalLoadFailedCallback = delegate (NodeModel node)
            {
                if (isClearing)
                {
                    return;
                }
                // A local failure sends the task on to the remote stage before freeing its local
                // slot.
                List<ImageLoadTask> tlistQueue = new List<ImageLoadTask>(RemoteImageLoadTaskQueue);
                if (!tlistQueue.Contains(loadTask))
                {
                    RemoteImageLoadTaskQueue.Add(loadTask);
                }
                LocalImageTaskPool.Remove(loadTask);
            };
            loadTask.RemoteLoadFailedCallback = delegate (NodeModel node, RemoteLoadFailedType failedType)
            {
                // Maps the remote failure kind to the caller's result: UrlIsNull reports Lost,
                // DownloadFailed reports Failed, and any other kind goes to the success callback
                // with a null bitmap.
                if (failedType == RemoteLoadFailedType.UrlIsNull)
                {
                    if (failedCallback != null)
                    {
                        failedCallback(node, FailedType.Lost);
                    }
                }
                else if (failedType == RemoteLoadFailedType.DownloadFailed)
                {
                    if (failedCallback != null)
                    {
                        failedCallback(node, FailedType.Failed);
                    }
                }
                else if (successCallback != null)
                {
                    successCallback(node, null);
                }
                // The caller's callback above runs even while clearing; only the pool removal is
                // skipped.
                if (!isClearing)
                {
                    RemoteImageTaskPool.Remove(loadTask);
                }
            };
            // Adding to the local queue is what starts the pipeline, through the local queue's Add
            // handler.
            List<ImageLoadTask> tlstQueue = new List<ImageLoadTask>(LocalImageLoadTaskQueue);
            if (!tlstQueue.Contains(loadTask))
            {
                LocalImageLoadTaskQueue.Add(loadTask);
            }
        }

        /// <summary>
        /// 根据节点加载图片，加载后回调
        /// </summary>
        /// <param name="nodeModel"></param>
        /// <param name="imageProgress"></param>
        /// <param name="successCallback"></param>
        /// <param name="failedCallback"></param>
        public void LoadImage4NodeModel(NodeModel nodeModel, ImageProgress imageProgress, ImageLoadSuccessResult successCallback, ImageLoadFaildResult failedCallback)
        {
            try
            {
                if (isClearing)
                {
                    return;
                }
                // Looks in copies of all four collections for a task whose node is the same
                // object. If one exists, no task is added and the callbacks passed in this call
                // are not attached; the earlier task's callbacks report the result.
                List<ImageLoadTask> tlistLocalQueue = new List<ImageLoadTask>(LocalImageLoadTaskQueue);
                List<ImageLoadTask> tlistRemoteQueue = new List<ImageLoadTask>(RemoteImageLoadTaskQueue);
                List<ImageLoadTask> tlistLocalPool = new List<ImageLoadTask>(LocalImageTaskPool);
                List<ImageLoadTask> tlistRemotePool = new List<ImageLoadTask>(RemoteImageTaskPool);
                ImageLoadTask loadTask = tlistLocalQueue.FirstOrDefault((ImageLoadTask p) => p != null && p.NodeModel == nodeModel);
                loadTask = loadTask ?? tlistRemoteQueue.FirstOrDefault((ImageLoadTask p) => p != null && p.NodeModel == nodeModel);
                loadTask = loadTask ?? tlistLocalPool.FirstOrDefault((ImageLoadTask p) => p != null && p.NodeModel == nodeModel);
                loadTask = loadTask ?? tlistRemotePool.FirstOrDefault((ImageLoadTask p) => p != null && p.NodeModel == nodeModel);
                if (loadTask == null)
                {
                    AddNewImageLoadTask(nodeModel, imageProgress, successCallback, failedCallback);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("添加图片资源加载任务时出错！", ex);
                // An exception while adding the task is reported to the caller as a failed load.
                if (failedCallback != null)
                {
                    failedCallback(nodeModel, FailedType.Failed);
                }
            }
        }

        /// <summary>
        /// 取消图片下载任务
        /// </summary>
        /// <param name="nodeModel"></param>
        /// <returns></returns>
        public bool CancelTask(NodeModel nodeModel)
        {
            try
            {
                List<ImageLoadTask> tlistRemoteQueue = new List<ImageLoadTask>(RemoteImageLoadTaskQueue);
                List<ImageLoadTask> tlistRemotePool = new List<ImageLoadTask>(RemoteImageTaskPool);
                // Matches by node Identifier rather than by reference, and searches only the
                // remote queue and pool; a task still in the local stage is not cancelled here.
                ImageLoadTask loadTask = tlistRemoteQueue.FirstOrDefault((ImageLoadTask p) => p.NodeModel.Identifier.Equals(nodeModel.Identifier));
                if (loadTask != null)
                {
                    loadTask.Cancel();
                    RemoteImageLoadTaskQueue.Remove(loadTask);
                    return true;
                }
                loadTask = tlistRemotePool.FirstOrDefault((ImageLoadTask p) => p.NodeModel.Identifier.Equals(nodeModel.Identifier));
                if (loadTask != null)
                {
                    loadTask.Cancel();
                    // Removing from the pool frees a slot and, with isClearing false, starts the
                    // next remote task.
                    RemoteImageTaskPool.Remove(loadTask);
                    return true;
                }
                // Also returns true when no matching task was found; false comes only from an
                // exception.
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("取消图片下载任务时出错！", ex);
                return false;
            }
        }

        /// <summary>
        /// 清理所有加载任务
        /// </summary>
        public void CancelAllTasks()
        {
            // Set first so that none of the Clear calls below, nor the callbacks of cancelled
            // tasks, start or move tasks.
            isClearing = true;
            try
            {
                // Queues are emptied before the pools so no waiting task can be picked up while
                // running ones are cancelled.
                RemoteImageLoadTaskQueue.Clear();
                LocalImageLoadTaskQueue.Clear();
                List<ImageLoadTask> loadTaskList1 = new List<ImageLoadTask>(RemoteImageTaskPool);
                foreach (ImageLoadTask loadTask in loadTaskList1)
                {
                    loadTask.Cancel();
                }
                RemoteImageTaskPool.Clear();
                List<ImageLoadTask> loadTaskList2 = new List<ImageLoadTask>(LocalImageTaskPool);
                foreach (ImageLoadTask loadTask in loadTaskList2)
                {
                    if (loadTask != null)
                    {
                        loadTask.Cancel();
                    }
                }
                LocalImageTaskPool.Clear();
                isClearing = false;
            }
            catch (Exception)
            {
                // The flag is reset on failure as well, so later LoadImage4NodeModel calls are not
                // turned away.
                isClearing = false;
            }
        }
    }
}
