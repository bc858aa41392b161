/*
 * Checks, after a sync, that a tree of MapModel folders and the nodes they hold still point at
 * each other consistently. CheckSyncedFiles walks every map that the root's GetAllMapModel
 * returns. For each non-root map it compares the parent object and the stored ParentId with the
 * parent's own child lists, then it walks the nodes under each map's RootNodeModel and compares
 * their MapModel and MapId with the visited map and with the root node. Each mismatch goes into a
 * fresh SyncedResultCheckModel handed back through the out parameter, and Valiate turns that model
 * into the boolean result.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// 文件夹同步结果检测
    /// </summary>
    public class FileSyncResultChecker
    {
        private static FileSyncResultChecker _instance;

        private FileSyncResultChecker()
        {
       
        }

        public static FileSyncResultChecker GetInstance()
        {
            // The first call creates the instance and later calls return the same object; the
            // checker keeps no per-call state, since each CheckSyncedFiles builds its own result
            // model.
            if (_instance == null)
            {
                _instance = new FileSyncResultChecker();
            }
            return _instance;
        }

        /// <summary>
        /// 根据根文件夹，递归判断子文件夹和节点与根文件夹对应的关系是否正确
        /// 返回false表示同步出现异常
        /// 如果返回false，请检查checkModel里面是否有数据
        /// </summary>
        /// <param name="rootMapModel"></param>
        /// <param name="checkModel"></param>
        /// <returns></returns>
        public bool CheckSyncedFiles(MapModel rootMapModel, out SyncedResultCheckModel checkModel)
        {
            // A new result model per call, so findings from one check never carry into the next;
            // it is assigned to the out parameter even when rootMapModel is null.
            SyncedResultCheckModel checkModelRes = new SyncedResultCheckModel();

            // With a null root nothing is walked, every collection stays empty and the method
            // returns true.
            if (rootMapModel != null)
            {
                var rootFileModel = rootMapModel;
                var allFileModels = rootFileModel.GetAllMapModel();

                allFileModels.ForEach(map =>
                {
                    // The root map has no parent to verify, so only its nodes are checked below.
                    if (map != rootFileModel)
                    {
                        // An empty ParentId is recorded, but the object-based parent checks that
                        // follow still run.
                        if (string.IsNullOrEmpty(map.ParentId))
                        {
                            checkModelRes.MapsForParentIdEmptyOrNull.Add(map);
                        }

                        if (map.ParentFileModel == null)
                        {
                            checkModelRes.MapsForParentNull.Add(map);
                        }
                        else
                        {
                            var parentFileModel = map.ParentFileModel;
                            // The stored ParentId must match the identifier of the linked parent
                            // object; for example a map with ParentId "p1" whose parent object has
                            // identifier "p2" is recorded together with that parent. The
                            // ContainsKey guard keeps Dictionary.Add from throwing if the same map
                            // is reached twice.
                            if (!parentFileModel.identifier.Equals(map.ParentId) &&
                                !checkModelRes.MapsForParentIdDiff.ContainsKey(map))
                            {
                                checkModelRes.MapsForParentIdDiff.Add(map, parentFileModel);
                            }
                            // The link must be two-way: the parent has to list this map both as an
                            // object in ChildFileModels and as an id in ChildIds, and a miss in
                            // either one counts as a mismatch.
                            if (!parentFileModel.ChildFileModels.Contains(map) ||
                                !parentFileModel.ChildIds.Contains(map.identifier))
                            {
                                if (!checkModelRes.MapsForParentDiff.ContainsKey(map))
                                {
                                    checkModelRes.MapsForParentDiff.Add(map, parentFileModel);
                                }
                            }
                        }
                    }

                    // Node checks run for every map, the root included, whenever it has a root
                    // node.
                    var rootNodeModel = map.RootNodeModel;
                    if (rootNodeModel != null)
                    {
                        var allNodeModels = rootNodeModel.GetAllNodes();
                        allNodeModels.ToList().ForEach(nodeModel =>
                        {
                            if (nodeModel.MapModel == null)
                            {
                                checkModelRes.NodesForMapNull.Add(nodeModel);
                            }
                            else
                            {
                                // A node must point at the map whose tree it was found in; that
                                // visited map is stored as the value.
                                if (nodeModel.MapModel != map && !checkModelRes.NodeMapsForMapDiff.ContainsKey(nodeModel))
                                {
                                    checkModelRes.NodeMapsForMapDiff.Add(nodeModel, map);
                                }

                                // A node is also compared with its root node's MapModel, so it is
                                // recorded when it matches the visited map but its root node
                                // points elsewhere.
                                if (nodeModel.MapModel != rootNodeModel.MapModel && !checkModelRes.NodesForMapDiff.ContainsKey(nodeModel))
                                {
                                    checkModelRes.NodesForMapDiff.Add(nodeModel, rootNodeModel);
                                }
                            }

                            // The id checks repeat the object checks using MapId: an empty MapId
                            // goes to its own list, otherwise it is compared with the visited
                            // map's identifier and with the root node's MapId.
                            if (string.IsNullOrEmpty(nodeModel.MapId))
                            {
                                checkModelRes.NodesForMapIdEmptyOrNull.Add(nodeModel);
                            }
                            else
                            {
                                if (!nodeModel.MapId.Equals(map.identifier) &&
                                    !checkModelRes.NodeMapsForMapIdDiff.ContainsKey(nodeModel))
                                {
                                    checkModelRes.NodeMapsForMapIdDiff.Add(nodeModel, map);
                                }

                                if (!nodeModel.MapId.Equals(rootNodeModel.MapId) &&
                                    !checkModelRes.NodesForMapIdDiff.ContainsKey(nodeModel))
                                {
                                    checkModelRes.NodesForMapIdDiff.Add(nodeModel, rootNodeModel);
                                }
                            }
                        });
                    }
                });
            }

            // Assigned before validation so callers can inspect the details whenever the result is
            // false.
            checkModel = checkModelRes;
            return Valiate(checkModelRes);
        }

        /// <summary>
        /// Returns false as soon as any of the ten collections holds an entry, and true only when
        /// all are empty; the grouping of the checks does not change the result.
        /// </summary>
        private bool Valiate(SyncedResultCheckModel checkModel)
        {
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

            return true;
        }

        private static object locker=new object();
    }

    /// <summary>
    /// Findings of one CheckSyncedFiles run: each dictionary maps a mismatching map or node to the
    /// map or node it was compared with, and each list holds the items whose link or id is missing.
    /// </summary>
    public class SyncedResultCheckModel
    {
        /// <summary>
        /// 文件夹对应的父文件夹不存在，key为文件夹，value为父文件夹
        /// </summary>
        public Dictionary<MapModel, MapModel> MapsForParentDiff { get; private set; }
        /// <summary>
        /// 文件夹存储的父文件夹的Id和文件夹对应的父文件夹不是同一个，key为文件夹，value为文件夹对应的父文件夹
        /// </summary>
        public Dictionary<MapModel, MapModel> MapsForParentIdDiff { get; private set; }
        /// <summary>
        /// 文件夹对应的父文件夹为null，key为文件夹，value为文件夹对应的父文件夹
        /// </summary>
        public List<MapModel> MapsForParentNull { get; private set; }
        /// <summary>
        /// 文件夹存储的父文件夹Id为空，key为文件夹，value为文件夹对应的父文件夹
        /// </summary>
        public List<MapModel> MapsForParentIdEmptyOrNull { get; private set; }




        /// <summary>
        /// 节点对应的文件夹和节点关联的文件夹不是同一个，key为节点，value为节点对应的文件夹
        /// </summary>
        public Dictionary<NodeModel, MapModel> NodeMapsForMapDiff { get; private set; }
        /// <summary>
        /// 节点对应的文件夹的Id和节点关联的文件夹不是同一个，key为节点，value为节点对应的文件夹
        /// </summary>
        public Dictionary<NodeModel, MapModel> NodeMapsForMapIdDiff { get; private set; }
        /// <summary>
        /// 节点对应的文件夹为null，key为文件夹
        /// </summary>
        public List<NodeModel> NodesForMapNull { get; private set; }
        /// <summary>
        /// 节点对应的文件夹的Id为空，key为文件夹
        /// </summary>
        public List<NodeModel> NodesForMapIdEmptyOrNull { get; private set; }
        /// <summary>
        /// 后代节点关联的文件夹与子孙节点关联的文件夹不是同一个，key为后代节点，value为子孙节点
        /// </summary>
        public Dictionary<NodeModel, NodeModel> NodesForMapDiff { get; private set; }
        /// <summary>
        /// 后代节点存储的文件夹Id与子孙节点关联的文件夹不是同一个，key为后代节点，value为子孙节点
        /// </summary>
        public Dictionary<NodeModel, NodeModel> NodesForMapIdDiff { get; private set; }

        /// <summary>
        /// Every collection is created here and the setters are private, so readers never see null
        /// and each collection instance lasts for the object's lifetime.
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
