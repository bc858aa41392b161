/*
 * Positions a flow-chart node next to a neighbouring node and keeps the node's attached lines in
 * step with the line data stored in its model. UpdatePositionbyContext writes the computed point
 * both to the model and to the visual position. configConnectLine builds lines for model entries
 * that have no line yet, registers them with the map, and then drops attached lines whose IDs the
 * model no longer holds. A node without a parent draws only its children and, on Render, only
 * rebuilds its lines. Before deletion, every flow-chart line that ends on the node is detached and
 * left pointing at a fixed point.
 */
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;


namespace ELLEDEX.MapLibrary.FlowChart
{
    public class FlowChartNode : MindNormalNode
    {
        /// <summary>
        /// Distance in map units left between the neighbouring node and the newly placed one; only
        /// UpdatePositionbyContext reads it.
        /// </summary>
        public int NewNodeGap = 50;

        public FlowChartNode(NodeModel nodeModel, SkinInfo skin, bool shouldLoad = true, bool initWithTable = false)
            : base(nodeModel, skin, shouldLoad, initWithTable)
        {
        }

        #region 新节点定位
        /// <summary>
        /// Places this node beside contextNode on the chosen side, centred on the other axis. Left
        /// and Top step back by this node's own width or height, while Right and Bottom step
        /// forward by the neighbour's. Example: neighbour at (100,100) sized 80x40, this node
        /// 60x30, gap 50. Right gives (100+80+50, 100+(40-30)/2) = (230,105), and Left gives
        /// (100-60-50, 105) = (-10,105). A null contextNode leaves the position unchanged.
        /// </summary>
        public void UpdatePositionbyContext(MindBaseNode contextNode, FlowOrientation orient)
        {
            if (contextNode != null)
            {
                Point? pos = contextNode.RelativePostion;
                Size s = contextNode.Size;
                Vector vector = new Vector();
                switch (orient)
                {
                    case FlowOrientation.Left:
                        {
                            double dx = Size.Width;
                            vector = new Vector((-dx) - NewNodeGap, (s.Height - Size.Height) / 2);
                            break;
                        }
                    case FlowOrientation.Top:
                        {
                            double dy = Size.Height;
                            vector = new Vector((s.Width - Size.Width) / 2, (-dy) - NewNodeGap);
                            break;
                        }
                    case FlowOrientation.Right:
                        {
                            double dx = contextNode.Size.Width;
                            vector = new Vector(dx + NewNodeGap, (s.Height - Size.Height) / 2);
                            break;
                        }
                    case FlowOrientation.Bottom:
                        {
                            double dy = contextNode.Size.Height;
                            vector = new Vector((s.Width - Size.Width) / 2, dy + NewNodeGap);
                            break;
                        }
                }
                Point newPoint = new Point();
                // A neighbour with no relative position is treated as sitting at (0,0), so the
                // offset alone becomes the new location.
                if (pos.HasValue)
                {
                    newPoint = pos.Value;
                }
                newPoint.X += vector.X;
                newPoint.Y += vector.Y;
                // Model and visual position get the same point, so a reload from the model puts
                // the node where it is drawn now.
                NodeModel.RelativeLocation = newPoint;
                RelativePostion = newPoint;
            }
        }
        #endregion

