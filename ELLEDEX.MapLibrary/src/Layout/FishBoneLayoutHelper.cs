/*
 * Lays out and draws a mind map as a fishbone diagram. The root sits at one end of a horizontal
 * spine with a tail shape at the other end, and children deeper than the root's own children are
 * shifted sideways along lines slanted at 68 degrees. GetTotalNeedsSizeForNode measures a subtree
 * bottom-up and stores the result in each node's LayoutPosiUtil. It then runs
 * LayoutNodeAndSubnodes, which gives each node a DefaultPosition from its parent's location and
 * the direction and offset that FishBoneLayoutUtils reports for it. The helper copies its
 * direction and gaps into static fields of FishBoneLayoutUtils. The static line methods build each
 * connector polyline from node geometry, DrawOnMap paints the tail and spine, and the
 * GetNodeInsertIndex methods turn a drag position into a new sibling index.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Layout.Utils;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Tracker;
using ELLEDEX.Tracker.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// Vertical-type layout helper. It overrides sizing, positioning, bracket placement, spine
    /// drawing and drag-insert indexing for the fishbone style.
    /// </summary>
    public class FishBoneLayoutHelper : BaseLayoutHelper
    {
        /// <summary>
        /// Only 1 and -1 are used. The constructor sets this field and copies it into
        /// FishBoneLayoutUtils.FishDirection.
        /// </summary>
        protected int FishDirection = 1; //1 朝右; -1 朝左
        /// <summary>
        /// Horizontal gap added between the measured root block and the tail when the root's total
        /// width is computed.
        /// </summary>
        static protected double disTail = 13;  //Distance between Head and Tail
        /// <summary>
        /// Upper limit on the factor that sizes the tail from the root width. GetTailSize,
        /// GetTailScale and DrawOnMap all use it.
        /// </summary>
        static protected double maxTailScale = 2;  //鱼骨最大缩放比例

        /// <summary>
        /// Slant of the bones, in degrees. Only its tangent below is used in the layout math.
        /// </summary>
        static protected double angleBone = 68;  //骨骼偏移角度

        /// <summary>
        /// tan(68°) ≈ 2.475. Dividing a vertical distance by this value gives the horizontal run of
        /// a bone at that slant. For example, a rise of 30 gives a run of about 12.1.
        /// </summary>
        static protected double angleLine2Tan = Math.Tan(Math.PI * angleBone / 180);

        /// <summary>
        /// When true, the sizing and drag-index methods write trace lines to the console.
        /// </summary>
        static protected bool DebugLog = false;
        public static double SizeScale = 1.4; //默认最大按比例缩小1.4倍
        public static double SizeMin = 60;         //当出现铺满屏幕的情况又 缩放过小时看不清字体需要强行放大 SizeMin 为要学前容忍最小边长

        #region Node
        /// <summary>
        /// Fill brush for the tail and spine. A MindNormalNode supplies its own BackColor. Any
        /// other node type gets a new brush parsed from a fixed hex string on every call.
        /// </summary>
        public static SolidColorBrush GetColor(MindBaseNode node)
        {
            if (node is MindNormalNode)
            {
                MindNormalNode subnode = (MindNormalNode)node;
                return subnode.BackColor;
            }
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00B9E6"));
        }

        /// <summary>
        /// Same fallback rule as GetColor, but reads BorderColor. DrawOnMap uses it for the outline
        /// pen.
        /// </summary>
        public static SolidColorBrush GetBorderColor(MindBaseNode node)
        {
            if (node is MindNormalNode)
            {
                MindNormalNode subnode = (MindNormalNode)node;
                return subnode.BorderColor;
            }
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00B9E6"));
        }

        /// <summary>
        /// Creates a new Pen on each call from the node's border brush. DrawOnMap uses it with
        /// BoneLineWidth, or with BoneLineWidth scaled by the tail scale.
        /// </summary>
        public static Pen GetBorderPen(MindBaseNode node, double thickness)
        {
            Pen BorderPen = new Pen(GetBorderColor(node), thickness);
            return BorderPen;
        }

        /// <summary>
        /// Largest spine thickness. DrawOnMap multiplies this by the tail scale and clamps the
        /// result back down to this value.
        /// </summary>
        protected static double BoneMaxSize = 6;
        public static double BoneLineWidth = 2;
        #endregion

        #region fishBone
        /// <summary>
        /// Returns a fixed geometry key for every node. The node argument does not affect the
        /// result.
        /// </summary>
        public static string GetHead(MindBaseNode node)
        {
            return "fish_head";
        }

        /// <summary>
        /// Reads the head geometry by key and returns its bounds size. The (-1,-1) result is a
        /// sentinel meaning "not found", and callers check Width &lt; 0 for it.
        /// </summary>
        protected static Size GetHeadSize(MindBaseNode node)
        {
            string strHead = GetHead(node);
            Geometry geoHead = DrawUtils.ReadGeometry(null, strHead);
            if (geoHead == null)
            {
                return new Size(-1, -1);
            }
            return geoHead.Bounds.Size;
        }

        /// <summary>
        /// Fixed geometry key for the tail. DrawOnMap appends BorderExt to this key to get the
        /// outline geometry.
        /// </summary>
        protected static string GetTail(MindBaseNode node)
        {
            return "fish_tail";
        }

        /// <summary>
        /// Returns the tail bounds scaled by root width divided by head width, capped at
        /// maxTailScale. Example: head width 50 and root width 80 give 1.6. A root width of 150
        /// would give 3, capped to 2. Returns (-1,-1) if either geometry is missing.
        /// </summary>
        protected static Size GetTailSize(MindBaseNode node)
        {
            string strTail = GetTail(node);
            Geometry geoTail = DrawUtils.ReadGeometry(null, strTail);
            if (geoTail == null)
            {
                return new Size(-1, -1);
            }
            Size szHead = GetHeadSize(node);
            if (szHead.Width < 0)
            {
                return new Size(-1, -1);
            }
            // Uses the same ratio as GetTailScale. The two methods must stay in step, because
            // DrawOnMap uses the size from one and the scale from the other.
            double scale = node.Width / szHead.Width;
            scale = Math.Min(scale, maxTailScale);
            return new Size(geoTail.Bounds.Size.Width * scale,
                            geoTail.Bounds.Size.Height * scale);
        }

        /// <summary>
        /// Returns the same capped ratio as GetTailSize without applying it to the tail bounds.
        /// Falls back to 1.0 when either geometry cannot be read, so drawing still gets a usable
        /// factor.
        /// </summary>
        protected static double GetTailScale(MindBaseNode node)
        {
            string strTail = GetTail(node);
            Geometry geoTail = DrawUtils.ReadGeometry(null, strTail);
            if (geoTail == null)
            {
                return 1.0;
            }
            Size szHead = GetHeadSize(node);
            if (szHead.Width < 0)
            {
                return 1.0;
            }
            return Math.Min(node.Width / szHead.Width, maxTailScale);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// xDirection is expected to be 1 or -1. The gaps and direction are written into static
        /// FishBoneLayoutUtils fields, so the most recently constructed helper sets the values
        /// every fishbone utility call sees.
        /// </summary>
        public FishBoneLayoutHelper(int xDirection)
        {
            NodeXGap = 30;
            NodeYGap = 30;
            LayType = LayoutType.Vertical;

            FishDirection = xDirection;
            FishBoneLayoutUtils.FishDirection = FishDirection;
            FishBoneLayoutUtils.FishNodeXGap = NodeXGap;
            FishBoneLayoutUtils.FishNodeYGap = NodeYGap;
            // NodeYGapLeaf is a static field with an initializer, so its value of 1 is already set
            // when this copy runs.
            FishBoneLayoutUtils.FishNodeYGapLeaf = NodeYGapLeaf;
        }
        #endregion

        #region virtual functions
        /// <summary>
        /// Always returns false for this layout, even though the sizing and positioning code below
        /// still handles any brackets a node already has.
        /// </summary>
        public override bool SupportBrackets()
        {
            return false;
        }
        //获取总大小
        public override Size GetTotalNeedsSizeForNode(MindBaseNode node)
        {
            // Measures directly under the fishbone style. Otherwise it switches the map to that
            // style first and re-enters, so the measurement always happens under
            // StyleType.FishBone.
            if (node.Map.MapModel.type == StyleType.FishBone)
            {
                Size totalSize = GetTotalSizeForNodeInLayout(node);
                return totalSize;
            }
            else
            {
                node.Map.SetCurrentStyle(StyleType.FishBone);
                Size totalSize = GetTotalNeedsSizeForNode(node);
                return totalSize;
            }
        }

        // 辅助函数，统计子节点的总需求大小
        public NodeSize nodeChildTotalNeedsSize(MindBaseNode node, NodeSize size)
        {
            // Accumulates into the NodeSize passed in and returns it. Only children that
            // FishBoneLayoutUtils.ChildShowNodes reports are measured, and each one is measured
            // recursively through GetTotalNeedsSizeForNode.
            List<MindBaseNode> children = FishBoneLayoutUtils.ChildShowNodes(node);
            MindBaseNode child = null;
            // Running height of the bones already stacked, gaps included. It sets how far each
            // next child is pushed sideways along the slant.
            double subNodesheight = 0;    // 存放自节点的height之和

            for (int i = 0; i < children.Count; i++)
            {
                child = children[i];
                Size v = GetTotalNeedsSizeForNode(child);

                // 如果是rootchild
                if (child.IsRootChild())
                {
                    // Root children do not add their heights together. totalHeight becomes the
                    // larger of the running value and this child's height, and then one gap is
                    // added per root child.
                    size.totalHeight = Math.Max(v.Height, size.totalHeight);
                    size.totalHeight += FishBoneLayoutUtils.NodeYGap(child);
                }

                // 如果是二级及以上节点
                else
                {
                    // Each deeper child first advances the running stack by its gap, so even the
                    // first child sits one gap down the bone.
                    subNodesheight += FishBoneLayoutUtils.NodeYGap(child);

                    // The first child's gap is left out of totalHeight here. The parent's own gap
                    // is added once after the loop instead.
                    if (i > 0)
                    {
                        size.totalHeight += FishBoneLayoutUtils.NodeYGap(child);
                    }

                    double tempWidth;
                    if (FishBoneLayoutUtils.YDirection(child) == -1)
                    {
                        // An up-facing child's run uses the stacked height plus the parent's
                        // needHeight, except when the parent is a last child. Example: stack 30,
                        // needHeight 40 gives 70 / 2.475 ≈ 28.3 extra width.
                        tempWidth = (subNodesheight + (FishBoneLayoutUtils.IsLastChild(node) ? 0 : size.needHeight)) / angleLine2Tan;
                    }
                    else
                    {
                        // A down-facing child's run uses the stack plus its own height, because
                        // its anchor is measured from its bottom edge.
                        tempWidth = (subNodesheight + child.Height) / angleLine2Tan;
                    }
                    v.Width = v.Width + tempWidth;

                    // Only the widest child, with its slant run added, counts toward the width.
                    // Siblings overlap horizontally rather than lining up side by side.
                    size.subWidth = Math.Max(size.subWidth, v.Width);

                    size.totalHeight += v.Height;

                    subNodesheight += v.Height;
                }
            }

            size.totalHeight += node.Height;
            size.totalHeight += FishBoneLayoutUtils.NodeYGap(node);
            // NodeXGap separates a node from its children only when it has children. A leaf's
            // width is just its own width plus subWidth, which stays at its initial value.
            size.totalWidth = children.Count > 0 ? node.Width + NodeXGap + size.subWidth :
                node.Width + size.subWidth;

            return size;
        }

        //获取布局中节点的总大小
        private Size GetTotalSizeForNodeInLayout(MindBaseNode node)
        {
            if (node == null)
                return Size.Empty;

            // Resets the shared layout data before a new NodeSize is built from the node.
            InitData(node);
            NodeSize size = new NodeSize(node);

            bool isFolded = false;
            List<MindBaseNode> draggingNodes = node.Map.DraggingNodes;
            // While this node is the first node being dragged, the folded state comes from its
            // model rather than from the node. This keeps the measured size consistent during a
            // drag.
            if (draggingNodes != null && draggingNodes.Any() && (object)draggingNodes[0] == (object)node)
            {
                isFolded = node.NodeModel.IsFolded;
            }
            else
            {
                isFolded = node.Folded;
            }

            bool hasSubSize = false;
            if (node.ChildNodes.Count != 0)
            {
                // Children count only when the node is unfolded and not cut. The root always
                // counts its children.
                if ((!isFolded && !node.NeedCut) || node.IsRootNode())
                {
                    hasSubSize = true;
                    size = nodeChildTotalNeedsSize(node, size);
                }
            }

            // Brackets are skipped when the node is folded. Only the widest bracket is added to
            // totalWidth. Example: NodeXGap 30, bracket node width 80 and bracket subtree width
            // 100 give 30+80+30+100 = 240.
            if (node.Brackets != null && node.Brackets.Any() && !node.Folded)
            {
                hasSubSize = true;
                double maxBracketWidth = 0;
                foreach (MindBracket bracket in node.Brackets)
                {
                    if (DebugLog)
                    {
                        Console.WriteLine("{0}.GetTotalSizeForNodeInLayout({1}) - {2}", GetType().Name, node.ToString(), bracket.ToString());
                    }
                    MindBracketNode bracketNode = bracket.BracketNode;
                    if (bracketNode != null)
                    {
                        Size bracketSize = GetTotalNeedsSizeForNode(bracketNode);
                        double bracketWidth = NodeXGap + bracketNode.Width + NodeXGap + bracketSize.Width;
                        if (bracketWidth > maxBracketWidth)
                        {
                            maxBracketWidth = bracketWidth;
                        }
                    }
                }
                size.totalWidth += maxBracketWidth;
            }

            // A node that is covered by a bracket in its parent grows by that bracket's width, one
            // gap and the bracket node's width. If nothing was measured yet, it starts from the
            // node's own size.
            MindBracket parentBracket = FishBoneLayoutUtils.getBracketInParent(node);
            if (parentBracket != null)
            {
                if (!hasSubSize)
                {
                    size.totalWidth = node.Width;
                    size.totalHeight = node.Height;
                }
                hasSubSize = true;
                size.totalWidth += parentBracket.BracketWidth + NodeXGap + parentBracket.BracketNode.Width;
            }

            // The root's size comes from FishBoneLayoutUtils instead of the child loop. The tail's
            // width and disTail are then added. The height is raised to the tail height if the
            // tail is taller.
            if (node.IsRootNode())
            {
                size.totalWidth = FishBoneLayoutUtils.rootWidth(node);
                RootHeight rootHeight = FishBoneLayoutUtils.rootHeight(node);
                size.totalHeight = rootHeight.allHeight;
                Size szTail = GetTailSize(node);
                if (szTail.Width > 0)
                {
                    size.totalWidth += disTail + szTail.Width;
                    size.totalHeight = Math.Max(size.totalHeight, szTail.Height);
                }
            }

            // Marks the fishbone root as measured, so the fallback below never shrinks it to its
            // bare box.
            if (node.Map != null && node.Map.MapModel != null && node.IsRootNode() && BaseLayoutHelper.isFishBone(node))
            {
                hasSubSize = true;
            }

            // Nothing was measured (a folded, cut or childless node with no brackets), so the size
            // falls back to the node's own box.
            if (!hasSubSize)
            {
                size.totalWidth = node.Width;
                size.totalHeight = node.Height;
            }

            node.LayoutPosiUtil.SubNeedsSize = new Size(size.totalWidth, size.totalHeight);
            // TotalNeedsSize takes the larger of the measured height and needHeight. SubNeedsSize
            // keeps the raw measured height.
            node.LayoutPosiUtil.TotalNeedsSize = new Size(size.totalWidth, Math.Max(size.totalHeight, size.needHeight));
            totalSize.Width = size.totalWidth;
            totalSize.Height = node.LayoutPosiUtil.TotalNeedsSize.Height;

            // Positions are computed right after measuring because LayoutNodeAndSubnodes reads
            // TotalNeedsSize to center the root.
            LayoutNodeAndSubnodes(node, new Point(), false);
            Size baseSize = base.GetTotalNeedsSizeForNode(node);
            if (DebugLog)
            {
                Console.WriteLine("{0}.GetTotalSizeForNodeInLayout({1}) - totalSize:[{2},{3}],nodeSize:[{4},{5}],baseSize:[{6},{7}]",
                    GetType().Name, node.ToString(), totalSize.Width, totalSize.Height, node.Width, node.Height, baseSize.Width, baseSize.Height);
            }
            return totalSize;
        }

        /// <summary>
        /// Recursive placement. It sets this node's DefaultPosition, derives the origin point for
        /// its children from node.Location, and then places every visible child the same way. For a
        /// down-facing node the origin is its top-left corner. For an up-facing node the origin is
        /// its bottom-left corner.
        /// </summary>
        public override void LayoutNodeAndSubnodes(MindBaseNode node, Point origin, bool animated)
        {
            if (node == null)
                return;

            MindMap map = node.Map;

            int nodeXDirection = FishBoneLayoutUtils.XDirection(node);        // 节点朝右(1)还是左(-1)
            int nodeYDirection = FishBoneLayoutUtils.YDirection(node);        // 节点朝上(-1)还是下(1)

            // Re-copies the gaps on every call, so FishBoneLayoutUtils uses this helper's values
            // even if another helper was constructed since.
            FishBoneLayoutUtils.FishNodeXGap = NodeXGap;        // 子弹X轴值，作用：让所有节点的x轴相同
            FishBoneLayoutUtils.FishNodeYGap = NodeYGap;        // 子弹X轴值，作用：让所有节点的y轴相同

            //布局位置坐标（起始节点的X,Y轴坐标）
            Point point = new Point(0, 0);

            if (node.IsRootNode())
            {
                // An origin of exactly (0,0) is the "center on map" sentinel that
                // GetTotalSizeForNodeInLayout passes. Any other origin is used as given.
                if (origin.X == 0 && origin.Y == 0)
                {
                    var rootHeight = FishBoneLayoutUtils.rootHeight(node);
                    System.Windows.Size mapSize = new Size(map.Width, map.Height);
                    if (nodeXDirection == 1)
                    {
                        // Centers the whole block horizontally. Example: map width 1000 and total
                        // width 600 put the root at X=200. Y puts the root's vertical center
                        // upHeight below the top of the centered block.
                        point.X = (map.Width - node.LayoutPosiUtil.TotalNeedsSize.Width) / 2;
                        point.Y = ((mapSize.Height - node.LayoutPosiUtil.TotalNeedsSize.Height) / 2) + rootHeight.upHeight - (node.Height / 2);
                    }
                    else
                    {
                        // Mirrors the right-facing case. The block still spans 200..800 in the
                        // example above, but the root now ends at the right edge, 800, so X = 800
                        // − node.Width.
                        point.X = (map.Width) - (map.Width - node.LayoutPosiUtil.TotalNeedsSize.Width) / 2 - node.Width;
                        point.Y = ((mapSize.Height - node.LayoutPosiUtil.TotalNeedsSize.Height) / 2) + rootHeight.upHeight - (node.Height / 2);
                    }
                }
                else
                {
                    point = origin;
                }
            }
            else if (nodeYDirection == 1)
            {
                point = new Point(origin.X, origin.Y);
            }
            else
            {
                // An up-facing node's origin marks its bottom, so its height is subtracted. A
                // non-last deeper node is also moved one height-run further along the slant,
                // matching the shift in _DrawLineDataPoint.
                point = new Point(origin.X, origin.Y - node.Height);
                if (!node.IsRootChild() && !node.NodeModel.isBracketNode && !FishBoneLayoutUtils.IsLastChild(node))
                {
                    point.X += nodeXDirection * node.Height / angleLine2Tan;
                }
            }
            // 如果节点是副题节点，调整其的位置
            if (node.NodeModel.NodeType == MMNodeType.Label && !string.IsNullOrWhiteSpace(node.NodeModel.LabelNodePosition))
            {
                // Label positions are stored as "x,y" integer offsets from the parent's Location.
                // int.Parse throws if either part is not an integer.
                var position = node.NodeModel.LabelNodePosition.Split(',');
                point = new Point(node.ParentNode.Location.X + int.Parse(position[0]), node.ParentNode.Location.Y + int.Parse(position[1]));
            }
            // 如果节点是浮动主题节点，调整其的位置
            else if (node.NodeModel.IsFloatingTheme)
            {
                var position = node.NodeModel.FloatingThemePosition.Split(',');
                // Floating positions are "x,y" offsets from the root's DefaultPosition, not from
                // the parent.
                point = new Point(map.RootNode.DefaultPosition.X + int.Parse(position[0]), map.RootNode.DefaultPosition.Y + int.Parse(position[1]));
            }

            node.DefaultPosition = point;
            node.LayoutPosiUtil.DefaultPosition = point;

            // Non-root nodes with children get the fold button on the side that faces their
            // children.
            if (!node.IsRootNode() && node.ChildNodes.Count > 0)
            {
                if (nodeXDirection == 1)
                {
                    node.FoldBtnPosition = FoldBtnPosition.Right;
                }
                else
                {
                    node.FoldBtnPosition = FoldBtnPosition.Left;
                }
            }

            // 内节点的x轴
            double originX = node.Location.X + (nodeXDirection == 1 ? node.Width + NodeXGap : -NodeXGap);
            double originY = 0;

            // Children of the root are offset from its vertical center. Children of a down-facing
            // node are offset from its bottom. Children of an up-facing node are offset from its
            // top.
            if (node.IsRootNode())
            {
                originY = node.Location.Y + node.Height / 2;
            }
            else if (nodeYDirection == 1)    // 方向朝下
            {
                originY = node.Location.Y + node.Height;
            }
            else
            {
                originY = node.Location.Y;
            }

            List<MindBaseNode> childs = FishBoneLayoutUtils.ChildShowNodes(node);
            if (childs.Count > 0)
            {
                //这里考虑到是这个节点是否收起来了，如果节点已经收起来了，那么节点的子节点应该就不会布局了，而不应该考虑子节点
                if ((!node.Folded && !node.NeedCut) || node.IsRootNode())
                {
                    int childXDirection = 0;    //子节点X轴方向
                    int childYDirection = 0;    //子节点Y轴方向
                    double childYOffset = 0;    //子节点Y轴偏移值

                    foreach (var child in childs)
                    {
                        childXDirection = FishBoneLayoutUtils.XDirection(child);
                        childYDirection = FishBoneLayoutUtils.YDirection(child);
                        childYOffset = FishBoneLayoutUtils.YOffset(child);

                        //布局位置坐标（相对于起始节点的X, Y轴的偏移坐标）
                        Point pointChild = new Point(0, 0);

                        if (child.IsRootChild())
                        {
                            // Root children are spaced along the spine by
                            // FishBoneLayoutUtils.XFishOffset. Their Y is still set below.
                            pointChild.X = originX + FishBoneLayoutUtils.XFishOffset(child);
                        }
                        else
                        {
                            if (childYDirection == 1)
                            {
                                // A down-facing child is pushed along the slant by its Y offset
                                // plus its own height. Example: offset 60 and height 40 give 100 /
                                // 2.475 ≈ 40.4.
                                pointChild.X = originX + childXDirection * (childYOffset + child.Height) / angleLine2Tan;
                            }
                            else
                            {
                                // An up-facing child uses the parent's height instead of its own
                                // in the slant run.
                                pointChild.X = originX + childXDirection * (childYOffset + node.Height) / angleLine2Tan;
                            }
                        }

                        //如果子节点朝左，需要将当前节点的 X 偏移值设置为-1 * 当前节点宽度
                        if (childXDirection == -1)
                        {
                            // For a left-facing child, pointChild becomes its left edge, so the
                            // computed X marks its right edge.
                            pointChild.X -= child.Width;
                        }
                        // Moves up or down from originY by the child's offset, signed by its Y
                        // direction.
                        pointChild.Y = originY + childYDirection * childYOffset;

                        LayoutNodeAndSubnodes(child, pointChild, animated);
                    }

                    // Brackets are placed only after all children have positions, because
                    // PositionBrackets bounds the children's rectangles.
                    if (BaseLayoutHelper.ShouldConsiderChild(node))
                    {
                        moveOffset(node, new Vector(0, 0));
                        PositionBrackets(node);
                    }

                    InitBracketsParentOffset(node, false);
                }
            }
        }
        #endregion
        #region DrawLine
        /// <summary>
        /// Builds the connector polyline for a node from the parent's and node's current geometry.
        /// The start and end points passed in are only copied into startPoint and endPoint. The
        /// point list comes from three anchors: the parent attachment point, the bone's foot on the
        /// parent's line, and the node's bottom corner.
        /// </summary>
        static public LineDrawData _DrawLineDataPoint(MindLine AttachLine, LineDrawParas paras, Point _startPoint, Point _endPoint, Brush lineColor = null)
        {
            MindBaseNode node = AttachLine.AttachedNode;
            MMLineType lineType = AttachLine.LineType;
            if (lineColor == null)
                lineColor = AttachLine.LineColor;

            Point startPoint = _startPoint, endPoint = _endPoint;

            LineDrawData lData = new LineDrawData();

            lData.startPoint = startPoint;
            lData.endPoint = endPoint;

            MindBaseNode parentNode = node.ParentNode;

            bool bIsLastChild = FishBoneLayoutUtils.IsLastChild(node);
            int nodeXDirection = FishBoneLayoutUtils.XDirection(node);        // 节点朝右(1)还是左(-1)
            int nodeYDirection = FishBoneLayoutUtils.YDirection(node);        // 节点朝上(-1)还是下(1)

            Point pStart, pPoint, pEnd;

            if (nodeXDirection == 1)
            {
                // Right-facing: the line leaves the parent's right edge at its vertical middle for
                // root children, otherwise at its bottom edge. It reaches the node's bottom-left
                // corner.
                pStart = new Point(parentNode.Location.X + parentNode.Width, parentNode.Location.Y + (node.IsRootChild() ? parentNode.Height / 2 : parentNode.Height));
                pPoint = new Point(node.Location.X, node.Location.Y + node.Height);

                if (nodeYDirection == -1 && !node.IsRootChild() && !bIsLastChild)
                {
                    // Undoes the slant shift that LayoutNodeAndSubnodes applied to non-last
                    // up-facing nodes, so the bone ends under the unshifted corner.
                    pPoint.X -= nodeXDirection * node.Height / angleLine2Tan;
                }

                if (node.IsRootChild() && nodeYDirection == 1)
                {
                    // A down-facing root child is joined at its top edge rather than its bottom.
                    pPoint.Y -= node.Height;
                }

                //不同方向上高度不同
                double temp_HeightOffset = Math.Abs(pStart.Y - pPoint.Y) / angleLine2Tan;

                pEnd = new Point(pPoint.X - temp_HeightOffset, pStart.Y);
            }
            else
            {
                // Mirror of the right-facing case. The line leaves the parent's left edge and
                // reaches the node's bottom-right corner, and the foot is shifted right instead.
                pStart = new Point(parentNode.Location.X, parentNode.Location.Y + (node.IsRootChild() ? parentNode.Height / 2 : parentNode.Height));
                pPoint = new Point(node.Location.X + node.Width, node.Location.Y + node.Height);

                if (nodeYDirection == -1 && !node.IsRootChild() && !bIsLastChild)
                {
                    pPoint.X -= nodeXDirection * node.Height / angleLine2Tan;
                }

                if (node.IsRootChild() && nodeYDirection == 1)
                {
                    pPoint.Y -= node.Height;
                }

                double temp_HeightOffset = Math.Abs(pStart.Y - pPoint.Y) / angleLine2Tan;
                pEnd = new Point(pPoint.X + temp_HeightOffset, pStart.Y);
            }

            lData.ptList = new List<Point>();

            if (!node.IsRootChild())
            {
                // Under a root child, the line starts halfway back across that parent's width.
                // Both horizontal points move up 2 units.
                if (node.Parent != null && node.ParentNode.IsRootChild())
                {
                    pStart.X -= nodeXDirection * node.ParentNode.Width / 2;
                    pStart.Y -= 2;
                    pEnd.Y -= 2;
                }
                lData.ptList.Add(pStart);
            }

            lData.ptList.Add(pEnd);
            if (node.IsRootChild())
            {
                // A root child ends at a point MathUtils.Add derives from pPoint, pEnd and half
                // the node height, instead of running along the node.
                Point p_End = MathUtils.Add(pPoint, pEnd, node.Height / 2);
                lData.ptList.Add(p_End);
            }
            else
            {
                lData.ptList.Add(pPoint);

                if (nodeYDirection == -1 && !node.IsRootChild())
                {
                    // The final segment underlines the node across its width. For a non-last
                    // up-facing node it also covers the slant shift, so the line reaches the
                    // node's far corner.
                    Point p_End = new Point(pPoint.X + nodeXDirection * node.Width + (bIsLastChild ? 0 : nodeXDirection * node.Height / angleLine2Tan), pPoint.Y);

                    lData.ptList.Add(p_End);
                }
                else
                {
                    Point p_End = new Point(pPoint.X + nodeXDirection * node.Width, pPoint.Y);
                    lData.ptList.Add(p_End);
                }
            }

            return lData;
        }

        /// <summary>
        /// Picks the endpoints for the render mode. DropLine uses the line's own points. Every
        /// other mode uses the drag line's points, and Selected also switches to the select color.
        /// </summary>
        static protected LineDrawData _DrawLineData(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            Brush useColor = null;
            Point _startPoint = AttachLine.StartPoint, _endPoint = AttachLine.EndPoint;
            if (renderData.Mode != RenderMode.DropLine)
            {
                _startPoint = AttachLine.DragLine.StartPoint;
                _endPoint = AttachLine.DragLine.EndPoint;
                if (renderData.Mode == RenderMode.Selected)
                {
                    useColor = AttachLine.SelectColor;
                }
            }
            var lineData = _DrawLineDataPoint(AttachLine, paras, _startPoint, _endPoint, useColor);
            return lineData;
        }

        // 三四级分支折线
        public static void _DrawLine(MindLine AttachLine, LineDrawParas paras, LineRenderData renderData)
        {
            var lineData = _DrawLineData(AttachLine, paras, renderData);
            if (lineData == null)
            {
                return;
            }

            AttachLine.Draw(paras, lineData, renderData);
        }



        #endregion
        /// <summary>
        /// Drop index for an up-facing node among its visible siblings. TotalIndex starts at the
        /// node's own index and changes only when the mouse passes another sibling's edge. Every
        /// return goes through NodeIndexReverse with the sibling list.
        /// </summary>
        private NodeIndex GetNodeInsertIndexUpPosition(MindBaseNode node, Point mousePosition, Point sourcePosition)
        {
            string className = GetType().Name;
            string funcName = null;
            if (DebugLog)
            {
                funcName = String.Format("{0}.GetNodeInsertIndexUpPosition({1},[{2},{3}],[{4},{5}])",
                    className, node.ToString(), mousePosition.X, mousePosition.Y, sourcePosition.X, sourcePosition.Y);
            }

            NodeIndex nodeIndex = new NodeIndex(-1, -1, -1);

            List<MindBaseNode> siblingNodes = FishBoneLayoutUtils.ChildShowNodes(node.ParentNode);

            // 获取当前节点在所有子节点中的索引
            nodeIndex.TotalIndex = siblingNodes.IndexOf(node);

            List<MindBaseNode> childAllNodes = new List<MindBaseNode>();
            childAllNodes.AddRange(siblingNodes);

            int indexNode = childAllNodes.IndexOf(node);
            // 向下拖动
            if (mousePosition.Y > sourcePosition.Y)
            {
                // 如果当前节点为第一位
                if (indexNode == 0)
                {
                    if (DebugLog)
                    {
                        Console.WriteLine(funcName + " -01");
                    }
                    return FishBoneLayoutUtils.NodeIndexReverse(nodeIndex, siblingNodes);
                }
                else
                {
                    for (int index = 0; index < indexNode; index++)
                    {
                        MindBaseNode tmp_node = childAllNodes[index];
                        if (mousePosition.Y > (tmp_node.Location.Y + tmp_node.Height))
                        {
                            int tempIndex = childAllNodes.IndexOf(tmp_node);
                            if (tempIndex == indexNode)
                                break;

                            if (DebugLog)
                            {
                                Console.WriteLine("{0} - 02({1})", funcName, tempIndex);
                            }
                            nodeIndex.TotalIndex = tempIndex;
                            break;
                        }
                    }
                }
            }

            // 向上拖动
            else
            {
                // 如果当前节点为最后一位
                if (indexNode == childAllNodes.Count - 1)
                {
                    if (DebugLog)
                    {
                        Console.WriteLine(funcName + " -11");
                    }
                    return FishBoneLayoutUtils.NodeIndexReverse(nodeIndex, siblingNodes);
                }
                else
                {
                    // Dragging up: siblings are scanned from the last one back to the node. The
                    // first whose top edge is below the mouse becomes the target. Reaching the
                    // node itself stops the scan without a change.
                    for (int index = childAllNodes.Count - 1; index >= indexNode; index--)
                    {
                        MindBaseNode tmp_node = childAllNodes[index];
                        if (mousePosition.Y < tmp_node.Location.Y)
                        {
                            int tempIndex = childAllNodes.IndexOf(tmp_node);
                            if (tempIndex == indexNode)
                                break;

                            if (DebugLog)
                            {
                                Console.WriteLine("{0} - 12({1})", funcName, tempIndex);
                            }
                            nodeIndex.TotalIndex = tempIndex;
                            break;
                        }
                    }
                }
            }
            return FishBoneLayoutUtils.NodeIndexReverse(nodeIndex, siblingNodes);
        }

        /// <summary>
        /// 获取当前节点的父节点里面当前节点的索引下标
        /// </summary>
        /// <param name="node"></param>
        /// <param name="mousePosition"></param>
        /// <param name="sourcePosition"></param>
        /// <returns></returns>
        private NodeIndex GetNodeInsertIndexDownPosition(MindBaseNode node, Point mousePosition, Point sourcePosition)
        {
            string className = GetType().Name;
            string funcName = null;
            if (DebugLog)
            {
                funcName = String.Format("{0}.GetNodeInsertIndexDownPosition({1},[{2},{3}],[{4},{5}])",
                    className, node.ToString(), mousePosition.X, mousePosition.Y, sourcePosition.X, sourcePosition.Y);
            }

            NodeIndex nodeIndex = new NodeIndex(-1, -1, -1);

            MindBaseNode parentNode = node.ParentNode;

            // 获取当前节点在父节点中的下标
            nodeIndex.TotalIndex = parentNode.ChildNodes.IndexOf(node);

            List<MindBaseNode> parentChildAllNodes = new List<MindBaseNode>();
            parentChildAllNodes.AddRange(node.ParentNode.ChildNodes);

            int indexNode = parentChildAllNodes.IndexOf(node);
            // 当前拖动方向(按照坐标).按照父节点的 Y 坐标值来判断的-向下
            if (mousePosition.Y > sourcePosition.Y)
            {
                // 如果当前item为父节点的最后一个节点
                if (indexNode == parentChildAllNodes.Count - 1)
                {
                    if (DebugLog)
                    {
                        Console.WriteLine(funcName + " -11");
                    }
                    return nodeIndex;
                }
                else
                {
                    // 上面的点从下往上遍历
                    for (int index = parentChildAllNodes.Count - 1; index >= indexNode; index--)
                    {
                        MindBaseNode tmp_node = parentChildAllNodes[index];
                        if (mousePosition.Y > tmp_node.Location.Y + tmp_node.Height)
                        {
                            int tempIndex = parentChildAllNodes.IndexOf(tmp_node);
                            if (tempIndex == indexNode)
                                break;

                            if (DebugLog)
                            {
                                Console.WriteLine("{0} - 02({1})", funcName, tempIndex);
                            }
                            nodeIndex.TotalIndex = tempIndex;
                            break;
                        }
                    }
                }
            }
            // 上面的点 -- 下面的当前选中的点
            else
            {
                if (indexNode == 0)
                {
                    if (DebugLog)
                    {
                        Console.WriteLine(funcName + " -01");
                    }
                    return nodeIndex;
                }
                else
                {
                    // 当前的节点移动到的位置在之前的位置之前，每个上面的点开始遍历
                    for (int index = 0; index < indexNode; index++)
                    {
                        MindBaseNode tmp_node = parentChildAllNodes[index];
                        if (mousePosition.Y < tmp_node.Location.Y)
                        {
                            int tempIndex = parentChildAllNodes.IndexOf(tmp_node);
                            if (tempIndex == indexNode)
                                break;

                            if (DebugLog)
                            {
                                Console.WriteLine("{0} - 12({1})", funcName, tempIndex);
                            }
                            nodeIndex.TotalIndex = tempIndex;
                            break;
                        }
                    }
                }
            }
            return nodeIndex;
        }

        /// <summary>
        /// 根据mosuePosition来判断节点在整个子节点的位置。
        /// 横向考量
        /// </summary>
        /// <param name="node"></param>
        /// <param name="mousePosition"></param>
        /// <returns></returns>
        private NodeIndex GetNodeInsertIndexRootChildPosition(MindBaseNode node, Point mousePosition, Point sourcePosition)
        {
            string className = GetType().Name;
            string funcName = null;
            if (DebugLog)
            {
                funcName = String.Format("{0}.GetNodeInsertIndexRootChildPosition({1},[{2},{3}],[{4},{5}])",
                    className, node.ToString(), mousePosition.X, mousePosition.Y, sourcePosition.X, sourcePosition.Y);
            }

            NodeIndex nodeIndex = nodeIndex = new NodeIndex(-1, -1, -1);

            MindBaseNode parentNode = node.ParentNode;
            nodeIndex.TotalIndex = parentNode.ChildNodes.IndexOf(node);

            List<MindBaseNode> parentChildAllNodes = new List<MindBaseNode>();
            parentChildAllNodes.AddRange(node.ParentNode.ChildNodes);

            int indexNode = parentChildAllNodes.IndexOf(node);
            // 当前节点朝右
            if (FishBoneLayoutUtils.XDirection(node) > 0) // 向右方向
            {
                //向左拖动
                if (mousePosition.X < sourcePosition.X)
                {
                    if (indexNode == 0)
                    {
                        if (DebugLog)
                        {
                            Console.WriteLine(funcName + " -01");
                        }
                        return nodeIndex;
                    }
                    else
                    {
                        for (int index = 0; index < indexNode; index++)
                        {
                            MindBaseNode tmp_node = parentChildAllNodes[index];
                            if (mousePosition.X < tmp_node.Location.X)
                            {
                                int tempIndex = parentChildAllNodes.IndexOf(tmp_node);
                                if (tempIndex == indexNode)
                                    break;

                                if (DebugLog)
                                {
                                    Console.WriteLine("{0} - 12({1})", funcName, tempIndex);
                                }
                                nodeIndex.TotalIndex = tempIndex;
                                break;
                            }
                        }
                    }
                }
                else
                {

                    if (indexNode == parentChildAllNodes.Count - 1)
                    {
                        if (DebugLog)
                        {
                            Console.WriteLine(funcName + " -11");
                        }
                        return nodeIndex;
                    }
                    else
                    {
                        // Right-facing, dragging right: scans from the end. The first sibling
                        // whose right edge is left of the mouse becomes the target.
                        for (int index = parentChildAllNodes.Count - 1; index >= indexNode; index--)
                        {
                            MindBaseNode tmp_node = parentChildAllNodes[index];
                            if (mousePosition.X > tmp_node.Location.X + tmp_node.Width)
                            {
                                int tempIndex = parentChildAllNodes.IndexOf(tmp_node);
                                if (tempIndex == indexNode)
                                    break;

                                if (DebugLog)
                                {
                                    Console.WriteLine("{0} - 02({1})", funcName, tempIndex);
                                }
                                nodeIndex.TotalIndex = tempIndex;
                                break;
                            }
                        }
                    }
                }
            }
            else // 当前节点朝左
            {
                /**********  左鱼骨  **********/
                if (mousePosition.X < sourcePosition.X)
                {
                    if (indexNode == parentChildAllNodes.Count - 1)
                    {
                        if (DebugLog)
                        {
                            Console.WriteLine(funcName + " -11");
                        }
                        return nodeIndex;
                    }
                    else
                    {
                        for (int index = parentChildAllNodes.Count - 1; index >= indexNode; index--)
                        {
                            MindBaseNode tmp_node = parentChildAllNodes[index];
                            if (mousePosition.X < tmp_node.Location.X)
                            {
                                int tempIndex = parentChildAllNodes.IndexOf(tmp_node);
                                if (tempIndex == indexNode)
                                    break;

                                if (DebugLog)
                                {
                                    Console.WriteLine("{0} - 12({1})", funcName, tempIndex);
                                }
                                nodeIndex.TotalIndex = tempIndex;
                                break;
                            }
                        }
                    }
                }
                else
                {

                    // 如果在兄弟节点中被拖放到第一位
                    if (indexNode == 0)
                    {
                        if (DebugLog)
                        {
                            Console.WriteLine(funcName + " -01");
                        }
                        return nodeIndex;
                    }
                    else
                    {
                        // 遍历<指定位置点>到<指定节点>这之间的点（没有闭环）
                        for (int index = 0; index < indexNode; index++)
                        {
                            MindBaseNode tmp_node = parentChildAllNodes[index];
                            if (mousePosition.X > tmp_node.Location.X + tmp_node.Width)
                            {
                                int tempIndex = parentChildAllNodes.IndexOf(tmp_node);
                                if (tempIndex == indexNode)
                                    break;

                                if (DebugLog)
                                {
                                    Console.WriteLine("{0} - 02({1})", funcName, tempIndex);
                                }
                                nodeIndex.TotalIndex = tempIndex;
                                break;
                            }
                        }
                    }
                }
            }
            return nodeIndex;
        }

        /// <summary>
        ///  由于分支主题中的非根节点的兄弟节点的下标是根据node的Position(Part)(1，2，-1，-2)来的。
        ///  所以这边直接根据移动方向来判定如何进行操作。
        ///  移动方向和父级Position相同的按照上下逻辑，相反的按照左右逻辑。
        /// </summary>
        /// <param name="node"></param>
        /// <param name="mousePosition"></param>
        /// <param name="sourcePosition">被拖拽节点的item相对于MindMapTabItem的偏移位置</param>
        /// <returns></returns>
        public override NodeIndex GetNodeInsertIndexWithMousePosition(MindBaseNode node, Point mousePosition, Point sourcePosition)
        {
            if (node == null)
                return null;

            NodeIndex nodeIndex = new NodeIndex(-1, -1, -1);

            // 根节点直接返回
            if (node.IsRootNode())
                return nodeIndex;

            // 根节点的子节点，区分左右两块
            if (node.IsRootChild())
                return GetNodeInsertIndexRootChildPosition(node, mousePosition, sourcePosition);
            // 区分上下两块
            else if (FishBoneLayoutUtils.YDirection(node) == -1)//节点朝上
                return GetNodeInsertIndexUpPosition(node, mousePosition, sourcePosition);
            else
                return GetNodeInsertIndexDownPosition(node, mousePosition, sourcePosition);
        }
        /// <summary>
        /// 返回指定方向上的节点，目前来说只有想java这种横向排版的线才有值，否则直接返回null
        /// </summary>
        /// <param name="targetNode"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public override MindBaseNode GetNextNodeInDirection(MindBaseNode targetNode, Direction direction)
        {
            return null;
        }

        /// <summary>
        /// Paints the tail and spine for the root. The spine length comes from the TotalNeedsSize
        /// width that sizing stored. Nothing is drawn when the tail geometry cannot be read.
        /// </summary>
        public override void DrawOnMap(DrawingContext dc, MindBaseNode rootNode)
        {
            double scale = GetTailScale(rootNode);
            // Spine thickness follows the tail scale but never exceeds BoneMaxSize. Example: scale
            // 0.5 gives 3. Scale 2 gives 12, clamped to 6.
            double borderSize = BoneMaxSize * scale;
            borderSize = Math.Min(borderSize, BoneMaxSize);

            double BoneSizeW = rootNode.LayoutPosiUtil.TotalNeedsSize.Width;

            string strTail = GetTail(rootNode);
            Geometry geoTail = DrawUtils.ReadGeometry(null, strTail);
            if (geoTail == null)
            {
                return;
            }

            bool isFlip = false;
            Size szTail = GetTailSize(rootNode);

            Point pFishHeadRight, pFishTailRight, pFishTailLeft;
            // XDirection 1: the spine runs right from the root's left edge. The tail box starts at
            // the far end minus the tail width, is centered on the root's Y, and is flipped. The
            // spine ends 12*scale inside the tail.
            if (FishBoneLayoutUtils.XDirection(rootNode) == 1)
            {
                isFlip = true;

                pFishHeadRight = new Point(rootNode.Location.X, rootNode.Center.Y);
                pFishTailRight = new Point(pFishHeadRight.X + BoneSizeW - szTail.Width + 12 * scale, pFishHeadRight.Y);
                pFishTailLeft = new Point(pFishHeadRight.X + BoneSizeW - szTail.Width, pFishTailRight.Y - szTail.Height / 2);
            }
            else
            {
                // Mirror: the spine runs left from the root's right edge and the tail sits at the
                // left end, unflipped.
                pFishHeadRight = new Point(rootNode.Location.X + rootNode.Width, rootNode.Center.Y);
                pFishTailRight = new Point(pFishHeadRight.X - BoneSizeW + szTail.Width - 12 * scale, pFishHeadRight.Y);
                pFishTailLeft = new Point(pFishHeadRight.X - BoneSizeW, pFishTailRight.Y - szTail.Height / 2);
            }

            DrawUtils.DrawGeometryInBounds(dc, strTail, pFishTailLeft, new Rect(0, 0, szTail.Width, szTail.Height), GetColor(rootNode), null, isFlip);
            // The outline is a separate geometry, keyed by the tail key plus BorderExt. It is
            // drawn in the same bounds with only a pen.
            DrawUtils.DrawGeometryInBounds(dc, strTail + BorderExt, pFishTailLeft, new Rect(0, 0, szTail.Width, szTail.Height), null, GetBorderPen(rootNode, BoneLineWidth), isFlip);

            Point rootCenter = new Point(rootNode.Center.X, rootNode.Center.Y);
            // The spine starts 0.38 of the root's width from its center, toward the tail, so it
            // begins inside the root box.
            rootCenter.X += FishBoneLayoutUtils.XDirection(rootNode) * 0.38 * rootNode.Width;
            Rect bonePoint = new Rect(Math.Min(pFishTailRight.X, rootCenter.X), rootCenter.Y - borderSize / 2, Math.Abs(pFishTailRight.X - rootCenter.X), borderSize);
            DrawUtils.DrawRect(dc, bonePoint, GetColor(rootNode), GetBorderPen(rootNode, BoneLineWidth * scale));
        }

        /// <summary>
        /// Suffix added to a geometry key to get the matching outline geometry.
        /// </summary>
        public static string BorderExt = "_border";

        /// <summary>
        /// Places each bracket's node beside the bounding rectangle of the children in the
        /// bracket's range. Nodes currently being dragged are left out, so the bracket follows only
        /// the children that stay. Then the bracket node's own subtree is laid out.
        /// </summary>
        protected override void PositionBrackets(MindBaseNode node)
        {

            if (node.Brackets == null)
            {
                return;
            }

            foreach (MindBracket bracket in node.Brackets)
            {
                if (bracket != null)
                {
                    List<MindBaseNode> childs = node.GetChildNodeByRange(bracket.Range, RangeBracketNode);
                    List<MindBaseNode> draggingNodes = node.Map.DraggingNodes;
                    if (childs != null && draggingNodes != null && draggingNodes.Any())
                    {
                        childs.RemoveAll(p => draggingNodes.Contains(p));
                    }

                    Rect rect = GetRectForNodes(childs);
                    bracket.BasicRect = rect;

                    //更新括号节点的位置
                    MindBaseNode bracketNode = bracket.BracketNode;
                    if (bracketNode != null)
                    {
                        Point p = new Point();
                        if (FishBoneLayoutUtils.XDirection(bracketNode) == 1)
                        {
                            bracket.Direction = Direction.RIGHT;
                            // Right of the bracket, or left of it when the bracket node faces
                            // left: one NodeXGap past the bracket's width. The node is vertically
                            // centered on the rectangle, with Y truncated to an integer.
                            p = new Point(rect.Right + bracket.BracketWidth + NodeXGap, (int)(rect.Top + (rect.Height / 2) - (bracketNode.Height / 2)));
                        }
                        else
                        {
                            bracket.Direction = Direction.LEFT;
                            p = new Point(rect.Left - NodeXGap - bracketNode.Width - bracket.BracketWidth, (int)(rect.Top + (rect.Height / 2) - (bracketNode.Height / 2)));
                        }

                        if (FishBoneLayoutUtils.YDirection(bracketNode) == -1)
                        {
                            // LayoutNodeAndSubnodes subtracts an up-facing node's height from its
                            // origin, so the height is added here first to keep the node centered.
                            p.Y += bracketNode.Height;
                        }

                        LayoutNodeAndSubnodes(bracketNode, p, false);
                    }
                }
            }
        }
        /// <summary>
        /// Leaf vertical gap, copied into FishBoneLayoutUtils by the constructor.
        /// </summary>
        static protected double NodeYGapLeaf = 1;
    }

}
