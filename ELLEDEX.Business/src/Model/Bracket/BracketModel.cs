/*
 * Holds one bracket's saved settings plus a summary node reference that exists only at runtime.
 * subNodeId and SubNode point to the same node in two ways: the id is saved with the bracket, but
 * JSON skips SubNode, so it must be attached again after loading.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Bracket
{
    /// <summary>
    /// 括号（概要）：挂在 attachedNodeId 节点上，覆盖其子节点序号范围 nodeIndexRange，
    /// 概要节点为 subNodeId（SubNode）
    /// </summary>
    public class BracketModel
    {
        public Range nodeIndexRange { get; set; }

        public MMBracketType type { get; set; }

        public string customColor { get; set; }

        public MMLineThickness thickness { get; set; } = MMLineThickness.Pt1;

        public string attachedNodeId { get; set; }

        public string subNodeId { get; set; }

        [JsonIgnore]
        public NodeModel SubNode { get; set; }

        /// <summary>
        /// 拷贝括号数据；withSubNode 为真时概要节点引用一并带上
        /// </summary>
        public BracketModel Clone(bool withSubNode)
        {
            // MemberwiseClone copies each field as is, so the copy shares this bracket's SubNode
            // object; once that is cleared below, only subNodeId still names the summary node.
            var model = (BracketModel)MemberwiseClone();
            if (!withSubNode)
            {
                model.SubNode = null;
            }
            return model;
        }
    }
}
