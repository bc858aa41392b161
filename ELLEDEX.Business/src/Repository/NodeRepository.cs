/*
 * Keeps node trees in memory and the node table of one database in step. Loading turns rows into
 * models and links them with BuildTree, which MapRepository also uses. Tree edits keep Children,
 * ChildIds, LeftNodeIDs, RightNodeIDs, Parent, ParentId and the map reference consistent, and save
 * the parents and the moved branch when asked. Copying goes through the table form, records
 * old-to-new ids, and then RemapIds fixes references inside the copied branch. The image helpers
 * find a node's local image and shrink images below a size limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.DAL.Entity;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 节点的读写与树结构操作（内存模型与 NodeTable 同步）
    /// </summary>
    public class NodeRepository
    {
        private readonly NodeTableDal nodeDal;

        public NodeRepository(DatabaseType databaseType = DatabaseType.User)
        {
            nodeDal = new NodeTableDal(databaseType);
        }

        #region 保存与读取

        public bool SaveToDatabase(NodeModel nodeModel)
        {
            // A null node returns false without calling the DAL.
            return nodeModel != null && nodeDal.Save(TableConvert.ToTable(nodeModel));
        }

        public bool SaveToDatabase(List<NodeModel> nodeModels)
        {
            // Null entries are skipped, and the rest go to the DAL in a single Save call.
            return nodeDal.Save(nodeModels.Where(p => p != null).Select(TableConvert.ToTable).ToList());
        }

        public void SaveToDatabase(List<NodeModel> nodeModels, Action<bool> callback)
        {
            // Runs synchronously. The callback receives the save result.
            bool success = SaveToDatabase(nodeModels);
            callback?.Invoke(success);
        }

        /// <summary>
        /// 保存节点及其全部后代（含概要节点）
        /// </summary>
        public bool SaveData(NodeModel nodeModel)
        {
            // Every node in the branch is written, not only the ones that changed.
            return SaveToDatabase(nodeModel.GetAllNodes());
        }

        public void RollBack()
        {
            // Rolls back only this repository's node DAL.
            nodeDal.RollBack();
        }

        public List<NodeModel> GetListByIdList(List<string> ids)
        {
            return nodeDal.GetListByIdList(ids).Select(TableConvert.ToModel).ToList();
        }

        /// <summary>
        /// 从数据库载入导图的全部节点并建立树结构，设为导图的根节点
        /// </summary>
        public List<NodeModel> GetNodeModelsByMap(MapModel mapModel)
        {
            var nodes = nodeDal.GetNodeTablesByFileId(mapModel.identifier).Select(TableConvert.ToModel).ToList();
            // Content maps are resolved against every file under the map's root file, so a node
            // can point to a content map anywhere in that tree.
            var allMaps = mapModel.RootFileModel.GetAllMapModel();
            BuildTree(nodes, allMaps);

            // Uses the same root choice as MapRepository.LoadNodes: RootNodeId first, otherwise
            // the first parentless node that is not a bracket node. If neither is found, the map's
            // root fields stay unchanged.
            var root = nodes.Find(p => p.identifier == mapModel.RootNodeId)
                ?? nodes.Find(p => string.IsNullOrEmpty(p.ParentId) && !p.isBracketNode);
            if (root != null)
            {
                mapModel.RootNodeModel = root;
                mapModel.RootNodeId = root.identifier;
                root.MapModel = mapModel;
            }
            // Only nodes without a linked parent get the map reference here, not their
            // descendants.
            foreach (var node in nodes.Where(p => p.Parent == null))
            {
                node.MapModel = mapModel;
            }
            return nodes;
        }

        /// <summary>
        /// 按 ChildIds、括号和子图 id 建立节点间与节点到子图的引用
        /// </summary>
        internal static void BuildTree(List<NodeModel> nodes, List<MapModel> maps)
        {
            var nodeDict = new Dictionary<string, NodeModel>();
            foreach (var node in nodes)
            {
                // If an id appears twice, the later node replaces the earlier one.
                nodeDict[node.identifier] = node;
            }
            foreach (var node in nodes)
            {
                // Child ids with no matching node are skipped, so Children can end up shorter than
                // ChildIds.
                foreach (var childId in node.ChildIds)
                {
                    if (nodeDict.TryGetValue(childId, out NodeModel child))
                    {
                        node.Children.Add(child);
                        child.Parent = node;
                    }
                }
                foreach (var bracket in node.BracketData)
                {
                    // Bracket sub-nodes get no Parent, which is why the loaders treat them as
                    // top-level nodes.
                    if (bracket.subNodeId != null && nodeDict.TryGetValue(bracket.subNodeId, out NodeModel subNode))
                    {
                        bracket.SubNode = subNode;
                    }
                }
                foreach (var contentId in node.ContentMapIds)
                {
                    // A null maps list skips content maps entirely. When several nodes list the
                    // same map, the last one becomes its SourceNodeModel.
                    var map = maps?.Find(p => p.identifier == contentId);
                    if (map != null)
                    {
                        node.ContentMapModels.Add(map);
                        map.SourceNodeModel = node;
                    }
                }
            }
        }

        /// <summary>
        /// 修复节点的丢失子节点与重复父子关系，callback 返回是否找到并修复
        /// </summary>
        public void FindLostNodeById(string identifier, Action<bool> callback)
        {
            var lostNodes = new List<NodeTable>();
            // lostNodes is passed by ref to both DAL calls, and whatever rows they leave in it are
            // saved together.
            nodeDal.FindLostNodeTable(identifier, ref lostNodes);
            nodeDal.RemoveDupRelationship(identifier, ref lostNodes);
            // With no rows collected nothing is saved and the callback gets false. Otherwise it
            // gets the save result.
            bool found = lostNodes.Count > 0 && nodeDal.Save(lostNodes);
            callback?.Invoke(found);
        }

        #endregion

        #region 树结构

        public void AddSubModel(NodeModel subModel, NodeIndex nodeIndex, NodeModel parentModel)
        {
            AddSubModel(subModel, nodeIndex, true, parentModel);
        }

        /// <summary>
        /// 把节点加到父节点的 nodeIndex 位置（null 或 -1 时加在末尾）；节点原来的父节点先去掉它
        /// </summary>
        public void AddSubModel(NodeModel subModel, NodeIndex nodeIndex, bool needSave, NodeModel parentModel)
        {
            var oldParent = subModel.Parent;
            if (oldParent != null && oldParent != parentModel)
            {
                Detach(subModel, oldParent);
            }
            // The node is also removed from the new parent, so adding it to the same parent again
            // reorders it instead of duplicating it.
            Detach(subModel, parentModel);

            // Children and ChildIds use the same TotalIndex, and a missing or out-of-range index
            // appends. Example: children [A, B] with C at TotalIndex 1 become [A, C, B].
            Insert(parentModel.Children, subModel, nodeIndex?.TotalIndex ?? -1);
            Insert(parentModel.ChildIds, subModel.identifier, nodeIndex?.TotalIndex ?? -1);
            // The node joins the left list when LeftIndex is 0 or more, otherwise the right list
            // when RightIndex is. With neither, it stays out of both side lists, since Detach
            // cleared them.
            if (nodeIndex != null && nodeIndex.LeftIndex >= 0)
            {
                Insert(parentModel.LeftNodeIDs, subModel.identifier, nodeIndex.LeftIndex);
            }
            else if (nodeIndex != null && nodeIndex.RightIndex >= 0)
            {
                Insert(parentModel.RightNodeIDs, subModel.identifier, nodeIndex.RightIndex);
            }
            subModel.Parent = parentModel;
            subModel.ParentId = parentModel.identifier;
            // The whole moved branch takes the parent's map, so moving between maps updates every
            // descendant's MapId.
            SetMap(subModel, parentModel.MapModel);

            if (needSave)
            {
                // Saved in this order: the new parent, then the old parent if it differs, then the
                // moved branch itself.
                SaveToDatabase(parentModel);
                if (oldParent != null && oldParent != parentModel)
                {
                    SaveToDatabase(oldParent);
                }
                SaveData(subModel);
            }
        }

        /// <summary>
        /// 从父节点移除（不删除节点数据）并保存父节点
        /// </summary>
        public void RemoveSubModel(NodeModel subModel, NodeModel parentModel)
        {
            if (parentModel == null)
            {
                return;
            }
            Detach(subModel, parentModel);
            // ParentId and the map reference are left unchanged, and only the parent row is saved.
            subModel.Parent = null;
            SaveToDatabase(parentModel);
        }

        /// <summary>
        /// 在同一父节点内调整节点顺序
        /// </summary>
        public void MoveToParentModel(NodeModel parentModel, NodeIndex nodeIndex, bool needSaveNode, NodeModel nodeModel)
        {
            // A node that is not a child of parentModel is ignored.
            if (nodeModel.Parent != parentModel)
            {
                return;
            }
            // Re-adding the node with needSave false performs the reorder. The parent is always
            // saved afterwards, and the node itself only when needSaveNode is set.
            AddSubModel(nodeModel, nodeIndex, false, parentModel);
            SaveToDatabase(parentModel);
            if (needSaveNode)
            {
                SaveToDatabase(nodeModel);
            }
        }

        /// <summary>
        /// 从父节点移除并删除节点及其后代的数据
        /// </summary>
        public void Delete(NodeModel parentModel, NodeModel nodeModel)
        {
            if (parentModel != null)
            {
                // With a null parent, only the rows are deleted.
                Detach(nodeModel, parentModel);
                SaveToDatabase(parentModel);
            }
            nodeModel.Parent = null;
            // Rows of the node and all its descendants are removed in one DAL call.
            DeleteFromDatabase(nodeModel);
        }

        /// <summary>
        /// 让后代节点的父引用、父 id、所在导图与本节点一致
        /// </summary>
        public void ValidateChildModel(NodeModel nodeModel)
        {
            // ChildIds is rebuilt from Children, dropping ids with no loaded child, and
            // LeftNodeIDs and RightNodeIDs are not touched. The recursion repeats this at every
            // level down to the leaves.
            nodeModel.ChildIds = new System.Collections.ObjectModel.ObservableCollection<string>(nodeModel.Children.Select(p => p.identifier));
            foreach (var child in nodeModel.Children)
            {
                child.Parent = nodeModel;
                child.ParentId = nodeModel.identifier;
                SetMap(child, nodeModel.MapModel);
                ValidateChildModel(child);
            }
        }

        public void AddCustomWidth(string layoutName, int width, NodeModel nodeModel)
        {
            // Widths are kept per layout name, so setting the same name again replaces the old
            // width. Nothing is saved here.
            nodeModel.CustomWidth[layoutName] = width;
        }

        #endregion

        #region 括号

        public void AddBracketModel(NodeModel attachedModel, BracketModel bracketModel, NodeModel subNodeModel)
        {
            bracketModel.attachedNodeId = attachedModel.identifier;
            bracketModel.subNodeId = subNodeModel.identifier;
            bracketModel.SubNode = subNodeModel;
            // Marked as a bracket node so that the root choice on reload skips it.
            subNodeModel.isBracketNode = true;
            SetMap(subNodeModel, attachedModel.MapModel);
            attachedModel.BracketData.Add(bracketModel);
            // The attached node's row holds the bracket data, and the sub-node's branch is saved
            // as rows of its own.
            SaveToDatabase(attachedModel);
            SaveData(subNodeModel);
        }

        public void DeleteBracketforAttachNode(NodeModel attachedModel, BracketModel bracketModel, NodeModel subNodeModel)
        {
            // Every bracket on the node with the same subNodeId is removed, and then the sub-node
            // and its descendants are deleted.
            attachedModel.BracketData.RemoveAll(p => p.subNodeId == bracketModel.subNodeId);
            SaveToDatabase(attachedModel);
            DeleteFromDatabase(subNodeModel);
        }

        #endregion

        #region 子图

        public void AddContentMapModel(MapModel mapModel, NodeModel nodeModel, ContentMapType contentMapType, MapModel oldParentModel = null)
        {
            // Adding the same map twice leaves the lists unchanged, but still resets
            // SourceNodeModel and saves the node.
            if (!nodeModel.ContentMapIds.Contains(mapModel.identifier))
            {
                nodeModel.ContentMapIds.Add(mapModel.identifier);
                nodeModel.ContentMapModels.Add(mapModel);
                nodeModel.ContentMapInfos.Add(new ContentMapInfo
                {
                    ContentMapId = mapModel.identifier,
                    ContentMapType = contentMapType,
                    ParentPath = FilePath(oldParentModel)
                });
            }
            mapModel.SourceNodeModel = nodeModel;
            SaveToDatabase(nodeModel);
        }

        private static List<string> FilePath(MapModel mapModel)
        {
            var path = new List<string>();
            for (var map = mapModel; map != null; map = map.ParentFileModel)
            {
                // Inserting at 0 gives a path from the topmost file down to mapModel itself, and a
                // null map gives an empty list. Example: F2 inside F1 inside root gives [root, F1,
                // F2].
                path.Insert(0, map.identifier);
            }
            return path;
        }

        public void RemoveContentMapModel(MapModel mapModel, NodeModel nodeModel)
        {
            nodeModel.ContentMapIds.Remove(mapModel.identifier);
            nodeModel.ContentMapModels.Remove(mapModel);
            // All info entries for this map id are removed. ToList copies them first, so the
            // collection is not changed while it is being enumerated.
            foreach (var info in nodeModel.ContentMapInfos.Where(p => p.ContentMapId == mapModel.identifier).ToList())
            {
                nodeModel.ContentMapInfos.Remove(info);
            }
            // The back reference is cleared only when it points at this node.
            if (mapModel.SourceNodeModel == nodeModel)
            {
                mapModel.SourceNodeModel = null;
            }
            SaveToDatabase(nodeModel);
        }

        /// <summary>
        /// 节点及其后代所挂的子图
        /// </summary>
        public List<MapModel> GetAllChildMapModels(NodeModel nodeModel)
        {
            // Distinct keeps a map attached to several nodes only once.
            return nodeModel.GetAllNodes().SelectMany(p => p.ContentMapModels).Distinct().ToList();
        }

        #endregion

        #region 复制

        /// <summary>
        /// 复制节点；recursive 时连同后代与概要节点，newIdentifier 时使用新 id
        /// </summary>
        public NodeModel CopyNodeModel(NodeModel nodeModel, bool needSave, bool recursive, bool newIdentifier)
        {
            var idMap = new Dictionary<string, string>();
            // New ids are random GUIDs. Without newIdentifier, the copy keeps every id.
            var copy = Copy(nodeModel, recursive, newIdentifier ? (Func<string, string>)(id => Guid.NewGuid().ToString()) : id => id, idMap);
            // Parent, bracket and line references inside the copy are pointed at the new ids.
            RemapIds(copy, idMap);
            if (needSave)
            {
                SaveData(copy);
            }
            return copy;
        }

        /// <summary>
        /// 只复制节点本身（新 id，不含子节点）
        /// </summary>
        public NodeModel CopySelf(NodeModel nodeModel)
        {
            return CopyNodeModel(nodeModel, false, false, true);
        }

        /// <summary>
        /// 复制多个节点分支（新 id，不保存），idMap 返回旧 id 到新 id 的对应
        /// </summary>
        public List<NodeModel> CopyNodeModelsWithoutSave(List<NodeModel> nodeModels, ref Dictionary<string, string> idMap)
        {
            // A dictionary passed in by the caller is filled in place, so ids from several calls
            // can be collected in one dictionary.
            var map = idMap ?? new Dictionary<string, string>();
            var copies = nodeModels.Select(p => Copy(p, true, id => Guid.NewGuid().ToString(), map)).ToList();
            foreach (var copy in copies)
            {
                // Each branch is remapped with the shared dictionary, so a line whose end lies in
                // another copied branch also points to that branch's copy.
                RemapIds(copy, map);
            }
            idMap = map;
            return copies;
        }

        /// <summary>
        /// 深拷贝（经存储形式），新 id 由 newId 给出并记入 idMap
        /// </summary>
        internal static NodeModel Copy(NodeModel nodeModel, bool recursive, Func<string, string> newId, Dictionary<string, string> idMap, bool keepContentMaps = false)
        {
            // The table round trip copies the stored fields, and the in-memory links are rebuilt
            // below.
            var copy = TableConvert.ToModel(TableConvert.ToTable(nodeModel));
            copy.identifier = newId(nodeModel.identifier);
            idMap[nodeModel.identifier] = copy.identifier;
            // The copy still refers to the source's map until a caller moves it.
            copy.MapModel = nodeModel.MapModel;
            // The child and side lists are refilled only from copied children, so a non-recursive
            // copy has none.
            copy.ChildIds.Clear();
            copy.LeftNodeIDs.Clear();
            copy.RightNodeIDs.Clear();
            if (!keepContentMaps)
            {
                // 子图只属于原节点
                copy.ContentMapIds.Clear();
                copy.ContentMapInfos.Clear();
            }
            if (copy.NodeType == MMNodeType.Image && string.IsNullOrEmpty(copy.SourceImageID))
            {
                // 复制的图片节点借用原节点的图片
                copy.SourceImageID = nodeModel.identifier;
            }
            if (!recursive)
            {
                // Without recursion the bracket sub-nodes are not copied, so the bracket data is
                // dropped rather than left pointing at the original's sub-nodes.
                copy.BracketData.Clear();
                return copy;
            }

            foreach (var child in nodeModel.Children)
            {
                var childCopy = Copy(child, true, newId, idMap, keepContentMaps);
                childCopy.Parent = copy;
                copy.Children.Add(childCopy);
                copy.ChildIds.Add(childCopy.identifier);
                // Side membership is carried over child by child, using the new child ids.
                if (nodeModel.LeftNodeIDs.Contains(child.identifier))
                {
                    copy.LeftNodeIDs.Add(childCopy.identifier);
                }
                if (nodeModel.RightNodeIDs.Contains(child.identifier))
                {
                    copy.RightNodeIDs.Add(childCopy.identifier);
                }
            }
            // Brackets are matched by index, so the source's BracketData must be in the same order
            // and have at least as many entries as the copy's.
            for (int i = 0; i < copy.BracketData.Count; i++)
            {
                var subNode = nodeModel.BracketData[i].SubNode;
                if (subNode != null)
                {
                    // Each bracket sub-node is copied as a whole branch with the same id function
                    // and dictionary, and RemapIds later points subNodeId at the copy.
                    copy.BracketData[i].SubNode = Copy(subNode, true, newId, idMap, keepContentMaps);
                }
            }
            return copy;
        }

        /// <summary>
        /// 把复制分支内的父 id、括号和连线终点指向复制后的节点
        /// </summary>
        internal static void RemapIds(NodeModel copy, Dictionary<string, string> idMap)
        {
            // Only ids found in idMap change, so references that leave the copied branch still
            // point at the originals.
            foreach (var node in copy.GetAllNodes())
            {
                if (node.ParentId != null && idMap.TryGetValue(node.ParentId, out string parentId))
                {
                    node.ParentId = parentId;
                }
                foreach (var bracket in node.BracketData)
                {
                    // attachedNodeId is reset to the owning node, and subNodeId follows the copied
                    // SubNode when there is one.
                    bracket.attachedNodeId = node.identifier;
                    bracket.subNodeId = bracket.SubNode?.identifier ?? bracket.subNodeId;
                }
                foreach (var line in node.FlowChartLineDatas.Cast<LineBaseModel>().Concat(node.ConnectLineDatas))
                {
                    // Only the end ids of lines are remapped, because each line belongs to the
                    // node being walked.
                    if (line.eID != null && idMap.TryGetValue(line.eID, out string endId))
                    {
                        line.eID = endId;
                    }
                }
            }
        }

        #endregion

        #region 图片

        /// <summary>
        /// 图片节点的本地图片文件；借用源节点图片时 needUpdateDataBase 为真（需存为本节点图片）
        /// </summary>
        public static string GetImageResPath(NodeModel nodeModel, out bool needUpdateDataBase)
        {
            needUpdateDataBase = false;
            var path = ImageUtil.GetImageNodeResFile(nodeModel.identifier);
            // Falls back to the source node's image only when the node has no image of its own.
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(nodeModel.SourceImageID))
            {
                path = ImageUtil.GetImageNodeResFile(nodeModel.SourceImageID);
                needUpdateDataBase = !string.IsNullOrEmpty(path);
            }
            return path;
        }

        /// <summary>
        /// 编码为 JPEG，逐步降低质量直到不超过 numMB 兆
        /// </summary>
        public static byte[] CompressBitmapSourceToLessNumMB(BitmapSource bitmapSource, int numMB)
        {
            byte[] bytes = null;
            // Tries qualities 95, 85, down to 5, ten encodings in all. It returns the first result
            // within the limit, or the quality-5 bytes if none fits.
            for (int quality = 95; quality >= 5; quality -= 10)
            {
                var encoder = new JpegBitmapEncoder { QualityLevel = quality };
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    bytes = stream.ToArray();
                }
                // The limit is computed in int arithmetic, so 2 MB gives 2097152 bytes.
                if (bytes.Length <= numMB * 1024 * 1024)
                {
                    break;
                }
            }
            return bytes;
        }

        /// <summary>
        /// 按比例缩小图片直到 PNG 编码不超过 numMB 兆
        /// </summary>
        public static System.Drawing.Bitmap CompressBitmapToLessNumMB(System.Drawing.Bitmap bitmap, int numMB)
        {
            var result = bitmap;
            while (true)
            {
                using (var stream = new MemoryStream())
                {
                    result.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    // Stops once the PNG fits or either side is below 2 pixels, so the loop ends
                    // even when the limit cannot be reached.
                    if (stream.Length <= numMB * 1024 * 1024 || result.Width < 2 || result.Height < 2)
                    {
                        return result;
                    }
                }
                // Each step scales both sides to three quarters, rounded down. For example,
                // 1000x800 becomes 750x600.
                var smaller = new System.Drawing.Bitmap(result, new System.Drawing.Size(result.Width * 3 / 4, result.Height * 3 / 4));
                // Intermediate bitmaps are disposed, but the caller's original never is. The
                // returned bitmap is either the original or a new bitmap.
                if (result != bitmap)
                {
                    result.Dispose();
                }
                result = smaller;
            }
        }

        #endregion

        private static void Detach(NodeModel subModel, NodeModel parentModel)
        {
            // The node is removed from all four lists, and entries that are not present are simply
            // ignored.
            parentModel.Children.Remove(subModel);
            parentModel.ChildIds.Remove(subModel.identifier);
            parentModel.LeftNodeIDs.Remove(subModel.identifier);
            parentModel.RightNodeIDs.Remove(subModel.identifier);
        }

        private static void Insert<T>(IList<T> list, T item, int index)
        {
            // An index equal to Count is handled by Insert and lands at the end. Negative or
            // larger indices append.
            if (index >= 0 && index <= list.Count)
            {
                list.Insert(index, item);
            }
            else
            {
                list.Add(item);
            }
        }

        private static void SetMap(NodeModel nodeModel, MapModel mapModel)
        {
            foreach (var node in nodeModel.GetAllNodes())
            {
                node.MapModel = mapModel;
                // A null map clears MapId for the whole branch.
                node.MapId = mapModel?.identifier;
            }
        }

        private void DeleteFromDatabase(NodeModel nodeModel)
        {
            // The ids of the whole branch go to the DAL in one call.
            var ids = nodeModel.GetAllNodes().Select(p => p.identifier).ToList();
            nodeDal.DeleteByIdList(ids);
        }
    }
}
