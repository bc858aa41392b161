/*
 * Binds the map's theme object. It holds one StyleModel per kind of topic or decoration (central,
 * main, sub, floating, summary, relationship, boundary and others), each an id plus a properties
 * block. It also holds two plain string ids for the skeleton and color themes. XMMToM never reads
 * this type; it colors nodes from each topic's own Style.
 */
using Newtonsoft.Json;
using XMindEx.Style;

namespace XMindEx.Theme
{
    /// <summary>
    /// Every entry is a reference type with no initializer, so any key missing from the JSON leaves
    /// that property null.
    /// </summary>
    public class ThemeModel
    {
        /// <summary>
        /// The theme's own id string; each entry below carries its own separate id inside its
        /// StyleModel.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 子节点皮肤
        /// </summary>
        [JsonProperty("calloutTopic")]
        public StyleModel CalloutTopic { get; set; }

        /// <summary>
        /// 根节点皮肤
        /// </summary>
        [JsonProperty("centralTopic")]
        public StyleModel CentralTopic { get; set; }

        /// <summary>
        /// 没有发现作用
        /// </summary>
        [JsonProperty("map")]
        public StyleModel Map { get; set; }

        /// <summary>
        /// 孙子节点皮肤
        /// </summary>
        [JsonProperty("minorTopic")]
        public StyleModel MinorTopic { get; set; }

        /// <summary>
        /// 浮动节点皮肤
        /// </summary>
        [JsonProperty("floatingTopic")]
        public StyleModel FloatingTopic { get; set; }

        /// <summary>
        /// 子节点皮肤
        /// </summary>
        [JsonProperty("subTopic")]
        public StyleModel SubTopic { get; set; }

        /// <summary>
        /// 没有大作用
        /// </summary>
        [JsonProperty("importantTopic")]
        public StyleModel ImportantTopic { get; set; }

        /// <summary>
        /// 也是没什么实际作用
        /// </summary>
        [JsonProperty("expiredTopic")]
        public StyleModel ExpiredTopic { get; set; }

        /// <summary>
        /// 概要节点皮肤
        /// </summary>
        [JsonProperty("summary")]
        public StyleModel Summary { get; set; }

        /// <summary>
        /// 主题id
        /// </summary>
        [JsonProperty("skeletonThemeId")]
        public string SkeletonThemeId { get; set; }

        /// <summary>
        /// 文字颜色
        /// </summary>
        [JsonProperty("colorThemeId")]
        public string ColorThemeId { get; set; }

        /// <summary>
        /// 孙子节点皮肤
        /// </summary>
        [JsonProperty("mainTopic")]
        public StyleModel MainTopic { get; set; }

        /// <summary>
        /// 关联节点分割线皮肤
        /// </summary>
        [JsonProperty("relationship")]
        public StyleModel Relationship { get; set; }

        /// <summary>
        /// 分组框皮肤
        /// </summary>
        [JsonProperty("boundary")]
        public StyleModel Boundary { get; set; }

        /// <summary>
        /// Bound to key "summaryTopic", which is separate from the "summary" entry above; both are
        /// StyleModel and stay null when their key is absent.
        /// </summary>
        [JsonProperty("summaryTopic")]
        public StyleModel SummaryTopic { get; set; }


    }
}
