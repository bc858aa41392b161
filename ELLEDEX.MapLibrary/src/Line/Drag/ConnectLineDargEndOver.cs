/*
 * Works out where the end of a connect line would attach while it is dragged. Inside the drag
 * rectangle the line keeps its current end node. Elsewhere the first node hit at the pointer is
 * used, and with no hit the result is a bare point.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELLEDEX.MapLibrary.Line.Drag
{
    /// <summary>
    /// 结束点拖拽
    /// </summary>
    public class ConnectLineDargEndOver : LineDargOver
    {
        public ConnectLineDargEndOver(MindLine line, MindMap map, Rect dragRect) : base(line, map, dragRect)
        {
        }

        public override DargOverData DragMove(Point ptNow, string strFrom = null)
        {
            MindBaseNode overNode = null;
            if (dragRect.Contains(ptNow))//在原始节点的放大区域内
            {
               //不改变节点
                overNode = line.AttachedNode.GetConnectLineEndNode(line.LineID);
            }
            // Also reached inside the rectangle when the attached node has no end node for this
            // line ID.
            if (overNode == null)//不在原始节点拖动时，先判断是没有节点,如果有使用节点，如果没有，不使用节点
            {
                List<MindBaseNode> lstHitNodes = new List<MindBaseNode>();
                map.GetPointNodes(ptNow, lstHitNodes, default);
                if (lstHitNodes.Count == 0)
                {
                    return new DargOverData(ptNow);
                }
                overNode = lstHitNodes[0];

            }
            
            return new DargOverData(overNode, PointInNodeType.NULL);
        }
    }
}
