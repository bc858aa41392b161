using Newtonsoft.Json;
using XMindEx.Style;

namespace XMindEx.Contact
{
    /// <summary>
    /// A relationship line between two topics. The converter always draws it as a solid curve from
    /// a round start cap to a forward arrow, taking only Title, the end ids and the control points;
    /// Style and TitleUnedited are ignored.
    /// </summary>
    public class RelationshipsModel
    {
        /// <summary>
        /// 联系线的主键
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 联系线开始的节点
        /// </summary>
        [JsonProperty("end1Id")]
        public string End1Id { get; set; }


        /// <summary>
        /// 联系线结束的节点
        /// </summary>
        [JsonProperty("end2Id")]
        public string End2Id { get; set; }

        /// <summary>
        /// 控制联系线的弧度
        /// </summary>
        [JsonProperty("controlPoints")]
        public ControlPointsModel ControlPoints { get; set; }

        /// <summary>
        /// 联系线未编辑前的文本
        /// </summary>
        [JsonProperty("titleUnedited")]
        public string TitleUnedited { get; set; }

        /// <summary>
        /// 联系线样式
        /// </summary>
        [JsonProperty("style")]
        public StyleModel Style { get; set; }

        /// <summary>
        /// 联系线显示的文本
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

       
    }
}
