/*
 * Stores a flow-chart line's end types as fPos and ePos, and also packed at the front of offSet.
 * FlowChartLineOffset unpacks offSet into typed parts, and the typed getters only cast the stored
 * ints.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ELLEDEX.Constant.Enums;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Line
{
    /// <summary>
    /// 流程图连线：起止端位置类型 fPos/ePos（自由端时使用 fPoint/ePoint），
    /// offSet 为 [起始类型, 结束类型, 各线段偏移...]
    /// </summary>
    public class FlowChartLineModel : LineBaseModel
    {
        /// <summary>
        /// Both ends start as PointInNodeType.NULL until set.
        /// </summary>
        public int fPos { get; set; } = (int)PointInNodeType.NULL;

        public int ePos { get; set; } = (int)PointInNodeType.NULL;

        public Point fPoint { get; set; }

        public Point ePoint { get; set; }

        public List<int> offSet { get; set; }

        [JsonIgnore]
        public PointInNodeType StartPosType => (PointInNodeType)fPos;

        [JsonIgnore]
        public PointInNodeType EndPosType => (PointInNodeType)ePos;

        /// <summary>
        /// offSet 拆分后的起止类型与线段偏移
        /// </summary>
        [JsonIgnore]
        public FlowChartLineOffset LineOffset => new FlowChartLineOffset(offSet);

        public void copyFrom(FlowChartLineModel model)
        {
            CopyValues(model);
        }
    }

    /// <summary>
    /// LineOffset builds a new instance from offSet on every read, so changing its offset list does
    /// not change the line's offSet.
    /// </summary>
    public class FlowChartLineOffset
    {
        public PointInNodeType fPos { get; }

        public PointInNodeType ePos { get; }

        public List<int> offset { get; }

        public FlowChartLineOffset(List<int> offSet)
        {
            // [1, 2, 10, -5] gives fPos 1, ePos 2 (as enum casts) and offset [10, -5]. [1] gives
            // ePos NULL and an empty offset, and null gives NULL, NULL and an empty list.
            fPos = offSet?.Count > 0 ? (PointInNodeType)offSet[0] : PointInNodeType.NULL;
            ePos = offSet?.Count > 1 ? (PointInNodeType)offSet[1] : PointInNodeType.NULL;
            offset = offSet?.Skip(2).ToList() ?? new List<int>();
        }
    }
}
