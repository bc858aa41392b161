/*
 * Reorders and reparents mind-map nodes after drag-and-drop, records node moves as undoable steps,
 * and builds, removes and restyles the brackets attached to nodes. Each mutating method first
 * captures the old state it will need (parent model, node index, relative position, color number,
 * bracket style). It then hands a do action and an undo action to
 * MapModel.UndoMG.RunAndRegisterUndoAction, so both directions replay through the same node calls.
 * Changes that touch several nodes or brackets register their actions inside RunUndoTransection.
 * The move methods read the tipShownNode field and m_isFreeLayout, so tipShownNode must already
 * point at the node under the drop indicator. Bracket visuals live in the brackets list and on
 * BracketLayer, and InitBracket and RemoveBracket walk ChildNodes recursively.
 */
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using MM.UI.Commons;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TextBox = System.Windows.Controls.TextBox;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        #region drag&drop method

        /// <summary>
        /// Compares the node's current index with _sourceNodeIndex, taken when the drag began. It
        /// returns true only when the index changed and a move was registered as an undoable
        /// action. A null index or an unchanged position only re-renders and makes sure the node is
        /// selected, and returns false.
        /// </summary>
        private bool moveNodeToNewIndex(MindBaseNode targetNode) //drag node in target level
        {
            // Held in a local so that both the do and the undo closure report the modification
            // against the same map model.
            var prepareNodeModel = targetNode.NodeModel;
            var nodeIndex = targetNode.GetNodeIndex();

            if (!targetNode.NodeModel.IsFolded)
            {
                //Need unfold node firstly, when insert node with drag
                targetNode.UnfoldSelf(false,false,true);
            }
            bool bRet = false;
            // The second argument to EqualsTo is true when the target's parent has no parent of
            // its own. A null nodeIndex skips the move and falls through to the plain re-render
            // below.
            if (nodeIndex != null && !nodeIndex.EqualsTo(_sourceNodeIndex,targetNode.ParentNode.ParentNode == null))
            {
                // The field is copied into a local now. The undo closure would otherwise read
                // _sourceNodeIndex when it runs, after later drags may have reassigned it.
                NodeIndex oldIndex = _sourceNodeIndex;

                // The do and undo actions are mirrors. Each moves the node, saves the parent,
                // re-renders from the root, updates the root child order and flags the file as
                // modified; only the index they move to differs.
                MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    // Each direction runs through DataInstanceManager.DataTransactionChangeAction,
                    // so the move, the save and the order update go through one data transaction
                    // call.
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        targetNode.MoveToParentNode(targetNode.ParentNode, nodeIndex,true);

                        targetNode.ParentNode.SaveData();
                        this.RenderWithFocusNode(this.RootNode);

                        this.UpdateRootChildsOrder(targetNode.ParentNode);

                        FileModifyCheckManager.GetInstance().CheckFileModifyState(prepareNodeModel?.MapModel, DatabaseType, ModifyPriority.NodeModified);
                    }, null, false);
                }, () =>
                {
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        targetNode.MoveToParentNode(targetNode.ParentNode, oldIndex,true);

                        targetNode.ParentNode.SaveData();
                        this.RenderWithFocusNode(this.RootNode);

                        this.UpdateRootChildsOrder(targetNode.ParentNode);

                        FileModifyCheckManager.GetInstance().CheckFileModifyState(prepareNodeModel?.MapModel, DatabaseType, ModifyPriority.NodeModified);
                    }, null, false);
                });
                bRet = true;
            }
            else
            {
                //Just need rerender, when drag in same node space
                this.RenderWithFocusNode(this.RootNode);

                if (!CurrentSelectedNodes.Contains(targetNode))
                {
                    SelectNode(targetNode);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Moves NodeI under NodeII's parent, at NodeII's index adjusted by layout and drag
        /// direction, so the two become siblings. The two nodes' main color numbers are swapped in
        /// the same undoable action. For Left and Right in Both layout, the method runs once more
        /// with Direction.None after the first move.
        /// </summary>
        private void SwitchNodeLocation(MindBaseNode NodeI, MindBaseNode NodeII, Direction direction) //drag node to make node order change
        {
            // Old index, parent and both forms of relative position are captured here, before
            // anything changes, for the undo closure.
            var oldNodeIndex = NodeI.GetNodeIndex();
            var oldParentModel = NodeI.NodeModel.Parent;
            var relativeModelPosition = NodeI.NodeModel.RelativeLocation;
            var relativePosition = NodeI.RelativePostion;

            var newParentModel = NodeII.NodeModel.Parent;

            // This is the insertion index NodeI will take. It is incremented below when NodeI
            // should land after NodeII rather than in its place.
            var currentNodeIndex = NodeII.GetNodeIndex();
            bool bFreeOffsetNeedKeepReferPosition = false;
            switch (NodeI.LayoutType)
            {
                case PageLayoutType.Both:
                    // In Both layout a drop onto the root node is ignored entirely.
                    if (NodeII.IsRootNode()) return;
                    if (direction == Direction.Up)
                    {
                    }
                    else if (direction == Direction.Down)
                    {
                        // NodeI sits above NodeII and is dragged down, so it is inserted after
                        // NodeII. For example, NodeII at TotalIndex 2 gives an insertion index of
                        // 3. Up leaves the index at 2, so NodeI takes NodeII's slot.
                        if (NodeI.Location.Y < NodeII.Location.Y) currentNodeIndex.TotalIndex++;
                    }
                    else if (direction == Direction.Left)
                    {
                        // Left and Right leave the index alone and instead ask for a second pass
                        // with Direction.None at the end of the method.
                        bFreeOffsetNeedKeepReferPosition = true;
                    }
                    else if (direction == Direction.Right)
                    {
                        bFreeOffsetNeedKeepReferPosition = true;
                    }
                    break;
                case PageLayoutType.Vertical:
                    // Vertical layout applies the same rule as Down in Both layout, checked in a
                    // single condition.
                    if (NodeI.Location.Y < NodeII.Location.Y && direction == Direction.Down) currentNodeIndex.TotalIndex++;
                    break;
                case PageLayoutType.Horizontal:
                    // Horizontal layout increments only when NodeI lies left of NodeII and the
                    // direction is Left.
                    if (NodeI.Location.X < NodeII.Location.X && direction == Direction.Left) currentNodeIndex.TotalIndex++;
                    break;
            }

            // Folded is synced from the model so the fold test below uses the stored state.
            NodeI.Folded = NodeI.NodeModel.IsFolded;
            Point? newRelaPosi = null;
            // The color numbers are exchanged: NodeI takes newnum and NodeII takes oldnum, and
            // undo swaps them back, including all descendants.
            int oldnum = NodeI.MainNodeColorNumber;
            int newnum = NodeII.MainNodeColorNumber;
            // Only free layout computes a new relative position. The undo value for
            // RelativePostion is replaced by the model's stored location, so undo restores both
            // from the same point.
            if(m_isFreeLayout)
            {
                //When drag&drop gesture happened on previous sibling, we set the new relative position to the default relative position.
                newRelaPosi = BaseLayoutHelper.GetDefaultChildrenRelativePositionForNode(NodeII, NodeI);
                relativePosition = relativeModelPosition;
                // When NodeI is already NodeII's child or its last drag child, the visual position
                // is reset to the model value and the method stops without registering any undo
                // action.
                if(NodeII.LastDragChild == NodeI || (NodeII.ChildNodes!= null && NodeII.ChildNodes.Contains(NodeI)))
                {
                    NodeI.RelativePostion = NodeI.NodeModel.RelativeLocation;

                    return;
                }
            }
            else
            {
                // In non-free layouts, undo clears RelativePostion back to null instead of
                // restoring a point.
                relativePosition = null;
            }

            bool fold = NodeI.Folded;
            Vector offset = new Vector();
            //save node's position offset
            if(fold)
            {
                // Both points must exist for the offset to be computed. With an old location of
                // (120,40) and a new one of (80,40), the offset is (40,0): the do action shifts
                // the children by (-40,0) and undo shifts them by (40,0). Unfolded nodes keep a
                // zero offset and skip the shift.
                if(NodeI.NodeModel.RelativeLocation != null && newRelaPosi != null)
                {
                    offset = (Vector)(NodeI.NodeModel.RelativeLocation - newRelaPosi);
                }
            }

            MapModel.UndoMG.RunAndRegisterUndoAction(() =>
            {
                //Set color number
                NodeI.MainNodeColorNumber = newnum;
                RecursiveChangeNodeColorNumber(NodeI, newnum);
                NodeII.MainNodeColorNumber = oldnum;
                RecursiveChangeNodeColorNumber(NodeII, oldnum);
                //Set node NodeModel.RelativeLocation property, calc absolute position based on parent position which has been updated.
                //Move node from original parent to new one.
                //Calc Node.Location
                if (fold)
                {
                    // The children are shifted before the node gets its new relative position and
                    // parent. Undo runs in the opposite order: it restores position and parent
                    // first, then shifts the children back.
                    if(offset.X != 0 || offset.Y != 0)
                    {
                        NodeI.UpdateAllChildrenRelaPositionWithOffset(new Point(-offset.X, -offset.Y), null);
                    }
                }
                NodeI.RelativePostion = newRelaPosi;
                NodeI.NodeModel.RelativeLocation = newRelaPosi;
                // newParentModel is NodeII's parent, not NodeII itself, which is why NodeI ends up
                // beside NodeII.
                NodeI.ChangeParent(newParentModel, currentNodeIndex, NodeI);
            }, () =>
            {
                NodeI.MainNodeColorNumber = oldnum;
                RecursiveChangeNodeColorNumber(NodeI, oldnum);
                NodeII.MainNodeColorNumber = newnum;
                RecursiveChangeNodeColorNumber(NodeII, newnum);
                NodeI.RelativePostion = relativePosition;
                NodeI.NodeModel.RelativeLocation = relativeModelPosition;
                NodeI.ChangeParent(oldParentModel, oldNodeIndex, NodeI);
                if (fold)
                {
                    if (offset.X != 0 || offset.Y != 0)
                    {
                        NodeI.UpdateAllChildrenRelaPositionWithOffset(new Point(offset.X, offset.Y), null);
                    }
                }
            });

            // If NodeI is missing from CurrentSelectedNodes it is selected through SelectNode. If
            // it is listed but its own Selected flag is off, only the node's Select is called.
            if (!CurrentSelectedNodes.Contains(NodeI))
            {
                SelectNode(NodeI);
            }
            else if (!NodeI.Selected)
                NodeI.Select();

            // Direction.None matches no branch in the switch, so the second call leaves this flag
            // false and does not recurse again. Unless one of its early returns is hit, it
            // registers a second undoable move using freshly captured state.
            if (bFreeOffsetNeedKeepReferPosition)
            {
                SwitchNodeLocation(NodeI, NodeII, Direction.None);
            }
        }

        /// <summary>
        /// Places targetNode under tipShownNode's parent, at an index chosen from showTipKind and
        /// the current positions, as one undoable step. Afterwards it refreshes the text settings
        /// of normal nodes whose type is below ShapesNodce. A null target does nothing.
        /// </summary>
        private void moveNodeToTargetParent(MindBaseNode targetNode, int showTipKind) //drag&drop finished to make node order change
        {
            //Should try adding the node as a node's child.
            if (targetNode == null)
            {
                return;
            }

            //**********************old infomation for undo action start****************

            var oldNodeIndex = targetNode.GetNodeIndex();
            // Old parent, index and positions are kept for the undo closure, in the same way as in
            // SwitchNodeLocation.
            var oldParentModel = targetNode.NodeModel.Parent;
            var relativeModelPosition = targetNode.NodeModel.RelativeLocation;
            var relativePosition = targetNode.RelativePostion;

            //**********************old information for undo action end******************

            //**********************new infomation for undo action start****************
            var newParentModel = tipShownNode.NodeModel.Parent;
            // The tip node's index is the starting point, and the branches below may replace or
            // increment it.
            var nodeIndex = tipShownNode.GetNodeIndex();

            // For kinds 2 and -2, the target keeps its own index when it is first (TotalIndex 0)
            // or already shares the tip node's parent; otherwise the tip node's index stands.
            if (showTipKind == 2 || showTipKind == -2)
            {
                NodeIndex targetNodeIndex = targetNode.GetNodeIndex();
                if (targetNodeIndex.TotalIndex == 0 || targetNode.NodeModel.Parent == tipShownNode.NodeModel.Parent)
                {
                    nodeIndex = targetNodeIndex;
                }
            }
            else if (targetNode.NodeModel.Parent != tipShownNode.NodeModel.Parent)
            {
                // With a different parent, the target goes right after the tip node, so a tip at 3
                // gives 4. Only this branch checks nodeIndex for null.
                if(nodeIndex != null)
                {
                    nodeIndex.TotalIndex++;
                }
            }
            else if (targetNode.GetNodeIndex().TotalIndex > nodeIndex.TotalIndex)
            {
                nodeIndex.TotalIndex++;
            }

            targetNode.Folded = targetNode.NodeModel.IsFolded;
            Point? newRelaPosi = null;
            int oldnum = targetNode.MainNodeColorNumber;
            // Unlike SwitchNodeLocation, only the moved node and its descendants take the tip
            // node's color number; the tip node itself is not recolored.
            int newnum = tipShownNode.MainNodeColorNumber;
            if (m_isFreeLayout)
            {
                newRelaPosi = BaseLayoutHelper.GetDefaultChildrenRelativePositionForNode(tipShownNode, targetNode);
                relativePosition = relativeModelPosition;
                // A node that is already the tip node's child or last drag child only gets its
                // visual position reset, and no undo step is registered.
                if(tipShownNode.LastDragChild == targetNode || (tipShownNode.ChildNodes != null && tipShownNode.ChildNodes.Contains(targetNode)))
                {
                    targetNode.RelativePostion = targetNode.NodeModel.RelativeLocation;

                    return;
                }
            }
            else
            {
                relativePosition = null;
            }
            var folded = targetNode.Folded;

            //save node's position offset
            Vector offset = new Vector();
            if (folded)
            {
                if (targetNode.NodeModel.RelativeLocation != null && newRelaPosi != null)
                {
                    // The offset is old minus new relative location. The children are moved by its
                    // negation in the do action and by the offset itself in undo.
                    offset = (Vector)(targetNode.NodeModel.RelativeLocation - newRelaPosi);
                }
            }
            
           
            MapModel.UndoMG.RunAndRegisterUndoAction(() =>
            {
                //Set color number
                targetNode.MainNodeColorNumber = newnum;
                RecursiveChangeNodeColorNumber(targetNode, newnum);
                //Set node NodeModel.RelativeLocation property, calc absolute position based on parent position which has been updated.
                //Move node from original parent to new one.
                //Calc Node.Location
                if (folded)
                {
                    if(offset.X != 0 || offset.Y != 0)
                    {
                        //recalcurate all children's relative position based on new relative position
                        targetNode.UpdateAllChildrenRelaPositionWithOffset(new Point(-offset.X, -offset.Y), null);
                    }
                }

                targetNode.RelativePostion = newRelaPosi;
                targetNode.NodeModel.RelativeLocation = newRelaPosi;

                // ChangeParent receives the index computed above, so the node lands beside
                // tipShownNode under the same parent.
                targetNode.ChangeParent(newParentModel, nodeIndex, targetNode);
            }, () =>
            {
                targetNode.MainNodeColorNumber = oldnum;
                RecursiveChangeNodeColorNumber(targetNode, oldnum);
                targetNode.RelativePostion = relativePosition;
                targetNode.NodeModel.RelativeLocation = relativeModelPosition;
                targetNode.ChangeParent(oldParentModel, oldNodeIndex, targetNode);
                if (folded)
                {
                    if (offset.X != 0 || offset.Y != 0)
                    {
                        targetNode.UpdateAllChildrenRelaPositionWithOffset(new Point(offset.X, offset.Y), null);
                    }
                }
            });

            // Selection is restored in the same two-step way as in SwitchNodeLocation.
            if (!CurrentSelectedNodes.Contains(targetNode))
            {
                SelectNode(targetNode);
            }
            else if (!targetNode.Selected)
                targetNode.Select();

            // The comparison uses the enum's underlying values. These text updates run once,
            // outside the registered actions, so undo and redo do not replay them.
            if(targetNode.NodeModel.NodeType < MMNodeType.ShapesNodce)
            {
                var normalNode = targetNode as MindNormalNode;
                if (normalNode != null)
                {
                    normalNode.TextEditor.AssociateNodeType = targetNode.NodeModel.NodeType;
                    normalNode.SetFontSize(MindNormalNode.GetDefaultFontSize(normalNode.NodeModel), true, true, true);
                    normalNode.UpdateDefaultWidth();
                }
            }
        }
        #endregion

        #region drag from explorer
        /// <summary>
        /// Makes targetNode a child of tipShownNode itself as one undoable step. It then retypes
        /// the node by its new parent: a root parent gives MainNode, and a MainNode, FreeNode or
        /// SubNode parent gives SubNode. Other parent types leave the type unchanged.
        /// </summary>
        private void moveNodeToNewParent(MindBaseNode targetNode)
        {
            //Should try adding the node as a node's child.
            //**********************old infomation for undo action start****************

            var oldNodeIndex = targetNode.GetNodeIndex();
            var oldParentModel = targetNode.NodeModel.Parent;
            var relativeModelPosition = targetNode.NodeModel.RelativeLocation;
            var relativePosition = targetNode.RelativePostion;

            //**********************old information for undo action end******************

            //**********************new infomation for undo action start****************
            var newParentModel = tipShownNode.NodeModel;
            targetNode.Folded = targetNode.NodeModel.IsFolded;
            Point? newRelaPosi = null;
            int oldnum = targetNode.MainNodeColorNumber;
            int newnum = tipShownNode.MainNodeColorNumber;
            if (m_isFreeLayout)
            {
                newRelaPosi = BaseLayoutHelper.GetDefaultChildrenRelativePositionForNode(tipShownNode, targetNode);
                relativePosition = relativeModelPosition;
                // If the node is already under the tip node or is its last drag child, only the
                // visual position is reset and nothing is registered.
                if(tipShownNode.LastDragChild == targetNode || (tipShownNode.ChildNodes != null && tipShownNode.ChildNodes.Contains(targetNode)))
                {
                    targetNode.RelativePostion = targetNode.NodeModel.RelativeLocation;

                    return ;
                }
            }
            else
            {
                relativePosition = null;
            }
            var fold = targetNode.Folded;

            //save node's position offset
            Vector offset = new Vector();
            if (fold)
            {
                if (targetNode.NodeModel.RelativeLocation != null && newRelaPosi != null)
                {
                    offset = (Vector)(targetNode.NodeModel.RelativeLocation - newRelaPosi);
                }
            }
            //**********************new information for undo action end******************

            MapModel.UndoMG.RunAndRegisterUndoAction(() =>
            {
                //Set color number
                targetNode.MainNodeColorNumber = newnum;
                RecursiveChangeNodeColorNumber(targetNode, newnum);
                //Set node NodeModel.RelativeLocation property, calc absolute position based on parent position which has been updated.
                //Move node from original parent to new one.
                //Calc Node.Location
                if (fold)
                {
                    if(offset.X != 0 || offset.Y != 0)
                    {
                        targetNode.UpdateAllChildrenRelaPositionWithOffset(new Point(-offset.X, -offset.Y), null);
                    }
                }

                targetNode.RelativePostion = newRelaPosi;
                targetNode.NodeModel.RelativeLocation = newRelaPosi;

                // No index is passed for the new parent, while undo passes the captured old index
                // to restore the exact slot.
                targetNode.ChangeParent(newParentModel, null, targetNode);
            }, () =>
            {
                targetNode.MainNodeColorNumber = oldnum;
                RecursiveChangeNodeColorNumber(targetNode, oldnum);
                targetNode.RelativePostion = relativePosition;
                targetNode.NodeModel.RelativeLocation = relativeModelPosition;
                targetNode.ChangeParent(oldParentModel, oldNodeIndex, targetNode);
                if (fold)
                {
                    if (offset.X != 0 || offset.Y != 0)
                    {
                        targetNode.UpdateAllChildrenRelaPositionWithOffset(new Point(offset.X, offset.Y), null);
                    }
                }
            });
            
            if (!CurrentSelectedNodes.Contains(targetNode))
            {
                SelectNode(targetNode);
            }
            else if (!targetNode.Selected)
                targetNode.Select();
            // The node type is rewritten after the registered move and is not part of its undo
            // action.
            if(targetNode.NodeModel.NodeType < MMNodeType.ShapesNodce)
            {
                if(tipShownNode.NodeModel.NodeType == MMNodeType.RootNode)
                {
                    targetNode.NodeModel.NodeType = MMNodeType.MainNode;
                }
                else if(tipShownNode.NodeModel.NodeType == MMNodeType.MainNode || tipShownNode.NodeModel.NodeType == MMNodeType.FreeNode ||
                    tipShownNode.NodeModel.NodeType == MMNodeType.SubNode)
                {
                    targetNode.NodeModel.NodeType = MMNodeType.SubNode;
                }
                var normalNode = targetNode as MindNormalNode;
                if (normalNode != null)
                {
                    normalNode.TextEditor.AssociateNodeType = targetNode.NodeModel.NodeType;
                    normalNode.SetFontSize(MindNormalNode.GetDefaultFontSize(normalNode.NodeModel), true, true, true);
                    normalNode.UpdateDefaultWidth();
                }
            }
        }
        #endregion

        #region recursion function

        /// <summary>
        /// Sets colorNumber on every descendant, depth-first, but not on mindBaseNode itself. This
        /// is why callers assign the node's own MainNodeColorNumber first.
        /// </summary>
        private void RecursiveChangeNodeColorNumber(MindBaseNode mindBaseNode, int colorNumber)
        {
            if (mindBaseNode.ChildNodes.Count > 0)
            {
                foreach (var child in mindBaseNode.ChildNodes)
                {
                    child.MainNodeColorNumber = colorNumber;
                    this.RecursiveChangeNodeColorNumber(child, colorNumber);
                }
            }
        }

        /// <summary>
        /// Registers a relative-position offset for targetNodes as an undoable step. With
        /// needMoveNode false, the nodes are taken to be already moved on screen: their
        /// RelativePostion is committed to the model, lines updated, data saved and folded children
        /// shifted, before the action is registered. With needMoveNode true, the registered do
        /// action applies the offset itself.
        /// </summary>
        private void RecordUndoActionForNodeMove(Point offset, List<MindBaseNode> targetNodes, bool needMoveNode = false) //record undo data of mindmap node move
        {
            // The closures capture this variable, not a copy, so they read whatever value it holds
            // when they run.
            Point tempOffset = new Point(0, 0);
            // A null or empty list records nothing.
            if (targetNodes == null || targetNodes.Count == 0) return;
            if (needMoveNode)
            {
                tempOffset.X = offset.X;
                tempOffset.Y = offset.Y;
            }
            RunUndoTransection(() =>
            {
                try
                {
                    // Fold states are captured once here, so later undo and redo shift children
                    // exactly for the nodes that were folded when the move was recorded.
                    bool[] nodeFoldStates = new bool[targetNodes.Count];
                    int i = 0;
                    foreach (var node in targetNodes)
                    {
                        if (!needMoveNode)
                        {
                            // Commits the on-screen position into the model before saving, because
                            // in this mode the move already happened visually.
                            node.NodeModel.RelativeLocation = node.RelativePostion;
                            node.UpdateLineOffset(targetNodes, new Vector(offset.X, offset.Y));
                            node.SaveData();
                            if (node.Folded)
                            {
                                node.UpdateAllChildrenRelaPositionWithOffset(offset, targetNodes);
                            }
                        }
                        nodeFoldStates[i] = node.Folded;
                        i++;
                    }
                    // While registering in needMoveNode false mode, tempOffset is still zero, so a
                    // do action run at this point changes nothing. The real offset is assigned
                    // only after registration, for later redo.
                    MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        if (tempOffset.X != 0 || tempOffset.Y != 0)
                        {
                            int index = 0;
                            foreach (var node in targetNodes)
                            {
                                // The do action applies the offset to each node's relative
                                // position, its lines and, for nodes folded at record time, its
                                // children.
                                node.UpdateRelativePositionWithOffset(tempOffset, true);
                                node.UpdateLineOffset(targetNodes, new Vector(tempOffset.X, tempOffset.Y));
                                if (nodeFoldStates[index])
                                {
                                    node.UpdateAllChildrenRelaPositionWithOffset(tempOffset, targetNodes);
                                }
                                index++;
                            }
                        }
                    }, () =>
                    {
                        if (tempOffset.X != 0 || tempOffset.Y != 0)
                        {
                            // Undo applies the negated offset, so (30,-10) becomes (-30,10) and
                            // each node returns to its recorded place.
                            var reverseOffset = new Point(-tempOffset.X, -tempOffset.Y);
                            int index = 0;
                            foreach (var node in targetNodes)
                            {
                                node.UpdateRelativePositionWithOffset(reverseOffset, true);
                                node.UpdateLineOffset(targetNodes, new Vector(reverseOffset.X, reverseOffset.Y));
                                if (nodeFoldStates[index])
                                {
                                    node.UpdateAllChildrenRelaPositionWithOffset(reverseOffset, targetNodes);
                                }
                                index++;
                            }
                        }
                    });
                    // Only after registration does tempOffset receive the real offset in this
                    // mode, so that later redo and undo move the nodes while the first
                    // registration does not move them twice.
                    if (!needMoveNode)
                    {
                        tempOffset.X = offset.X;
                        tempOffset.Y = offset.Y;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }, true, true);
        }
        #endregion

        /// <summary>
        /// Returns false when no layout helper exists, and otherwise defers to the helper.
        /// </summary>
        public bool SupportBrackets()
        {
            if (_layoutHelper == null)
            {
                return false;
            }
            return _layoutHelper.SupportBrackets();
        }

        /// <summary>
        /// Creates a MindBracket for each BracketModel in the node's BracketData and adds it to
        /// node.Brackets. Each bracket is placed on the map only when shouldAddToMap is true. With
        /// bChild true, every descendant is processed the same way.
        /// </summary>
        protected virtual void InitBracket(MindBaseNode node, bool shouldAddToMap, bool bChild = false)
        {
            if (node == null)
            {
                return;
            }
            // When brackets are unsupported the method returns before node.Brackets is created or
            // any child is visited.
            if (!SupportBrackets())
                return;
            List<BracketModel> nodeBracketDataList = node.NodeModel.BracketData;
            if (node.Brackets == null)
            {
                node.Brackets = new List<MindBracket>();
            }
            if (nodeBracketDataList != null && nodeBracketDataList.Any())
            {
                foreach (var nodeBracketData in nodeBracketDataList)
                {
                    // A null entry yields a null subNodeId through the null-conditional access.
                    var subNodeId = nodeBracketData?.subNodeId;

                    //The corresponding bracket of the subNode already exists in the parent node.
                    if (node.GetBracket(subNodeId) != null)
                    {
                        continue;
                    }

                    var bracketSubNodeModel = nodeBracketData.SubNode;
                    // createBracketNode returns the bracket node, and its AttachBracket is the
                    // visual added below.
                    var bracketSubNode = this.createBracketNode(node, nodeBracketData, bracketSubNodeModel);
                    MindBracket bracket = bracketSubNode.AttachBracket;
                    if (node.Brackets == null)
                    {
                        node.Brackets = new List<MindBracket>();
                    }
                    node.Brackets.Add(bracket);
                    // With shouldAddToMap false, the bracket is attached to the node but not added
                    // to the map.
                    if (shouldAddToMap)
                        this.AddBracketToMap(bracket);
                }
            }

            if (bChild && node.ChildNodes.Count > 0)
            {
                foreach (var child in node.ChildNodes)
                {
                    // bChild is passed down, so the whole subtree is processed.
                    this.InitBracket(child, shouldAddToMap, bChild);
                }
            }
        }

        /// <summary>
        /// Only MindBracket visuals are handled, and anything else is ignored. Every entry in
        /// brackets with the same ID is removed from the list and from BracketLayer together with
        /// its BracketRect, and then the bracket node is torn down.
        /// </summary>
        public void RemoveBracketVisual(DrawingVisual visual)
        {
            MindBracket mindBracket = visual as MindBracket;
            if (mindBracket != null)
            {
                // The cast assumes every entry in brackets is a MindBracket.
                List<DrawingVisual> toErase = brackets.FindAll(p=>((MindBracket)p).ID == mindBracket.ID);

                if (toErase == null)
                {
                    return;
                }
                foreach (DrawingVisual de in toErase)
                {
                    MindBracket mb = de as MindBracket;
                    if (mb != null)
                    {
                        brackets.Remove(mb);
                        BracketLayer.Children.Remove(mb);
                        BracketLayer.Children.Remove(mb.BracketRect);
                        // The bracket node is read from the visual passed in, so every matching
                        // entry leads to the same bracket node.
                        MindBracketNode bracketNode = mindBracket.BracketNode;
                        if (bracketNode != null)
                        {
                            // This calls back into RemoveBracket, which ends by removing the
                            // bracket node itself from the map.
                            this.RemoveBracket(bracketNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tears down brackets depth-first. It removes every bracket visual on the node and clears
        /// its list, recurses into each child, and finally removes the node only when it is itself
        /// a bracket node.
        /// </summary>
        protected virtual void RemoveBracket(MindBaseNode node)
        {
            if (node == null)
            {
                return;
            }

            if (node.Brackets != null)
            {
                foreach (MindBracket mb in node.Brackets)
                {
                    RemoveBracketVisual(mb);
                }
                node.Brackets.Clear();
            }

            List<MindBaseNode> childNodes = node.ChildNodes;
            if (childNodes != null)
            {
                MindBaseNode child = null;
                // The loop is index-based and reads childNodes.Count on each iteration.
                for (int i = 0; i < childNodes.Count; i++)
                {
                    child = childNodes[i];
                    this.RemoveBracket(child);
                }
            }

            if (node.IsBracketNode())
            {
                this.RemoveNode(node);
            }
        }

        /// <summary>
        /// Switch line type change
        /// </summary>
        /// <param name="lineType"></param>
        public void LineTypeChange(MMLineType lineType)
        {
            // Without a root node there is nothing to change.
            if (RootNode == null) return;
            
            MMLineType oldType = GetLineType();
            //Check the same type, so no need to do the operation
            if (oldType == lineType) return;
            // Both directions set the type from the root with the flag true and then raise
            // MapChanged, so undo only needs the old type.
            RunUndoTransection(() =>
            {
                MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    this.RootNode.SetLineType(lineType, true);
                    this.MapChanged(MapModel);
                }, () =>
                {
                    this.RootNode.SetLineType(oldType, true);

                    this.MapChanged(MapModel);
                });
            }, true, true);
        }

        /// <summary>
        /// Applies bracketType to every selected bracket node as one transaction. Each bracket gets
        /// its own registered action that remembers its previous type, so undo restores mixed types
        /// individually.
        /// </summary>
        public void BracketTypeChange(MMBracketType bracketType)
        {
            // store selected bracket node
            var selectBracketNodes= new List<MindBracketNode>();
            foreach (var node in CurrentSelectedNodes)
            {
                if (node is MindBracketNode bracketNode)
                {
                    selectBracketNodes.Add(bracketNode);
                }
            }

            // With no bracket node selected, no transaction is opened.
            if (!selectBracketNodes.Any())
            {
                return;
            }

            RunUndoTransection(() =>
            {
                foreach (var bracketNode in selectBracketNodes)
                {
                    var bracket = bracketNode.AttachBracket;
                    var attachNode = bracket.AttachedNode;
                    // These locals are declared inside the loop, so each closure keeps the
                    // bracket, attached node and old type of its own iteration.
                    var oldType = bracket.BracketModel.type;
                    MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        if (bracket != null && attachNode != null)
                        {
                            attachNode.SetBracketType(bracket.BracketModel, bracketType, true);
                        }
                    }, () =>
                    {
                        if (bracket != null && attachNode != null)
                        {
                            attachNode.SetBracketType(bracket.BracketModel, oldType, true);
                        }
                    });
                }
            }, true, true);
        }

        /// <summary>
        /// Follows the same pattern as BracketTypeChange, applied to thickness.
        /// </summary>
        public void BracketThicknessChange(MMLineThickness bracketThickness)
        {
            // store selected bracket node
            var selectBracketNodes = new List<MindBracketNode>();
            foreach (var node in CurrentSelectedNodes)
            {
                if (node is MindBracketNode bracketNode)
                {
                    selectBracketNodes.Add(bracketNode);
                }
            }

            if (!selectBracketNodes.Any())
            {
                return;
            }

            RunUndoTransection(() =>
                {
                    foreach (var bracketNode in selectBracketNodes)
                    {
                        var bracket = bracketNode.AttachBracket;
                        var attachNode = bracket.AttachedNode;
                        // Each bracket's old thickness is captured separately for its own undo
                        // action.
                        var oldThickness = bracket.BracketModel.thickness;
                        MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                        {
                            if (bracket != null && attachNode != null)
                            {
                                attachNode.SetBracketThickness(bracket.BracketModel, bracketThickness, true);
                            }
                        }, () =>
                        {
                            if (bracket != null && attachNode != null)
                            {
                                attachNode.SetBracketThickness(bracket.BracketModel, oldThickness, true);
                            }
                        });
                    }
                }, true,
                true);
        }

        /// <summary>
        /// Set the bracket color based on the incoming color
        /// and if it is default color, it will set the color base on skin mode
        /// </summary>
        /// <param name="bracketColor"></param>
        /// <param name="IsDefaultSkinColor"></param>
        public void SelectedBracketColorChanged(string bracketColor, bool IsDefaultSkinColor = false)
        {
            // Only selected nodes that are MindBracketNode instances are collected; other selected
            // nodes are ignored.
            var selectBracketNodes = new List<MindBracketNode>();
            foreach (var node in CurrentSelectedNodes)
            {
                if (node is MindBracketNode bracketNode)
                {
                    selectBracketNodes.Add(bracketNode);
                }
            }

            if (!selectBracketNodes.Any())
            {
                return;
            }

            RunUndoTransection(() =>
            {
                // Color mode is checked on the first selected bracket node only, and the result
                // applies to all of them.
                if (IsDefaultSkinColor && selectBracketNodes[0].Skin.isColorMode)
                {
                    foreach (var bracketNode in selectBracketNodes)
                    {
                        var bracket = bracketNode.AttachBracket;
                        // The color number wraps around the skin's color group. For example,
                        // number 7 with 5 colors picks index 2.
                        var colorNumber = bracketNode.MainNodeColorNumber % bracketNode.Skin.ColorGroup.Count;
                        var bracketNodeColor = bracketNode.Skin.ColorGroup[colorNumber];
                        this.SetBracketColorWithUndo(bracket, Infrastructure.Utils.ColorRgbaToString(bracketNodeColor));
                    }
                }
                else
                {
                    foreach (var bracketNode in selectBracketNodes)
                    {
                        var bracket = bracketNode.AttachBracket;
                        // Every bracket receives the same string, and a null or empty string is
                        // resolved to the skin's default inside SetBracketColorWithUndo.
                        this.SetBracketColorWithUndo(bracket, bracketColor);
                    }
                }
            }, true, true);
        }

        //Now the undo redo should have different action definition. It needs the oldColor and newColor transfered
        public void SetBracketColorWithUndo(MindBracket bracket, string color)
        {
            // Reads the bracket's AttachedNode and stored customColor up front; the do and undo
            // closures use these captured values.
            var attachNode = bracket.AttachedNode;
            var custColor = bracket.BracketModel.customColor;

            // The old color is the bracket's custom color when set and otherwise the skin's
            // bracketColor. In color mode with no custom color, it is instead the node's group
            // color, using the same modulo rule as above.
            var oldColor = String.IsNullOrEmpty(custColor) ? Infrastructure.Utils.ColorRgbaToString(this.Skin.bracketColor) : custColor;
            if (this.Skin.isColorMode && string.IsNullOrEmpty(custColor))
            {
                var bracketNodeColor = this.Skin.ColorGroup[bracket.BracketNode.MainNodeColorNumber % this.Skin.ColorGroup.Count];
                oldColor = Infrastructure.Utils.ColorRgbaToString(bracketNodeColor);
            }
            // An empty color resolves to the skin's bracketColor for display.
            var newColor = string.IsNullOrEmpty(color) ? Infrastructure.Utils.ColorRgbaToString(this.Skin.bracketColor) : color;
            MapModel.UndoMG.RunAndRegisterUndoAction(() =>
            {
                if (bracket != null && attachNode != null)
                {
                    // customColor is written only when a non-empty color was given, and undo
                    // restores it under the same condition. An empty color therefore leaves
                    // customColor untouched in both directions.
                    if (!string.IsNullOrEmpty(color))
                    {
                        bracket.BracketModel.customColor = color;
                    }
                    attachNode.SetBracketColor(bracket.BracketModel, newColor, true);
                    // The visual color is parsed from the same RGBA hex string passed to
                    // SetBracketColor, so the model and the drawing match.
                    bracket.BracketColor = ColorUtil.RGBAHexToColor(newColor);
                }
            }, () =>
            {
                if (bracket != null && attachNode != null)
                {
                    if (!string.IsNullOrEmpty(color))
                    {
                        bracket.BracketModel.customColor = custColor;
                    }
                    // Undo reapplies oldColor, which was resolved before registration, to both the
                    // model and the visual.
                    attachNode.SetBracketColor(bracket.BracketModel, oldColor, true);
                    bracket.BracketColor = ColorUtil.RGBAHexToColor(oldColor);
                }
            });
        }
    }
}
