/*
 * Turns left-button presses, mouse moves and left-button releases on the map into one interaction
 * at a time: creating a pending flow chart node, forwarding to a node or line-label text editor,
 * dragging nodes, lines, line texts, flow chart buttons or brackets, resizing images, rubber-band
 * selection, or panning the view. Mouse down records clickPoint, the Ctrl state and the current
 * map model, then hit tests to set flags such as m_isEditNodeHit and _leftMouseDragRootNode. Mouse
 * move reads those flags and, once the pointer passes a 5 pixel threshold, runs the first drag
 * kind that applies. Mouse up ends whichever drag is active and resets the flags. The handlers
 * share _mapModelWhileMouseDown: when the map model changes after the press, move and up stop
 * handling that gesture.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Visualize;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.FlowChart;
using System.Windows.Controls;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.MapLibrary.Other.Customize;
using ELLEDEX.Mind.FormulaLib.Controls;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        #region 鼠标操作
        /// <summary>
        /// 鼠标按下事件，同一逻辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param> 
        private void MindMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string id = Utils.GetRandomCharacter(7);
            var loadTime = this.MapModel.LoadTime;

            // Both flags are cleared before the hit tests so the checks after the switch reflect
            // only this press; if neither ends up true, the press is raised as MapMouseDownEvent.
            m_isEditNodeHit = false;
            m_isEditingLineText = false;
            // clickPoint is the reference for the drag threshold in MindMap_MouseMove, the source
            // point for GetNode when a node drag starts, and the base of DragOffset.
            clickPoint = e.GetPosition(sender as IInputElement); // ModifyDragStart
            // Kept so MindMap_MouseMove and MindMap_MouseLeftButtonUp can drop the gesture if
            // MapModel is replaced while the button is held.
            _mapModelWhileMouseDown = this.MapModel;

            // Ctrl is sampled at press time; HandleMouseUpNodeEvent sets isMultiSelecting back to
            // false after a rubber-band drag.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                isMultiSelecting = true;
            }
            else
            {
                isMultiSelecting = false;
            }
            // A pending flow chart node creation consumes the whole press: no hit test, no editor
            // forwarding and no MapMouseDownEvent.
            if (!string.IsNullOrEmpty(this.CurrentCreateUid))//需要新建流程图节点时优先处理
            {
                this.CreateFlowChartNodebyUid(this.CurrentCreateUid);
                ExitCreateFlowChartNode();             
                return;
            }

            // The customize popup works in main window coordinates, so the map-relative point is
            // converted first.
            CustomizePopup.Customize_MouseDown(ConvertPointToMainWindow(clickPoint));//ModifyCustomize

            // Only click counts 1 and 2 run a hit test; a triple click matches no case, so both
            // flags stay false and only MapMouseDownEvent is raised.
            switch (e.ClickCount)
            {
                case 1:
                    RunHitTest(singleClickCallback, clickPoint);
                    if (CurrentSelectedNode != null)
                    {
                        // Pressing on the root node arms _leftMouseDragRootNode, which makes
                        // MindMap_MouseMove pan the view when no earlier drag branch applies; it
                        // is cleared at the start of mouse up.
                        if (CurrentSelectedNode == RootNode)
                        {
                            _leftMouseDragRootNode = true;
                        }
                    }
                    break;
                case 2:
                    RunHitTest(doubleClickCallback, clickPoint);
                    break;
            }


            // Line-label editing is checked before node editing; each forwards the press to its
            // own text editor and returns early.
            if (m_isEditingLineText)
            {
                var textBox = CurrentEditLineTextBox;
                textBox?.TextEditor.OnMouseLeftButtonDown(e);
                return;
            }

            if (m_isEditNodeHit)
            {
                CurrentEditNode.TextEditor.OnMouseLeftButtonDown(e);
                return;
            }
            MapMouseDownEvent?.Invoke();
        }
        /// <summary>
        /// 鼠标移动事件，同一逻辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MindMap_MouseMove(object sender, MouseEventArgs e)
        {
            // In the MapNodeProperty database type most drag and edit handling below runs;
            // otherwise moves only pan with the right button.
            var mapNodePro = DatabaseType == DatabaseType.MapNodeProperty;
            Point point = e.GetPosition(sender as IInputElement); // ModifyDragStart
            mouseMovePoint = point;
            // While a flow chart node is pending creation, moves only update mouseMovePoint, with
            // no hover or drag handling.
            if (!string.IsNullOrEmpty(this.CurrentCreateUid))//新建流程图节点
            {
                return;
            }

            // For MapNodeProperty the hover hit test runs further down instead, after drag
            // handling and only when not resizing.
            if (!mapNodePro)//为节点属性框时，点击事件会在Editor自行处理，这里就不需要处理了
            {
                RunHitTest(mouseEnterOrLeaveCallback, point);
            }

            // After a model swap neither the drag logic nor right-button panning runs until the
            // next press.
            if (this._mapModelWhileMouseDown != this.MapModel)
                return;

            if (mapNodePro)
            {
                CustomizePopup.Customize_MouseMove(ConvertPointToMainWindow(point));//ModifyCustomize
                // Priority here: a bracket drag first, then node text editing, then line-label
                // editing, and only then the generic drag handling.
                if (CurrentDragBracket != null)
                {
                    MouseMoveMindRect(CurrentDragBracket.BracketRect);
                }
                else if (CurrentEditNode != null)
                {
                    CurrentEditNode.TextEditor.OnMouseMove(e, true);
                }
                else if (CurrentEditLineTextBox != null)
                {
                    CurrentEditLineTextBox.TextEditor.OnMouseMove(e, true);
                }
                else
                {
                    // Reaching this branch means no editor is active, so the edit flags are
                    // cleared for the mouse-up checks.
                    m_isEditNodeHit = false;
                    m_isEditingLineText = false;
                    if (isLeftMouseCap || _rightMouseDown) // 在拖拽中 或 右键按下
                    {
                        FlowChartManager?.ConfigChartButtons(null);
                    }
                    // Example: press at (100,100); a move to (104,103) gives offset (4,3) and
                    // starts nothing, while (106,100) exceeds 5 on X and enters the drag branch;
                    // the test is strictly greater than 5 on either axis.
                    Vector offset = point - clickPoint;//计算偏移量
                    if (Math.Abs(offset.X) > 5 || Math.Abs(offset.Y) > 5) //阈值5
                    {
                        // This else-if chain picks exactly one drag kind, in order: flow chart
                        // button, connecting line, line text, image resize adorner, rubber-band
                        // selection, right drag, root-node panning, then node drag or resize.
                        if (FlowChartButton != null && isLeftMouseCap)
                        {
                            // Dragging from the AddLineButton clears FlowChartButton before the
                            // call, so later moves skip this branch and ClickAtFlowChartButtonUp
                            // at mouse up receives null.
                            if (FlowChartButton == this.FlowChartManager.AddLineButton)
                            {
                                FlowChartButton = null;
                            }
                            ClickAtFlowChartButtonDraging(point);
                        }
                        else if (this.DraggingLine != null && isLeftMouseCap)
                        {
                            LineDraging(point);
                        }
                        else if (DraggingLineText != null && isLeftMouseCap)
                        {
                            LineTextDraging(point);
                        }
                        else if (isResizing && currentResizeAdnorer != null)
                        {
                            ((MindImageNode)currentResizeAdnorer.Tag).OnResize(point);
                        }
                        else if (_leftMouseDragWithoutNode)
                        {
                            LeftDragMapBack(point);
                        }
                        else if (_rightMouseDown)
                        {
                            RightMouseDrag(point);
                        }
                        else if (_leftMouseDragRootNode && e.LeftButton == MouseButtonState.Pressed)
                        {
                            LeftRootNodeDragMapBack(point);
                        }
                        else if (isLeftMouseCap)
                        {
                            // The first move past the threshold starts the node drag;
                            // NodeStartDraing sets isDragging, so later moves skip this block.
                            // GetNode fills m_tempClickNode for the press point. The root node
                            // only drags in free layout and bracket nodes never start a drag.
                            if (!isDragging && !isResizing)
                            {
                                m_tempClickNode = null;
                                GetNode(clickPoint);
                                    if (m_tempClickNode != null)
                                {
                                    if (m_tempClickNode != RootNode || this.m_isFreeLayout)
                                    {
                                        if (!(m_tempClickNode is MindBracketNode))
                                        {
                                            NodeStartDraing(m_tempClickNode);
                                        }
                                    }
                                }
                            }
                            // Once a node drag has started each move goes to OnNodeDraging;
                            // otherwise a pending resizeNode receives the point.
                            if (DraggingNodes.Count > 0)
                            {
                                OnNodeDraging(point);
                            }
                            else if (resizeNode != null)
                            {
                                resizeNode.OnResize(point);
                            }

                        }

                        // Auto-scroll applies to every left-button capture except root-node
                        // panning; the point is taken relative to ScrollView so DragAutoScroll can
                        // compare it with the viewport, and capturing the mouse keeps moves
                        // arriving when the pointer leaves the control until ReleaseMouseCapture
                        // at mouse up.
                        if (isLeftMouseCap && !_leftMouseDragRootNode)
                        {
                            Point scrollPoint = e.GetPosition(ScrollView);
                            Mouse.Capture(this);
                            DragAutoScroll(scrollPoint);
                        }
                    }
                    // Hover detection is skipped during a resize so hovered state does not change
                    // under the resize handle.
                    if (!isResizing)
                    {
                        RunHitTest(mouseEnterOrLeaveCallback, point);
                    }

                    // While a connector is being prepared, a preview follows the pointer;
                    // ClearConnectorPreview removes it on release.
                    if (_preCreateConnector > 0)
                    {
                        RenderConnetorPreview(point);
                    }
                }
            }
            else if (_rightMouseDown)
            {
                RightDragMapBack(point);
            }
        }

        /// <summary>
        /// Rubber-band selection from selectionSquareTopLeft to the pointer: previously selected
        /// nodes and lines outside the rectangle are unselected and removed, then the rectangle's
        /// items are merged in through OrderSelectingNode and OrderSelectingLine. The Select calls
        /// sit inside the loop over the previous selection, so they run only when that selection is
        /// not empty.
        /// </summary>
        private void LeftDragMapBack(Point pt)
        {
            DrawSelectionSquare(selectionSquareTopLeft, pt);
            // Rect built from two points covers both whatever their order, so dragging up or left
            // gives the same rectangle.
            RectangleGeometry rectangleGeometry = new RectangleGeometry(new Rect(selectionSquareTopLeft, pt));
            List<MindBaseNode> currentMultiNodes = new List<MindBaseNode>();//本次框选选择到的节点
            List<MindBaseNode> innerNodes = getNodes(rectangleGeometry);
            currentMultiNodes.AddRange(innerNodes);
            // A copy is iterated because CurrentSelectedNodes is modified inside the loop.
            List<MindBaseNode> lastSelectingNodes = new List<MindBaseNode>(CurrentSelectedNodes); //原有的节点
            foreach (var item in lastSelectingNodes)
            {
                bool exist = false;
                foreach (var innerItem in innerNodes)
                {
                    if (item.Equals(innerItem))
                    {
                        exist = true;
                    }
                    if (!innerItem.Selected)
                    {
                        innerItem.Select();
                    }
                }
                if (!exist)
                {
                    item.UnSelect();
                    CurrentSelectedNodes.Remove(item);
                }
            }
            OrderSelectingNode(currentMultiNodes);

            List<MindLine> currentMultiLines = new List<MindLine>();//本次框选选择到的连接线
            List<MindLine> innerLines = getLines(rectangleGeometry);
            currentMultiLines.AddRange(innerLines);
            // Same pattern as for nodes, using a copy of CurrentSelectedLines since the loop
            // removes from it.
            List<MindLine> lastSelectingLines = new List<MindLine>(CurrentSelectedLines); //原有的连接线
            foreach (var item in lastSelectingLines)
            {
                bool exist = false;
                foreach (var innerItem in innerLines)
                {
                    if (item.Equals(innerItem))
                    {
                        exist = true;
                    }
                    if (!innerItem.Selected)
                    {
                        innerItem.Select(new Point(-1, -1));//传默认值表示是一次性选中
                    }
                }
                if (!exist)
                {
                    item.UnSelect();
                    CurrentSelectedLines.Remove(item);
                }
            }

            OrderSelectingLine(currentMultiLines);

            // Only the node list is passed; line selection changes are not reported through this
            // event.
            NodeSelectedChanged?.Invoke(CurrentSelectedNodes);
        }

        /// <summary>
        ///  右键或中键拖拽
        /// </summary>
        /// <param name="pt"></param>
        private void RightMouseDrag(Point pt)
        {
            // Set as soon as a right drag moves past the threshold, marking the right press as a
            // drag rather than a click.
            _rightMouseDrag = true;
            // In free layout a right drag that began on a node moves that node with all its
            // children selected; any other right drag pans the view.
            if (_rightMouseDragWithNode && m_isFreeLayout)
            {
                if (!isDragging && !isResizing)
                {
                    m_tempClickNode = null;
                    GetNode(clickPoint);
                    var node = m_tempClickNode;
                    if (node != null)
                    {
                        SelectAllChildrenNodeForNode(node, true);
                        NodeStartDraing(node);
                    }
                }
                if (DraggingNodes.Count > 0)
                {
                    OnNodeDraging(pt);
                }
            }
            else
            {
                RightDragMapBack(pt);
            }
        }

        /// <summary>
        /// With nothing selected, the given list becomes CurrentSelectedNodes itself. Otherwise
        /// nodes no longer in NodeLayer.Children are dropped, the new ones appended and duplicates
        /// removed keeping first order: [A,B] plus [B,C] gives [A,B,B,C] and then [A,B,C].
        /// </summary>
        private void OrderSelectingNode(List<MindBaseNode> selectingNodes)
        {
            if (CurrentSelectedNodes.Count == 0)
            {
                CurrentSelectedNodes = selectingNodes;
            }
            else
            {
                CurrentSelectedNodes.RemoveAll(node => !NodeLayer.Children.Contains(node));
                //然后再追加前面收集到的节点，避免重复
                CurrentSelectedNodes.AddRange(selectingNodes);
                CurrentSelectedNodes = CurrentSelectedNodes.Distinct().ToList();
            }
        }

        private void OrderSelectingLine(List<MindLine> selectingLines)
        {
            // The branch is chosen by the node selection count, which OrderSelectingNode has just
            // updated: with no nodes selected the line list is replaced outright, otherwise lines
            // missing from lines are dropped before merging.
            if (CurrentSelectedNodes.Count == 0)
            {
                CurrentSelectedLines = selectingLines;
            }
            else
            {
                CurrentSelectedLines.RemoveAll(node => !(lines.Contains(node)));
                //然后再追加前面收集到的节点，避免重复
                CurrentSelectedLines.AddRange(selectingLines);
                CurrentSelectedLines = CurrentSelectedLines.Distinct().ToList();
            }
        }
        /// <summary>
        /// 右键拖拽脑图
        /// </summary>
        /// <param name="pt"></param>
        private void RightDragMapBack(Point pt)
        {
            //绘制中键滑动时的光标。
            Cursor = Cursors.Hand;
            // The offset is measured from rightClickPoint and scaled by Scale before being
            // subtracted from the scroll offsets: offset (20,0) at Scale 1.5 with HorizontalOffset
            // 300 scrolls to 270.
            Vector offset = pt - rightClickPoint;
            if (Math.Abs(offset.X) > 5 || Math.Abs(offset.Y) > 5)
            {
                double offsetX = ScrollView.HorizontalOffset - offset.X * this.Scale;
                double offsetY = ScrollView.VerticalOffset - offset.Y * this.Scale;
                ScrollToPoint(new Point(offsetX, offsetY));
                // Once the view actually pans the context menu is removed, and _rightMouseDrag
                // marks the gesture as a drag.
                this.ContextMenu = null;
                _rightMouseDrag = true;
            }
        }

        /// <summary>
        /// 左键拖拽思维导图
        /// </summary>
        /// <param name="pt"></param>
        private void LeftRootNodeDragMapBack(Point pt)
        {
            //绘制中键滑动时的光标。
            Cursor = Cursors.Hand;
            // Same panning as RightDragMapBack but measured from clickPoint, and it leaves the
            // context menu flag state untouched apart from removing the menu.
            Vector offset = pt - clickPoint;           
            if (Math.Abs(offset.X) > 5 || Math.Abs(offset.Y) > 5)
            {
                double offsetX = ScrollView.HorizontalOffset - offset.X * this.Scale;
                double offsetY = ScrollView.VerticalOffset - offset.Y * this.Scale;
                ScrollToPoint(new Point(offsetX, offsetY));
                this.ContextMenu = null;
            }
        }

        /// <summary>
        /// 鼠标拖拽画板背景时的自动滚动
        /// </summary>
        /// <param name="scrollPoint"></param>
        private void DragAutoScroll(Point scrollPoint)
        {
            // Scroll step per move is 5 to 10 in the pointer's direction. Right of the viewport by
            // 60 gives 60/20=3, raised to 5; by 300 gives 15, capped at 10. Left or above, the
            // quotient is negative so Min yields it and Max lifts it to 5, giving a fixed step of
            // -5.
            double viewWidth = ScrollView.ViewportWidth;
            double viewHeight = ScrollView.ViewportHeight;
            Rect viewRect = new Rect(0, 0, viewWidth, viewHeight);//以scrollView的左上角为原点的可视区域
            //拖拽超出可视区域时，按一定速度自动滚动
            if (!viewRect.Contains(scrollPoint))
            {
                double dis_x = scrollPoint.X > 0 ? Math.Max(scrollPoint.X - viewWidth, 0) : scrollPoint.X;
                double dis_y = scrollPoint.Y > 0 ? Math.Max(scrollPoint.Y - viewHeight, 0) : scrollPoint.Y;

                double offset_x = dis_x == 0 ? 0 : dis_x / Math.Abs(dis_x) * Math.Max(Math.Min(10, dis_x / 20), 5);
                double offset_y = dis_y == 0 ? 0 : dis_y / Math.Abs(dis_y) * Math.Max(Math.Min(10, dis_y / 20), 5);

                SrollMove(offset_x, offset_y);
            }
        }

        /// <summary>
        /// Starts a node drag: records the node and its parent with FileModifyCheckManager, fills
        /// DraggingNodes, stores the grab offset and source position, clears hover, and sets
        /// isDragging so MindMap_MouseMove does not call it again during this gesture.
        /// </summary>
        private void NodeStartDraing(MindBaseNode node)
        {
            //ModifyCheck
            List<NodeModel> nodeList = new List<NodeModel>();
            NodeModel dragNode = node.NodeModel;
            NodeModel parentNode = dragNode.Parent;
            if (dragNode != null)
            {
                nodeList.Add(dragNode);
            }
            if (parentNode != null)
            {
                nodeList.Add(parentNode);
            }

            List<NodeModel> nodeCheckList = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModels(nodeList);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(dragNode?.MapModel, nodeCheckList);

            DraggingNodes = new List<MindBaseNode>();

            // Free layout drags the whole current selection; tree layout drags only the pressed
            // node, removing it and adding it back with its connecting line hidden if it is still
            // in DraggingNodes.
            if (m_isFreeLayout)
            {
                List<MindBaseNode> flnodes = this.CurrentSelectedNodes;
                DraggingNodes.AddRange(flnodes);
            }
            else
            {
                DraggingNodes.Add(node);
                RemoveNode(node);
                if (DraggingNodes.Contains(node))
                {
                    AddNode(node, true);
                    node.HideConnectLine();
                }
            }

            // With an empty selection in free layout nothing is dragged and isDragging stays
            // false, so the start is retried on the next move.
            if (DraggingNodes.Count == 0) return;
            var first = DraggingNodes.First();
            // OnNodeDraging subtracts DragOffset so the node keeps its grab position: click
            // (120,80) on a node at (100,60) gives (20,20), and a pointer at (200,150) places the
            // node at (180,130).
            DragOffset = clickPoint - first.Location;
            _dragNodeSourceLocation = first.Location;
            _sourceNodeIndex = first.GetNodeIndex();
            node.Hovered = false;
            HideNewBtn();
            CurrentHoveredNode = null;

            // Tree layout folds each dragged node; connect paths are redrawn here only in free
            // layout.
            var autoLayout = !m_isFreeLayout;
            if (!m_isFreeLayout)
            {
                foreach (var item in DraggingNodes)
                {
                    item.FoldSelf(autoLayout);
                }
            }
            if (!autoLayout)
            {
                RedrawConnectPath();
            }
            if (node is MindImageNode)
            {
                MindImageNode imageNode = node as MindImageNode;
                imageNode.HideAdorner();
                imageNode.ShowAdorner();
            }
            isDragging = true;
            freeLayoutHelper.updateMindMap(this);
        }

        /// <summary>
        /// 在自由布局模式下,当鼠标拖拽某一节点时(pt为当前鼠标的坐标)
        /// 在页面下绘制其他节点与被移动节点是否处于同一水平线或垂直线上
        /// </summary>
        ///
        private void OnNodeDraging(Point pt)
        {

            // Target location of the first dragged node; RenderLayoutGuideLine receives it by ref
            // and can change it while drawing alignment guides for a single free-layout node.
            Point offsetPoint = new Point(pt.X - DragOffset.X, pt.Y - DragOffset.Y);
            freeLayoutHelper.RemoveVisuallines();
            var draggingNodes = this.DraggingNodes;
            bool oneNode = draggingNodes.Count == 1;
            if (oneNode && m_isFreeLayout)
            {
                RenderLayoutGuideLine(ref offsetPoint);
            }
            int i = 0;
            Point backgroundOffset = new Point();
            if (m_isFreeLayout)
            {
                MindBaseNode first = draggingNodes[0];
                // All nodes move by one shared offset relative to the first node's current
                // location; each node may shrink it through CheckIfOffsetIsOutBorder before any of
                // them moves.
                backgroundOffset = new Point(offsetPoint.X - first.Location.X, offsetPoint.Y - first.Location.Y);
                foreach (var node in draggingNodes)
                {
                    node.CheckIfOffsetIsOutBorder(ref backgroundOffset);
                }
                foreach (var node in draggingNodes)
                {
                    node.UpdateRelativePositionWithOffset(backgroundOffset);
                    node.Render(true);
                    i++;
                }
                RedrawConnectPath();
            }
            else
            {
                if (oneNode)
                {
                    MindBaseNode node = draggingNodes[0];
                    // In tree layout only a single dragged node follows the pointer, stored as an
                    // offset from its DefaultPosition.
                    node.RelativePostion = new Point(offsetPoint.X - node.DefaultPosition.X, offsetPoint.Y - node.DefaultPosition.Y);
                    node.Render(true);

                    RenderBackground();
                }
            }

            // For multi-node drags clickPoint moves to the current point, so the next threshold
            // check and the mouse-up offset measure from here; a single node keeps the press
            // point.
            if (oneNode)
            {
                return;
            }
            clickPoint = pt;
        }


        /// <summary>
        /// 联系线拖拽
        /// </summary>
        /// <param name="line"></param>
        private void LineStartDrag(MindLine line, Point pt)
        {
            // The line becomes DraggingLine only when DragStart accepts the point; DragOffset is
            // passed by ref so the line can set it.
            if (line.DragStart(pt, ref this.DragOffset))
            {
                DraggingLine = line;
                // With several lines selected, starting a drag reduces the selection to
                // CurrentSelectedLine in a new list.
                if (CurrentSelectedLines.Count > 1 && CurrentSelectedLine != null)
                {
                    //解除其他连接线的选择态，当前选中的连接线设置为选择操作中选中的最后一条连接线
                    foreach (var item in CurrentSelectedLines)
                    {
                        if (item != CurrentSelectedLine)
                        {
                            item.UnSelect();
                        }
                    }
                    CurrentSelectedLines = new List<MindLine>();
                    CurrentSelectedLines.Add(this.CurrentSelectedLine);
                }
            }
        }
        private void LineDraging(Point pt)
        {
            if (DraggingLine == null) return;

            DraggingLine.DragMove(pt);
        }

        private void LineEndDrag(Point pt)
        {
            if (DraggingLine != null)
            {
                // DragEnd and any resulting flow chart node run inside one UndoMG transaction;
                // DragNewLine is captured before DragEnd is called.
                MapModel.UndoMG.RunActionInUndoTransaction(() =>
                {
                    try
                    {
                        bool newLine = DraggingLine.DragNewLine;
                        DraggingLine.DragEnd(pt);
                        // A new flow chart node is created at the drop point only for a newly
                        // dragged FlowChartLine whose line model has ePos 5.
                        if (newLine && DraggingLine.GetFlowChartLineModel().ePos == 5)
                        {
                            if (DraggingLine is FlowChartLine line)
                            {
                                NewFlowChartNode(line, pt);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                });
            }
            // Cleared whether or not a drag was active, so later calls are no-ops.
            DraggingLine = null;
        }

        private void LineCancelDrag()
        {
            if (DraggingLine != null)
                DraggingLine.DragCancel();
            DraggingLine = null;
        }

        /// <summary>
        /// 鼠标左键放开，统一逻辑
        /// 注意：不能在这里清除联系线的拖拽状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MindMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Root panning and the connector preview end and capture is released before the model
            // check, so they are undone even when the gesture is dropped.
            _leftMouseDragRootNode = false;
            ClearConnectorPreview();
            ReleaseMouseCapture();
            if (this._mapModelWhileMouseDown != this.MapModel)
            {
                resetMouseEventInfo();
                return;
            }
            if (m_isEditNodeHit && CurrentEditNode != null)
            {
                CurrentEditNode.TextEditor.OnMouseLeftButtonUp(e);
            }
            else if (m_isEditingLineText && CurrentEditLineTextBox != null)
            {
                CurrentEditLineTextBox.TextEditor.OnMouseLeftButtonUp(e);
            }
            else if (m_isFreeLayout && CurrentSelectedNodes.Count > 0 && CurrentSelectedNode != null)
            {
                if (this.DraggingNodes.Count == 0)//非拖动节点时松开鼠标
                {
                    if (!m_currentInitSelect)
                    {
                        CurrentSelectedNodes.Remove(CurrentSelectedNode);
                        CurrentSelectedNode.UnSelect();
                    }
                    if (justfyNodeSelected(CurrentSelectedNode))
                    {
                        NodeSelectedChanged?.Invoke(CurrentSelectedNodes);
                    }
                }
            }
            // ModifyDragStart
            Point mousePoint = e.GetPosition(sender as IInputElement);

            // Called on every release; it does nothing when no line is being dragged.
            LineEndDrag(mousePoint);

            // The line-text drag is ended only when the release is not for line-label editing.
            if (!m_isEditingLineText)
                LineTextDragEnd(mousePoint);

            MouseEndMindRect();
            ClickAtFlowChartButtonUp(FlowChartButton);
            FlowChartButton = null;
            // These flags are reset before the mouse-up hit test so it sees the gesture as
            // finished.
            m_currentInitSelect = false;
            LoadMultiSelectState();
            m_isEditNodeHit = false;
            isLeftMouseCap = false;
            isResizing = false;
            var mapNodePro = DatabaseType == DatabaseType.MapNodeProperty;
            // Resize ends, like HandleMouseUpNodeEvent, only apply in the MapNodeProperty database
            // type.
            if (mapNodePro)
            {
                if (currentResizeAdnorer != null)
                {
                    ((MindImageNode)currentResizeAdnorer.Tag).EndResize();
                    currentResizeAdnorer = null;
                }
                if (resizeNode != null)
                {
                    resizeNode.EndResize();
                    resizeNode = null;
                }
            }

            RunHitTest(MouseUpCallBack, mousePoint);


            // After a rubber-band selection LastMousePoint becomes the square's top-left;
            // otherwise it becomes the release point unless both axes moved at least 5, so a
            // release offset of (10,2) still updates it.
            if (selectionSquare != null)
            {
                RemoveVisual(selectionSquare);
                LastMousePoint = selectionSquareTopLeft;
                selectionSquare = null;
            }
            else
            {
                Vector offset = mousePoint - this.clickPoint;//计算偏移量
                if (Math.Abs(offset.X) >= 5 && Math.Abs(offset.Y) >= 5)
                {
                }
                else
                {
                    this.LastMousePoint = mousePoint;
                }
            }

            if (mapNodePro)//节点属性才响应鼠标抬起事件
            {
                HandleMouseUpNodeEvent();
                MapLeftMouseUp?.Invoke();
            }
        }
        private void HandleMouseUpNodeEvent()
        {
            // Runs inside DataTransactionChangeAction; any exception is logged and not rethrown.
            // It ends a rubber-band selection, finishes a node drag through StopDragging and
            // clears move state before handling Ctrl+click links.
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                try
                {
                    if (_leftMouseDragWithoutNode)
                    {
                        _leftMouseDragWithoutNode = false;
                        isMultiSelecting = false;
                    }

                    if (DraggingNodes.Count > 0)//完成节点拖动
                    {
                        StopDragging();
                    }

                    ClearMouseMoveState();

                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (m_tempLinkInfo != null)
                        {
                            // A node-id link takes precedence: editing ends and NodeLinkGotoEvent
                            // receives the id.
                            if (!string.IsNullOrEmpty(m_tempLinkInfo.LinkNodeId))
                            {
                                EndEditNode(true);
                                NodeLinkGotoEvent?.Invoke(m_tempLinkInfo.LinkNodeId);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(m_tempLinkInfo.LinkUri))
                                {
                                    string linkString = m_tempLinkInfo.LinkUri;
                                    bool IsCanGo = false;
                                    try
                                    {
                                        // A failed start sets IsCanGo to true, and that value is
                                        // passed to IsLostCurrentLink.
                                        System.Diagnostics.Process.Start(linkString);
                                    }
                                    catch (Exception ex)
                                    {
                                        IsCanGo = true;
                                        Infrastructure.Log.Logger.LogException("打开节点超链接时出错！", ex);
                                    }
                                    IsLostCurrentLink(IsCanGo);
                                    EndEditNode(true);
                                }
                                else
                                {
                                    // With neither a node id nor a URI, the link info is dropped,
                                    // the cursor restored and focus returned to the map.
                                    IsLostCurrentLink(true);
                                    m_tempLinkInfo = null;
                                    Cursor = Cursors.Arrow;
                                    this.Focus();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Infrastructure.Log.Logger.LogException("鼠标抬起内部逻辑出错！", ex);
                }
            });

        }
        #endregion
    }
}
