/*
 * Checks a loaded map tree for broken links between maps and their parents and between nodes and
 * their maps. Every inconsistency found is sorted into one of ten collections of a
 * SyncedResultCheckModel. The checker passes only if all of those collections stay empty. Each
 * call to CheckSyncedFiles builds a fresh result model, so the single shared instance carries no
 * state from one check to the next.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// 检查加载的项目数据（同步完成后）关系是否一致
    /// </summary>
    public class FileSyncResultChecker
    {
        /// <summary>
        /// The single instance, created on the first GetInstance call.
        /// </summary>
        private static FileSyncResultChecker _instance;
        private FileSyncResultChecker()
        {
        }

        /// <summary>
        /// Returns the one checker, constructing it on first use; the private constructor stops
        /// other code from making more.
        /// </summary>
        public static FileSyncResultChecker GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FileSyncResultChecker();
            }
            return _instance;
        }

        /// <summary>
        /// Visits every map from rootMapModel.GetAllMapModel() and every node under each map's root
        /// node, then passes the filled model to Valiate. A null rootMapModel leaves all
        /// collections empty, so the method returns true. checkModel is assigned in every case, so
        /// callers can inspect the findings whether or not the check passed.
        /// </summary>
        public bool CheckSyncedFiles(MapModel rootMapModel, out SyncedResultCheckModel checkModel)
        {
            var syncedResultCheckModel = new SyncedResultCheckModel();
            #region Fill check model
            // Maps
            if (rootMapModel != null)
            {
                var rootFileModel = rootMapModel;
                rootFileModel.GetAllMapModel().ForEach(map =>
                {
                    // The root map has its parent checks skipped, but its nodes are still checked
                    // below.
                    if (map != rootFileModel)
                    {
                        // This is independent of the ParentFileModel test, so a map with neither a
                        // ParentId nor a parent object ends up in both lists.
                        if (string.IsNullOrEmpty(map.ParentId))
                        {
                            syncedResultCheckModel.MapsForParentIdEmptyOrNull.Add(map);
                        }
                        // With no parent object there is nothing to compare, so the id and
                        // child-list checks below are skipped for this map.
                        if (map.ParentFileModel == null)
                        {
                            syncedResultCheckModel.MapsForParentNull.Add(map);
                        }
                        else
                        {
                            var parentMap = map.ParentFileModel;
                            if (!parentMap.identifier.Equals(map.ParentId))
                            {
                                // Dictionary.Add throws on a repeated key; the guard keeps the
                                // first parent recorded if the same map is yielded twice.
                                if (!syncedResultCheckModel.MapsForParentIdDiff.ContainsKey(map))
                                {
                                    syncedResultCheckModel.MapsForParentIdDiff.Add(map, parentMap);
                                }
                            }
                            // The parent must list the child both as an object in ChildFileModels
                            // and by identifier in ChildIds; failing either half records the pair.
                            if (!(parentMap.ChildFileModels.Contains(map) && parentMap.ChildIds.Contains(map.identifier)))
                            {
                                if (!syncedResultCheckModel.MapsForParentDiff.ContainsKey(map))
                                {
                                    syncedResultCheckModel.MapsForParentDiff.Add(map, parentMap);
                                }
                            }
                        }
                    }
                    // Nodes
                    var rootNodeModel = map.RootNodeModel;
                    // Maps without a root node add no node findings.
                    if (rootNodeModel != null)
                    {
                        rootNodeModel.GetAllNodes().ToList().ForEach(nodeModel =>
                        {
                            if (nodeModel.MapModel == null)
                            {
                                syncedResultCheckModel.NodesForMapNull.Add(nodeModel);
                            }
                            else
                            {
                                // Each node is checked against two references: the map being
                                // walked here, and the map of that map's root node below. For
                                // example, if the map walked is M, the root node's MapModel is X,
                                // and a node's MapModel is X, the node lands only in
                                // NodeMapsForMapDiff.
                                if (nodeModel.MapModel != map)
                                {
                                    if (!syncedResultCheckModel.NodeMapsForMapDiff.ContainsKey(nodeModel))
                                    {
                                        syncedResultCheckModel.NodeMapsForMapDiff.Add(nodeModel, map);
                                    }
                                }
                                if (nodeModel.MapModel != rootNodeModel.MapModel)
                                {
                                    if (!syncedResultCheckModel.NodesForMapDiff.ContainsKey(nodeModel))
                                    {
                                        syncedResultCheckModel.NodesForMapDiff.Add(nodeModel, rootNodeModel);
                                    }
                                }
                            }
                            // The id checks mirror the object checks. They run even when MapModel
                            // was null, so one node can appear in several collections.
                            if (string.IsNullOrEmpty(nodeModel.MapId))
                            {
                                syncedResultCheckModel.NodesForMapIdEmptyOrNull.Add(nodeModel);
                            }
                            else
                            {
                                if (!nodeModel.MapId.Equals(map.identifier))
                                {
                                    if (!syncedResultCheckModel.NodeMapsForMapIdDiff.ContainsKey(nodeModel))
                                    {
                                        syncedResultCheckModel.NodeMapsForMapIdDiff.Add(nodeModel, map);
                                    }
                                }
                                // If the root node's MapId is null, Equals(null) is false, so
                                // every node with a non-empty MapId is recorded here.
                                if (!nodeModel.MapId.Equals(rootNodeModel.MapId))
                                {
                                    if (!syncedResultCheckModel.NodesForMapIdDiff.ContainsKey(nodeModel))
                                    {
                                        syncedResultCheckModel.NodesForMapIdDiff.Add(nodeModel, rootNodeModel);
                                    }
                                }
                            }
                        });

                    }

                });
            }
            #endregion
            // Assigned before validation so the details reach the caller even on failure.
            checkModel = syncedResultCheckModel;
            return Valiate(syncedResultCheckModel);
        }
        /// <summary>
        /// 实体关系验证
        /// </summary>
        /// <returns></returns>
        private bool Valiate(SyncedResultCheckModel checkModel)
        {
            // Any non-empty collection fails the check. The pairing of the tests only decides
            // which one returns first, not the result.
            if (checkModel.MapsForParentDiff.Any() || checkModel.MapsForParentIdDiff.Any())
            {
                return false;
            }
            if (checkModel.MapsForParentNull.Any() || checkModel.MapsForParentIdEmptyOrNull.Any())
            {
                return false;
            }
            if (checkModel.NodeMapsForMapDiff.Any() || checkModel.NodeMapsForMapIdDiff.Any())
            {
                return false;
            }
            if (checkModel.NodesForMapNull.Any() || checkModel.NodesForMapIdEmptyOrNull.Any())
            {
                return false;
            }
            if (checkModel.NodesForMapDiff.Any() || checkModel.NodesForMapIdDiff.Any())
            {
                return false;
            }
            // Reached only when all ten collections are empty.
            return true;
        }
        private static object locker = new object();
    }

    /// <summary>
    /// Holds the findings of one check. Dictionaries map the offending map or node to what it was
    /// compared against. Lists hold items whose reference or id is missing.
    /// </summary>
    public class SyncedResultCheckModel
    {
        /// <summary>
        /// Key is the child map; value is the ParentFileModel that does not list it in both
        /// ChildFileModels and ChildIds.
        /// </summary>
        public Dictionary<MapModel, MapModel> MapsForParentDiff { get; private set; }
        public Dictionary<MapModel, MapModel> MapsForParentIdDiff { get; private set; }
        public List<MapModel> MapsForParentNull { get; private set; }
        public List<MapModel> MapsForParentIdEmptyOrNull { get; private set; }
        /// <summary>
        /// Key is the node; value is the map that was being walked when the node's MapModel did not
        /// match it.
        /// </summary>
        public Dictionary<NodeModel, MapModel> NodeMapsForMapDiff { get; private set; }
        public Dictionary<NodeModel, MapModel> NodeMapsForMapIdDiff { get; private set; }
        public List<NodeModel> NodesForMapNull { get; private set; }
        public List<NodeModel> NodesForMapIdEmptyOrNull { get; private set; }
        /// <summary>
        /// Key is the node; value is the root node of the walked map, whose MapModel differed from
        /// the node's.
        /// </summary>
        public Dictionary<NodeModel, NodeModel> NodesForMapDiff { get; private set; }
        public Dictionary<NodeModel, NodeModel> NodesForMapIdDiff { get; private set; }

        /// <summary>
        /// Creates all ten collections up front, and the setters are private, so Valiate and
        /// callers can use them without null checks.
        /// </summary>
        public SyncedResultCheckModel()
        {
            this.MapsForParentDiff = new Dictionary<MapModel, MapModel>();
            this.MapsForParentIdDiff = new Dictionary<MapModel, MapModel>();
            this.MapsForParentNull = new List<MapModel>();
            this.MapsForParentIdEmptyOrNull = new List<MapModel>();
            this.NodeMapsForMapDiff = new Dictionary<NodeModel, MapModel>();
            this.NodeMapsForMapIdDiff = new Dictionary<NodeModel, MapModel>();
            this.NodesForMapNull = new List<NodeModel>();
            this.NodesForMapIdEmptyOrNull = new List<NodeModel>();
            this.NodesForMapDiff = new Dictionary<NodeModel, NodeModel>();
            this.NodesForMapIdDiff = new Dictionary<NodeModel, NodeModel>();

        }
    }
}
