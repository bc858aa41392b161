/*
 * Decides whether a file really changed after an edit by comparing serialized node snapshots.
 * Callers record nodes' earlier state with UpdateNodesModifyCheckPool, grouped by map id.
 * CheckFileModifyState later takes and removes that map's group and serializes the map's current
 * nodes the same way. If a snapshot differs, or none was recorded, it raises the file's
 * priorities, stamps its time and saves it, then marks and saves each ancestor folder. Only fields
 * kept by the table conversion count as changes, and all pool access happens under a lock on the
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 文件修改检查：编辑前记下节点原样（按导图分组），编辑后与现状比较，
    /// 确有改动时标记文件及其上级文件为已修改并保存
    /// </summary>
    public class FileModifyCheckManager
    {
        private static readonly FileModifyCheckManager instance = new FileModifyCheckManager();

        /// <summary>
        /// 导图 id -> (节点 id -> 编辑前的存储形式)
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> checkPool = new Dictionary<string, Dictionary<string, string>>();

        public static FileModifyCheckManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 节点编辑前的副本；该节点已在检查池中时取池中更早的原样
        /// </summary>
        public NodeModel GetPreModifiedNodeModel(NodeModel nodeModel)
        {
            if (nodeModel == null)
            {
                return null;
            }
            lock (checkPool)
            {
                string json = null;
                // A node without a map, or one not yet pooled, is copied from its current state
                // instead.
                if (nodeModel.MapModel != null && checkPool.TryGetValue(nodeModel.MapModel.identifier, out var nodes))
                {
                    nodes.TryGetValue(nodeModel.identifier, out json);
                }
                // The round trip through NodeTable builds a new NodeModel that shares no objects
                // with the live node but carries only what the conversion keeps.
                var table = json != null ? JsonConvert.DeserializeObject<ELLEDEX.DAL.Entity.NodeTable>(json) : TableConvert.ToTable(nodeModel);
                var copy = TableConvert.ToModel(table);
                // Lets later lookups by map id, like the one above, find the same pool group for
                // the copy.
                copy.MapModel = nodeModel.MapModel;
                return copy;
            }
        }

        public List<NodeModel> GetPreModifiedNodeModels(List<NodeModel> nodeModels)
        {
            // Throws on a null list. Null items map to null.
            return nodeModels.Select(GetPreModifiedNodeModel).ToList();
        }

        /// <summary>
        /// 记入检查池（已有的更早原样保留）
        /// </summary>
        public void UpdateNodesModifyCheckPool(MapModel mapModel, List<NodeModel> preModifiedNodes)
        {
            if (mapModel == null || preModifiedNodes == null)
            {
                return;
            }
            lock (checkPool)
            {
                if (!checkPool.TryGetValue(mapModel.identifier, out var nodes))
                {
                    nodes = new Dictionary<string, string>();
                    checkPool[mapModel.identifier] = nodes;
                }
                // The first snapshot wins. A node already pooled keeps its earliest state, so
                // several edits before one check compare against the state before the first edit.
                foreach (var node in preModifiedNodes.Where(p => p != null && !nodes.ContainsKey(p.identifier)))
                {
                    nodes[node.identifier] = Stored(node);
                }
            }
        }

        public void RemoveNodesFromModifiedCheckPool(MapModel mapModel)
        {
            lock (checkPool)
            {
                if (mapModel != null)
                {
                    checkPool.Remove(mapModel.identifier);
                }
            }
        }

        /// <summary>
        /// 检查池中的节点与现状比较；有改动（或没有可比较的原样）时按 priority 标记文件已修改、
        /// 更新修改时间并保存，上级文件一并标记
        /// </summary>
        public void CheckFileModifyState(MapModel mapModel, DatabaseType databaseType = DatabaseType.User, ModifyPriority priority = ModifyPriority.ModifiyNodeContent)
        {
            if (mapModel == null)
            {
                return;
            }
            Dictionary<string, string> preNodes;
            lock (checkPool)
            {
                // Taking and removing the group under the lock means each group is checked once.
                // The comparison and saving run outside the lock.
                checkPool.TryGetValue(mapModel.identifier, out preNodes);
                checkPool.Remove(mapModel.identifier);
            }
            // With no snapshots there is nothing to compare, so the file is treated as modified.
            if (preNodes != null && preNodes.Count > 0)
            {
                // ToDictionary throws if two current nodes share an identifier.
                var current = mapModel.GetNodeModels().ToDictionary(p => p.identifier, Stored);
                // A pooled node missing from the map counts as a change. A node added since then
                // is not in preNodes, so an addition alone does not count; for example, pooled A
                // and B with current A, B and C is unchanged.
                bool changed = preNodes.Any(p => !current.TryGetValue(p.Key, out string now) || now != p.Value);
                if (!changed)
                {
                    return;
                }
            }

            // Priorities only rise here. A lower priority never overwrites a higher one.
            MarkModified(mapModel, priority);
            mapModel.ModifyTime = Utils.GetCurrentTimeStamp();
            new MapRepository(databaseType).SaveToDatabase(mapModel);
            UpdateParentMapModifyState(mapModel, databaseType);
        }

        /// <summary>
        /// 上级文件夹标记为内容有修改，修改时间同本文件
        /// </summary>
        public void UpdateParentMapModifyState(MapModel mapModel)
        {
            UpdateParentMapModifyState(mapModel, DatabaseType.User);
        }

        private void UpdateParentMapModifyState(MapModel mapModel, DatabaseType databaseType)
        {
            var parents = new List<MapModel>();
            for (var parent = mapModel.ParentFileModel; parent != null; parent = parent.ParentFileModel)
            {
                MarkModified(parent, ModifyPriority.DirContentModify);
                // Ancestors take the file's time stamp, or the current time if the file has none.
                parent.ModifyTime = mapModel.ModifyTime ?? Utils.GetCurrentTimeStamp();
                parents.Add(parent);
            }
            if (parents.Count > 0)
            {
                // Saves all ancestors in one call after the walk, and saves nothing when the file
                // has no parent.
                new MapRepository(databaseType).SaveToDatabase(parents);
            }
        }

        private static void MarkModified(MapModel mapModel, ModifyPriority priority)
        {
            // Compares enum values as integers, so their order follows the numeric values.
            // ModifyPriority and FileModifyPriority rise independently.
            if ((int)mapModel.ModifyPriority < (int)priority)
            {
                mapModel.ModifyPriority = priority;
            }
            if ((int)mapModel.FileModifyPriority < (int)priority)
            {
                mapModel.FileModifyPriority = priority;
            }
        }

        private static string Stored(NodeModel nodeModel)
        {
            // Newtonsoft writes properties in a fixed order, so equal stored fields give equal
            // strings.
            return JsonConvert.SerializeObject(TableConvert.ToTable(nodeModel));
        }
    }
}
