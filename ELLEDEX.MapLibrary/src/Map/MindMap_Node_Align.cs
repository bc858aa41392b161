/*
 * Aligns or evenly spaces the selected nodes in free layout and records the moves as one undo
 * step. Each menu handler reads an option number from the item's Tag, logs a click event and calls
 * the public method. The public method rechecks that the action is enabled, gets per-node offsets
 * from MindNodesPosAlign, and passes them to RecordUndoActionForNodesMove.
 */
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap
    {
        /// <summary>
        /// Requires an editable local map in free layout with at least two selected nodes, because
        /// alignment needs something to line up against.
        /// </summary>
        public bool IsNodesPosAlignEnable()
        {
            if (!IsEditEnable()) return false;

            if (!m_isFreeLayout) return false;

            if (CurrentSelectedNodes.Count() < 2) return false;

            return true;
        }

        public void NodesPosAlignment(NodesPosAlign alignment)
        {
            if (!IsNodesPosAlignEnable()) return;

            var ret = MindNodesPosAlign.Align(this, CurrentSelectedNodes, null, alignment);
            // A null result records no undo step.
            if (ret == null) return;

            RecordUndoActionForNodesMove(ret);
        }

        private void Item_NodesPosAlign_Click(object sender, EventArgs e)
        {
            // The Tag must hold a boxed int that matches a NodesPosAlign value; the same number is
            // appended to the tracking label.
            var align = (int)(sender as System.Windows.Controls.MenuItem).Tag;
            var strType = $"{"节点对齐方式"}{align}";
            ELLEDEX.Tracker.TrackManager.Instance.RecordClickEvent("Node", strType);
            NodesPosAlignment((NodesPosAlign)align);
        }

        public bool IsNodesSpaceSameEnable()
        {
            if (!IsEditEnable()) return false;

            if (!m_isFreeLayout) return false;

            // Equal spacing needs at least three nodes, so that there are two gaps to make equal.
            if (CurrentSelectedNodes.Count() < 3) return false;

            return true;
        }

        public void NodesSpaceSame(NodesSpace spaceType)
        {
            if (!IsNodesSpaceSameEnable()) return;

            var ret = MindNodesPosAlign.Space(this, CurrentSelectedNodes, spaceType);
            if (ret == null) return;

            RecordUndoActionForNodesMove(ret);
        }

        //节点等距
        private void Item_NodesSpaceSame_Click(object sender, EventArgs e)
        {
            var align = (int)(sender as System.Windows.Controls.MenuItem).Tag;
            var strType = $"{"节点等距"}{align}";
            ELLEDEX.Tracker.TrackManager.Instance.RecordClickEvent("Node", strType);
            NodesSpaceSame((NodesSpace)align);
        }

        /// <summary>
        /// Copies the nodes, offsets and fold states into arrays when the transaction body runs.
        /// Later changes to the list or to folding then do not alter what the two actions replay.
        /// </summary>
        private void RecordUndoActionForNodesMove(List<KeyValuePair<MindBaseNode, Point>> nodeMoveInfos)
        {
            if (nodeMoveInfos == null || nodeMoveInfos.Count == 0) return;

            RunUndoTransection(() =>
            {
                int moveCount = nodeMoveInfos.Count;
                bool[] nodeFoldStates = new bool[moveCount];
                MindBaseNode[] targetNodes = new MindBaseNode[moveCount];
                Point[] offsets = new Point[moveCount];

                int index = 0;
                foreach (var info in nodeMoveInfos)
                {
                    targetNodes[index] = info.Key;
                    offsets[index] = info.Value;
                    nodeFoldStates[index] = info.Key.Folded;
                    index++;
                }

                // The first action moves each node by its offset and the second by the negated
                // offset, so (12, -8) is reversed with (-12, 8). A node that was folded also
                // shifts its children, with the whole target list passed along.
                MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    for (int i = 0; i < targetNodes.Length; i++)
                    {
                        targetNodes[i].UpdateRelativePositionWithOffset(offsets[i], true, 0);
                        if (nodeFoldStates[i])
                        {
                            targetNodes[i].UpdateAllChildrenRelaPositionWithOffset(offsets[i], targetNodes.ToList());
                        }
                    }
                },
                () =>
                {
                    for (int i = 0; i < targetNodes.Length; i++)
                    {
                        Point reverseOffset = new Point(-offsets[i].X, -offsets[i].Y);
                        targetNodes[i].UpdateRelativePositionWithOffset(reverseOffset, true, 0);
                        if (nodeFoldStates[i])
                        {
                            targetNodes[i].UpdateAllChildrenRelaPositionWithOffset(reverseOffset, targetNodes.ToList());
                        }
                    }
                });
            }, true, true);
        }
    }
}
