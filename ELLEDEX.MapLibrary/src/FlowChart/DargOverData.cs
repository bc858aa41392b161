/*
 * Describes what a drag is over: either a bare point with no node, or a node together with the
 * position on it that a line end targets. GetPointInNode and CheckNodePos both walk
 * MindLineDragBase.ListTypeInNode. The first lists the node's anchor points, and the second picks
 * the position whose cap area holds the pointer.
 */
using System.Collections.Generic;
using System.Windows;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public enum DargOverType
    {
        OverNull = 0x00000000,
        OverNode = 0x00000001,
        OverNodePos = 0x00000002
    }

    public class DargOverData
    {
        public readonly DargOverType type;
        public readonly MindBaseNode node;
        /// <summary>
        /// Unlike the other fields this one is not readonly, so CheckNodePos can change it after
        /// construction.
        /// </summary>
        public PointInNodeType nodePos;
        public readonly Point pt;

        public DargOverData(Point _pt)
        {
            type = DargOverType.OverNull;
            pt = _pt;
            node = null;
            nodePos = PointInNodeType.Left;
        }

        public DargOverData(MindBaseNode _node, PointInNodeType _nodePos = PointInNodeType.Left)
        {
            type = DargOverType.OverNode;
            // A node target carries no drag point, so pt is set to (-1, -1).
            pt = new Point(-1, -1);
            node = _node;
            nodePos = _nodePos;
        }

        public List<PointInNode> GetPointInNode()
        {
            if (node == null)
            {
                // With no node this returns null, not an empty list.
                return null;
            }

            var vals = new List<PointInNode>();

            foreach (var posType in MindLineDragBase.ListTypeInNode)
            {
                var pin = new PointInNode();
                pin.ptInNode = LinePointUtils.GetFlowLinePosPoint(node, posType);
                pin.ptCapInNode = pin.ptInNode;
                vals.Add(pin);
            }

            return vals;
        }

        internal void CheckNodePos(Point ptNow, string strFrom = null)
        {
            if (node == null)
            {
                return;
            }

            foreach (var posType in MindLineDragBase.ListTypeInNode)
            {
                // The first position whose cap rectangle holds the pointer wins, so the list order
                // settles overlaps; with no hit, nodePos keeps its earlier value.
                if (MindLine.PointCapSize(LinePointUtils.GetFlowLinePosPoint(node, posType)).Contains(ptNow))
                {
                    nodePos = posType;
                    return;
                }
            }
        }

        public override string ToString()
            => $"{GetType().Name}({type},\"{node}\",{nodePos},[{pt}])";
    }
}
