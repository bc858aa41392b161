/*
 * Computes fishbone-map layout metrics for mind-map nodes: which side of the spine each branch
 * grows on, its x and y offsets, and the width and height the root needs. Root children alternate
 * sides by their position among siblings once detail and floating nodes are filtered out. Deeper
 * nodes and bracket nodes take the side of their root-child ancestor. ChildShowNodes reverses
 * children of upward branches when FishUpBoneReverse is set, and the other methods walk children
 * in that order. XFishOffset saves each result in the shared static offset and builds the next
 * root child's offset from it, so root children must be measured first to last, as rootWidth does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Node;

namespace ELLEDEX.MapLibrary.Layout 
{
    /// <summary>
    /// All members are static, so these settings and the running offset are shared by every map
    /// laid out in the process.
    /// </summary>
    class FishBoneLayoutUtils
    {

        /// <summary>
        /// Sign of horizontal growth; XDirection returns it for every node, and XFishOffset
        /// multiplies widths and gaps by it.
        /// </summary>
        public static int FishDirection = 1;
        public static double FishNodeXGap = 0;
        public static double FishNodeYGap = 0;
        /// <summary>
        /// Gap NodeYGap returns for any node that is not a root child.
        /// </summary>
        public static double FishNodeYGapLeaf = 12;
        /// <summary>
        /// Holds the result of the last XFishOffset call; the next root child's offset is built on
        /// it, and it is never reset here.
        /// </summary>
        private static double offset = 0;
        /// <summary>
        /// When true, upward branches list their children in reverse and NodeIndexReverse flips
        /// indices to match.
        /// </summary>
        public static bool FishUpBoneReverse = true;

        /// <summary>
        /// 鱼骨结构中，同一方向的上游结点（因为图形摆放需要）
        /// </summary>
        /// <param name="node"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected static MindBaseNode sameDirectionBeforeIndex(MindBaseNode node, int index)
        {
            // Copies the children so the filter below does not change the node's own list; the
            // child is picked by its raw index before filtering.
            List<MindBaseNode> _nodeList = node.ChildNodes.ToArray().ToList();
            MindBaseNode _node = _nodeList[index];
            _nodeList.RemoveAll(x => (x.NodeModel.NodeType == Constant.Enums.MMNodeType.MMDetailNode || x.NodeModel.IsFloatingTheme));
            if (_nodeList.Contains(_node))
            {
                // Two steps back in the filtered list is the previous child on the same side,
                // because YDirection assigns sides by the parity of this same filtered index.
                int wantedIdx = _nodeList.IndexOf(_node) - 2;
                if (wantedIdx < 0)
                    return null;
                ChildShowNodes(node);
                return _nodeList[wantedIdx];
            }
            return null;
        }

        protected static  MindBaseNode notSameDirectionBeforeIndex(MindBaseNode node, int index)
        {
            List<MindBaseNode> _nodeList = node.ChildNodes.ToArray().ToList();
            MindBaseNode _node = _nodeList[index];
            _nodeList.RemoveAll(x => (x.NodeModel.NodeType == Constant.Enums.MMNodeType.MMDetailNode || x.NodeModel.IsFloatingTheme));
            if (_nodeList.Contains(_node))
            {
                // One step back is the previous child on the opposite side of the spine.
                int wantedIdx = _nodeList.IndexOf(_node) - 1;
                if (wantedIdx < 0)
                    return null;
                ChildShowNodes(node);
                return _nodeList[wantedIdx];
            }
            return null;
        }

        /// <summary>
        /// 获取根节点（由于存在对称，故计算根节点->左侧子结点最大距离和根节点->右侧子节点的最大距离，取二者最大值）
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static double rootWidth(MindBaseNode node)
        {
            List<MindBaseNode> allChild = ChildShowNodes(node);

            MindBaseNode lastChild = null;
            double max = 0;
            double currWidth = 0;

            for (int i = 0; i < allChild.Count; i++)
            {
                if (allChild[i].NodeModel.IsFloatingTheme || allChild[i].NodeModel.NodeType == Constant.Enums.MMNodeType.MMDetailNode)
                    continue;
                lastChild = allChild[i];
                // The reach of a branch is its distance along the spine plus its own subtree
                // width; e.g. offset 200 and width 60 give 260.
                currWidth = Math.Abs(XFishOffset(lastChild)) + lastChild.LayoutPosiUtil.TotalNeedsSize.Width;
                if (currWidth > max)
                    max = currWidth;
            }
            // With the widest reach 260, root width 120 and FishNodeXGap 0, the result is 380.
            return max + node.Width + FishNodeXGap;
        }

        public static RootHeight rootHeight(MindBaseNode node)
        {
            RootHeight rootHeight = new RootHeight();
            List<MindBaseNode> allChild = ChildShowNodes(node);
            rootHeight.upHeight = 0;
            rootHeight.downHeight = 0;
            foreach (var item in allChild)
            {
                // Direction 1 means the branch hangs below the spine; anything else, including 0,
                // counts toward the upper height.
                if (YDirection(item) == 1)
                { 
                    if (item.LayoutPosiUtil.TotalNeedsSize.Height > rootHeight.downHeight)
                        rootHeight.downHeight = (int)item.LayoutPosiUtil.TotalNeedsSize.Height;
                }
                else
                {
                    if (item.LayoutPosiUtil.TotalNeedsSize.Height > rootHeight.upHeight)
                        rootHeight.upHeight = (int)item.LayoutPosiUtil.TotalNeedsSize.Height;
                }

            }

            // Each half is at least half the root's height, so the root box always fits around the
            // spine; values are truncated to int.
            rootHeight.upHeight = (int)Math.Max(rootHeight.upHeight, (node.Height) / 2);
            rootHeight.downHeight = (int)Math.Max(rootHeight.downHeight, (node.Height) / 2);
            // E.g. root height 40, tallest upper branch 100, no lower branch, gap g: up 100, down
            // 20, total 100+g+20+g, but never less than 40.
            rootHeight.allHeight = (rootHeight.upHeight > 0 ? rootHeight.upHeight : 0) + (rootHeight.upHeight > 0 ? (int)NodeYGap(node) : 0);
            rootHeight.allHeight += (rootHeight.downHeight > 0 ? rootHeight.downHeight : 0) + (rootHeight.downHeight > 0 ? (int)NodeYGap(node) : 0);
            rootHeight.allHeight = Math.Max(rootHeight.allHeight, (int)node.Height);
            return rootHeight;
        }

        /*历史遗留问题，这个数字要用，但是不应该用*/
        public static double NodeYGap(MindBaseNode node)
        {
            // Root children use FishNodeYGap (0 by default); all deeper nodes use FishNodeYGapLeaf
            // (12 by default).
            if (node.IsRootChild())
                return FishNodeYGap;
          else
            return FishNodeYGapLeaf;
        }


        public static int XDirection(MindBaseNode node)
        {
            return FishDirection;
        }

        //YDirection=0代表根节点,一级节点不确定向哪一个Y方向延伸。-1代表走在Y轴负方向，1代表走在Y轴正方向
        public static int YDirection(MindBaseNode node)
        {
            if (node.IsRootNode())
                return 0;

            if (node.IsBracketNode())
            { 
                //其连线在父节点上标记为BracketNode, 这个在MindBracket.GetAttachNode中已经考虑过FishUpBoneReverse
                var bracket = node.getBracketNode();
                if (bracket == null)
                    return 0;
                var temp = (MindBracketNode)bracket;
                // The bracket's side is taken from the node it attaches to; if that is the root,
                // Range.Location picks the root child instead.
                node = temp.GetAttachNode();
                
                if (node.IsRootNode())//如果是根节点就不能获取其在O中的偏移,对于鱼骨图，这个bracket挂在根节点上，直接取Range.Location其实就可以，不用再根据Direction来区分每次+1或-1了
                {
                    int index = temp.AttachBracket.Range.Location;
                    if (node.ChildNodes == null || index < 0 || index >= node.ChildNodes.Count)
                        return 0;
                    node = node.ChildNodes[index];
                }
            }

            // Climbs to the root-child ancestor, so every node in a branch gets that branch's
            // side.
            if (!node.IsRootChild())
            {
                node = node.ParentNode;
                while (!node.IsRootChild())
                    node = node.ParentNode;
            }

            List<MindBaseNode> allChild = node.ParentNode.ChildNodes.ToArray().ToList();
            allChild.RemoveAll(x => (x.NodeModel.NodeType == Constant.Enums.MMNodeType.MMDetailNode || x.NodeModel.IsFloatingTheme));

            if (allChild.Contains(node))
            {
                // Filtered index 0, 2, 4… grow upward (-1); 1, 3, 5… grow downward (1).
                if (allChild.IndexOf(node) % 2 == 0)
                    return -1;
                else
                    return 1;
            }
            else
            {
                // Detail and floating nodes have no place in the alternation, so their side
                // follows where they sit relative to the root.
                if (node.Location.Y > node.Map.RootNode.Location.Y)
                    return 1;
                else
                    return -1;
            }
        }

        //y方向的偏移
        public static double YOffset(MindBaseNode node)
        {
            if (node.IsRootNode())
                return 0;
            if (node.IsRootChild())
                return FishNodeYGap;

            // Siblings are stacked in display order, so for an upward branch the reversed order
            // from ChildShowNodes is used.
            List<MindBaseNode> allChild = ChildShowNodes(node.ParentNode);

            MindBaseNode lastChild = null;
            double sumSpacing = 0;

            for (int i = 0; i < allChild.Count; i++)
            {
                lastChild = allChild[i];
                var childSize = lastChild.LayoutPosiUtil.TotalNeedsSize;
                sumSpacing += (int)NodeYGap(lastChild);
                // Returns the height above the node plus its own leading gap; e.g. gaps 12 and
                // sibling heights 30 and 50 give the third child 12+30+12+50+12 = 116. A node not
                // found gets 0.
                if (node == lastChild)
                    return sumSpacing;
                sumSpacing += childSize.Height;
            }
            return 0;
        }

        public static bool IsLastChild(MindBaseNode node)
        {
            return false;
        }

  

        //x方向的偏移
        public static double XFishOffset(MindBaseNode node)
        {
            if (node.IsRootNode())
                return 0;
            if (node.NodeModel.IsFloatingTheme || node.NodeModel.NodeType == Constant.Enums.MMNodeType.MMDetailNode)
                return 0;
            // Non-root-child nodes get a fixed indent of FishNodeYGap rather than a position along
            // the spine.
            if (!node.IsRootChild())
                return FishNodeYGap;

            MindBaseNode parent = node.ParentNode;
            List<MindBaseNode> allChild = ChildShowNodes(parent);
            MindBaseNode sameBeforeNode = null;
            MindBaseNode notSameBeforeNode = null;

            int dir = XDirection(node);
         
            double XoffsetSame = 0;
            double XoffsetNotSame = 0;
            foreach (var item in allChild)
            {
                // Each candidate defaults to one gap from the root when no earlier sibling exists
                // on that side.
                XoffsetSame = dir * NodeYGap(item);
                int idx = allChild.IndexOf(item);
                sameBeforeNode = sameDirectionBeforeIndex(parent, idx);

                if (sameBeforeNode != null)
                {
                    // The candidate starts from the offset saved by the previous call, so root
                    // children must be measured in order.
                    XoffsetSame = offset;
                    XoffsetSame += dir * sameBeforeNode.LayoutPosiUtil.TotalNeedsSize.Width;
                    XoffsetSame += dir * FishNodeXGap;
                }

                XoffsetNotSame = dir * NodeYGap(item);
                notSameBeforeNode = notSameDirectionBeforeIndex(parent, idx);

                if (notSameBeforeNode != null)
                {
                    XoffsetNotSame = offset;
                    XoffsetNotSame += dir * notSameBeforeNode.LayoutPosiUtil.TotalNeedsSize.Width;
                    XoffsetNotSame += dir * FishNodeXGap;
                }

                // E.g. dir 1, gaps 0, widths A=100, B=80: A gets 0; B gets 100 after A; C gets
                // max(100+100, 100+80) = 200, clearing both the same-side and the opposite-side
                // neighbour.
                if (item == node)
                {
                    if (dir == 1){
                        offset = Math.Max(XoffsetSame, XoffsetNotSame);
                        return Math.Max(XoffsetSame, XoffsetNotSame) ;
                    }else{
                        offset = Math.Min(XoffsetSame, XoffsetNotSame);
                        return Math.Min(XoffsetSame, XoffsetNotSame);
                    }
                     
                }
            }
            return 0;
        }

        //根据传入的node和其父结点中的直接偏移量找到其所属的bracket
        public static MindBracket getBracketInParent(MindBaseNode node)
        {
            if (!node.IsRootChild())
                return null;
            MindBaseNode parent = node.ParentNode;
            if (parent == null)
                return null;
            int childIndex = parent.ChildNodes.IndexOf(node);

            if (parent.Brackets != null && parent.Brackets.Any() && !parent.Folded)
            {
                foreach (MindBracket item in parent.Brackets)
                {
                    // Only a bracket covering exactly this one child matches; brackets of a folded
                    // parent are ignored. The index is taken from the parent's unreordered
                    // ChildNodes.
                    if (childIndex == item.Range.Location && item.Range.Length == 1)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        //返回儿子结点,鱼骨图里往上生长需要边的任意两个儿子交换位置，否则下面的结点会把上面的结点挡住以至于不能创建新结点了
        public static List<MindBaseNode> ChildShowNodes(MindBaseNode node)
        {
            if (YDirection(node) == -1 && FishUpBoneReverse)//子节点生长方向-1是向上
            {
                // Returns a reversed copy, while the other path returns the node's live ChildNodes
                // list.
                List<MindBaseNode> childrenReverse = new List<MindBaseNode>(node.ChildNodes);
                childrenReverse.Reverse();
                return childrenReverse;
            }
            return node.ChildNodes;
        }

        //鱼骨图往上生长需要把儿子结点逆序，那么该儿子的TotalIndex也需变小
        public static NodeIndex NodeIndexReverse(NodeIndex _nodeIndex, List<MindBaseNode> _ChildNodes)
        {
            //Reverse 所有子节点反顺序后，.TotalIndex也要反向
            if (FishUpBoneReverse)
                _nodeIndex.TotalIndex = _ChildNodes.Count - _nodeIndex.TotalIndex - 1;

            // E.g. with 5 children, index 0 becomes 4 and index 4 becomes 0; nothing changes when
            // FishUpBoneReverse is false.
            return _nodeIndex;
        }
    }
}
