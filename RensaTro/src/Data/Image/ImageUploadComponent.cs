using System.Collections.Generic;

namespace RensaTro.Data.Image
{
    public enum ImageUploadType
    {
        UploadFromLocal,    // 从本地上传
        CloneInCloud        // 云上图片复制
    }

    /// <summary>
    /// Reports which images uploaded and which failed after a batch.
    /// </summary>
    public delegate void ImageUploadCallback(List<ImageUploadModel> succeedImages, List<ImageUploadModel> faildImages);

    //-----------------------------------------------------------------------------------------------
    /// <summary>
    /// 图片网址的获取回调
    /// </summary>
    /// <param name="success">网址获取成功否？</param>
    /// <param name="imageURIInfo">
    /// 地图ID -> 图片网址列表的映射表
    /// 具体为: Dictionary<mapId, List<CloudImageURI>>
    /// </param>
    internal delegate void ImageURIFetchCallback(bool success, Dictionary<string, List<ELLEDEX.Business.Model.Adapter.Server.CloudImageURI>> imageURIInfo);
}
