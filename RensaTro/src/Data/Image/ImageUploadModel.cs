/*
 * Holds one node image queued for the server, either a local file to upload or a cloud image to
 * copy, plus the retry count and owning account that the uploader uses for retries and per-account
 * record files.
 */
namespace RensaTro.Data.Image
{
    public class ImageUploadModel
    {
        /// <summary>
        /// 节点Id
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// 被拷贝的图片URL
        /// </summary>
        public string SrcImageUrl { get; set; }

        /// <summary>
        /// 图片大小
        /// </summary>
        public string ImageSize { get; set; }

        /// <summary>
        /// 图片存储大小
        /// </summary>
        public int ImgStorageSize { get; set; }

        /// <summary>
        /// 图片旋转角度
        /// </summary>
        public int ImgRotateAngle { get; set; }

        /// <summary>
        /// 图片是否存储进OSS，如果已经存储则为存储URL
        /// </summary>
        public string ImagrUrl { get; set; }

        /// <summary>
        /// 上传失败的次数
        /// </summary>
        public int FailedTimes { get; set; }

        /// <summary>
        /// Account that queued the image; saved records are grouped into one file per account, and
        /// results for another account are not applied to nodes.
        /// </summary>
        public string UserAccount { get; set; }

        /// <summary>
        /// Used when saved records are read back from JSON.
        /// </summary>
        public ImageUploadModel()
        {
        }

        /// <summary>
        /// 从其他节点拷贝图片
        /// </summary>
        /// <param name="identifier">节点Id</param>
        /// <param name="srcImageUrl">源图片路径</param>
        /// <param name="rotateAngle">旋转角度</param>
        public ImageUploadModel(string identifier, string srcImageUrl, int rotateAngle, string userAccount)
        {
            // Leaves ImagePath null, so the uploader batches this entry as a cloud copy because
            // SrcImageUrl is set.
            Identifier = identifier;
            SrcImageUrl = srcImageUrl;
            ImgRotateAngle = rotateAngle;
            UserAccount = userAccount;
        }

        /// <summary>
        /// Sets ImagePath and leaves SrcImageUrl null, so the entry is uploaded from the local
        /// file; the uploader passes ImgStorageSize in kilobytes.
        /// </summary>
        public ImageUploadModel(string identifier, string imagePath, string imageSize, int imgStorageSize, int imgRotateAngle, string userAccount)
        {
            Identifier = identifier;
            ImagePath = imagePath;
            ImageSize = imageSize;
            ImgStorageSize = imgStorageSize;
            ImgRotateAngle = imgRotateAngle;
            UserAccount = userAccount;
        }
    }
}
