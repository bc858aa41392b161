/*
 * Handles keyboard input and the end of mouse gestures on the mind map canvas. When a drag ends,
 * the dragged nodes are reparented, reordered, turned into floating topics, placed as labels, or
 * offset in free layout, and most of these moves are wrapped in undo transactions. Arrow keys
 * select, swap, nudge or scroll, and right-button presses and releases are routed through hit-test
 * callbacks. State is shared with the mouse-move handlers through fields such as DraggingNodes,
 * isDragging, isMultiSelecting, tipShownNode and ShowTipkind. StopDragging relies on DraggingNodes
 * and _dragNodeSourceLocation having been filled while the drag was in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other.Customize;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        /// <summary>
        /// Finishes a node drag and picks one outcome: drop onto a node whose tip is showing, an
        /// offset move in free layout, a floating-topic or label reposition, or a reorder among
        /// siblings. Nothing happens when DraggingNodes is empty.
        /// </summary>
        private void StopDragging()
        {
            if (DraggingNodes.Count > 0)
            {
                // isMultiSelecting is forced to true while the drop runs. It is put back only
                // after the try/catch finishes, so branches that return early leave it true.
                bool wasMultiSelecting = this.isMultiSelecting;
                this.isMultiSelecting = true;
                try
                {
                    this.freeLayoutHelper.RemoveVisuallines();
                    // The dragged nodes are copied before DraggingNodes is replaced with an empty
                    // list. The moves below work on this local copy, and other handlers see no
                    // drag in progress while the moves run.
                    List<MindBaseNode> draggedNodes = new List<MindBaseNode>(this.DraggingNodes);
                    this.DraggingNodes = new List<MindBaseNode>();
                    // With a target tip showing, the nodes are sorted by X for fbLayout and by Y
                    // otherwise, so they are moved in screen order. For example, nodes at Y 300
                    // and Y 120 are moved as 120, then 300.
                    if (this.tipShownNode != null)
                    {
                        if (this.MapModel.LayoutType == PageLayoutType.fbLayout)
                        {
                            draggedNodes = draggedNodes.OrderBy((MindBaseNode p) => p.Location.X).ToList<MindBaseNode>();
                        }
                        else
                        {
                            draggedNodes = draggedNodes.OrderBy((MindBaseNode p) => p.Location.Y).ToList<MindBaseNode>();
                        }
                    }
                    if (this.tipShownNode != null)
                    {
                        // A kind of 1 is what CursorInNodeArea returns for the middle third of the
                        // hovered node, and then moveNodeToNewParent is used. Any other kind is
                        // passed on to moveNodeToTargetParent.
                        if (this.ShowTipkind == 1)
                        {
                            // All moved nodes share one undo transaction, so a single undo reverts
                            // the whole drop. Each node also sends a usage record that tells image
                            // nodes apart from other nodes.
                            this.RunUndoTransection(delegate
                            {
                                foreach (MindBaseNode mindBaseNode in draggedNodes)
                                {
                                    this.moveNodeToNewParent(mindBaseNode);
                                    if (mindBaseNode.NodeModel.NodeType == MMNodeType.ImageNode)
                                    {
                                        SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "图片节点", "鼠标左键拖动");
                                    }
                                    else
                                    {
                                        SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "普通节点", "鼠标左键拖动");
                                    }
                                }
                            }, true, true);
                        }
                        else
                        {
                            this.RunUndoTransection(delegate
                            {
                                foreach (MindBaseNode mindBaseNode in draggedNodes)
                                {
                                    this.moveNodeToTargetParent(mindBaseNode, this.ShowTipkind);
                                    if (mindBaseNode.NodeModel.NodeType == MMNodeType.ImageNode)
                                    {
                                        SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "图片节点", "鼠标左键拖动");
                                    }
                                    else
                                    {
                                        SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "普通节点", "鼠标左键拖动");
                                    }
                                }
                            }, true, true);
                        }
                    }
                    else if (this.m_isFreeLayout)
                    {
                        // In free layout, only the first dragged node gives the offset, which is
                        // then recorded for every dragged node. For example, a source of (100,50)
                        // and a drop at (130,40) give an offset of (30,-10).
                        var draggNode = draggedNodes[0];
                        Point dragOffset = new Point(draggNode.Location.X - this._dragNodeSourceLocation.X, draggNode.Location.Y - this._dragNodeSourceLocation.Y);
                        this.RecordUndoActionForNodeMove(dragOffset, draggedNodes, false);
                        this.isDragging = false;
                        return;
                    }
                    else
                    {
                        // Without a target tip in a structured layout, the first dragged node
                        // alone decides the outcome.
                        MindBaseNode draggingNode = draggedNodes[0];
                        this.GetViewRect();
                        // To become floating, the node must be a main, topic or image node. It
                        // must not be dropped at negative X in ctLayout or negative Y in fbLayout.
                        // It must also be either already floating, or its new bounds must not
                        // overlap its original bounds. For example, with size 80x30 and a source
                        // at (200,100), a drop at (250,110) overlaps and falls through to the
                        // reorder branch. A drop at (300,100) does not overlap, so the node
                        // floats.
                        if ((draggingNode.NodeModel.NodeType == MMNodeType.MainNode || draggingNode.NodeModel.NodeType == MMNodeType.TopicNode || draggingNode.NodeModel.NodeType == MMNodeType.ImageNode) && !(draggingNode.LayoutType == PageLayoutType.ctLayout && draggingNode.Location.X < 0.0) && !(draggingNode.LayoutType == PageLayoutType.fbLayout && draggingNode.Location.Y < 0.0) && ((!draggingNode.NodeModel.IsFloatingTheme && !new Rect(draggingNode.Location, draggingNode.Size).IntersectsWith(new Rect(this._dragNodeSourceLocation, draggingNode.Size))) || draggingNode.NodeModel.IsFloatingTheme))
                        {
                            // A topic node is reparented to the root and promoted to a main node.
                            // Its editor node type, default width and font size are then refreshed
                            // to match the new type.
                            if (draggingNode.NodeModel.NodeType == MMNodeType.TopicNode)
                            {
                                draggingNode.ChangeParent(this.RootNode.NodeModel, null, draggingNode, true);
                                draggingNode.NodeModel.NodeType = MMNodeType.MainNode;
                                MindNormalNode mindNormalNode = draggingNode as MindNormalNode;
                                if (mindNormalNode != null)
                                {
                                    mindNormalNode.TextEditor.AssociateNodeType = mindNormalNode.NodeModel.NodeType;
                                    mindNormalNode.UpdateDefaultWidth();
                                    mindNormalNode.SetFontSize(MindNormalNode.GetDefaultFontSize(mindNormalNode.NodeModel), true, true, true);
                                }
                            }
                            draggingNode.NodeModel.IsFloatingTheme = true;
                            // The floating position is stored as the text "x,y", measured from the
                            // root's default position. For example, a location of (500,300) with
                            // the root at (400,250) is stored as "100,50".
                            draggingNode.NodeModel.FloatingThemePosition = string.Format("{0},{1}", draggingNode.Location.X - this.RootNode.DefaultPosition.X, draggingNode.Location.Y - this.RootNode.DefaultPosition.Y);
                            draggingNode.NodeModel.CoordinatesAfterDragging = draggingNode.Location;
                            // The relative position is cleared, the node is unfolded and saved,
                            // and the whole map is re-rendered from the root. The node is then
                            // scrolled into view and the map is marked as modified.
                            draggingNode.RelativePostion = null;
                            draggingNode.UnfoldSelf(false, false, true);
                            draggingNode.SaveData();
                            this.RenderWithFocusNode(this.RootNode);
                            this.isDragging = false;
                            this.ScrollNodeToVisibleRect(draggingNode, false);
                            draggingNode.Map.UpdateMapModifyState();
                            if (draggingNode.NodeModel.NodeType == MMNodeType.ImageNode)
                            {
                                SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "图片节点", "鼠标左键拖动");
                            }
                            else
                            {
                                SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "普通节点", "鼠标左键拖动");
                            }
                            return;
                        }
                        else if (draggingNode.NodeModel.NodeType == MMNodeType.TitleNode
                            && !(draggingNode.LayoutType == PageLayoutType.ctLayout && draggingNode.Location.X < 0.0) 
                            && !(draggingNode.LayoutType == PageLayoutType.fbLayout && draggingNode.Location.Y < 0.0))
                        {
                            MindBaseNode labelNode = draggedNodes[0];
                            Point dragOffset = new Point(labelNode.Location.X - this._dragNodeSourceLocation.X, labelNode.Location.Y - this._dragNodeSourceLocation.Y);
                            // The move is recorded for undo first. Then LabelNodePosition is
                            // stored as an offset from the parent's location. For example, a node
                            // at (320,80) with its parent at (300,100) is stored as "20,-20".
                            this.RecordUndoActionForNodeMove(dragOffset, draggedNodes, false);
                            this.isDragging = false;
                            labelNode.NodeModel.LabelNodePosition = string.Format("{0},{1}", draggingNode.Location.X - labelNode.ParentNode.Location.X, draggingNode.Location.Y - labelNode.ParentNode.Location.Y);
                            draggingNode.NodeModel.CoordinatesAfterDragging = draggingNode.Location;
                            draggingNode.RelativePostion = null;
                            draggingNode.SaveData();
                            this.RenderWithFocusNode(this.RootNode);

                            draggingNode.ShowConnectLine();
                            this.isDragging = false;
                            this.ScrollNodeToVisibleRect(draggingNode, false);
                            draggingNode.Map.UpdateMapModifyState();
                            SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "标注节点", "鼠标左键拖动");
                            return;
                        }
                        else
                        {
                            // This is the fallback reorder. The connector is redrawn only when the
                            // node has a parent. Then moveNodeToNewIndex runs inside an undo
                            // transaction.
                            draggingNode.RelativePostion = null;
                            if (draggingNode.ParentNode != null)
                            {
                                draggingNode.ShowConnectLine();
                            }
                            this.RunUndoTransection(delegate ()
                            {
                                // Only when the move reports success is isDragging cleared and, if
                                // the new parent has brackets, the parent saved.
                                if (this.moveNodeToNewIndex(draggingNode))
                                {
                                    MindBaseNode parentNode = draggingNode.ParentNode;

                                    if (parentNode.Brackets != null && parentNode.Brackets.Any<MindBracket>())
                                    {
                                        parentNode.SaveData();
                                    }
                                    this.isDragging = false;
                                }
                            }, true, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the drop is logged and swallowed, and the method continues
                    // on to restore the multi-select flag.
                    Logger.LogException("鼠标抬起后处理DragNode出错", ex);
                }
                this.isMultiSelecting = wasMultiSelecting;
            }
        }

        /// <summary>
        /// Resets the transient mouse-move state: it hides the become-child tip if it is shown,
        /// clears isDragging and the last move point, and releases mouse capture. It does not touch
        /// DraggingNodes, so StopDragging can still run after it.
        /// </summary>
        private void ClearMouseMoveState()
        {
            if (this._becomeChildTipHasShown)
            {
                HideBecomeChildTop();
            }
            this.isDragging = false;
            this.mouseMovePoint = new Point(0.0, 0.0);
            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Key handling order: the cursor is reset and any connector preview is cleared first.
        /// Next, a node in text editing gets the key, then a connector label being edited. Only
        /// after both of those do arrow keys act on the map.
        /// </summary>
        private void MindMap_KeyDown(object sender, KeyEventArgs e)
        {
            base.Cursor = Cursors.Arrow;
            ClearConnectorPreview(false);
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Holding Ctrl while m_tempLinkInfo is set shows the hand cursor. PreviewKeyUp
                // turns it back into an arrow.
                if (this.m_tempLinkInfo != null)
                {
                    base.Cursor = Cursors.Hand;
                }
            }
            if (this.CurrentEditNode != null)
            {
                // When the editor reports an IME and formula conflict,
                // KeyboardHandler.TempCancelConnect is called before the key is forwarded to the
                // editor.
                if (this.CurrentEditNode.TextEditor.CheckIMEFormulaConflict())
                {
                    this.KeyboardHandler.TempCancelConnect();
                }
                this.CurrentEditNode.TextEditor.OnKeyDown(e);
                return;
            }
            else
            {
                if (this.CurrentEditLineTextBox != null)
                {
                    if (this.CurrentEditLineTextBox.TextEditor.CheckIMEFormulaConflict())
                    {
                        this.KeyboardHandler.TempCancelConnect();
                    }
                    this.CurrentEditLineTextBox.TextEditor.OnKeyDown(e);
                    return;
                }
                FlowChartManager?.ConfigChartButtons(null);
                // Arrow keys are read with Keyboard.IsKeyDown rather than e.Key, so when several
                // arrows are held, the first in the order Left, Right, Up, Down wins. In free
                // layout with a selection, they nudge the selection by 1 unit as an undoable move.
                // With a selected node, Alt swaps positions and no Alt moves the selection. With
                // nothing selected, they scroll by 10.
                if (Keyboard.IsKeyDown(Key.Left))
                {
                    if (this.m_isFreeLayout && CurrentSelectedNodes.Count > 0)
                    {
                        this.RecordUndoActionForNodeMove(new Point(-1.0, 0.0), CurrentSelectedNodes, true);
                    }
                    else if (this.CurrentSelectedNode != null)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                        {
                            this.SwitchNodePositionInDirection(Direction.Left);
                        }
                        else
                        {
                            this.SelectNodeInDirection(Direction.Left);
                        }
                    }
                    else
                    {
                        // Left passes +10 to SrollMove, which adds it to the horizontal offset.
                        // Right passes -10, Up passes +10 vertically and Down passes -10.
                        this.SrollMove(10.0, 0.0);
                    }
                    e.Handled = true;
                    return;
                }
                if (Keyboard.IsKeyDown(Key.Right))
                {
                    if (this.m_isFreeLayout && CurrentSelectedNodes.Count > 0)
                    {
                        this.RecordUndoActionForNodeMove(new Point(1.0, 0.0), CurrentSelectedNodes, true);
                    }
                    else if (this.CurrentSelectedNode != null)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                        {
                            this.SwitchNodePositionInDirection(Direction.Right);
                        }
                        else
                        {
                            this.SelectNodeInDirection(Direction.Right);
                        }
                    }
                    else
                    {
                        this.SrollMove(-10.0, 0.0);
                    }
                    e.Handled = true;
                    return;
                }
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    if (m_isFreeLayout && CurrentSelectedNodes.Count > 0)
                    {
                        this.RecordUndoActionForNodeMove(new Point(0.0, -1.0), CurrentSelectedNodes, true);
                    }
                    else if (this.CurrentSelectedNode != null)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                        {
                            this.SwitchNodePositionInDirection(Direction.Up);
                        }
                        else
                        {
                            this.SelectNodeInDirection(Direction.Up);
                        }
                    }
                    else
                    {
                        this.SrollMove(0.0, 10.0);
                    }
                    e.Handled = true;
                    return;
                }
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    if (this.m_isFreeLayout && CurrentSelectedNodes.Count > 0)
                    {
                        this.RecordUndoActionForNodeMove(new Point(0.0, 1.0), CurrentSelectedNodes, true);
                    }
                    else if (this.CurrentSelectedNode != null)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                        {
                            this.SwitchNodePositionInDirection(Direction.Down);
                        }
                        else
                        {
                            this.SelectNodeInDirection(Direction.Down);
                        }
                    }
                    else
                    {
                        this.SrollMove(0.0, -10.0);
                    }
                    // Down is the last check, so the event is only marked handled here, with no
                    // return.
                    e.Handled = true;
                }
            }
        }

        private void MindMap_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Restores the arrow cursor that MindMap_KeyDown may have turned into a hand while
            // Ctrl was held.
            base.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Starts a right-button gesture. It saves the current MapModel, raises MapMouseDownEvent,
        /// closes the customize popup if a node is being edited, and resets the right-drag flags.
        /// </summary>
        private void MindMap_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mapModelWhileMouseDown = MapModel;
            this.MapMouseDownEvent?.Invoke();
            this._currentRightClickNode = null;
            if (this.CurrentEditNode != null && this.CurrentEditNode.IsEditing)
            {
                CustomizePopup.Close();
            }
            Point point = e.GetPosition((IInputElement)sender);
            this.rightClickPoint = point;
            this._rightMouseDragWithNode = false;
            this._rightMouseDrag = false;
            this._rightMouseDown = true;
            this.m_isEditNodeHit = false;
            // clickPoint is set to the right-click point so that code reading clickPoint uses this
            // press as its origin.
            this.clickPoint = this.rightClickPoint;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                this.isMultiSelecting = true;
            }
            else
            {
                this.isMultiSelecting = false;
            }
            // Two hit tests run in order. singleClickCallback first handles selection, with Ctrl
            // deciding multi-select. RightMouseClickCallback then handles the right-click itself.
            this.RunHitTest(new HitTestResultCallback(this.singleClickCallback), this.rightClickPoint);
            this.isLeftMouseCap = false;
            this._leftMouseDragWithoutNode = false;
            this.RunHitTest(new HitTestResultCallback(this.RightMouseClickCallback), point);
        }

        /// <summary>
        /// Ends a right-button gesture. After a right drag, free-layout dragged nodes are dropped
        /// and the context menu is removed. Without a drag, RightMouseUpCallback is hit-tested at
        /// the release point. In every case, capture is released, the cursor is reset and
        /// rightClickPoint is cleared.
        /// </summary>
        private void MindMap_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._rightMouseDown = false;
            this._rightMouseDragWithNode = false;
            this.isLeftMouseCap = false;
            if (this._rightMouseDrag)
            {
                if (this.DraggingNodes.Count > 0 && this.m_isFreeLayout)
                {
                    // ClearMouseMoveState runs first and clears isDragging. StopDragging checks
                    // only DraggingNodes, so it still performs the drop.
                    this.ClearMouseMoveState();
                    this.StopDragging();
                    // After the drop, a multi-selection is reduced to CurrentSelectedNode, and
                    // every other node is unselected.
                    if (this.CurrentSelectedNodes.Count > 1)
                    {
                        foreach (MindBaseNode mindBaseNode in this.CurrentSelectedNodes)
                        {
                            if (mindBaseNode != this.CurrentSelectedNode)
                            {
                                mindBaseNode.UnSelect();
                            }
                        }
                        this.CurrentSelectedNodes.Clear();
                        this.CurrentSelectedNodes.Add(this.CurrentSelectedNode);
                    }
                }
                // The context menu is cleared after a right drag, so releasing the button does not
                // open a menu.
                base.ContextMenu = null;
            }
            else
            {
                Point position = e.GetPosition((IInputElement)sender);
                this.RunHitTest(new HitTestResultCallback(this.RightMouseUpCallback), position);
            }
            this.ReleaseMouseCapture();
            this._rightMouseDrag = false;
            base.Cursor = Cursors.Arrow;
            this.rightClickPoint = default(Point);
        }

        /// <summary>
        /// Shows a drop tip while nodes are dragged over a node. This is skipped for title targets,
        /// right drags, flowchart maps, bracket nodes, and drags led by a title node.
        /// </summary>
        private void MindMap_DragToNodeEvent(MindBaseNode node)
        {
            if (this.DraggingNodes.Count > 0 && node.NodeModel.NodeType != MMNodeType.TitleNode && !this._rightMouseDrag && this.MapModel.ItemType != MMItemType.Flowchart && !(node is MindBracketNode))
            {
                if (this.DraggingNodes[0].NodeModel.NodeType == MMNodeType.TitleNode)
                {
                    return;
                }
                Point a = Mouse.GetPosition(this);
                // The cursor and the node's DefaultPosition are both taken in map coordinates, so
                // the difference is the cursor's offset inside the node.
                Point point = node.DefaultPosition;
                int kind = this.CursorInNodeArea(a, point, node);
                this.ShowNodeTip(node, kind);
            }
        }

        /// <summary>
        /// Splits the node into thirds, measuring the distance from the far edge. In fbLayout this
        /// uses X and width: the far third returns -1, the middle returns 1 and the near third
        /// returns -2. In other layouts it uses Y and height and returns 0, 1 and 2. A distance
        /// exactly on a boundary reaches the final return of 1.
        /// </summary>
        private int CursorInNodeArea(Point positionInMap, Point nodeInMap, MindBaseNode mindBase)
        {
            if (this.RootNode.LayoutType == PageLayoutType.fbLayout)
            {
                double distanceFromFarEdge = mindBase.Width - (positionInMap.X - nodeInMap.X);
                if (distanceFromFarEdge < mindBase.Width / 3.0)
                {
                    return -1;
                }
                if (distanceFromFarEdge > mindBase.Width / 3.0 && distanceFromFarEdge < mindBase.Width * 2.0 / 3.0)
                {
                    return 1;
                }
                if (distanceFromFarEdge > mindBase.Width * 2.0 / 3.0)
                {
                    return -2;
                }
            }
            else
            {
                // For example, with height 30, node Y 100 and cursor Y 125, the distance is 30 -
                // 25 = 5, which is below 10, so the result is 0. A cursor at Y 105 gives a
                // distance of 25, which is above 20, so the result is 2.
                double distanceFromFarEdge = mindBase.Height - (positionInMap.Y - nodeInMap.Y);
                if (distanceFromFarEdge < mindBase.Height / 3.0)
                {
                    return 0;
                }
                if (distanceFromFarEdge > mindBase.Height / 3.0 && distanceFromFarEdge < mindBase.Height * 2.0 / 3.0)
                {
                    return 1;
                }
                if (distanceFromFarEdge > mindBase.Height * 2.0 / 3.0)
                {
                    return 2;
                }
            }
            return 1;
        }

        /// <summary>
        /// Moves the selection to a neighbour, but only while the selected node belongs to this
        /// map. Up and Down in cztbLayout use ClassicalLayoutFindNextNode with isSelectNode true,
        /// so the selection stops at the ends instead of wrapping. When it finds nothing, the
        /// layout helper is not tried. All other cases use the layout helper.
        /// </summary>
        private void SelectNodeInDirection(Direction direction)
        {
            if (this.CurrentSelectedNode != null && this.ContainNode(this.CurrentSelectedNode))
            {
                if (this.CurrentSelectedNode.LayoutType == PageLayoutType.cztbLayout && (direction == Direction.Up || direction == Direction.Down))
                {
                    MindBaseNode mindBaseNode = this.ClassicalLayoutFindNextNode(this.CurrentSelectedNode, direction, true);
                    if (mindBaseNode != null)
                    {
                        this.SelectNode(mindBaseNode);
                        return;
                    }
                }
                else
                {
                    MindBaseNode nextNodeInDirection = this._layoutHelper.GetNextNodeInDirection(this.CurrentSelectedNode, direction);
                    if (nextNodeInDirection != null)
                    {
                        this.SelectNode(nextNodeInDirection);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps a main node with a neighbour; non-main nodes are ignored. fbLayout accepts only
        /// Left and Right, ctLayout, verLayout and horLayout accept only Up and Down, and
        /// cztbLayout accepts any direction. Other layout types find no target.
        /// </summary>
        private void SwitchNodePositionInDirection(Direction direction)
        {
            if (this.CurrentSelectedNode != null && this.ContainNode(this.CurrentSelectedNode))
            {
                if (!this.CurrentSelectedNode.IsMainNode())
                {
                    return;
                }
                MindBaseNode mindBaseNode = null;
                switch (this.CurrentSelectedNode.LayoutType)
                {
                case PageLayoutType.fbLayout:
                    if (direction != Direction.Left && direction != Direction.Right)
                    {
                        return;
                    }
                    mindBaseNode = this._layoutHelper.GetNextNodeInDirection(this.CurrentSelectedNode, direction);
                    // When the helper finds nothing, fbLayout wraps around the root's children:
                    // Left goes to the last child and Right to the first, provided there are at
                    // least two. ctLayout does the same below, with Up going to the last child and
                    // Down to the first.
                    if (mindBaseNode == null)
                    {
                        List<MindBaseNode> childNodes = this.CurrentSelectedNode.Map.RootNode.ChildNodes;
                        if (childNodes.Count > 1)
                        {
                            if (direction == Direction.Left)
                            {
                                mindBaseNode = childNodes[childNodes.Count - 1];
                            }
                            else
                            {
                                mindBaseNode = childNodes[0];
                            }
                        }
                    }
                    break;
                case PageLayoutType.ctLayout:
                    if (direction != Direction.Up && direction != Direction.Down)
                    {
                        return;
                    }
                    mindBaseNode = this._layoutHelper.GetNextNodeInDirection(this.CurrentSelectedNode, direction);
                    if (mindBaseNode == null)
                    {
                        List<MindBaseNode> childNodes2 = this.CurrentSelectedNode.Map.RootNode.ChildNodes;
                        if (childNodes2.Count > 1)
                        {
                            if (direction == Direction.Up)
                            {
                                mindBaseNode = childNodes2[childNodes2.Count - 1];
                            }
                            else
                            {
                                mindBaseNode = childNodes2[0];
                            }
                        }
                    }
                    break;
                case PageLayoutType.cztbLayout:
                    mindBaseNode = this.ClassicalLayoutFindNextNode(this.CurrentSelectedNode, direction, false);
                    break;
                case PageLayoutType.verLayout:
                    if (direction != Direction.Up && direction != Direction.Down)
                    {
                        return;
                    }
                    mindBaseNode = this.FishBoneLayoutFindNextNode(this.CurrentSelectedNode, direction);
                    break;
                case PageLayoutType.horLayout:
                    if (direction != Direction.Up && direction != Direction.Down)
                    {
                        return;
                    }
                    mindBaseNode = this.FishBoneLayoutFindNextNode(this.CurrentSelectedNode, direction);
                    break;
                }
                // The swap goes ahead only when the target exists and is not the node's parent,
                // the node itself or one of its children. A root target is also allowed. The swap
                // and the scroll into view share one undo transaction.
                if (mindBaseNode != null && (mindBaseNode == null || (mindBaseNode != this.CurrentSelectedNode.ParentNode && mindBaseNode != this.CurrentSelectedNode && !(mindBaseNode.ParentNode == this.CurrentSelectedNode)) || mindBaseNode.IsRootNode()))
                {
                    this.RunUndoTransection(delegate
                    {
                        this.SwitchNodeLocation(this.CurrentSelectedNode, mindBaseNode, direction);
                        this.ScrollNodeToVisibleRect(this.CurrentSelectedNode, false);
                    }, true, true);
                }
                // The usage record is sent whenever the main-node and direction checks pass, even
                // when no target was found.
                if (this.CurrentSelectedNode.NodeModel.NodeType == MMNodeType.ImageNode)
                {
                    SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "图片节点", "快捷键");
                }
                else
                {
                    SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("移动", "普通节点", "快捷键");
                }
            }
        }

        /// <summary>
        /// Returns the cyclic neighbour among the root's children, or null when there are fewer
        /// than two. For example, with 4 children, Up from index 0 becomes -1 and wraps to index 3,
        /// and Down from 3 wraps to 0. A node not in the list has index -1, so Up gives the last
        /// child and Down gives the first.
        /// </summary>
        private MindBaseNode FishBoneLayoutFindNextNode(MindBaseNode mindBaseNodeNode, Direction direction)
        {
            List<MindBaseNode> childNodes = mindBaseNodeNode.Map.RootNode.ChildNodes;
            if (childNodes.Count > 1)
            {
                int index = childNodes.FindIndex((MindBaseNode item) => item.Equals(mindBaseNodeNode));
                if (direction == Direction.Up)
                {
                    index--;
                    if (index < 0)
                    {
                        return childNodes[childNodes.Count - 1];
                    }
                    return childNodes[index];
                }
                else
                {
                    index++;
                    if (index >= childNodes.Count)
                    {
                        return childNodes[0];
                    }
                    return childNodes[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a neighbour in the classical two-sided layout, using the root's LeftChildren and
        /// RightChildren. isSelectNode means plain selection, which never wraps. Otherwise the
        /// result is a swap target.
        /// </summary>
        private MindBaseNode ClassicalLayoutFindNextNode(MindBaseNode HoriLayoutLayoutNode, Direction direction, bool isSelectNode = false)
        {
            bool isOnLeftSide = false;
            List<MindBaseNode> sideChildren = null;
            List<MindBaseNode> leftChildren = HoriLayoutLayoutNode.GetRootNode().LeftChildren;
            List<MindBaseNode> rightChildren = HoriLayoutLayoutNode.GetRootNode().RightChildren;
            isOnLeftSide = HoriLayoutLayoutNode.GetRootNode().LeftChildren.Contains(HoriLayoutLayoutNode);
            if (direction == Direction.None)
            {
                return null;
            }
            // For Left and Right, selection is handed to the layout helper. For a swap, moving
            // outward returns null. Moving across returns the last child on the other side, or the
            // root when that side is empty.
            if (direction == Direction.Left || direction == Direction.Right)
            {
                if (isSelectNode)
                {
                    return this._layoutHelper.GetNextNodeInDirection(HoriLayoutLayoutNode, direction);
                }
                if (isOnLeftSide)
                {
                    if (direction == Direction.Left)
                    {
                        return null;
                    }
                    if (rightChildren.Count > 0)
                    {
                        return rightChildren[rightChildren.Count - 1];
                    }
                    return this.RootNode;
                }
                else
                {
                    if (direction == Direction.Right)
                    {
                        return null;
                    }
                    if (leftChildren.Count > 0)
                    {
                        return leftChildren[leftChildren.Count - 1];
                    }
                    return this.RootNode;
                }
            }
            else
            {
                // For Up and Down, non-main nodes use the layout helper. Main nodes step within
                // their own side. With at least two siblings, a swap wraps from first to last and
                // back, while selection returns null at either end.
                if (HoriLayoutLayoutNode.IsMainNode())
                {
                    if (isOnLeftSide)
                    {
                        sideChildren = leftChildren;
                    }
                    else
                    {
                        sideChildren = rightChildren;
                    }
                }
                else
                {
                    return this._layoutHelper.GetNextNodeInDirection(HoriLayoutLayoutNode, direction);
                }
                if (sideChildren.Count > 1)
                {
                    int index = sideChildren.FindIndex((MindBaseNode item) => item.Equals(HoriLayoutLayoutNode));
                    if (index < 0 || index >= sideChildren.Count)
                    {
                        return null;
                    }
                    if (direction == Direction.Up)
                    {
                        if (index - 1 >= 0)
                        {
                            return sideChildren[index - 1];
                        }
                        if (isSelectNode)
                        {
                            return null;
                        }
                        return sideChildren[sideChildren.Count - 1];
                    }
                    else
                    {
                        if (index + 1 < sideChildren.Count)
                        {
                            return sideChildren[index + 1];
                        }
                        if (isSelectNode)
                        {
                            return null;
                        }
                        return sideChildren[0];
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Adds the offsets to the current scroll position. It then caps each offset so that offset
        /// plus viewport does not exceed the control's Width or Height. The scroll is applied only
        /// if at least one resulting offset is positive. For example, from (0,0), an offset of -10
        /// gives (-10,0), so nothing scrolls.
        /// </summary>
        public void SrollMove(double offsetX, double offsetY)
        {
            double viewportWidth = this.ScrollView.ViewportWidth;
            double viewportHeight = this.ScrollView.ViewportHeight;
            double horizontalOffset = this.ScrollView.HorizontalOffset + offsetX;
            double verticalOffset = this.ScrollView.VerticalOffset + offsetY;
            if (horizontalOffset + viewportWidth > base.Width)
            {
                horizontalOffset = base.Width - viewportWidth;
            }
            if (verticalOffset + viewportHeight > base.Height)
            {
                verticalOffset = base.Height - viewportHeight;
            }
            if (horizontalOffset > 0.0 || verticalOffset > 0.0)
            {
                this.ScrollToPoint(new Point
                {
                    X = horizontalOffset,
                    Y = verticalOffset
                });
            }
        }

        /// <summary>
        /// Snaps a free-layout drag position in two stages. Nearby nodes are grouped by side and
        /// guidelines are built from them. The location is first snapped to those guidelines. Gap
        /// arrows are then derived from the same guidelines and nodes, and may adjust the location
        /// again. The ref parameter carries both adjustments back to the caller.
        /// </summary>
        private void RenderLayoutGuideLine(ref Point nodeLocation)
        {
            List<NodesDirectionInfo> nodesBySide = this.freeLayoutHelper.FindFreeLayoutNode(nodeLocation);
            List<LayoutGuidelineInfo> guideLines = this.freeLayoutHelper.GetLayoutGuideLines(nodesBySide, nodeLocation);
            this.freeLayoutHelper.LocateNodebyGuidlines(guideLines, ref nodeLocation);
            List<LayoutArrowsInfo> gapArrows = this.freeLayoutHelper.AnalyzebyGuidelines(guideLines, nodesBySide);
            this.freeLayoutHelper.LocateNodebyNodeGaps(gapArrows, ref nodeLocation);
        }

        /// <summary>
        /// Multi-select is on exactly while either Ctrl key is held.
        /// </summary>
        private void LoadMultiSelectState()
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                this.isMultiSelecting = true;
                return;
            }
            this.isMultiSelecting = false;
        }

        /// <summary>
        /// Resets all per-gesture mouse flags: edit hits, line-text editing, capture, resizing,
        /// initial selection and multi-select. It also hides the become-child tip and releases
        /// capture. DraggingNodes is replaced with an empty list without calling StopDragging, so
        /// any drag in progress is discarded without moving nodes.
        /// </summary>
        private void resetMouseEventInfo()
        {
            this.m_isEditNodeHit = false;
            this.m_isEditingLineText = false;
            this.isLeftMouseCap = false;
            this.isResizing = false;
            this.m_currentInitSelect = false;
            this.DraggingNodes = new List<MindBaseNode>();
            this.isDragging = false;
            this._leftMouseDragWithoutNode = false;
            this.isMultiSelecting = false;
            if (this._becomeChildTipHasShown)
            {
                HideBecomeChildTop();
            }
            this.mouseMovePoint = new Point(0.0, 0.0);
            this.ReleaseMouseCapture();
        }
    }
}
