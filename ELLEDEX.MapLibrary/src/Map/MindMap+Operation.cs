/*
 * Handles the node context-menu commands of the mind-map canvas. Most handlers log the action and
 * record a tracking event, then act on _currentRightClickNode, on the current selection, or on
 * RootNode when no node was right-clicked. _currentRightClickNode is set by a right-click, or by
 * RunNodeMenuItem when a command comes from the toolbar. Model changes run inside
 * DataInstanceManager.DataTransactionChangeAction, and image edits register the node with
 * FileModifyCheckManager before changing it and ask for a modify-state check afterwards. Some
 * commands are VIP-only and raise ShowVIPPage instead, while export copies a node subtree into a
 * new child-file map and ShowNodeTip and HideBecomeChildTop manage the drag hint box.
 */
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Render;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Visibility = System.Windows.Visibility;
using ELLEDEX.Infrastructure.Manager;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Item_AddContentMap_click(object sender, EventArgs e)
        {
            // Moves the map file held in the clicked menu item's Tag under the right-clicked node,
            // where it is linked as a sub-map.
            Logger.LogInfo("节点上添加子图");
            TrackManager.Instance.RecordClickEvent("Node", "节点上添加子图");
            // The VIP check runs before the node and sender checks, so a non-VIP user sees the
            // sub-map VIP page even when no node was right-clicked, and no data is changed.
            if (!User.Instance.IsVIP)
            {
                ShowVIPPage?.Invoke(VIPFunctionIDs.SubMapAddID, true);
                return;
            }


            if (_currentRightClickNode == null)
            {
                return;
            }

            // The map to attach travels in the MenuItem's Tag, so any other sender, or a Tag that
            // is not a MapModel, ends the command without changes.
            if (!(sender is MenuItem))
            {
                return;
            }

            MenuItem item = sender as MenuItem;
            if (item.Tag != null && item.Tag is MapModel)
            {
                TrackManager.Instance.RecordContentMap();

                // The detach and attach steps are passed as a single action to
                // DataTransactionChangeAction, together with the refresh of the node.
                DataInstanceManager.DataTransactionChangeAction(new Action(() =>
                {
                    MapModel mapModel = item.Tag as MapModel;

                    NodeModel nodeModel = _currentRightClickNode.NodeModel;
                    MapRepository mapDao = new MapRepository(DatabaseType);
                    NodeRepository nodeDao = new NodeRepository(DatabaseType);

                    MapModel oldParentModel = mapModel.ParentFileModel;
                    
                    // A map that already has a parent file is unlinked first: it is removed from
                    // its old source node when it has one, then removed from the old parent, and
                    // the old parent is saved before the map is attached elsewhere.
                    if (oldParentModel != null)
                    {
                        // 移除旧的
                        if (mapModel.SourceNodeModel != null)
                        {
                            nodeDao.RemoveContentMapModel(mapModel, mapModel.SourceNodeModel);
                        }
                        
                        mapDao.RemoveModel(mapModel,false, oldParentModel);
                        mapDao.SaveToDatabase(oldParentModel);
                    }

                    MapModel nodeOwnMapFile = nodeModel.MapModel;
                    // The old parent, which may be null, is passed along with the new link, and
                    // the map then becomes a sub-model of the file that owns the target node.
                    nodeDao.AddContentMapModel(mapModel, nodeModel, ContentMapType.LinkMapAsLinkNode, oldParentModel);
                    mapDao.AddSubModel(mapModel, true, nodeOwnMapFile);

                    // The node's sub-map state is recomputed before Render so the redraw uses it,
                    // and MoveFileNodeInto then tells listeners which file moved into the current
                    // map.
                    _currentRightClickNode.CheckHasSubmap();

                    _currentRightClickNode.Render();
                    MoveFileNodeInto?.Invoke(mapModel, MapModel);
                }));
            }
        }

        /// <summary>
        /// 创建图片节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_CreateImageNode_Click(object sender, EventArgs e)
        {
            // PaymentSource is set to this command's label, and the two analytics calls report the
            // same label before the node is created.
            PaymentSource = "新建图片节点";
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("新建图片节点");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("新建图片节点");

            Logger.LogInfo("本地创建图片节点");
            TrackManager.Instance.RecordClickEvent("Node", "本地创建图片节点");
            // The context menu always imports at the Hight quality setting.
            CreateImageNode(ImageImportQuality.Hight);
        }

        /// <summary>
        /// Lets the user pick an image file and adds it as a new image node under the first
        /// selected node. Nothing happens if the dialog is not confirmed or nothing is selected.
        /// </summary>
        public void CreateImageNode(ImageImportQuality importQuality)
        {
            // 创建一个 OpenFileDialog 对象
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();

            // 设置文件过滤器
            openFileDialog.Filter = $"{LanguageHelper.GetValue("ImageFile")}|*.jpg;*.png;*.jpeg;*.bmp;|{LanguageHelper.GetValue("AllFile")}|*.*";
            // RestoreDirectory makes the dialog put the process's current directory back after it
            // closes.
            openFileDialog.RestoreDirectory = true;
            
            // 显示文件选择对话框
            bool? result = openFileDialog.ShowDialog();
            if (result.Value)
            {
                // 获取选中文件的流
                System.IO.Stream fileStream = openFileDialog.OpenFile();
                if (fileStream != null)
                {
                    try
                    {
                        // Any failure while decoding the picture or creating the node is shown in
                        // a message box with the full exception text, and the finally block closes
                        // the opened stream in every case.
                        BitmapImage image = new BitmapImage(new Uri(openFileDialog.FileName));
                        
                        // Only the first selected node receives the image node. With an empty
                        // selection the chosen file is ignored.
                        if (CurrentSelectedNodes.Count>0)
                        {
                            // 设置图片到图片节点
                            NewImageNode(CurrentSelectedNodes[0], image);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show($"{LanguageHelper.GetValue("WentWrong")}\n{ex.ToString()}", LanguageHelper.GetValue("Infomation"));
                    }
                    finally
                    {
                        fileStream.Close(); // 关闭文件流
                    }
                }
            }
        }

        /// <summary>
        /// 重新选择图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_ReSelectImage_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("图片节点重新选择图片");
            TrackManager.Instance.RecordClickEvent("Node", "图片节点重新选择图片");
            ReselectNodeImage(ImageImportQuality.Hight);
        }

        /// <summary>
        /// Replaces the picture of the right-clicked image node with a chosen file, and resets the
        /// stored size, rotation and storage size so they are worked out again for the new picture.
        /// </summary>
        private void ReselectNodeImage(ImageImportQuality importQuality)
        {
            // 创建一个 OpenFileDialog 对象
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();

            // 设置文件过滤器
            openFileDialog.Filter = $"{LanguageHelper.GetValue("ImageFile")}|*.jpg;*.png;*.jpeg;*.bmp;|{LanguageHelper.GetValue("AllFile")}|*.*";
            openFileDialog.RestoreDirectory = true;

            // 显示文件选择对话框
            bool? result = openFileDialog.ShowDialog();
            if (result.Value)
            {
                // 获取选中文件的流
                System.IO.Stream fileStream = openFileDialog.OpenFile();
                if (fileStream != null)
                {
                    try
                    {
                        BitmapImage image = new BitmapImage(new Uri(openFileDialog.FileName));
                        
                        // Only an image node can take a new picture, so for any other node type
                        // the command ends after the dialog without changes.
                        if (image != null && _currentRightClickNode != null && _currentRightClickNode is MindImageNode)
                        {
                            NodeModel nodeModel = _currentRightClickNode.NodeModel;

                            // The node's state is registered with the modify-check pool before
                            // anything changes, and the CheckFileModifyState call at the end
                            // closes this snapshot-then-check sequence, the same one ImageTurn
                            // uses.
                            NodeModel preModifiedNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(nodeModel);
                            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(nodeModel.MapModel, new List<NodeModel>() { preModifiedNodeModel });

                            MindImageNode imageNode = _currentRightClickNode as MindImageNode;
                            // The picture is swapped on the visual before the transaction, and the
                            // model fields are reset inside it.
                            imageNode.ContentImage = image;

                            DataInstanceManager.DataTransactionChangeAction(new Action(() =>
                            {
                                // Size, angle and storage size from the old picture are zeroed
                                // first, so AdjustImageSize sizes the node from the new image and
                                // not from stale values.
                                imageNode.NodeModel.ImageSize = new KeyValuePair<int, int>(0, 0);
                                imageNode.NodeModel.ImgRotateAngle = 0;
                                imageNode.NodeModel.ImgStorageSize = 0;

                                imageNode.AdjustImageSize();
                                // The uploaded flag is cleared before SaveImage, so the new
                                // picture is stored as not yet uploaded.
                                imageNode.NodeModel.NodeImageUploaded = false;
                                imageNode.SaveImage();

                                imageNode.Render();
                                // The whole map is redrawn after the node's own Render, since the
                                // node's size may have changed.
                                renderMap(true);

                                MapModel mapModel = imageNode.NodeModel?.MapModel;
                                if (mapModel != null)
                                {
                                    // The file's modify state is rechecked at low priority only
                                    // when the node belongs to a map.
                                    FileModifyCheckManager.GetInstance().CheckFileModifyState(mapModel, DatabaseType, ModifyPriority.Low);
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show($"{LanguageHelper.GetValue("WentWrong")}\n{ex.ToString()}", LanguageHelper.GetValue("Infomation"));
                    }
                    finally
                    {
                        fileStream.Close(); // 关闭文件流
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the right-clicked image node's picture through LoadImageAsync(true). Non-image
        /// nodes are ignored.
        /// </summary>
        private void Item_ReDownloadImage_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-图片节点重新加载图片");
            TrackManager.Instance.RecordClickEvent("Node", "图片节点重新加载图片");
            MindImageNode imageNode = _currentRightClickNode as MindImageNode;

            if (imageNode!=null)
            {
                imageNode.LoadImageAsync(true);
            }
        }

        /// <summary>
        /// 90度顺时针旋转
        /// </summary>
        public void Item_ImageRotateRight(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-图片节点顺时针旋转90度");
            TrackManager.Instance.RecordClickEvent("Node", "图片节点顺时针旋转90度");
            // A positive angle turns the picture clockwise and a negative one turns it
            // counter-clockwise, as the two rotate commands pass 90 and -90.
            ImageTurn(90);
        }

        /// <summary>
        /// 90度逆时针旋转
        /// </summary>
        public void Item_ImageRotateLeft(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-图片节点逆时针旋转90度");
            TrackManager.Instance.RecordClickEvent("Node", "图片节点逆时针旋转90度");
            ImageTurn(-90);
        }

        /// <summary>
        /// 图片旋转
        /// </summary>
        /// <param name="Angle"></param>
        private void ImageTurn(int Angle)
        {
            // Rotates the right-clicked image node by Angle degrees, keeps its longer displayed
            // side the same length, and stores the normalized total angle and the new display size
            // in the node model.
            if (_currentRightClickNode == null)
            {
                return;
            }

            try
            {
                // Only ImageNode types are handled, and the MindImageNode cast inside the
                // transaction relies on this check.
                if (_currentRightClickNode.NodeModel.NodeType == MMNodeType.ImageNode)
                {
                    DataInstanceManager.DataTransactionChangeAction(new Action(() =>
                    {
                        
                        NodeModel nodeModel = _currentRightClickNode.NodeModel;
                        // The pre-change state is taken before rotating and put in the
                        // modify-check pool only when the node has a map, the same map later
                        // passed to CheckFileModifyState.
                        NodeModel preModifiedNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(nodeModel);

                        MindImageNode imgNode = (MindImageNode)_currentRightClickNode;
                        MapModel mapModel = imgNode.NodeModel?.MapModel;
                        if (mapModel != null)
                        {
                            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(mapModel, new List<NodeModel>() { preModifiedNodeModel });
                        }

                        BitmapSource preModifiedImage = imgNode.ContentImage;
                        // The current display size is kept so the rotated picture can be scaled
                        // back to the same longest side.
                        double preModifiedWidth = imgNode.ContentRect.Width, preModifiedHeight = imgNode.ContentRect.Height;
                        BitmapSource RotateImg = imgNode.RotateImage(preModifiedImage, Angle);

                        if (RotateImg != null)
                        {
                            imgNode.ContentImage = RotateImg;
                            double Nowwidth= RotateImg.Width, Nowheight = RotateImg.Height;
                            // The ratio maps the new longest side onto the old one. For example, a
                            // 200x100 display whose rotated bitmap is 100x200 gives 200/200 = 1,
                            // so the display becomes 100x200. If the rotated bitmap were 50x100,
                            // the ratio would be 2 and the display again 100x200.
                            double NewRatio = Math.Max(preModifiedWidth, preModifiedHeight) / Math.Max(Nowwidth, Nowheight);
                            preModifiedWidth = Nowwidth * NewRatio;
                            preModifiedHeight = Nowheight * NewRatio;
                        }
                        else
                        {
                            // When RotateImage returns null, the model is not saved, resized or
                            // redrawn.
                            return;
                        }

                        int RotateAngle = imgNode.NodeModel.ImgRotateAngle;
                        RotateAngle += Angle;
                        // Adding 360 before the modulo keeps the stored angle between 0 and 359 on
                        // left turns. For example, 0 + (-90) = -90, and (-90 + 360) % 360 = 270.
                        // Turning right from 270 gives 360, which becomes 0.
                        RotateAngle = (RotateAngle + 360) % 360;
                        imgNode.NodeModel.ImgRotateAngle = RotateAngle;
                        // The display size is truncated to whole pixels when stored.
                        imgNode.NodeModel.ImageSize = new KeyValuePair<int, int>((int)preModifiedWidth, (int)preModifiedHeight);

                        // The model is saved directly through NodeRepository before the visual is
                        // resized.
                        new NodeRepository(DatabaseType).SaveToDatabase(imgNode.NodeModel);

                        // CalculateTotalSize turns the picture size into the node's full size, and
                        // RenderWithFocusNode redraws the map with this node as the focus.
                        imgNode.Size = imgNode.CalculateTotalSize(new Size(preModifiedWidth, preModifiedHeight));

                        this.RenderWithFocusNode(imgNode);

                        if (mapModel != null)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(mapModel, DatabaseType, ModifyPriority.Low);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Rotation errors are only logged, and the user sees no message.
                Logger.LogException("旋转图片时出错！", ex);
            }

        }

        /// <summary>
        /// Fills the shared ImageInfoData instance with the right-clicked image node's id, URL,
        /// size, rotation and storage size, then shows the image panel as a modal dialog. For a
        /// node that is not an image node, the panel opens with whatever the shared instance
        /// already holds.
        /// </summary>
        private void Item_ImageInfo(object sender, RoutedEventArgs e)
        {
            MindImageNode imageNode = _currentRightClickNode as MindImageNode;
            Other.Customize.ImagePanel ImageInfo = new Other.Customize.ImagePanel();
            Data.ImageInfoData data = Data.ImageInfoData.ShareInstance();
            if (imageNode != null)
            {
                data.ImageID = imageNode.NodeModel.Identifier;
                if (imageNode.Width != double.NaN && imageNode.Height != double.NaN)
                {
                    data.ImageSize = imageNode.Width.ToString();
                }
                data.ImageUrl = imageNode.NodeModel.ImageUrl;
                data.ImageSize = MMNodeBaseUtils.SizeToString(imageNode.NodeModel.ImageSize);
                // Rotation is shown with a degree sign, and storage size in KB.
                data.ImgRotateAngle = $"{imageNode.NodeModel.ImgRotateAngle}°";
                data.ImgStroageSize = $"{imageNode.NodeModel.imgStorageSize} KB";
            }
            ImageInfo.ShowDialog();
        }

        /// <summary>
        /// 添加父级节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_CreateParentNode_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// 插入公式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_InsertFormulaItem_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-插入公式！");
            TrackManager.Instance.RecordClickEvent("Node", "插入表格");

            // The formula editing itself is left to NodeFormulaInsert subscribers. Without a
            // right-clicked node or a subscriber, nothing happens.
            if (_currentRightClickNode != null)
            {
                NodeFormulaInsert?.Invoke(_currentRightClickNode);
            }
        }

        /// <summary>
        /// 插入表格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Item_InsertTableItem_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-插入表格！");
            TrackManager.Instance.RecordClickEvent("Node", "插入表格");
            // Non-VIP users get the table VIP page, and no table is inserted.
            if (!User.Instance.IsVIP)
            {
                ShowVIPPage?.Invoke(VIPFunctionIDs.TableInsertID, true);
                return;
            }

            if (_currentRightClickNode != null)
            {
                // Table insertion is left to NodeTableInsert subscribers, which receive the
                // right-clicked node.
                NodeTableInsert?.Invoke(_currentRightClickNode);
            }
        }

        /// <summary>
        /// 工具栏入口：对第一个选中节点执行右键菜单项，与右键点击该节点后选择此项相同。
        /// </summary>
        public void RunNodeMenuItem(RoutedEventHandler item)
        {
            // The right-click target becomes the first selected node, or null when the selection
            // is empty or null. Handlers that fall back to RootNode on null, such as printing,
            // then act on the root.
            _currentRightClickNode = CurrentSelectedNodes?.FirstOrDefault();
            // The handler receives the map itself as sender and null event args. Handlers that
            // need a MenuItem sender, such as the sub-map command, stop early when called this
            // way.
            item(this, null);
        }

        /// <summary>
        /// 添加重要标记
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_AddMark_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-添加重要标记！");
            TrackManager.Instance.RecordClickEvent("Node", "插入重要标记");

            if (_currentRightClickNode == null)
            {
                return;
            }

            // Only normal nodes can carry the important mark, so other node types end the command.
            MindNormalNode normalNode = _currentRightClickNode as MindNormalNode;

            if (normalNode == null)
            {
                return;
            }

            // The mark is added through the undoable icon call with kind ImportantMark and value
            // "1". The remove command uses the same kind and value.
            normalNode.AddIconVisual_UnDo(IconVisualKindEnum.ImportantMark, "1");
        }

        /// <summary>
        /// 注释按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void CommentIcon_Click(object sender, EventArgs args)
        {

        }

        /// <summary>
        /// 移除重要标记
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_RemoveMark_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-移除重要标记！");
            TrackManager.Instance.RecordClickEvent("Node", "删除重要标记");
            if (_currentRightClickNode == null)
            {
                return;
            }

            MindNormalNode normalNode = _currentRightClickNode as MindNormalNode;

            if (normalNode == null)
            {
                return;
            }

            // Removal mirrors the add command, with the same icon kind and value, so it takes off
            // the mark that command added.
            normalNode.RemoveIconVisual_UnDo(IconVisualKindEnum.ImportantMark, "1");
        }

        /// <summary>
        /// 插入链接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_InsertLink_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-插入链接");

            TrackManager.Instance.RecordClickEvent("Node", "插入链接");
            if(_currentRightClickNode!=null)
            {
                // Link insertion is handed to NodeLinkInsert subscribers, which receive the
                // right-clicked node.
                NodeLinkInsert?.Invoke(_currentRightClickNode);
            }
        }

        /// <summary>
        /// 摄像头拍照创建图片节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Photograph_Click(object sender, EventArgs e)
        {
            PaymentSource = "新建图片节点";
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("新建图片节点");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("新建图片节点");
            Logger.LogInfo("用户事件-摄像头拍照创建图片节点");
            TrackManager.Instance.RecordClickEvent("Node", "摄像头拍照创建图片节点");
            
            // Dispatcher.Invoke runs the camera capture synchronously on the UI thread. The call
            // is skipped when there is no current Application.
            Application.Current?.Dispatcher.Invoke(new Action(() => {
                CreateImageNodeWithCamera();
            }));

            // The usage upload runs after the capture call returns.
            SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("新建", "图片节点", "节点右键菜单");
        }

        /// <summary>
        /// 添加注释
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_NewComment_Click(object sender, EventArgs e)
        {
            // A comment is created through NewTextNode with the arguments false and true, the same
            // call the table-node command makes.
            NewTextNode(_currentRightClickNode, false, true);
            SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("注释","添加","右键菜单");
        }

        /// <summary>
        /// 新建表格节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_NewTableNode_Click(object sender, EventArgs e)
        {
            // The null check comes before the analytics and tracking calls, so nothing is recorded
            // without a right-clicked node.
            if (_currentRightClickNode == null)
            {
                return;
            }

            PaymentSource = "新建表格节点";
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("新建表格节点");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("新建表格节点");

            Logger.LogInfo("用户事件-新建表格节点");
            TrackManager.Instance.RecordClickEvent("Node", "新建表格节点");
            // Non-VIP users get the table VIP page after tracking has been recorded, and no node
            // is created.
            if (!User.Instance.IsVIP)
            {
                ShowVIPPage?.Invoke(VIPFunctionIDs.TableInsertID, true);
                return;
            }

            NewTextNode(_currentRightClickNode, false, true);
            SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("新建", "表格节点", "节点右键菜单");
        }

        /// <summary>
        /// 收起所有子节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Item_CollapseAllNodesRecursively_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-收起所有节点");
            // NodeFoldMouseUp listeners are notified before the fold, outside the transaction.
            if (NodeFoldMouseUp != null)
            {
                NodeFoldMouseUp();
            }

            // When no node was right-clicked, the whole tree is folded from RootNode, and a
            // canvas-level tracking event is recorded instead of a node one.
            DataInstanceManager.DataTransactionChangeAction(new Action(() =>
            {
                if (_currentRightClickNode != null)
                {
                    TrackManager.Instance.RecordClickEvent("Node", "收起所有子节点");
                    NodeModel nodeModel = _currentRightClickNode.NodeModel;
                    _currentRightClickNode.FoldAllChildren(true, true);
                }
                else
                {
                    TrackManager.Instance.RecordClickEvent(GetType().Name, "画布节点全部收起");
                    RootNode.FoldAllChildren(true, true);
                }
            }));
        }

        /// <summary>
        /// 展开所有子节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Item_ExpandSubNodesRecursively_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-展开所有节点");
            if (NodeUnFoldMouseUp != null)
            {
                NodeUnFoldMouseUp();
            }

            // Mirrors the fold command: a right-clicked node unfolds its own subtree, otherwise
            // the whole tree unfolds from RootNode.
            DataInstanceManager.DataTransactionChangeAction(new Action(() =>
            {
                if (_currentRightClickNode != null)
                {
                    TrackManager.Instance.RecordClickEvent("Node", "展开所有子节点");
                    NodeModel nodeModel = _currentRightClickNode.NodeModel;
                    _currentRightClickNode.UnFoldAllChildren(true, true);
                }
                else
                {
                    TrackManager.Instance.RecordClickEvent(GetType().Name, "画布节点全部展开");
                    RootNode.UnFoldAllChildren(true, true);
                }
            }));
        }

        public void ClearRelativePostionWithRevert()
        {
            // PosRevert runs inside RunUndoTransection, so clearing the manual position offsets is
            // recorded as an undoable change.
            this.RunUndoTransection(() =>
            {
                this.PosRevert();
            });
        }
        private void Item_EditNote_Click(object sender, EventArgs e)
        {
            // The target is the node whose comment visual was clicked, held in visualComment, not
            // _currentRightClickNode.
            PopupCommentWindowForNode(this.visualComment.Node);   
        }
        private void Item_DeleteNote_Click(object sender, EventArgs e)
        {
            // Removes the comment of the node held by visualComment, then records the deletion in
            // the usage upload.
            this.RemoveComment(this.visualComment.Node);
            SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("注释","删除","右键菜单");
        }
        private void PosRevert()
        {
            // With no selected nodes, the whole tree is reset from the root. Otherwise each
            // selected node and its descendants are reset.
            if (RootNode == null || CurrentSelectedNodes == null)
            {
                return;
            }

            // 框选节点进行坐标还原
            if (CurrentSelectedNodes.Count == 0)
            {
                this.RootNode.ClearRelativePostionRecursive();
            }
            else
            {
                // 右键点击节点进行坐标还原

                List<MindBaseNode> selectedNodes = CurrentSelectedNodes.ToList();
                // The loop walks a copy of the selection, so changes to CurrentSelectedNodes
                // during a reset do not affect the iteration.
                foreach (MindBaseNode node in selectedNodes)
                {
                    if (node != null)
                    {
                        node.ClearRelativePostionRecursive();
                    }
                }
            }
        }

        /// <summary>
        /// 全选节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_SelectAll_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-全选节点");
            TrackManager.Instance.RecordClickEvent(GetType().Name, "画布全选节点");
            // Selecting all nodes is handled by SelectAll.
            this.SelectAll();
        }

        /// <summary>
        /// 重新载入图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_ReFetchImage_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-重新载入图片");
            TrackManager.Instance.RecordClickEvent(GetType().Name, "画布重新载入图片");
            // Reloading is left to ReFetchImageEvent subscribers, and no node is needed.
            ReFetchImageEvent?.Invoke();
        }

        /// <summary>
        /// 导出当前节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_ExportNodeRecursively_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-导出节点");
            TrackManager.Instance.RecordExportFile("节点右键导出MKR");

            // Exports a copy of the right-clicked node's subtree as a standalone map file. Any
            // failure while building or exporting it is logged only.
            if (_currentRightClickNode != null && _currentRightClickNode.NodeModel != null)
            {
                try
                {
                    // The export map is built in memory by CreateNewMapWithNode and handed to
                    // MindMapUtils.ExportFile with the notice callback.
                    MapModel targetMap = CreateNewMapWithNode(_currentRightClickNode.NodeModel);
                    MindMapUtils.ExportFile(targetMap, NoticeInfoShow_New,true);
                }
                catch (Exception ex)
                {
                    Logger.LogException("导出节点失败", ex);
                }
            }
        }

        /// <summary>
        /// 截图到本地
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_ScreenShotToLocal_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-截图到本地");
            TrackManager.Instance.RecordExportPNG("Node");

            // A local screenshot needs the node's export file name, so a null target stops here.
            // The clipboard command passes its target through even when it is null.
            if (_currentRightClickNode == null)
            {
                return;
            }
            // The last argument is false here and true in the clipboard command. The clipboard
            // command also passes an empty file name.
            MapExportImageEvent(_currentRightClickNode, _currentRightClickNode.NodeModel.ExportFileName(), false);
        }

        /// <summary>
        /// 截图到剪切板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_ScreenShotToClipBoard_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-截图到剪切板");
            TrackManager.Instance.RecordExportClipBoard("节点右键截图到剪切板");

            MapExportImageEvent(_currentRightClickNode,"",true);
        }


        /// <summary>
        /// 打印节点
        /// 右击地图节点时，若地图上未选中节点，节点为根节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_PrintNode_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-打印节点");

            // Printing falls back to RootNode when nothing was right-clicked. The tracking label
            // is "Node" in that case and the map's type name otherwise.
            MindBaseNode node = this._currentRightClickNode;
            if(node == null)
            {
                TrackManager.Instance.RecordPrintText("Node");
                node = this.RootNode;
            }
            else
            {
                TrackManager.Instance.RecordPrintText(GetType().Name);
            }

            if (node != null)
            {
                PrintNodeEvent?.Invoke(node);
                // After printing, the map is re-rendered with the root as focus, whichever node
                // was printed.
                this.RenderWithFocusNode(RootNode);
            }
        }

        /// <summary>
        /// 选择所有子节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_SelectAllChildren_Click(object sender, EventArgs e)
        {

            Logger.LogInfo("选择所有子节点");
            TrackManager.Instance.RecordClickEvent("Node", "选择所有子节点");

            if(_currentRightClickNode!=null)
            {
                // Selects the right-clicked node's subtree with folded nodes included, since
                // ignoreFolded keeps its default of false.
                SelectAllChildrenNodeForNode(_currentRightClickNode);
            }
        }

        /// <summary>
        /// 选择节点的所有子节点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="ignoreFolded">是否忽略收起的节点</param>
        private void SelectAllChildrenNodeForNode(MindBaseNode node, bool ignoreFolded = false)
        {
            // Replaces the selection: each previously selected node is unselected and redrawn,
            // then the result of SelectAllNodes becomes the new selection with node as
            // CurrentSelectedNode.
            if (CurrentSelectedNodes.Count > 0)
            {
                foreach (MindBaseNode selectedNode in CurrentSelectedNodes)
                {
                    selectedNode.UnSelect();
                    selectedNode.Render();
                }
            }

            var newNodes = node.SelectAllNodes(ignoreFolded);
            CurrentSelectedNode = node;
            CurrentSelectedNodes = newNodes;

            // Listeners receive the new selection list after both selection properties are
            // updated.
            this.NodeSelectedChanged?.Invoke(this.CurrentSelectedNodes);
        }

        #region Create Image Node

        /// <summary>
        /// 摄像头拍照创建图片节点
        /// </summary>
        private void CreateImageNodeWithCamera()
        {
        }

        private void CreateImageNodeWithCellPhone()
        {
        }

        /// <summary>
        /// Converts a GDI+ image to a WPF BitmapImage by encoding it as PNG into a memory stream.
        /// OnLoad caching reads the whole image during EndInit, so the stream can be disposed when
        /// the using block ends. The passed-in image is disposed here, so callers must not use it
        /// afterwards.
        /// </summary>
        private BitmapImage ConvertImageToBitmapImage(System.Drawing.Image image)
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image);
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                // The stream is rewound after saving so the decoder reads it from the start.
                memoryStream.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                image.Dispose();
                bitmap.Dispose();
                return bitmapImage;
            }
        }
        #endregion

        private MapModel CreateNewMapWithNode(NodeModel nodeModel)
        {
            // Builds an unsaved child-file map whose root is a copy of nodeModel. Skin, layout and
            // line type come from the node's map, the name comes from the node text or the
            // localized "Unnamed" text, and node types below the root are reassigned by depth.
            MapModel sourceMap = nodeModel.MapModel;
            MapModel newMapModel = new MapModel();
            // The subtree is copied through a Local repository whatever the map's DatabaseType is.
            NodeModel rootNodeModel = new NodeRepository(DatabaseType.Local).CopyNodeModel(nodeModel, false, true, false);

            newMapModel.SkinIndex = sourceMap.SkinIndex;
            newMapModel.LayoutType = sourceMap.LayoutType;
            newMapModel.LineType = sourceMap.LineType;
            newMapModel.FileType = MMMapType.ChildFile;
            newMapModel.Name = string.IsNullOrEmpty(rootNodeModel.Text) ? LanguageHelper.GetValue("Unnamed") : rootNodeModel.Text;
            rootNodeModel.NodeType = MMNodeType.RootNode;
            UpdateNodeTypeRecursively(rootNodeModel);
            newMapModel.RootNodeModel = rootNodeModel;
            newMapModel.RootNodeId = rootNodeModel.Identifier;
            rootNodeModel.MapId = newMapModel.Identifier;

            // Child file models come from a copy of the current MapModel made without copying
            // identifiers. They are then re-parented to the new map, so they point at it instead
            // of the copied map.
            MapModel copiedMapModel = new MapRepository(DatabaseType.Local).CopyMapModel(MapModel, false, copyIdentifier: false);
            newMapModel.ChildFileModels = copiedMapModel.ChildFileModels;
            var childFileModels = newMapModel.ChildFileModels;
            if (childFileModels != null && childFileModels.Any())
            {
                foreach (var childFileModel in childFileModels)
                {
                    childFileModel.ParentId = newMapModel.Identifier;
                    childFileModel.ParentFileModel = newMapModel;
                }
            }
            newMapModel.ChildIds = copiedMapModel.ChildIds;
            newMapModel.Expanded = copiedMapModel.Expanded;

            // Setting the root's MapModel completes the link between root and map that was started
            // with RootNodeId and MapId above.
            rootNodeModel.MapModel = newMapModel;

            return newMapModel;
        }

        private void UpdateNodeTypeRecursively(NodeModel nodeModel)
        {
            // Children of the root become PrimaryNode and every deeper level becomes
            // SecondaryNode. Image and content-map nodes keep their type, and their subtrees are
            // not visited. For example, root > A > B > C gives A Primary, and B and C Secondary.
            foreach (NodeModel childNodeModel in nodeModel.Children)
            {
                if ((childNodeModel.NodeType != MMNodeType.ImageNode && childNodeModel.NodeType != MMNodeType.ContentMapNode))
                {
                    if (nodeModel.NodeType == MMNodeType.RootNode)
                    {
                        childNodeModel.NodeType = MMNodeType.PrimaryNode;
                    }
                    else if (nodeModel.NodeType == MMNodeType.PrimaryNode)
                    {
                        childNodeModel.NodeType = MMNodeType.SecondaryNode;
                    }
                    else
                    {
                        childNodeModel.NodeType = MMNodeType.SecondaryNode;
                    }
                    UpdateNodeTypeRecursively(childNodeModel);
                }
            }
        }

        /// <summary>
        /// this function show tip about detach/attach current selected node
        /// </summary>
        /// <param name="node"></param>
        private void ShowNodeTip(MindBaseNode node,int kind)
        {
            // Draws a red hint box above node that says where a dragged node will go. Kind 0, 2,
            // -2 and -1 choose the below, above, left and right texts, and any other kind chooses
            // the child text.
            if(node == null)
            {
                return;
            }

            // The tip visual is added to the canvas once, until HideBecomeChildTop removes it and
            // clears the flag.
            if (!_becomeChildTipHasShown)
            {
                _becomeChildTipHasShown = true;
                AddVisual(BecomeChildTip, false);
            }
            
            // The box is redrawn only when the target node or kind changes. A root target always
            // shows the child text and forces ShowTipkind to 1.
            if (tipShownNode == null || tipShownNode != node || ShowTipkind != kind)
            {
                ShowTipkind = kind;
                tipShownNode = node;
                Typeface typeface = NodeRender.GetInstance().DefaultDrawer.Typeface;
                using (DrawingContext dc = BecomeChildTip.RenderOpen())
                {
                    // create the formatted text
                    string tipString = string.Empty;

                    if (node.IsRootNode())
                    {
                        tipString = LanguageHelper.GetValue("BecomeChildNode");
                        ShowTipkind = 1;
                    }
                    else if(kind == 0)
                    {
                        tipString = LanguageHelper.GetValue("BecomeDownerNode");
                    }
                    else if (kind == 2)
                    {
                        tipString = LanguageHelper.GetValue("BecomeUpperNode");
                    }
                    else if (kind == -2)
                    {
                        tipString = LanguageHelper.GetValue("BecomeLeftNode");
                    }
                    else if (kind == -1)
                    {
                        tipString = LanguageHelper.GetValue("BecomeRightNode");
                    }
                    else
                    {
                        tipString = LanguageHelper.GetValue("BecomeChildNode");
                    }
                    FormattedText ft = new FormattedText(tipString, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 16, Brushes.White);
                    double ftHeight = ft.Height;
                    double ftWidth = ft.Width;
                    // The box pads the text by 20 px left and right and 10 px top and bottom, is
                    // centered on the node's content width, and sits 10 px above the node. For
                    // example, at X = 100 with content width 80 and text width 60, the box is 100
                    // wide and its left edge is 100 + round(-10) = 90.
                    double tipWidth = ftWidth + 40;
                    double tipHeight = ftHeight + 20;
                    double tipLeft = node.Location.X + System.Math.Round((node.ContentRect.Width - tipWidth) / 2);
                    double tipTop = node.Location.Y - tipHeight - 10;
                    // draw the outline (based on the text size)
                    double borderv = 0.5 + 100; // .5 required for lines at border to be ... normal sized
                    GuidelineSet gs = new GuidelineSet(new double[]
                    {
                                    borderv
                    }, new double[]
                    {
                                    borderv
                    });
                    dc.PushGuidelineSet(gs);
                    dc.DrawRectangle(
                                new SolidColorBrush(Color.FromArgb(255, 252, 98, 93)),
                                null,
                                new Rect(tipLeft, tipTop, tipWidth, tipHeight));
                    // Rounding the centering offsets keeps the text on whole pixels inside the
                    // box.
                    Point textLocation = new Point(tipLeft + System.Math.Round((tipWidth - ftWidth) / 2), tipTop + System.Math.Round((tipHeight - ftHeight) / 2));
                    dc.DrawText(ft, textLocation);
                }
            }
        }

        private void HideBecomeChildTop()
        {
            // Clearing both the flag and the cached node makes the next ShowNodeTip add the visual
            // again and redraw, even for the same node and kind.
            _becomeChildTipHasShown = false;
            tipShownNode = null;
            RemoveVisual(BecomeChildTip);
        }

    }
}
