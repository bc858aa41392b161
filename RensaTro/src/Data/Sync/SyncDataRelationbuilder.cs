/*
 * Rebuilds and reconciles the parent/child links between map file objects during cloud sync.
 * RebuildRelationship turns flat lists of maps and nodes into a linked tree by matching
 * identifiers, and returns the map whose identifier equals Utils.GetRootMapId().
 * RebuildSyncedFiles walks the cloud tree against the local tree through the recursive
 * ReplaceLocalMapWithCloudMap. That walk grafts cloud-only maps onto local parents, swaps in
 * regenerated maps listed in NeedSaveMaps, and prunes children found in neither source. The other
 * methods copy root nodes and conflict flags onto maps by identifier, or maintain a flat list of
 * maps.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Microsoft.Practices.Prism;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// 处理文件（地图）对象间关系的帮助类
    /// </summary>
    public class SyncDataRelationbuilder
    {
        /// <summary>
        /// 根据云端文件更新本地已同步文件的NodeData数据，主要用于获得云端文件的node型或parent型数据集合中不存在的节点
        /// </summary>
        /// <param name="syncedRootMap"></param>
        /// <param name="renderingRootMap"></param>
        public static void UpdateSyncedMapsNodeDataAndContentMapInfo(MapModel syncedRootMap, MapModel renderingRootMap)
        {
            // Starts empty so that a null root leads to no work rather than an exception.
            List<MapModel> syncedMaps = new List<MapModel>();
            if (syncedRootMap != null)
            {
                syncedMaps = syncedRootMap.GetAllMapModel();
            }

            //如果是RootMapModel，就找渲染的文件，把RootNodeModel赋值
            List<MapModel> renderingMaps = new List<MapModel>();
            if (renderingRootMap != null)
            {
                renderingMaps = renderingRootMap.GetAllMapModel();
            }

            //只处理有节点依附的子文件
            syncedMaps = syncedMaps.FindAll(p => p.RootNodeModel == null && p.FileType == MMMapType.normal);
            // After the filter, only normal-type maps without a RootNodeModel remain. Each one
            // borrows the root node of the rendering map with the same identifier, and
            // FileSyncHelper.UpdateNodesInfoInMap then refreshes its node info. A map with no
            // rendering counterpart is left unchanged.
            foreach (var syncedMap in syncedMaps)
            {
                var renderMap = renderingMaps.FirstOrDefault(p => p.Identifier.Equals(syncedMap.Identifier));
                if (renderMap != null)
                {
                    // The same node object is now referenced by both maps.
                    syncedMap.RootNodeModel = renderMap.RootNodeModel;
                    FileSyncHelper.UpdateNodesInfoInMap(syncedMap);
                }
            }
        }

        /// <summary>
        /// 根据云端文件重建本地文件，本地未上传文件和本地已上传文件
        /// </summary>
        /// <param name="localRootMap">本地渲染的文件correspondMap</param>
        /// <param name="compareResultModel">文件差异化结果</param>
        /// <param name="renderingMap">正在渲染的文件</param>
        public static void RebuildSyncedFiles(MapModel localRootMap, MapModel cloudRootMap, SyncCompareResultModel compareResultModel, MapModel renderingMap)
        {
            // Runs only when there is something to save and the two roots are different objects. A
            // null NeedSaveMaps makes the ?. comparison false, so nothing is rebuilt.
            if (compareResultModel.NeedSaveMaps?.Count > 0 && localRootMap != cloudRootMap)
            {
                List<MapModel> cloudChildMaps = new List<MapModel>();
                // If the cloud root itself was regenerated and sits in NeedSaveMaps, that saved
                // map's children are the comparison list; otherwise the cloud root's own children
                // are used.
                var syncedCloudMap = compareResultModel.NeedSaveMaps.Find(s => s.Identifier.Equals(cloudRootMap.Identifier));
                if (syncedCloudMap != null)
                {
                    // ToList snapshots the children, so later edits to ChildFileModels during the
                    // walk do not alter this list.
                    cloudChildMaps.AddRange(syncedCloudMap.ChildFileModels.ToList());
                }
                else
                {
                    cloudChildMaps.AddRange(cloudRootMap.ChildFileModels.ToList());
                }

                // localRootMap serves both as the root for whole-tree lookups and as the first
                // local map of the walk.
                SyncDataRelationbuilder.ReplaceLocalMapWithCloudMap(localRootMap, localRootMap, cloudRootMap, compareResultModel, cloudChildMaps);
            }
        }

        /// <summary>
        /// 递归比对处理本地文件和云端文件
        /// </summary>
        /// <param name="localRootMap"></param>
        /// <param name="localMap"></param>
        /// <param name="cloudMap"></param>
        /// <param name="compareResultModel"></param>
        private static void ReplaceLocalMapWithCloudMap(MapModel localRootMap, MapModel localMap, MapModel cloudMap,
            SyncCompareResultModel compareResultModel, List<MapModel> cloudChildMaps)
        {
            // Holds the local children that are matched against cloudChildMaps by identifier. It
            // stays empty in the branches that do not recurse.
            List<MapModel> localChildMapList = new List<MapModel>();
            bool needRecursively = true;

            //替换为新生成的文件
            MapModel reorderChildMap = null;

            //本地文件丢失了，让云端文件落地，云端文件的父文件一定要在本地找到，由于父本文件是通过ID对应的，可能在本地不同步，所以在云端设计的时候，父文件ID就不能进.dtmind文件存储，只在文件关系树里存储
            if (localMap == null)
            {
                // A null localMap means the cloud map has no local counterpart. It is attached
                // under the local map whose identifier equals cloudMap.ParentId, searched across
                // the whole local tree. If no such parent exists, the cloud map is not attached
                // anywhere.
                List<MapModel> allLocalMapList = localRootMap.GetAllMapModel();
                MapModel localParentMap = allLocalMapList.FirstOrDefault(p => p.Identifier.Equals(cloudMap.ParentId));
                if (localParentMap != null)
                {
                    //添加至本地文件结构
                    localParentMap.ChildFileModels.Add(cloudMap);
                    // Both ChildFileModels and ChildIds are updated, and cloudMap's parent pointer
                    // and ParentId are rewritten, so the object view and the id view of the tree
                    // agree.
                    localParentMap.ChildIds.Add(cloudMap.Identifier);
                    cloudMap.ParentFileModel = localParentMap;
                    cloudMap.ParentId = localParentMap.Identifier;

                    //添加需要落地的文件，不在compareResultModel.NeedSaveMaps中添加的文件都是为了保存被替换的文件，如果是替换的文件没必要被落地
                    if (compareResultModel.NeedSaveMaps.FirstOrDefault(p => p.Identifier.Equals(localParentMap.Identifier)) == null)
                    {
                        // The parent is added to NeedSaveMaps at most once, checked by identifier,
                        // so it is written out with its new child.
                        compareResultModel.NeedSaveMaps.Add(localParentMap);
                    }
                }

                // The grafted cloud map brings its own subtree, so there is nothing below it to
                // reconcile.
                needRecursively = false;
            }
            else if (localMap != cloudMap)
            {
                //判断是否是替换的文件
                var saveMap = compareResultModel.NeedSaveMaps.FirstOrDefault(p => p.Identifier.Equals(cloudMap.Identifier));
                // A cloud map found in NeedSaveMaps by identifier is a regenerated replacement.
                // Its children, together with cloudChildMaps, decide which old children survive.
                if (saveMap != null)
                {
                    //找到了替换的文件
                    reorderChildMap = saveMap;
                    List<MapModel> cloudMapList = new List<MapModel>();
                    cloudMapList.AddRange(saveMap.ChildFileModels);

                    MapModel localNewBornRootMap = localMap;
                    // When localMap is not its own RootFileModel,
                    // FileSyncHelper.ReplaceMapWithNewMap swaps saveMap in and pruning continues
                    // on saveMap. When localMap is the root file, it stays in place and is pruned
                    // directly.
                    if (localMap.RootFileModel != localMap)
                    {
                        localNewBornRootMap = saveMap;
                        FileSyncHelper.ReplaceMapWithNewMap(localMap, saveMap, true);
                    }

                    //遍历旧的文件，看云文件和新生成的文件是否存在，不存在就删除
                    for (int i = 0; i < localNewBornRootMap.ChildFileModels.Count; ++i)
                    {
                        // A child is kept if its identifier appears in cloudChildMaps or among
                        // saveMap's children. Otherwise it is removed from both ChildFileModels
                        // and ChildIds.
                        MapModel oldSubMap = localNewBornRootMap.ChildFileModels[i];
                        //如果不在云文件中，也不在新生成的文件中，就从本地联系中直接删除
                        var map = cloudChildMaps.FirstOrDefault(p => p.Identifier.Equals(oldSubMap.Identifier));
                        if (map == null)
                        {
                            //可能是新生成的文件
                            map = cloudMapList.FirstOrDefault(p => p.Identifier.Equals(oldSubMap.Identifier));
                        }

                        if (map == null)
                        {
                            localNewBornRootMap.ChildFileModels.Remove(oldSubMap);
                            localNewBornRootMap.ChildIds.Remove(oldSubMap.Identifier);
                            // Stepping i back after a removal makes the loop revisit the index
                            // that now holds the next child; without it, that child would be
                            // skipped. Example: with children A, B, C and B removed at i=1, C
                            // moves to index 1, and i returns to 1 after ++i.
                            --i;
                        }
                    }
                    //新生成的文件的子文件可能生于未处理的领域
                    localChildMapList.AddRange(localNewBornRootMap.ChildFileModels);
                }
                else
                {
                    //直接添加子文件
                    localChildMapList.AddRange(localMap.ChildFileModels);
                }
            }
            else
            {
                //未修改的文件，不需要处理了
                needRecursively = false;
            }


            // Each cloud child is paired with the local child of the same identifier. A cloud
            // child found in NeedSaveMaps recurses with the saved map's children even when
            // localSubMap is null, which grafts it under its parent. A cloud child that is neither
            // saved nor local is skipped by the continue.
            if (needRecursively)
            {
                foreach (MapModel cloudSubMap in cloudChildMaps)
                {
                    MapModel localSubMap = localChildMapList.FirstOrDefault(p => p.Identifier.Equals(cloudSubMap.Identifier));
                    //如果本地存在被拉取的文件的儿子，则选用本地儿子
                    //如果这个文件属于文件冲突需要在本地重生成的文件，则保存文件结构至新生的文件，否则原来的文件体系会断裂
                    List<MapModel> cloudMapList = new List<MapModel>();
                    var saveMap = compareResultModel.NeedSaveMaps.Find(s => s.Identifier.Equals(cloudSubMap.Identifier));
                    if (saveMap != null)
                    {
                        cloudMapList.AddRange(saveMap.ChildFileModels.ToList());
                    }
                    else if (localSubMap != null)
                    {
                        // For an ordinary matched child, the cloud child's own children become the
                        // next comparison list.
                        cloudMapList.AddRange(cloudSubMap.ChildFileModels.ToList());
                    }
                    else
                    {
                        continue;
                    }

                    SyncDataRelationbuilder.ReplaceLocalMapWithCloudMap(localRootMap, localSubMap, cloudSubMap, compareResultModel, cloudMapList);
                }
            }

            // Reordering runs after the recursion, so the replaced map's children are final before
            // FileSyncHelper.ReorderReplacedFiles arranges them against cloudChildMaps.
            if (reorderChildMap != null)
            {
                FileSyncHelper.ReorderReplacedFiles(reorderChildMap, cloudChildMaps);
            }
        }

        //根据文件属性建立父子关系和节点内容与文件的绑定关系
        public static MapModel RebuildRelationship(List<MapModel> maps, List<NodeModel> nodes)
        {
            // Returns null for a null or empty map list, and also when no map carries the root
            // identifier.
            MapModel rootMap = null;
            if (maps is null || maps.Count == 0) return rootMap;
            if (nodes != null)
            {
                // Node pass: each node's ChildIds and ContentMapIds are resolved by identifier
                // into Children and ContentMapModels, with Parent and SourceNodeModel set as back
                // pointers. Ids that match nothing are skipped.
                foreach (NodeModel node in nodes)
                {
                    if (node != null && node.ChildIds != null)
                    {
                        foreach (var subID in node.ChildIds)
                        {
                            NodeModel subModel = nodes.Find(s => s.Identifier.Equals(subID));
                            if (subModel != null)
                            {
                                node.Children.Add(subModel);
                                subModel.Parent = node;
                            }
                        }
                    }

                    if (node.ContentMapIds != null)
                    {
                        foreach (var contentID in node.ContentMapIds)
                        {
                            MapModel map = maps.Find(s => s.Identifier.Equals(contentID));
                            if (map != null)
                            {
                                node.ContentMapModels.Add(map);
                                map.SourceNodeModel = node;
                            }
                        }
                    }
                }
            }

            // Map pass: each map's ChildIds become ChildFileModels, in ChildIds order, with
            // ParentFileModel back pointers. Ids not found in maps are skipped.
            foreach (MapModel map in maps)
            {
                if (map != null && map.ChildIds != null)
                {
                    foreach (var childID in map.ChildIds)
                    {
                        MapModel childMap = maps.Find(s => s.Identifier.Equals(childID));
                        if (childMap != null)
                        {
                            map.ChildFileModels.Add(childMap);
                            childMap.ParentFileModel = map;
                        }
                    }
                }

                // A map whose RootNodeId matches no node still gets a fresh central-topic node,
                // titled with the map name or the fallback text. So whenever a node list is given,
                // every map with a root id ends up with a RootNodeModel.
                if (!string.IsNullOrEmpty(map.RootNodeId) && nodes != null)
                {
                    var rootNode = nodes.Find(s => s.Identifier.Equals(map.RootNodeId));
                    if (rootNode == null)
                    {
                        rootNode = new NodeModel();
                        rootNode.Text = map.Name != null ? map.Name : "中心节点";
                        rootNode.NodeType = MMNodeType.CENTRAL_TOPIC;
                    }

                    rootNode.MapModel = map;
                    map.RootNodeModel = rootNode;
                }
                // If several maps carry the root identifier, an error is logged and the last one
                // in list order wins.
                if ((map.identifier).Equals(Utils.GetRootMapId()))
                {
                    if (rootMap != null)
                    {
                        Logger.LogError("找到了两个根文件，有问题！！！");
                    }
                    rootMap = map;
                }
            }

            if (rootMap == null)
            {
                Logger.LogError("未找到根文件，有问题！！！");
                return null;
            }

            // The root's children are taken from every map whose ParentId names the root, not from
            // ChildIds alone.
            var rootMaps = maps.FindAll(p => !string.IsNullOrEmpty(p.identifier) && rootMap.identifier.Equals(p.ParentId));
            //添加根文件的子文件
            if (rootMaps != null && rootMaps.Count > 0 && rootMap != null)
            {
                var temp = new List<MapModel>(rootMaps);
                List<MapModel> rootChildMaps = new List<MapModel>();
                List<string> rootChildIds = new List<string>();
                if (rootMap.ChildIds != null && rootMap.ChildIds.Count > 0)
                {
                    // Children named in rootMap.ChildIds come first, in that order, and the
                    // leftovers in temp follow in list order. Example: ChildIds [B, A] and maps
                    // with the root as ParentId [A, B, C] give children B, A, C.
                    foreach (var id in rootMap.ChildIds.ToList())
                    {
                        MapModel childMap = rootMaps.Find(p => p.identifier.Equals(id));
                        if (childMap != null)
                        {
                            rootChildMaps.Add(childMap);
                            childMap.ParentFileModel = rootMap;
                            rootChildIds.Add(childMap.identifier);
                            temp.Remove(childMap);
                        }
                    }
                }

                foreach (MapModel childMap in temp)
                {
                    rootChildMaps.Add(childMap);
                    childMap.ParentFileModel = rootMap;
                    rootChildIds.Add(childMap.identifier);
                }
                // Fresh collections replace what the map pass set. The root's children become
                // exactly the maps whose ParentId names it, with no duplicates from the earlier
                // pass.
                rootMap.ChildFileModels = new ObservableCollection<MapModel>();
                rootMap.ChildFileModels.AddRange(rootChildMaps);
                rootMap.ChildIds = new ObservableCollection<string>();
                rootMap.ChildIds.AddRange(rootChildIds);
            }

            return rootMap;
        }

        public static void SetConflictFileState(MapModel RenderRootMap, SyncCompareResultModel compareResultModel)
        {
            // When ConflictMaps is empty nothing changes. Otherwise every map in the rendered tree
            // gets IsConflictFile set according to whether its identifier matches a conflict map,
            // which also clears the flag on all other maps.
            if (compareResultModel.ConflictMaps.Count > 0)
            {
                //需要去重，否则有重复文件
                compareResultModel.Disctinct();

                List<MapModel> allMaps = RenderRootMap.GetAllMapModel();
                if (allMaps != null && allMaps.Count > 0)
                {
                    foreach (var map in allMaps)
                    {
                        map.IsConflictFile = compareResultModel.ConflictMaps.Values.Any(conflictMap => map.identifier.Equals(conflictMap.identifier));
                    }
                }
            }
        }

        /// <summary>
        /// 获取所有文件ID
        /// </summary>
        /// <param name="mapModel"></param>
        /// <param name="recursively">是否递归获取</param>
        /// <returns></returns>
        public static List<string> GetAllMapIdsByMap(MapModel mapModel, bool recursively = true)
        {
            List<string> ids = new List<string>();
            List<MapModel> maps = new List<MapModel>();
            // With recursively true, the ids come from GetAllMapModel. With false, only the direct
            // children's ids are returned, not mapModel's own.
            if (recursively)
            {
                maps = mapModel.GetAllMapModel();
            }
            else
            {
                maps.AddRange(mapModel.ChildFileModels);
            }

            foreach (var map in maps)
            {
                ids.Add(map.Identifier);
            }

            return ids;
        }

        #region OP

        /// <summary>
        /// 将文件节点添加进文件列表
        /// </summary>
        /// <param name="mapModel"></param>
        /// <param name="mapModels"></param>
        /// <param name="recursively"></param>
        public static void AddMap(MapModel mapModel, List<MapModel> mapModels, bool recursively)
        {
            if (mapModel == null)
            {
                return;
            }

            // Removing first keeps the list free of duplicates when mapModel, or its subtree when
            // recursing, is already present. When recursing, the result of GetAllMapModel is then
            // appended.
            RemoveMap(mapModel, mapModels, recursively);
            mapModels.Add(mapModel);
            if (recursively)
            {
                List<MapModel> childMapModels = mapModel.GetAllMapModel();
                mapModels.AddRange(childMapModels);
            }
        }

        /// <summary>
        /// 将文件节点从文件列表剔除
        /// </summary>
        /// <param name="mapModel"></param>
        /// <param name="mapModels"></param>
        /// <param name="recursively"></param>
        public static void RemoveMap(MapModel mapModel, List<MapModel> mapModels, bool recursively)
        {
            if (mapModel == null)
            {
                return;
            }

            // Matches by reference first, then falls back to identifier, so a different instance
            // of the same map is still found. Only the first identifier match is removed, and
            // recursion follows the matched entry's ChildFileModels.
            if (mapModels.Contains(mapModel))
            {
                mapModels.Remove(mapModel);
                if (recursively)
                {
                    foreach (MapModel childModel in mapModel.ChildFileModels)
                    {
                        RemoveMap(childModel, mapModels, recursively);
                    }
                }
            }
            else
            {
                var map = mapModels.FirstOrDefault(p => p.Identifier.Equals(mapModel.Identifier));
                if (map != null)
                {
                    mapModels.Remove(map);
                    if (recursively)
                    {
                        foreach (MapModel childModel in map.ChildFileModels)
                        {
                            RemoveMap(childModel, mapModels, recursively);
                        }
                    }
                }
            }
        }


        public static void RemoveMap(List<string> mapIds, List<MapModel> mapModels)
        {
            // Removes every entry whose identifier is in mapIds, without recursing into children.
            mapModels.RemoveAll(p => mapIds.Contains(p.Identifier));
        }

        #endregion OP
    }
}
