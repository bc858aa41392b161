/*
 * Shapes of the data exchanged with ServerHelp's cloud calls; each class matches a request body or
 * the JSON of a reply, mapped by Newtonsoft through property names.
 */
using System.Collections.Generic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Adapter.Server
{
    /// <summary>
    /// 云端文件列表：全部文件（不含节点）与当前数据版本
    /// </summary>
    public class CloudDataInfo
    {
        /// <summary>
        /// Starts empty, so a reply without tfiles still gives a list.
        /// </summary>
        public List<ServerMapModel> tfiles { get; set; } = new List<ServerMapModel>();

        public string modifyPriority { get; set; }
    }

    /// <summary>
    /// 上传的数据：MapModels/NodeModels 转换为 ServerMapModels/ServerNodeModels 后发送
    /// </summary>
    public class UploadDataInfo
    {
        /// <summary>
        /// JsonIgnore keeps these local; UploadFileData sends only the members below.
        /// </summary>
        [JsonIgnore]
        public List<MapModel> MapModels { get; set; } = new List<MapModel>();

        [JsonIgnore]
        public List<NodeModel> NodeModels { get; set; } = new List<NodeModel>();

        public List<ServerMapModel> ServerMapModels { get; set; } = new List<ServerMapModel>();

        public List<ServerNodeModel> ServerNodeModels { get; set; } = new List<ServerNodeModel>();

        public string modifyPriority { get; set; }
    }

    /// <summary>
    /// Filled by UploadFileData from the upload reply.
    /// </summary>
    public class DataUploadResult
    {
        public bool Success { get; set; }

        public string UserEmail { get; set; }

        public string UploadTime { get; set; }
    }

    /// <summary>
    /// 云端回收站中的一项：被删除的顶层文件及其全部子文件
    /// </summary>
    public class CloudRecycleItem
    {
        public string identifier { get; set; }

        public string recycleTime { get; set; }

        /// <summary>
        /// Has no initializer, so this is null when the reply omits it.
        /// </summary>
        public List<ServerMapModel> tfiles { get; set; }
    }

    /// <summary>
    /// Read from the same recycle list reply as CloudRecycleItem, keeping only identifier and type.
    /// </summary>
    public class DataRecycleListItemInfo
    {
        public string identifier { get; set; }

        public int type { get; set; }
    }

    /// <summary>
    /// 请求下载的文件
    /// </summary>
    public class FileList
    {
        public string name { get; set; }

        public string identifier { get; set; }

        /// <summary>
        /// The only constructor, so both values must be given.
        /// </summary>
        public FileList(string name, string identifier)
        {
            this.name = name;
            this.identifier = identifier;
        }
    }

    /// <summary>
    /// 云端删除的顶层文件
    /// </summary>
    public class TopFileDeleteRecord
    {
        /// <summary>
        /// Read from the list that RequestTopFileDelRecords returns.
        /// </summary>
        public string identifier { get; set; }

        public string uploadTime { get; set; }
    }

    /// <summary>
    /// 图片节点的云端地址
    /// </summary>
    public class CloudImageURI
    {
        public string identifier { get; set; }

        public string imageUrl { get; set; }
    }

    /// <summary>
    /// One image's addresses and attributes, the value type of ImageURIResult.imageMap.
    /// </summary>
    public class ImageURLs
    {
        public string srcImageUrl { get; set; }

        public string ossSrcImageUrl { get; set; }

        /// <summary>
        /// Newtonsoft reads a KeyValuePair from an object with Key and Value fields.
        /// </summary>
        public KeyValuePair<int, int> ImageSize { get; set; }

        public int ImgStorageSize { get; set; }

        public int ImgRotateAngle { get; set; }
    }

    /// <summary>
    /// 按节点 identifier 查询到的图片地址
    /// </summary>
    public class ImageURIResult
    {
        public string state { get; set; }

        /// <summary>
        /// Starts empty, so a reply without imageMap gives an empty map rather than null.
        /// </summary>
        public Dictionary<string, ImageURLs> imageMap { get; set; } = new Dictionary<string, ImageURLs>();
    }

    public class UpdateInformation
    {
        public string edition { get; set; }

        public string url { get; set; }

        public string content { get; set; }

        public string force { get; set; }

        public string grayReleasedEdition { get; set; }

        public string grayReleasedUrl { get; set; }

        public string grayReleasedContent { get; set; }

        public int cycle { get; set; }

        public string range { get; set; }
    }

    /// <summary>
    /// A/B 测试用户分组信息
    /// </summary>
    public class ABTestInfo
    {
        /// <summary>
        /// Read through GetABTestInfos.
        /// </summary>
        public string name { get; set; }

        public string label { get; set; }

        public int value { get; set; }
    }

    /// <summary>
    /// A/B 测试配置：每项为 测试名 -> 配置
    /// </summary>
    public class ABTestModel
    {
        public List<Dictionary<string, TestModel>> TestCases { get; set; }
    }

    public class TestModel
    {
        public bool IsOpen { get; set; }

        public string DefaultRole { get; set; }

        /// <summary>
        /// 每项为 分组 -> 流量占比
        /// </summary>
        public List<Dictionary<string, double>> ABConfig { get; set; } = new List<Dictionary<string, double>>();
    }
}
