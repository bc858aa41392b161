/*
 * Carries image data for ServerHelp's image calls: ImageRecord lists are sent for local upload or
 * cloud copy, and the two result classes mirror the JSON those calls return.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Adapter
{
    /// <summary>
    /// 图片节点的图片：从本地上传时带 imagePath，从云端拷贝或查询时带 srcImageUrl
    /// </summary>
    public class ImageRecord
    {
        public string identifier { get; set; }

        /// <summary>
        /// Not serialized, so the local path never reaches the server when records are posted as
        /// they are, as the cloud copy call does.
        /// </summary>
        [JsonIgnore]
        public string imagePath { get; set; }

        public string srcImageUrl { get; set; }

        public string imageSize { get; set; }

        public int imgRotateAngle { get; set; }

        public int imgStorageSize { get; set; }

        public ImageRecord()
        {
        }

        /// <summary>
        /// Local-upload form: srcImageUrl stays null.
        /// </summary>
        public ImageRecord(string identifier, string imagePath, string imageSize, int imgRotateAngle, int imgStorageSize)
        {
            this.identifier = identifier;
            this.imagePath = imagePath;
            this.imageSize = imageSize;
            this.imgRotateAngle = imgRotateAngle;
            this.imgStorageSize = imgStorageSize;
        }

        /// <summary>
        /// Cloud-copy form: imagePath and imageSize stay null and imgStorageSize stays 0.
        /// </summary>
        public ImageRecord(string identifier, string srcImageUrl, int imgRotateAngle)
        {
            this.identifier = identifier;
            this.srcImageUrl = srcImageUrl;
            this.imgRotateAngle = imgRotateAngle;
        }
    }

    /// <summary>
    /// 本地上传的结果：文件名 -> 云端地址
    /// </summary>
    public class ImageUploadResult
    {
        public string state { get; set; }

        public string token { get; set; }

        /// <summary>
        /// Keyed by the uploaded file's name without its folder, as UploadImageData sends it.
        /// </summary>
        public Dictionary<string, string> imageNameMap { get; set; }
    }

    /// <summary>
    /// 云端拷贝的结果：节点 identifier -> 新图片
    /// </summary>
    public class ImageCloneResult
    {
        public string state { get; set; }

        public string token { get; set; }

        public Dictionary<string, ImageRecord> imageMap { get; set; }
    }
}
