/*
 * A flow-chart node that shows an image, adding flow-chart placement and connecting-line handling
 * to MindImageNode. UpdatePositionbyContext places the node next to another node in a given
 * direction and writes that position into the model. configConnectLine keeps AttachLines and the
 * map's lines in step with the model's FlowChartLineDatas, while PrintConnectLine only creates
 * missing line objects. Render skips the base rendering for a node without a parent, and
 * willDelete detaches the lines that end on this node.
 */
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public class FlowChartImageNode : MindImageNode
    {
        /// <summary>
        /// Gap between this node and the context node when the node is placed by
        /// UpdatePositionbyContext.
        /// </summary>
        public int NewNodeGap = 50;
        public FlowChartImageNode(NodeModel nodeModel, SkinInfo skin, BitmapSource image, bool isDefault = true)
            : base(nodeModel, skin, image, isDefault)
        {

        }
        /// <summary>
        /// Left and Top place this node before the context node by its own size plus the gap; Right
        /// and Bottom place it past the context node's size plus the gap. The other axis is
        /// centred. Example: for Right, a context at (100,100) sized 80x40 and this node sized
        /// 60x20 give the offset (80+50, (40-20)/2) = (130, 10) and the position (230, 110). A null
        /// context does nothing; a context without a relative position is treated as being at
        /// (0,0).
        /// </summary>
        public void UpdatePositionbyContext(MindBaseNode contextNode, FlowOrientation orient)
        {
            if (contextNode != null)
            {
                var relativePos = contextNode.RelativePostion;
                var contextSize = contextNode.Size;

                var offset = new Vector(0, 0);
                switch (orient)
                {
                    case FlowOrientation.Left:
                        var ox = Size.Width;
                        offset = new Vector(-ox - NewNodeGap, (contextSize.Height - Size.Height) / 2);
                        break;
                    case FlowOrientation.Top:
                        var oy = Size.Height;
                        offset = new Vector((contextSize.Width - Size.Width) / 2, -oy - NewNodeGap);
                        break;
                    case FlowOrientation.Right:
                        var ox1 = contextNode.Size.Width;
                        offset = new Vector(ox1 + NewNodeGap, (contextSize.Height - Size.Height) / 2);
                        break;
                    case FlowOrientation.Bottom:
                        var oy1 = contextNode.Size.Height;
                        offset = new Vector((contextSize.Width - Size.Width) / 2, oy1 + NewNodeGap);
                        break;
                    default:
                        break;
                }

                var pos = new Point();
                if (relativePos != null)
                {
                    pos = relativePos.Value;
                }
                pos.X += offset.X;
                pos.Y += offset.Y;
                // Sets both the model position and the view position so that they agree.
                this.NodeModel.RelativeLocation = pos;
                RelativePostion = pos;
            }
        }
        public override void configConnectLine()
        {
            if (AttachLines == null)
                AttachLines = new List<MindLine>();

            // Adds a line for each model entry that has no attached line yet and registers that
            // line with the map.
            foreach (FlowChartLineModel lineData in NodeModel.FlowChartLineDatas)
            {
                if (GetAttachLine(lineData.getID()) != null)
                    continue;

                FlowChartLine line = new FlowChartLine(this, lineData);
                AttachLines.Add(line);

                this.Map.AddLine(line);
            }

            // Walks backwards so that RemoveAt does not skip entries; a line whose data has left
            // the model is deleted with false, so only its view goes and no model data is touched.
            for (int i = AttachLines.Count - 1; i >= 0; i--)
            {
                MindLine line = AttachLines[i];
                if (NodeModel.HasFlowChartLineData(line.LineID))
                    continue;
                line.Delete(false);
                AttachLines.RemoveAt(i);
                this.Map.RemoveLine(line);
            }
        }

        /// <summary>
        /// Unlike configConnectLine, the new lines are not added to the map, and lines without
        /// model data are kept.
        /// </summary>
        public override void PrintConnectLine()
        {
            if (AttachLines == null)
                AttachLines = new List<MindLine>();

            foreach (FlowChartLineModel lineData in NodeModel.FlowChartLineDatas)
            {
                if (GetAttachLine(lineData.getID()) != null)
                    continue;

                FlowChartLine line = new FlowChartLine(this, lineData);
                AttachLines.Add(line);
            }
        }

        public override bool IsCreateFoldBtn()
        {
            return false;
        }

        /// <summary>
        /// A node without a parent only syncs its lines; the base rendering is skipped.
        /// </summary>
        public override void Render(bool renderEditor = true)
        {
            var parentNode = this.ParentNode;
            if (parentNode == null)
            {
                configConnectLine();
                return; 
            }
            base.Render(renderEditor);
        }

        public override void willDelete()
        {
            // Turns each line that ends on this node into a free-ended line: its end id is cleared
            // and its end point is set to the current uncapped end point, truncated to whole
            // numbers. The change goes through the owning node's undo path.
            foreach (var model in AllEndAttachFlowChartLines())
            {
                var newModel = model.GetFlowChartLineModel() as FlowChartLineModel;
                newModel.eID = "";
                newModel.ePoint = new Point((int)model.EndPointNoCap.X, (int)model.EndPointNoCap.Y);
                model.AttachedNode.SetLineDataWithUndo(newModel);
            }
        }
    }
}
