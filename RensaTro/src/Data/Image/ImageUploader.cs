/*
 * Keeps a process-wide queue of node images waiting to go to the server, runs them in small
 * batches through ImageUploadTask, and writes the results back to node records. UploadImages2Cloud
 * fills the queue and starts a task; when a task ends, its callback requeues or retires failed
 * images and saves successful URLs to the nodes, then removes the task from UploadingTaskPool,
 * whose Remove event calls StartNewUploadingTask to take the next batch. ImageUploadModels,
 * UploadingTaskPool and FailedImageUploadModels together hold every pending image, and
 * SaveAllImageUploadTask2Local persists them to one record file per account after each change.
 * Login notifications either cancel everything or resume from the saved record file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using Microsoft.Practices.Prism.Events;

namespace RensaTro.Data.Image
{
    public class ImageUploader
    {
        /// <summary>
        /// Root folder string that record file names are appended to.
        /// </summary>
        private static readonly string _basePath = Utils.GetRootFolder();
        private static ImageUploader instance = null;
        /// <summary>
        /// Set by ContinueUploadImagesRecorded so the saved record is resumed once; only
        /// CancelAllTasks clears it.
        /// </summary>
        private bool UploadContinueStarted;
        /// <summary>
        /// Images queued but not yet in a task; new entries go to the front, retried ones to the
        /// back.
        /// </summary>
        private readonly List<ImageUploadModel> ImageUploadModels = new List<ImageUploadModel>();
        /// <summary>
        /// Images whose FailedTimes reached ImageUploadRetryTimes; they are no longer retried but
        /// are still counted and saved.
        /// </summary>
        private readonly List<ImageUploadModel> FailedImageUploadModels = new List<ImageUploadModel>();
        /// <summary>
        /// Tasks currently running; removing one starts the next batch through the
        /// CollectionChanged handler.
        /// </summary>
        private readonly ObservableCollection<ImageUploadTask> UploadingTaskPool = new ObservableCollection<ImageUploadTask>();
        /// <summary>
        /// Size limit in megabytes read from app settings, used by ResizeNodeImageIfNeed.
        /// </summary>
        private readonly long ImageMaxSize = Convert.ToInt32(ConfigurationManager.AppSettings["ImageMaxSize"]);
        /// <summary>
        /// Failures allowed before an image moves to FailedImageUploadModels.
        /// </summary>
        private readonly long ImageUploadRetryTimes = Convert.ToInt32(ConfigurationManager.AppSettings["ImageUploadRetryTimes"]);
        /// <summary>
        /// With these values at most one task of up to three images runs at a time.
        /// </summary>
        private readonly int MaxUploadTaskCount = 1;
        private readonly int ImageCountPerTask = 3;
        /// <summary>
        /// Guards the lists above; Monitor locks are reentrant, so GetImageUploadTask can take it
        /// again while StartNewUploadingTask holds it.
        /// </summary>
        private readonly object locker = new object();

        private ImageUploader()
        {
            UploadingTaskPool.CollectionChanged += UploadingTaskPool_CollectionChanged;
            // Every login notification re-checks the session through GetUserInformation.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
        }

        public static ImageUploader GetInstance()
        {
            if (instance == null)
            {
                instance = new ImageUploader();
            }

            return instance;
        }

        /// <summary>
        /// Invoked when nothing is left running, either after cancelling or after the last task
        /// ends.
        /// </summary>
        public UploadFinished UploadFinishedCallback { set; get; }

        private void GetUserInformation(bool state)
        {
            // The bool from the event is not used; the choice rests on the current user's token
            // and online flag.
            if (string.IsNullOrEmpty(ELLEDEX.Constant.User.Instance.token) || !ELLEDEX.Constant.User.Instance.isOnline)
            {
                CancelAllTasks();
            }
            else
            {
                ContinueUploadImagesRecorded();
            }
        }

        /// <summary>
        /// Stops tracking all pending images after saving them, so they can be resumed from the
        /// record file at a later login. Tasks already started are not stopped.
        /// </summary>
        public void CancelAllTasks()
        {
            try
            {
                List<ImageUploadModel> allFailedImages = new List<ImageUploadModel>();

                // This combined list only decides whether the error status is published below.
                allFailedImages.AddRange(ImageUploadModels);

                foreach (var item in UploadingTaskPool)
                {
                    allFailedImages.AddRange(item.UploadImages);
                }

                allFailedImages.AddRange(FailedImageUploadModels);

                // Saving must come before the clears, or the record file would be overwritten with
                // an empty list.
                SaveAllImageUploadTask2Local();

                ImageUploadModels.Clear();
                FailedImageUploadModels.Clear();
                // Clear raises a Reset event, not Remove, so it does not start a new task.
                UploadingTaskPool.Clear();

                if (allFailedImages.Count > 0)
                {
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ImageUploadErrorStatusEvent>()
                        .Publish(true);
                }

                if (UploadFinishedCallback != null)
                {
                    UploadFinishedCallback();
                }

                // Lets the next login resume the saved record again.
                UploadContinueStarted = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("取消图片上传任务时出错！", ex);
            }
        }

        /// <summary>
        /// Takes up to ImageCountPerTask queued images of one kind and removes them from the queue;
        /// local files are preferred, so cloud copies are batched only when no queued entry has a
        /// local path. Returns null when the queue is empty.
        /// </summary>
        private ImageUploadTask GetImageUploadTask()
        {
            if (ImageUploadModels.Count == 0)
            {
                return null;
            }

            lock (locker)
            {
                ImageUploadTask imageUploadTask = new ImageUploadTask();
                int count = 0;
                var imageUploadModels = ImageUploadModels.FindAll(i => !string.IsNullOrEmpty(i.ImagePath));
                if (imageUploadModels.Count > 0)
                {
                    imageUploadTask.ImageUploadType = ImageUploadType.UploadFromLocal;
                    // The i--, i++ step leaves i at 0, and each pass removes the item it took, so
                    // the loop always reads the first remaining match. With five local images
                    // queued, it takes the first three and leaves two for the next task.
                    for (int i = 0; i < imageUploadModels.Count; i--,i++)
                    {
                        var temp = imageUploadModels[i];
                        imageUploadTask.UploadImages.Add(temp);
                        imageUploadModels.Remove(temp);
                        ImageUploadModels.Remove(temp);

                        if (++count >= ImageCountPerTask)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    List<ImageUploadModel> cloudImageUploadModels = ImageUploadModels.FindAll(i => !string.IsNullOrEmpty(i.SrcImageUrl));
                    if (cloudImageUploadModels.Count > 0)
                    {
                        imageUploadTask.ImageUploadType = ImageUploadType.CloneInCloud;
                        for (int i = 0; i < cloudImageUploadModels.Count; i--, i++)
                        {
                            var temp = cloudImageUploadModels[i];
                            imageUploadTask.UploadImages.Add(temp);
                            cloudImageUploadModels.Remove(temp);
                            ImageUploadModels.Remove(temp);

                            if (++count >= ImageCountPerTask)
                            {
                                break;
                            }
                        }
                    }
                }

                // Runs on the task's worker thread once the request ends.
                imageUploadTask.ImageUploadCallback = (successImages, failedImages) =>
                {
                    lock (locker)
                    {
                        if (failedImages != null && failedImages.Count > 0)
                        {
                            UpdateErrorInfo(failedImages);

                            // With ImageUploadRetryTimes of 3, an image failing for the third time
                            // has FailedTimes 3 and is retired; after one or two failures it goes
                            // back to the end of the queue.
                            var notRetryimages = failedImages.FindAll(p => p.FailedTimes < ImageUploadRetryTimes);
                            var outOfRetryImages = failedImages.FindAll(p => p.FailedTimes >= ImageUploadRetryTimes);

                            ImageUploadModels.AddRange(notRetryimages);
                            FailedImageUploadModels.AddRange(outOfRetryImages);
                        }

                        if (successImages != null && successImages.Count > 0)
                        {
                            // Successes are applied after the failures are sorted, still under the
                            // lock.
                            UpdateImageUploadInfo(successImages);
                        }
                    }

                    // This must be the last step. The removal triggers StartNewUploadingTask,
                    // which expects the retry lists and node updates to be complete already.
                    // It runs outside the lock, because the status events it publishes wait for
                    // the UI thread.
                    UploadingTaskPool.Remove(imageUploadTask);
                };

                return imageUploadTask;
            }
        }

        /// <summary>
        /// Counts what is still waiting, fills the pool up to MaxUploadTaskCount, publishes status
        /// and saves the record. Called from the pool's Remove event, so the finished task is
        /// already out of the pool.
        /// </summary>
        private void StartNewUploadingTask()
        {
            int waitingCount;
            lock (locker)
            {
                // Taken before new tasks are created and including images inside running tasks, so
                // moving a batch into a task does not change the count.
                waitingCount = ImageUploadModels.Count;
                foreach (var item in UploadingTaskPool)
                {
                    waitingCount += item.UploadImages.Count;
                }

                while (UploadingTaskPool.Count < MaxUploadTaskCount)
                {
                    ImageUploadTask imageUploadtask = GetImageUploadTask();
                    if (imageUploadtask == null)
                    {
                        break;
                    }

                    UploadingTaskPool.Add(imageUploadtask);
                    imageUploadtask.StartUpload();
                }
            }

            Dictionary<string, int> statusCounts = new Dictionary<string, int>();
            statusCounts.Add("waiting", waitingCount);
            statusCounts.Add("failed", FailedImageUploadModels.Count);

            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ImageUploadingStatusEvent>().Publish(statusCounts);
            // An empty pool after the loop means the queue had nothing left, so the run is
            // reported finished.
            if (UploadingTaskPool.Count == 0)
            {
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ImageUploadSuccessStatusEvent>().Publish(statusCounts);
                if (UploadFinishedCallback != null)
                {
                    UploadFinishedCallback();
                }
            }

            // Saved after every finished task so the record file follows the queue.
            SaveAllImageUploadTask2Local();
        }

        private void UploadingTaskPool_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only removals start work; Add and the Reset from Clear are ignored.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                StartNewUploadingTask();
            }
        }

        /// <summary>
        /// Writes server URLs into the matching node models and the database. Entries queued under
        /// an account other than the one now signed in are retired to FailedImageUploadModels and
        /// removed from the list passed in.
        /// </summary>
        private void UpdateImageUploadInfo(List<ImageUploadModel> imageUploadModels)
        {
            if (imageUploadModels == null)
            {
                return;
            }

            string currentUserAccount = ELLEDEX.Constant.UserAccount.Account;
            var failedImages = imageUploadModels.FindAll(p => !p.UserAccount.Equals(currentUserAccount));
            if (failedImages.Count > 0)
            {
                FailedImageUploadModels.AddRange(failedImages);
            }

            imageUploadModels.RemoveAll(p => !p.UserAccount.Equals(currentUserAccount));
            if (imageUploadModels.Count == 0)
            {
                return;
            }

            List<string> nodeIds = new List<string>();
            foreach (var item in imageUploadModels)
            {
                nodeIds.Add(item.Identifier);
            }

            // Nodes are searched only in maps reachable from the loaded root map; an image whose
            // node is not loaded updates nothing.
            MapModel rootMapModel = FileTreeNodeMgr.GetInstance()?.RootMap;
            List<NodeModel> allNodeModels = new List<NodeModel>();
            if (rootMapModel != null)
            {
                var mapModels = rootMapModel.GetAllMapModel();
                foreach (var item in mapModels)
                {
                    allNodeModels.AddRange(item.GetNodeModels());
                }
            }

            var nodeModels = allNodeModels.FindAll(p => nodeIds.Contains(p.Identifier));

            NodeRepository nodeRepository = new NodeRepository();
            List<NodeModel> updateNodeModels = new List<NodeModel>();

            foreach (var nodeModel in nodeModels)
            {
                var imageUploadModel = imageUploadModels.Find(p => p.Identifier.Equals(nodeModel.Identifier));
                if (imageUploadModel != null)
                {
                    // Setting NodeImageUploaded means UploadImages2Cloud will no longer queue the
                    // node's local file.
                    nodeModel.ImageUrl = imageUploadModel.ImagrUrl;
                    nodeModel.NodeImageUploaded = true;

                    updateNodeModels.Add(nodeModel);
                }
            }

            if (updateNodeModels.Any())
            {
                nodeRepository.SaveToDatabase(updateNodeModels);
            }
        }

        /// <summary>
        /// Called before the retry split, so the count includes the current failure.
        /// </summary>
        private void UpdateErrorInfo(List<ImageUploadModel> imageUploadModels)
        {
            foreach (var item in imageUploadModels)
            {
                item.FailedTimes++;
            }
        }

        /// <summary>
        /// Queues node images for sending and starts a task if the pool has room. Unless isForce is
        /// set, nodes are reloaded from NodeRepository by id, so upload flags come from the stored
        /// records rather than the passed objects.
        /// </summary>
        public void UploadImages2Cloud(List<NodeModel> nodeModels, bool isForce = false)
        {
            string currentUserAccount = ELLEDEX.Constant.UserAccount.Account;
            if (nodeModels == null || nodeModels.Count == 0)
            {
                return;
            }

            List<NodeModel> images2Upload = nodeModels;

            if (!isForce)
            {
                List<string> nodeIds = new List<string>();
                foreach (var item in nodeModels)
                {
                    nodeIds.Add(item.Identifier);
                }
                images2Upload = new NodeRepository().GetListByIdList(nodeIds);
            }

            lock (locker)
            {
                foreach (var nodeModel in images2Upload)
                {
                    int rotateAngle = nodeModel.ImgRotateAngle;

                    // A node not yet uploaded is queued as a local file when it has an image
                    // resource file.
                    if (!nodeModel.NodeImageUploaded)
                    {
                        var imageNodeResFile = ImageUtil.GetImageNodeResFile(nodeModel.Identifier);
                        FileInfo imageFile = null;
                        if (!string.IsNullOrEmpty(imageNodeResFile))
                        {
                            imageFile = new FileInfo(imageNodeResFile);
                        }
                        if (imageFile != null)
                        {
                            // Any queued entry for the same node is replaced, so a node appears
                            // once in the waiting queue, with its latest file and settings, at the
                            // front.
                            var image = ImageUploadModels.FirstOrDefault(p => p.Identifier.Equals(nodeModel.Identifier));
                            if (image != null)
                            {
                                ImageUploadModels.Remove(image);
                            }

                            var imageStorageSize = imageFile.Length;
                            // Integer division gives kilobytes, so a 150000-byte file is recorded
                            // as 146.
                            imageStorageSize /= 1024;

                            string imageSize = MMNodeBaseUtils.KeyValuePairToSize(nodeModel.ImageSize);

                            image = new ImageUploadModel(nodeModel.Identifier, imageNodeResFile, imageSize, (int)imageStorageSize, rotateAngle, currentUserAccount);
                            ImageUploadModels.Insert(0, image);
                        }
                    }
                    else
                    {
                        string srcUrl = nodeModel.ImageUrl;
                        // An uploaded image whose URL does not contain the current account name is
                        // queued for a cloud copy from that URL.
                        if (!string.IsNullOrEmpty(srcUrl) && !srcUrl.Contains(currentUserAccount))
                        {
                            var image = ImageUploadModels.FirstOrDefault(p => p.Identifier.Equals(nodeModel.Identifier));
                            if (image != null)
                            {
                                ImageUploadModels.Remove(image);
                            }

                            image = new ImageUploadModel(nodeModel.Identifier, srcUrl, rotateAngle, currentUserAccount);
                            ImageUploadModels.Insert(0, image);
                        }
                    }
                }
            }

            // With nothing queued, only the record file is refreshed.
            if (ImageUploadModels.Count == 0)
            {
                SaveAllImageUploadTask2Local();
                return;
            }

            Dictionary<string, int> statusCounts = new Dictionary<string, int>();
            statusCounts.Add("waiting", ImageUploadModels.Count);
            // The failed count is sent as 0 here without reading FailedImageUploadModels.
            statusCounts.Add("failed", 0);

            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ImageUploadingStatusEvent>().Publish(statusCounts);

            lock (locker)
            {
                // Starts at most one task here; later batches start as each task is removed from
                // the pool.
                if (UploadingTaskPool.Count < MaxUploadTaskCount)
                {
                    ImageUploadTask imageUploadtask = GetImageUploadTask();
                    if (imageUploadtask != null)
                    {
                        UploadingTaskPool.Add(imageUploadtask);
                        imageUploadtask.StartUpload();
                    }
                }
            }

            SaveAllImageUploadTask2Local();
        }

        /// <summary>
        /// Picks the record file for an account, defaulting to the signed-in one. For "guest" or an
        /// empty account it is imageUploadRecord.txt directly after the root folder; for an account
        /// such as "abc" it is the root folder followed by "abc\\imageUploadRecord.txt".
        /// </summary>
        private string GetImageUploadRecordPath(string userAccount = null)
        {
            string path = string.Empty;
            string fileName = "imageUploadRecord.txt";
            if (string.IsNullOrEmpty(userAccount))
            {
                userAccount = ELLEDEX.Constant.UserAccount.Account;
            }

            userAccount = userAccount?.Trim();
            if (!string.IsNullOrEmpty(userAccount))
            {
                if (userAccount == "guest")
                {
                    path = _basePath + fileName;
                }
                else
                {
                    path = _basePath + userAccount + "\\" + fileName;
                }
            }
            else
            {
                path = _basePath + fileName;
            }

            return path;
        }

        /// <summary>
        /// Writes queued, running and retired images as JSON, one file per account, overwriting
        /// earlier content.
        /// </summary>
        public void SaveAllImageUploadTask2Local()
        {
            try
            {
                string currentUserAccount = ELLEDEX.Constant.UserAccount.Account;

                List<ImageUploadModel> imageUploadModels = new List<ImageUploadModel>();
                imageUploadModels.AddRange(ImageUploadModels);

                foreach (var item in UploadingTaskPool)
                {
                    imageUploadModels.AddRange(item.UploadImages);
                }

                imageUploadModels.AddRange(FailedImageUploadModels);

                // With nothing pending, an empty JSON array is written to the current account's
                // file, so an old record is not resumed.
                if (imageUploadModels.Count == 0)
                {
                    var jsonStr = JsonConvert.SerializeObject(imageUploadModels);
                    File.WriteAllText(GetImageUploadRecordPath(currentUserAccount), jsonStr);
                }
                else
                {
                    // Entries from other accounts are written to those accounts' own files.
                    var models = imageUploadModels.GroupBy(p => p.UserAccount);
                    foreach (var item in models)
                    {
                        string userAccount = item.Key;
                        List<ImageUploadModel> iums = new List<ImageUploadModel>();
                        iums.AddRange(item);

                        if (iums.Count > 0)
                        {
                            var jsonStr = JsonConvert.SerializeObject(iums);
                            File.WriteAllText(GetImageUploadRecordPath(userAccount), jsonStr);
                        }
                    }
                }

                lock (locker)
                {
                    // After saving, entries from other accounts are dropped from memory; those
                    // inside running tasks stay until the task ends.
                    ImageUploadModels.RemoveAll(p => !p.UserAccount.Equals(currentUserAccount));
                    FailedImageUploadModels.RemoveAll(p => !p.UserAccount.Equals(currentUserAccount));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("保存待保存节点图片信息至本地时出错！", ex);
            }
        }

        /// <summary>
        /// Resumes the saved record once per session on a pool thread; the account is read before
        /// the task starts, so a later switch does not change which file is read.
        /// </summary>
        public void ContinueUploadImagesRecorded()
        {
            if (UploadContinueStarted)
            {
                return;
            }

            UploadContinueStarted = true;
            var currentUserAccount = ELLEDEX.Constant.UserAccount.Account;
            System.Threading.Tasks.Task.Run(() =>
            {
                string path = GetImageUploadRecordPath(currentUserAccount);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                try
                {
                    string jsonStr = string.Empty;
                    if (!File.Exists(path))
                    {
                        return;
                    }

                    using (StreamReader sr = new StreamReader(path))
                    {
                        jsonStr = sr.ReadToEnd();
                    }

                    if (!string.IsNullOrEmpty(jsonStr))
                    {
                        List<ImageUploadModel> imageUploadModels = JsonConvert.DeserializeObject<List<ImageUploadModel>>(jsonStr);
                        if (imageUploadModels != null && imageUploadModels.Count > 0)
                        {
                            List<string> nodeIds = new List<string>();
                            foreach (var item in imageUploadModels)
                            {
                                // The saved entries are only used for their node ids;
                                // UploadImages2Cloud rebuilds the queue from the current node
                                // records.
                                item.UserAccount = currentUserAccount;
                                nodeIds.Add(item.Identifier);
                            }

                            var nodeModels = new NodeRepository().GetListByIdList(nodeIds);
                            UploadImages2Cloud(nodeModels);
                        }
                    }
                }
                catch (IOException ex)
                {
                    Logger.LogException("读取本地待保存节点图片信息时出错！", ex);
                }
            });
        }

        /// <summary>
        /// Re-encodes an image file in place when it is larger than ImageMaxSize megabytes.
        /// </summary>
        private void ResizeNodeImageIfNeed(FileInfo fileInfo, string imagePath)
        {
            //文件大于图片大小限制，进行压缩
            long maxFileLimit = (long)1024 * 1024 * ImageMaxSize;
            // With ImageMaxSize 2 the limit is 2097152 bytes; a 4194304-byte file gets quality
            // 2097152 * 100 / 4194304 = 50.
            if (fileInfo.Length > maxFileLimit)
            {
                //计算出压缩比
                long qualityLevel = maxFileLimit * 100 / fileInfo.Length;
                byte[] byteArr;
                using (Bitmap bitmap = new Bitmap(imagePath))
                {
                    byteArr = this.CompressImage(bitmap, qualityLevel);
                }
                try
                {
                    // The compressed bytes replace the original file; write errors are logged
                    // only.
                    File.WriteAllBytes(imagePath, byteArr);
                }
                catch (Exception ex)
                {
                    Logger.LogException("上传图片前压缩图片后覆盖本地图片时出错！", ex);
                }
            }
        }

        /// <summary>
        /// Encodes a new bitmap built from the given one as JPEG at the given quality level and
        /// returns the stream's bytes, or null on any error.
        /// </summary>
        private byte[] CompressImage(Bitmap bitmap, long quality)
        {
            try
            {
                using (Bitmap bmp = new Bitmap(bitmap))
                {
                    using (var stream = new MemoryStream())
                    {
                        var parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                        ImageCodecInfo ici = ImageCodecInfo.GetImageEncoders().FirstOrDefault(o => o.FormatID == ImageFormat.Jpeg.Guid);

                        EncoderParameters parameters = new EncoderParameters(1);
                        parameters.Param[0] = parameter;
                        bmp.Save(stream, ici, parameters);
                        return stream.GetBuffer();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("压缩Bitmap时出错！", ex);
                return null;
            }
        }

        /// <summary>
        /// Signature of UploadFinishedCallback, which takes no arguments.
        /// </summary>
        public delegate void UploadFinished();
    }
}