        #region 加载节点连线的操作
        /// <summary>
        /// Builds missing lines for both the flow-chart and connect line data in the model and
        /// registers each new line with the map. It then deletes attached lines whose ID appears in
        /// neither list, so after the call AttachLines matches the model.
        /// </summary>
        public override void configConnectLine()
        {
            if (AttachLines == null)
            {
                AttachLines = new List<MindLine>();
            }
            foreach (FlowChartLineModel data in NodeModel.FlowChartLineDatas)
            {
                // The ID lookup makes repeated calls safe: existing lines are kept instead of
                // duplicated.
                if (GetAttachLine(data.getID()) == null)
                {
                    FlowChartLine line = new FlowChartLine(this, data);
                    AttachLines.Add(line);
                    Map.AddLine(line);
                }
            }
            foreach (ConnectLineModel data in NodeModel.ConnectLineDatas)
            {
                if (GetAttachLine(data.getID()) == null)
                {
                    MindConnectLine line = new MindConnectLine(this, data);
                    AttachLines.Add(line);
                    Map.AddLine(line);
                }
            }
            //移除本节点多余重复连线
            for (int i = AttachLines.Count - 1; i >= 0; --i)
            {
                // The loop runs from the end so that RemoveAt does not shift entries that are
                // still to be checked. Removal detaches the line, drops it from this node and
                // unregisters it from the map.
                MindLine line = AttachLines[i];
                if (!NodeModel.HasFlowChartLineData(line.LineID) && !NodeModel.HasConnectLineData(line.LineID))
                {
                    line.Delete(false);
                    AttachLines.RemoveAt(i);
                    Map.RemoveLine(line);
                }
            }
        }
        #endregion
        #region 打印连接线
        /// <summary>
        /// Creates only the missing flow-chart lines and adds them to AttachLines. It does not
        /// register them with the map, does not handle connect lines, and removes nothing.
        /// </summary>
        public override void PrintConnectLine()
        {
            if (AttachLines == null)
            {
                AttachLines = new List<MindLine>();
            }
            foreach (FlowChartLineModel data in NodeModel.FlowChartLineDatas)
            {
                if (GetAttachLine(data.getID()) == null)
                {
                    FlowChartLine line = new FlowChartLine(this, data);
                    AttachLines.Add(line);
                }
            }
        }
        #endregion
        #region 创建展开折叠按钮

        /// <summary>
        /// Returning false means flow-chart nodes never get an expand/collapse button.
        /// </summary>
        public override bool IsCreateFoldBtn()
        {
            return false;
        }

        #endregion
        #region 渲染连接线
        /// <summary>
        /// A parentless node draws nothing of its own; it forwards drawing to its children, and
        /// only when it is neither folded nor marked NeedCut. Nodes with a parent use the normal
        /// base drawing.
        /// </summary>
        public override void RenderInContext(DrawingContext context, bool bShapeShadow = true, bool renderFoldBtn = true)
        {
            if (ParentNode == null)
            {
                if (!Folded && !NeedCut)
                {
                    foreach (MindBaseNode child in ChildNodes)
                    {
                        child.RenderInContext(context, bShapeShadow);
                    }
                }
            }
            else
            {
                base.RenderInContext(context, bShapeShadow);
            }
        }

        /// <summary>
        /// For a parentless node, rendering only brings its lines up to date with the model; no
        /// node visual is produced.
        /// </summary>
        public override void Render(bool renderEditor = true)
        {
            if (ParentNode == null)
            {
                configConnectLine();
            }
            else
            {
                base.Render(renderEditor);
            }
        }
        #endregion

        #region 删除自身

        /// <summary>
        /// Keeps incoming flow-chart lines alive when this node goes away. Each line gets its end
        /// ID cleared, its end position type set to None, and its current uncapped end point stored
        /// as a free point. The change is written through the node that owns the line, so it goes
        /// onto the undo stack.
        /// </summary>
        public override void willDelete()
        {
            foreach (MindLine line in AllEndAttachFlowChartLines())
            {
                FlowChartLineModel data = line.GetFlowChartLineModel();
                data.eID = "";
                data.ePos = (int)Constant.Enums.PointInNodeType.None;
                // The end point's coordinates are cast to int, which truncates them: (12.8, 40.3)
                // is stored as (12, 40).
                data.ePoint = new Point((int)line.EndPointNoCap.X, (int)line.EndPointNoCap.Y);
                line.AttachedNode.SetLineDataWithUndo(data, true, false);
            }
        }

        #endregion
    }
}
