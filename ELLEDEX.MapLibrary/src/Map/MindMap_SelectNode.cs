/*
 * Collects every node whose content rectangle contains a point, using a depth-first search from
 * the root.
 */
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap
    {
        public delegate void MutiNodesEventHandle(List<MindBaseNode> selectedNodes);
        public delegate void NodeEventHandle(MindBaseNode node);

        /// <summary>
        /// Appends to the caller's list without clearing it, parent before children. Children are
        /// searched even when the parent misses, so every overlapping node is returned.
        /// </summary>
        public void GetPointNodes(Point pt, List<MindBaseNode> listNodes, MindBaseNode node = null)
        {
            if (node == null)
            {
                node = RootNode;
            }

            if (node.ContentRect.Contains(pt))
            {
                listNodes.Add(node);
            }

            foreach (MindBaseNode m in node.ChildNodes)
            {
                GetPointNodes(pt, listNodes, m);
            }
        }
    }
}
