/*
 * Sends one batch of node images to the server on a thread-pool thread and reports which of them
 * succeeded. StartUpload picks one of two request paths by ImageUploadType: uploading local files,
 * or asking the server to copy images already stored in the cloud. Both paths build one request
 * record per model, send the whole batch in a single call, treat a response state of "200" as
 * success, store any refreshed token on the shared user, and match each model against the response
 * map to fill ImagrUrl. Every path, including an exception, ends by handing the success and
 * failure lists to ImageUploadCallback on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;


namespace RensaTro.Data.Image
{
    public class ImageUploadTask
    {
        /// <summary>
        /// Filled by the uploader before StartUpload; the same model objects are passed to the
        /// callback, so ImagrUrl written here reaches the caller.
        /// </summary>
        public readonly List<ImageUploadModel> UploadImages = new List<ImageUploadModel>();
        public ImageUploadType ImageUploadType;
        /// <summary>
        /// Called from the background thread, so the handler must do its own locking; the
        /// uploader's handler also removes this task from its pool.
        /// </summary>
        public ImageUploadCallback ImageUploadCallback { get; set; }

        public void StartUpload()
        {
            // Returns at once; the request and the callback run on a pool thread, and the started
            // Task is not kept.
            System.Threading.Tasks.Task.Run(() =>
            {
                switch (ImageUploadType)
                {
                    case ImageUploadType.UploadFromLocal:
                        UploadImagesFromLocal();
                        break;
                    // Any type other than UploadFromLocal, such as CloneInCloud, takes the
                    // cloud-copy path.
                    default:
                        CloneImagesInCloud();
                        break;
                }
            });
        }

        private void UploadImagesFromLocal()
        {
            List<ImageUploadModel> successImages = new List<ImageUploadModel>();
            List<ImageUploadModel> failedImages = new List<ImageUploadModel>();

            try
            {
                List<ImageRecord> imageRecords = new List<ImageRecord>();
                foreach (var image in UploadImages)
                {
                    // Carries the local path, display size, rotation and stored size so the server
                    // receives the file itself.
                    ImageRecord imageRecord = new ImageRecord(image.Identifier, image.ImagePath, image.ImageSize,
                        image.ImgRotateAngle, image.ImgStorageSize);
                    imageRecords.Add(imageRecord);
                }

                // Blocking server call made as the shared user; the returned JSON text is parsed
                // into ImageUploadResult.
                var resultStr = ServerSessionUtil.UploadImageData(ELLEDEX.Constant.User.Instance, imageRecords);
                var imageUploadResult = JsonConvert.DeserializeObject<ImageUploadResult>(resultStr);

                var state = imageUploadResult.state;
                // Only the exact string "200" counts; a missing or different state fails the whole
                // batch below.
                bool success = (!string.IsNullOrEmpty(state) && state.Equals("200"));

                if (success)
                {
                    // A token in the response replaces the one on the global user, so later
                    // requests use it.
                    if (!string.IsNullOrEmpty(imageUploadResult.token))
                    {
                        ELLEDEX.Constant.User.Instance.token = imageUploadResult.token;
                    }

                    if (imageUploadResult != null && imageUploadResult.imageNameMap != null)
                    {
                        IDictionary<string, string> imageNameMap = imageUploadResult.imageNameMap;
                        foreach (var model in UploadImages)
                        {
                            // The server keys its map by file name only, so for an ImagePath
                            // ending in "\\img\\a.png" the lookup key is "a.png"; a model whose
                            // name is absent is reported as failed.
                            string fileName = Path.GetFileName(model.ImagePath);
                            string imageName;
                            if (imageNameMap.TryGetValue(fileName, out imageName))
                            {
                                model.ImagrUrl = imageName;
                                successImages.Add(model);
                            }
                            else
                            {
                                failedImages.Add(model);
                            }
                        }
                    }

                    if (ImageUploadCallback != null)
                    {
                        ImageUploadCallback(successImages, failedImages);
                    }
                }
                else
                {
                    // A non-success state fails every image in the batch, with an empty success
                    // list.
                    failedImages.AddRange(UploadImages);

                    if (ImageUploadCallback != null)
                    {
                        ImageUploadCallback(successImages, failedImages);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the request, the parsing or the matching fails the whole
                // batch, and the callback still runs before the error is logged.
                failedImages.AddRange(UploadImages);

                if (ImageUploadCallback != null)
                {
                    ImageUploadCallback(successImages, failedImages);
                }

                Logger.LogException("上传节点图片(从本地上传)时出错！", ex);
            }
        }

        private void CloneImagesInCloud()
        {
            List<ImageUploadModel> successImages = new List<ImageUploadModel>();
            List<ImageUploadModel> failedImages = new List<ImageUploadModel>();

            try
            {
                List<ImageRecord> imageRecords = new List<ImageRecord>();
                foreach (var image in UploadImages)
                {
                    // Sends only the node id, source URL and rotation, so the server copies a
                    // stored image instead of receiving file bytes.
                    ImageRecord imageRecord = new ImageRecord(image.Identifier, image.SrcImageUrl, image.ImgRotateAngle);
                    imageRecords.Add(imageRecord);
                }

                // Same flow as the local path, but through the call that sends no binary data.
                var resultStr = ServerSessionUtil.UploadImageDataWithoutBinary(ELLEDEX.Constant.User.Instance, imageRecords);
                var imageUploadResult = JsonConvert.DeserializeObject<ImageCloneResult>(resultStr);

                var state = imageUploadResult.state;
                bool success = (!string.IsNullOrEmpty(state) && state.Equals("200"));

                if (success)
                {
                    if (!string.IsNullOrEmpty(imageUploadResult.token))
                    {
                        ELLEDEX.Constant.User.Instance.token = imageUploadResult.token;
                    }

                    if (imageUploadResult != null && imageUploadResult.imageMap != null)
                    {
                        // Here the response map is keyed by node Identifier rather than file name,
                        // and the copied record's srcImageUrl becomes the model's ImagrUrl.
                        IDictionary<string, ImageRecord> imageMap = imageUploadResult.imageMap;
                        foreach (var imageUploadModel in UploadImages)
                        {
                            string id = imageUploadModel.Identifier;
                            ImageRecord newImageUploadModel;
                            if (imageMap.TryGetValue(id, out newImageUploadModel))
                            {
                                imageUploadModel.ImagrUrl = newImageUploadModel.srcImageUrl;
                                successImages.Add(imageUploadModel);
                            }
                            else
                            {
                                failedImages.Add(imageUploadModel);
                            }
                        }
                    }

                    if (ImageUploadCallback != null)
                    {
                        ImageUploadCallback(successImages, failedImages);
                    }
                }
                else
                {
                    failedImages.AddRange(UploadImages);

                    if (ImageUploadCallback != null)
                    {
                        ImageUploadCallback(successImages, failedImages);
                    }
                }
            }
            catch (Exception ex)
            {
                failedImages.AddRange(UploadImages);

                if (ImageUploadCallback != null)
                {
                    ImageUploadCallback(successImages, failedImages);
                }

                Logger.LogException("上传节点图片(从云端拷贝)时出错！", ex);
            }
        }
    }
}
