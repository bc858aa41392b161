/*
 * Handles mouse-up and mouse-move hit tests on the mind map canvas, and builds the menus and
 * tooltips that follow from them. Both hit-test callbacks branch on the runtime type of the visual
 * that was hit: node buttons, the shared new-node and more buttons, icons, lines, brackets,
 * adorners and flow-chart buttons. They share hover state through CurrentHoveredNode,
 * CurrentHoveredLine, CurrentHoverLineText, CurrentHoverBracket and m_tempLinkInfo. The mouse-move
 * path clears or replaces that state on each call, so every visual is un-hovered before another
 * one takes over. Link and button tooltips run on one-shot System.Threading timers whose callbacks
 * hand their work to the Dispatcher. Clearing text attributes runs inside an undo transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Input;
using System.Windows.Threading;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Infrastructure.Manager;
using Rect = System.Windows.Rect;
using WPFRectangle = System.Windows.Shapes.Rectangle;
using System.Threading;
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using System.Windows.Documents;
using ELLEDEX.MapLibrary.Line;
using System.Windows.Markup;
using ELLEDEX.MapLibrary.Other.visual;
using ELLEDEX.MapLibrary.Bracket;
using System.Drawing.Imaging;
using ELLEDEX.MapLibrary.Visualize;
using ELLEDEX.Business.Repository;
using System.Windows.Interop;
using ELLEDEX.MapLibrary.FlowChart;
using Clipboard = System.Windows.Clipboard;
using System.Windows.Documents.DocumentStructures;
using System.Windows.Shapes;
using MM.UI.Commons;
using PList;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {

        #region 实现contextmennu

        #region Mouse Functions

        /// <summary>
        /// Hit-test callback for mouse-up; every path returns Stop, so only the first visual
        /// reported by the hit test is handled. The VisualButton check compares exact types, so an
        /// instance of a class derived from VisualButton skips this branch and goes to the
        /// IconVisual/VisualComment/MindBaseNode checks below.
        /// </summary>
        private HitTestResultBehavior MouseUpCallBack(HitTestResult result)
        {
            var vsl = result.VisualHit;
            if (vsl.GetType() == typeof(VisualButton))
            {
                var btn = vsl as VisualButton;

                // Buttons that belong to a node carry that node in Tag. The shared canvas buttons
                // (newNodeVisualBtn, moreVisualBtn) have no Tag and are matched by reference in
                // the else-if branches.
                if (btn.Tag != null)
                {
                    var nodeObj = btn.Tag;
                    if (nodeObj is MindBaseNode)
                    {
                        MindBaseNode node = nodeObj as MindBaseNode;
                        if (btn == node.FoldedBtn)
                        {
                            // The fold toggle only fires when preFoldNode, which is set outside
                            // this method, is this same node; a mouse-up on a fold button whose
                            // node differs from preFoldNode does nothing. The node's current
                            // Folded flag picks the direction, and the matching event is raised
                            // before the fold or unfold call.
                            if (preFoldNode != null)
                            {
                                if (preFoldNode == node)
                                {
                                    if (!node.Folded)
                                    {
                                        Logger.LogInfo("用户事件-收起子节点");
                                        NodeFoldMouseUp?.Invoke();
                                        node.FoldSelf(true);
                                    }
                                    else
                                    {
                                        Logger.LogInfo("用户事件-展开子节点");
                                        NodeUnFoldMouseUp?.Invoke();
                                        node.UnfoldSelf();
                                    }
                                }
                            }
                        }
                        else if (btn == node.SubmapBtn)
                        {
                            var nodeModel = node.NodeModel;
                            // With zero content maps nothing happens, with exactly one the map is
                            // opened directly, and with two or more a context menu lists them by
                            // name. Each item's Tag carries its MapModel, so
                            // Item_GotoContentMap_Click can tell which map was picked.
                            if (nodeModel.ContentMapModels.Count > 0)
                            {
                                if (nodeModel.ContentMapModels.Count == 1)
                                {
                                    Logger.LogInfo("用户事件-节点上跳转到子图");
                                    var mapModel = nodeModel.ContentMapModels[0];
                                    GotoMap?.Invoke(mapModel);
                                }
                                else
                                {
                                    ContextMenu theContextMenu = new ContextMenu() { FontSize = 14 };
                                    theContextMenu.Style = null;

                                    int index = 0;
                                    foreach (var mapModel in nodeModel.ContentMapModels)
                                    {
                                        var item = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(mapModel.Name, Item_GotoContentMap_Click);
                                        item.Style = null;
                                        item.Tag = mapModel;
                                        theContextMenu.Items.Add(item);
                                        index++;
                                    }
                                    theContextMenu.IsOpen = true;
                                }
                            }
                        }
                        else if (btn == node.GotoMainMapBtn)
                        {
                            Logger.LogInfo("用户事件-跳转至父图");
                            // Going back to the parent map needs the current map's
                            // SourceNodeModel; when it is null, only a log line is written and no
                            // event is raised.
                            if (node.NodeModel.MapModel.SourceNodeModel != null)
                            {
                                GotoMainMapEvent?.Invoke(node.NodeModel.MapModel.SourceNodeModel);
                            }
                            else
                            {
                                Logger.LogInfo("尝试跳转至父图失败，找不到关联的节点");
                            }
                        }
                    }

                }
                else if (btn == newNodeVisualBtn)
                {
                    // The new-child button acts on whichever node is hovered at the moment; no
                    // node hovered, or a hovered shape node (ASShape), means the click has no
                    // effect.
                    MindBaseNode node = CurrentHoveredNode;
                    if (node != null && node.NodeModel.NodeType != MMNodeType.ASShape)
                    {
                        PaymentSource = "新建子节点";
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("新建子节点");
                        NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("新建子节点");
                        Logger.LogInfo("用户事件-新建子节点");
                        // Node quota for non-VIP users: creation is blocked when GetAllNodes
                        // returns more than 19 nodes. For example, 19 nodes still lets a new child
                        // be added, while 20 nodes opens the VIP page with the create-node
                        // function ID instead.
                        if(User.Instance.IsVIP == false && RootNode.GetAllNodes().Count > 19)//超出新建节点限额
                        {
                            ShowVIPPage?.Invoke(VIPFunctionIDs.CreateANewNodeUnderTheNode,true );
                        }else
                            NewTextNode(node, false);
                    }


                }
                else if (btn == moreVisualBtn)
                {
                    // The more-options menu is built for the hovered node. That node is also kept
                    // in _currentRightClickNode, because the menu item handlers receive only
                    // sender and event args.
                    MindBaseNode node = CurrentHoveredNode;
                    _currentRightClickNode = node;
                    ContextMenu theContextMenu = new ContextMenu() { FontSize = 14 };

                    var newLabelItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateLabelNode"), Item_CreateLabelNode_Click);
                    newLabelItem.InputGestureText = "Shift+Tab";
                    var newTableItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("NewTableNode"), Item_NewTableNode_Click);
                    newTableItem.InputGestureText = "Ctrl+Tab";

                    var commentItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem("添加注释", Item_NewComment_Click);

                    var localImageNodeItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateImageNodesLocally"), Item_CreateImageNode_Click);
                    var photoImageNodeItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CameraCreateImageNodes"), Item_Photograph_Click);
                    var expandSubAsyncItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExpandAllChildNodes"), Item_ExpandSubNodesRecursively_Click);
                    var collaseAllItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CollapseAllChildNodes"), Item_CollapseAllNodesRecursively_Click);

                    theContextMenu.Items.Add(localImageNodeItem);
                    theContextMenu.Items.Add(photoImageNodeItem);
                    theContextMenu.Items.Add(new System.Windows.Controls.Separator());
                    theContextMenu.Items.Add(newTableItem);
                    theContextMenu.Items.Add(newLabelItem);
                    theContextMenu.Items.Add(new System.Windows.Controls.Separator());
                    var childMapMenuItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateSubgraph"), Item_CreateChildMap_Click);
                    MenuItem moveAllChildrensToChildMapMenu = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("MigrateChildNodesToSubgraphs"), Item_MoveAllChildsToChildMap_Click);
                    MenuItem revokeContentMapMenu = new MenuItem();
                    revokeContentMapMenu.Header = LanguageHelper.GetValue("UndoSubgraph");
                    MenuItem addContentMenu = new MenuItem();
                    addContentMenu.Header = LanguageHelper.GetValue("AddSubgraph");
                    // Exceptions thrown while setting item enabled states or querying the
                    // repository are logged and swallowed. The menu still opens with whatever
                    // states were reached; for example, a null hovered node throws on ChildNodes
                    // before any item is disabled.
                    try
                    {
                        if (node.ChildNodes.Count == 0) moveAllChildrensToChildMapMenu.IsEnabled = false;
                        // Label nodes can't own subgraphs, so all four subgraph entries are
                        // disabled for them, whatever the checks below find.
                        if (node.NodeModel.NodeType == MMNodeType.ASLabel)
                        {
                            childMapMenuItem.IsEnabled = false;
                            moveAllChildrensToChildMapMenu.IsEnabled = false;
                            addContentMenu.IsEnabled = false;
                            revokeContentMapMenu.IsEnabled = false;
                        }
                        //已有的内容图
                        if (node.NodeModel.ContentMapModels != null && node.NodeModel.ContentMapModels.Count > 0)
                        {
                            foreach (var mapModel in node.NodeModel.ContentMapModels)
                            {
                                var item = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(mapModel.Name, Item_RevokeContentMap_Click);
                                item.Tag = mapModel;
                                revokeContentMapMenu.Items.Add(item);
                            }
                        }
                        else
                        {
                            revokeContentMapMenu.IsEnabled = false;
                        }
                        //可添加的内容图
                        var rootMapFile = node.NodeModel.MapModel.RootFileModel;
                        {
                            // Candidate maps come from the repository for the current
                            // DatabaseType, searched against this node within its map's root file.
                            // Each candidate becomes an add-subgraph item, and the submenu is
                            // disabled when the search returns an empty list.
                            List<MapModel> mapLists = new MapRepository(DatabaseType).SearchFitContentMapForNodeModel(node.NodeModel, rootMapFile);
                            if (mapLists != null && mapLists.Count > 0)
                            {
                                foreach (var mapModel in mapLists)
                                {
                                    var item = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(mapModel.Name, Item_AddContentMap_click);
                                    item.Tag = mapModel;
                                    addContentMenu.Items.Add(item);
                                }
                            }
                            else if (mapLists.Count == 0)
                            {
                                addContentMenu.IsEnabled = false;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.LogException(this.GetType().FullName, exception);
                    }
                    theContextMenu.Items.Add(childMapMenuItem);
                    theContextMenu.Items.Add(moveAllChildrensToChildMapMenu);
                    theContextMenu.Items.Add(revokeContentMapMenu);
                    theContextMenu.Items.Add(addContentMenu);
                    theContextMenu.Items.Add(new System.Windows.Controls.Separator());

                    theContextMenu.Items.Add(expandSubAsyncItem);
                    theContextMenu.Items.Add(collaseAllItem);

                    // The menu is assigned to this control's ContextMenu and placed relative to
                    // it. It is opened only if it is not already open.
                    ContextMenu = theContextMenu;
                    if (ContextMenu.IsOpen == false)
                    {
                        ContextMenu.PlacementTarget = this;
                        ContextMenu.IsOpen = true;
                    }
                }
            }
            else
            {

                var vq = vsl as IconVisual;
                if (vq != null)
                {
                    // Clicking a priority/rank icon sets the node's rank only while
                    // _preCreateConnector is 0; any other value makes the click do nothing here.
                    if (_preCreateConnector == 0)
                    {
                        SettingRankForNode(vq);
                    }
                }
                else
                {
                    var commentIconVisual = vsl as VisualComment;
                    if (commentIconVisual != null)
                    {
                        // A comment icon knows its node, and clicking it pops up that node's
                        // comment window.
                        PopupCommentWindowForNode(commentIconVisual.Node);
                    }
                    else if (vsl is MindBaseNode)
                    {
                        //流程图绘制
                        var node = vsl as MindBaseNode;
                        // A click on the node body itself only positions the flow-chart buttons
                        // for that node.
                        FlowChartManager?.ConfigChartButtons(node);
                        return HitTestResultBehavior.Stop;
                    }
                }
            }

            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// 节点右键添加clear属性
        /// </summary>
        /// <param name="menu"></param>
        public void AddClearAttributeToMenu(ContextMenu menu)
        {
            // The parent item gets a null click handler, so it works only as a submenu holding
            // five single-attribute clear entries. After it, a separate top-level item is added
            // that clears every custom attribute at once. Each handler ends up in
            // ClearCustomAttribute.
            var menuItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ClearNodeTextCustomAttribute"), null);
            var clearSelectedBgColorItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("BackgroundColor"), clearSelectedBgColorInfos);
            menuItem.Items.Add(clearSelectedBgColorItem);

            var clearSelectedFgColorItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ForegroundColor"), clearSelectedFgColorInfo);
            menuItem.Items.Add(clearSelectedFgColorItem);

            var clearSelectedTestAttributeItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("FontSizeFontStyle"), clearSelectedTextAttributeInfos);
            menuItem.Items.Add(clearSelectedTestAttributeItem);

            var clearSelectedUnderLineItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("UnderLine"), clearSelectedUnderLineInfos);
            menuItem.Items.Add(clearSelectedUnderLineItem);
            var clearSelectedStrikeThroughItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Strikethrough"), clearSelectedStrikeThroughInfos);
            menuItem.Items.Add(clearSelectedStrikeThroughItem);
            menu.Items.Add(menuItem);

            var clearSelectedAttributeItem = MM.UI.Commons.Util.WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ClearSelectTextCustomAttribute"), clearSelectedAttributeInfos);
            menu.Items.Add(clearSelectedAttributeItem);
        }

        /// <summary>
        /// 清除自定义属性
        /// </summary>
        /// <param name="attrType"></param>
        public void ClearCustomAttribute(ELLEDEX.Constant.Enums.CustomAttributeType attrType)
        {
            // The whole clear runs as one undo transaction. Each normal node's editor change is
            // also recorded through RecordUndoForEditorInfo, so one undo restores all selected
            // nodes. Selected items that are not MindNormalNode are skipped, and a null or empty
            // selection leaves the transaction empty.
            RunUndoTransection(() =>
            {
                if (CurrentSelectedNodes != null && CurrentSelectedNodes.Any())
                {
                    foreach (var r in CurrentSelectedNodes)
                    {
                        if (r is MindNormalNode node)
                        {
                            var editor = node.TextEditor;
                            node.RecordUndoForEditorInfo(() =>
                            {
                                switch (attrType)
                                {
                                    case Constant.Enums.CustomAttributeType.TextStyleAttribute:
                                        editor.ClearSelectedTextAttributeInfos(true);
                                        break;
                                    case Constant.Enums.CustomAttributeType.BackgroundColor:
                                        editor.ClearSelectedBgColorInfos(true);
                                        break;
                                    case Constant.Enums.CustomAttributeType.TextColor:
                                        editor.ClearSelectedFgColorInfo(true);
                                        break;
                                    case Constant.Enums.CustomAttributeType.TextUnderLineAttribute:
                                        editor.ClearSelectedUnderLineInfos(true);
                                        break;
                                    case Constant.Enums.CustomAttributeType.StrikethroughAttribute:
                                        editor.ClearSelectedStrikeThroughInfos(true);
                                        break;
                                    case Constant.Enums.CustomAttributeType.AllAttribute:
                                        editor.ClearAllAttributeInfos(true);
                                        break;
                                    // An attribute type not listed here changes nothing, though
                                    // the empty action still passes through
                                    // RecordUndoForEditorInfo.
                                    default:
                                        break;
                                }
                            });
                        }
                    }
                }
            });

        }

        /// <summary>
        /// 清除选中的背景色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void clearSelectedBgColorInfos(object sender, RoutedEventArgs e)
        {
            // Each clear handler logs a click-tracking event under the "Node" category, then calls
            // ClearCustomAttribute. The handlers differ only in the tracked label and the enum
            // value.
            Tracker.TrackManager.Instance.RecordClickEvent("Node", "清除节点背景色");
            ClearCustomAttribute(ELLEDEX.Constant.Enums.CustomAttributeType.BackgroundColor);
        }

        /// <summary>
        /// 清除选中的字体色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void clearSelectedFgColorInfo(object sender, RoutedEventArgs e)
        {
            Tracker.TrackManager.Instance.RecordClickEvent("Node", "清除节点前景色");
            ClearCustomAttribute(ELLEDEX.Constant.Enums.CustomAttributeType.TextColor);
        }


        /// <summary>
        /// 清除选中的字体字形、字号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void clearSelectedTextAttributeInfos(object sender, RoutedEventArgs e)
        {
            Tracker.TrackManager.Instance.RecordClickEvent("Node", "清除节点字体字号字体样式");
            ClearCustomAttribute(ELLEDEX.Constant.Enums.CustomAttributeType.TextStyleAttribute);
        }


        /// <summary>
        /// 清除下划线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void clearSelectedUnderLineInfos(object sender, RoutedEventArgs e)
        {
            Tracker.TrackManager.Instance.RecordClickEvent("Node", "清除节点下划线");
            ClearCustomAttribute(ELLEDEX.Constant.Enums.CustomAttributeType.TextUnderLineAttribute);
        }

        /// <summary>
        /// 清除删除线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void clearSelectedStrikeThroughInfos(object sender, RoutedEventArgs e)
        {
            Tracker.TrackManager.Instance.RecordClickEvent("Node", "清除节点删除线");
            ClearCustomAttribute(ELLEDEX.Constant.Enums.CustomAttributeType.StrikethroughAttribute);
        }

        /// <summary>
        /// 清除所有自定义属性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void clearSelectedAttributeInfos(object sender, RoutedEventArgs e)
        {
            Tracker.TrackManager.Instance.RecordClickEvent("Node", "清除节点所有自定义属性");
            ClearCustomAttribute(ELLEDEX.Constant.Enums.CustomAttributeType.AllAttribute);
        }

        #endregion

        #endregion


        #region 节点右键菜单 方法

        /// <summary>
        /// Check if mouse over line cap
        /// </summary>
        protected bool isOverLineCap(Point pt)
        {
            // Returns at the first selected line whose drag area contains pt, and as a side effect
            // hovers that line at pt. When no line is selected, or none matches, the result is
            // false.
            foreach (var line in CurrentSelectedLines)

            {
                if (line.isInDragRect(pt, nameof(isOverLineCap)) != LineSelectType.None)
                {
                    line.Hover(pt);
                    return true;
                }
            }
            return false;
        }

        #region MouseMove function
        /// <summary>
        /// Dispatch Mouse Movement Info
        /// </summary>
        /// <param name="result"></param>
        public HitTestResultBehavior mouseEnterOrLeaveCallback(HitTestResult result)
        {
            // m_tempLinkInfo is reset on every move. Only MouseMoveAboveNode sets it again when
            // the pointer is over a link, and the tooltip-hiding check at the end of this method
            // depends on that.
            m_tempLinkInfo = null;
            var vsl = result.VisualHit;

            // While the left button drags on empty canvas, hover tracking is suspended entirely.
            if (_leftMouseDragWithoutNode)
            {
                return HitTestResultBehavior.Stop;
            }



            if (isDragging)
            {
                var node = vsl as MindBaseNode;
                if (node != null)
                {
                    // Returning Continue makes the hit test go on to visuals under the dragged
                    // nodes, so the drop target beneath them can be found.
                    if (DraggingNodes.Contains(node))
                    {
                        // Don't do anything if hits on dragging nodes
                        return HitTestResultBehavior.Continue;
                    }
                    if (m_isFreeLayout)
                    {
                        // 自由式内容图不进行拖动提示。
                        var parent = node;
                        // In free layout, the ParentNode chain is walked upward. If the hit node
                        // or any of its ancestors is selected, the hit is passed over, so no
                        // drag-to prompt appears for the dragged subtree itself.
                        while (parent != null)
                        {
                            if (this.CurrentSelectedNodes.Contains(parent))
                                return HitTestResultBehavior.Continue;

                            parent = parent.ParentNode;
                        }
                    }
                    DragToNodeEvent?.Invoke(node);
                }
                else
                {
                    // 拖拽子节点过程中显示
                    if (_becomeChildTipHasShown)
                    {
                        // Dragging over anything that is not a node hides the become-child tip if
                        // it was showing.
                        HideBecomeChildTop();
                    }
                }

                return HitTestResultBehavior.Stop;
            }
            // Clear Line Hover
            if (CurrentHoveredLine != null)
            {
                // Line, line-text and bracket hover are cleared on every move before the hit is
                // looked at again. If the pointer is still on the same item, the branches below
                // hover it again.
                CurrentHoveredLine.UnHover(mouseMovePoint);
                CurrentHoveredLine = null;
            }
            if (CurrentHoverLineText != null)
            {
                CurrentHoverLineText.UnHover();
                CurrentHoverLineText = null;
            }
            if (CurrentHoverBracket != null)
            {
                CurrentHoverBracket.UnHover();
                CurrentHoverBracket = null;
            }
            bool isHoverNode = false;
            //首先判断是否当前节点区域 
            if (CurrentHoveredNode != null)
            {
                // The current node is tested first, by its interface rectangle. This keeps the
                // node hovered while the pointer stays inside that rectangle, even when the hit
                // visual is drawn on top of it. Comment-icon hover gets a converter from map to
                // screen points.
                if (CurrentHoveredNode is MindNormalNode node)
                {
                    var mp = Mouse.GetPosition(this);
                    node.HoverCommentIcon(mp, v =>
                    {
                        return ConvertMapPointToScreen(v);
                    });
                }
                var cRect = CurrentHoveredNode.GetInterfaceRect();
                var pt = Mouse.GetPosition(this);
                if (cRect.Contains(pt))
                {
                    isHoverNode = true;
                }
            }
            bool isHoverChanged = false;
            //如果不是则判断当前节点
            if (!isHoverNode)
            {
                if (vsl is MindBaseNode)
                {
                    var node = vsl as MindBaseNode;
                    // isHoverNode takes HoverAtNode's "changed" flag. So a hit on the node that is
                    // already hovered, but outside its interface rectangle, counts as not
                    // hovering, and the node is un-hovered further down.
                    isHoverNode = HoverAtNode(node);

                }
                else
                {
                    var btn = vsl as VisualButton;
                    if (btn != null)
                    {
                        var node = btn.Tag as MindBaseNode;
                        if (node != null)
                        {
                            // A node's fold button keeps that node hovered, so the button does not
                            // disappear while the pointer moves onto it.
                            if (btn == node.FoldedBtn)
                            {
                                HoverAtNode(node);
                                isHoverNode = true;
                            }
                        }
                    }
                    //流程线上的文字
                    var lineTextBox = vsl as LineTextBox;
                    // Line text, lines, line drag handles and brackets count as hover targets just
                    // like nodes. Only a line's Hover return value feeds isHoverChanged, which
                    // later stops the cursor from being changed.
                    if (lineTextBox != null)
                    {
                        isHoverNode = true;
                        CurrentHoverLineText = lineTextBox;
                        CurrentHoverLineText.Hover();
                    }
                    else
                    {
                        var line = vsl as MindLine;
                        if (line != null)
                        {
                            isHoverNode = true;
                            CurrentHoveredLine = line;
                            isHoverChanged |= CurrentHoveredLine.Hover(mouseMovePoint);

                        }
                        else
                        {

                            var dragLine = vsl as MindLineDragBase;
                            if (dragLine != null)
                            {
                                isHoverNode = true;
                                // A drag handle hovers the line it belongs to, not the handle
                                // itself.
                                CurrentHoveredLine = dragLine.Line;
                                isHoverChanged |= CurrentHoveredLine.Hover(mouseMovePoint);
                            }
                            else
                            {
                                var bracket = vsl as MindBracket;
                                if (bracket != null)
                                {
                                    isHoverNode = true;
                                    CurrentHoverBracket = bracket;
                                    CurrentHoverBracket.Hover();
                                }
                            }
                        }
                    }
                }

            }
            if (isHoverNode)
            {
                MouseMoveAboveNode(isHoverChanged);
            }
            else
            {
                if (!isHoverChanged)
                {
                    // The cursor goes back to Arrow only when an earlier step asked for it
                    // (NeedResetCursor) and both mouse buttons are up, so a resize or drag cursor
                    // is not lost in the middle of a press.
                    if (NeedResetCursor && Mouse.LeftButton == MouseButtonState.Released && Mouse.RightButton == MouseButtonState.Released)
                    {
                        this.Cursor = Cursors.Arrow;
                        NeedResetCursor = false;
                    }
                }

                if (CurrentHoveredNode != null)
                {

                    CurrentHoveredNode.UnHover();
                    CurrentHoveredNode = null;
                    // After the hovered node is dropped, the new-node button state is refreshed
                    // for the case of no hovered node.
                    configNewBtnState();
                }
                if (CurrentHoverLineText != null)
                {
                    CurrentHoverLineText.UnHover();
                    CurrentHoverLineText = null;
                }
            }


            if (vsl is VisualAdorner)
            {
                var adorner = vsl as VisualAdorner;
                // Image-node adorners let the image node pick the cursor for the adorner handle
                // under the pointer.
                if (adorner.Tag != null && adorner.Tag is MindImageNode)
                {
                    var adNode = adorner.Tag as MindImageNode;
                    adNode.ChangeCosur(adorner);
                }
            }

            var chartBtn = vsl as ChartVisualButton;
            if (chartBtn != null)
            {
                // Any hit other than a chart button clears the flow-chart hover state. The chart
                // buttons for the current flow-chart node are also hidden once the pointer leaves
                // that node's control frame border.
                chartBtn.IsOnHover = true;
            }
            else
            {
                FlowChartManager?.ClearHoverState();
            }

            //流程按钮处理
            if (FlowChartManager.CurrentNode != null)
            {
                if (!FlowChartManager.ChartControlFrame.Border.Contains(mouseMovePoint))
                {
                    FlowChartManager.ConfigChartButtons(null);
                }
            }

            var mindRect = vsl as MindRect;
            if (mindRect != null)
            {
                // MindRect hits are passed on to MouseMoveMindRect for their own hover handling.
                MouseMoveMindRect(mindRect);
            }
            Rect moreRect = new Rect(moreVisualBtn.Location, moreVisualBtn.Size);
            Rect newRect = new Rect(newNodeVisualBtn.Location, newNodeVisualBtn.Size);
            // Button tooltips only apply while the more button is on the canvas. A tooltip is made
            // only if none is shown yet, and a one-shot timer hides it after 5000 ms (period -1
            // means it never repeats).
            if (ContainVisual(moreVisualBtn))
            {
                if (moreRect.Contains(mouseMovePoint))
                {
                    if (!ContainVisual(toolTipBtn))
                    {
                        CreateToolTip(LanguageHelper.GetValue("MoreOptions"));
                        hideTimer = new Timer(ToggleHideTip, null, 5000, -1);
                    }
                }
                else if (newRect.Contains(mouseMovePoint))
                {
                    if (!ContainVisual(toolTipBtn))
                    {
                        CreateToolTip(LanguageHelper.GetValue("NewChildNode"));
                        hideTimer = new Timer(ToggleHideTip, null, 5000, -1);
                    }
                }
            }
            // The tip is hidden once the pointer is off both shared buttons and no link sits under
            // it. A link found earlier in this call keeps its tooltip alive.
            if (!moreRect.Contains(mouseMovePoint) && !newRect.Contains(mouseMovePoint) && m_tempLinkInfo == null)
            {
                HideTipBtn();
            }
            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// Flow-chart buttons are positioned on every call. The return value is true whenever the
        /// hovered node differs from the argument, including when the hover ends up cleared.
        /// </summary>
        private bool HoverAtNode(MindBaseNode node)
        {
            var isHoverChanged = false;

            FlowChartManager?.ConfigChartButtons(node);

            if (CurrentHoveredNode != node)
            {
                isHoverChanged = true;

                if (CurrentHoveredNode != null)
                {
                    CurrentHoveredNode.UnHover();
                }

                // While a selected line's end is dragged over the node that end is attached to,
                // that node is not hovered, so CurrentHoveredNode becomes null instead.
                if (CurrentSelectedLine != null && CurrentSelectedLine.IsDargging && node == CurrentSelectedLine.GetCapNode())
                {
                    CurrentHoveredNode = null;
                }
                else
                {
                    CurrentHoveredNode = node;
                    CurrentHoveredNode.Hover();
                    // The new-node button is refreshed on hover only for the SqlLite database
                    // type.
                    if (DatabaseType == ELLEDEX.Constant.Enums.DatabaseType.SqlLite)
                    {
                        configNewBtnState();
                    }
                }
            }

            return isHoverChanged;
        }

        /// <summary>
        /// Picks the cursor for a pointer over the hovered node. bHoverCursors true means a line
        /// hover changed during this move, and in that case the cursor is left alone.
        /// </summary>
        void MouseMoveAboveNode(bool bHoverCursors)
        {
            if (CurrentHoveredNode is MindNormalNode node)
            {
                // The pointer is made relative to the node by subtracting its Location, because
                // the edge areas are in node coordinates. For example, a node at (100,50) with the
                // pointer at (104,60) gives (4,10), which is tested against LeftEdgeArea.
                var vector = mouseMovePoint - node.Location;
                Point relationPt = new Point(vector.X, vector.Y);
                Rect rectLeft = node.LeftEdgeArea;
                Rect rectRight = node.RightEdgeArea;
                if (rectLeft.Contains(relationPt) || rectRight.Contains(relationPt))
                {
                    if (!bHoverCursors && !isOverLineCap(mouseMovePoint))
                    {
                        // SizeWE signals width resizing on the left or right edge. It is skipped
                        // when the pointer is over a selected line's end, and NeedResetCursor lets
                        // a later move restore Arrow.
                        this.Cursor = Cursors.SizeWE;
                        NeedResetCursor = true;
                    }
                }
                else
                {
                    if (!bHoverCursors && !isOverLineCap(mouseMovePoint))
                    {
                        this.Cursor = Cursors.Arrow;
                    }

                    Point pos = Mouse.GetPosition(this);

                    Rect highlightRect;
                    // The editor reports the link under the pointer without a button press.
                    // LinkPath is used before LinkUri for the tooltip text.
                    LinkInfo info = node.TextEditor.OnMouseMoveWithoutPress(pos, out highlightRect);

                    if (info != null)
                    {
                        m_tempLinkInfo = info;
                        if (!ContainVisual(toolTipBtn))
                        {
                            string toolTipText = null;
                            if (!String.IsNullOrEmpty(m_tempLinkInfo.LinkPath))
                            {
                                toolTipText = m_tempLinkInfo.LinkPath;
                            }
                            else if (!String.IsNullOrEmpty(m_tempLinkInfo.LinkUri))
                            {
                                toolTipText = m_tempLinkInfo.LinkUri;
                            }
                            if (!String.IsNullOrEmpty(toolTipText))
                            {
                                if (!ContainVisual(toolTipBtn))
                                {
                                    var tempInfo = m_tempLinkInfo;
                                    if (showTimer != null)
                                    {
                                        showTimer.Dispose();
                                        showTimer = null;
                                    }
                                    // The show timer is disposed and restarted on every move over
                                    // the link, so the tooltip appears 500 ms after the last move.
                                    // The captured link info is passed as state, so ToggleShowTip
                                    // can tell whether the pointer is still on that link.
                                    showTimer = new Timer(ToggleShowTip, tempInfo, 500, -1);
                                }
                            }
                        }
                        // With either Ctrl key held over a link, the cursor becomes a hand and the
                        // method returns early.
                        if (((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) > 0 ||
                            (Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) > 0) && !bHoverCursors)
                        {
                            this.Cursor = Cursors.Hand;
                            NeedResetCursor = true;
                            return;
                        }
                    }

                }
            }
            else if (CurrentHoveredNode is MindImageNode imageNode)
            {
                var vector = mouseMovePoint - imageNode.Location;
                // For image nodes, the cursor is set to Arrow only when the pointer is more than 5
                // units right of and below the image's Location. Nearer the top-left corner, the
                // cursor is left as it is.
                if (vector.X > 5 && vector.Y > 5)
                {
                    if (!bHoverCursors)
                        this.Cursor = Cursors.Arrow;
                }
            }

        }

        #endregion

        private void ToggleHideTip(object state)
        {
            // System.Threading.Timer calls back on a thread-pool thread, so hiding the tip is sent
            // to the UI thread through the Dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                HideTipBtn();
            });
        }

        private void ToggleShowTip(object state)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The tooltip is shown only if a node is still hovered and m_tempLinkInfo is the
                // very object the timer was started with. If the pointer has left the link,
                // m_tempLinkInfo was reset to null, and this stale timer is disposed instead.
                if (CurrentHoveredNode != null && m_tempLinkInfo != null && m_tempLinkInfo == state)
                {
                    //Ctrl + 单击
                    string showContent = LanguageHelper.GetValue("InputCtrl");
                    string linkContent = null;
                    if (!String.IsNullOrEmpty(m_tempLinkInfo.LinkPath))
                    {
                        linkContent = m_tempLinkInfo.LinkPath;
                    }
                    else if (!String.IsNullOrEmpty(m_tempLinkInfo.LinkUri))
                    {
                        linkContent = m_tempLinkInfo.LinkUri;
                    }
                    if (!String.IsNullOrEmpty(linkContent) && !ContainVisual(toolTipBtn))
                    {
                        Point point = Mouse.GetPosition(this);
                        // The link tooltip combines the link target with a localized Ctrl+click
                        // hint. It is 180 wide and placed 10 left of and 60 above the pointer, and
                        // it hides itself after 5000 ms.
                        CreateToolTip(linkContent, showContent, 180, new Point(point.X - 10, point.Y - 60));
                        hideTimer = new Timer(ToggleHideTip, null, 5000, -1);
                    }
                }
                else
                {
                    if (showTimer != null)
                    {
                        showTimer.Dispose();
                        showTimer = null;
                    }
                }
            });
        }
        private void CreateToolTip(string text)
        {
            // Makes the tip button visible, then sets its formatted text and geometry, then
            // renders it.
            ShowTipBtn();
            var node = CurrentHoveredNode;

            Brush hoverBrush = new SolidColorBrush(Color.FromRgb(85, 85, 85));
            // Tip text is set at size 12 in grey RGB(85,85,85), left to right, in the current
            // culture.
            FormattedText ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight, ToolTipType, 12, hoverBrush);

            toolTipBtn.ContentText = ft;
            toolTipBtn.TipText = null;
            // The tip sits 10 right of and 20 below the pointer. Its width is the text width plus
            // 20, so text 60 wide gives an 80 by 24 box, and TipText is cleared so only
            // ContentText is shown.
            toolTipBtn.Location = new Point(mouseMovePoint.X + 10, mouseMovePoint.Y + 20);
            toolTipBtn.Size = new System.Windows.Size(ft.Width + 20, 24);
            toolTipBtn.Render(true);
        }
        #endregion
    }
}
