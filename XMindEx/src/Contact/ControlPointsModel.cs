/*
 * Deserializes a relationship line's two control points, keyed "0" and "1". XMMToM builds the
 * line's ctrlP1 and ctrlP2 from their X and Y only.
 */
using Newtonsoft.Json;

namespace XMindEx.Contact
{
    public class ControlPointModel
    {
        [JsonProperty("x")]
        public double X { get; set; }

        [JsonProperty("y")]
        public double Y { get; set; }

        [JsonProperty("angle")]
        public double Angle { get; set; }

        [JsonProperty("amount")]
        public double Amount { get; set; }
    }

    /// <summary>
    /// 计算联系线的定位节点
    /// </summary>
    public class ControlPointsModel
    {
        [JsonProperty("0")]
        public ControlPointModel Point0 { get; set; }

        [JsonProperty("1")]
        public ControlPointModel Point1 { get; set; }
    }
}
