/*
 * Routes mouse clicks on the map canvas to handlers chosen by the type of visual that a hit test
 * returns, and keeps the shared selection state for nodes, lines and line texts in the fields
 * CurrentSelectedNodes, CurrentSelectedLines, CurrentSelectedLine and CurrentSelectedLineText.
 * Single and double clicks only select, edit or drag when DatabaseType is CloudDatabase; otherwise
 * a single click reacts only to a VisualButton, and a double click on a node can show a warning.
 * Flow chart lines depend on call order: ClickAtFlowChartButtonDown stores the button and its
 * parent node, and ClickAtFlowChartButtonDraging then reads them. Line text dragging follows the
 * same pattern: ClickAtChartLineTextBox sets DraggingLineText, LineTextDraging moves it and
 * LineTextDragEnd releases it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other.Customize;
using ELLEDEX.MapLibrary.Visualize;
using ELLEDEX.Mind.FormulaLib.Controls;
using MM.UI.Commons;
using Microsoft.Win32;
using Newtonsoft.Json;
using PList;
using Point=System.Windows.Point;

namespace ELLEDEX.MapLibrary.Map
{
    /// <summary>
    /// MindMap
    /// </summary>
    public partial class MindMap : IKeyboardOwner
    {
        #region 公共函数

        /// <summary>
        /// 单左键点击回调函数
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private HitTestResultBehavior singleClickCallback(HitTestResult result)
        {
            // Clears the per-click state first so nothing from the previous click survives;
            // preFoldNode is set again only when a fold button is hit.
            CurrentSelectedNode = null;
            preFoldNode = null;
            // Selecting, dragging and creating are only allowed for a cloud database; any other
            // database type reaches only the VisualButton branch below.
            bool isRequirePermission = (DatabaseType == DatabaseType.CloudDatabase);
            DependencyObject hitedObject = result.VisualHit;

            //不是命中的LineText，不会有选择态
            if (!(hitedObject is LineTextBox))
            {
                // A click on anything except a line text drops the line text selection, so at most
                // the clicked text can stay selected.
                this.UnselectAllLineText();
            }

            // GetType() compares the exact runtime type, so a type derived from VisualButton takes
            // this branch and not the VisualButton one below.
            if (isRequirePermission == true && hitedObject.GetType() != typeof(VisualButton))
            {
                // isLeftMouseCap lets ClickAtLine start dragging the line it selects.
                isLeftMouseCap = true;

                //聚合当前点的上下文单元格，避免的找不到被击中的node
                if (hitedObject == this.ConnectorLayer && _preCreateConnector>0)
                {
                    var nodes=new List<MindBaseNode>();
                    GetPointNodes(Mouse.GetPosition(this),nodes);
                    if(nodes.Count==1) hitedObject =nodes[0];
                }

                MindBaseNode node = hitedObject as MindBaseNode;
                if (node != null)
                {
                    ClickAtNodeArea(node);
                }
                else if (_preCreateConnector > 0 && CurrentHoveredNode != null)
                {
                    ClickAtNodeArea(CurrentHoveredNode);
                }
                else//处理节点之外的情况，创建连接线后点击节点之外的地方需要清理预显示
                {
                    // Any click that does not land on a node ends a pending connector preview.
                    this.ClearConnectorPreview();
                    // The checks below run in a fixed order and the first matching type wins; when
                    // nothing matches, the click counts as a click on blank map area.
                    if (hitedObject.GetType() == typeof(VisualAdorner))
                    {
                        VisualAdorner adorner = hitedObject as VisualAdorner;
                        ClickAtAdornerArea(adorner);
                    }
                    else
                    {
                        MindLine line = hitedObject as MindLine;
                        if (line != null)
                        {
                            ClickAtLine(line);
                        }
                        else
                        {
                            // A line's drag handle is treated like the line itself.
                            MindLineDragBase dragbase = hitedObject as MindLineDragBase;
                            if (dragbase != null)
                            {
                                ClickAtLine(dragbase.Line);
                            }
                            else
                            {
                                ChartVisualButton vchart = hitedObject as ChartVisualButton;
                                if (vchart != null)
                                {
                                    this.ClickAtFlowChartButtonDown(vchart);
                                }
                                else
                                {
                                    LineTextBox lineText = hitedObject as LineTextBox;
                                    if (lineText != null)
                                    {
                                        ClickAtChartLineTextBox(lineText);
                                    }
                                    else
                                    {
                                        MindBracket mindBracket = hitedObject as MindBracket;
                                        if (mindBracket != null)
                                        {
                                            ClickAtChartBracket(mindBracket);
                                        }
                                        else
                                        {
                                            MindRect mindRect = hitedObject as MindRect;
                                            if (mindRect != null)
                                            {
                                                ClickAtMindRect(mindRect);
                                            }
                                            else
                                            {
                                                // Blank area: clears every selection and starts a
                                                // selection rectangle.
                                                ClickAtMapArea();
                                            }
                                        }
                                    }
                                }

                            }

                        }
                    }

                }

            }
            else if (hitedObject.GetType() == typeof(VisualButton))
            {
                VisualButton visualBtn = hitedObject as VisualButton;
                ClickAtVisualButtonArea(visualBtn);
                // The preview is cleared after the button handler, so a fold or formula button
                // also ends connector creation.
                this.ClearConnectorPreview();
            }
            
            // Stop ends the hit test after this first result, so each click is handled once.
            return HitTestResultBehavior.Stop;
        }


        #region 流程图节点的点击

        /// <summary>
        /// Stores the pressed chart button and the current flow chart node;
        /// ClickAtFlowChartButtonDraging reads both, so this call must come first.
        /// </summary>
        public void ClickAtFlowChartButtonDown(ChartVisualButton chartButton)
        {
            this.FlowChartButton = chartButton;
            this.FlowChartParentNode = this.FlowChartManager.CurrentNode;
        }

        /// <summary>
        /// 在流程图节点的DragButton互引导拖线创建流程图线
        /// </summary>
        public void ClickAtFlowChartButtonDraging(Point pt)
        {
            // The list is indexed by (int)FlowChartButton.Orient, so its order has to match the
            // enum values; for example, an Orient value of 1 picks CenterLeft as the start point.
            List<PointInNodeType> lineorts = new List<PointInNodeType>();
            lineorts.Add(PointInNodeType.BottomCenter);     //Top
            lineorts.Add(PointInNodeType.CenterLeft);       //Right
            lineorts.Add(PointInNodeType.TopCenter);        //Bottom
            lineorts.Add(PointInNodeType.CenterRight);      //Left 
            // None is used when no button is stored, for example when a drag is repeated after the
            // button was cleared below.
            var startortType = PointInNodeType.None;

            if (this.FlowChartButton != null)
            {
                startortType = lineorts[(int)this.FlowChartButton.Orient];
            }
            
            // The new line starts at FlowChartParentNode and follows the pointer at pt.
            MindLine dragline = this.FlowChartParentNode.NewFlowChartLine(pt, startortType);
            this.CurrentSelectedLine = dragline;
            // The line goes into both the primary and the list selection so the later unselect
            // helpers release it.
            this.CurrentSelectedLines.Add(this.CurrentSelectedLine);
            // The line is marked as a newly dragged line before dragging starts.
            dragline.DragNewLine = true;
            dragline.Select(pt);
            LineStartDrag(dragline, pt);
            // The button is cleared so that a drag without a new button press gets a None start
            // point.
            this.FlowChartButton = null;
        }

        /// <summary>
        /// 流程图在位新建节点
        /// </summary>
        public void ClickAtFlowChartButtonUp(ChartVisualButton chartButton, MMBorderType borderType = MMBorderType.None)
        {
            // A null button only resets the chart buttons around the current node.
            if(chartButton == null)
            {
                FlowChartManager?.ConfigChartButtons(null);
                return;
            }

            ChartButtonType btype = chartButton.ButtonType;
            if (btype == ChartButtonType.None)
            {
                return;
            }

            // The button's orientation is saved before the node is created from it.
            this._CreatOrient = chartButton.Orient;
            MindBaseNode parNode = FlowChartManager?.CurrentNode;
            if (parNode != null)
            {
                this.NewTextNode(parNode, false, false, borderType);
            }

            // The chart buttons are reset after every real button, whether or not a parent node
            // existed.
            FlowChartManager?.ConfigChartButtons(null);
        }

        /// <summary>
        /// 在指定位置新建节点(没有连接线)
        /// </summary>
        /// <param name="centerPoint"></param>
        public void NewFlowChartNode(Point centerPoint, MMBorderType borderType)
        {
            // Does nothing unless the map is a flow chart.
            if (this.IsFlowChart() == false)
            {
                return;
            }

            // Exactly one selected node becomes the previous node for the new one; no selection or
            // several selected nodes leave it null.
            if (this.CurrentSelectedNodes != null && this.CurrentSelectedNodes.Count == 1)
            {
                this.FlowChartManager.CurrentNode = this.CurrentSelectedNodes[0];//获取前一个节点
            }
            else
            {
                this.FlowChartManager.CurrentNode = null;
            }
            // No parent node is passed, so the node is placed at centerPoint.
            this.NewTextNode(null, false, false, borderType, centerPoint);
            FlowChartManager?.ConfigChartButtons(null);
        }

        #endregion


        /// <summary>
        /// 在指定节点添加批注
        /// </summary>
        /// <param name="mbn"></param>
        public void PopupCommentWindowForNode(MindBaseNode mbn = null)
        {
            // When no node is passed, the current normal node is used; only a MindNormalNode can
            // carry a comment.
            if (mbn == null)
            {
                mbn = GetCurrentNormalNode();
            }
            MindNormalNode node = mbn as MindNormalNode;
            if (node == null) return;
            // Any popup open on the node is closed before the comment window opens.
            node.PopupClose();

            // The window is seeded with the existing comment text, and the text it returns is
            // written back through AddComment.
            CommentPopupWindow.PopupWindow(node.NodeModel.comment,node,str=>node.AddComment(str));
        }


        /// <summary>
        /// 删除节点批注
        /// </summary>
        /// <param name="mbn"></param>
        public void RemoveComment(MindBaseNode mbn = null)
        {
            if (mbn == null)
            {
                mbn = GetCurrentNormalNode();
            }
            MindNormalNode node = mbn as MindNormalNode;
            if (node == null) return;
            node.PopupClose();
            node.RemoveComment();
            // Removing a comment marks the map as modified.
            node.Map.UpdateMapModifyState();
        }

        /// <summary>
        /// 为节点设置能力塔图钉
        /// </summary>
        /// <param name="icon"></param>
        private void SettingRankForNode(IconVisual icon)
        {
            // The icon location is converted to main window coordinates so the rank popup opens
            // next to the icon.
            Point barOrigin = this.ConvertPointToMainWindow(icon.Location);
            RankPop.ShowInPosition(this, barOrigin, icon.Kind, icon.VisualRankName, (iconName) =>
            {
                var node = icon.Node as MindNormalNode;
                // The chosen rank is applied only when the icon belongs to a MindNormalNode.
                if (node != null) node.OnIconSelectedChanged(icon.Kind, iconName);
            });
        }

        /// <summary>
        /// 点击地图空白处
        /// </summary>
        private void ClickAtMapArea()
        {
            // A click on blank area drops every selection before the rubber band starts.
            this.UnselectAllLines();
            this.UnselectAllNodes();
            this.UnselectAllLineText();

            if (MapLeftMouseDown != null)
            {
                MapLeftMouseDown();
            }

            // Any earlier selection rectangle visual is removed so that only one exists.
            if (selectionSquare != null)
            {
                RemoveVisual(selectionSquare);
            }

            selectionSquare = new DrawingVisual();
            AddVisual(selectionSquare);
            // The rectangle is anchored at the click point, and _leftMouseDragWithoutNode tells
            // the drag code that no node is being moved.
            selectionSquareTopLeft = clickPoint;
            _leftMouseDragWithoutNode = true;
        }


        /// <summary>
        /// 取消选中当前节点
        /// </summary>
        private void UnselectAllNodes()
        {
            // Every selected node is unselected, then the list is replaced with a new empty one
            // rather than cleared.
            foreach (MindBaseNode node in this.CurrentSelectedNodes)
            {
                node.UnSelect();
            }

            this.CurrentSelectedNodes = new List<MindBaseNode>();
            // Listeners receive the new empty list.
            if (NodeSelectedChanged != null)
            {
                NodeSelectedChanged(CurrentSelectedNodes);
            }
        }

        /// <summary>
        /// 取消当前选中的线
        /// </summary>
        private void UnselectLine()
        {
            // Only the primary line is released; other entries in CurrentSelectedLines stay
            // selected.
            if (CurrentSelectedLine != null)
            {
                if (CurrentSelectedLines.Contains(CurrentSelectedLine))
                {
                    CurrentSelectedLines.Remove(CurrentSelectedLine);
                }
                CurrentSelectedLine.UnSelect();
                CurrentSelectedLine = null;
            }
        }


        /// <summary>
        /// 取消全部的选中状态
        /// </summary>
        public void UnselectAll()
        {
            UnselectAllLines();
            UnselectAllNodes();
            UnselectAllLineText();
        }

        public void UnselectAllLineText()
        {
            // Only LineTextBox children of the text layer that are selected get UnSelect.
            var children = this.TextLayer.Children;
            if(children.Count > 0)
            {
                foreach(var item in children)
                {
                    var lineText = item as LineTextBox;
                    if(lineText != null)
                    {
                        if(lineText.IsSelected == true)
                        {
                            lineText.UnSelect();
                        }
                    }
                }
            }

            this.CurrentSelectedLineText = null;
        }

        /// <summary>
        /// 取消其他线条的选中状态(默认全部取消)
        /// </summary>
        private void UnselectAllLines()
        {
            // Every line in the list is unselected, then both the list and the primary line are
            // reset.
            foreach (MindLine lineItem in CurrentSelectedLines)
            {
                lineItem.UnSelect();

            }
            CurrentSelectedLines = new List<MindLine>();
            CurrentSelectedLine = null;
        }

        /// <summary>
        /// 取消某条线条的选中状态
        /// </summary>
        /// <param name="unselctLine"></param>
        public void UnselectLine(MindLine unselctLine)
        {
            if (CurrentSelectedLines == null)
            {
                return;
            }

            // The loop breaks right after Remove; going on would change the list during foreach
            // and throw. CurrentSelectedLine is not changed here.
            foreach (MindLine connectorLine in CurrentSelectedLines)
            {
                if (unselctLine == connectorLine)
                {
                    connectorLine.UnSelect();
                    CurrentSelectedLines.Remove(connectorLine);
                    break;
                }
            }
        }

        /// <summary>
        /// 获取核心主题的连接线线型 --需要适配皮肤
        /// </summary>
        /// <param name="node"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public MMLineType GetLineTypeIncludeSkin(MindBaseNode node = null, MindLine line = null)
        {
            // A value of -1 means the node or line has no line type of its own, so the skin
            // supplies one: classicRootLineType for RightOriented layouts, and rootNodelineType
            // for every other layout.
            MMLineType lineType = GetLineType(node, line);
            if ((int)lineType == -1)
            {
                if (MapModel.LayoutType == PageLayoutType.RightOriented)
                {
                    lineType = (MMLineType)Skin.classicRootLineType;
                }
                else
                {
                    lineType = (MMLineType)Skin.rootNodelineType;
                }
            }
            return lineType;
        }

        /// <summary>
        /// 判断是否是被折叠的节点
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static bool isParentNodeFolded(MindBaseNode node)
        {
            // Walks up through the ancestors and returns true as soon as any ancestor is folded;
            // the node's own Folded flag is not checked.
            while (node.ParentNode != null)
            {
                if (node.ParentNode.Folded)
                {
                    return true;
                }
                node = node.ParentNode;
            }
            return false;
        }

        /// <summary>
        ///  选择所有的有连接线又被选中的节点
        /// </summary>
        /// <param name="selectedNodes"></param>
        void SelectAllLines(List<MindBaseNode> selectedNodes)
        {
            // Works on one level only: for each node that has attached lines and no folded
            // ancestor, its lines are added and selected once. Floating theme nodes are skipped.
            foreach (MindBaseNode node in selectedNodes)
            {
                if (node.AttachLines != null && !isParentNodeFolded(node))
                {
                    foreach (var connectorLine in node.AttachLines)
                    {
                        if (!CurrentSelectedLines.Contains(connectorLine)&&!node.NodeModel.IsFloatingTheme)
                        {                            
                            CurrentSelectedLines.Add(connectorLine);
                            // Selects with the point (-1, -1) instead of a real click point.
                            connectorLine.Select(new Point(-1, -1));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 递归选择所有的与节点有连接关系的线条
        /// </summary>
        /// <param name="selectedNodes"></param>
        void RecursionSelectAllLines(List<MindBaseNode> selectedNodes)
        {
            // Same as SelectAllLines but also descends into ChildNodes. A node with null
            // AttachLines or a folded ancestor does not recurse, and its children would have that
            // folded ancestor too.
            if (selectedNodes.Count > 0)
            {
                foreach (MindBaseNode node in selectedNodes)
                {
                    if (node.AttachLines != null && !isParentNodeFolded(node))
                    {
                        foreach (var connectorLine in node.AttachLines)
                        {
                            if (!CurrentSelectedLines.Contains(connectorLine) && !node.NodeModel.IsFloatingTheme)
                            {
                                CurrentSelectedLines.Add(connectorLine);
                                connectorLine.Select(new Point(-1, -1));
                            }
                        }
                        RecursionSelectAllLines(node.ChildNodes);
                    }
                }
            }
        }

        /// <summary>
        /// 选择某条线
        /// </summary>
        /// <param name="mindLine"></param>
        public void SelectLine(MindLine mindLine, Point pt)
        {
            // Selecting the current primary line again does not call Select a second time.
            if (CurrentSelectedLine != mindLine)
            {
                CurrentSelectedLine = mindLine;
                if (!CurrentSelectedLines.Contains(CurrentSelectedLine))
                {
                    CurrentSelectedLines.Add(CurrentSelectedLine);
                }
                mindLine.Select(pt);
            }

            // When the clicked line's cap node is the hovered node, that hover is removed so the
            // node does not stay highlighted.
            if (CurrentHoveredNode != null && CurrentHoveredNode == mindLine.GetCapNode())
            {
                CurrentHoveredNode.UnHover();
                CurrentHoveredNode = null;
            }
        }

        /// <summary>
        /// 单击线条
        /// </summary>
        /// <param name="mindLine"></param>
        private void ClickAtLine(MindLine mindLine)
        {
            // With multi-select, clicking a line toggles it in the list with the point (-1, -1);
            // the primary line is left as it was, and listeners are told again about the node
            // selection.
            if (isMultiSelecting)
            {
                if (CurrentSelectedLines.Contains(mindLine))
                {
                    CurrentSelectedLines.Remove(mindLine);
                    mindLine.UnSelect();
                }
                else
                {
                    CurrentSelectedLines.Add(mindLine);
                    mindLine.Select(new Point(-1, -1));
                }

                if (NodeSelectedChanged != null)
                {
                    NodeSelectedChanged(CurrentSelectedNodes);
                }
            }
            else
            {
                // Single select: another line replaces the primary line, and all nodes are
                // unselected so only the line stays selected.
                if (CurrentSelectedLine != mindLine)
                {
                    UnselectLine();
                    SelectLine(mindLine, clickPoint);
                }

                UnselectAllNodes();
            }

            // A drag starts only when a primary line exists and the single click path set
            // isLeftMouseCap; with multi-select this may be a line selected earlier.
            if (CurrentSelectedLine != null && isLeftMouseCap)
            {
                this.LineStartDrag(CurrentSelectedLine, clickPoint);
            }
        }


        /// <summary>
        /// 单击节点区域
        /// </summary>
        /// <param name="node"></param>
        private void ClickAtNodeArea(MindBaseNode node)
        {
            // A click inside the node being edited only sets m_isEditNodeHit and returns, so
            // editing continues and the selection is not touched.
            if (CurrentEditNode != null)
            {
                if (node == CurrentEditNode)
                {
                    m_isEditNodeHit = true;
                    return;
                }
            }

            CurrentSelectedNode = node;

            // In connector mode, when one other node is selected, a connect line is drawn from
            // that node to the clicked one.
            if (_preCreateConnector>0)
            {
                if (CurrentSelectedNodes.Count == 1 && CurrentSelectedNodes[0] != node)
                {
                    CurrentSelectedNodes[0].NewConnectLine(node);
                }
            }

            // The node is taken out of the node layer and added again before any selection change.
            this.RemoveNodeFromNodeLayer(node);
            this.AddNodeToNodeLayer(node);

            //MindBaseNode对象没有实现IVisualAdornerClient
            if(node is MindImageNode)
            {
                // The image node's adorner is hidden and shown again for this node.
                MindImageNode imageNode = node as MindImageNode;
                imageNode.HideAdorner();
                imageNode.ShowAdorner();
            }

            if (node != null)
            {
                node.OnClick();
            }

            // Free layout: m_currentInitSelect records whether the node was selected before the
            // click, and an already selected node does not pass through selection again, so a
            // multi-node selection survives the click.
            if (m_isFreeLayout)
            {
                m_currentInitSelect = node.Selected;
                if (!CurrentSelectedNodes.Contains(node))
                {
                    ClickToSelectNode(node);
                }
            }
            else
            {
                ClickToSelectNode(node);
            }


            if (node is MindNormalNode)
            {
                MindNormalNode normalNode = node as MindNormalNode;
                Point mp = Mouse.GetPosition(this);
                // The mouse position is made relative to the node's Location to test the edge
                // areas; for example, mouse (150, 80) and location (100, 60) give (50, 20).
                Vector hitVector = mp - node.Location;
                Point hitPoint = new Point(hitVector.X, hitVector.Y);
                bool isLeft = false;
                if (normalNode.LeftEdgeArea.Contains(hitPoint))
                {
                    isResizing = true;
                    resizeNode = normalNode;
                }
                else if (normalNode.RightEdgeArea.Contains(hitPoint))
                {
                    // A hit in the right edge area passes isLeft = true to StartResize; a hit in
                    // the left edge area passes false.
                    isLeft = true;
                    isResizing = true;
                    resizeNode = normalNode;
                }
                // StartResize gets the mouse position in map coordinates.
                if (resizeNode != null)
                {
                    resizeNode.StartResize(mp, isLeft);
                }
            }
        }


        /// <summary>
        /// 选择节点
        /// </summary>
        /// <param name="node"></param>
        private void ClickToSelectNode(MindBaseNode node)
        {
            // justfyNodeSelected decides the selection; listeners are notified only when it
            // returns true.
            if (justfyNodeSelected(node)&&NodeSelectedChanged!=null)
            {
                NodeSelectedChanged(CurrentSelectedNodes);
            }
        }


        /// <summary>
        /// 点击图片调整大小区域
        /// </summary>
        /// <param name="visualAdorner"></param>
        private void ClickAtAdornerArea(VisualAdorner visualAdorner)
        {
            // Only adorners whose Tag is a MindImageNode start a resize; the adorner is kept in
            // currentResizeAdnorer for the drag that follows.
            if (visualAdorner.Tag != null && visualAdorner.Tag is MindImageNode)
            {
                MindImageNode imageNode = visualAdorner.Tag as MindImageNode;
                currentResizeAdnorer = visualAdorner;
                isResizing = true;
                imageNode.StartResize(Mouse.GetPosition(this),visualAdorner);
                HideNewBtn();
            }
        }

        /// <summary>
        /// 判断是否点击的是VisualButton并做出响应
        /// </summary>
        /// <param name="visualBtn"></param>
        // 点击节点区域外的按钮，VisualButton,是DrawingVisual，不继承UIElement,FrameworkElement
        private void ClickAtVisualButtonArea(VisualButton visualBtn)
        {
            // A VisualButton is a DrawingVisual, so its Tag carries the owning node.
            if (visualBtn.Tag == null)
            {
                return;
            }
            object btnTag = visualBtn.Tag;
            if (btnTag is MindBaseNode)
            {
                MindBaseNode node = btnTag as MindBaseNode;
                //折叠/展开按钮
                if (visualBtn == node.FoldedBtn)
                {
                    // The fold button is only recorded here; nothing is folded or unfolded in this
                    // method.
                    preFoldNode = node;
                }
                else if (visualBtn == node.FormulaBtn)
                {
                    // The formula button inserts an empty LaTeX entry at position 0 into the node
                    // being edited and then opens the formula keyboard.
                    CurrentEditNode.InsertLatex("", 0);
                    OpenFormulaKeyboard();
                }
            }
        }


        /// <summary>
        /// 点击括号框
        /// </summary>
        /// <param name="bracket"></param>
        private void ClickAtChartBracket(MindBracket bracket)
        {
            //思维图时
            if (bracket != null && bracket.BracketNode != null)
            {
                // Clicking a bracket selects its bracket node, and listeners are notified as for
                // any other node.
                MindBracketNode bracketNode = bracket.BracketNode;
                this.ClickToSelectNode(bracketNode);
            }

        }


        /// <summary>
        /// 流程图-流程图线上的文字
        /// </summary>
        /// <param name="lineText"></param>
        private void ClickAtChartLineTextBox(LineTextBox lineText)
        {
            // A second click on the text that is already selected flags editing; any other text
            // becomes the selected one.
            if (CurrentSelectedLineText != null && lineText == CurrentSelectedLineText)
            {
                m_isEditingLineText = true;
            }
            else
            {
                lineText.Select();
                CurrentSelectedLineText = lineText;
            }

            // DragStart decides whether the click starts a drag; only then are the start point and
            // DraggingLineText recorded for LineTextDraging.
            if (lineText != null && lineText.DragStart(clickPoint))
            {
                lineText.DraggingStartPoint = clickPoint;
                DraggingLineText = lineText;
            }

            // Hover on a line text ends once it is clicked.
            if (CurrentHoverLineText != null)
            {
                CurrentHoverLineText.UnHover();
                CurrentHoverLineText = null;
            }
        }

        /// <summary>
        ///拖动连线文字
        /// </summary>
        /// <param name="pt"></param>
        private void LineTextDraging(Point pt)
        {
            // Moves nothing unless ClickAtChartLineTextBox started a drag.
            if (DraggingLineText == null)
            {
                return;
            }
            DraggingLineText.DragMove(pt);
        }

        /// <summary>
        /// 停止连接线文字拖动
        /// </summary>
        /// <param name="pt"></param>
        private void LineTextDragEnd(Point pt)
        {
            if (DraggingLineText != null)
            {
                DraggingLineText.DragEnd(pt);
            }
            // DraggingLineText is cleared in every case, so the next move does not drag.
            DraggingLineText = null;

        }


        /// <summary>
        /// 双击鼠标事件
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private HitTestResultBehavior doubleClickCallback(HitTestResult result)
        {
            // Both edit-hit flags are reset at the start of every double click and set again only
            // by the branches below.
            bool isRequirePermission = (DatabaseType == DatabaseType.CloudDatabase);
            m_isEditNodeHit = false;
            m_isEditingLineText = false;

            // Shows the double-click tip before the hit is examined.
            ShowTip?.Invoke("双击画布！", "");

            if (isRequirePermission)
            {
                DependencyObject hitedObject = result.VisualHit;
                if (hitedObject is MindBaseNode)
                {
                    MindBaseNode mindBaseNode = hitedObject as MindBaseNode;

                    // A double click inside the node being edited keeps editing; any other node
                    // raises NodeDoubleClick.
                    if (mindBaseNode == CurrentEditNode)
                    {
                        m_isEditNodeHit = true;
                    }
                    else
                    {
                        NodeDoubleClick?.Invoke(mindBaseNode);
                    }
                    // The background is redrawn only for nodes that have a parent.
                    if (mindBaseNode.ParentNode != null)
                    {
                        RenderBackground();
                    }
                }
                else if (hitedObject is FlowChartLine || hitedObject is MindConnectLine)//流程图连线
                {
                    MindLine line = hitedObject as MindLine;
                    var lineText = line.LineText;

                    // A double click on a line opens the editor only when its text is empty;
                    // existing text is edited by double clicking the text box itself.
                    if (String.IsNullOrEmpty(lineText.Text))
                    {
                        this.EnterTextEditor(lineText);             //编辑文字
                        line.Render(null);
                    }
                }
                else if (hitedObject is FlowChartLineDrag)//流程图线上--连线文本编辑器
                {
                    // A flow chart drag handle stands for its line, and only a FlowChartLine owner
                    // is handled.
                    FlowChartLine line = (hitedObject as FlowChartLineDrag).Line as FlowChartLine;
                    if (line != null)
                    {
                        LineTextBox lineText = line.LineText;
                        if (string.IsNullOrEmpty(lineText.Text))
                        {
                            EnterTextEditor(lineText);
                        }
                    }
                }
                else if (hitedObject is LineTextBox)//进入文字编辑状态
                {
                    LineTextBox lineText = hitedObject as LineTextBox;
                    EnterTextEditor(lineText);
                }
            }
            else
            {
                DependencyObject hitedObject = result.VisualHit;
                // Without a cloud database, a double click on a node warns that a preview cannot
                // be edited, except when IsTeacher is true.
                if (!IsTeacher && hitedObject is MindBaseNode)
                {
                    this.ShowWarning(LanguageHelper.GetValue("CannotEdited"), LanguageHelper.GetValue("PreviewCannotEdited"));
                }
            }

            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// 连线文字编辑状态
        /// </summary>
        /// <param name="lineText"></param>
        private void EnterTextEditor(LineTextBox lineText)
        {
            // A text that is already being edited only sets the flag, so editing is not restarted.
            if (lineText.OnEditing==true)
            {
                m_isEditingLineText = true;
            }
            else
            {
                BeginEditLineText(lineText);
            }
            // Entering the editor cancels any line text drag.
            this.DraggingLineText = null;
        }

        #endregion

        #region 节点编辑状态函数
        /// <summary>
        /// 编辑近指定的连线文字
        /// </summary>
        /// <param name="lineTextBox"></param>
        private void BeginEditLineText(LineTextBox lineTextBox)
        {
            if(lineTextBox == null)
            {
                return;
            }

            // The cursor is set to an arrow while the line text is edited.
            this.Cursor = Cursors.Arrow;
            this.CurrentEditLineTextBox = lineTextBox;
            if (lineTextBox.OnEditing == false)
            {
                lineTextBox.StartEdting();
            }

            // Focus returns to the map so that typing reaches the edited text.
            this.SetFocus();
        }


        /// <summary>
        /// 结束当前节点的编辑状态
        /// </summary>
        public void EndEditLineText(bool needFocus = true)
        {
            // Does nothing when no line text is being edited; otherwise it ends editing and clears
            // CurrentEditLineTextBox.
            if (CurrentEditLineTextBox == null)
            {
                return;
            }
            this.CurrentEditLineTextBox.EndEditing();
            this.CurrentEditLineTextBox = null;
        }

        #endregion
    }
}
