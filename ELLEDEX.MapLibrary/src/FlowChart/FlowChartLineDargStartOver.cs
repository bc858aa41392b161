/*
 * Decides what the start of a flow-chart line is over while its start handle is dragged. Inside
 * the drag rectangle the line's own node is kept; otherwise the first non-root node under the
 * pointer is taken, and CheckNodePos picks the side from the pointer position.
 */
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Line.Drag;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public class FlowChartLineDargStartOver : LineDargOver
    {
        public FlowChartLineDargStartOver(MindLine line, MindMap map, Rect dragRect) : base(line, map, dragRect)
        {
        }
        public override DargOverData DragMove(Point ptNow, string strFrom = null)
        {
            MindBaseNode node = null;

            if (dragRect.Contains(ptNow))
            {
                node = line.AttachedNode;
            }

            if (node == null)
            {
                var results = new List<MindBaseNode>();
                map.GetPointNodes(ptNow, results);
                results.Remove(map.RootNode);
                if (results.Count == 0)
                {
                    // Unlike the end handle, an empty spot gives the root node with Middle rather
                    // than a free point.
                    return new DargOverData(map.RootNode, PointInNodeType.Middle);
                }
                node = results[0];
            }

            if (node.IsRootNode())
            {
                // A root node coming from the drag-rectangle check ends as a free point at the
                // pointer.
                return new DargOverData(ptNow);
            }

            var newNodeOver = new DargOverData(node, PointInNodeType.No);

            // 检测这个点在节点中的位置
            newNodeOver.CheckNodePos(ptNow);
            return newNodeOver;
        }
    }
}
