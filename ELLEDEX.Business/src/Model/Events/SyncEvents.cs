/*
 * Declares Prism events for sync, upload and download progress. The three data-sync status events
 * carry an int status code, and DataSyncStatusEvent carries the maps still to upload. The download
 * event carries the fetched MapModel, and the image uploading and success events carry a count per
 * status key. The image error event and the rest carry a bool.
 */
using System.Collections.Generic;
using ELLEDEX.Business.Model.Map;
using Microsoft.Practices.Prism.Events;

namespace ELLEDEX.Business.Model.Events
{
    /// <summary>
    /// 同步进行中（状态码）
    /// </summary>
    public class DataSyncingFileStatusEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// 同步成功（状态码）
    /// </summary>
    public class DataSyncSuccessStatusEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// 同步失败（状态码）
    /// </summary>
    public class DataSyncFailedStatusEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// 同步完成，带出需上传的导图
    /// </summary>
    public class DataSyncStatusEvent : CompositePresentationEvent<List<MapModel>>
    {
    }

    /// <summary>
    /// The bool payload tells subscribers only whether a sync conflict now exists, not which maps
    /// are involved.
    /// </summary>
    public class SyncConflictExistStatusChanged : CompositePresentationEvent<bool>
    {
    }

    public class SyncRecordEnabledStatusUpdated : CompositePresentationEvent<bool>
    {
    }

    public class UploadFileEvent : CompositePresentationEvent<bool>
    {
    }

    public class UploadingFileStatusEvent : CompositePresentationEvent<bool>
    {
    }

    public class UploadFileSuccessStatusEvent : CompositePresentationEvent<bool>
    {
    }

    public class UploadFileErrorStatusEvent : CompositePresentationEvent<bool>
    {
    }

    public class FileUploadSuccessEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// 文件已从云端下载
    /// </summary>
    public class FileDownloadSucessEvent : CompositePresentationEvent<MapModel>
    {
    }

    /// <summary>
    /// 图片上传进行中（各状态的数量）
    /// </summary>
    public class ImageUploadingStatusEvent : CompositePresentationEvent<Dictionary<string, int>>
    {
    }

    /// <summary>
    /// Uses the same count-per-key dictionary shape as ImageUploadingStatusEvent, so one handler
    /// can read both.
    /// </summary>
    public class ImageUploadSuccessStatusEvent : CompositePresentationEvent<Dictionary<string, int>>
    {
    }

    public class ImageUploadErrorStatusEvent : CompositePresentationEvent<bool>
    {
    }
}
