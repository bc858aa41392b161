/*
 * Keeps the in-memory tree of folders and mind-map files in step with the file and node tables of
 * one database. Loading reads every file row flat, links parents and children with BuildFileTree,
 * and then attaches node trees through NodeRepository.BuildTree. Saving walks a map's subtree
 * through GetAllMapModel and writes file rows before node rows. Tree edits change ChildFileModels,
 * ChildIds and the parent references together, and save only when asked. Copying clones a subtree
 * through the table form, gives it ids with a fresh prefix from a shared static counter, and then
 * points node, content-map and link references at the copies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 导图与文件夹的读写、文件树操作（内存模型与 FileTable/NodeTable 同步）
    /// </summary>
    public class MapRepository
    {
        /// <summary>
        /// Shared by all instances and threads. GeneratePrefix increments it atomically, so
        /// successive calls get 1, 2, 3 and so on.
        /// </summary>
        private static int prefixCount;

        /// <summary>
        /// Passed on to the NodeRepository instances created here, so node work hits the same
        /// database as the file work.
        /// </summary>
        private readonly DatabaseType databaseType;
        private readonly FileTableDal fileDal;
        private readonly NodeTableDal nodeDal;

        public MapRepository(DatabaseType databaseType = DatabaseType.User)
        {
            this.databaseType = databaseType;
            fileDal = new FileTableDal(databaseType);
            nodeDal = new NodeTableDal(databaseType);
        }

        #region 保存、读取、删除

        public bool SaveToDatabase(MapModel mapModel)
        {
            // A null model returns false without calling the DAL.
            return mapModel != null && fileDal.Save(TableConvert.ToTable(mapModel));
        }

        public bool SaveToDatabase(List<MapModel> mapModels)
        {
            // Null entries are dropped, and the remaining rows go to the DAL in a single Save
            // call.
            return fileDal.Save(mapModels.Where(p => p != null).Select(TableConvert.ToTable).ToList());
        }

        public void SaveToDatabase(List<MapModel> mapModels, Action<bool> callback)
        {
            // Runs synchronously. The callback, when given, receives the same result the save
            // returned.
            bool success = SaveToDatabase(mapModels);
            callback?.Invoke(success);
        }

        /// <summary>
        /// 保存导图及其全部子文件，以及已载入的节点
        /// </summary>
        public bool SaveData(MapModel mapModel)
        {
            var maps = mapModel.GetAllMapModel();
            // Node rows are gathered from every map in the subtree, but only from nodes already
            // held in memory.
            var nodes = maps.SelectMany(p => p.GetNodeModels()).Select(TableConvert.ToTable).ToList();
            // File rows are written first, and a failed file save short-circuits so that no nodes
            // are written. When there are no node rows, the node save is skipped and the file
            // result alone decides the outcome, so a tree of folders alone succeeds.
            return SaveToDatabase(maps) && (nodes.Count == 0 || nodeDal.Save(nodes));
        }

        public void RollBack()
        {
            // Rolls back only the file DAL. Node writes made through nodeDal are outside this
            // call.
            fileDal.RollBack();
        }

        /// <summary>
        /// 全部文件（平铺，不建立关系）
        /// </summary>
        public List<MapModel> GetAll()
        {
            // Parent and child links between these models are set afterwards by BuildFileTree in
            // LoadAllData.
            return fileDal.GetAll().Select(TableConvert.ToModel).ToList();
        }

        /// <summary>
        /// 读取根文件夹及其文件树，ignoreNodes 为假时连同各导图的节点；没有根文件夹时返回 null
        /// </summary>
        public MapModel LoadAllData(bool ignoreNodes = false)
        {
            var maps = GetAll();
            // The same list feeds both the tree and the node loading, so node trees attach to the
            // same objects that are reachable from the returned root.
            var root = BuildFileTree(maps, MapModel.DefaultRootFileID);
            if (root != null && !ignoreNodes)
            {
                // All node rows of the database are read in one call and then spread over the maps
                // by MapId, instead of being queried map by map.
                LoadNodes(maps, nodeDal.GetAll().Select(TableConvert.ToModel).ToList());
            }
            return root;
        }

        public MapModel GetRootFolder()
        {
            // Returns null when no root folder row exists.
            return LoadAllData(true);
        }

        /// <summary>
        /// 按 ChildIds 顺序建立文件树，只在子文件一侧记录了父 id 的文件补在其后
        /// </summary>
        internal static MapModel BuildFileTree(List<MapModel> maps, string rootId)
        {
            // Indexed by identifier. If an identifier appears twice, the later file replaces the
            // earlier one.
            var dict = new Dictionary<string, MapModel>();
            foreach (var map in maps)
            {
                dict[map.identifier] = map;
            }
            foreach (var map in maps)
            {
                // Stored ChildIds keep their order, minus repeats and ids with no matching file.
                // Files that name this map as their ParentId but are missing from ChildIds are
                // appended after them in list order. Example: A has ChildIds [B, X, B] with X
                // absent, and C has ParentId A, which gives [B, C].
                var childIds = map.ChildIds.Where(dict.ContainsKey).Distinct().ToList();
                childIds.AddRange(maps.Where(p => p.ParentId == map.identifier && !childIds.Contains(p.identifier)).Select(p => p.identifier));
                // Both collections are replaced together, so they end up the same length and
                // order.
                map.ChildIds = new ObservableCollection<string>(childIds);
                map.ChildFileModels = new ObservableCollection<MapModel>(childIds.Select(id => dict[id]));
                // Each child's ParentId is overwritten to agree with the list it was placed in. A
                // file listed under two parents ends up with whichever parent comes later in maps.
                foreach (var child in map.ChildFileModels)
                {
                    child.ParentFileModel = map;
                    child.ParentId = map.identifier;
                }
            }
            // A null rootId still links the whole list but returns null. Otherwise the first file
            // with that id is returned, or null if there is none.
            return rootId == null ? null : maps.Find(p => p.identifier == rootId);
        }

        /// <summary>
        /// 建立节点树并挂到各自的导图上
        /// </summary>
        internal static void LoadNodes(List<MapModel> maps, List<NodeModel> nodes)
        {
            // Children, bracket sub-nodes and content maps must be linked first, because the root
            // choice and the Parent == null test below depend on those links.
            NodeRepository.BuildTree(nodes, maps);
            var nodesByMap = nodes.ToLookup(p => p.MapId);
            foreach (var map in maps)
            {
                var mapNodes = nodesByMap[map.identifier].ToList();
                // RootNodeId wins. Otherwise the first node with no ParentId that is not a bracket
                // node becomes the root. If neither exists, the map's root fields are left as they
                // were.
                var root = mapNodes.Find(p => p.identifier == map.RootNodeId)
                    ?? mapNodes.Find(p => string.IsNullOrEmpty(p.ParentId) && !p.isBracketNode);
                // Only nodes that no ChildIds entry linked get the map here, such as roots and
                // bracket sub-nodes. Deeper nodes are not touched by this loop.
                foreach (var node in mapNodes.Where(p => p.Parent == null))
                {
                    node.MapModel = map;
                }
                if (root != null)
                {
                    map.RootNodeModel = root;
                    map.RootNodeId = root.identifier;
                }
            }
        }

        /// <summary>
        /// 删除导图及其子文件的文件与节点数据
        /// </summary>
        public void DeleteByRecursion(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return;
            }
            // For each map, node rows are deleted before the file row. Only database rows are
            // removed; the models and the parent's child lists stay as they are, which is why
            // DeleteSubModel detaches first.
            foreach (var map in mapModel.GetAllMapModel())
            {
                nodeDal.DeleteByFile(map.identifier);
                fileDal.Delete(map.identifier);
            }
        }

        /// <summary>
        /// 删除导图（含子文件）所有图片节点的本地图片
        /// </summary>
        public void DeleteAllImage(MapModel mapModel)
        {
            var nodeRepository = new NodeRepository(databaseType);
            foreach (var map in mapModel.GetAllMapModel())
            {
                // Maps whose nodes were never loaded are read from the database first, so their
                // image nodes can be found. This also sets their RootNodeModel.
                if (map.RootNodeModel == null)
                {
                    nodeRepository.GetNodeModelsByMap(map);
                }
                foreach (var node in map.GetNodeModels().Where(p => p.NodeType == MMNodeType.Image))
                {
                    // Images are looked up by the node's own identifier, and a null or empty path
                    // is skipped. An image that a node only borrows through SourceImageID is not
                    // looked up here.
                    var path = ImageUtil.GetImageNodeResFile(node.identifier);
                    if (!string.IsNullOrEmpty(path))
                    {
                        File.Delete(path);
                    }
                }
            }
        }

        #endregion

        #region 新建

        /// <summary>
        /// 根文件夹：已有则读取，否则新建并保存
        /// </summary>
        public MapModel CreateRootMap()
        {
            // Reuses the root when its row exists, so repeated calls do not create a second root.
            var root = LoadAllData(true);
            if (root == null)
            {
                // The fixed DefaultRootFileID is what lets later LoadAllData calls find this
                // folder.
                root = new MapModel
                {
                    identifier = MapModel.DefaultRootFileID,
                    FileType = MMMapType.Folder,
                    Expanded = true,
                    CreateTime = Utils.GetCurrentTimeStamp()
                };
                SaveToDatabase(root);
            }
            return root;
        }

        /// <summary>
        /// 根文件夹加一个新导图（含中心节点），保存后返回根文件夹
        /// </summary>
        public MapModel CreateRootMapWithDefaultChild(int skinIndex, PageLayoutType layoutType, MMLineType lineType)
        {
            var root = CreateRootMap();
            var map = CreateNewMapModel(skinIndex, layoutType, lineType);
            // With needSave true this writes both the root and the new map rows. SaveData then
            // writes the map again, this time together with its center node.
            AddSubModel(map, true, root);
            SaveData(map);
            return root;
        }

        /// <summary>
        /// 新建导图文件（含中心节点）或文件夹，不保存
        /// </summary>
        public MapModel CreateNewMapModel(int skinIndex, PageLayoutType layoutType, MMLineType lineType = MMLineType.Curved,
            MMMapType mapType = MMMapType.File, bool isFreelayout = false, MMItemType itemType = MMItemType.Map, string mapName = null)
        {
            var map = new MapModel
            {
                SkinIndex = skinIndex,
                LayoutType = layoutType,
                LineType = lineType,
                FileType = mapType,
                isFreelayout = isFreelayout,
                itemType = itemType,
                Name = mapName,
                CreateTime = Utils.GetCurrentTimeStamp()
            };
            // Folders get no root node and keep the given name, which may be null. Files fall back
            // to the default name and get a Root node whose text matches it.
            if (mapType != MMMapType.Folder)
            {
                map.Name = mapName ?? "中心节点";
                // Both MapId and the MapModel reference are set, so the node works before anything
                // is saved or reloaded.
                var root = new NodeModel { Text = map.Name, NodeType = MMNodeType.Root, MapId = map.identifier, MapModel = map };
                map.RootNodeModel = root;
                map.RootNodeId = root.identifier;
            }
            return map;
        }

        /// <summary>
        /// 新建与给定导图风格相同的导图，不保存
        /// </summary>
        public MapModel CreateNewMapModel(MapModel mapModel)
        {
            // Only style settings come from the source map. The name falls back to the default,
            // and the type is always File even when the source is a folder.
            var map = CreateNewMapModel(mapModel.SkinIndex, mapModel.LayoutType, mapModel.LineType, MMMapType.File, mapModel.isFreelayout, mapModel.itemType);
            map.CopyMediumProperties(mapModel);
            return map;
        }

        #endregion

        #region 文件树

        /// <summary>
        /// 加为父文件的最后一个子文件（先离开原父文件）
        /// </summary>
        public void AddSubModel(MapModel subModel, bool needSave, MapModel parentModel)
        {
            // An index of -1 takes InsertSubModel's append branch.
            InsertSubModel(subModel, -1, needSave, parentModel);
        }

        public void InsertSubModel(MapModel subModel, int index, bool needSave, MapModel parentModel)
        {
            var oldParent = subModel.ParentFileModel;
            // Moving between parents detaches the map from the old parent first. That parent's row
            // is saved too when needSave is set.
            if (oldParent != null && oldParent != parentModel)
            {
                RemoveModel(subModel, needSave, oldParent);
            }
            // Removing the map from the new parent first turns a move within the same parent into
            // a reorder, and the index then counts positions without this map. Example: children
            // [A, B, C] with A moved to index 2 become [B, C], then [B, C, A].
            parentModel.ChildFileModels.Remove(subModel);
            parentModel.ChildIds.Remove(subModel.identifier);
            if (index >= 0 && index <= parentModel.ChildFileModels.Count)
            {
                parentModel.ChildFileModels.Insert(index, subModel);
                // ChildIds may be shorter than ChildFileModels, so its index is clamped. An index
                // beyond ChildFileModels appends to both lists.
                parentModel.ChildIds.Insert(Math.Min(index, parentModel.ChildIds.Count), subModel.identifier);
            }
            else
            {
                parentModel.ChildFileModels.Add(subModel);
                parentModel.ChildIds.Add(subModel.identifier);
            }
            subModel.ParentFileModel = parentModel;
            subModel.ParentId = parentModel.identifier;
            if (needSave)
            {
                // Only the parent row and the map row are saved here. An old parent was already
                // saved by RemoveModel above under the same flag.
                SaveToDatabase(new List<MapModel> { parentModel, subModel });
            }
        }

        /// <summary>
        /// 从父文件移除（不删除数据）
        /// </summary>
        public void RemoveModel(MapModel subModel, bool needSave, MapModel parentModel)
        {
            parentModel.ChildFileModels.Remove(subModel);
            parentModel.ChildIds.Remove(subModel.identifier);
            // The back reference is cleared only if it points at this parent, and ParentId is left
            // unchanged.
            if (subModel.ParentFileModel == parentModel)
            {
                subModel.ParentFileModel = null;
            }
            if (needSave)
            {
                // Only the parent row is saved, because the change lives in its ChildIds.
                SaveToDatabase(parentModel);
            }
        }

        /// <summary>
        /// 从父文件移除并删除其数据
        /// </summary>
        public void DeleteSubModel(MapModel subModel, bool needSave, bool deleteImage, MapModel parentModel)
        {
            RemoveModel(subModel, needSave, parentModel);
            if (deleteImage)
            {
                // Images are deleted before the rows, because DeleteAllImage may need to read the
                // nodes from the database to find them.
                DeleteAllImage(subModel);
            }
            DeleteByRecursion(subModel);
        }

        /// <summary>
        /// 祖先文件的修改时间同步为本文件的修改时间，返回这些祖先
        /// </summary>
        public List<MapModel> UpdateParentPathModifyTime(MapModel mapModel)
        {
            var parents = new List<MapModel>();
            // Walks ParentFileModel up to the top. The ancestors are changed only in memory, and
            // the returned list is what remains to be saved.
            for (var parent = mapModel.ParentFileModel; parent != null; parent = parent.ParentFileModel)
            {
                parent.ModifyTime = mapModel.ModifyTime;
                parents.Add(parent);
            }
            return parents;
        }

        public static bool ContainSameMap(MapModel rootMap, MapModel mapModel)
        {
            // True when any map id in mapModel's subtree also appears in rootMap's subtree.
            var ids = new HashSet<string>(rootMap.GetAllMapModel().Select(p => p.identifier));
            return mapModel.GetAllMapModel().Any(p => ids.Contains(p.identifier));
        }

        #endregion

        #region 子图

        /// <summary>
        /// 同一文件树中可作为该节点子图的导图：导图文件，非节点所在导图及其上级，未挂在该节点上
        /// </summary>
        public List<MapModel> SearchFitContentMapForNodeModel(NodeModel nodeModel, MapModel rootMapFile)
        {
            var excluded = new HashSet<MapModel>();
            // The node's own map and every ancestor of it are excluded, so no map can become a
            // content map of a node that lies inside it.
            for (var map = nodeModel.MapModel; map != null; map = map.ParentFileModel)
            {
                excluded.Add(map);
            }
            // Folders and files marked IsRootMap are excluded as well, along with maps already
            // attached to the node.
            return rootMapFile.GetAllMapModel().Where(p => p.FileType != MMMapType.Folder && !p.IsRootMap
                && !excluded.Contains(p) && !nodeModel.ContentMapModels.Contains(p)).ToList();
        }

        /// <summary>
        /// 撤销由节点迁出的子图：子图中心节点的子节点和子文件移回该节点，子图删除
        /// </summary>
        public void RevokeContentMapMigrate(NodeModel nodeModel, MapModel contentMap)
        {
            var nodeRepository = new NodeRepository(databaseType);
            // The content map's nodes are read if needed, so that its root's children can be
            // moved.
            if (contentMap.RootNodeModel == null)
            {
                nodeRepository.GetNodeModelsByMap(contentMap);
            }
            var targetMap = nodeModel.MapModel;
            foreach (var child in contentMap.RootNodeModel?.Children.ToList() ?? new List<NodeModel>())
            {
                // The moves are made without saving. The final SaveData on the target map is what
                // writes them.
                nodeRepository.AddSubModel(child, null, false, nodeModel);
            }
            foreach (var childMap in contentMap.ChildFileModels.ToList())
            {
                // The content map's child files move to the node's map as its last children, which
                // also removes them from the content map's list.
                AddSubModel(childMap, false, targetMap);
            }
            // The node's link to the content map is removed and saved before any rows are deleted.
            nodeRepository.RemoveContentMapModel(contentMap, nodeModel);
            if (contentMap.ParentFileModel != null)
            {
                RemoveModel(contentMap, false, contentMap.ParentFileModel);
            }
            // The child files have already left the content map, so only its own rows are deleted
            // here.
            DeleteByRecursion(contentMap);
            // This comes after the deletion on purpose. The moved nodes' stored rows were not
            // updated by the unsaved moves above, and this save writes them back under the target
            // map.
            SaveData(targetMap);
        }

        /// <summary>
        /// 撤销加入的子图：解除与节点的关系并移回原父文件（没有记录时移到节点所在导图的父文件），返回新的父文件
        /// </summary>
        public MapModel RevokeContentMapForAdd(NodeModel nodeModel, MapModel contentMap, ContentMapInfo contentMapInfo)
        {
            new NodeRepository(databaseType).RemoveContentMapModel(contentMap, nodeModel);
            var nodeMap = nodeModel.MapModel;
            var allMaps = nodeMap.RootFileModel.GetAllMapModel();
            // ParentPath runs from the top file down, as built by NodeRepository.FilePath, so the
            // last id still found in the tree is the deepest surviving old parent. Example: [root,
            // F1, F2] with F2 gone gives F1. With no match, the map falls back to the node map's
            // parent and then to the root file.
            var target = (contentMapInfo?.ParentPath ?? new List<string>()).Select(id => allMaps.Find(p => p.identifier == id)).LastOrDefault(p => p != null)
                ?? nodeMap.ParentFileModel ?? nodeMap.RootFileModel;
            AddSubModel(contentMap, true, target);
            return target;
        }

        #endregion

        #region 复制

        public static string GeneratePrefix()
        {
            // Interlocked keeps concurrent calls from getting the same number, and BuildIdPrefix
            // turns that number into the prefix.
            return Utils.BuildIdPrefix(System.Threading.Interlocked.Increment(ref prefixCount));
        }

        /// <summary>
        /// 复制导图（含子文件和已载入的节点）；copyIdentifier 时各 id 加上新前缀
        /// </summary>
        public MapModel CopyMapModel(MapModel mapModel, bool needSave = false, bool copyIdentifier = true)
        {
            // With copyIdentifier false, the copy keeps every map and node identifier of the
            // source.
            var copy = copyIdentifier ? AddPrefixForMapModelRecursion(mapModel, GeneratePrefix()) : CloneTree(mapModel, id => id);
            if (needSave)
            {
                SaveData(copy);
            }
            return copy;
        }

        /// <summary>
        /// 复制导图树，所有导图与节点 id 改为 前缀 + 原 id（原 id 先去掉旧前缀）
        /// </summary>
        public static MapModel AddPrefixForMapModelRecursion(MapModel mapModel, string prefix)
        {
            // Null or empty ids pass through unchanged.
            return CloneTree(mapModel, id => string.IsNullOrEmpty(id) ? id : prefix + Utils.RemoveIdPrefix(id));
        }

        private static MapModel CloneTree(MapModel mapModel, Func<string, string> newId)
        {
            // Every old-to-new id for maps and nodes is collected during the clone, so references
            // are fixed only once the whole copied tree exists.
            var idMap = new Dictionary<string, string>();
            var maps = new List<MapModel>();
            var copy = CloneMap(mapModel, newId, idMap, maps);
            // The top copy keeps the source's ParentId, but it is not added to any parent's child
            // lists here.
            copy.ParentId = mapModel.ParentId;

            foreach (var map in maps)
            {
                // ChildIds are rebuilt from the copied child models, so ids with no in-memory
                // child are dropped.
                map.ChildIds = new ObservableCollection<string>(map.ChildFileModels.Select(p => p.identifier));
                var root = map.RootNodeModel;
                if (root == null)
                {
                    continue;
                }
                // Parent ids, bracket ids and line end ids inside the node tree are rewritten
                // first.
                NodeRepository.RemapIds(root, idMap);
                foreach (var node in root.GetAllNodes())
                {
                    node.MapId = map.identifier;
                    // Content-map ids that point into the copied subtree switch to the copies, and
                    // ids outside it stay as they were.
                    node.ContentMapIds = new ObservableCollection<string>(node.ContentMapIds.Select(id => idMap.TryGetValue(id, out string mapId) ? mapId : id));
                    foreach (var info in node.ContentMapInfos)
                    {
                        // A null ContentMapId is looked up as an empty string, because a null
                        // dictionary key would throw. It stays null when nothing matches.
                        info.ContentMapId = idMap.TryGetValue(info.ContentMapId ?? "", out string mapId) ? mapId : info.ContentMapId;
                        info.ParentPath = info.ParentPath?.Select(id => idMap.TryGetValue(id, out string pathId) ? pathId : id).ToList();
                    }
                    // Only maps inside the copy get a model and a back reference. A content map
                    // outside the subtree stays in ContentMapIds without a model.
                    node.ContentMapModels = new ObservableCollection<MapModel>(maps.Where(p => node.ContentMapIds.Contains(p.identifier)));
                    foreach (var contentMap in node.ContentMapModels)
                    {
                        contentMap.SourceNodeModel = node;
                    }
                }
            }
            return copy;
        }

        private static MapModel CloneMap(MapModel mapModel, Func<string, string> newId, Dictionary<string, string> idMap, List<MapModel> maps)
        {
            // Copies the source's persisted fields by converting the map to a table row and back.
            var copy = TableConvert.ToModel(TableConvert.ToTable(mapModel));
            copy.identifier = newId(mapModel.identifier);
            // Recorded before the recursion, so node copies and the later remapping can translate
            // this map's id.
            idMap[mapModel.identifier] = copy.identifier;
            copy.IsCloudFile = mapModel.IsCloudFile;
            maps.Add(copy);

            if (mapModel.RootNodeModel != null)
            {
                // keepContentMaps is true so that content-map ids survive the copy and CloneTree
                // can redirect them to the copied maps.
                var root = NodeRepository.Copy(mapModel.RootNodeModel, true, newId, idMap, true);
                root.MapModel = copy;
                copy.RootNodeModel = root;
                copy.RootNodeId = root.identifier;
            }
            // Children are cloned depth first in their current order. Their ChildIds are rebuilt
            // afterwards by CloneTree.
            foreach (var child in mapModel.ChildFileModels)
            {
                var childCopy = CloneMap(child, newId, idMap, maps);
                childCopy.ParentFileModel = copy;
                childCopy.ParentId = copy.identifier;
                copy.ChildFileModels.Add(childCopy);
            }
            return copy;
        }

        /// <summary>
        /// 复制后的导图内，指向原节点的节点链接改为指向对应的复制节点
        /// </summary>
        public void RebuildHyperlinksInMap(MapModel mapModel)
        {
            var nodes = mapModel.GetAllMapModel().SelectMany(p => p.GetNodeModels()).ToList();
            // Nodes are keyed by their id with the prefix removed, and the first node wins on
            // duplicates. A link whose target matches one of these keys is pointed at that node,
            // so links inside a copy stay within the copy; other links are left alone.
            var byOriginalId = nodes.GroupBy(p => Utils.RemoveIdPrefix(p.identifier)).ToDictionary(p => p.Key, p => p.First());
            foreach (var link in nodes.SelectMany(p => p.LinkModels).Where(p => !string.IsNullOrEmpty(p.LinkNodeId)))
            {
                if (byOriginalId.TryGetValue(Utils.RemoveIdPrefix(link.LinkNodeId), out NodeModel target))
                {
                    link.LinkNodeId = target.identifier;
                }
            }
        }

        /// <summary>
        /// 导入的导图：把临时目录中以节点 id（或来源图片 id）命名的图片复制为节点图片
        /// </summary>
        public void LoadAllImageForContentImageNode(MapModel mapModel, string imageFolder)
        {
            if (!Directory.Exists(imageFolder))
            {
                return;
            }
            // Files are listed once, including subfolders. Matching is by file name without
            // extension and is case-sensitive.
            var files = Directory.GetFiles(imageFolder, "*", SearchOption.AllDirectories);
            foreach (var node in mapModel.GetAllMapModel().SelectMany(p => p.GetNodeModels()).Where(p => p.NodeType == MMNodeType.Image))
            {
                // An image named after the node's identifier is preferred over one named after its
                // SourceImageID.
                var file = files.FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == node.identifier)
                    ?? files.FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == node.SourceImageID);
                if (file != null)
                {
                    // An existing file at the destination is overwritten.
                    File.Copy(file, ImageUtil.CreateImageResPath(node.identifier), true);
                }
            }
        }

        #endregion
    }
}
