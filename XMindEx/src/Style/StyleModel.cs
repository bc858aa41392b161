using Newtonsoft.Json;

namespace XMindEx.Style
{
   /// <summary>
   /// Holds style properties only through the nested "properties" object. The converter reads
   /// line-tapered and fo:color from it.
   /// </summary>
   public class StyleModel
    {
        /// <summary>
        /// 皮肤id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// 皮肤样式
        /// </summary>
        [JsonProperty("properties")]
        public StylePropertiesModel StyleProperties { get; set; }
    }
    /// <summary>
    /// 样式
    /// </summary>
    public class StylePropertiesModel
    {
        /// <summary>
        /// 连接线样式，暂时只会两种，default和curved
        /// </summary>
        [JsonProperty("line-tapered")]
        public string line_tapered { get; set; }
        /// <summary>
        /// 可以用来修改背景颜色
        /// </summary>
        [JsonProperty("svg:fill")]
        public string Svg_Fill { get; set; }
        /// <summary>
        /// 连接线的样式。比如虚线连接线。
        /// </summary>
        [JsonProperty("line-class")]
        public string Line_Class { get; set; }
        /// <summary>
        /// 子节点排列方式，从上到下
        /// </summary>
        [JsonProperty("alignment-by-level")]
        public string AlignmentByLevel { get; set; }
        /// <summary>
        /// 字体颜色
        /// </summary>
        [JsonProperty("fo:color")]
        public string Fo_Color { get; set; }
    }
}
