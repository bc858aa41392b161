/*
 * Sizes and positions brackets that group a run of a node's children, and picks the side a bracket
 * node sits on. ConfigBracket and ConfigAllBraket find brackets on a node and pass each one to
 * ConfigAndRender. ConfigAndRender first fits the bracket's rectangle around the children it
 * covers through BuildBracketRect, then asks the bracket to render. The bracket's side comes from
 * the map's layout helper applied to its first covered child.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Node;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// 括号视图布局辅助类
    /// </summary>
    public abstract class BracketLayout : BaseLayoutHelper
    {
        #region 重新设置括号位置大小以及更新路径信息
        /// <summary>
        /// 从节点中找出BracketID的 括号并更新其大小和位置
        /// </summary>
        /// <param name="node">括号依附的节点</param>
        /// <param name="braketID">括号ID</param>
        public static void ConfigBracket(MindBaseNode node, string braketID)
        {
            // GetBracket may yield null for an unknown ID, which ConfigAndRender ignores.
            ConfigAndRender(node.GetBracket(braketID));
        }

        /// <summary>
        /// 重新设置节点下所有的括号大小位置并更新路径
        /// </summary>
        /// <param name="node">括号依附的节点</param>
        public static void ConfigAllBraket(MindBaseNode node)
        {
            var brackts = node.Brackets;
            // A null or empty bracket list leaves the node untouched.
            if (brackts != null && (brackts.Any()))
            {
                foreach (var b in brackts)
                    ConfigAndRender(b);
            }
        }

        /// <summary>
        /// 计算括号的大小和位置
        /// </summary>
        /// <param name="bracket">括号对应的节点对象</param>
        public static void ConfigAndRender(MindBracket bracket)
        {
            if (bracket == null) return;
            // The rectangle and direction must be set before Render so the drawn path reflects the
            // current child positions.
            BuildBracketRect(bracket);
            bracket.Render();
        }

        /// <summary>
        /// 构建括号基本矩形对象 位置和大小
        /// </summary>
        /// <param name="bracket"></param>
        protected static void BuildBracketRect(MindBracket bracket)
        {
            // An empty index range means the bracket covers no children, so there is nothing to
            // measure.
            if (bracket == null || bracket.BracketModel == null || bracket.BracketModel.nodeIndexRange.Length <= 0)
                return;
            //括号依附的父节点
            MindBaseNode parent = bracket.AttachedNode;
            if (parent == null || parent.ChildNodes == null || !parent.ChildNodes.Any())
                return;
            // The helper is chosen from the parent's map, so the direction follows whatever layout
            // that map currently uses.
            BaseLayoutHelper layout = BaseLayoutHelper.GetLayoutHelper(parent.NodeModel.MapModel);
            Range nodeRange = bracket.BracketModel.nodeIndexRange;
            int start = nodeRange.Location;
            // The range is inclusive at both ends: Location 2 and Length 3 give start 2 and end 4,
            // covering children 2, 3 and 4.
            int end = nodeRange.Location + nodeRange.Length - 1;
            var childs = parent.ChildNodes;
            MindBaseNode first = childs[start];
            // The whole bracket takes the side of its first covered child.
            ELLEDEX.Constant.Enums.Direction direction = layout.GetRelativeDirection(first);
            // On None the bracket keeps its previous direction and rectangle.
            if (direction == Constant.Enums.Direction.None)
                return;
            bracket.Direction = direction;
            // Seeding the bounds with the first child lets the loop grow them to the union of all
            // covered children.
            double top = first.Top;
            double bottom = first.Bottom;
            double left = first.Left;
            double right = first.Right;
            for (int i = start + 1; i <= end; i++)
            {
                top = System.Math.Min(childs[i].Top, top);
                bottom = System.Math.Max(childs[i].Bottom, bottom);
                left = System.Math.Min(childs[i].Left, left);
                right = System.Math.Max(childs[i].Right, right);
            }
            var height = bottom - top;
            var width = right - left;
            // A zero-sized union keeps the previous BasicRect rather than storing an empty one.
            if (height > 0 && width > 0)
            {
                var rect = new Rect(left, top, width, height);
                bracket.BasicRect = rect;
            }
        }
        #endregion


        /// <summary>
        /// 绘制原始节点到连接节点的路径
        /// </summary>
        /// <param name="node">需要连接这两个节点绘制的连接路径</param>
        /// <param name="lineColor">指定折线连接颜色画笔</param>
        /// <param name="drawer">绘图上下文</param>
        /// <param name="lineType">连接线类型</param>
        /// <param name="offsetX">连接节点宽度 正数表示往右偏移 负数表示往左偏移</param>
        /// <param name="offsetY">连接节点宽度 正数表示往下偏移 负数表示往上偏移</param>
        protected override void DrawLayoutConnetPath(MindBaseNode node, Brush lineColor, DrawingContext drawer, MMLineType lineType,
            double offsetX = 0, double offsetY = 0)
        {
           
        }

        /// <summary>
        /// 布局子树
        /// </summary>
        /// <param name="node">子树根节点</param>
        /// <param name="origin">子树根节点原始的左上角</param>
        /// <param name="animated">进行的位置变化是否需要执行动画</param>
        public override void LayoutNodeAndSubnodes(MindBaseNode node, Point origin, bool animated)
        {
        }

        /// <summary>
        /// 获取节点相对与父节点所在的方向 左边还是右边
        /// </summary>
        /// <param name="node">节点</param>
        /// <returns></returns>
        public override Direction GetRelativeDirection(MindBaseNode node)
        {
            MapModel map = node.NodeModel.MapModel;
            // Only bracket nodes are checked against their siblings; every other node falls
            // through to Bottom.
            MindBracketNode brnode = node as MindBracketNode;
            if (brnode != null)
            {
                // Either link may be missing, and the null-conditional turns that into a null
                // sibling list.
                MindBaseNode parent = brnode.AttachBracket?.AttachedNode;
                List<MindBaseNode> brothers = parent?.ChildNodes;
                if (brothers != null && brothers.Any())
                {
                    BaseLayoutHelper layout = BaseLayoutHelper.GetLayoutHelper(node.Map.MapModel);
                    MindBaseNode first = brothers[0];
                    // A bracket node takes its direction from the first child of the node its
                    // bracket is attached to, unless that child is itself a bracket node.
                    if (!(first is MindBracketNode))
                        return layout.GetRelativeDirection(first);
                }
            }
            // Bottom is the fallback when no sibling direction can be borrowed.
            return Direction.Bottom;
        }
    }
}
