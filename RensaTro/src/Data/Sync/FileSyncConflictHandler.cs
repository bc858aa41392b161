/*
 * Resolves map files that a sync comparison has marked as conflicting. SetFileConflictState
 * decides for each conflict whether the local copy is queued for upload or flagged to be settled
 * from the server. The two Handle methods then work through every pair in
 * compareResultModel.ConflictMaps and pass each pair to FileSyncComparator. The Local2 variant
 * passes only the local tree's maps, while the Cloud2 variant passes both trees. Each pair then
 * has both conflict flags cleared and is removed from that shared dictionary.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;

#endregion

namespace RensaTro.Data.Sync
{
    public class FileSyncConflictHandler
    {
        /// <summary>
        /// 处理冲突文件中的冲突文件
        /// </summary>
        /// <param name="conflictMap"></param>
        /// <param name="originalMap"></param>
        /// <param name="compareResultModel"></param>
        public static bool SetFileConflictState(MapModel conflictMap, MapModel originalMap, SyncCompareResultModel compareResultModel)
        {
            var currentDeviceCode = SyncUtils.GetCurrentDeviceCode();
            // A conflict copy counts as this device's own only when both device codes are
            // non-empty and equal. An empty code on either side sends the pair to the server-wins
            // branch.
            if (!string.IsNullOrEmpty(conflictMap.DeviceCode) && !string.IsNullOrEmpty(currentDeviceCode) &&
                conflictMap.DeviceCode.Equals(currentDeviceCode))
            {
                /**如果冲突文件是本地冲突文件（DeviceCode是本设备的），则将本地文件
                    *放入NeedUploadList列表主动同步到服务器
                */
                var isRemoveFromConflictList = false;
                // originalMap goes into the upload list as the local side, and if it is a group,
                // every map GetAllMapModel returns for it is queued. The flag this call sets is
                // not read here.
                FileSyncHelper.AddFileToNeedUploadMapsList(conflictMap, originalMap, compareResultModel, ref isRemoveFromConflictList);
                // False means the pair was queued for upload; true, below, means originalMap was
                // only flagged as a conflict file.
                return false;
            }
            else
            {
                /**
                * 如果冲突文件是在服务器上，则直接修改出现冲突的本地文件
                * 信息以服务器上的为主
                */
                originalMap.IsConflictFile = true;
                return true;
            }
        }

        /// <summary>
        /// 处理冲突处理方式为以本地文件为主的冲突列表
        /// </summary>
        /// <param name="compareResultModel">比较结果</param>
        public static void HandleConflictWithHandleTypeLocal2(SyncCompareResultModel compareResultModel)
        {
            try
            {
                var conflictMaps = compareResultModel.ConflictMaps;
                // Iterating a copy lets the loop remove entries from conflictMaps without
                // invalidating the enumerator. A null ConflictMaps makes this constructor throw,
                // and the catch below logs that.
                var conflictMapsBackup = new Dictionary<MapModel, MapModel>(conflictMaps);
                if (conflictMapsBackup == null || conflictMapsBackup.Count <= 0) return;
                foreach (var item in conflictMapsBackup)
                {
                    // Keys are the local maps and values are their cloud counterparts.
                    var cloudConflictMap = item.Value;
                    var localConflictMap = item.Key;
                    /**根文件为本地文件以他为主*/
                    var localRootFileModelAllMapModels = localConflictMap.RootFileModel.GetAllMapModel();

                    FileSyncComparator.CompareFileWhileUploadConflict(localConflictMap, cloudConflictMap, compareResultModel,
                        localRootFileModelAllMapModels);
                    cloudConflictMap.IsConflictFile = false;
                    localConflictMap.IsConflictFile = false;
                    // Pairs are removed one at a time. If a comparison throws, the pairs already
                    // handled are gone from the dictionary and the rest remain.
                    conflictMaps.Remove(localConflictMap);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Error happend when CompareFileWithConflictHandleTypeLocal !", e);
            }
            return;
        }

        /// <summary>
        /// 处理冲突处理方式为以云端文件为主的冲突列表
        /// </summary>
        /// <param name="compareResultModel">比较结果</param>
        public static void HandleConflictWithHandleTypeCloud2(SyncCompareResultModel compareResultModel)
        {
            try
            {
                var conflictMaps = compareResultModel.ConflictMaps;
                var conflictMapsBackup = new Dictionary<MapModel, MapModel>(conflictMaps);
                if (conflictMapsBackup == null || conflictMapsBackup.Count <= 0) return;
                
                foreach (var item in conflictMapsBackup)
                {
                        var cloudConflictMap = item.Value;
                        var localConflictMap = item.Key;

                        /**根文件为云端文件以他为主*/
                        var cloudRootFileModelAllMapModels = cloudConflictMap.RootFileModel.GetAllMapModel();
                        var localRootFileModelAllMapModels = localConflictMap.RootFileModel.GetAllMapModel();
                        // Unlike the local variant, this one gathers the map lists of both root
                        // trees and hands them to the download-side comparison.
                        FileSyncComparator.CompareFileWhileDownloadConflict(localConflictMap, cloudConflictMap, compareResultModel,
                            localRootFileModelAllMapModels, cloudRootFileModelAllMapModels);
                        cloudConflictMap.IsConflictFile = false;
                        localConflictMap.IsConflictFile = false;
                        conflictMaps.Remove(localConflictMap);

                }
            }
            catch (Exception e)
            {
                Logger.LogException("Error happend when HandleConflictWithHandleTypeCloud !", e);
            }
            return;
        }
    }
}
