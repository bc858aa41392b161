using Newtonsoft.Json;
using System.Collections.Generic;
using XMindEx.Style;
using XMindEx.Summaries;

namespace XMindEx
{
    /// <summary>
    /// One topic of the map as read from JSON; the root topic, attached children, floating
    /// (detached) topics and summary topics all use this shape. The converter reads Id, Title,
    /// Style, Children, Summaries, Position and StructureClass only on the root.
    /// </summary>
    public class XMindNodeModel
    {
        /// <summary>
        /// Matched by the converter against relationship End1Id and End2Id and summary TopicId, so
        /// ids are expected to be unique within one map.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 该节点的子节点set.子节点存储器
        /// </summary>
        [JsonProperty("children")]
        public Children Children { get; set; }

        /// <summary>
        /// 摘要列表
        /// </summary>
        [JsonProperty("summaries")]
        public List<SummariesModel> Summaries { get; set; }

        /// <summary>
        /// 浮动节点宽度
        /// </summary>
        [JsonProperty("width")]
        public double Width { get; set; }

        /// <summary>
        /// div类型
        /// </summary>
        [JsonProperty("class")]
        public string ClassType { get; set; }

        /// <summary>
        /// 显示的文本
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// 结构样式
        /// </summary>
        [JsonProperty("structureClass")]
        public string StructureClass { get; set; }

        /// <summary>
        /// 扩展程序
        /// </summary>
        [JsonProperty("extensions")]
        public List<object> Extensions { get; set; }

        /// <summary>
        /// 便签
        /// </summary>
        [JsonProperty("notes")]
        public object Notes { get; set; }

        /// <summary>
        /// 样式
        /// </summary>
        [JsonProperty("style")]
        public StyleModel Style { get; set; }

        /// <summary>
        /// 分组框
        /// </summary>
        [JsonProperty("boundaries")]
        public List<object> Boundaries { get; set; }

        /// <summary>
        /// 节点出现位置
        /// </summary>
        [JsonProperty("position")]
        public Position Position { get; set; }


    }

    /// <summary>
    /// 三种类型的节点，连接节点、浮动节点、概要节点。
    /// </summary>
    public class Children
    {
        /// <summary>
        /// 继承节点
        /// </summary>
        [JsonProperty("attached")]
        public List<XMindNodeModel> Attached { get; set; }

        /// <summary>
        /// 概要节点
        /// </summary>
        [JsonProperty("summary")]
        public List<XMindNodeModel> Summary { get; set; }

        /// <summary>
        /// 浮动节点
        /// </summary>
        [JsonProperty("detached")]
        public List<XMindNodeModel> Detached { get; set; }


    }

    /// <summary>
    /// Kept as strings because the converter only joins X and Y into an "x,y" text for floating
    /// topics and never parses them. A detached topic without a position makes the converter throw.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// 中心节点为字符串，其他节点为数字
        /// </summary>
        [JsonProperty("x")]
        public string X { get; set; }
        /// <summary>
        /// 中心节点为字符串，其他节点为数字
        /// </summary>
        [JsonProperty("y")]
        public string Y { get; set; }
    }
}
