/*
 * Callback signatures for image uploads, which report succeeded and failed lists, and for cloud
 * image URI fetches, plus the kinds of upload source.
 */
using System.Collections.Generic;
using ELLEDEX.Business.Model.Adapter.Server;

namespace RensaTro.Data.Image
{
    public delegate void ImageUploadCallback(List<ImageUploadModel> succeedImages, List<ImageUploadModel> faildImages);

    internal delegate void ImageURIFetchCallback(bool success, Dictionary<string, List<CloudImageURI>> imageURIInfo);

    public enum ImageUploadType
    {
        UploadFromLocal,
        CloneInCloud
    }
}
