/*
 * Deserialization target for the whole map document: map id, title, root topic, theme, map style,
 * relationship lines, and various layout and extension values, each bound to its JSON key by
 * JsonProperty. XMMToM reads Id for the map identifier, Title for its name, RootTopic for the node
 * tree and layout, and Relationships for connector lines.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using XMindEx.Contact;
using XMindEx.Theme;

namespace XMindEx
{
    /// <summary>
    /// 一个xmind的实体类
    /// </summary>
    public class XMindModel
    {


        /// <summary>
        /// 地图ID
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 皮肤类型
        /// </summary>
        [JsonProperty("class")]
        public string ClassType { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// 根节点
        /// </summary>
        [JsonProperty("rootTopic")]
        public XMindNodeModel RootTopic { get; set; }

        /// <summary>
        /// 皮肤样式
        /// </summary>
        [JsonProperty("theme")]
        public ThemeModel Theme { get; set; }

        /// <summary>
        /// 节点排列方式:先左后右
        /// </summary>
        [JsonProperty("topicPositioning")]
        public string TopicPositioning { get; set; }

        /// <summary>
        /// 单元格、连接线的修改信息
        /// </summary>
        [JsonProperty("style")]
        public Style.StyleModel Style { get; set; }

        /// <summary>
        ///没发现作用
        /// </summary>
        [JsonProperty("thtopicOverlappingeme")]
        public string TopicOverlapping { get; set; }

        /// <summary>
        /// 地图版本
        /// </summary>
        [JsonProperty("coreVersion")]
        public string CoreVersion { get; set; }

        /// <summary>
        /// 地图右下角的标注
        /// </summary>
        [JsonProperty("legend")]
        public object Legend { get; set; }

        [JsonProperty("compactLayoutModeLevel")]
        public string CompactLayoutModeLevel { get; set; }

        /// <summary>
        /// 地图信息附加在那里
        /// </summary>
        [JsonProperty("extensions")]
        public List<object> Extensions { get; set; }

        /// <summary>
        /// 关联线
        /// </summary>
        [JsonProperty("relationships")]
        public List<RelationshipsModel> Relationships { get; set; }


        /// <summary>
        /// Extensions and Relationships start as empty lists. When the JSON omits their keys,
        /// Newtonsoft leaves these lists in place, so the converter's loop over Relationships still
        /// has a list to walk for a map with no lines.
        /// </summary>
        public XMindModel()
        {
            Extensions = new List<object>();
            Relationships = new List<RelationshipsModel>();
        }

    }
}
