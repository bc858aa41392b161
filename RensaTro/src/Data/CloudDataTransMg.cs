/*
 * Fetches node data for cloud maps from the server on a background task, then rebuilds the
 * in-memory links between maps and nodes. Both request methods share one pending HttpWebRequest
 * held by the single instance, so starting any request aborts the one before it. Results reach
 * callers only through the RequestCloudMapCallback, as a success flag plus a DataRequestResult. On
 * success the returned nodes are passed to the two-argument RebuildRelationship together with the
 * requested maps. That overload finds root maps by climbing ParentFileModel links, which the
 * one-argument overload is what sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ELLEDEX.Business.Model.Adapter;
using RensaTro.Data.Sync;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ICSharpCode.SharpZipLib.Zip;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Model.Adapter.Server;
using System.IO.Compression;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Helpers;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Infrastructure.Log;
using System.Security.Cryptography;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Business.Model.Bracket;
using Newtonsoft.Json;

namespace RensaTro.Data
{
    /// <summary>
    /// 云端数据处理工具类
    /// </summary>
    public class CloudDataTransMg
    {
        private static CloudDataTransMg instance;

        private CloudDataTransMg()
        {
        }

        /// <summary>
        /// Creates the instance lazily on the first call and returns that same object afterwards,
        /// so every caller shares its pending request slot.
        /// </summary>
        public static CloudDataTransMg GetInstance()
        {
            if (instance == null)
            {
                instance = new CloudDataTransMg();
            }

            return instance;
        }

        /// <summary>
        /// Holds the request in flight. ServerSessionUtil fills it in through the ref argument, and
        /// each new request aborts and clears it first so only the latest one stays live.
        /// </summary>
        private HttpWebRequest httpWebRequest = null;

        //只拉取云端地图数据
        public void RequestCloudMapData(List<MapModel> mapModels, FileSyncManager.RequestCloudMapCallback callback,
            ProgressCallback progressCallback = null, bool rebuildRelationship = true)
        {
            // Returns at once and runs all work on a thread-pool task. Every outcome, including
            // exceptions caught below, is reported through callback.
            Task.Run(() =>
            {
                try
                {
                    if (httpWebRequest != null)
                    {
                        httpWebRequest.Abort();
                        httpWebRequest = null;
                    }

                    if (mapModels != null && mapModels.Count > 0)
                    {
                        List<FileList> fileLists = new List<FileList>();
                        // Each map is requested by its Name and Identifier, in the order of
                        // mapModels.
                        mapModels.ForEach(obj =>
                        {
                            FileList list = new FileList(obj.Name, obj.Identifier);
                            fileLists.Add(list);
                        });
                        // The lambda may be called with rising progress values. Only a "200" state
                        // at progress 100 with a non-null model counts as success; partial
                        // progress returns silently and every other case ends in callback(false).
                        ServerSessionUtil.RequestCloudFileList(fileLists, ref httpWebRequest,
                            ((progress, model, requestResult) =>
                            {
                                var state = requestResult.State;
                                //请求错误就直接返回-非200就直接返回
                                if (string.IsNullOrEmpty(state) || !state.Equals("200"))
                                {
                                    Logger.LogInfo("自动同步请求云端文件列表出错!");
                                    callback?.Invoke(false, requestResult);
                                    return;
                                }

                                // Every successful report, including the final 100, is passed on
                                // before the completion check.
                                progressCallback?.Invoke(progress);
                                //只有当进度到了100%才做数据重建工作
                                if (progress < 100)
                                {
                                    return;
                                }

                                if (model != null)
                                {
                                    // The server's tnodes are converted to NodeModels, which are
                                    // then linked into the given maps.
                                    List<NodeModel> nodeModels = model.tnodes.ToModelList();
                                    //重建节点关系
                                    if (rebuildRelationship)
                                    {
                                        // When rebuildRelationship is false, callback(true) still
                                        // fires, but the maps are left unlinked to the downloaded
                                        // nodes.
                                        RebuildRelationship(mapModels, nodeModels);
                                    }

                                    callback?.Invoke(true, requestResult);
                                }
                                else
                                {
                                    Logger.LogInfo("自动同步请求数据不可用!");
                                    callback?.Invoke(false, requestResult);
                                }
                            }));
                    }
                    else
                    {
                        //无需要同步的地图请求数据!
                        Logger.LogInfo("自动同步无文件数据需要请求!");
                        // State "500" marks an empty or null mapModels list, which is the same
                        // code the catch block uses, so callers cannot tell the two apart by
                        // State.
                        DataRequestResult result = new DataRequestResult();
                        result.State = "500";
                        callback?.Invoke(false, result);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载云端文件节点数据时出错!", ex);
                    DataRequestResult result = new DataRequestResult();
                    result.State = "500";
                    callback?.Invoke(false, result);
                }
            });
        }

        /// <summary>
        /// Single-map shortcut with no progress reporting and with relationships always rebuilt. A
        /// null mapModel becomes a one-element list; reading its Name throws inside the task, which
        /// is reported as State "500".
        /// </summary>
        public void RequestCloudMapData(MapModel mapModel, FileSyncManager.RequestCloudMapCallback callback)
        {
            RequestCloudMapData(new List<MapModel>() { mapModel }, callback);
        }

        public void RequestCloudRecycleMapData(MapModel mapModel, FileSyncManager.RequestCloudMapCallback callback)
        {
            // Recycle-bin variant of the same abort-then-request pattern. It requests one map by
            // Identifier only, always rebuilds relationships and has no progress check, so any
            // callback carrying State "200" and a model counts as success.
            Task.Run(() =>
            {
                try
                {
                    if (httpWebRequest != null)
                    {
                        httpWebRequest.Abort();
                        httpWebRequest = null;
                    }

                    if (mapModel != null)
                    {
                        ServerSessionUtil.RequestCloudRecycleFileList(new List<string>() { mapModel.Identifier },
                            ref httpWebRequest, ((progress, model, requestResult) =>
                            {
                                if (requestResult.State.Equals("200") && model != null)
                                {
                                    List<NodeModel> nodeModels = model.tnodes.ToModelList();

                                    RebuildRelationship(new List<MapModel>() { mapModel }, nodeModels);
                                    callback?.Invoke(true, requestResult);
                                }
                                else
                                {
                                    callback?.Invoke(false, requestResult);
                                }
                            }));
                    }
                    else
                    {
                        // For a null map the result is passed on without a State value, unlike the
                        // "500" used on exceptions.
                        DataRequestResult result = new DataRequestResult();
                        callback?.Invoke(false, result);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载云端文件节点数据时出错!", ex);
                    DataRequestResult result = new DataRequestResult();
                    result.State = "500";
                    callback?.Invoke(false, result);
                }
            });
        }

        /// <summary>
        /// 中心节点和云端地图的关系重建
        /// </summary>
        /// <param name="maps"></param>
        public static void RebuildRelationship(List<MapModel> maps)
        {
            // Links parents and children only among maps in the same list; a child id with no
            // matching Identifier is skipped. For example, A with ChildIds ["b"] and B with
            // Identifier "b" give A.ChildFileModels containing B and B.ParentFileModel = A.
            if (maps != null)
            {
                foreach (MapModel mapModel in maps)
                {
                    if (mapModel != null && mapModel.ChildIds != null)
                    {
                        foreach (string childID in mapModel.ChildIds)
                        {
                            MapModel child = maps.Find(s => s.Identifier.Equals(childID));
                            if (child != null)
                            {
                                mapModel.ChildFileModels.Add(child);
                                child.ParentFileModel = mapModel;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 重建节点和云端地图的关系
        /// </summary>
        /// <param name="maps"></param>
        /// <param name="nodes"></param>
        public static void RebuildRelationship(List<MapModel> maps, List<NodeModel> nodes)
        {
            // Node linking runs only when nodes is non-null; the map-to-root-node pass further
            // down runs either way.
            if (nodes != null)
            {
                List<MapModel> allMapModels = new List<MapModel>();
                var rootList = new List<MapModel>();
                // Collects the top map of every tree the given maps belong to. Maps with no
                // ParentId are roots themselves, and others climb ParentFileModel to the topmost
                // ancestor. For example, B whose parent is C, where C has no parent, adds C. A map
                // with a ParentId but a null ParentFileModel adds nothing.
                foreach (var map in maps)
                {
                    if (string.IsNullOrEmpty(map.ParentId))
                    {
                        rootList.Add(map);
                    }
                    else
                    {
                        var parentModel = map.ParentFileModel;
                        while (parentModel != null)
                        {
                            if (parentModel.ParentFileModel is null)
                                break;
                            parentModel = parentModel.ParentFileModel;
                        }

                        if (parentModel != null && rootList.Contains(parentModel) == false)
                        {
                            rootList.Add(parentModel);
                        }
                    }
                }

                // Drops entries that MapComparer treats as equal, so each tree is expanded only
                // once below.
                rootList = rootList.Distinct(new MapComparer()).ToList();
                if (rootList != null)
                {
                    rootList.ForEach(obj =>
                    {
                        List<MapModel> allModels = obj.GetAllMapModel();
                        allMapModels.AddRange(allModels);
                    });
                }

                // allMapModels holds every map of those trees plus the given maps, so content maps
                // outside the requested list can still be found. A map may appear twice, and Find
                // below takes the first match.
                allMapModels.AddRange(maps);
                //相互关联
                foreach (NodeModel nodeModel in nodes)
                {
                    // Parent/child and bracket sub-node links are made only among the nodes passed
                    // in, and ids that match no node are skipped. Brackets are resolved only for
                    // nodes whose ChildIds is non-null.
                    if (nodeModel != null && nodeModel.ChildIds != null)
                    {
                        foreach (string subID in nodeModel.ChildIds)
                        {
                            var subNode = nodes.Find((s) => s.Identifier.Equals(subID));
                            if (subNode != null)
                            {
                                nodeModel.Children.Add(subNode);
                                subNode.Parent = nodeModel;
                            }
                        }

                        foreach (var bracketModel in nodeModel.BracketData)
                        {
                            var subNodeId = bracketModel?.subNodeId;
                            if (!string.IsNullOrEmpty(subNodeId))
                            {
                                var subNode = nodes.Find((s) => s.Identifier.Equals(subNodeId));
                                if (subNode != null)
                                {
                                    bracketModel.SubNode = subNode;
                                }
                            }
                        }
                    }

                    if (nodeModel.ContentMapIds != null)
                    {
                        foreach (string contendID in nodeModel.ContentMapIds)
                        {
                            // Each content map found is linked both ways. Because SourceNodeModel
                            // is overwritten, a map listed by several nodes keeps the last node
                            // processed.
                            MapModel contentMap = allMapModels.Find(s => s.Identifier.Equals(contendID));
                            if (contentMap != null)
                            {
                                nodeModel.ContentMapModels.Add(contentMap);
                                contentMap.SourceNodeModel = nodeModel;
                            }
                        }
                    }
                }
            }

            //恢复文件跟节点关系
            if (maps != null)
            {
                foreach (var map in maps)
                {
                    // DataMap files never keep a root node: their RootNodeId is cleared before the
                    // lookup below, so they get no RootNodeModel.
                    if (map.FileType == MMMapType.DataMap && !string.IsNullOrEmpty(map.RootNodeId))
                    {
                        map.RootNodeId = null;
                    }

                    if (!string.IsNullOrEmpty(map.RootNodeId))
                    {
                        // When no downloaded node has the root id, a placeholder Center node is
                        // built from the map's Name (or a default text) and the map's Identifier,
                        // so the map still gets a RootNodeModel.
                        var rootNode = nodes.Find((s) => s.Identifier.Equals(map.RootNodeId));
                        if (rootNode == null)
                        {
                            rootNode = new NodeModel();
                            rootNode.Identifier = map.RootNodeId;
                            rootNode.Text = map.Name != null ? map.Name : "中心节点";
                            rootNode.NodeType = MMNodeType.Center;
                            rootNode.MapId = map.Identifier;
                        }

                        rootNode.MapModel = map;
                        map.RootNodeModel = rootNode;
                    }
                }
            }
        }

        //交换地图数据
        public static List<object> ReorderMapData(List<MapModel> mapModels, bool desc = true)
        {
            // Returns a new list of objects; the input list is not reordered. Order comes from
            // string comparison of UploadTime, so every map needs a non-null UploadTime, and the
            // result is chronological only if the text format sorts that way. desc (the default)
            // puts the latest UploadTime first; desc = false puts the earliest first.
            List<object> list = new List<object>();
            list.AddRange(mapModels);
            list.Sort((obj1, obj2) =>
            {
                MapModel model1 = obj1 as MapModel;
                MapModel model2 = obj2 as MapModel;
                string time1 = model1.UploadTime;
                string time2 = model2.UploadTime;
                // With desc true the comparison is negated. For UploadTime "5" and "3", CompareTo
                // gives 1, and 1 times -1 is -1, so the "5" map sorts first.
                return time1.CompareTo(time2) * (desc ? -1 : 1);
            });
            return list;
        }

        /// <summary>
        /// Receives the raw progress values of the cloud file list request; 100 is the value at
        /// which RequestCloudMapData treats the request as complete.
        /// </summary>
        public delegate void ProgressCallback(double progress);
    }
}
