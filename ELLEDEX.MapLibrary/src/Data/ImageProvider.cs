/*
 * Declares delegate signatures for image load success, failure and progress callbacks, plus the
 * FailedType and LoadType values they carry; only ImageLoadSucceedCallback also reports whether
 * the load was Local or Remote.
 */
using ELLEDEX.Business.Model.Node;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary.Data
{
    public delegate void ImageLoadSuccessResult(NodeModel nodeModel, BitmapImage bitmapImage);
    public delegate void ImageLoadSucceedCallback(NodeModel nodeModel, BitmapImage bitmapImage, LoadType loadType);
    public delegate void ImageLoadFaildResult(NodeModel nodeModel, FailedType failedType);
    public delegate void ImageProgress(double progress);

    public enum FailedType
    {
        /// <summary>
        /// 不是失败
        /// </summary>
        None = 0,

        /// <summary>
        /// 失去路径
        /// </summary>
        Lost = 1,

        /// <summary>
        /// 加载失败
        /// </summary>
        Failed = 2
    }

    public enum LoadType
    {
        Local = 0,
        Remote = 1
    }
}
