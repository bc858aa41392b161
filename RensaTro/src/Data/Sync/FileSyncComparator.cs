/*
 * Compares a local tree of MapModel nodes with a cloud tree and fills a shared
 * SyncCompareResultModel with nodes to save locally, nodes to upload, nodes for the recycle list
 * and conflict pairs. CompareLocalAndCloudFile handles an empty side first. It then uses
 * CheckTopListSameOrNot to decide whether to pair top-level folders itself
 * (CompareTopFileWhileTopListSame) or to start CompareFile from the two roots. CompareFile picks
 * one of three branches from the sign of the UploadTime comparison, and each branch calls
 * CompareFile again for children matched by identifier. Some checks read lists filled earlier in
 * the same walk, so parents must be visited before their children. The two conflict methods are
 * separate recursive walks that look counterparts up in flat lists.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// Holds no state of its own; every decision is written into the SyncCompareResultModel passed
    /// down through each call.
    /// </summary>
    public class FileSyncComparator
    {
        /// <summary>
        /// Entry point. Empty or null trees are handled here, so the methods further down can
        /// assume both roots have at least one top-level child.
        /// </summary>
        public static void CompareLocalAndCloudFile(MapModel localRootMap, MapModel cloudRootMap, SyncCompareResultModel compareResultModel)
        {
            if (localRootMap == null && cloudRootMap == null)
                return;
            // A null local root and a root without children count the same: the local side is
            // treated as empty.
            if ((localRootMap == null) || (localRootMap.ChildFileModels == null || localRootMap.ChildFileModels.Count == 0))
            {
                if (cloudRootMap != null)
                {
                    List<MapModel> tempMaps = cloudRootMap.GetAllMapModel();
                    // A flattened cloud list with exactly one entry queues nothing. With two or
                    // more entries, every entry is queued for saving and the cloud-update flag is
                    // set.
                    int maxCount = 1;
                    if (tempMaps.Count > maxCount)
                    {
                        compareResultModel.NeedSaveMaps.AddRange(tempMaps);
                        compareResultModel.CloudUpdateExist = true;
                    }
                }
                return;
            }

            // Mirror of the previous case for an empty cloud side. The whole local list is queued
            // for upload, and the cloud-update flag is left untouched.
            if ((cloudRootMap == null) || (cloudRootMap.ChildFileModels == null || cloudRootMap.ChildFileModels.Count == 0))
            {
                if (localRootMap != null)
                {
                    List<MapModel> tempMaps = localRootMap.GetAllMapModel();
                    int maxCount = 1;
                    if (tempMaps.Count > maxCount)
                    {
                        compareResultModel.NeedUploadMaps.AddRange(tempMaps);
                    }
                }
                return;
            }

            //首次同步要特殊处理
            if (CheckTopListSameOrNot(localRootMap, cloudRootMap))
            {
                // Top-level folders line up, so each top-level folder is compared as a pair and
                // the first sync can run without a root-to-root walk.
                CompareTopFileWhileTopListSame(localRootMap, cloudRootMap, compareResultModel);
                return;
            }

            // Top-level lists disagree, so the comparison starts at the two roots. Argument order
            // is cloud first, then local.
            CompareFile(cloudRootMap, localRootMap, compareResultModel);
        }

        /// <summary>
        /// Returns false when a top-level folder missing from the other side's top level is found
        /// anywhere in the other tree, or when any of its descendants is. Example: cloud top folder
        /// A is absent from local's top list, but a node with A's identifier sits under local
        /// folder B, so the result is false. Folders that are wholly new to one side leave the
        /// result true.
        /// </summary>
        private static bool CheckTopListSameOrNot(MapModel localRootMap, MapModel cloudRootMap)
        {
            var localAllMaps = localRootMap.GetAllMapModel();
            var cloudAllMaps = cloudRootMap.GetAllMapModel();

            foreach (var cloudTopMap in cloudRootMap.ChildFileModels)
            {
                // Only the direct children of the local root are searched here; the whole-tree
                // search follows only when this finds nothing.
                var item = localRootMap.ChildFileModels.ToList().Find((p) => p.identifier.Equals(cloudTopMap.identifier));
                if (item == null || cloudTopMap == null)
                {
                    // The top folder itself appears deeper in the local tree, which means it
                    // moved, so the lists are not considered the same.
                    var len = localAllMaps.Find((p) => p.identifier.Equals(cloudTopMap.identifier));
                    if (len == null)
                    {
                        // Even when the top folder is unknown locally, one known descendant is
                        // enough to return false.
                        foreach (var cloudMap in cloudTopMap.GetAllMapModel())
                        {
                            if (localAllMaps.Find((p) => p.identifier.Equals(cloudMap.identifier)) != null)
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Same test from the local side, against the flattened cloud tree.
            foreach (var localTopMap in localRootMap.ChildFileModels)
            {
                var item = cloudRootMap.ChildFileModels.ToList().Find((p) => p.identifier.Equals(localTopMap.identifier));
                if (item == null && localTopMap != null)
                {
                    var len = cloudAllMaps.Find((p) => p.identifier.Equals(localTopMap.identifier));
                    if (len == null)
                    {
                        foreach (var localMap in localTopMap.GetAllMapModel())
                        {
                            if (cloudAllMaps.Find((p) => p.identifier.Equals(localMap.identifier)) != null)
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs only after CheckTopListSameOrNot returned true. It pairs top-level folders by
        /// identifier, queues cloud-only folders for saving and decides what to upload for
        /// local-only folders.
        /// </summary>
        private static void CompareTopFileWhileTopListSame(MapModel localRootMap, MapModel cloudRootMap, SyncCompareResultModel compareResultModel)
        {
            //比较ModifyTime
            List<MapModel> localAllMaps = localRootMap.GetAllMapModel();
            List<MapModel> cloudAllMaps = cloudRootMap.GetAllMapModel();

            //根节点上传的modify文件确认 - 初始化根节点时使用
            if (!string.IsNullOrEmpty(localRootMap.ModifyTime))
            {
                // A root carrying a ModifyTime is queued for upload before any child is looked at.
                compareResultModel.NeedUploadMaps.Add(localRootMap);
            }
            //经过之前strict逻辑判断，云端和本地一级文件夹列表相同
            //分为三种情况处理：
            //1：同id - 若目前已尝试dfs进入此流程，则一定是云端比较新，双方改动情况未知，正常按照流程走
            //2：云端存在本地不存在的同id文件夹，或者云端存在本地不存在的同id下,但已位于云端本地不一致的文件夹下，从本地删除跟这些云端文件夹，但若id匹配，则加入下载队列
            //3：本地存在云端不存在的同id文件夹，或者本地存在云端不存在的同id下,但已位于云端本地不一致的文件夹下，

            foreach (var cloudTopMap in cloudRootMap.ChildFileModels) //可确保云端一级目录都存在
            {
                //确保一级目录id相同
                var item = localRootMap.ChildFileModels.ToList().Find((p) => p.identifier.Equals(cloudTopMap.identifier));
                // Both sides have this top folder, so the normal recursive comparison runs on the
                // pair.
                if (item != null && cloudTopMap != null)
                {
                    //1
                    CompareFile(cloudTopMap, item, compareResultModel);
                }
                else
                {
                    //2
                    var leftItem = localAllMaps.Find((p) => p.identifier.Equals(cloudTopMap.identifier));
                    // Cloud folder unknown anywhere locally: its whole subtree is queued for
                    // saving and the cloud-update flag is set.
                    if (leftItem == null)
                    {
                        //不属于云端，2-1
                        var cloudMapInfos = cloudTopMap.GetAllMapModel();
                        compareResultModel.NeedSaveMaps.AddRange(cloudMapInfos);
                        compareResultModel.CloudUpdateExist = true;
                    }
                    else
                    {
                        CompareFile(cloudTopMap, leftItem, compareResultModel);
                    }
                }
            }

            //另一部分
            foreach (var localTopMap in localRootMap.ChildFileModels)
            {
                //确保一级目录id不存在
                var item = cloudRootMap.ChildFileModels.ToList().Find((p) => p.identifier.Equals(localTopMap.identifier));
                // Local top folder that the cloud's top level lacks.
                if (item == null && localTopMap != null)
                {
                    //3
                    var leftItem = cloudAllMaps.Find((p) => p.identifier.Equals(localTopMap.identifier));
                    //是否曾经从云端删除，标记为已删除，平时不会出现这种情况，暂时还是不删除
                    if (leftItem == null && !string.IsNullOrEmpty(localTopMap.ModifyTime) && localTopMap.ModifyPriority > 0)
                    {
                        // The whole local subtree is uploaded only if the folder is absent from
                        // the entire cloud tree, has a ModifyTime and has a ModifyPriority above
                        // zero.
                        var localMapInfos = localTopMap.GetAllMapModel();
                        compareResultModel.NeedUploadMaps.AddRange(localMapInfos);
                    }
                    //可能本地是重建出来的空目录
                    else
                    {
                        // In every other case only the local root node is queued, not this child
                        // subtree.
                        compareResultModel.NeedUploadMaps.Add(localRootMap);
                    }
                }
            }
        }

        /// <summary>
        /// Compares one cloud node with its local counterpart, which may be null, and recurses
        /// through the branch methods. A null cloudMap throws at the first check; the catch logs it
        /// and the walk for that node stops.
        /// </summary>
        public static void CompareFile(MapModel cloudMap, MapModel localMap, SyncCompareResultModel compareResultModel)
        {
            try
            {
                // A cloud node without UploadTime queues nothing, and its children are not
                // visited.
                if (!string.IsNullOrEmpty(cloudMap.UploadTime)) //mmr时不更新 无uploadTime
                {
                    if (localMap != null)
                    {
                        //本地文件在之前同步过 uploadTime不为空
                        if (!string.IsNullOrEmpty(localMap.UploadTime))
                        {
                            // A positive result goes to the LocalOld branch, zero to Equal and a
                            // negative result to LocalNew. Because of this check, those three
                            // methods can rely on both UploadTimes being non-empty.
                            if (Utils.CompareDateTime(cloudMap.UploadTime, localMap.UploadTime) > 0)
                            {
                                CompareFileWhenLocalOld(cloudMap, localMap, compareResultModel);
                            }
                            else if (Utils.CompareDateTime(cloudMap.UploadTime, localMap.UploadTime) == 0)
                            {
                                CompareFileWhenEqual(cloudMap, localMap, compareResultModel);
                            }
                            else
                            {
                                CompareFileWhenLocalNew(cloudMap, localMap, compareResultModel);
                            }
                        }
                        else
                        {
                            // Local node was never uploaded: the cloud node goes to the recycle
                            // list and the whole local subtree is queued for upload.
                            compareResultModel.NeedSaveRecycleMaps.Add(cloudMap);
                            var localMapInfos = localMap.GetAllMapModel();
                            compareResultModel.AddNeedUploadMaps(localMapInfos);
                        }
                    }
                    else
                    {
                        // No local counterpart. A child node is downloaded only when its parent is
                        // already in NeedSaveMaps, so parents must be queued before their children
                        // are reached. Nodes without a parent are downloaded directly.
                        if (cloudMap.ParentFileModel != null)
                        {
                            if (!compareResultModel.NeedSaveMaps.Contains(cloudMap.ParentFileModel))
                            { 
                                return;
                            }
                        }
                        // The whole cloud subtree is queued through AddNeedSaveMaps, and the
                        // cloud-update flag is set.
                        var cloudMapInfos = cloudMap.GetAllMapModel();
                        compareResultModel.AddNeedSaveMaps(cloudMapInfos);
                        compareResultModel.CloudUpdateExist = true;
                    }
                }
                else
                {
                    Logger.LogError("文件比对出错，云端文件无uploadTime", null);
                }
            }
            catch (Exception e2)
            {
                Logger.LogException("文件比对出错！", e2);
            }
        }

        /// <summary>
        /// Cloud uploaded later than local. If local has no change of its own (ModifyTime empty, or
        /// equal to UploadTime), the cloud version is taken. Otherwise dealChildByUploadTime
        /// records whether the cloud carries a high-priority change newer than the local upload,
        /// and the local ModifyPriority then selects the branch.
        /// </summary>
        protected static void CompareFileWhenLocalOld(MapModel cloudMap, MapModel localMap, SyncCompareResultModel compareResultModel)
        {
            if (string.IsNullOrEmpty(localMap.ModifyTime) || localMap.UploadTime.Equals( localMap.ModifyTime))
            {
                bool localNewMapCheck = true;
                // The flag starts true and is passed by ref; children are walked only if the
                // helper leaves it true.
                FileSyncHelper.AddFileToNeedSaveMapsList(cloudMap, localMap, compareResultModel, ref localNewMapCheck);
                compareResultModel.CloudUpdateExist = true;
                if (localNewMapCheck)
                {
                    foreach (var subCloudMap in cloudMap.ChildFileModels)
                    {
                        // A missing local child becomes null, which sends it to CompareFile's
                        // no-local-counterpart branch.
                        var tempChildLocalMap = localMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subCloudMap.Identifier));
                        CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                    }
                }
            }
            else
            {
                bool dealChildByUploadTime = false;
                // Needs a non-empty CloudHightPriorityModifyTime that is later than the local
                // UploadTime. An empty value always leaves the flag false.
                if (!String.IsNullOrEmpty(cloudMap.CloudHightPriorityModifyTime) && Utils.CompareDateTime(cloudMap.CloudHightPriorityModifyTime, localMap.UploadTime) > 0)
                {
                    dealChildByUploadTime = true;
                    compareResultModel.CloudUpdateExist = true;
                }

                // Local folder contents changed.
                if (localMap.ModifyPriority == ModifyPriority.DirContentModify)
                {
                    if (dealChildByUploadTime)
                    {
                        // A file edited on both sides becomes a conflict, recorded once per cloud
                        // node. If the node is already a key in ConflictMaps, nothing more happens
                        // for it.
                        if (cloudMap.FileType == MMMapType.File)
                        {
                            if (!compareResultModel.ConflictMaps.Keys.Contains(cloudMap))
                            {
                                RecordConflictFile(cloudMap, localMap, compareResultModel);

                                compareResultModel.CloudUpdateExist = true;

                                return;
                            }
                        }
                        else
                        {
                            // Folder contents still match (per IsGroupContentSame): the local
                            // folder is uploaded and the children are compared one by one.
                            if (FileSyncHelper.IsGroupContentSame(cloudMap, localMap))
                            {
                                compareResultModel.AddNeedUploadMap(localMap);
                                foreach (var subCloudMap in cloudMap.ChildFileModels)
                                {
                                    var tempChildLocalMap = localMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subCloudMap.Identifier));
                                    CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                                }
                            }
                            else
                            {
                                if (!compareResultModel.ConflictMaps.Keys.Contains(cloudMap))
                                {
                                    RecordConflictFile(cloudMap, localMap, compareResultModel);

                                    compareResultModel.CloudUpdateExist = true;

                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No newer high-priority cloud change, so the upload helper decides
                        // whether the local version goes up.
                        bool localOldMapCheck = true;
                        FileSyncHelper.AddFileToNeedUploadMapsList(cloudMap, localMap, compareResultModel, ref localOldMapCheck);
                        if (localOldMapCheck)
                        {
                            // Once the local node is queued, its children that the cloud lacks are
                            // queued together with their whole subtrees.
                            if (compareResultModel.NeedUploadMaps.Contains(localMap))
                            {
                                foreach (var subMap in localMap.ChildFileModels)
                                {
                                    if (cloudMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subMap.Identifier)) == null)
                                    {
                                        List<MapModel> needUploadList = subMap.GetAllMapModel();
                                        compareResultModel.AddNeedUploadMaps(needUploadList);
                                    }
                                }
                            }

                            // Children present on both sides are always compared. Children that
                            // exist only in the cloud are compared only when the condition below
                            // holds.
                            foreach (var subCloudMap in cloudMap.ChildFileModels)
                            {
                                var tempChildLocalMap = localMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subCloudMap.Identifier));
                                if (tempChildLocalMap != null)
                                {
                                    //属性变动
                                    CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                                    continue;
                                }
                                else
                                {
                                    // dealChildByUploadTime is false in this branch, so the time
                                    // part can only hold when CloudHightPriorityModifyTime is
                                    // empty. The cloud-only child then reaches CompareFile with a
                                    // null local and is downloaded only if its parent is in
                                    // NeedSaveMaps.
                                    if (string.IsNullOrEmpty(localMap.UploadTime) || (
                                        !localMap.UploadTime.Equals(cloudMap.UploadTime) && (
                                        String.IsNullOrEmpty(cloudMap.CloudHightPriorityModifyTime) ||
                                        Utils.CompareDateTime(cloudMap.CloudHightPriorityModifyTime, localMap.UploadTime) > 0)))
                                    {
                                        CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (localMap.ModifyPriority == ModifyPriority.Move ||
                        localMap.ModifyPriority == ModifyPriority.NameModify)
                {
                    // Local move or rename: a newer high-priority cloud change wins and the cloud
                    // version is saved; otherwise the upload helper decides.
                    if (dealChildByUploadTime)
                    {
                        bool localNewMapCheck = true;
                        FileSyncHelper.AddFileToNeedSaveMapsList(cloudMap, localMap, compareResultModel, ref localNewMapCheck);
                        dealChildByUploadTime = true;
                        if (localNewMapCheck)
                        {
                            foreach (var subCloudMap in cloudMap.ChildFileModels)
                            {
                                var tempChildLocalMap = localMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subCloudMap.Identifier));
                                CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                            }
                        }
                    }
                    else
                    {
                        bool localOldMapCheck = true;
                        FileSyncHelper.AddFileToNeedUploadMapsList(cloudMap, localMap, compareResultModel, ref localOldMapCheck);
                        if (localOldMapCheck)
                        {
                            foreach (var subCloudMap in cloudMap.ChildFileModels)
                            {
                                var tempChildLocalMap = localMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subCloudMap.Identifier));
                                CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                            }
                        }
                    }
                }
                else
                {
                    // Any other priority: a set ModifyTime is cleared on the local model itself,
                    // and the node is queued for saving before its children are compared.
                    if (!string.IsNullOrEmpty(localMap.ModifyTime))
                    {
                        //不是想要让标记的modifytime在本地存储 - 改为不标记了
                        localMap.ModifyTime = null;
                        compareResultModel.AddNeedSaveMap(localMap);
                    }

                    foreach (var subCloudMap in cloudMap.ChildFileModels)
                    {
                        var tempChildLocalMap = localMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subCloudMap.Identifier));
                        CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the pair to ConflictMaps with the cloud node as key. Callers check that key first.
        /// Then logs a line with both upload times, the local modify time, name and id, and the
        /// uploading device code when one is present.
        /// </summary>
        internal static void RecordConflictFile(MapModel cloudConflictMap, MapModel localConflictMap, SyncCompareResultModel compareResultModel)
        {
            compareResultModel.ConflictMaps.Add(cloudConflictMap, localConflictMap);
            string message = "";
            if (cloudConflictMap.FileType == MMMapType.Dir)
            {
                message += "文件夹产生冲突（结构不一致）：";
            }
            else
            {
                message += "文件产生冲突：";
            }
            message += "云端比本地新，云端是高优先级改动 "+ "云端UploadTime：" + cloudConflictMap.UploadTime + " 本地uploadTime：" + localConflictMap.UploadTime + " 本地modifyTime："+ localConflictMap.ModifyTime + " 文件名称： " + localConflictMap.Name + " 文件id：" + localConflictMap.Identifier;

            if (!string.IsNullOrEmpty(cloudConflictMap.DeviceCode))
            {
                message += " 云端文件上传设备ID号：" + cloudConflictMap.DeviceCode;
            }
            SyncUtils.TrackLogInfo(message);
        }

        //uploadTime相同情况
        protected static void CompareFileWhenEqual(MapModel cloudMap, MapModel localMap, SyncCompareResultModel compareResultModel)          
        {
            // Equal upload times. Only a local node whose ModifyTime differs from its UploadTime
            // is offered to the upload helper; otherwise the flag stays true and only the children
            // are walked.
            bool localOldMapCheck = true;

            if (!string.IsNullOrEmpty(localMap.ModifyTime) && !localMap.UploadTime.Equals(localMap.ModifyTime))
            {
                FileSyncHelper.AddFileToNeedUploadMapsList(cloudMap, localMap, compareResultModel, ref localOldMapCheck);
            }

            if (localOldMapCheck)
            {
                // Local children that the cloud lacks are uploaded with their whole subtrees once
                // the parent is queued.
                if (compareResultModel.NeedUploadMaps.Contains(localMap))
                {
                    foreach (var subMap in localMap.ChildFileModels)
                    {
                        if (cloudMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subMap.Identifier)) == null)
                        {
                            List<MapModel> needUploadList = subMap.GetAllMapModel();
                            compareResultModel.AddNeedUploadMaps(needUploadList);
                        }
                    }
                }

                foreach (var subCloudMap in cloudMap.ChildFileModels)
                {
                    var tempChildLocalMap = localMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subCloudMap.Identifier));
                    // Cloud-only children are skipped here, unlike the LocalNew branch, so nothing
                    // is downloaded for them on this path.
                    if (tempChildLocalMap != null)
                    {
                        CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                    }
                }
            }
        }

        /// <summary>
        /// Local uploaded later than cloud. The cloud node goes to the recycle list unless it or an
        /// ancestor is already there. The local side is then offered for upload and every cloud
        /// child is compared.
        /// </summary>
        protected static void CompareFileWhenLocalNew(MapModel cloudMap, MapModel localMap, SyncCompareResultModel compareResultModel)
        {
            bool localNewMapCheck = true;

            bool hasBeenRecorded = false;
            if (compareResultModel.NeedSaveRecycleMaps.Contains(cloudMap))
                hasBeenRecorded = true;
            var tempParent = cloudMap.ParentFileModel;
            // Walks up the ParentFileModel chain. Example: if folder F was recorded earlier, its
            // child G is not added separately.
            while (tempParent != null && !hasBeenRecorded)
            {
                if (compareResultModel.NeedSaveRecycleMaps.Contains(tempParent))
                {
                    hasBeenRecorded = true;
                    break;
                }
                tempParent = tempParent.ParentFileModel;
            }

            if (!hasBeenRecorded)
                compareResultModel.NeedSaveRecycleMaps.Add(cloudMap);

            FileSyncHelper.AddFileToNeedUploadMapsList(cloudMap, localMap, compareResultModel, ref localNewMapCheck);

            if (localNewMapCheck)
            {
                if (compareResultModel.NeedUploadMaps.Contains(localMap))
                {
                    foreach (var subMap in localMap.ChildFileModels)
                    {
                        if (cloudMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subMap.Identifier)) == null)
                        {
                            List<MapModel> needUploadList = subMap.GetAllMapModel();
                            compareResultModel.AddNeedUploadMaps(needUploadList);
                        }
                    }
                }

                // Every cloud child is passed on, including those missing locally, which arrive at
                // CompareFile with a null local.
                foreach (var subCloudMap in cloudMap.ChildFileModels)
                {
                    var tempChildLocalMap = localMap.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(subCloudMap.Identifier));
                    CompareFile(subCloudMap, tempChildLocalMap, compareResultModel);
                }
            }
        }

        /// <summary>
        /// Walks the cloud tree. The local counterpart of each child is searched for in the whole
        /// flattened local list, so a node that moved under another parent is still matched. A null
        /// localMap saves the cloud node and walks its children; a null cloudMap with a local node
        /// does nothing.
        /// </summary>
        public static void CompareFileWhileDownloadConflict(MapModel cloudMap, MapModel localMap, SyncCompareResultModel compareResultModel, List<MapModel> allCloudMaps, List<MapModel> allLocalMaps)
        {
            if (localMap == null)
            {
                compareResultModel.AddNeedSaveMap(cloudMap);

                if (cloudMap.ChildFileModels.Count > 0)
                {
                    foreach (var cloudChildMap in cloudMap.ChildFileModels)
                    {
                        var localChildMap = allLocalMaps.Find((s) => s.identifier.Equals(cloudChildMap.identifier));
                        CompareFileWhileDownloadConflict(cloudChildMap, localChildMap, compareResultModel, allCloudMaps, allLocalMaps);
                    }
                }
            }
            else
            {
                if (cloudMap != null)
                {
                    // Same parent means both ParentIds are empty, or the cloud ParentId is
                    // non-empty and equal to the local one.
                    if ((string.IsNullOrEmpty(cloudMap.ParentId) && string.IsNullOrEmpty(localMap.ParentId)) || (!string.IsNullOrEmpty(cloudMap.ParentId) && cloudMap.ParentId.Equals(localMap.ParentId)))
                    {
                        // Same upload time and same group content. A modified local node queues
                        // every modified node of its subtree for upload, and its children are not
                        // walked. An unmodified node falls through to the child walk.
                        if (cloudMap.UploadTime.Equals(localMap.UploadTime) && FileSyncHelper.IsGroupContentSame(cloudMap, localMap))
                        {
                            //若过去修改过，又怕和云端冲突，以防出现删改类问题
                            if (localMap.ModifyPriority > 0)
                            {
                                List<MapModel> tempList = localMap.GetAllMapModel().FindAll((p) => p.ModifyPriority > 0);
                                compareResultModel.AddNeedUploadMaps(tempList);
                                return;
                            }
                        }
                        else
                        {
                            // Versions differ: the cloud version is saved, and a modified local
                            // node also goes to the recycle list unless IsFileContainedInMaps
                            // finds it there already.
                            compareResultModel.AddNeedSaveMap(cloudMap);
                            if (localMap.ModifyPriority > 0 && !FileSyncHelper.IsFileContainedInMaps(localMap, compareResultModel.NeedSaveRecycleMaps))
                                compareResultModel.NeedSaveRecycleMaps.Add(localMap); //需要放入回收站
                        }
                    }
                    else
                    {
                        // Parents differ. When the old local parent also exists in the cloud, that
                        // cloud parent is saved and the local parent is put on the recycle list.
                        if (localMap.ParentFileModel != null)
                        {
                            //可能由于formula关联产生了节点删除丢失的情况
                            //确保之前的父文件夹确认收存
                            //部分情况可能造成本地文件节点外关联的删除，如需要从云端重新拉取
                            var tempCloudMap = allCloudMaps.FirstOrDefault((p) => p.identifier.Equals(localMap.ParentFileModel.identifier));
                            if (tempCloudMap != null)
                            {
                                Utils.CompareDateTime(tempCloudMap.UploadTime, localMap.ParentFileModel.UploadTime);
                                compareResultModel.AddNeedSaveMap(tempCloudMap);
                                compareResultModel.NeedSaveRecycleMaps.Add(localMap.ParentFileModel); 
                            }
                        }

                        // Same recycle rule for a modified local node, followed by saving the
                        // cloud version.
                        if (localMap.ModifyPriority > 0 && !FileSyncHelper.IsFileContainedInMaps(localMap, compareResultModel.NeedSaveRecycleMaps))
                            compareResultModel.NeedSaveRecycleMaps.Add(localMap); //需要放入回收站

                        //原先云端置的高优先级置改标记
                        compareResultModel.AddNeedSaveMap(cloudMap);
                    }

                    // Children of the cloud node are walked with counterparts looked up by
                    // identifier in the flattened local list.
                    if (cloudMap.ChildFileModels.Count > 0)
                    {
                        foreach (var cloudChildMap in cloudMap.ChildFileModels)
                        {
                            var localChildMap = allLocalMaps.Find((s) => s.identifier.Equals(cloudChildMap.identifier));
                            CompareFileWhileDownloadConflict(cloudChildMap, localChildMap, compareResultModel, allCloudMaps, allLocalMaps);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the local tree and looks up each cloud counterpart in the flattened cloud list. A
        /// missing cloud counterpart uploads the local node and walks its children. A cloud node
        /// with a null localMap does nothing and stops there.
        /// </summary>
        public static void CompareFileWhileUploadConflict(MapModel cloudMap, MapModel localMap, SyncCompareResultModel compareResultModel, List<MapModel> allCloudMaps)
        {
            if (cloudMap != null)
            {
                if (localMap != null)
                {
                    if ((string.IsNullOrEmpty(cloudMap.ParentId) && string.IsNullOrEmpty(localMap.ParentId)) || (!string.IsNullOrEmpty(cloudMap.ParentId) && cloudMap.ParentId.Equals(localMap.ParentId)))
                    {
                        // Same upload time and content: a modified local node queues its modified
                        // subtree for upload and stops; otherwise the walk continues to the
                        // children.
                        if (cloudMap.UploadTime.Equals(localMap.UploadTime) && FileSyncHelper.IsGroupContentSame(cloudMap, localMap))
                        {
                            //若过去修改过，又怕和云端冲突，以防出现删改类问题
                            if (localMap.ModifyPriority > 0)
                            {
                                List<MapModel> tempList = localMap.GetAllMapModel().FindAll((p) => p.ModifyPriority > 0);
                                compareResultModel.AddNeedUploadMaps(tempList);
                                return;
                            }
                        }
                        else
                        {
                            // Content differs: a local folder-content change is uploaded, and in
                            // any other case the cloud version is saved.
                            if (localMap.ModifyPriority == ModifyPriority.DirContentModify)
                            {
                                compareResultModel.AddNeedUploadMap(localMap);
                            }
                            else
                            {
                                compareResultModel.AddNeedSaveMap(cloudMap);
                            }
                        }
                    }
                    else
                    {
                        //父文件夹删了时，父文件夹的id没变，在目前的逻辑变成下载放回收站，并且本地自动按云端的创个新的
                        //可能云端父文件夹被用户删除了
                        var cloudParentModel = cloudMap.ParentFileModel;
                        // Parents differ. If the cloud node's parent also exists in the local
                        // tree, found by searching from RootFileModel, that local parent is
                        // uploaded and the cloud parent is recycled.
                        if (cloudParentModel != null)
                        {
                            var localParentModel = localMap.RootFileModel.GetAllMapModel().Find((s) => s.identifier.Equals(cloudParentModel.identifier));
                            if (localParentModel != null)
                            {
                                compareResultModel.AddNeedUploadMap(localParentModel);
                                compareResultModel.NeedSaveRecycleMaps.Add(cloudParentModel); //需要放入回收站
                            }
                        }
                        // Whatever the parent lookup found, the cloud node is recycled and the
                        // local node is uploaded.
                        compareResultModel.NeedSaveRecycleMaps.Add(cloudMap); //需要放入回收站
                        compareResultModel.AddNeedUploadMap(localMap);
                    }

                    // Local children are walked, each matched against the flattened cloud list by
                    // identifier.
                    if (localMap.ChildFileModels.Count > 0)
                    {
                        foreach (var localChildMap in localMap.ChildFileModels)
                        {
                            var cloudChildMap = allCloudMaps.Find((s) => s.identifier.Equals(localChildMap.identifier));
                            CompareFileWhileUploadConflict(cloudChildMap, localChildMap, compareResultModel, allCloudMaps);
                        }
                    }
                }
            }
            else
            {
                // Reached only when cloudMap is null; localMap must be non-null here, because its
                // children are read next.
                compareResultModel.AddNeedUploadMap(localMap);

                foreach (var localChildMap in localMap.ChildFileModels)
                {
                    var cloudChildMap = allCloudMaps.Find((s) => s.identifier.Equals(localChildMap.identifier));
                    CompareFileWhileUploadConflict(cloudChildMap, localChildMap, compareResultModel, allCloudMaps);
                }
            }
        }
    }
}
