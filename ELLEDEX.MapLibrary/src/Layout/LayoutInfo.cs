/*
 * Plain data holders that the layout helpers fill in and read back while they position mind-map
 * nodes. The only behaviour is in NodeSize's constructor. LayoutPostionUtil is the per-node record
 * that the vertical layout reaches through node.LayoutPosiUtil. The loose pass stores
 * TotalNeedsSize, SubNeedsSize and Gap there, and the placement pass reads them back. The compact
 * pass stores DefaultPosition, the LeftBorder/RightBorder outlines and offsetWithParent there, and
 * later turns the offsets into absolute positions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.MapLibrary.Node;

namespace ELLEDEX.MapLibrary.Layout
{
    public class NodesDirectionInfo
    {
        public LayoutDirection Direction { get; set; }
        /// <summary>
        /// FrontNodes, BackNodes and StandNodes have no initializer, so they stay null until a
        /// caller assigns a list.
        /// </summary>
        public List<MindBaseNode> FrontNodes { get; set; }
        public List<MindBaseNode> BackNodes { get; set; }
        public double StandGap { get; set; }

        public List<MindBaseNode> StandNodes { get; set; }
    }
    public class LayoutValuePair
    {
        /// <summary>
        /// Index is a public field rather than a property and starts at 0 for every new pair.
        /// </summary>
        public int Index = 0;
        public double Start { get; set; }
        public double End { get; set; }
    }
    public class LayoutGuidelineInfo
    {
        public int GuidePosIndex = 0;
        public LayoutDirection Direction { get; set; }
        public double NeedMoveValue { get; set; }
        public double IdealPosition { get; set; }
        public MindBaseNode TargetNode { get; set; }
        public Point StartPoint { get; set; }
        public Point DragPoint { get; set; }
    }
    public class LayoutArrowsInfo
    {
        public Orientation Orient { get; set; }
        public double NeedMoveValue { get; set; }
        public double IdealPosition { get; set; }
        public bool Fixed { get; set; }
        public ArrowType Type { get; set; }
        public bool NeedAddArrow { get; set; }
        /// <summary>
        /// RelateNodes starts as an empty list, so callers can Add to it without first assigning
        /// one.
        /// </summary>
        public List<MindBaseNode> RelateNodes { get; set; } = new List<MindBaseNode>();
    }

    public class NodeSize
    {
        public double totalWidth;
        public double totalHeight;

        public double subWidth;
        public double subHeight;

        public double needWidth;
        public double needHeight;

        /// <summary>
        /// Only needWidth and needHeight are seeded, from the node's current Width and Height; the
        /// total and sub fields stay 0 until a caller sets them.
        /// </summary>
        public NodeSize(MindBaseNode node)
        {
            // The doubles are copied, so later changes to the node's size are not reflected here.
            needWidth = node.Width;
            needHeight = node.Height;
        }
    }

    /// <summary>
    /// 布局计算相关参数
    /// </summary>
    public class LayoutPostionUtil
    {
        /// <summary>
        /// 当前节点的布局总空间大小
        /// </summary>
        public Size TotalNeedsSize { get; set; }

        /// <summary>
        /// 当前节点的左侧布局总空间大小
        /// </summary>
        public Size LeftNeedsSize { get; set; }

        /// <summary>
        /// 当前节点的右侧布局总空间大小
        /// </summary>
        public Size RightNeedsSize { get; set; }

        /// <summary>
        /// 当前的子树的布局总空间大小
        /// </summary>
        public Size SubNeedsSize { get; set; }

        /// <summary>
        /// 当前节点的位置坐标(绝对坐标)
        /// </summary>
        public Point DefaultPosition { get; set; }

        /// <summary>
        /// 当前节点的深度
        /// </summary>
        public double Depth { get; set; }
        public Point RealPosition { get; set; }

        /// <summary>
        /// 当前节点的左侧边界线条
        /// </summary>
        internal LayoutBorder LeftBorder { get; set; }

        /// <summary>
        /// 当前节点的右侧边界线条
        /// </summary>
        internal LayoutBorder RightBorder { get; set; }
        /// <summary>
        /// 节点相对父节点的坐标
        /// </summary>
        internal Point offsetWithParent { get; set; }

        /// <summary>
        /// 节点相对坐标
        /// </summary>
        internal Point? RelativePosition { get; set; }

        /// <summary>
        /// 节点相对于父节点的方向
        /// </summary>
        internal DirectionInParent DirInParent { get; set; }

        /// <summary>
        /// 绘制点相对与原始位置的偏移值
        /// </summary>
        public Point LeftTopOffset { get; set; }

        /// <summary>
        /// 父节点和孩子节点之间的距离
        /// </summary>
        public double Gap { get; set; }

        public double needHeight { get; set; }
    }

}
