/*
 * Keeps the image URLs of image nodes in cloud maps current by polling a server. After a login
 * notification that finds a token and an online user, a one-second timer adds elapsed time to two
 * counters. Once a counter reaches 20000 ms, the timer either requests URIs for the rendering map
 * on its own thread, or splits the other cloud maps into batches of at most 1000 images. Batches
 * run one at a time: the running one sits in FetchingTaskPool while the rest wait in
 * ImageURIFetchTaskQueue, both guarded by locker, and each finished task's removal from the pool
 * starts the next through the pool's change handler. Returned URLs that differ from a node's
 * stored URL are written to the node and saved to the global database, and changed nodes of the
 * rendering map are also published as an event.
 */
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace RensaTro.Data.Image
{
    /// <summary>
    /// 网盘图片节点的URI获取及更新工具类
    /// </summary>
    public class ImageURIFetcher
    {
        #region Member Fields

        /// <summary>
        /// 图片节点的URI是否能被获取
        /// </summary>
        private bool FetchImageURIsEnabled;
        /// <summary>
        /// 图片节点URI 获取工具
        /// </summary>
        private static ImageURIFetcher instance = null;

        #endregion

        /// <summary>
        /// 获取图片节点URI信息工具类实例
        /// </summary>
        /// <returns></returns>
        public static ImageURIFetcher GetInstance()
        {
            // Lazily creates the shared instance on first call; later calls return the same
            // object, so this instance's handler wiring happens once.
            if (instance == null)
            {
                instance = new ImageURIFetcher();
            }
            return instance;
        }

        #region URI Fetch Fields

        /// <summary>
        /// 自动获取URI信息定时器
        /// </summary>
        private System.Threading.Timer threadTimer = null;
        /// <summary>
        /// 等待执行的图片节点URI获取任务队列
        /// </summary>
        private readonly ObservableCollection<ImageURIFetchTask> ImageURIFetchTaskQueue = new ObservableCollection<ImageURIFetchTask>();
        /// <summary>
        /// 正在进行获取和刷新的地图任务
        /// </summary>
        private readonly ObservableCollection<ImageURIFetchTask> FetchingTaskPool = new ObservableCollection<ImageURIFetchTask>();
        /// <summary>
        /// 锁定获取任务队列
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// 自动获取URI信息的时间间隔
        /// </summary>
        private int autoSyncDelay = 1000;
        /// <summary>
        /// 请求当前渲染地图图片节点URI的请求次数计数器
        /// </summary>
        private int renderingCounter = 0;
        /// <summary>
        /// 请求非渲染地图图片节点URI的请求次数计数器
        /// </summary>
        private int nonRenderingCounter = 0;
        /// <summary>
        /// 一次请求图片节点的最大数量
        /// </summary>
        private readonly int MaxFetchImagesCount = 1000;
        /// <summary>
        /// 自动获取间隔时间
        /// </summary>
        private int autoFetchInterval = 20000;
        /// <summary>
        /// 是否自动获取
        /// </summary>
        private bool autoFetchEnabled = true;
        /// <summary>
        /// 是否正在清除任务
        /// </summary>
        private bool isClearing = false;
        /// <summary>
        /// 当前渲染地图的图片节点的URI是否正在被拉取
        /// </summary>
        private bool isFetchingRenderingImageURIs = false;
        /// <summary>
        /// 非渲染地图的图片节点的URI是否正在被拉取
        /// </summary>
        private bool isFetchingNonRenderingImageURIs = false;

        #endregion

        #region Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        public ImageURIFetcher()
        {
            // These two handlers drive the queue: a queue Add may start a task when nothing is
            // running, and a pool Remove (a task finishing) pulls in the next queued one.
            ImageURIFetchTaskQueue.CollectionChanged += ImageURIFetchTaskQueue_CollectionChanged;
            FetchingTaskPool.CollectionChanged += FetchingTaskPool_CollectionChanged;
        }

        /// <summary>
        /// 订阅登录状态的消息
        /// </summary>
        public void SubScribLoginState()
        {
            // GetUserInformation ignores the notification's bool and re-reads User.Instance, so
            // every login notification re-evaluates whether fetching is allowed.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
        }

        /// <summary>
        /// 根据登录状态获取用户信息
        /// </summary>
        /// <param name="state"></param>
        private void GetUserInformation(bool state)
        {
            // A missing token or offline user turns fetching off; the timer keeps ticking, but its
            // callback returns at once while FetchImageURIsEnabled is false.
            if (String.IsNullOrEmpty(User.Instance.token) || User.Instance.isOnline == false)
            {
                FetchImageURIsEnabled = false;
                // Drops queued batches and aborts running ones, so their results are no longer
                // applied.
                this.CancelAllTasks();
                return;
            }
            FetchImageURIsEnabled = true;
            // On later logins AutoFetchImageURI returns early, since it creates its timer only on
            // the first call.
            this.AutoFetchImageURI();
        }

        #endregion

        #region Task队列和线程池变化的监听
        /// <summary>
        /// 处理获取和刷新图片节点URI信息任务变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageURIFetchTaskQueue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clear raises Reset actions, and cancellation must not start new work, so both
            // handlers do nothing while CancelAllTasks runs.
            if (isClearing) {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Starts work only when no task is running; ConstructImageURIFetchTask adds to the
                // queue under the lock only while the pool is non-empty, so for those adds this
                // branch finds the pool busy.
                if (FetchingTaskPool.Count == 0)
                {
                    ImageURIFetchTask imageURIFetchTask = this.GetImageURIFetchTask();
                    if (imageURIFetchTask != null) {
                        imageURIFetchTask.FetchImageURIFromRemoteServer();
                    }
                }
            }
        }

        /// <summary>
        /// 处理获取和刷新图片节点URI信息任务变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FetchingTaskPool_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (isClearing)
            {
                return;
            }
            // A Remove here means a task's callback finished; this handler runs synchronously
            // inside Remove on the thread that already holds locker, and the nested lock in
            // GetImageURIFetchTask re-enters it.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                ImageURIFetchTask imageURIFetchTask = this.GetImageURIFetchTask();
                if (imageURIFetchTask != null)
                {
                    imageURIFetchTask.FetchImageURIFromRemoteServer();
                }
                else {
                    // No batch is left, so clearing the flag lets the timer resume counting toward
                    // the next non-rendering round, which it paused when
                    // FetchNonRenderingFileImageURIs set the flag.
                    isFetchingNonRenderingImageURIs = false;
                }
            }
        }

        /// <summary>
        /// 获取图片节点URI信息任务
        /// </summary>
        private ImageURIFetchTask GetImageURIFetchTask() {
            // Moves one task from the queue to the pool under locker and returns null when the
            // queue is empty. It takes the last queued task, so batches start newest first: with
            // queue [B, C], C starts before B once A finishes.
            lock (this.locker)
            {
                ImageURIFetchTask currentURIFetchTask = null;
                if (ImageURIFetchTaskQueue.Any())
                {
                    currentURIFetchTask = ImageURIFetchTaskQueue.LastOrDefault();
                }
                if (currentURIFetchTask != null)
                {
                    // The Contains checks stop a task from being pooled or removed twice; the pool
                    // Add raises an Add action the pool handler ignores, and the queue Remove
                    // raises a Remove action the queue handler ignores.
                    if (!FetchingTaskPool.Contains(currentURIFetchTask))
                    {
                        FetchingTaskPool.Add(currentURIFetchTask);
                    }
                    if (ImageURIFetchTaskQueue.Contains(currentURIFetchTask))
                    {
                        ImageURIFetchTaskQueue.Remove(currentURIFetchTask);
                    }
                }
                return currentURIFetchTask;
            }
        }

        /// <summary>
        /// 取消地图拉取任务
        /// </summary>
        private void CancelAllTasks()
        {
            // 标记为正在清除状态
            this.isClearing = true;
            // isClearing is reset on both the normal path and the exception path, so the handlers
            // do not stay muted after a failure.
            try
            {
                lock (this.locker)
                {
                    ImageURIFetchTaskQueue.Clear();
                    foreach (var item in FetchingTaskPool)
                    {
                        // Cancel nulls each task's callback, so a request that still completes
                        // neither removes itself from the already-cleared pool nor updates nodes.
                        item.Cancel();
                    }
                    FetchingTaskPool.Clear();
                    // Only the non-rendering flag is reset; the rendering fetch runs synchronously
                    // on the timer thread and clears its own flag.
                    this.isFetchingNonRenderingImageURIs = false;
                }
                this.isClearing = false;
            }
            catch (Exception exception)
            {
                this.isClearing = false;
                Logger.LogException("请求图片节点URI信息时出错！", exception);
            }
        }

        #endregion

        #region URI Fetch Methods

        /// <summary>
        /// 主动拉取当前渲染地图的图片URI信息
        /// </summary>
        public void ForceToFetchImageURI()
        {
            // Sets the counter to the threshold. On the next tick, if no rendering fetch is
            // running, it becomes 21000 ≥ 20000 and the rendering map is fetched within about a
            // second instead of after the full interval.
            renderingCounter = this.autoFetchInterval;
        }

        /// <summary>
        /// 自动获取副本地图图片节点URI信息
        /// </summary>
        public void AutoFetchImageURI()
        {
            // autoFetchEnabled is a one-shot guard: the first call clears it and creates the
            // timer, and every later call returns here.
            if (!autoFetchEnabled)
            {
                return;
            }
            autoFetchEnabled = false;
            // The timer first fires after 1000 ms and then every 1000 ms on a thread-pool thread.
            threadTimer = new Timer((state) =>
            {
                try
                {
                    if (!FetchImageURIsEnabled) {
                        return;
                    }
                    // Counters advance only while their fetch is idle, so each interval is counted
                    // from the end of the previous fetch. With no fetch running, 20 ticks take
                    // renderingCounter from 0 to 20000 and trigger a fetch.
                    if (!isFetchingRenderingImageURIs)
                    {
                        renderingCounter += autoSyncDelay;
                    }
                    if (!isFetchingNonRenderingImageURIs)
                    {
                        nonRenderingCounter += autoSyncDelay;
                    }
                    // Each decision needs both the threshold and an idle flag, so a tick that sees
                    // the busy flag set does not start another fetch of that kind.
                    bool resultForRendering = renderingCounter >= autoFetchInterval && !isFetchingRenderingImageURIs;
                    bool resultForNonRendering = nonRenderingCounter >= autoFetchInterval && !isFetchingNonRenderingImageURIs;
                    if (resultForRendering)
                    {
                        // Reset before fetching, so the next count starts from zero.
                        renderingCounter = 0;
                        // Runs synchronously on this timer thread; ticks that fire meanwhile see
                        // isFetchingRenderingImageURIs set and skip counting.
                        this.FecthRenderingFileImageURIs();
                    }
                    if (resultForNonRendering)
                    {
                        nonRenderingCounter = 0;
                        // Only builds and queues batch tasks; their requests run on their own
                        // background tasks.
                        this.FetchNonRenderingFileImageURIs();
                        this.GetNonRenderingImageURIFetchModels();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }, null, autoSyncDelay, autoSyncDelay);
        }

        /// <summary>
        /// 拉取当前渲染地图图片节点的URI信息
        /// </summary>
        private void FecthRenderingFileImageURIs()
        {
            // Set first so timer ticks skip the rendering path until one of the exits below clears
            // it again.
            this.isFetchingRenderingImageURIs = true;
            try
            {
                MapModel renderingMap = FileTreeNodeMgr.GetInstance().RenderingMap;
                if (renderingMap == null)
                {
                    this.isFetchingRenderingImageURIs = false;
                    return;
                }
                List<NodeModel> nodeModels = new List<NodeModel>(renderingMap.GetNodeModels());
                List<NodeModel> imageNodes = nodeModels.FindAll(p => p.NodeType == MMNodeType.Image);
                string currentAccount = ELLEDEX.Constant.UserAccount.Account;
                // Iterates over a copy so imageNodes can shrink during the loop; a node whose
                // ImageUrl contains the current account counts as resolved and is dropped.
                List<NodeModel> removedNodeModels = new List<NodeModel>(imageNodes);
                removedNodeModels.ForEach(nodeModel =>
                {
                    string imageUrl = nodeModel.ImageUrl;
                    if (!String.IsNullOrEmpty(imageUrl) && imageUrl.Contains(currentAccount))
                    {
                        imageNodes.Remove(nodeModel);
                    }
                });
                // With no unresolved image node, the request is skipped entirely.
                if (imageNodes.Count == 0)
                {
                    this.isFetchingRenderingImageURIs = false;
                    return;
                }
                HttpWebRequest httpWebRequest = null;
                // The request covers the whole rendering map, not just the unresolved nodes; the
                // filter above only decides whether it is sent.
                Dictionary<string, List<CloudImageURI>> urisDic = ServerSessionUtil.RequestImageURIs(new List<MapModel>() { renderingMap }, ref httpWebRequest, out DataRequestResult result);
                // Only the "200" state applies results; other states leave node URLs unchanged
                // until the next interval.
                if (result.State == "200")
                {
                    this.UpdateNodesImageURIInfo(urisDic);
                }
                this.isFetchingRenderingImageURIs = false;
            }
            catch (Exception exception)
            {
                this.isFetchingRenderingImageURIs = false;
                Logger.LogException("请求图片节点URI信息时出错！", exception);
            }
        }

        /// <summary>
        /// 拉取非渲染地图图片节点的URI信息
        /// </summary>
        private void FetchNonRenderingFileImageURIs()
        {
            // Stays true after batches are queued. It is cleared when the pool drains with an
            // empty queue, on cancellation, or on an exception here, so the non-rendering counter
            // pauses until the batches finish.
            this.isFetchingNonRenderingImageURIs = true;
            try
            {
                List<ImageURIFetchModel> imageURIFetchModels = this.GetNonRenderingImageURIFetchModels();
                // GetNonRenderingImageURIFetchModels returns only counts above zero, so this
                // removes nothing for models it built.
                imageURIFetchModels.RemoveAll(p => p.ImageCount == 0);
                if (imageURIFetchModels.Count == 0)
                {
                    this.isFetchingNonRenderingImageURIs = false;
                    return;
                }
                List<ImageURIFetchModel> remainedURIFetchModels = new List<ImageURIFetchModel>(imageURIFetchModels);
                List<MapModel> fetchMaps = new List<MapModel>();
                int fetchURICount = 0;
                // Packs maps greedily in list order into batches whose image counts total at most
                // 1000. For counts 600, 300, 500: A and B make 900, and C would make 1400, so [A,
                // B] becomes a task and C starts a new batch.
                imageURIFetchModels.ForEach(imageURIFetchModel =>
                {
                    if (fetchURICount + imageURIFetchModel.ImageCount <= MaxFetchImagesCount)
                    {
                        fetchURICount += imageURIFetchModel.ImageCount;
                        fetchMaps.Add(imageURIFetchModel.MapModel);
                    }
                    else
                    {
                        // ConstructImageURIFetchTask copies the list, so clearing fetchMaps
                        // afterwards leaves the task just created intact.
                        this.ConstructImageURIFetchTask(fetchMaps);
                        fetchURICount = 0;
                        fetchMaps.Clear();
                        fetchURICount += imageURIFetchModel.ImageCount;
                        fetchMaps.Add(imageURIFetchModel.MapModel);
                    }
                    // remainedURIFetchModels empties on the last model, which is when the final
                    // partial batch is turned into a task.
                    remainedURIFetchModels.Remove(imageURIFetchModel);
                    if (remainedURIFetchModels.Count == 0)
                    {
                        this.ConstructImageURIFetchTask(fetchMaps);
                    }
                });
            }
            catch (Exception exception)
            {
                this.isFetchingNonRenderingImageURIs = false;
                Logger.LogException("请求图片节点URI信息时出错！", exception);
            }
        }

        /// <summary>
        /// 构造获取图片节点URI信息任务
        /// </summary>
        /// <param name="fetchMaps"></param>
        private void ConstructImageURIFetchTask(List<MapModel> fetchMaps)
        {
            ImageURIFetchTask imageURIFetchTask = new ImageURIFetchTask();
            // Copied because the caller clears and reuses its list for the next batch.
            imageURIFetchTask.MapModels = new List<MapModel>(fetchMaps);
            // Runs on the task's worker thread after the request ends, with an empty dictionary on
            // failure. Removing the task fires the pool handler, which starts the next queued
            // batch, and only then are these results applied.
            imageURIFetchTask.ImageURIFetchCallback = (success, imageURIInfo) =>
            {
                lock (this.locker)
                {
                    this.FetchingTaskPool.Remove(imageURIFetchTask);
                }
                // Called outside the lock; the empty dictionary from a failed request returns
                // early there.
                this.UpdateNodesImageURIInfo(imageURIInfo);
            };
            // The task is added to the pool before its request starts; only Remove actions in the
            // pool's change handler start the next queued task, so this Add starts nothing else.
            lock (this.locker)
            {
                // With an empty pool the batch starts at once; otherwise it waits in the queue
                // until a running task's callback removes that task from the pool.
                if (FetchingTaskPool.Count == 0)
                {
                    FetchingTaskPool.Add(imageURIFetchTask);
                    imageURIFetchTask.FetchImageURIFromRemoteServer();
                }
                else
                {
                    ImageURIFetchTaskQueue.Add(imageURIFetchTask);
                }
            }
        }

        /// <summary>
        /// 更新图片节点的URI信息
        /// </summary>
        /// <param name="imageURIInfo">图片节点URI信息</param>
        private void UpdateNodesImageURIInfo(Dictionary<string, List<CloudImageURI>> imageURIInfo)
        {
            // Failed requests pass an empty dictionary, which ends here.
            if (imageURIInfo.Keys.Count == 0)
            {
                return;
            }
            List<MapModel> mapModels = FileTreeNodeMgr.GetInstance().GetAllMapModels();
            List<MapModel> changeMapModels = new List<MapModel>(mapModels);
            List<NodeModel> updatedNodeModels = new List<NodeModel>();
            List<NodeModel> renderingNodeModels = new List<NodeModel>();
            // Each key is a map identifier; keys with no matching local map are skipped, as are
            // URIs whose identifier matches no node in that map.
            new List<string>(imageURIInfo.Keys).ForEach(mapId =>
            {
                MapModel mapModel = changeMapModels.FirstOrDefault(p => p.Identifier.Equals(mapId));
                if (mapModel != null)
                {
                    List<NodeModel> updatedNodes = new List<NodeModel>();
                    List<CloudImageURI> uriList = imageURIInfo[mapModel.Identifier];
                    List<NodeModel> nodeModels = new List<NodeModel>(mapModel.GetNodeModels());
                    uriList.ForEach(cloudImageURI =>
                    {
                        NodeModel nodeModel = nodeModels.FirstOrDefault(p => p.Identifier.Equals(cloudImageURI.identifier));
                        if (nodeModel != null)
                        {
                            string imageURI = nodeModel.ImageUrl;
                            // A node changes only when its URL is empty or differs, so a response
                            // that repeats the stored URL saves nothing, while a different URL
                            // replaces it and records the node.
                            if (String.IsNullOrEmpty(imageURI) || !imageURI.Equals(cloudImageURI.imageUrl))
                            {
                                nodeModel.ImageUrl = cloudImageURI.imageUrl;
                                updatedNodes.Add(nodeModel);
                            }
                        }
                    });
                    updatedNodeModels.AddRange(updatedNodes);
                    // Re-read for each map, so nodes are published only if their map is the
                    // rendering map at the time of this update.
                    MapModel rederingMapModel = FileTreeNodeMgr.GetInstance().RenderingMap;
                    if (rederingMapModel != null && mapModel.Identifier.Equals(rederingMapModel.Identifier))
                    {
                        renderingNodeModels.AddRange(updatedNodes);
                    }
                }
            });
            if (updatedNodeModels.Count > 0)
            {
                // Changed nodes from every map are saved to the global database on a background
                // task that is not awaited.
                Task.Run(() =>
                {
                    new NodeRepository(DatabaseType.GLOBAL_DATABASE).SaveToDatabase(updatedNodeModels, null);
                });
            }
            if (renderingNodeModels.Count > 0)
            {
                // Only nodes of the rendering map are published; changes in other maps are only
                // saved.
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<NodeImageURIUpdated>().Publish(renderingNodeModels);
            }
        }

        /// <summary>
        /// 获取非渲染地图的图片节点信息
        /// </summary>
        private List<ImageURIFetchModel> GetNonRenderingImageURIFetchModels()
        {
            List<MapModel> mapModels = FileTreeNodeMgr.GetInstance().GetAllMapModels();
            MapModel renderingMap = FileTreeNodeMgr.GetInstance().RenderingMap;
            // Only cloud maps with a non-null RootNodeModel qualify, and the rendering map is
            // removed because FecthRenderingFileImageURIs handles it on its own counter.
            List<MapModel> nonRenderingMaps = mapModels.FindAll(p => p.FileType == MMMapType.CloudMap && p.RootNodeModel != null);
            nonRenderingMaps.Remove(renderingMap);
            List<ImageURIFetchModel> URIFetchModels = new List<ImageURIFetchModel>();
            string currentAccount = ELLEDEX.Constant.UserAccount.Account;
            nonRenderingMaps.ForEach(mapModel =>
            {
                List<NodeModel> nodeModels = new List<NodeModel>(mapModel.GetNodeModels());
                List<NodeModel> imageNodes = nodeModels.FindAll(p => p.NodeType == MMNodeType.Image);
                List<NodeModel> removedNodeModels = new List<NodeModel>(imageNodes);
                // Uses the same resolved test as the rendering path: a URL containing the current
                // account counts as resolved.
                removedNodeModels.ForEach(nodeModel =>
                {
                    string imageUrl = nodeModel.ImageUrl;
                    if (!String.IsNullOrEmpty(imageUrl) && imageUrl.Contains(currentAccount))
                    {
                        imageNodes.Remove(nodeModel);
                    }
                });
                if (imageNodes.Count > 0)
                {
                    // The model keeps all of the map's nodes but counts only unresolved images;
                    // batching sums that count against the 1000 limit.
                    ImageURIFetchModel imageURIFetchModel = new ImageURIFetchModel(mapModel, nodeModels, imageNodes.Count);
                    URIFetchModels.Add(imageURIFetchModel);
                }
            });
            return URIFetchModels;
        }

        #endregion
    }

    #region URI Fetch Mode and Task

    /// <summary>
    /// 地图图片节点拉取模型
    /// </summary>
    class ImageURIFetchModel
    {
        /// <summary>
        /// Per-map input to batching: the map, a list of its nodes, and its unresolved image count.
        /// </summary>
        internal MapModel MapModel;
        internal List<NodeModel> NodeModels;
        internal int ImageCount;
        public ImageURIFetchModel(MapModel mapModel, List<NodeModel> nodeModels, int imageCount)
        {
            MapModel = mapModel;
            NodeModels = nodeModels;
            ImageCount = imageCount;
        }
    }

    /// <summary>
    /// 图片节点URI信息获取任务模型
    /// </summary>
    class ImageURIFetchTask
    {
        /// <summary>
        /// 地图
        /// </summary>
        internal List<MapModel> MapModels { get; set; }
        /// <summary>
        /// Invoked when the request ends, with a success flag and the URI dictionary (empty on
        /// failure); ConstructImageURIFetchTask sets it and Cancel clears it.
        /// </summary>
        internal ImageURIFetchCallback ImageURIFetchCallback { get; set; }
        /// <summary>
        /// 远程抓取类
        /// </summary>
        private HttpWebRequest httpWebRequest;
        /// <summary>
        /// 取消拉取任务Token
        /// </summary>
        private CancellationTokenSource cancelTokenSource;

        internal ImageURIFetchTask()
        {
        }

        /// <summary>
        /// 取消拉取任务
        /// </summary>
        internal void Cancel()
        {
            // Cancelling the token only stops the Task.Run body if it has not started yet;
            // aborting the request covers one already in flight, and nulling the callback keeps a
            // later completion from reaching the fetcher.
            if (cancelTokenSource != null)
            {
                cancelTokenSource.Cancel();
            }
            if (httpWebRequest != null)
            {
                httpWebRequest.Abort();
            }
            this.ImageURIFetchCallback = null;
        }

        /// <summary>
        /// 从远端服务器拉取图片URI信息
        /// </summary>
        internal void FetchImageURIFromRemoteServer()
        {
            // A fresh token source for each run, so Cancel targets the latest run.
            this.cancelTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = cancelTokenSource.Token;
            // The request runs on a background task; httpWebRequest is passed by ref, so a request
            // object that RequestImageURIs assigns to it is visible to Cancel.
            Task.Run(() =>
            {
                try
                {
                    // 拉取图片URI
                    Dictionary<string, List<CloudImageURI>> urisDic = ServerSessionUtil.RequestImageURIs(MapModels, ref httpWebRequest, out DataRequestResult result);
                    if (result.State == "200")
                    {
                        this.ImageURIFetchCallback?.Invoke(true, urisDic);
                    }
                    else
                    {
                        // Non-"200" states still invoke the callback, so the task leaves the pool
                        // and the next batch can start; the empty dictionary makes the update do
                        // nothing.
                        this.ImageURIFetchCallback?.Invoke(false, new Dictionary<string, List<CloudImageURI>>());
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions take the same failure path, so a failed batch does not hold up
                    // the queue.
                    this.ImageURIFetchCallback?.Invoke(false, new Dictionary<string, List<CloudImageURI>>());
                    Logger.LogException("请求图片节点URI信息时出错！", exception);
                }
            }, cancelToken);
        }
    }

    #endregion
}
