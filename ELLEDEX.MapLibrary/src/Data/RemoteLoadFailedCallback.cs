using ELLEDEX.Business.Model.Node;

namespace ELLEDEX.MapLibrary.Data
{
    /// <summary>
    /// Reports why a remote image could not be loaded for a node.
    /// </summary>
    public delegate void RemoteLoadFailedCallback(NodeModel nodeModel, RemoteLoadFailedType remoteLoadFailedType);
    public enum RemoteLoadFailedType
    {
        /// <summary>
        /// 不是失败
        /// </summary>
        None = 0,

        /// <summary>
        /// Url为null
        /// </summary>
        UrlIsNull = 1,

        /// <summary>
        /// 下载失败
        /// </summary>
        DownloadFailed = 2
    }
}
