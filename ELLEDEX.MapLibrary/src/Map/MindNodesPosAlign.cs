/*
 * Computes how far each selected mind-map node must move to line up with a reference node or to be
 * evenly spaced, without moving anything itself. Align picks a reference node, using the first
 * list entry when none is given, and hands off to one of six helpers. Each helper targets an edge
 * or the centre of the reference's ContentRect and keeps the node's other coordinate unchanged.
 * Space sorts the list by position and spreads the nodes so the gaps between neighbouring rects
 * are equal. Every result pairs a node with the offset (target minus current location) that a
 * caller adds to that node's position.
 */
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ELLEDEX.MapLibrary.Map
{
    public class MindNodesPosAlign
    {
        /// <summary>
        /// Fallback horizontal gap that spaceH_Same uses when the selected nodes touch or overlap
        /// horizontally.
        /// </summary>
        public static double NodeXGap = 9.0d;
        /// <summary>
        /// Fallback vertical gap that spaceV_Same uses when the selected nodes touch or overlap
        /// vertically.
        /// </summary>
        public static double NodeYGap = 30.0d;

        /// <summary>
        /// Returns the vector from p1 to p2; every helper passes the current location first and the
        /// target second, so the result is the move to apply.
        /// </summary>
        protected static Point PointOff(Point p1, Point p2)
        {
            return new Point(p2.X - p1.X, p2.Y - p1.Y);
        }

        protected static void dumpNodesLocation(List<MindBaseNode> listNodes,string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {

            }
            foreach (var node in listNodes)
            {
                
            }
        }
        /// <summary>
        /// Returns a list of (node, offset) pairs for every node except the reference, or null for
        /// an alignment type not handled by the switch.
        /// </summary>
        public static List<KeyValuePair<MindBaseNode, Point>> Align(MindMap mapNode,List<MindBaseNode> listNodes, MindBaseNode referNode, NodesPosAlign alignType)
        {
            if (referNode == null)
            {
                // With no reference given, the first selected node is the anchor, so listNodes
                // must then hold at least one node.
                referNode = listNodes[0];
            }
            switch (alignType)
            {
                case NodesPosAlign.V_Left:
                    return alignV_Left(mapNode,listNodes, referNode);
                case NodesPosAlign.V_Middle:
                    return alignV_Middle(mapNode, listNodes, referNode);
                case NodesPosAlign.V_Right:
                    return alignV_Right(mapNode, listNodes, referNode);
                case NodesPosAlign.H_Top:
                    return alignH_Top(mapNode, listNodes, referNode);
                case NodesPosAlign.H_Middle:
                    return alignH_Middle(mapNode, listNodes, referNode);
                case NodesPosAlign.H_Bottom:
                    return alignH_Bottom(mapNode, listNodes, referNode);
            }
            return null;
        }

        /// <summary>
        /// Left-aligns the nodes: the target keeps each node's Y and takes the reference's left X,
        /// so every offset has a zero Y component.
        /// </summary>
        private static List<KeyValuePair<MindBaseNode, Point>> alignV_Left(MindMap mapNode,List<MindBaseNode> listNodes, MindBaseNode referNode)
        {
            Point referLocation = referNode.ContentRect.Location;
             // A copy seeded with the reference location, whose X stays fixed while Y is
             // overwritten per node.
             Point offHReferLocation = new Point(referLocation.X, referLocation.Y);
            Point offRLocation = new Point(0, 0);
            List<KeyValuePair<MindBaseNode, Point>> ret = new List<KeyValuePair<MindBaseNode, Point>>();
            foreach (var w in listNodes)
            {
                // The reference is matched by reference equality and left out of the result,
                // because its offset would be zero.
                if (w != referNode)
                {
                    offHReferLocation.Y = w.ContentRect.Location.Y;
                    offRLocation = PointOff(w.ContentRect.Location, offHReferLocation);
                    ret.Add(new KeyValuePair<MindBaseNode, Point>(w, offRLocation));
                }
            }
            return ret;
        }

        private static List<KeyValuePair<MindBaseNode, Point>> alignV_Middle(MindMap mapNode,List<MindBaseNode> listNodes, MindBaseNode referNode)
        {
            // pos of referNode
            Point referLocation = referNode.ContentRect.Location;
            // Example: reference at X=100 with width 80 gives a centre of 140.
            var referCenterX = referLocation.X + referNode.ContentRect.Width / 2;

            Point offHCenterReferLocation = new Point(0, 0);
            Point offRLocation = new Point(0, 0);
            List<KeyValuePair<MindBaseNode, Point>> ret = new List<KeyValuePair<MindBaseNode, Point>>();
            foreach (var w in listNodes)
            {
                if (w != referNode)
                {
                    // Continuing the example, a node of width 40 gets target X=120, so a node at
                    // X=50 receives offset (70, 0).
                    offHCenterReferLocation.X = referCenterX - w.ContentRect.Width / 2;
                    offHCenterReferLocation.Y = w.ContentRect.Location.Y; // equal y
                    offRLocation = PointOff(w.ContentRect.Location, offHCenterReferLocation);
                    ret.Add(new KeyValuePair<MindBaseNode, Point>(w, offRLocation));
                }
            }
            return ret;
        }

        private static List<KeyValuePair<MindBaseNode, Point>> alignV_Right(MindMap mapNode,List<MindBaseNode> listNodes, MindBaseNode referNode)
        {
            // pos of referNode
            Point referLocation = referNode.ContentRect.Location;
            // The right edge of the reference; each node's target X is this minus its own width,
            // so the right edges coincide.
            var referRightX = referLocation.X + referNode.ContentRect.Width;

            Point offHRightReferLocation = new Point(0, 0);
            Point offRLocation = new Point(0, 0);
            List<KeyValuePair<MindBaseNode, Point>> ret = new List<KeyValuePair<MindBaseNode, Point>>();
            foreach (var w in listNodes)
            {
                if (w != referNode)
                {
                    offHRightReferLocation.X = referRightX - w.ContentRect.Width;
                    offHRightReferLocation.Y = w.ContentRect.Location.Y; // equal y
                    offRLocation = PointOff(w.ContentRect.Location, offHRightReferLocation);
                    ret.Add(new KeyValuePair<MindBaseNode, Point>(w, offRLocation));
                }
            }
            return ret;
        }

        /// <summary>
        /// Top-aligns the nodes: the target keeps each node's X and takes the reference's top Y.
        /// </summary>
        private static List<KeyValuePair<MindBaseNode, Point>> alignH_Top(MindMap mapNode,List<MindBaseNode> listNodes, MindBaseNode referNode)
        {
            Point referLocation = referNode.ContentRect.Location;
            Point offHReferLocation = new Point(referLocation.X, referLocation.Y);
            Point offRLocation = new Point(0, 0);
            List<KeyValuePair<MindBaseNode, Point>> ret = new List<KeyValuePair<MindBaseNode, Point>>();
            foreach (var w in listNodes)
            {
                if (w != referNode)
                {
                    // Only X is replaced per node, so Y keeps the reference's top and the offset's
                    // X component is zero.
                    offHReferLocation.X = w.ContentRect.Location.X;
                    offRLocation = PointOff(w.ContentRect.Location, offHReferLocation);
                    ret.Add(new KeyValuePair<MindBaseNode, Point>(w, offRLocation));
                }
            }
            return ret;
        }

        private static List<KeyValuePair<MindBaseNode, Point>> alignH_Middle(MindMap mapNode,List<MindBaseNode> listNodes, MindBaseNode referNode)
        {
            // pos of referNode
            Point referLocation = referNode.ContentRect.Location;
            // The vertical centre of the reference, for example Y=200 with height 60 gives 230.
            var referCenterY = referLocation.Y + referNode.ContentRect.Height / 2;

            // 水平居中，只改Y
            Point offVCenterReferLocation = new Point(0, 0);
            Point offRLocation = new Point(0, 0);
            List<KeyValuePair<MindBaseNode, Point>> ret = new List<KeyValuePair<MindBaseNode, Point>>();
            foreach (var w in listNodes)
            {
                if (w != referNode)
                {
                    offVCenterReferLocation.X = w.ContentRect.Location.X; // equal x
                    // A node of height 20 gets target Y=220, which puts its centre at 230 like the
                    // reference's.
                    offVCenterReferLocation.Y = referCenterY - w.ContentRect.Height / 2;
                    offRLocation = PointOff(w.ContentRect.Location, offVCenterReferLocation);
                    ret.Add(new KeyValuePair<MindBaseNode, Point>(w, offRLocation));
                }
            }
            return ret;
        }

        private static List<KeyValuePair<MindBaseNode, Point>> alignH_Bottom(MindMap mapNode,List<MindBaseNode> listNodes, MindBaseNode referNode)
        {
            // pos of referNode
            Point referLocation = referNode.ContentRect.Location;
            // The bottom edge of the reference; subtracting each node's height below puts all
            // bottoms on this line.
            var referBottomY = referLocation.Y + referNode.ContentRect.Height;

            Point offHReferLocation = new Point(0, 0);
            Point offRLocation = new Point(0, 0);
            List<KeyValuePair<MindBaseNode, Point>> ret = new List<KeyValuePair<MindBaseNode, Point>>();
            foreach (var w in listNodes)
            {
                if (w != referNode)
                {
                    offHReferLocation.X = w.ContentRect.Location.X; // equal x
                    offHReferLocation.Y = referBottomY - w.ContentRect.Height;
                    offRLocation = PointOff(w.ContentRect.Location, offHReferLocation);
                    ret.Add(new KeyValuePair<MindBaseNode, Point>(w, offRLocation));
                }
            }
            return ret;
        }

        /// <summary>
        /// Dispatches to the equal-spacing helpers and returns null for any other spacing type.
        /// </summary>
        public static List<KeyValuePair<MindBaseNode, Point>> Space(MindMap mapNode,List<MindBaseNode> listNodes, NodesSpace spaceType)
        {
            switch (spaceType)
            {
                case NodesSpace.H_Same:
                    return spaceH_Same(mapNode, listNodes);
                case NodesSpace.V_Same:
                    return spaceV_Same(mapNode, listNodes);
            }
            return null;
        }

        /// <summary>
        /// Sorts the caller's list in place by left X and returns that same list, so the caller's
        /// order is changed too.
        /// </summary>
        private static List<MindBaseNode> orderX(List<MindBaseNode> listNodes)
        {
            listNodes.Sort((x, y) =>
            {
                if (x.ContentRect.Location.X >= y.ContentRect.Location.X)
                {
                    return 1;
                }
                return -1;
            });
            return listNodes;
        }

        /// <summary>
        /// Sums widths and heights separately; the spacing helpers read only the sum along their
        /// own axis.
        /// </summary>
        private static Size nodesTotalSize(List<MindBaseNode> listNodes)
        {
            Size ret = new Size(0, 0);
            foreach (var node in listNodes)
            {
                ret.Width += node.ContentRect.Width;
                ret.Height += node.ContentRect.Height;
            }
            return ret;
        }

        /// <summary>
        /// Same in-place sort as orderX, using the top Y.
        /// </summary>
        private static List<MindBaseNode> orderY(List<MindBaseNode> listNodes)
        {
            listNodes.Sort((x, y) =>
            {
                if (x.ContentRect.Location.Y >= y.ContentRect.Location.Y)
                {
                    return 1;
                }
                return -1;
            });
            return listNodes;
        }

        /// <summary>
        /// Spaces nodes left to right with one common gap, keeping the leftmost node in place.
        /// </summary>
        private static List<KeyValuePair<MindBaseNode, Point>> spaceH_Same(MindMap mapNode,List<MindBaseNode> listNodes)
        {
            int nodeCount = listNodes.Count;
            // listNodes按X排序
            List<MindBaseNode> listNodesOrgX = orderX(listNodes);

            // The total width of all rects is subtracted from the span below to leave the free
            // space shared among the gaps.
            double nodesTotalW = nodesTotalSize(listNodesOrgX).Width;

            MindBaseNode firstNode = listNodesOrgX[0];
            MindBaseNode secondNode = listNodesOrgX[nodeCount - 1];
            // Span from the leftmost node's left edge to the right edge of the node that sorts
            // last, minus the total width, divided by the count of gaps. Example: rects at X=0 (w
            // 20), X=50 (w 10) and X=100 (w 30) give (130 - 60) / 2 = 35.
            double gapW = (secondNode.ContentRect.Location.X + secondNode.ContentRect.Width
                         - firstNode.ContentRect.Location.X - nodesTotalW) / (nodeCount - 1);
            // A gap below one unit means the nodes touch or overlap. The fixed NodeXGap is then
            // used, and every node after the first is placed, so the row can grow past the last
            // node's old position.
            if (gapW < 1)
            {
                gapW = NodeXGap;
            }
            else
            {
                // When the gap is positive, the last node already sits where the gap puts it, so
                // the loop stops before it. With a single node the gap is 0/0 = NaN, this branch
                // runs, and the result is empty.
                nodeCount--;
            }
            // 循环改变list X
            Point TargetPos = new Point(firstNode.ContentRect.Location.X + firstNode.ContentRect.Width, 0);
            // The running target starts at the first node's right edge; the loop adds the gap,
            // places a node there, then adds its width.
            Point offRW = new Point(0, 0);
            MindBaseNode node = null;
            List<KeyValuePair<MindBaseNode, Point>> ret = new List<KeyValuePair<MindBaseNode, Point>>();
            for (int i = 1; i < nodeCount; ++i)
            {
                node = listNodesOrgX[i];
                // In the example the middle node's target is 20 + 35 = 55, an offset of 5, after
                // which the next left edge would be 55 + 10 + 35 = 100.
                TargetPos.X += gapW;
                TargetPos.Y = node.ContentRect.Location.Y;
                offRW = PointOff(node.ContentRect.Location, TargetPos);
                ret.Add(new KeyValuePair<MindBaseNode, Point>(node, offRW));
                TargetPos.X += node.ContentRect.Width;
            }
            return ret;
        }

        /// <summary>
        /// Vertical counterpart of spaceH_Same: it keeps the topmost node fixed and stacks the
        /// others downward with equal gaps, falling back to NodeYGap.
        /// </summary>
        private static List<KeyValuePair<MindBaseNode, Point>> spaceV_Same(MindMap mapNode, List<MindBaseNode> listNodes)
        {
            int nodeCount = listNodes.Count;
            // listNodes按Y排序
            List<MindBaseNode> listNodesOrgY = orderY(listNodes);

            double nodesTotalH = nodesTotalSize(listNodesOrgY).Height;

            MindBaseNode firstNode = listNodesOrgY[0];
            MindBaseNode secondNode = listNodesOrgY[nodeCount - 1];
            // Free vertical space divided by the count of gaps, measured from the first node's top
            // to the bottom of the node that sorts last.
            double gapH = (secondNode.ContentRect.Location.Y + secondNode.ContentRect.Height
                         - firstNode.ContentRect.Location.Y - nodesTotalH) / (nodeCount - 1);
            if (gapH < 1)
            {
                gapH = NodeYGap;
            }
            else
            {
                // A positive gap leaves the last node where it is, as in spaceH_Same.
                nodeCount--;
            }
            // 循环改变list Y
            Point TargetPos = new Point(0, firstNode.ContentRect.Location.Y + firstNode.ContentRect.Height);
            Point offRW = new Point(0, 0);
            MindBaseNode node = null;
            List<KeyValuePair<MindBaseNode, Point>> ret = new List<KeyValuePair<MindBaseNode, Point>>();
            for (int i = 1; i < nodeCount; ++i)
            {
                node = listNodesOrgY[i];
                TargetPos.X = node.ContentRect.Location.X;
                TargetPos.Y +=  gapH;
                offRW = PointOff(node.ContentRect.Location, TargetPos );
                ret.Add(new KeyValuePair<MindBaseNode, Point>(node, offRW));
                // After each node the target moves past its height, so the next node starts one
                // gap below this node's bottom.
                TargetPos.Y += node.ContentRect.Height;
            }
            return ret;
        }
    }

  
}
