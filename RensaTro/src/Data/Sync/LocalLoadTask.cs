/*
 * Performs one load of project data from the local database on a thread pool task. It fills empty
 * create and modify times with a fixed default string, then reports through the success or failure
 * callback. Each start replaces the token source that Cancel signals.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// 本地项目加载任务
    /// </summary>
    public class LocalLoadTask
    {
        /// <summary>
        /// Null until LoadFromLocalDatabase is first called, so Cancel before that does nothing.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        /// <summary>
        /// 不加载节点
        /// </summary>
        public bool IgnoreNodes { get; set; }
        /// <summary>
        /// 加载本地项目成功回调
        /// </summary>
        public LocalLoadSucceedCallback SucceedCallback { get; set; }
        /// <summary>
        /// 加载本地项目失败回调
        /// </summary>
        public LocalLoadFailedCallback FailedCallback { get; set; }

        public void Cancel()
        {
            if (this.cancelTokenSource != null)
            {
                cancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// A new token source on every call means Cancel affects only the most recent start.
        /// </summary>
        public void LoadFromLocalDatabase()
        {
            cancelTokenSource = new CancellationTokenSource();
            var ct = cancelTokenSource.Token;
            // The token is passed only to Task.Run, so cancelling can stop a run that has not
            // begun. A load already running is not checked and still invokes a callback.
            Task.Run(() =>
            {
                try
                {
                    // IgnoreNodes is passed straight to LoadAllData, so the map tree can be loaded
                    // without its nodes.
                    MapModel mapModel = new MapRepository(DatabaseType.Local).LoadAllData(IgnoreNodes);
                    // Empty or null timestamps get the default string, so consumers of the
                    // callback receive non-empty CreateTime and ModifyTime values.
                    if (string.IsNullOrEmpty(mapModel.CreateTime))
                    {
                        mapModel.CreateTime = "2018-1-1 0:0:0";
                    }
                    if (string.IsNullOrEmpty(mapModel.ModifyTime))
                    {
                        mapModel.ModifyTime = "2018-1-1 0:0:0";
                    }
                    SucceedCallback?.Invoke(mapModel);
                }
                catch (Exception ex)
                {
                    // The error is logged and FailedCallback receives null. Both callbacks run on
                    // the thread pool thread, and either may be null.
                    ELLEDEX.Infrastructure.Log.Logger.LogException("加载本地项目数据时出错！", ex);
                    FailedCallback?.Invoke(null);
                }
            }, ct);
        }
    }
}
