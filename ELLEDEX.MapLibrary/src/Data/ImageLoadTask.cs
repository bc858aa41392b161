/*
 * Loads the bitmap for one image node on a background task, either from the local disk or from the
 * server, and reports the outcome through the callback properties instead of return values. The
 * caller sets NodeModel and the callbacks, then calls LoadFromLocalDisk or LoadFromRemoteServer.
 * The remote path first asks the server for current image URLs and node metadata. It then
 * downloads the bytes, writes them to the node's local path and records the image in the cache
 * manager. The HTTP request and the cancellation source live in fields so Cancel can stop pending
 * work and detach every callback.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using ELLEDEX.Infrastructure;
using Log = ELLEDEX.Infrastructure.Log;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.MapLibrary.Data
{
    public class ImageLoadTask
    {
        
        #region Properties
        /// <summary>
        /// Passed by reference into ServerHelp calls so it can refer to the request in flight,
        /// which Cancel aborts.
        /// </summary>
        private HttpWebRequest httpWebRequest;
        /// <summary>
        /// Replaced on each load call, so Cancel only reaches the source of the most recent load.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        public NodeModel NodeModel { get; set; }
        public ImageProgress ImageProgress { get; set; }
        public ImageLoadSucceedCallback SucceedCallback { get; set; }
        public LocalLoadFailedCallback LocalLoadFailedCallback { get; set; }
        public RemoteLoadFailedCallback RemoteLoadFailedCallback { get; set; }
        #endregion
        public ImageLoadTask()
        {

        }
        /// <summary>
        /// Besides cancelling and aborting, it clears every callback; a background step that
        /// finishes afterwards then reports nothing, since each invocation uses the
        /// null-conditional operator.
        /// </summary>
        public void Cancel()
        {
            cancelTokenSource?.Cancel();
            httpWebRequest?.Abort();
            SucceedCallback = null;
            LocalLoadFailedCallback = null;
            RemoteLoadFailedCallback = null;
            ImageProgress = null;
        }
        public void LoadFromLocalDisk()
        {
            cancelTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = cancelTokenSource.Token;
            Task.Run(() =>
            {
                try
                {
                    bool loadFromSrcImgResPath = false;
                    // The node's own file comes first; the source image's resource file is tried
                    // only when that file is missing and a SourceImageID exists.
                    string localImagePath = ImageUtil.CreateImageResPath(NodeModel.Identifier);
                    if (!File.Exists(localImagePath) && !string.IsNullOrEmpty(NodeModel.SourceImageID))
                    {
                        localImagePath = ImageUtil.GetImageNodeResFile(NodeModel.SourceImageID);
                        loadFromSrcImgResPath = true;
                    }
                    BitmapImage bitmapImage = null;
                    if (!string.IsNullOrEmpty(localImagePath))
                        bitmapImage = LoadImageFromLocal(localImagePath);
                    if (bitmapImage != null)
                    {
                        this.SucceedCallback?.Invoke(this.NodeModel, bitmapImage, LoadType.Local);

                        // An image found under the source image's path is also written through
                        // SaveImage as a PNG named after this node's identifier, after success has
                        // been reported.
                        if (loadFromSrcImgResPath)
                        {
                            SaveImage(bitmapImage);
                        }
                    }
                    else
                    {
                        LocalLoadFailedCallback?.Invoke(NodeModel);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as one from a path helper or a null NodeModel, ends in
                    // the same failure callback as a missing file, and is logged as well.
                    LocalLoadFailedCallback?.Invoke(NodeModel);
                    ELLEDEX.Infrastructure.Log.Logger.LogException("加载本地图片时出错！", ex);
                }
            }, cancelToken);
        }
        public void LoadFromRemoteServer()
        {
            string imagePath = ImageUtil.CreateImageResPath(NodeModel.Identifier);
            // An existing local file for an image not marked as uploaded stops the load here:
            // RemoteLoadFailedType.None is reported and no task is started.
            if ((!NodeModel.NodeImageUploaded) && File.Exists(imagePath))
            {
                this.RemoteLoadFailedCallback?.Invoke(this.NodeModel, RemoteLoadFailedType.None);
                return;
            }
            cancelTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = cancelTokenSource.Token;
            Task.Run(() =>
            {
                try
                {
                    var url = NodeModel.ImageUrl;
                    var identifier = NodeModel.Identifier;
                    bool loadFromAliOSS = false;

                    #region 查询图片地址，提高数据的更新率
                    // This inner try lets a failed URL query fall through to a download from the
                    // ImageUrl already on the node; the exception is only logged.
                    try
                    {
                        ImageRecord record = new ImageRecord(((MMNodeBase)NodeModel).identifier, NodeModel.ImageUrl, this.NodeModel.ImgRotateAngle);
                        List<ImageRecord> records = new List<ImageRecord>();
                        records.Add(record);
                        var serverHelp = new ServerHelp();

                        // httpWebRequest is passed by reference so Cancel can abort this query as
                        // well as the later download.
                        var info = serverHelp.RequestImageURIs(records, ref this.httpWebRequest);
                        // The query holds a single record, and a reply counts only with state
                        // "200" and an imageMap entry under this node's identifier.
                        if (info != null && !string.IsNullOrEmpty(info.state) && info.state.Equals("200") && info.imageMap.TryGetValue(identifier, out ImageURLs urls))
                        {
                            var srcImageUrl = urls.srcImageUrl;
                            var ossSrcImageUrl = urls.ossSrcImageUrl;
                            var imageSize = urls.ImageSize;
                            var imageFileSize = urls.ImgStorageSize;
                            var rotateAngle = urls.ImgRotateAngle;
                            if (!string.IsNullOrEmpty(srcImageUrl))
                            {
                                // A different source URL from the server overwrites the node's
                                // ImageUrl; for example, a stored URL A and a returned URL B leave
                                // both NodeModel.ImageUrl and url as B, and the cache check below
                                // tests B.
                                if (!srcImageUrl.Equals(url))
                                {
                                    NodeModel.ImageUrl = srcImageUrl;
                                    url = srcImageUrl;
                                }
                            }
                            // Image size, rotation and storage size from the server are applied
                            // unless the map's ModifyPriority is StructLock.
                            if (NodeModel.MapModel.ModifyPriority != ModifyPriority.StructLock)
                            {
                                NodeModel.ImageSize = imageSize;
                                NodeModel.ImgRotateAngle = rotateAngle;
                                NodeModel.ImgStorageSize = imageFileSize;
                            }
                            // When the cache manager already knows this URL and the local file
                            // exists, no download happens and None is reported.
                            if (ImageCacheMg.GetInstance().ImageCacheExsit(url))
                            {
                                if (File.Exists(imagePath))
                                {
                                    this.RemoteLoadFailedCallback?.Invoke(this.NodeModel, RemoteLoadFailedType.None);
                                    return;
                                }
                            }
                            // A non-empty ossSrcImageUrl replaces only the download URL and sets
                            // loadFromAliOSS for DownloadImage; NodeModel.ImageUrl keeps the
                            // source URL.
                            if (!string.IsNullOrEmpty(ossSrcImageUrl))
                            {
                                url = urls.ossSrcImageUrl;
                                loadFromAliOSS = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.LogException("请求选定图片节点图片链接时出错！", ex);
                    }
                    #endregion

                    // url is empty here only when the node had no ImageUrl and the server supplied
                    // neither a source URL nor an ossSrcImageUrl.
                    if (!string.IsNullOrEmpty(url))
                    {
                        LoadImageFromRemoteServer(url, loadFromAliOSS);
                    }
                    else
                    {
                        this.RemoteLoadFailedCallback?.Invoke(this.NodeModel, RemoteLoadFailedType.UrlIsNull);
                    }
                }
                catch(Exception ex)
                {
                    this.RemoteLoadFailedCallback?.Invoke(this.NodeModel, RemoteLoadFailedType.DownloadFailed);
                    Log.Logger.LogException("加载远程图片时出错！", ex);
                }
            }, cancelToken);
        }
        /// <summary>
        /// Turns any read or decode exception from GetImageFromPath into null, which
        /// LoadFromLocalDisk treats as a local failure.
        /// </summary>
        private BitmapImage LoadImageFromLocal(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
                return null;
            try
            {
                return GetImageFromPath(imagePath);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        private void LoadImageFromRemoteServer(string imageUrl, bool loadFromAliOSS = false)
        {
            if (string.IsNullOrEmpty(imageUrl))
            {
                RemoteLoadFailedCallback?.Invoke(NodeModel, RemoteLoadFailedType.UrlIsNull);
                return;
            }
            try
            {
                var identifier = NodeModel.Identifier;
                string localImagePath = ImageUtil.CreateImageResPath(identifier);
                var serverHelp = new ServerHelp();
                // The callback gets a progress value, the received bytes and a state string; every
                // call with a state other than "200" reports DownloadFailed, while successful
                // calls forward progress and decoding waits until progress reaches 100.
                serverHelp.DownloadImage(imageUrl, ref httpWebRequest, (progress, buffer, state) =>
                {
                    if (!string.IsNullOrEmpty(state) && state.Equals("200"))
                    {
                        ImageProgress?.Invoke(progress);
                        if (progress >= 100)
                        {

                            BitmapImage bitmapImage = null;
                            if (buffer != null && buffer.Length > 0)
                            {
                                bitmapImage = ByteArrayToBitmapImage(buffer);
                                // Freezing makes the bitmap usable from threads other than the one
                                // running this callback.
                                if (bitmapImage != null && bitmapImage.CanFreeze)
                                {
                                    bitmapImage.Freeze();
                                }
                            }
                            if (bitmapImage != null)
                            {
                                // The raw downloaded bytes, not a re-encoded image, overwrite the
                                // node's local file before the cache entry is updated. Setting
                                // NodeImageUploaded keeps later LoadFromRemoteServer calls from
                                // stopping at their early local-file check.
                                File.WriteAllBytes(localImagePath, buffer);

                                ImageCacheMg.GetInstance().InsertOrUpdateImageCache(NodeModel);

                                this.NodeModel.NodeImageUploaded = true;

                                this.SucceedCallback?.Invoke(this.NodeModel, bitmapImage, LoadType.Remote);
                            }
                            else
                            {
                                this.RemoteLoadFailedCallback?.Invoke(this.NodeModel, RemoteLoadFailedType.DownloadFailed);
                            }
                        }
                    }
                    else
                    {
                        RemoteLoadFailedCallback?.Invoke(NodeModel, RemoteLoadFailedType.DownloadFailed);
                    }

                }, loadFromAliOSS);
            }
            catch (Exception ex)
            {
                // Exceptions escaping DownloadImage are reported as DownloadFailed and logged.
                RemoteLoadFailedCallback?.Invoke(NodeModel, RemoteLoadFailedType.DownloadFailed);
                Log.Logger.LogException("从服务器加载图片节点图片数据时出错！", ex);
            }
        }
        public BitmapImage GetImageFromPath(string imagePath)
        {
            // The whole file is read into memory and the reader closed before decoding, so the
            // bitmap holds a MemoryStream rather than an open file; FileShare.Read lets other
            // readers open the file meanwhile.
            BinaryReader br = new BinaryReader(File.Open(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read));
            FileInfo fi = new FileInfo(imagePath);
            Byte[] bytes = br.ReadBytes((int)fi.Length);
            br.Close();
            var bImage = new BitmapImage();
            bImage.BeginInit();
            bImage.StreamSource = new MemoryStream(bytes);
            bImage.EndInit();
            // Frozen so the image can be handed to other threads; unreadable or undecodable files
            // throw, and callers must catch that.
            bImage.Freeze();
            return bImage;
        }
        /// <summary>
        /// Returns null instead of throwing when the bytes cannot be decoded; the result is not
        /// frozen, so the caller freezes it.
        /// </summary>
        public BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage image = null;
            try
            {
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(byteArray);
                image.EndInit();
            }
            catch
            {
                image = null;
            }
            return image;
        }
        /// <summary>
        /// Writes the image as a PNG named after the node identifier to a fixed folder under the
        /// roaming application data directory, creating the folder if needed; any failure is only
        /// logged.
        /// </summary>
        public void SaveImage(BitmapSource bitmapSource)
        {
            try
            {
                string userDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string dirPath = userDataPath + "\\RensaTro\\1.0.0.0\\Images";
                string imagePath = dirPath + "\\" + NodeModel.Identifier + ".png";
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                // The encoder works on a copy of the source's current value.
                var bmpSrc = bitmapSource.CloneCurrentValue();
                SaveBitmapImageIntoFile(bmpSrc, imagePath);
            }
            catch (Exception ex)
            {
                Log.Logger.LogException("保存图片出错！", ex);
            }
        }
        private void SaveBitmapImageIntoFile(BitmapSource bitmapImage, string filePath)
        {
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapImage));

            try
            {
                // FileMode.Create replaces any existing file of the same name.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.LogException("存储图片至本地磁盘时出错！", ex);
            }
        }
    }
}
