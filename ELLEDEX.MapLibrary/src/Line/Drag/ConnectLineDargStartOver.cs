/*
 * Works out where the start of a connect line would attach while it is dragged. Inside the drag
 * rectangle the line stays on its attached node. Elsewhere the first node hit at the pointer is
 * used, and with neither the result is a bare point.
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
    /// 起始点拖拽
    /// </summary>
    public class ConnectLineDargStartOver :LineDargOver
    {
        public ConnectLineDargStartOver(MindLine line, MindMap map, Rect dragRect) : base(line, map, dragRect)
        {
        }

        public override DargOverData DragMove(Point ptNow, string strFrom = null)
        {
            MindBaseNode overNode = null;
            if (dragRect.Contains(ptNow))//在原始节点的放大区域内
            {
                //不改变节点
                overNode = line.AttachedNode;
            }
            if (overNode == null)//不在原始节点拖动时，先判断是没有节点,如果有使用节点，如果没有，不使用节点
            {
                List<MindBaseNode> lstHitNodes = new List<MindBaseNode>();
                map.GetPointNodes(ptNow, lstHitNodes, default);
                if (lstHitNodes.Count > 0)
                {
                    overNode = lstHitNodes[0];
                }
            }
            if (overNode == null)
            {
                return new DargOverData(ptNow);
            }
            var data = new DargOverData(overNode, PointInNodeType.NULL);
            // Records which anchor side's cap area, if any, holds the pointer, so the start can
            // snap to that side; otherwise nodePos stays NULL.
            data.CheckNodePos(ptNow);
            return data;

        }
    }
}
