/*
 * Result objects for a sync task. SyncFailedResult carries a status code, an error message and
 * whether a login is needed. SyncSucceedResult carries the rebuilt root map plus flags telling the
 * caller what to re-render or reload.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Business.Model.Map;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// 文件同步失败或终止的结果
    /// </summary>
    public class SyncFailedResult
    {
        /// <summary>
        /// The initializers give SyncFailed and a fallback message. The parameterless constructor
        /// overrides that message to empty, while the one-argument constructor keeps it.
        /// </summary>
        public TaskStatusCode TaskStatusCode { get; set; } = TaskStatusCode.SyncFailed;

        /// <summary>
        /// 是否需要登录
        /// </summary>
        public bool NeedLogin { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; } = "自动同步失败！";

        public SyncFailedResult()
        {
            this.TaskStatusCode = TaskStatusCode.SyncFailed;
            this.NeedLogin = false;
            this.ErrorMessage = "";
        }

        /// <summary>
        /// Unlike the parameterless constructor, this leaves the initializer's non-empty message
        /// and NeedLogin false.
        /// </summary>
        public SyncFailedResult(TaskStatusCode statusCode)
        {
            this.TaskStatusCode = statusCode;
        }

        public SyncFailedResult(TaskStatusCode statusCode, string errorMessage)
        {
            this.TaskStatusCode = statusCode;
            this.ErrorMessage = errorMessage;
        }

        public SyncFailedResult(TaskStatusCode statusCode, string errorMessage, bool needLogin)
        {
            this.TaskStatusCode = statusCode;
            this.ErrorMessage = errorMessage;
            this.NeedLogin = needLogin;
        }
    }

    /// <summary>
    /// 文件同步成功的结果
    /// </summary>
    public class SyncSucceedResult
    {
        /// <summary>
        /// The flags are independent; any combination can be requested by the constructor's caller.
        /// </summary>
        public MapModel RootMap { get; set; }
        public bool NeedReRenderMap { get; set; }
        public bool NeedReloadLocalFileList { get; set; }
        public bool NeedReloadLocalRecycleFileList { get; set; }

        public SyncSucceedResult(MapModel rootMap, bool needReRenderMap, bool needReloadLocalFileList, bool needReloadLocalRecycleFileList)
        {
            this.RootMap = rootMap;
            this.NeedReRenderMap = needReRenderMap;
            this.NeedReloadLocalFileList = needReloadLocalFileList;
            this.NeedReloadLocalRecycleFileList = needReloadLocalRecycleFileList;
        }

    }

}
