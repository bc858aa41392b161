/*
 * Converts between the app's map and node models and the server's file and node records by way of
 * the database table types, and holds downloaded files and nodes with steps to link them and save
 * them locally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Adapter.Server
{
    /// <summary>
    /// 云端存储的文件，字段与 FileTable 相同
    /// </summary>
    public class ServerMapModel : FileTable
    {
    }

    /// <summary>
    /// 云端存储的节点，字段与 NodeTable 相同
    /// </summary>
    public class ServerNodeModel : NodeTable
    {
    }

    /// <summary>
    /// 模型与云端数据的转换（同数据库行的转换）
    /// </summary>
    public static class ServerModelExtension
    {
        /// <summary>
        /// Each model becomes a table row, then a JSON round-trip copies that row into the server
        /// subclass, which works because the subclass adds no fields.
        /// </summary>
        public static List<ServerMapModel> ToEntityList(this IEnumerable<MapModel> mapModels)
        {
            return mapModels.Select(p => Copy<ServerMapModel>(TableConvert.ToTable(p))).ToList();
        }

        public static List<ServerNodeModel> ToEntityList(this IEnumerable<NodeModel> nodeModels)
        {
            return nodeModels.Select(p => Copy<ServerNodeModel>(TableConvert.ToTable(p))).ToList();
        }

        /// <summary>
        /// A null source gives an empty list rather than throwing.
        /// </summary>
        public static List<MapModel> ToModelList(this IEnumerable<ServerMapModel> mapModels)
        {
            // the server's time of a file's last upload is the time of its last change in the cloud
            return mapModels?.Select(p => { var map = TableConvert.ToModel(p); map.CloudHightPriorityModifyTime = p.uploadTime; return map; }).ToList() ?? new List<MapModel>();
        }

        public static List<NodeModel> ToModelList(this IEnumerable<ServerNodeModel> nodeModels)
        {
            return nodeModels?.Select(TableConvert.ToModel).ToList() ?? new List<NodeModel>();
        }

        private static T Copy<T>(object table)
        {
            // Serializes and parses each object, so only members Newtonsoft writes and reads are
            // copied.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(table));
        }
    }

    /// <summary>
    /// 下载的文件与节点
    /// </summary>
    public class DownloadModel
    {
        public List<ServerMapModel> tfiles { get; set; } = new List<ServerMapModel>();

        public List<ServerNodeModel> tnodes { get; set; } = new List<ServerNodeModel>();

        /// <summary>
        /// 建立文件树与各导图的节点树，返回传入的导图
        /// </summary>
        public List<MapModel> RebuildRelationship(List<MapModel> mapModels, List<NodeModel> nodeModels)
        {
            // Works only on the arguments; tfiles and tnodes are not used here.
            MapRepository.BuildFileTree(mapModels, null);
            MapRepository.LoadNodes(mapModels, nodeModels);
            return mapModels;
        }

        public Task SaveToDatabase(ClientType clientType)
        {
            // Runs on the thread pool; files are saved before nodes, each through a new repository
            // on the local database, and any exception surfaces through the returned Task.
            return Task.Run(() =>
            {
                new MapRepository(DatabaseType.LOCAL).SaveToDatabase(tfiles.ToModelList());
                new NodeRepository(DatabaseType.LOCAL).SaveToDatabase(tnodes.ToModelList());
            });
        }
    }
}
