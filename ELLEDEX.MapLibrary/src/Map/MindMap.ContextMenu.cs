/*
 * Builds the right-click menu for the map and connects editor callbacks to the map's events.
 * popContextMenu picks one of four layouts: the comment-editing menu, the blank-canvas menu when
 * no node was hit, a short menu for maps whose DatabaseType is not Local, and the full editing
 * menu for local maps. Before building, it stores the mouse position in LastMousePoint and the
 * target node in _currentRightClickNode, which the item handlers read later. The result is
 * assigned to the control's ContextMenu, or null when no item was added. The remaining members
 * forward link, table, custom-attribute and node-creation requests, count image states, walk the
 * node tree for debugging and build node snapshots.
 */
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Visuals;
using MM.UI.Commons;
using MM.UI.Commons.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        #region 节点右键菜单

        /// <summary>
        /// 显示上下文菜单
        /// </summary>
        /// <param name="node">需要显示菜单的Node</param>
        private void popContextMenu(MindBaseNode node, bool isNotes = false, ELLEDEX.MapLibrary.Other.visual.VisualComment visualComment = null)
        {
            //保存上次鼠标点击的坐标
            Point currentPoint = Mouse.GetPosition(this);
            // The position is taken relative to this control, not the screen, so handlers that
            // place new content at LastMousePoint work in map coordinates.
            LastMousePoint = currentPoint;
            ContextMenu menu = new ContextMenu() { FontSize = 14 };
            // Both flags are computed once and used as the main switches below: isLocalMap decides
            // between the short and the full menu, and isFlowMap hides the tree operations
            // (expand, collapse, subgraphs, export), which apply only to hierarchical mind maps.
            bool isLocalMap = DatabaseType == DatabaseType.Local;
            bool isFlowMap = IsFlowChart();
            if (isNotes)
            {
                // Only Edit and RemoveComment are offered here, so this branch always yields
                // exactly two items.
                menu.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Edit"), new RoutedEventHandler(Item_EditNote_Click)));
                menu.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("RemoveComment"), new RoutedEventHandler(Item_DeleteNote_Click)));
            }
            else if (node == null)
            {
                // With no node under the cursor, the root becomes the target, so whole-map
                // operations such as expanding or collapsing recursively start from the top of the
                // tree.
                _currentRightClickNode = RootNode;
                menu.MaxHeight = 600;
                MenuItem itemExpandRecursively = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExpandAllChildNodes"),
                    new RoutedEventHandler(Item_ExpandSubNodesRecursively_Click));
                MenuItem itemCollapseRecursively = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CollapseAllChildNodes"),
                    new RoutedEventHandler(Item_CollapseAllNodesRecursively_Click));
                MenuItem itemSelectAll = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("SelectAll"),
                    new RoutedEventHandler(Item_SelectAll_Click));
                MenuItem itemRetriveImage = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ReloadImage"),
                    new RoutedEventHandler(Item_ReFetchImage_Click));
                // Expand and collapse are shown only for mind maps. A flow chart instead gets
                // Paste, and only when it is local. A non-local flow chart clicked on empty space
                // gets nothing in this branch and ends up with no menu at all.
                if (isFlowMap == false)
                {
                    menu.Items.Add(itemExpandRecursively);
                    menu.Items.Add(itemCollapseRecursively);
                    menu.Items.Add(new Separator());
                }
                else if (isLocalMap == true)
                {
                    MenuItem item_paste = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Paste"),
                        new RoutedEventHandler(Item_Paste_Click));
                    item_paste.InputGestureText = "Ctrl+V";
                    menu.Items.Add(item_paste);
                }
                // Export, print, image reload and select-all work on the whole map and are added
                // only for local maps. The blank-canvas menu of a non-local mind map is therefore
                // just expand, collapse and a separator.
                if (isLocalMap == true)
                {
                    MenuItem itemExport = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Export"), null);
                    itemExport.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExportImage"), new RoutedEventHandler(Map_ExportImage)));
                    itemExport.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExportMkrFile"), new RoutedEventHandler(Map_ExportFile)));
                    itemExport.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExportPdf"), new RoutedEventHandler(Map_ExportPDF)));
                    menu.Items.Add(itemExport);
                    MenuItem itemPrintNode = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Print"),
                    new RoutedEventHandler(Item_PrintNode_Click));
                    menu.Items.Add(itemPrintNode);
                    menu.Items.Add(new Separator());
                    menu.Items.Add(itemRetriveImage);
                }
                if (isLocalMap == true)
                {
                    menu.Items.Add(itemSelectAll);
                }
            }
            else if (isLocalMap == false)
            {
                // The short menu for maps that are not local offers no editing. It has only image
                // info for image nodes and, outside flow charts, recursive expand and collapse.
                _currentRightClickNode = node;
                // 显示只读模式的内容菜单
                menu.MaxHeight = 600;
                MenuItem itemExpandRecursively = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExpandAllChildNodes"),
                    new RoutedEventHandler(Item_ExpandSubNodesRecursively_Click));
                MenuItem itemCollapseRecursively = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CollapseAllChildNodes"),
                    new RoutedEventHandler(Item_CollapseAllNodesRecursively_Click));
                // For an image node the separator comes before the image-info item, so image info
                // is listed first and the expand and collapse items follow it.
                if (node.NodeModel.NodeType == MMNodeType.Image)
                {
                    menu.Items.Add(new Separator());
                    var itemImageInfo = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ImageInfo"), new RoutedEventHandler(Item_ImageInfo));
                    menu.Items.Add(itemImageInfo);
                }
                if (isFlowMap == false)
                {
                    menu.Items.Add(itemExpandRecursively);
                    menu.Items.Add(itemCollapseRecursively);
                }
            }
            else
            {
                menu.MaxHeight = 600;
                _currentRightClickNode = node;
                // Only local maps reach this branch, so this block always runs here. Every item is
                // created up front, and then the node type, root status and map kind decide which
                // items are enabled and which are added.
                if (DatabaseType == DatabaseType.Local)
                {
                    MenuItem itemCreateChildMap = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateSubgraph"),
                        new RoutedEventHandler(Item_CreateChildMap_Click));
                    MenuItem itemMoveAllChildsToChildMap = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("MigrateChildNodesToSubgraphs"),
                        new RoutedEventHandler(Item_MoveAllChildsToChildMap_Click));
                    // The undo and add subgraph items are created without a click handler because
                    // they act as parent items. Their children, one per candidate map, are filled
                    // in further down.
                    MenuItem itemRevokeContentMap = new MenuItem();
                    itemRevokeContentMap.Header = LanguageHelper.GetValue("UndoSubgraph");
                    MenuItem itemAddContentMap = new MenuItem();
                    itemAddContentMap.Header = LanguageHelper.GetValue("AddSubgraph");
                    MenuItem itemCreateImageNode = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateImageNodesLocally"), new RoutedEventHandler(Item_CreateImageNode_Click));
                    MenuItem itemPhotograph = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CameraCreateImageNodes"), new RoutedEventHandler(Item_Photograph_Click));
                    MenuItem itemNewTableNode = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("NewTableNode"), new RoutedEventHandler(Item_NewTableNode_Click));
                    itemNewTableNode.InputGestureText = "Ctrl + Shift + J";
                    MenuItem itemCreateLabelNode = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateLabelNode"), new RoutedEventHandler(Item_CreateLabelNode_Click));
                    itemCreateLabelNode.InputGestureText = "Alt+Enter";
                    MenuItem itemInsertFormula = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("InsertFormula"), new RoutedEventHandler(Item_InsertFormulaItem_Click));
                    MenuItem itemInsertTable = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("InsertSheet"), new RoutedEventHandler(Item_InsertTableItem_Click));
                    MenuItem itemAddMark = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("AddImportantMarkers"), new RoutedEventHandler(Item_AddMark_Click));
                    MenuItem itemRemoveMark = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("RemoveImportantMarkers"), new RoutedEventHandler(Item_RemoveMark_Click));
                    MenuItem itemCopy = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Copy"), new RoutedEventHandler(Item_Copy_Click));
                    itemCopy.InputGestureText = "Ctrl+C";
                    MenuItem itemCut = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Cut"), new RoutedEventHandler(Item_Cut_Click));
                    itemCut.InputGestureText = "Ctrl+X";
                    MenuItem itemPaste = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Paste"), new RoutedEventHandler(Item_Paste_Click));
                    itemPaste.InputGestureText = "Ctrl+V";
                    MenuItem itemDelete = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Delete"), new RoutedEventHandler(Item_Delete_Click));
                    itemDelete.InputGestureText = "Delete";
                    MenuItem itemReselectImage = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ReloadImage"), new RoutedEventHandler(Item_ReSelectImage_Click));
                    MenuItem itemReDownloadImage = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ReloadDownLoadImage"), new RoutedEventHandler(Item_ReDownloadImage_Click));
                    MenuItem itemCreateParentNode = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CreateParentNodes"), new RoutedEventHandler(Item_CreateParentNode_Click));
                    MenuItem itemExpandRecursively = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExpandAllChildNodes"),
                        new RoutedEventHandler(Item_ExpandSubNodesRecursively_Click));
                    MenuItem itemCollapseRecursively = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CollapseAllChildNodes"),
                    new RoutedEventHandler(Item_CollapseAllNodesRecursively_Click));
                    MenuItem itemAlignmentStyle = null;
                    MenuItem itemIsometric = null;
                    // The alignment and equal-spacing submenus exist only for flow charts or for
                    // the student version with free layout. In the other cases both stay null and
                    // are skipped when the menu is assembled.
                    if (isFlowMap == true)
                    {
                        itemAlignmentStyle = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("AlignmentStyle"), null);
                        itemIsometric = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Isometric"), null);
                    }
                    else if (IsStudentVersion && MapModel.isFreelayout)
                    {
                        itemAlignmentStyle = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("AlignmentStyle"), null);
                        itemIsometric = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Isometric"), null);
                    }
                    if (itemAlignmentStyle != null)
                    {
                        // All six alignment entries share one handler and tell it which direction
                        // to use through the NodesPosAlign value cast to int. New directions need
                        // a matching enum value, not a new handler.
                        itemAlignmentStyle.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("AlignLeft"),
                                                            new RoutedEventHandler(Item_NodesPosAlign_Click),
                                                            (int)NodesPosAlign.V_Left, "icon_layoutAlign_Left", _newBtnSize));
                        itemAlignmentStyle.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("AlignHorizontalCenter"),
                                                            new RoutedEventHandler(Item_NodesPosAlign_Click),
                                                            (int)NodesPosAlign.V_Middle, "icon_layoutAlign_HC", _newBtnSize));
                        itemAlignmentStyle.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("AlignRight"),
                                                            new RoutedEventHandler(Item_NodesPosAlign_Click),
                                                            (int)NodesPosAlign.V_Right, "icon_layoutAlign_Right", _newBtnSize));
                        itemAlignmentStyle.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("TopAlign"),
                                                            new RoutedEventHandler(Item_NodesPosAlign_Click),
                                                            (int)NodesPosAlign.H_Top, "icon_layoutAlign_Top", _newBtnSize));
                        itemAlignmentStyle.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("CenterAlignVertically"),
                                                            new RoutedEventHandler(Item_NodesPosAlign_Click),
                                                            (int)NodesPosAlign.H_Middle, "icon_layoutAlign_VC", _newBtnSize));
                        itemAlignmentStyle.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("AlignBottom"),
                                                            new RoutedEventHandler(Item_NodesPosAlign_Click),
                                                            (int)NodesPosAlign.H_Bottom, "icon_layoutAlign_Bottom", _newBtnSize));
                        // The submenu is still added when disabled. IsNodesPosAlignEnable decides,
                        // from the current selection, whether alignment can run at all.
                        itemAlignmentStyle.IsEnabled = IsNodesPosAlignEnable();
                    }
                    if (itemIsometric != null)
                    {
                        // Equal spacing follows the same pattern as alignment: one handler, with
                        // the NodesSpace value picking vertical or horizontal spacing, and
                        // IsNodesSpaceSameEnable setting whether it is enabled.
                        itemIsometric.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("VerticalIsometric"),
                            new RoutedEventHandler(Item_NodesSpaceSame_Click), (int)NodesSpace.V_Same, 
                            "icon_layoutAlign_equalSpaceV", _newBtnSize));
                        itemIsometric.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("HorizontalIsometric"),
                            new RoutedEventHandler(Item_NodesSpaceSame_Click), (int)NodesSpace.H_Same,
                            "icon_layoutAlign_equalSpaceH", _newBtnSize));
                        itemIsometric.IsEnabled = IsNodesSpaceSameEnable();
                    }

                    MenuItem itemSelectAllChildren = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("SelectAllChildNodes"),
                        new RoutedEventHandler(Item_SelectAllChildren_Click));
                    // The Export submenu for a node works on that node and its subtree: image, MKR
                    // file and PDF. Its ExportImage entry uses the same handler as the
                    // ScreenShotToLocal entry below.
                    MenuItem itemScreenShotInfo = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Export"), null);
                    itemScreenShotInfo.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExportImage"), new RoutedEventHandler(Item_ScreenShotToLocal_Click)));
                    itemScreenShotInfo.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExportMkrFile"), new RoutedEventHandler(Item_ExportNodeRecursively_Click)));
                    itemScreenShotInfo.Items.Add(WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ExportPdf"), new RoutedEventHandler(Item_ExportPDF)));
                    var itemScreenShotInfo1 = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ScreenShot"), null);
                    var item_ScreenShotToLocal = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ScreenShotToLocal"), new RoutedEventHandler(Item_ScreenShotToLocal_Click));
                    var item_screenShotToClipboard = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("screenShotToClipboard"), new RoutedEventHandler(Item_ScreenShotToClipBoard_Click));
                    itemScreenShotInfo1.Items.Add(item_ScreenShotToLocal);
                    itemScreenShotInfo1.Items.Add(item_screenShotToClipboard);
                    MenuItem itemPrintNode = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Print"),
                    new RoutedEventHandler(Item_PrintNode_Click));
                    // Image reload starts out disabled and is turned on below only for image nodes
                    // that are not currently downloading.
                    itemReselectImage.IsEnabled = false;
                    // The root node cannot be deleted or cut, so those items stay visible but
                    // disabled. The parent-creation item is made visible only for the root and
                    // hidden for every other node.
                    if (node == RootNode)
                    {
                        itemDelete.IsEnabled = false;
                        itemCut.IsEnabled = false;
                        itemCreateParentNode.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        itemCreateParentNode.Visibility = Visibility.Hidden;
                    }
                    // Image nodes cannot hold formulas or sheets, and their node export is
                    // disabled. Reloading the image is allowed only when IsImageDownloading is
                    // false, so a download in progress is not replaced.
                    if (node.NodeModel.NodeType == MMNodeType.Image)
                    {
                        if (((MindImageNode)node).IsImageDownloading)
                        {
                            itemReselectImage.IsEnabled = false;
                        }
                        else
                        {
                            itemReselectImage.IsEnabled = true;
                        }
                        itemInsertFormula.IsEnabled = false;
                        itemInsertTable.IsEnabled = false;
                        itemScreenShotInfo.IsEnabled = false;
                    }
                    // Label nodes lose the items that would give them children or content:
                    // subgraphs, image creation, recursive expand and collapse, export, camera,
                    // table, nested label and paste. For example, right-clicking a label disables
                    // all of these, and the block at 303 also leaves the table, label and subgraph
                    // items out of the menu.
                    if (node.NodeModel.NodeType == MMNodeType.Label)
                    {
                        itemCreateChildMap.IsEnabled = false;
                        itemMoveAllChildsToChildMap.IsEnabled = false;
                        itemCreateImageNode.IsEnabled = false;
                        itemAddContentMap.IsEnabled = false;
                        itemExpandRecursively.IsEnabled = false;
                        itemCollapseRecursively.IsEnabled = false;
                        itemScreenShotInfo.IsEnabled = false;
                        itemPhotograph.IsEnabled = false;
                        itemNewTableNode.IsEnabled = false;
                        itemCreateLabelNode.IsEnabled = false;
                        itemPaste.IsEnabled = false;
                    }
                    else if (isFlowMap == false)
                    {
                        // The subgraph setup reads the node model and queries the repository. Any
                        // exception is logged and swallowed, so the menu still appears with
                        // whatever enabled state was set before the failure.
                        try
                        {
                            // Moving children into a subgraph needs at least one child. A leaf
                            // node shows the item disabled.
                            if (node.ChildNodes.Count == 0)
                            {
                                itemMoveAllChildsToChildMap.IsEnabled = false;
                            }
                            if (node.NodeModel.NodeType == MMNodeType.Image)
                            {
                                itemCreateChildMap.IsEnabled = false;
                                itemMoveAllChildsToChildMap.IsEnabled = false;
                                itemAddContentMap.IsEnabled = false;
                                itemRevokeContentMap.IsEnabled = false;
                            }
                            // Each existing content map of the node becomes a child of the undo
                            // item. The map model goes in Tag so Item_RevokeContentMap_Click knows
                            // which one to remove. With none, the undo parent is disabled.
                            if (node.NodeModel.ContentMapModels != null && node.NodeModel.ContentMapModels.Count > 0)
                            {
                                foreach (var map in node.NodeModel.ContentMapModels)
                                {
                                    MenuItem itemChildMap = WPFUtil.CreateMenuItem(map.Name, new RoutedEventHandler(Item_RevokeContentMap_Click));
                                    itemChildMap.Tag = map;
                                    itemRevokeContentMap.Items.Add(itemChildMap);
                                }
                            }
                            else
                            {
                                itemRevokeContentMap.IsEnabled = false;
                            }
                            // The repository searches for content maps that can be attached to
                            // this node within the current map's root file, and the results become
                            // the children of the add-subgraph item, each tagged with its map. An
                            // empty result disables the item.
                            var currentMap = node.NodeModel.MapModel.RootFileModel;
                            var contentMaps = new MapRepository(DatabaseType).SearchFitContentMapForNodeModel(node.NodeModel, currentMap);
                            if (contentMaps != null && contentMaps.Count > 0)
                            {
                                foreach (var map in contentMaps)
                                {
                                    MenuItem itemChildMap = WPFUtil.CreateMenuItem(map.Name, new RoutedEventHandler(Item_AddContentMap_click));
                                    itemChildMap.Tag = map;
                                    itemAddContentMap.Items.Add(itemChildMap);
                                }
                            }
                            else if (contentMaps.Count == 0)
                            {
                                itemAddContentMap.IsEnabled = false;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Logger.LogException(this.GetType().FullName, ex);
                        }
                    }
                    // Any node that is not a MindNormalNode gets the reselect-image item. The
                    // re-download item is added only when a user instance with a non-empty token
                    // exists, since the download depends on the signed-in session.
                    var isNormalNode = node is MindNormalNode;
                    menu.Items.Add(itemPhotograph);
                    menu.Items.Add(itemCreateImageNode);
                    if (!isNormalNode)
                    {
                        menu.Items.Add(itemReselectImage);
                        if (User.Instance != null && !string.IsNullOrEmpty(User.Instance.token))
                        {
                            menu.Items.Add(itemReDownloadImage);
                        }
                    }
                    menu.Items.Add(new Separator());
                    // Everything under this check is left out for labels. In flow charts the label
                    // item is never added, and outside the student version the four subgraph items
                    // are added only for mind maps.
                    if (node.NodeModel.NodeType != MMNodeType.Label)
                    {
                        menu.Items.Add(itemNewTableNode);
                        if (isFlowMap == false)
                        {
                            menu.Items.Add(itemCreateLabelNode);
                        }
                        menu.Items.Add(new Separator());
                        if (IsStudentVersion == false)
                        {
                            if (isFlowMap == false)
                            {
                                menu.Items.Add(itemCreateChildMap);
                                menu.Items.Add(itemMoveAllChildsToChildMap);
                                menu.Items.Add(itemRevokeContentMap);
                                menu.Items.Add(itemAddContentMap);
                                menu.Items.Add(new Separator());
                            }
                        }
                    }
                    menu.Items.Add(itemInsertFormula);
                    menu.Items.Add(itemInsertTable);
                    menu.Items.Add(new Separator());
                    menu.Items.Add(itemCopy);
                    menu.Items.Add(itemCut);
                    menu.Items.Add(itemPaste);
                    menu.Items.Add(new Separator());
                    // Clear-attribute is offered only when the selection holds at least one
                    // non-image node, because only text-bearing nodes carry those attributes.
                    if (IsContainNormalorLabel())
                    {
                        AddClearAttributeToMenu(menu);
                        menu.Items.Add(new Separator());
                    }
                    if (isFlowMap == false)
                    {
                        menu.Items.Add(itemExpandRecursively);
                        menu.Items.Add(itemCollapseRecursively);
                        menu.Items.Add(itemSelectAllChildren);
                    }
                    // These submenus are non-null only under the flow-chart or free-layout
                    // condition checked at 147.
                    if (itemAlignmentStyle != null)
                    {
                        menu.Items.Add(itemAlignmentStyle);
                    }
                    if (itemIsometric != null)
                    {
                        menu.Items.Add(itemIsometric);
                    }
                    menu.Items.Add(new Separator());
                    // Export, screenshot and print depend on the subtree and are left out for flow
                    // charts, where the separator before them is the only one added.
                    if (isFlowMap == false)
                    {
                        menu.Items.Add(itemScreenShotInfo);
                        menu.Items.Add(itemScreenShotInfo1);
                        menu.Items.Add(itemPrintNode);
                        menu.Items.Add(new Separator());
                    }
                    menu.Items.Add(itemDelete);

                    // The important-marker item is disabled for images, but it is never placed in
                    // this menu. Rotation items are added for every image node and are enabled
                    // only once GetImageLoadedState reports the bitmap loaded, so rotating an
                    // image that has not loaded is blocked.
                    if (node.NodeModel.NodeType == MMNodeType.Image)
                    {
                        itemAddMark.IsEnabled = false;
                        menu.Items.Add(new Separator());
                        MenuItem itemCountertimeRotate = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Counterclockwise"), new RoutedEventHandler(Item_ImageRotateLeft));
                        MenuItem itemClockwise = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Clockwise"), new RoutedEventHandler(Item_ImageRotateRight));
                        if (!((MindImageNode)node).GetImageLoadedState())
                        {
                            itemCountertimeRotate.IsEnabled = false;
                            itemClockwise.IsEnabled = false;
                        }
                        else
                        {
                            itemCountertimeRotate.IsEnabled = true;
                            itemClockwise.IsEnabled = true;
                        }
                        menu.Items.Add(itemCountertimeRotate);
                        menu.Items.Add(itemClockwise);

                        menu.Items.Add(new Separator());
                        var itemImageInfo = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("ImageInfo"), new RoutedEventHandler(Item_ImageInfo));

                        menu.Items.Add(itemImageInfo);
                    }
                    // Retrieving lost child nodes relies on the tree structure, so it is created
                    // for every node but added only for mind maps.
                    var itemRetriveChildNode = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("RetrieveLostNodes"), new RoutedEventHandler(Item_ItemRetrive_Click));
                    if (isFlowMap == false)
                    {
                        menu.Items.Add(itemRetriveChildNode);
                    }

                }
            }
            // An empty menu is replaced with null so no empty popup appears. For example, a
            // non-image node in a non-local flow chart reaches the short branch, adds nothing, and
            // ends up with no context menu.
            if (menu != null && menu.Items.Count == 0)
            {
                menu = null;
            }
            this.ContextMenu = menu;
        }
        /// <summary>
        /// Returns true as soon as it meets a selected node that is not an image. A null or empty
        /// selection, or one made only of images, returns false.
        /// </summary>
        private bool IsContainNormalorLabel()
        {
            if (CurrentSelectedNodes != null && CurrentSelectedNodes.Any())
            {
                foreach (var node in CurrentSelectedNodes)
                {
                    if (node.NodeModel.NodeType != MMNodeType.Image)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 隐藏批注内容的提示
        /// </summary>
        public override void HideToggleTip()
        {
            // Passing null to ToggleHideTip is how the tip for the comment content gets hidden.
            this.ToggleHideTip(null);
        }

        /// <summary>
        /// 插入链接事件
        /// </summary>
        public override void LinkInsert()
        {
            // Link insertion goes to the NodeLinkInsert subscriber with the node being edited.
            // Without an edit in progress, or with no subscriber, nothing happens.
            if (this.CurrentEditNode != null)
            {
                this.NodeLinkInsert?.Invoke(this.CurrentEditNode);
            }
        }

        /// <summary>
        /// 编辑链接事件
        /// </summary>
        public override void LinkEditEvent()
        {
            if (this.CurrentEditNode != null)
            {
                // Link editing follows the same pattern as insertion, through NodeLinkEdit, and
                // needs a node in edit mode.
                this.NodeLinkEdit?.Invoke(this.CurrentEditNode);
            }
        }

        public override void GotoLinkNode(string linkid)
        {
            // The link id is passed on unchanged, and whichever NodeLinkGotoEvent subscriber is
            // attached finds and navigates to the target node.
            NodeLinkGotoEvent?.Invoke(linkid);
        }

        public override void ShowWarn(string title, string info)
        {
            // Passes the title and text to the map's own ShowWarning so the editor's warnings use
            // the same display.
            ShowWarning(title, info);
        }

        public override void ShowTabelSetting(bool isTable)
        {
            // The flag tells TableActiveChanged subscribers whether the caret is in a table, so
            // table settings can be shown or hidden.
            TableActiveChanged?.Invoke(isTable);
        }
        public override void ShowCustomAttributePop(Point caretLocation, Size caretSize, CustomAttribute customAttribute, CustomAttribute.AttributeChangedEventHandler attributeChanged)
        {
            // Both colours are cleared before the attribute is published to the shared
            // CustomAttributeManager, so the popup starts without the previous foreground or
            // background colour.
            customAttribute.ForegroundColor = string.Empty;
            customAttribute.BackgroundColor = string.Empty;
            CustomAttributeManager.ShareInstance().CustomAttribute = customAttribute;
            // The caret position comes from the editor's coordinate space and is converted to
            // main-window coordinates, because the popup is placed relative to the main window.
            var pt = this.ConvertPointToMainWindow(caretLocation);
            // The popup's change callback is wrapped so that each attribute change and its change
            // type go straight to the handler supplied by the caller.
            ELLEDEX.MapLibrary.Other.Customize.CustomizePopup.ShowInPosition(this, pt, caretSize, delegate (CustomAttribute attribute, AttributeChangeType changeType)
            {
                attributeChanged(attribute, changeType);
            });
        }

        public override void CloseCustomAttributePop()
        {
            // Closes the shared custom-attribute popup through the static CustomizePopup API, so
            // no instance reference is needed here.
            ELLEDEX.MapLibrary.Other.Customize.CustomizePopup.Close();
        }


        public override void CreateNode()
        {
            // A new sibling is created only when a node is being edited, the editor's active
            // visual is not a table, and the node has a parent. The root therefore never gets a
            // sibling this way.
            if (CurrentEditNode != null && !(CurrentEditNode.TextEditor.ActiveVisual is VisualTable)
                            && CurrentEditNode.ParentNode != null)
            {
                // The parent is captured before EndEditNode, so the new text node still goes under
                // the same parent after editing ends. EndEditNode is given true, and only then is
                // the new node created.
                MindBaseNode parentNode = CurrentEditNode.ParentNode;
                this.EndEditNode(true);
                this.NewTextNode(parentNode);
                // Any hover state left from before is cleared so the new node does not appear next
                // to a stale hover highlight.
                if (CurrentHoveredNode != null)
                {
                    CurrentHoveredNode.UnHover();
                    CurrentHoveredNode = null;
                }
            }
        }

        /// <summary>
        /// 计算图片数量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_LocalCount(object sender, RoutedEventArgs e)
        {
            // The three counters start at zero and are passed by reference to CountImageInfo,
            // which walks the tree from the root. The message box then shows one localized line
            // per count, separated by CRLF.
            int ImageLostCount = 0;//图片丢失的数量
            int ImageNoUploadCount = 0;//没有上传的数量
            int LinkedImageNoUpdateCount = 0;//链接图片没有更新本地数量
            CountImageInfo(RootNode, ref ImageLostCount, ref ImageNoUploadCount, ref LinkedImageNoUpdateCount);
            MessageBox.Show(LanguageHelper.GetValue("ImageLostCount") + ImageLostCount.ToString() + "\r\n" + LanguageHelper.GetValue("ImagesNotUploadedCount") + ImageNoUploadCount.ToString() + "\r\n" + LanguageHelper.GetValue("LinkedImagesNotUpdated") + LinkedImageNoUpdateCount.ToString());
        }

        #endregion

        #region 调试操作

        /// <summary>
        /// 遍历打印节点树
        /// </summary>
        /// <param name="node"></param>
        /// <param name="strTitle"></param>
        private void Node_DetailInfo(MindBaseNode node, string strTitle = null)
        {
            // A null title is turned into an empty string so the formatting below never has to
            // handle null.
            if (strTitle == null)
            {
                strTitle = "";
            }

            // Each line is the current prefix, then "|--", then the node's DebugString. Deeper
            // levels get more leading tabs, so the tree shape shows in the indentation.
            string sMsg = String.Format("{0}|--{1}", strTitle, node.DebugString());
            if (node.Brackets != null)
            {
                foreach (var bracket in node.Brackets)
                {
                    // A bracket node is visited only when it exists, is not folded and has
                    // LayoutPosiUtil set, so hidden or unlaid-out bracket nodes are skipped. Its
                    // prefix is tagged with "[Bracket]" and not indented.
                    if (bracket != null
                        && bracket.BracketNode != null
                        && !bracket.BracketNode.Folded
                        && bracket.BracketNode.LayoutPosiUtil != null)
                    {
                        Node_DetailInfo(bracket.BracketNode, strTitle + "[Bracket]");
                    }
                }
            }

            // The tab is added before the children are visited, so each child is one level deeper
            // than its parent, while bracket nodes above keep the parent's level.
            strTitle = "\t" + strTitle;
            foreach (var childNode in node.ChildNodes)
            {
                Node_DetailInfo(childNode, strTitle);
            }
        }

        /// <summary>
        /// 调试：输出节点地图中所有节点的信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Map_DetailInfo(object sender, RoutedEventArgs e)
        {
            if (RootNode != null)
            {
                // The dump starts at the root and covers the whole tree. An empty map is skipped.
                Node_DetailInfo(RootNode);
            }

            // Counts the entries in the visuals collection by stepping through it once.
            int i = 0;
            foreach (var item in visuals)
            {
                i++;
            }
        }
        public DrawingVisual GetNodeDrawingVisual(MindBaseNode node, Boolean waterMarkNeeded = false)
        {
            // Renders a node and its subtree into a DrawingVisual using the map's background
            // brush, current scroll view, layout mode and layout helper. The optional watermark
            // flag is passed to MapScreenShot unchanged.
            ELLEDEX.MapLibrary.PrintScreenshot.MapScreenShot actureScreenShot = new ELLEDEX.MapLibrary.PrintScreenshot.MapScreenShot(this, backBrush, ScrollView, m_isFreeLayout, _layoutHelper, waterMarkNeeded);
            return actureScreenShot.GetDrawingVisualFromNode(node, null, true);
        }
        public DrawingVisual GetNodeDrawingVisual(MindBaseNode node, SolidColorBrush BrackBrush, Boolean waterMarkNeeded = false)
        {
            // Same as the overload above, except that the caller's brush replaces the map
            // background, so a snapshot can be drawn on a different colour.
            ELLEDEX.MapLibrary.PrintScreenshot.MapScreenShot actureScreenShot = new ELLEDEX.MapLibrary.PrintScreenshot.MapScreenShot(this, BrackBrush, ScrollView, m_isFreeLayout, _layoutHelper, waterMarkNeeded);
            return actureScreenShot.GetDrawingVisualFromNode(node, null, true);
        }
        #endregion
    }
}
