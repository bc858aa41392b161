/*
 * Synchronizes the local tree of MapModel files with the cloud copy and reports the outcome
 * through caller-supplied callbacks. SyncFiles checks that a sync may start, then RunSyncAsync
 * works on a background task. It fetches the cloud list and applies top-level deletion records in
 * both directions. It compares the two trees, resolves or reports conflicts, downloads node data
 * for cloud maps it needs, and merges edits the user made in the rendered tree while the sync ran.
 * SaveAndUpload then writes to the local and recycle databases and uploads the local changes. The
 * singleton's _syncRunning flag keeps two syncs from overlapping. Timestamps taken during the run
 * decide which edits count as newer than the sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting.Operation;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons;
using RensaTro.UserAccount;
using RensaTro.Data.Image;
using Newtonsoft.Json;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// Process-wide coordinator reached through GetInstance; its fields carry the state of the one
    /// sync that may run at a time, so methods are meant to be called in the pipeline order set by
    /// RunSyncAsync.
    /// </summary>
    public class FileSyncManager
    {
        /// <summary>
        /// Created on the first GetInstance call and reused afterwards.
        /// </summary>
        private static FileSyncManager _instance;

        public event CheckStateEvent CheckIsFreeTimeEvent;
        /// <summary>
        /// Queried through GetMapViewEditState; a handler returning false makes
        /// CheckAndReplaceRenderingMap ask for a full re-render instead of patching the displayed
        /// map in place.
        /// </summary>
        public event CheckMapViewEditStateEvent CheckEditStateEvent;

        public delegate void SyncBeginCallback();

        /// <summary>
        /// Receives the synced root map together with the NeedReRenderMap, CloudUpdateExist and
        /// recycle-related flags collected during the run.
        /// </summary>
        public delegate void SyncSucceedCallback(SyncSucceedResult syncSucceedResult);

        public delegate void SyncFailedCallback(SyncFailedResult syncFailedResult);

        public delegate bool CheckStateEvent();

        public delegate bool CheckMapViewEditStateEvent();

        /// <summary>
        /// On failure the dictionary argument is null; on success it is the comparator's
        /// ConflictMaps, pairing each conflicting map with its counterpart.
        /// </summary>
        public delegate void ConflictRequestCallBack(Dictionary<MapModel, MapModel> conflictMaps, TaskStatusCode taskStatusCode);

        public delegate void ResultCallback(TaskStatusCode code);

        public delegate void RequestCloudMapCallback(bool success, DataRequestResult dataRequestResult);

        /// <summary>
        /// Completion signature used by SaveAndUpload; every call in this class passes false for
        /// needLogin.
        /// </summary>
        public delegate void FileSyncCallback(TaskStatusCode statusCode, bool needLogin, string errorMessage);

        public delegate void DeleteCallback(bool success);

        /// <summary>
        /// Empty until the first successful sync, then replaced with a new GUID string after each
        /// one, so a changed value means another sync has completed.
        /// </summary>
        public string AutoSyncCode { get; private set; } = string.Empty;

        /// <summary>
        /// Toggled by SyncEnable/SyncDisable; IsSyncEnabled combines it with _syncRunning.
        /// </summary>
        private bool _syncEnable = true;
        
        /// <summary>
        /// Filled from the cloud list's modifyPriority in RequestCloudFileList and sent back as
        /// uploadDataInfo.modifyPriority in UploadLocalData2Cloud, so the list request must come
        /// before the upload in the same run.
        /// </summary>
        private string SyncVersion;
        /// <summary>
        /// Set to true by CheckAndReplaceRenderingMap when the displayed map cannot be patched in
        /// place; handed to the caller through SyncSucceedResult.
        /// </summary>
        private bool NeedReRenderMap;
        /// <summary>
        /// Email of the user who started the sync; CheckUserIsOnline fails the run if the signed-in
        /// account changes to a different email.
        /// </summary>
        private string _syncUserEmail;
        /// <summary>
        /// True from the moment a sync or conflict request starts until one of its exit branches
        /// clears it; IsSyncEnabled refuses new work while it is set.
        /// </summary>
        private bool _syncRunning;
        private bool _isConflictExist;
        /// <summary>
        /// When true, BuildNewFileTree shows a short message if there is nothing to save or upload.
        /// </summary>
        private bool _syncByHand = false;
        /// <summary>
        /// Root of the tree being merged, set in BuildNewFileTree before
        /// CompareRenderingFilesWithSyncedFiles, which looks up parents in it for maps that exist
        /// only in the rendered tree.
        /// </summary>
        private MapModel _syncedRootMap;
        /// <summary>
        /// Stamped after the cloud tree is pruned and before the local tree is loaded; a rendered
        /// map whose ModifyTime is later than this was edited while the sync ran.
        /// </summary>
        private string FileSyncStartTime = string.Empty;
        private string FileCompareFinishedTime = string.Empty;
        /// <summary>
        /// Stamped in BuildNewFileTree just before uploading; after a successful upload, maps
        /// modified later than this keep their modified state.
        /// </summary>
        private string DataUploadStartTime = string.Empty;

        /// <summary>
        /// Private so that instances only come from GetInstance.
        /// </summary>
        private FileSyncManager()
        {
           
        }
        
        /// <summary>
        /// Map currently open in the view, read live from FileTreeNodeMgr each time; null when the
        /// manager or map is absent.
        /// </summary>
        public MapModel RenderingMap
        {
            get
            {
                return FileTreeNodeMgr.GetInstance()?.CurrentMapModel;
            }
        }
        
        /// <summary>
        /// Root of the tree the UI renders; it may be a different object graph from the root loaded
        /// from the ORM, which is why the code matches maps between them by Identifier.
        /// </summary>
        public MapModel RenderingRootMap
        {
            get
            {
                return FileTreeNodeMgr.GetInstance()?.RootMap;
            }
        }

        /// <summary>
        /// Lock object taken in IsMapDeletedInCloudOrLocal while delete records are searched.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Creates the instance lazily on first call; later calls return the same object.
        /// </summary>
        public static FileSyncManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FileSyncManager();
            }

            return _instance;
        }

        /// <summary>
        /// A sync may start only when none is running and SyncDisable has not been called.
        /// </summary>
        public bool IsSyncEnabled()
        {
            return !_syncRunning && _syncEnable;
        }

        public bool IsSyncRunning()
        {
            return _syncRunning;
        }

        /// <summary>
        /// Set to true by ConfilctFileMark when unresolved conflicts stop a sync and to false after
        /// a successful sync; while true, CheckIsSyncEnable blocks syncs that do not name a
        /// conflict-handling type.
        /// </summary>
        public bool IsConflictExist
        {
            get
            {
                return _isConflictExist;
            }
            // Every assignment publishes SyncConflictExistStatusChanged, including one that sets
            // the same value again.
            set
            {
                _isConflictExist = value;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SyncConflictExistStatusChanged>().Publish(_isConflictExist);
            }
        }

        public void SyncEnable()
        {
            _syncEnable = true;
        }

        public void SyncDisable()
        {
            _syncEnable = false;
        }

        /// <summary>
        /// Empty timestamps matter later: UploadLocalData2Cloud treats an empty DataUploadStartTime
        /// as permission to clear the modified state of uploaded maps.
        /// </summary>
        private void InitSyncTime()
        {
            FileSyncStartTime = string.Empty;
            FileCompareFinishedTime = string.Empty;
            DataUploadStartTime = string.Empty;
        }

        /// <summary>
        /// Marks the run as started and captures the user's email for the account-change check in
        /// CheckUserIsOnline.
        /// </summary>
        private void SyncStartInit()
        {
            _syncRunning = true;
            _syncUserEmail = User.Instance.Email;
            InitSyncTime();
        }

        public bool SyncByHand
        {
            get
            {
                return _syncByHand;
            }

            set
            {
                _syncByHand = value;
            }
        }

        /// <summary>
        /// Defaults to true, meaning editing, when no handler is attached or there is no WPF
        /// Application; otherwise Dispatcher.Invoke blocks the background sync thread until the
        /// UI-thread handler returns its answer.
        /// </summary>
        private bool GetMapViewEditState()
        {
            bool mapEditing = true;
            if (this.CheckEditStateEvent != null)
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    mapEditing = this.CheckEditStateEvent.Invoke();
                });
            }
            return mapEditing;
        }

        /// <summary>
        /// Raises the success event for TaskStatusCode.Success and the failure event for any other
        /// code, passing the code as an int, on the UI thread.
        /// </summary>
        public void PublishSyncState(TaskStatusCode statusCode)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                if (statusCode == TaskStatusCode.Success)
                {
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncSuccessStatusEvent>().Publish((int)statusCode);
                }
                else
                {
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncFailedStatusEvent>().Publish((int)statusCode);
                }
            });
        }

        /// <summary>
        /// Public entry point for a sync; the conflict gate only applies when ConflictHandleType is
        /// None, so a caller resolving conflicts with UseLocal or the cloud option can run even
        /// while IsConflictExist is true.
        /// </summary>
        public void SyncFiles(FileSyncInfo syncInfo, SyncBeginCallback beginCallback, SyncSucceedCallback syncSucceed, SyncFailedCallback syncFailed)
        {
            if (!CheckIsSyncEnable(syncInfo.ConflictHandleType == FileSyncConflictHandleType.None, syncFailed))
            {
                return;
            }
            // Stored before the background task starts, because BuildNewFileTree reads it later to
            // decide whether to show the 'all files up to date' message.
            _syncByHand = syncInfo.IsSyncByHand;
            SyncStartInit();
            // beginCallback runs synchronously on the caller's thread, after _syncRunning is set
            // and before any background work is scheduled.
            if (beginCallback != null)
            {
                beginCallback();
            }
            // Only a failure while scheduling the task lands here; exceptions thrown inside the
            // task are handled by the OnlyOnFaulted continuation in RunSyncAsync.
            try
            {
                RunSyncAsync(syncInfo, syncSucceed, syncFailed);
            }
            catch (Exception exce)
            {
                Logger.LogException("自动同步中出错！", exce);
                _syncRunning = false;
            }
        }

        /// <summary>
        /// Runs the whole pipeline on a thread-pool task: cloud list, cloud-side pruning, local
        /// load, deletion records from the cloud, comparison, conflict check, node download, tree
        /// rebuild, then save and upload. Each failure branch reports through SyncFailed and clears
        /// _syncRunning itself.
        /// </summary>
        private void RunSyncAsync(FileSyncInfo syncInfo, SyncSucceedCallback syncSucceed, SyncFailedCallback syncFailed)
        {
            Task.Run(() =>
            {

                MapModel cloudRootMap;
                List<MapModel> cloudMaps;
                DataRequestResult requestResult;
                RequestCloudFileList(out cloudRootMap, out cloudMaps, out requestResult);
                string requestResultStateCode = requestResult.State;
                // Any state other than "200" ends the run; the three states 204, 205 and 206 are
                // reported as NeedLogIn so the caller can ask for a new login, and all others as
                // Fail.
                if (!requestResultStateCode.Equals("200"))
                {
                    if (requestResultStateCode.Equals("204") || requestResultStateCode.Equals("205") || requestResultStateCode.Equals("206"))
                    {
                        SyncFailed(LanguageHelper.GetValue("LoginInformationInvalid"), TaskStatusCode.NeedLogIn, syncFailed);
                    }
                    else
                    {
                        SyncFailed(LanguageHelper.GetValue("FailedGetCloudData"), TaskStatusCode.Fail, syncFailed);
                    }

                    _syncRunning = false;
                    return;
                }

                // CheckUserIsOnline reports the failure and clears _syncRunning itself, so this
                // branch only returns.
                if (!CheckUserIsOnline(syncFailed))
                {
                    return;
                }

                // Top maps deleted locally are removed from the cloud tree and recycled on the
                // server before comparison, so the comparator does not treat them as new cloud
                // files to download.
                if (!RemoveCloudTopMapsIfDeleteByLocal(cloudRootMap))
                {
                    SyncFailed(LanguageHelper.GetValue("FailedDeleteCloudData"), TaskStatusCode.Fail, syncFailed);
                    _syncRunning = false;
                    return;
                }

                // Timestamp taken here, before the local tree is loaded, so that any edit with a
                // later ModifyTime is known to have happened after that load.
                FileSyncStartTime = Utils.GetCurrentTimeStamp();

                MapModel localRootMap = ORMDataManager.GetInstance().GetORMMapModel(true);

                // Without a local root there is nothing to compare against, so the run stops with
                // UnknowError.
                if (localRootMap == null)
                {
                    SyncFailed(LanguageHelper.GetValue("AutoSyncError"), TaskStatusCode.UnknowError, syncFailed);
                    _syncRunning = false;
                    return;
                }
                                
                // Collects every decision of this run: maps to save, upload, delete, recycle and
                // download, plus conflict pairs. The later steps both read and extend it.
                SyncCompareResultModel compareResultModel = new SyncCompareResultModel();
                compareResultModel.ConflictHandleType = syncInfo.ConflictHandleType;
                // The rest of the pipeline runs inside this callback, which is invoked with true
                // only when the cloud deletion records were fetched and any matching local top
                // maps were removed.
                RemoveLocalTopMapsIfDeleteByCloud(localRootMap, compareResultModel, (object result) =>
                {
                    if (result is bool && (bool)result)
                    {
                        try
                        {
                            List<MapModel> syncedMaps = localRootMap.GetAllMapModel();
                            FileSyncComparator.CompareLocalAndCloudFile(localRootMap, cloudRootMap, compareResultModel);
                            FileCompareFinishedTime = Utils.GetCurrentTimeStamp();
                            // A false result means unresolved conflicts were found;
                            // ConfilctFileMark has already reported the failure and cleared
                            // _syncRunning.
                            if (!ConfilctFileMark(localRootMap, cloudRootMap, compareResultModel, syncFailed))
                            {
                                return true;
                            }
                            CheckRelationship(localRootMap, compareResultModel);
                            // Node data for the cloud maps that will be saved is downloaded first,
                            // because BuildNewFileTree and the save step need it.
                            RequestNodesForMaps(compareResultModel, (TaskStatusCode code) =>
                            {
                                if (code == TaskStatusCode.Success)
                                {
                                    BuildNewFileTree(localRootMap, cloudRootMap, compareResultModel, syncFailed);
                                    // BuildNewFileTree does not return a result; it signals
                                    // failure, such as a new conflict or a lost login, by clearing
                                    // _syncRunning, and the run stops here so nothing is saved.
                                    if (!_syncRunning)
                                    {
                                        return;
                                    }
                                    // When anything is saved or uploaded, the root map is queued
                                    // as well. If neither list holds the root, a root with a
                                    // ModifyTime is uploaded; otherwise it takes the cloud root's
                                    // UploadTime, drops its ModifyTime and is saved locally. A
                                    // saved root that is not the cloud root object gets the same
                                    // stamping. A root already in the upload list is left
                                    // unchanged.
                                    if (compareResultModel.NeedSaveMaps.Count > 0 || compareResultModel.NeedUploadMaps.Count > 0)
                                    {
                                        MapModel rootMapModel = compareResultModel.NeedSaveMaps.Find(s => s.identifier.Equals(MapModel.DefaultRootFileID));
                                        if (rootMapModel == null)
                                        {
                                            rootMapModel = compareResultModel.NeedUploadMaps.Find(s => s.identifier.Equals(MapModel.DefaultRootFileID));
                                            if (rootMapModel == null)
                                            {
                                                if (!string.IsNullOrEmpty(localRootMap.ModifyTime))
                                                {
                                                    compareResultModel.NeedUploadMaps.Add(localRootMap);
                                                }
                                                else
                                                {
                                                    localRootMap.UploadTime = cloudRootMap.UploadTime;
                                                    localRootMap.ModifyTime = null;
                                                    compareResultModel.NeedSaveMaps.Add(localRootMap);
                                                }
                                            }
                                        }
                                        else if (rootMapModel != cloudRootMap)
                                        {
                                            rootMapModel.UploadTime = cloudRootMap.UploadTime;
                                            rootMapModel.ModifyTime = null;
                                        }
                                    }
                                    SaveAndUploadSyncData(localRootMap, compareResultModel, syncSucceed, syncFailed);
                                }
                                else
                                {
                                    // Conflict failures also mark the conflicting files in the
                                    // rendered tree so the UI can show them; other codes get the
                                    // generic automatic-sync message.
                                    string resultMessage = LanguageHelper.GetValue("AutomaticSyncFailed");
                                    if (code == TaskStatusCode.Conflict)
                                    {
                                        resultMessage = LanguageHelper.GetValue("SyncContentConflict");
                                        SyncDataRelationbuilder.SetConflictFileState(RenderingRootMap, compareResultModel);
                                    }
                                    SyncFailed(resultMessage, code, syncFailed);
                                    if (code == TaskStatusCode.Conflict)
                                    {
                                        Logger.LogInfo("自动同步失败！发现冲突数据", null);
                                    }
                                    else
                                    {
                                        Logger.LogInfo("自动同步失败！文件列表关系组建失败", null);
                                    }
                                    _syncRunning = false;
                                }
                            });
                        }
                        catch (Exception exce)
                        {
                            string message = LanguageHelper.GetValue("AutomaticSyncFailed");
                            SyncFailed(message, TaskStatusCode.UnknowError, syncFailed);
                            Logger.LogException("自动同步失败！", exce);
                            _syncRunning = false;
                        }
                    }
                    else
                    {
                        SyncFailed(LanguageHelper.GetValue("FailedGetCloudDeletionRecord"), TaskStatusCode.Fail, syncFailed);
                        _syncRunning = false;
                    }
                    return true;
                });
            }).ContinueWith(t =>
            {
                Logger.LogException("自动同步中出错！", t.Exception);
                SyncFailed(LanguageHelper.GetValue("AutoSyncError"), TaskStatusCode.UnknowError, syncFailed);
                _syncRunning = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// 两期 根据最新删除文件列表 删除本地文件列表文件
        /// </summary>
        private bool RemoveCloudTopMapsIfDeleteByLocal(MapModel cloudRootMap)
        {
            // Stays true when there are no local deletion records, when the cloud tree is empty,
            // or when no cloud top map matches a record; only the server recycle call can set it
            // to false.
            bool isSuccess = true;
            try
            {
                // Records of top maps deleted locally; TopFileDeleteManager.ClearRecords empties
                // them after a successful sync.
                List<TopFileDeleteRecord> recordList = TopFileDeleteManager.GetInstance().DeleteRecords;
                if (recordList != null && recordList.Count > 0)
                {
                    if (cloudRootMap?.ChildFileModels != null)
                    {
                        // Working copies let the loop below enumerate the original collections
                        // while recording removals.
                        List<MapModel> tempMaps = new List<MapModel>(cloudRootMap.ChildFileModels);
                        List<string> tempIds = new List<string>(cloudRootMap.ChildIds);
                        List<string> deleteMapIDs = new List<string>();
                        foreach (MapModel map in cloudRootMap.ChildFileModels)
                        {
                            if (IsMapDeletedInCloudOrLocal(map, recordList))
                            {
                                tempMaps.Remove(map);
                                tempIds.Remove(map.identifier);
                                deleteMapIDs.Add(map.identifier);
                            }
                        }

                        // Example: cloud children A, B and C, with a record for B whose uploadTime
                        // is not older than B's UploadTime. The cloud root is left with A and C,
                        // and RecycleCloudData is called with B's id.
                        if (deleteMapIDs.Count > 0)
                        {
                            // The child collections are replaced with new ObservableCollections
                            // filled from the copies, which keeps ChildFileModels and ChildIds in
                            // the same order.
                            cloudRootMap.ChildFileModels = new System.Collections.ObjectModel.ObservableCollection<MapModel>();
                            cloudRootMap.ChildFileModels.AddRange(tempMaps);
                            cloudRootMap.ChildIds = new System.Collections.ObjectModel.ObservableCollection<string>();
                            cloudRootMap.ChildIds.AddRange(tempIds);
                            ServerHelp serverHelp = new ServerHelp();
                            isSuccess = serverHelp.RecycleCloudData(deleteMapIDs);
                            if (!isSuccess)
                            {
                                Logger.LogWarn("删除云端文件失败！", null);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return isSuccess;
        }

        /// <summary>
        /// Fetches top-level deletion records from the server and removes matching top maps from
        /// the local tree. The callback receives false on a non-"200" response or an exception,
        /// true when nothing needs deleting, and otherwise the success value reported by
        /// FileTreeNodeMgr.DeleteTopMaps.
        /// </summary>
        private void RemoveLocalTopMapsIfDeleteByCloud(MapModel localRootMap, SyncCompareResultModel compareResultModel, ValidateValueCallback callback)
        {
            ServerHelp serverHelp = new ServerHelp();
            // Starts as an empty string, so a request that never sets the status is treated as a
            // failure.
            string responseStatus = "";
            List<TopFileDeleteRecord> recordList = serverHelp.RequestTopFileDelRecords(User.Instance, ref responseStatus);
            if (!responseStatus.Equals("200"))
            {
                callback?.Invoke(false);
                return;
            }
            try
            {
                if (recordList != null && recordList.Count > 0 && localRootMap.ChildFileModels != null)
                {
                    List<MapModel> topMaps = new List<MapModel>(localRootMap.ChildFileModels);
                    List<string> topMapIds = new List<string>(localRootMap.ChildIds);
                    List<MapModel> deleteMapList = new List<MapModel>();
                    foreach (MapModel item in localRootMap.ChildFileModels)
                    {
                        if (IsMapDeletedInCloudOrLocal(item, recordList))
                        {
                            topMaps.Remove(item);
                            topMapIds.Remove(item.identifier);
                            deleteMapList.Add(item);
                        }
                    }
                    if (deleteMapList.Count > 0)
                    {
                        // Deleting local maps changes what the user sees, so the later view-update
                        // steps of this run are enabled.
                        compareResultModel.CloudUpdateExist = true;
                        try
                        {
                            // The local root's child lists are replaced only inside the
                            // DeleteTopMaps completion, so the sync continues only after the
                            // deletion has reported back.
                            FileTreeNodeMgr.GetInstance().DeleteTopMaps(deleteMapList, (bool success1) =>
                            {
                                try
                                {
                                    localRootMap.ChildFileModels = new System.Collections.ObjectModel.ObservableCollection<MapModel>();
                                    localRootMap.ChildFileModels.AddRange(topMaps);
                                    localRootMap.ChildIds = new System.Collections.ObjectModel.ObservableCollection<string>();
                                    localRootMap.ChildIds.AddRange(topMapIds);
                                    callback?.Invoke(success1);
                                }
                                catch (Exception e)
                                {
                                    callback?.Invoke(false);
                                    Logger.LogException("删除文件失败！", e);
                                }
                            });
                        }
                        catch (Exception e)
                        {
                            callback?.Invoke(false);
                            Logger.LogException("删除文件失败！", e);
                        }
                    }
                    else
                    {
                        callback?.Invoke(true);
                    }
                }
                else
                {
                    callback?.Invoke(true);
                }
            }
            catch (Exception e)
            {
                callback?.Invoke(false);
                Logger.LogException("删除文件失败！", e);
            }
        }

        /// <summary>
        /// Decides whether a deletion record applies to a map. A null map or an empty record list
        /// gives false. A map that has a ModifyTime, meaning it has unsynced edits, is kept.
        /// Otherwise the map counts as deleted when a record with the same identifier has an
        /// uploadTime at or after the map's UploadTime. Example: record uploadTime later than the
        /// map's UploadTime, no ModifyTime, gives true.
        /// </summary>
        private bool IsMapDeletedInCloudOrLocal(MapModel mapModel, List<TopFileDeleteRecord> mapDelRecords)
        {
            if (mapModel == null)
            {
                return false;
            }

            if (mapDelRecords == null || mapDelRecords.Count == 0)
            {
                return false;
            }
            try
            {
                lock (locker)
                {
                    // Several records may share an identifier; they are checked in list order and
                    // the first one that is not older than the map's UploadTime decides.
                    List<TopFileDeleteRecord> recordList = mapDelRecords.FindAll(p => p.identifier.Equals(mapModel.identifier));
                    if (recordList != null && recordList.Count > 0)
                    {
                        foreach (TopFileDeleteRecord record in recordList)
                        {
                            string recordUploadTime = record.uploadTime;
                            string localUploadTime = mapModel.UploadTime;
                            // This check sits inside the loop, so it is only reached when at least
                            // one record matches the map.
                            if (!string.IsNullOrEmpty(mapModel.ModifyTime))
                            {
                                return false;
                            }

                            int result = Utils.CompareDateTime(recordUploadTime, localUploadTime);
                            if (result >= 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A comparison error is logged and the map is treated as not deleted.
                Logger.LogException("校验删除记录出错：", e);
            }
            return false;
        }

        /// <summary>
        /// Builds the merged tree: cloud changes are applied to the local root, edits made in the
        /// rendered tree during the sync are folded in, conflicts are checked again, and the
        /// displayed map is patched or flagged for re-render. Failure is signalled only by clearing
        /// _syncRunning, which the caller checks.
        /// </summary>
        private void BuildNewFileTree(MapModel localRootMap, MapModel cloudRootMap, SyncCompareResultModel compareResultModel, SyncFailedCallback syncFailed)
        {
            CheckRelationship(localRootMap, compareResultModel);

            // Applies the comparison result to the local root, using the cloud root's maps where
            // the result says so.
            SyncDataRelationbuilder.RebuildSyncedFiles(localRootMap, cloudRootMap, compareResultModel, RenderingMap);

            CheckRelationship(localRootMap, compareResultModel);

            // Must be set before the next call, whose branch for maps that exist only in the
            // rendered tree inserts them under parents found in this tree.
            _syncedRootMap = localRootMap;
            CompareRenderingFilesWithSyncedFiles(RenderingRootMap, localRootMap, compareResultModel);

            // Merging rendered edits can record new conflicts, through RecordConflictFile, so the
            // conflict gate runs a second time here.
            if (!ConfilctFileMark(localRootMap, cloudRootMap, compareResultModel, syncFailed))
            {
                return;
            }

            CheckRelationship(localRootMap, compareResultModel);

            // Only when the cloud changed something does the displayed map need to be patched or
            // re-rendered.
            if (compareResultModel.CloudUpdateExist)
            {

                CheckAndReplaceRenderingMap(localRootMap, compareResultModel);
            }
            // Stamped before the upload starts; UploadLocalData2Cloud compares ModifyTime against
            // it to decide which uploaded maps may drop their modified state.
            DataUploadStartTime = Utils.GetCurrentTimeStamp();
            if (!CheckUserIsOnline(syncFailed))
            {
                return;
            }

            // Union of the save and upload lists, made distinct with MapComparer, used only to
            // tell whether this run changes anything.
            List<MapModel> uploadMaps = new List<MapModel>();
            uploadMaps.AddRange(compareResultModel.NeedSaveMaps);
            uploadMaps.AddRange(compareResultModel.NeedUploadMaps);
            uploadMaps = uploadMaps.Distinct(new MapComparer()).ToList();
            if (uploadMaps == null || !uploadMaps.Any())
            {
                if (_syncByHand)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        MMMessageBox.Show(LanguageHelper.GetValue("AllFilesNewVersion"), 1500);
                    });
                }
            }
            //视图更新

            if (compareResultModel.CloudUpdateExist)
            {
                // Pushes the merged node data and content info into the rendered tree when the
                // cloud contributed changes.
                SyncDataRelationbuilder.UpdateSyncedMapsNodeDataAndContentMapInfo(localRootMap, RenderingRootMap);
            }
            if (!CheckUserIsOnline(syncFailed))
            {
                return;
            }

            CheckRelationship(localRootMap, compareResultModel);
        }

        /// <summary>
        /// Fails when there is no user, the user is offline, or the signed-in email differs from
        /// the one captured at sync start; the empty-email case skips that last test. Failure is
        /// reported as UserLogined and clears _syncRunning.
        /// </summary>
        private bool CheckUserIsOnline(SyncFailedCallback syncFailed)
        {
            if (User.Instance == null || !User.Instance.isOnline || ((!string.IsNullOrEmpty(_syncUserEmail) && User.Instance.Email != _syncUserEmail)))
            {
                SyncFailedResult syncFailedResult = new SyncFailedResult(TaskStatusCode.UserLogined, LanguageHelper.GetValue("PleaseLogInTryAgain"), true);
                if (syncFailed != null)
                {
                    syncFailed(syncFailedResult);
                }
                _syncRunning = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Recursively folds edits made in the rendered tree after FileSyncStartTime into the
        /// synced tree. A map unknown to the synced tree is inserted as new. A directory has its
        /// name and expansion copied and its children recursed. A file replaces its synced
        /// counterpart unless the cloud changed it too.
        /// </summary>
        private void CompareRenderingFilesWithSyncedFiles(MapModel renderingMapModel, MapModel syncedMapModel, SyncCompareResultModel compareResultModel)
        {
            if (renderingMapModel == null)
            {
                return;
            }
            try
            {
                string renderingModifyTime = renderingMapModel.ModifyTime;
                int renderingMapChangeTimeToStartSync = Utils.CompareDateTime(renderingModifyTime, FileSyncStartTime);
                // Example: FileSyncStartTime 10:00 and ModifyTime 10:02 continue; ModifyTime
                // 09:58, or none, returns. A directory that was not itself edited after the start
                // is skipped together with its children.
                if (string.IsNullOrEmpty(renderingModifyTime) || renderingMapChangeTimeToStartSync <= 0)
                {
                    return;
                }

                // No synced counterpart means the map was created during the sync; it goes under
                // the synced map whose Identifier equals its ParentId, or under the synced root
                // when none matches.
                if (syncedMapModel == null)
                {
                    MapModel parentMapModel = _syncedRootMap.GetAllMapModel().FirstOrDefault(p => p.Identifier.Equals(renderingMapModel.ParentId));
                    if (parentMapModel == null)
                    {
                        parentMapModel = _syncedRootMap;
                    }
                    // Keeps the map at the position it has in its rendered parent; Insert accepts
                    // an index equal to Count, which appends, and any other out-of-range index
                    // falls back to Add.
                    int renderingMapIndex = renderingMapModel.ParentFileModel.ChildFileModels.IndexOf(renderingMapModel);
                    if (renderingMapIndex >= 0 && renderingMapIndex <= parentMapModel.ChildFileModels.Count)
                    {
                        parentMapModel.ChildFileModels.Insert(renderingMapIndex, renderingMapModel);
                    }
                    else
                    {
                        parentMapModel.ChildFileModels.Add(renderingMapModel);
                    }
                    // ChildIds is rebuilt from ChildFileModels so the two lists stay in the same
                    // order after the insert.
                    parentMapModel.ChildIds.Clear();
                    foreach (MapModel item in parentMapModel.ChildFileModels)
                    {
                        parentMapModel.ChildIds.Add(item.Identifier);
                    }
                    //对应的云端文件必定没有复制情形，直接移除
                    SyncDataRelationbuilder.RemoveMap(parentMapModel, compareResultModel.NeedSaveMaps, true);
                    //对应的云端文件必定没有复制情形，直接移除.只有本地标记修改，云端没有更新的文件才有可能在待上传列表。
                    SyncDataRelationbuilder.RemoveMap(parentMapModel, compareResultModel.NeedUploadMaps, true);
                    //云端没有此文件，为本地新增文件
                    SyncDataRelationbuilder.AddMap(parentMapModel, compareResultModel.NeedUploadMaps, true);
                    SyncDataRelationbuilder.AddMap(parentMapModel, compareResultModel.NeedSaveMaps, true);
                }
                else
                {
                    // For a directory only the name and expansion state come from the rendered
                    // copy; its children are matched by Identifier, and a child missing from the
                    // synced directory reaches the 'new map' branch with a null counterpart.
                    if (renderingMapModel.FileType == MMMapType.DIRECTORY)
                    {
                        syncedMapModel.Name = renderingMapModel.Name;
                        syncedMapModel.Expanded = renderingMapModel.Expanded;
                        SyncDataRelationbuilder.AddMap(syncedMapModel, compareResultModel.NeedUploadMaps, false);
                        List<MapModel> localSubMaps = new List<MapModel>();
                        localSubMaps.AddRange(renderingMapModel.ChildFileModels);
                        foreach (MapModel localSubMap in localSubMaps)
                        {
                            MapModel cloudSubMap = syncedMapModel.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(localSubMap.Identifier));
                            CompareRenderingFilesWithSyncedFiles(localSubMap, cloudSubMap, compareResultModel);
                        }
                    }
                    else
                    {
                        // A file already queued for upload keeps its local edits and passes any
                        // conflict copy on to the rendered object, so that object's conflict links
                        // stay correct after it replaces the synced map.
                        MapModel needUploadMapModel = compareResultModel.NeedUploadMaps.FirstOrDefault(p => p.Identifier.Equals(renderingMapModel.Identifier));
                        MapModel needSaveMapModel = compareResultModel.NeedSaveMaps.FirstOrDefault(p => p.Identifier.Equals(renderingMapModel.Identifier));
                        if (needUploadMapModel != null)
                        {
                            MapModel conflictMap = needUploadMapModel.ConflictFile;
                            if (conflictMap != null)
                            {
                                renderingMapModel.ConflictFile = conflictMap;
                                renderingMapModel.ConflictFileId = conflictMap.Identifier;
                                conflictMap.ConflictOriginalFile = renderingMapModel;
                            }
                            ReplaceSyncedFileWithLocalNewFile(renderingMapModel, syncedMapModel, compareResultModel);
                        }
                        else if (needSaveMapModel != null)
                        {
                            // For a file queued only for saving, the cloud counts as updated when
                            // its high-priority modify time is later than the rendered map's
                            // UploadTime. Example: cloud 11:00 against UploadTime 10:30 records a
                            // conflict if the local priority is high. Otherwise the cloud version
                            // stays, and the local edit is not merged.
                            string cloudModifyTime = syncedMapModel.CloudHightPriorityModifyTime;
                            string renderingMapUploadTime = renderingMapModel.UploadTime;
                            bool cloudFileUpdate = false;
                            if (!string.IsNullOrEmpty(cloudModifyTime))
                            {
                                int cloudCloadTimeResult = Utils.CompareDateTime(cloudModifyTime, renderingMapUploadTime);
                                if (cloudCloadTimeResult > 0)
                                {
                                    cloudFileUpdate = true;
                                }
                            }
                            if (cloudFileUpdate)
                            {
                                if (renderingMapModel.ModifyPriority == ModifyPriority.Hight)
                                {
                                    FileSyncComparator.RecordConflictFile(syncedMapModel, renderingMapModel, compareResultModel);
                                    compareResultModel.CloudUpdateExist = true;
                                }
                            }
                            else
                            {
                                ReplaceSyncedFileWithLocalNewFile(renderingMapModel, syncedMapModel, compareResultModel);
                            }
                        }
                        else
                        {
                            ReplaceSyncedFileWithLocalNewFile(renderingMapModel, syncedMapModel, compareResultModel);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(GetType().FullName, e);
                // The exception is logged with this type's name and then rethrown to the caller.
                throw e;
            }
        }

        /// <summary>
        /// Puts the local map in place of the synced one. The synced map and its descendants are
        /// first removed from both work lists. The local map is then always queued for saving and
        /// is queued for upload only when it carries a ModifyTime.
        /// </summary>
        private void ReplaceSyncedFileWithLocalNewFile(MapModel localMapModel, MapModel syncedMapModel, SyncCompareResultModel compareResultModel)
        {
            List<string> replaceAllMapIds = SyncDataRelationbuilder.GetAllMapIdsByMap(syncedMapModel, true);
            SyncDataRelationbuilder.RemoveMap(replaceAllMapIds, compareResultModel.NeedUploadMaps);
            SyncDataRelationbuilder.RemoveMap(replaceAllMapIds, compareResultModel.NeedSaveMaps);
            FileSyncHelper.ReplaceMapWithNewMap(syncedMapModel, localMapModel, false);
            SyncDataRelationbuilder.AddMap(localMapModel, compareResultModel.NeedSaveMaps, true);
            if (!string.IsNullOrEmpty(localMapModel.ModifyTime))
            {
                SyncDataRelationbuilder.AddMap(localMapModel, compareResultModel.NeedUploadMaps, true);
            }
        }

        /// <summary>
        /// Decides whether the displayed map can be updated in place or must be re-rendered. A map
        /// missing from the synced tree, a map whose cloud copy is newer, or a map no longer being
        /// edited sets NeedReRenderMap. Edits made after the sync started were already merged
        /// earlier and are left alone here.
        /// </summary>
        private void CheckAndReplaceRenderingMap(MapModel syncedRootMap, SyncCompareResultModel compareResultModel)
        {
            if (RenderingMap == null || syncedRootMap == null)
            {
                return;
            }
            List<MapModel> syncedMaps = syncedRootMap.GetAllMapModel();
            MapModel renderingMap = RenderingMap;
            if (syncedMaps.FirstOrDefault(p => p.Identifier.Equals(renderingMap.Identifier)) == null)
            {                
                NeedReRenderMap = true;
                return;
            }
            // Only maps not modified after the sync started are handled; later edits were already
            // folded in by CompareRenderingFilesWithSyncedFiles.
            if (Utils.CompareDateTime(renderingMap.ModifyTime, FileSyncStartTime) <= 0)
            {
                MapModel needSaveMapModel = compareResultModel.NeedSaveMaps.FirstOrDefault(p => p.Identifier.Equals(renderingMap.Identifier));
                if (needSaveMapModel != null)
                {
                    if (Utils.CompareDateTime(needSaveMapModel.CloudHightPriorityModifyTime, renderingMap.UploadTime) > 0)
                    {
                        //需要重绘前端界面
                        NeedReRenderMap = true;
                        return;
                    }
                    bool mapNodeEditing = GetMapViewEditState();
                    if (!mapNodeEditing)
                    {
                        NeedReRenderMap = true;
                        return;
                    }

                    // When the saved map has a conflict copy that points back to an original, the
                    // links are moved onto the displayed object before it replaces the saved map
                    // in the work lists.
                    if (needSaveMapModel.ConflictFile != null && needSaveMapModel.ConflictFile.ConflictOriginalFile != null)
                    {
                        renderingMap.ConflictFile = needSaveMapModel.ConflictFile;
                        renderingMap.ConflictFileId = needSaveMapModel.ConflictFileId;
                        needSaveMapModel.ConflictFile.ConflictOriginalFile = renderingMap;
                        renderingMap.UploadTime = needSaveMapModel.UploadTime;
                        renderingMap.Name = needSaveMapModel.Name;
                        renderingMap.CopyMediumProperties(needSaveMapModel);
                        if (renderingMap.RootNodeModel != null && needSaveMapModel.RootNodeModel != null)
                        {
                            renderingMap.RootNodeModel.CopyMediumProperties(needSaveMapModel.RootNodeModel);
                        }
                        ReplaceSyncedFileWithLocalNewFile(renderingMap, needSaveMapModel, compareResultModel);
                    }
                    else
                    {
                        // Without a conflict copy, the displayed object takes the saved map's
                        // UploadTime, name and properties and is substituted into the synced tree,
                        // so the UI keeps the same instance.
                        renderingMap.UploadTime = needSaveMapModel.UploadTime;
                        renderingMap.Name = needSaveMapModel.Name;
                        renderingMap.CopyMediumProperties(needSaveMapModel);
                        if (renderingMap.RootNodeModel != null && needSaveMapModel.RootNodeModel != null)
                        {
                            renderingMap.RootNodeModel.CopyMediumProperties(needSaveMapModel.RootNodeModel);
                        }
                        MapModel syncedMapModel = syncedMaps.FirstOrDefault(p => p.Identifier.Equals(renderingMap.Identifier));
                        if (syncedMapModel != null)
                        {
                            FileSyncHelper.ReplaceMapWithNewMap(syncedMapModel, renderingMap, true);
                        }
                    }
                }
                else
                {
                    // A displayed map that needs no saving simply replaces its synced counterpart,
                    // so the synced tree holds the instance the UI uses.
                    MapModel syncedMapModel = syncedMaps.FirstOrDefault(p => p.Identifier.Equals(renderingMap.Identifier));
                    if (syncedMapModel != null)
                    {
                        FileSyncHelper.ReplaceMapWithNewMap(syncedMapModel, renderingMap, true);
                    }
                }
            }
        }

        /// <summary>
        /// Completion of the save and upload step. On success it optionally copies upload state to
        /// the rendered tree, clears local deletion records, reports success, resets the conflict
        /// flag and issues a new AutoSyncCode. _syncRunning is cleared only after syncSucceed
        /// returns, so a sync started from inside that callback is refused.
        /// </summary>
        private void SaveAndUploadSyncData(MapModel localRootMap, SyncCompareResultModel compareResultModel, SyncSucceedCallback syncSucceed, SyncFailedCallback syncFailed)
        {
            SaveAndUpload(localRootMap, compareResultModel, (TaskStatusCode statusCode, bool needLogin, string erroMsg) =>
             {
                 try
                 {
                     if (statusCode == TaskStatusCode.Success)
                     {
                         // Maps saved to the recycle store mean the file tree view needs
                         // redrawing.
                         bool needRenderTreeNode = compareResultModel.NeedSaveRecycleMaps.Count > 0;
                         // When the cloud changed nothing, the rendered tree is not rebuilt, so
                         // the upload bookkeeping is copied onto it directly.
                         if (!compareResultModel.CloudUpdateExist)
                         {
                             UpdateSyncedFilesInfo(compareResultModel.NeedUploadMaps);
                         }
                         CheckRelationship(localRootMap, compareResultModel);
                         TopFileDeleteManager.GetInstance().ClearRecords();
                         SyncSucceedResult syncSucceedResult = new SyncSucceedResult(localRootMap, NeedReRenderMap, compareResultModel.CloudUpdateExist, needRenderTreeNode);
                         syncSucceed?.Invoke(syncSucceedResult);
                         IsConflictExist = false;
                         AutoSyncCode = Guid.NewGuid().ToString();
                         _syncRunning = false;
                     }
                     else
                     {
                         SyncFailed(LanguageHelper.GetValue("AutosyncFailedSaveUploadData"), statusCode, syncFailed);
                         _syncRunning = false;
                     }
                 }
                 catch (Exception e)
                 {
                     Logger.LogException("自动同步失败！", e);
                     SyncFailed(LanguageHelper.GetValue("AutoSyncError"), TaskStatusCode.UnknowError, syncFailed);
                     _syncRunning = false;
                 }
             }, true);
        }

        /// <summary>
        /// Order: de-duplicate the work lists, detach locally deleted top maps, save cloud data
        /// locally, recycle cloud top maps, upload, then verify the upload response. The callback
        /// is the only way results are reported.
        /// </summary>
        private void SaveAndUpload(MapModel localRootMap, SyncCompareResultModel compareResultModel, FileSyncCallback callback, bool isAutoSync = true)
        {
            try
            {
                compareResultModel.Disctinct();
                MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL);
                NodeRepository nodeRepository = new NodeRepository(DatabaseType.LOCAL);
                RecycleRepository recycleRepository = new RecycleRepository(DatabaseType.LOCAL_RECYCLE);
                if (!DeleteLocalTopMapIfNeed(localRootMap, compareResultModel))
                {
                    callback?.Invoke(TaskStatusCode.FailedDeleteFile, false, LanguageHelper.GetValue("FailedDeleteFileLocal"));
                }
                SaveCloudData2Local(compareResultModel, (TaskStatusCode statusCode) =>
                {
                    if (statusCode == TaskStatusCode.Success)
                    {
                        List<MapModel> conflictMaps = new List<MapModel>();
                        if (compareResultModel.NeedUploadMaps != null)
                        {
                            foreach (MapModel map in compareResultModel.NeedUploadMaps)
                            {
                                if (map.ModifyPriority == ModifyPriority.Hight)
                                {
                                    conflictMaps.AddRange(compareResultModel.NeedUploadMaps);
                                }
                            }
                        }
                        conflictMaps = conflictMaps.Distinct(new MapComparer()).ToList();
                        // With nothing to upload the run succeeds here without contacting the
                        // server again.
                        if (compareResultModel.NeedUploadMaps.Count == 0)
                        {
                            callback?.Invoke(TaskStatusCode.Success, false, LanguageHelper.GetValue("DataSyncSucceeded"));
                            return;
                        }
                        // The full local map list is passed so that local copies of maps under a
                        // recycled cloud top map can be queued for upload.
                        if (!DeleteCloudTopMapIfNeed(localRootMap.GetAllMapModel(), compareResultModel))
                        {
                            callback?.Invoke(TaskStatusCode.FailedDeleteFile, false, LanguageHelper.GetValue("FailedDeleteFileCloud"));
                            return;
                        }
                        UploadLocalData2Cloud(compareResultModel.NeedUploadMaps, out DataUploadResult dataUploadResult);
                        string userEmail = dataUploadResult.UserEmail;
                        string uploadTime = dataUploadResult.UploadTime;
                        // The upload counts as successful only if the server reports success, the
                        // same user is still online, and an upload time came back; a missing
                        // upload time means no new version was recorded.
                        if (!dataUploadResult.Success || User.Instance == null || !User.Instance.isOnline || ((!string.IsNullOrEmpty(userEmail) && User.Instance.Email != userEmail) || string.IsNullOrEmpty(uploadTime)))
                        {
                            callback?.Invoke(TaskStatusCode.FailedDeleteFile, false, LanguageHelper.GetValue("DataSyncFailed"));
                            Logger.LogInfo("自动同步失败，因为云端未返回更新版本号", null);
                            return;
                        }
                        callback?.Invoke(TaskStatusCode.Success, false, LanguageHelper.GetValue("DataSyncSucceeded"));
                    }
                    else
                    {
                        callback?.Invoke(statusCode, false, LanguageHelper.GetValue("DataSyncFailed"));
                        Logger.LogInfo("自动同步失败，因为保存云端数据到本地失败", null);
                    }
                });
            }
            catch (Exception e)
            {
                callback?.Invoke(TaskStatusCode.UnknowError, false, LanguageHelper.GetValue("DataSyncFailed"));
                Logger.LogException("自动同步出错！", e);
            }
        }

        /// <summary>
        /// Writes downloaded cloud data locally. Maps for the recycle store are saved first, and if
        /// that fails the callback gets FailedSaveFile before the main database is touched. The
        /// remaining maps and all their nodes are then saved in one transaction on the UI thread.
        /// Nothing to save gives Success at once.
        /// </summary>
        protected void SaveCloudData2Local(SyncCompareResultModel compareResultModel, ResultCallback callback)
        {
            if (compareResultModel.NeedSaveMaps.Count == 0 && compareResultModel.NeedSaveRecycleMaps.Count == 0)
            {
                callback?.Invoke(TaskStatusCode.Success);
                return;
            }

            try
            {
                if (compareResultModel.NeedSaveRecycleMaps.Count > 0)
                {
                    List<MapModel> recycleMaps = compareResultModel.NeedSaveRecycleMaps.Distinct(new MapComparer()).ToList();
                    if (!SaveData2Recycle(recycleMaps))
                    {
                        callback?.Invoke(TaskStatusCode.FailedSaveFile);//"保存已经删除的数据到回收站失败！"
                        return;
                    }
                }

                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL);
                        NodeRepository nodeRepository = new NodeRepository(DatabaseType.LOCAL);

                        if (compareResultModel.NeedSaveMaps.Count > 0)
                        {
                            List<NodeModel> nodes = new List<NodeModel>();
                            foreach (MapModel map in compareResultModel.NeedSaveMaps)
                            {
                                List<NodeModel> nodeList = map.NodeModels.ToList();
                                nodes.AddRange(nodeList);
                                // Maps still queued for upload, and conflict copies, keep their
                                // modified state; every other saved map is marked as in sync
                                // before it is written.
                                if (!compareResultModel.NeedUploadMaps.Contains(map) && !map.IsConflictFile)
                                {
                                    ClearMapModifyState(map);
                                }
                            }
                            List<NodeModel> cloudImageNodeModels = new List<NodeModel>();
                            foreach (MapModel m in RenderingRootMap?.GetAllMapModel())
                            {
                                cloudImageNodeModels.AddRange(m.GetNodeModels());
                            }
                            List<NodeModel> cloudImageNodes = cloudImageNodeModels.FindAll(p => p.NodeType == MMNodeType.IMAGE);

                            //处理云端图片上传成功的状态
                            foreach (NodeModel nodeModel in nodes.FindAll(p => p.NodeType == MMNodeType.IMAGE))
                            {
                                NodeModel cloudNode = cloudImageNodes.FirstOrDefault(n => n.Identifier.Equals(nodeModel.Identifier));
                                if (cloudNode != null)
                                {
                                    nodeModel.NodeImageUploaded = cloudNode.NodeImageUploaded;
                                }
                            }

                            mapRepository.SaveToDatabase(compareResultModel.NeedSaveMaps);
                            nodeRepository.SaveToDatabase(nodes);
                        }
                    }, success =>
                    {
                        // The callback reports the transaction's outcome, so Success means the
                        // maps and nodes were committed.
                        if (success)
                        {
                            callback?.Invoke(TaskStatusCode.Success);
                        }
                        else
                        {
                            callback?.Invoke(TaskStatusCode.FailedSaveFile);
                        }
                    }, true);
                });
            }
            catch (Exception e)
            {
                Logger.LogException("保存云端数据出错！", e);
                callback?.Invoke(TaskStatusCode.UnknowError);
            }
        }

        /// <summary>
        /// 删除云端文件
        /// </summary>
        /// <returns></returns>
        protected bool DeleteCloudTopMapIfNeed(List<MapModel> allLocalMaps, SyncCompareResultModel compareResultModel)
        {
            // Only cloud-side maps that are direct children of the root are recycled on the
            // server. Each map in such a subtree that also exists locally, matched by identifier,
            // is queued for upload. With no delete entries, or none that qualify, the result stays
            // true.
            bool isSuccess = true;
            if (compareResultModel.NeedDeleteMaps.Count > 0)
            {
                List<MapModel> temp = compareResultModel.NeedDeleteMaps.Distinct(new MapComparer()).ToList().FindAll(s => s.IsCloudFile);
                List<string> needUploadMapIds = new List<string>();
                foreach (MapModel map in temp)
                {
                    if (!string.IsNullOrEmpty(map.ParentId) && map.ParentId.Equals(MapModel.DefaultRootFileID))
                    {
                        needUploadMapIds.Add(map.identifier);
                        foreach (MapModel cloudMap in map.GetAllMapModel())
                        {
                            MapModel localMap = allLocalMaps.Find(s => s.identifier.Equals(cloudMap.identifier));
                            if (localMap != null)
                            {
                                compareResultModel.AddNeedUploadMap(localMap);
                            }
                        }
                    }
                }
                if (needUploadMapIds.Count > 0)
                {
                    ServerHelp serverHelp = new ServerHelp();
                    isSuccess = serverHelp.RecycleCloudData(needUploadMapIds);
                    if (!isSuccess)
                    {
                        Logger.LogWarn("删除云端文件失败！", null);
                    }
                }
            }
            return isSuccess;
        }

        protected bool DeleteLocalTopMapIfNeed(MapModel localRootMap, SyncCompareResultModel compareResultModel)
        {
            // Handles the local side of NeedDeleteMaps. Non-cloud top-level maps are detached from
            // the local root's child lists, and the root is queued for saving so the new child
            // list is stored. Their content goes to the recycle store through NeedSaveRecycleMaps.
            bool isSuccess = true;
            if (compareResultModel.NeedDeleteMaps.Count > 0)
            {
                try
                {
                    List<MapModel> temp = compareResultModel.NeedDeleteMaps.Distinct(new MapComparer()).ToList().FindAll(s => !s.IsCloudFile);
                    foreach (MapModel map in temp)
                    {
                        if (!string.IsNullOrEmpty(map.ParentId) && map.ParentId.Equals(MapModel.DefaultRootFileID))
                        {
                            // The lookup runs on a List copy, and the removal is made on the live
                            // collections of the root.
                            MapModel deleMap = localRootMap.ChildFileModels.ToList().Find(s => s.identifier.Equals(map.identifier));
                            if (deleMap != null)
                            {
                                localRootMap.ChildFileModels.Remove(deleMap);
                                localRootMap.ChildIds.Remove(deleMap.identifier);
                                compareResultModel.NeedSaveMaps.Add(localRootMap);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("断开本地文件关系出错！", e);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Uploads maps and their nodes. With no maps, dataUploadResult is a new empty result and
        /// nothing is sent. Only CHART maps contribute nodes, read from the repository when
        /// RootNodeModel is not loaded and from memory otherwise.
        /// </summary>
        protected void UploadLocalData2Cloud(List<MapModel> needUploadMaps, out DataUploadResult dataUploadResult)
        {
            if (needUploadMaps == null || !needUploadMaps.Any())
            {
                dataUploadResult = new DataUploadResult();
                return;
            }
            needUploadMaps = needUploadMaps.Distinct(new MapComparer()).ToList();

            NodeRepository nodeRepository = new NodeRepository(DatabaseType.LOCAL);
            List<NodeModel> needUploadNodes = new List<NodeModel>();

            int imageMaxSize = Convert.ToInt32(ConfigHelper.GetImageMaxSize());
            foreach (MapModel map in needUploadMaps)
            {
                if (map.FileType == MMMapType.CHART)
                {
                    if (map.RootNodeModel == null)
                    {
                        List<NodeModel> nodes = nodeRepository.GetNodeModelsByMap(map);
                        needUploadNodes.AddRange(nodes);
                    }
                    else
                    {
                        List<NodeModel> nodes = map.GetNodeModels().ToList();
                        needUploadNodes.AddRange(nodes);
                    }
                }
            }
            
            UploadDataInfo uploadDataInfo = new UploadDataInfo();
            uploadDataInfo.MapModels.AddRange(needUploadMaps);
            uploadDataInfo.NodeModels.AddRange(needUploadNodes);
            // The version read with the cloud list in RequestCloudFileList is sent back with the
            // upload.
            uploadDataInfo.modifyPriority = SyncVersion;
            ServerSessionUtil.UploadFileData(User.Instance, uploadDataInfo, out dataUploadResult);
            var userEmail = dataUploadResult.UserEmail;
            var uploadTime = dataUploadResult.UploadTime;
            if (dataUploadResult.Success)
            {
                // After a successful upload that returned an upload time, each uploaded map gets
                // that time and loses its conflict mark. Its modified state is cleared only if it
                // was not edited after DataUploadStartTime.
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrEmpty(uploadTime))
                    {
                        List<MapModel> tempMaps = RenderingRootMap.GetAllMapModel();
                        foreach (MapModel map in needUploadMaps)
                        {
                            map.UploadTime = uploadTime;
                            map.IsConflictFile = false;
                            int modifyResult = Utils.CompareDateTime(map.ModifyTime, DataUploadStartTime);
                            bool isClearMapState = false;
                            // Example: DataUploadStartTime 10:00. A map modified at 09:59 is
                            // cleared. If its rendered counterpart was modified at 10:01, the
                            // counterpart only gets the new upload time, and the map also keeps
                            // its modified state so the later edit is synced next time.
                            if (modifyResult <= 0 || string.IsNullOrEmpty(DataUploadStartTime))
                            {
                                isClearMapState = true;
                                if (tempMaps.Count > 0)
                                {
                                    MapModel targetMap = tempMaps.Find(s => s.Identifier.Equals(map.Identifier));
                                    if (targetMap != null && targetMap != map)
                                    {
                                        targetMap.UploadTime = map.UploadTime;
                                        targetMap.IsConflictFile = false;
                                        if (Utils.CompareDateTime(targetMap.ModifyTime, DataUploadStartTime) <= 0 || string.IsNullOrEmpty(DataUploadStartTime))
                                        {
                                            ClearMapModifyState(targetMap);
                                        }
                                        else
                                        {
                                            isClearMapState = false;
                                        }
                                    }
                                }
                            }
                            if (isClearMapState)
                            {
                                ClearMapModifyState(map);
                            }
                        }
                        // The open map may be a separate object from the uploaded one, so it is
                        // stamped and cleared by the same time rule.
                        MapModel renderingMapModel = null;
                        if (RenderingMap != null)
                        {
                            renderingMapModel = needUploadMaps.FirstOrDefault(p => p.Identifier.Equals(RenderingMap?.Identifier));
                        }
                        if (renderingMapModel != null)
                        {
                            RenderingMap.UploadTime = uploadTime;
                            RenderingMap.IsConflictFile = false;
                            if (Utils.CompareDateTime(RenderingMap.ModifyTime, DataUploadStartTime) <= 0)
                            {
                                ClearMapModifyState(RenderingMap);
                            }
                        }

                        // Image nodes are handed to ImageUploader, the updated maps are stored in
                        // a local transaction, and FileUploadSuccessEvent announces the upload.
                        MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL);
                        List<NodeModel> imageNodeList = needUploadNodes.FindAll(p => p.NodeType == MMNodeType.IMAGE);
                        ImageUploader.GetInstance().UploadImages2Cloud(imageNodeList, false);
                        DataInstanceManager.DataTransactionChangeAction(() =>
                        {
                            mapRepository.SaveToDatabase(needUploadMaps);
                        }, null, false);
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FileUploadSuccessEvent>().Publish(true);
                    }
                });
            }
        }

        /// <summary>
        /// Stores deleted top maps and their subtrees in the recycle databases, with one
        /// RecycleRecord per top map. An empty list counts as success. Cloud CHART maps arriving
        /// without nodes are logged as an error but still stored.
        /// </summary>
        private bool SaveData2Recycle(List<MapModel> mapModels)
        {
            if (mapModels == null || mapModels.Count == 0)
            {
                return true;
            }

            MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL_RECYCLE);
            NodeRepository nodeRepository = new NodeRepository(DatabaseType.LOCAL);
            List<MapModel> mapList = new List<MapModel>();
            List<RecycleRecord> recordList = new List<RecycleRecord>();

            foreach (MapModel map in mapModels)
            {
                if (!map.IsCloudFile)
                {
                    foreach (MapModel subMap in map.GetAllMapModel())
                    {
                        if (subMap.RootNodeModel == null)
                        {
                            nodeRepository.GetNodeModelsByMap(subMap);
                        }
                    }
                }
                else if ((map.FileType == MMMapType.CHART) && map.RootNodeModel == null)
                {
                    Logger.LogError("从云端下载的文件没有节点信息！", null);
                }
                // Each top map goes into the recycle store as the tree returned by
                // AddPrefixForMapModelRecursion with a newly generated prefix; all maps of that
                // tree are saved, and the record is built from its root.
                MapModel tempMap = MapRepository.AddPrefixForMapModelRecursion(map, MapRepository.GeneratePrefix());
                List<MapModel> allMaps = tempMap.GetAllMapModel();
                mapList.AddRange(allMaps);
                RecycleRecord record = new RecycleRecord(tempMap);
                recordList.Add(record);
            }

            List<NodeModel> nodes = new List<NodeModel>();
            foreach (MapModel map in mapList)
            {
                List<NodeModel> nodeList = map.NodeModels.ToList();
                nodes.AddRange(nodeList);
                // Recycled maps are stored with no pending modification, so they never appear as
                // local changes.
                map.ModifyPriority = ModifyPriority.None;
                map.FileModifyPriority = ModifyPriority.None;
                map.ModifyTime = null;
            }
            mapRepository.SaveToDatabase(mapList);
            NodeRepository nodeRecycleRepository = new NodeRepository(DatabaseType.LOCAL_RECYCLE);
            nodeRecycleRepository.SaveToDatabase(nodes);
            RecycleRepository recycleRepository = new RecycleRepository(DatabaseType.LOCAL_RECYCLE);
            // The result is whatever the SaveToDatabase callback sets before that call returns; if
            // the callback has not run by then, the method returns false.
            bool success = false;
            recycleRepository.SaveToDatabase(recordList, (bool success1) =>
            {
                success = success1;
            });
            return success;
        }

        /// <summary>
        /// Copies upload time, modify time and both priorities from each uploaded map onto the
        /// rendered map with the same Identifier; maps absent from the rendered tree are skipped.
        /// </summary>
        protected void UpdateSyncedFilesInfo(List<MapModel> uploadMaps)
        {
            if (uploadMaps != null)
            {
                List<MapModel> maps = RenderingRootMap.GetAllMapModel();
                foreach (MapModel uploadMap in uploadMaps)
                {
                    MapModel localMap = maps.FirstOrDefault(p => p.Identifier.Equals(uploadMap.Identifier));
                    if (localMap != null)
                    {
                        localMap.UploadTime = uploadMap.UploadTime;
                        localMap.ModifyTime = uploadMap.ModifyTime;
                        localMap.ModifyPriority = uploadMap.ModifyPriority;
                        localMap.FileModifyPriority = uploadMap.FileModifyPriority;
                    }
                }
            }
        }

        /// <summary>
        /// Gates run in order: sync busy or disabled, an open conflict when the caller does not
        /// choose a handling type, then an offline user, which also opens the login view. Each
        /// rejection is reported as SyncForbidden.
        /// </summary>
        private bool CheckIsSyncEnable(bool needCheckConflict, SyncFailedCallback syncFailed)
        {
            if (!IsSyncEnabled())
            {
                SyncFailed("系统繁忙，暂时无法同步", TaskStatusCode.SyncForbidden, syncFailed);
                return false;
            }
            if ((IsConflictExist && needCheckConflict))
            {
                SyncFailed(LanguageHelper.GetValue("DealTrySync"), TaskStatusCode.SyncForbidden, syncFailed);
                return false;
            }
            if (!User.Instance.isOnline)
            {
                SyncFailed("用户已退出登录，请登录后重试", TaskStatusCode.SyncForbidden, syncFailed);
                UserAccountHelper.DefaultAccount.ShowLoginView(LoginOrRegistrationOperation.Source.CheckFileSynchronization, false, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reports the failure only; callers clear _syncRunning themselves.
        /// </summary>
        private void SyncFailed(string message, TaskStatusCode taskStatusCode, SyncFailedCallback syncFailed)
        {
            SyncFailedResult syncFailedResult = new SyncFailedResult(taskStatusCode, message, true);
            if (syncFailed != null)
            {
                syncFailed(syncFailedResult);
            }
        }

        /// <summary>
        /// Runs the sync pipeline up to the comparison to list conflicts, without saving or
        /// uploading. Each conflict pair is marked, and the ConflictMaps dictionary is returned
        /// with Success. It holds _syncRunning for its duration, so it cannot overlap a sync.
        /// </summary>
        public void RequestConfictFiles(ConflictRequestCallBack callBack)
        {
            if (!IsSyncEnabled())
            {
                callBack?.Invoke(null, TaskStatusCode.SyncForbidden);
                return;
            }
            _syncRunning = true;
            InitSyncTime();
            try
            {
                // Checked on the caller's thread before any background work, so an offline user
                // gets NeedLogIn at once.
                if (!User.Instance.isOnline)
                {
                    callBack?.Invoke(null, TaskStatusCode.NeedLogIn);
                    _syncRunning = false;
                    return;
                }
                Task.Run(() =>
                {
                    try
                    {
                        MapModel cloudRootMap;
                        List<MapModel> cloudMaps;
                        DataRequestResult requestResult;
                        RequestCloudFileList(out cloudRootMap, out cloudMaps, out requestResult);
                        string requestResultStateCode = requestResult.State;
                        if (!requestResultStateCode.Equals("200"))
                        {
                            if (requestResultStateCode.Equals("204") || requestResultStateCode.Equals("205") || requestResultStateCode.Equals("206"))
                            {
                                callBack?.Invoke(null, TaskStatusCode.NeedLogIn);
                            }
                            else
                            {
                                callBack?.Invoke(null, TaskStatusCode.Fail);
                            }

                            _syncRunning = false;
                            return;
                        }
                        // Passing null means only the running flag is cleared there; the NeedLogIn
                        // result is reported here instead.
                        if (!CheckUserIsOnline(null))
                        {
                            callBack?.Invoke(null, TaskStatusCode.NeedLogIn);
                            return;
                        }

                        if (!RemoveCloudTopMapsIfDeleteByLocal(cloudRootMap))
                        {
                            callBack?.Invoke(null, TaskStatusCode.Fail);
                            _syncRunning = false;
                            return;
                        }
                        FileSyncStartTime = Utils.GetCurrentTimeStamp();
                        MapModel localRootMap = ORMDataManager.GetInstance().GetORMMapModel(true);
                        if (localRootMap == null)
                        {
                            callBack?.Invoke(null, TaskStatusCode.LocalFileListError);
                            _syncRunning = false;
                            return;
                        }
                        // A new compare model keeps its default ConflictHandleType, because this
                        // request only lists conflicts and applies no resolution.
                        SyncCompareResultModel compareResultModel = new SyncCompareResultModel();
                        RemoveLocalTopMapsIfDeleteByCloud(localRootMap, compareResultModel, (object result) =>
                        {
                            if (result is bool && (bool)result)
                            {
                                List<MapModel> syncedMaps = localRootMap.GetAllMapModel();
                                FileSyncComparator.CompareLocalAndCloudFile(localRootMap, cloudRootMap, compareResultModel);
                                foreach (var conflictMap in compareResultModel.ConflictMaps)
                                {
                                    FileSyncConflictHandler.SetFileConflictState(conflictMap.Key, conflictMap.Value, compareResultModel);
                                }
                                // Unlike the sync success path, the running flag is cleared before
                                // the callback, so the caller may start a resolving sync from
                                // inside it.
                                _syncRunning = false;
                                callBack?.Invoke(compareResultModel.ConflictMaps, TaskStatusCode.Success);
                            }
                            else
                            {
                                callBack?.Invoke(null, TaskStatusCode.Fail);
                                _syncRunning = false;
                            }
                            return true;
                        });
                    }
                    catch (Exception e)
                    {
                        callBack?.Invoke(null, TaskStatusCode.UnknowError);
                        Logger.LogException("自动同步中出错！", e);
                        _syncRunning = false;
                    }
                });
            }
            catch (Exception e)
            {
                callBack?.Invoke(null, TaskStatusCode.UnknowError);
                Logger.LogException("自动同步中出错！", e);
                _syncRunning = false;
            }
        }

        /// <summary>
        /// Fetches the cloud file list and builds its tree. The outputs start as null and an empty
        /// list, and stay that way if the server returns no file data. An exception sets the state
        /// to "500", so callers take their Fail branch.
        /// </summary>
        public void RequestCloudFileList(out MapModel cloudRootMap, out List<MapModel> cloudMaps, out DataRequestResult dataRequestResult)
        {
            cloudRootMap = null;
            cloudMaps = new List<MapModel>();
            try
            {
                CloudDataInfo cloudDataInfo = ServerSessionUtil.RequestDataInfoList(User.Instance, out dataRequestResult, false);
                if (cloudDataInfo != null && cloudDataInfo.tfiles != null)
                {
                    cloudMaps = cloudDataInfo.tfiles.ToModelList();
                    // Remembered for UploadLocalData2Cloud, which sends it back with the next
                    // upload.
                    SyncVersion = cloudDataInfo.modifyPriority;
                    cloudRootMap = SyncDataRelationbuilder.RebuildRelationship(cloudMaps, null);
                    if (cloudRootMap != null)
                    {
                        cloudRootMap.SetCloudFileInfo(true);
                    }
                }
            }
            catch (Exception ex)
            {
                dataRequestResult = new DataRequestResult() { State = "500" };
                Logger.LogException("请求并组装云端文件列表时出错！", ex);
            }
        }

        /// <summary>
        /// Returns false only when no handling type is set and conflicts remain after
        /// SetFileConflictState filters them. In that case the rendered tree is marked, Conflict is
        /// reported, IsConflictExist is set and the run stops. With a chosen handling type,
        /// conflicts are resolved and top maps that exist on one side only are queued for deletion
        /// and recycling.
        /// </summary>
        private bool ConfilctFileMark(MapModel localRootMap, MapModel cloudRootMap, SyncCompareResultModel compareResultModel, SyncFailedCallback syncFailed)
        {
            if (compareResultModel.ConflictMaps != null && compareResultModel.ConflictMaps.Count > 0)
            {
                if (compareResultModel.ConflictHandleType == FileSyncConflictHandleType.None)
                {
                    // Enumerates a copy of the dictionary so pairs that SetFileConflictState
                    // rejects can be removed from the original during the loop.
                    Dictionary<MapModel, MapModel> tempMaps = new Dictionary<MapModel, MapModel>(compareResultModel.ConflictMaps);
                    foreach (var conflictMap in tempMaps)
                    {
                        if (!FileSyncConflictHandler.SetFileConflictState(conflictMap.Key, conflictMap.Value, compareResultModel))
                        {
                            compareResultModel.ConflictMaps.Remove(conflictMap.Key);
                        }
                    }
                    if (compareResultModel.ConflictMaps != null && compareResultModel.ConflictMaps.Count > 0)
                    {
                        if (RenderingRootMap != null)
                        {
                            SyncDataRelationbuilder.SetConflictFileState(RenderingRootMap, compareResultModel);
                        }
                        SyncFailed("同步内容冲突！", TaskStatusCode.Conflict, syncFailed);
                        IsConflictExist = true;
                        _syncRunning = false;
                        return false;
                    }
                }
                else if (compareResultModel.ConflictHandleType == FileSyncConflictHandleType.UseLocal)
                {
                    CheckRelationship(localRootMap, compareResultModel);
                    FileSyncConflictHandler.HandleConflictWithHandleTypeLocal2(compareResultModel);
                    CheckRelationship(localRootMap, compareResultModel);
                    //用户选择保留本地文件时，将只存在于云端的文件删除。
                    if (cloudRootMap != null && localRootMap != null)
                    {
                        foreach (MapModel cloudTopMap in cloudRootMap.ChildFileModels)
                        {
                            if (localRootMap.ChildFileModels.ToList().Find(s => s.identifier.Equals(cloudTopMap.identifier)) == null)
                            {
                                compareResultModel.NeedDeleteMaps.Add(cloudTopMap);
                                compareResultModel.NeedSaveRecycleMaps.Add(cloudTopMap);
                            }
                        }
                    }
                }
                else
                {
                    FileSyncConflictHandler.HandleConflictWithHandleTypeCloud2(compareResultModel);
                    //用户选择保留云端文件时，将只存在于本地的文件删除。
                    if (cloudRootMap != null && localRootMap != null)
                    {
                        // The reverse case: local top maps missing from the cloud are queued for
                        // deletion and recycling; these are non-cloud maps, so
                        // DeleteLocalTopMapIfNeed detaches them from the local root.
                        foreach (MapModel localTopMap in localRootMap.ChildFileModels)
                        {
                            if (cloudRootMap.ChildFileModels.ToList().Find(s => s.identifier.Equals(localTopMap.identifier)) == null)
                            {
                                compareResultModel.NeedDeleteMaps.Add(localTopMap);
                                compareResultModel.NeedSaveRecycleMaps.Add(localTopMap);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads node data for every distinct cloud map to be saved or recycled. With none, the
        /// callback runs synchronously with Success. Otherwise CloudDataTransMg reports Success or
        /// Fail, and an exception while starting the request gives UnknowError.
        /// </summary>
        private void RequestNodesForMaps(SyncCompareResultModel compareResultModel, ResultCallback callback)
        {
            try
            {
                List<MapModel> requestCloudMaps = new List<MapModel>();
                requestCloudMaps.AddRange(compareResultModel.NeedSaveCloudMaps);
                requestCloudMaps.AddRange(compareResultModel.NeedSaveCloudRecycleMaps);
                requestCloudMaps = requestCloudMaps.Distinct(new MapComparer()).ToList();
                if (requestCloudMaps.Count == 0)
                {
                    callback?.Invoke(TaskStatusCode.Success);
                }
                else
                {
                    CloudDataTransMg.GetInstance().RequestCloudMapData(requestCloudMaps, (bool success, DataRequestResult dataRequestResult) =>
                    {
                        if (success)
                        {
                            callback?.Invoke(TaskStatusCode.Success);
                        }
                        else
                        {
                            callback?.Invoke(TaskStatusCode.Fail);
                            Logger.LogError("自动同步请求云端文件数据出错", null);
                        }
                    }, null, true);
                }
            }
            catch (Exception e)
            {
                callback?.Invoke(TaskStatusCode.UnknowError);
                Logger.LogException("自动同步下载云端文件节点并解决冲突时出错！", e);
            }
        }

        /// <summary>
        /// Marks a map as in sync: both priorities reset, ModifyTime cleared, and its nodes dropped
        /// from the modified-check pool. A null map is ignored.
        /// </summary>
        protected void ClearMapModifyState(MapModel map)
        {
            if (map != null)
            {
                map.ModifyPriority = ModifyPriority.None;
                map.FileModifyPriority = ModifyPriority.None;
                map.ModifyTime = null;
                FileModifyCheckManager.GetInstance().RemoveNodesFromModifiedCheckPool(map);
            }
        }

        private void CheckRelationship(MapModel rootMap, SyncCompareResultModel compareResultModel)
        {
        }
    }
}
