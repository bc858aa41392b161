/*
 * Tree-editing utilities the sync code uses on map files. Maps form a folder hierarchy through
 * ChildFileModels/ChildIds and ParentFileModel/ParentId, and nodes inside a map point at embedded
 * maps. Replacing or reordering children rebuilds ChildIds so it stays in step with the edited
 * ChildFileModels. The Add methods fill the upload or save list of a SyncCompareResultModel and
 * use a ref flag to tell the caller whether a group was queued whole. The two predicates compare
 * folder contents and test membership in a set of trees.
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
    public class FileSyncHelper
    {
        #region 文件替换
        /// <summary>
        /// 调整replace文件的顺序
        /// </summary>
        /// <param name="mapModel">Map model.</param>
        /// <param name="cloudChildMaps">Cloud child models.</param>
        public static void ReorderReplacedFiles(MapModel mapModel, List<MapModel> cloudChildMaps)
        {
            // Current children are moved into a scratch pool, and the list is then rebuilt in
            // cloud order from that pool. Anything still in the pool at the end is appended in its
            // original order.
            var mapChildModels = new List<MapModel>();
            mapChildModels.AddRange(mapModel.ChildFileModels);
            mapModel.ChildFileModels.Clear();
            foreach (var subMap in cloudChildMaps)
            {
                // Cloud children are matched to local ones by Identifier. Cloud children with no
                // local match are skipped, not added.
                var childMap = mapChildModels.FirstOrDefault(p => p.Identifier.Equals(subMap.Identifier));
                if (childMap != null)
                {
                    mapModel.ChildFileModels.Add(childMap);
                    mapChildModels.Remove(childMap);
                    if (childMap.ConflictFile != null)
                    {
                        var conflictFile = mapChildModels.FirstOrDefault(p => p.Identifier.Equals(childMap.ConflictFile.Identifier));
                        if (conflictFile != null)
                        {
                            // A conflict copy is placed next to its original only when their
                            // upload times are equal. Otherwise it stays in the pool and is
                            // appended at the end.
                            if (conflictFile.UploadTime.Equals(childMap?.UploadTime))
                            {
                                // Both branches insert at the original's index, so the conflict
                                // copy lands just before it. Example: local [A, B, C], cloud [B,
                                // A], A.ConflictFile = C with equal upload times. B is added, then
                                // A gives [B, A], then C is inserted at 1 giving [B, C, A], and
                                // ChildIds becomes B, C, A.
                                var indexConflict = mapModel.ChildFileModels.IndexOf(childMap);
                                if (indexConflict == 0)
                                {
                                    mapModel.ChildFileModels.Insert(0, conflictFile);
                                }
                                else
                                {
                                    mapModel.ChildFileModels.Insert(indexConflict, conflictFile);
                                }
                                mapChildModels.Remove(conflictFile);
                            }
                        }
                    }
                }
            }
            foreach (var map in mapChildModels)
            {
                mapModel.ChildFileModels.Add(map);
            }
            // ChildIds is regenerated from the final list so its order matches ChildFileModels.
            mapModel.ChildIds.Clear();
            foreach (var childMap in mapModel.ChildFileModels)
            {
                mapModel.ChildIds.Add(childMap.Identifier);
            }
        } 
        #endregion

        /// <summary>
        /// 替换oldMap为newMap
        /// </summary>
        /// <param name="oldMap">替换</param>
        /// <param name="newMap">被替换</param>
        /// <param name="onlySelf">是否只替换自己 or 同时替换子文件夹</param>
        public static void ReplaceMapWithNewMap(MapModel oldMap, MapModel newMap, bool onlySelf = true)
        {
            // Same instance: there is nothing to replace.
            if (oldMap == newMap) return;

            // A root has no parent list to edit, so for a root only the child transfer below runs.
            var rootModel = oldMap.RootFileModel;
            //替换oldMap
            if (rootModel != oldMap)
            {
                var parentModel = oldMap.ParentFileModel;
                if (parentModel == null)
                {
                    // When the parent pointer is unset, the parent is found by scanning the root's
                    // tree for a map whose children contain oldMap. If none does, the method
                    // returns without touching newMap's children either.
                    var parentMaps = rootModel.GetAllMapModel().FindAll(p => p.ChildFileModels.Contains(oldMap));
                    if (!parentMaps.Any())
                    {
                        return;
                    }

                    parentModel = parentMaps.First();
                }
                // The index is taken before removal. If oldMap was last, the index now equals
                // Count and newMap is appended, which keeps the same position; a missing oldMap
                // (index -1) also appends.
                var index = parentModel.ChildFileModels.IndexOf(oldMap);
                parentModel.ChildFileModels.Remove(oldMap);
                if (index < 0 || index >= parentModel.ChildFileModels.Count)
                {
                    parentModel.ChildFileModels.Add(newMap);
                }
                else
                {
                    parentModel.ChildFileModels.Insert(index, newMap);
                }
                // Children with empty identifiers are left out when ChildIds is rebuilt.
                parentModel.ChildIds.Clear();
                foreach (var subMap in parentModel.ChildFileModels)
                {
                    if (!string.IsNullOrEmpty(subMap.Identifier))
                    {
                        parentModel.ChildIds.Add(subMap.Identifier);
                    }
                }
                //替换parentId
                newMap.ParentFileModel = parentModel;
                newMap.ParentId = parentModel.Identifier;
                // Rebinds newMap's nodes to newMap; this runs before the child transfer below.
                UpdateNodesInfoInMap(newMap);
            }

            //更改子文件
            if (onlySelf)
            {
                //将oldMap的子文件都归为newMap的子文件
                newMap.ChildFileModels.Clear();
                // With onlySelf (the default), newMap adopts oldMap's children and their parent
                // links; with false it keeps its own children. ChildIds is copied from oldMap
                // rather than regenerated, and oldMap's own lists are not cleared.
                foreach (var subMap in oldMap.ChildFileModels)
                {
                    newMap.ChildFileModels.Add(subMap);
                    subMap.ParentFileModel = newMap;
                    subMap.ParentId = newMap.Identifier;
                }
                newMap.ChildIds.Clear();
                foreach (var childId in oldMap.ChildIds)
                {
                    if (!string.IsNullOrEmpty(childId))
                    {
                        newMap.ChildIds.Add(childId);
                    }
                }
            }
        }

        /// <summary>
        /// 更新子节点内子文件夹的childIds
        /// </summary>
        /// <param name="mapModel"></param>
        public static void UpdateNodesInfoInMap(MapModel mapModel)
        {
            // A null map, or one without a root node, is left unchanged.
            if (mapModel != null && mapModel.RootNodeModel != null)
            {
                // Every node under the root is reassigned to this map. Each node's embedded-map
                // references are rebound, by identifier, to the instances in this map's
                // GetAllMapModel list.
                var nodeModels = mapModel.RootNodeModel.GetAllNodes().ToList();
                var subMaps = mapModel.GetAllMapModel();
                nodeModels.ForEach(nodeModel =>
                {
                    nodeModel.MapModel = mapModel;
                    nodeModel.MapId = mapModel.identifier;
                    if (nodeModel.ContentMapModels != null && nodeModel.ContentMapModels.Count > 0)
                    {
                        var mapModels = new List<MapModel>(nodeModel.ContentMapModels);
                        nodeModel.ContentMapModels.Clear();
                        nodeModel.ContentMapIds.Clear();
                        mapModels.ForEach(map =>
                        {
                            // References with no match among subMaps are dropped from both
                            // ContentMapModels and ContentMapIds. Matched ones get this node as
                            // their SourceNodeModel.
                            var subMap = subMaps.FirstOrDefault(p => p.identifier.Equals(map.identifier));
                            if (subMap != null)
                            {
                                nodeModel.ContentMapModels.Add(subMap);
                                nodeModel.ContentMapIds.Add(subMap.identifier);
                                subMap.SourceNodeModel = nodeModel;
                            }
                        });
                    }

                });
            }
        }

        /// <summary>
        /// 将文件加入需要本地上传列表
        /// </summary>
        /// <param name="cloudMap">服务器</param>
        /// <param name="localMap">本地</param>
        /// <param name="compareResultModel"></param>
        /// <param name="continueTraversal"></param>
        public static void AddFileToNeedUploadMapsList(MapModel cloudMap, MapModel localMap,
            SyncCompareResultModel compareResultModel, ref bool continueTraversal)
        {
            // For a group, the whole subtree from GetAllMapModel is queued and continueTraversal
            // is set false, so the caller need not descend. A single file is queued alone and
            // traversal continues. Only localMap is read here.
            if (localMap.FileType == MMMapType.group)
            {
                var allMapModels = localMap.GetAllMapModel();
                compareResultModel.NeedUploadMaps.AddRange(allMapModels);
                continueTraversal = false;
                return;
            }
            compareResultModel.NeedUploadMaps.Add(localMap);
            continueTraversal = true;
        }

        /// <summary>
        /// Mirrors the upload case: the cloud map, or its whole subtree if it is a group, goes to
        /// NeedSaveMaps.
        /// </summary>
        public static void AddFileToNeedSaveMapsList(MapModel cloudMap, MapModel localMap,
            SyncCompareResultModel compareResultModel, ref bool continueTraversal)
        {
            if (cloudMap.FileType == MMMapType.group)
            {
                var allMapModels = cloudMap.GetAllMapModel();
                compareResultModel.NeedSaveMaps.AddRange(allMapModels);
                continueTraversal = false;
                return;
            }
            compareResultModel.NeedSaveMaps.Add(cloudMap);
            continueTraversal = true;
        }

        /// <summary>
        /// 判断文件夹中的内容是否相同
        /// </summary>
        /// <param name="map1"></param>
        /// <param name="map2"></param>
        /// <returns></returns>
        public static bool IsGroupContentSame(MapModel map1, MapModel map2)
        {
            // Ids are sorted before joining, so order is ignored: [b, a] and [a, b] both yield
            // "ab" and compare equal. Null and empty ChildIds both give an empty string, so they
            // match each other.
            var childIds1 = new List<string>();
            if (map1.ChildIds != null && map1.ChildIds.Count > 0)
            {
                childIds1.AddRange(map1.ChildIds);
                childIds1.Sort();
            }
            var childIds2 = new List<string>();
            if (map2.ChildIds != null && map2.ChildIds.Count > 0)
            {
                childIds2.AddRange(map2.ChildIds);
                childIds2.Sort();
            }
            var ids1 = string.Join("", childIds1.ToArray());
            var ids2 = string.Join("", childIds2.ToArray());
            if (ids1.Equals(ids2)) return true;
            return false;
        }

        /// <summary>
        /// 判断文件是否在文件夹中
        /// </summary>
        /// <param name="mapModel"></param>
        /// <param name="mapModels"></param>
        /// <returns></returns>
        public static bool IsFileContainedInMaps(MapModel mapModel, List<MapModel> mapModels)
        {
            var contained = false;
            foreach (var map in mapModels)
            {
                var subMaps = map.GetAllMapModel();
                // Membership is by reference, not identifier, across every map each tree's
                // GetAllMapModel returns. The first hit returns true, and an empty list gives
                // false.
                var match = subMaps.Find(p => p == mapModel);
                if (match != null) return true;
            }

            return contained;
        }
    }
}
