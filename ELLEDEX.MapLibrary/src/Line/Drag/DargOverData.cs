/*
 * Carries the outcome of one drag-over step: either a free point or a target node with an optional
 * side. The node constructor marks the type Node and sets pt to (-1,-1), so callers check type
 * before reading pt or node. CheckNodePos can refine nodePos after construction.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELLEDEX.MapLibrary.Line.Drag
{
    //拖放状态的Over函数的行为标识
    public class DargOverData
    {
        public readonly DargOverType type;
        public readonly MindBaseNode node;
        /// <summary>
        /// Not readonly because CheckNodePos may set it after construction.
        /// </summary>
        public PointInNodeType nodePos;//move的类型，节点内类型
        public readonly Point pt;//当前拖拽点
        public DargOverData(Point _pt)//移动线条方法3
        {
            type = DargOverType.Pt;
            pt = _pt;
            node = null;
            nodePos = PointInNodeType.NULL;
        }

        public DargOverData(MindBaseNode _node, PointInNodeType _nodePos = PointInNodeType.NULL)//移动线条方法3
        {
            type = DargOverType.Node;
            pt = new Point(-1, -1);
            node = _node;
            nodePos = _nodePos;
        }

        /// <summary>
        /// Returns null for point-type data; otherwise one entry per type in ListTypeInNode, with
        /// the cap point equal to the anchor point.
        /// </summary>
        public List<PointInNode> GetPointInNode()
        {
            if (node == null)
            {
                return null;
            }

            List<PointInNode> lstPis = new List<PointInNode>();
            foreach (PointInNodeType t in MindLineDragBase.ListTypeInNode)
            {
                PointInNode pis = new PointInNode();
                pis.ptInNode = LinePointUtils.GetFlowLinePosPoint(node, t);
                pis.ptCapInNode = pis.ptInNode;
                lstPis.Add(pis);
            }
            return lstPis;
        }
        internal void CheckNodePos(Point ptNow, string strFrom = null)
        {
            if (node == null)
            {
                return;
            }
            List<PointInNode> pointInNode = new List<PointInNode>();
            // Types are tried in ListTypeInNode order and the first cap rectangle that holds the
            // pointer wins; if none does, nodePos keeps its earlier value.
            foreach (PointInNodeType t in MindLineDragBase.ListTypeInNode)
            {
                var rect = MindLine.PointCapSize(LinePointUtils.GetFlowLinePosPoint(node, t));
                if (rect.Contains(ptNow))
                {
                    nodePos = t;
                    break;
                }
            }
        }

        public override String ToString()
        {
            return string.Format("{0}({1},\"{2}\",{3},[{4}])", GetType().Name, type, node, nodePos, pt);
        }
    }
} 
