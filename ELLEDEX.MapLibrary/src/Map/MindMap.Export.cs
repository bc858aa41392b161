/*
 * Exports a whole map or one node's subtree to XPS, PDF or image files, and handles the node
 * right-click actions of the map control: copy, cut, paste, delete, label creation, lost-child
 * recovery, and the creation, migration, revocation and opening of sub-maps. Each export asks for
 * a target path, shows a waiting notice window, renders the node into a DrawingVisual through
 * GetNodeDrawingVisual and hands it to a MapXPSDocument. It then fires MemoryClear asynchronously,
 * closes the notice and reports any failure. The context-menu handlers act on the shared
 * _currentRightClickNode field, often merged with CurrentSelectedNodes, and then send a usage
 * record chosen by node type. Data-changing actions run inside DataInstanceManager transactions
 * and persist through NodeRepository and MapRepository, and several are limited to VIP users.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.PrintScreenshot;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using Newtonsoft.Json;
using GoogleAnalysis.Shared;
using NetPowAnalysisUnite;
using System.Windows.Interop;
using System.Windows.Ink;
using Window = System.Windows.Window;

namespace ELLEDEX.MapLibrary.Map
{
    /// <summary>
    /// 思维导图
    /// </summary>
    public partial class MindMap : IKeyboardOwner
    {
        #region 公共成员

        /// <summary>
        /// 导出节点XPS事件
        /// </summary>
        /// <param name="node"></param>
        public void NodeExportXPS(MindBaseNode node, string defFileName)
        {
            // A null node returns before any dialog opens, so no file is written.
            if (node == null)
            {
                return;
            }

            // The dialog's file name is pre-filled with defFileName, and RestoreDirectory makes
            // the dialog restore the process working directory after it closes.
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "XPS文档(*.xps)|*.xps";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.FileName = defFileName;
            saveFileDialog.RestoreDirectory = true;
            // ShowDialog returns a nullable bool, and GetValueOrDefault turns a cancelled dialog
            // (false) or a null result into false, so nothing is exported.
            if (!saveFileDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            // The notice is shown before rendering starts so the user sees it during the
            // synchronous export below, and it is closed once ExportXPS returns.
            Window noticeInfo = NoticeInfoShow_New(string.Empty, LanguageHelper.GetValue("ExportingXpsWait"));

            // The XPS path calls the one-argument overload, whereas NodeExportPDF passes a second
            // flag.
            DrawingVisual drawingVisual = GetNodeDrawingVisual(node);

            string exportFileName = saveFileDialog.FileName;

            MapXPSDocument xpsDocument = new MapXPSDocument(this);

            // ExportXPS reports success as a bool, and every export call in this file passes true
            // as the third argument.
            bool exportRet = xpsDocument.ExportXPS(exportFileName, drawingVisual, true);

            // BeginInvoke queues the MemoryClear delegate asynchronously, so this method does not
            // wait for it; the null-conditional skips the call when no handler is attached.
            MemoryClear?.BeginInvoke(null,null);

            noticeInfo.Close();
            if (!exportRet)
            {
                // An error dialog appears only on a false result; a successful export just closes
                // the notice.
                ErrorInfoShow(LanguageHelper.GetValue("ExportXpsFile"), LanguageHelper.GetValue("ExportFail"));
            }
        }
        /// <summary>
        /// 导出节点PDF事件
        /// </summary>
        /// <param name="node"></param>
        public void NodeExportPDF(MindBaseNode node, string defFileName)
        {
            if (node == null)
            {
                return;
            }

            // This flag is set to true only for non-VIP users and is passed as the second argument
            // of GetNodeDrawingVisual; VIP users keep false.
            bool exportPDFWithoutWatemark = false;
            if (!User.Instance.IsVIP)
            {
                exportPDFWithoutWatemark = true;

                // ExportPDFTipShow asks a non-VIP user how to continue. With no handler the result
                // is null, which is neither VIP nor Confirm, so the export is abandoned.
                MindMessageResult? messageResult = this.ExportPDFTipShow?.Invoke();
                if (messageResult == MindMessageResult.VIP)
                {
                    // Choosing VIP opens the VIP page for the watermark-free PDF feature and ends
                    // the export without writing a file.
                    ShowVIPPage?.Invoke(VIPFunctionIDs.ExportPDFWithoutWatermarkID, false);
                    return;
                }
                else if (messageResult != MindMessageResult.Confirm)
                {
                    // Any answer other than Confirm, including null, cancels the export before the
                    // file dialog opens.
                    return;
                }
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "PDF文档(*.pdf)|*.pdf";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.FileName = defFileName;
            saveFileDialog.RestoreDirectory = true;
            if (!saveFileDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            Window noticeInfo = NoticeInfoShow_New(string.Empty, LanguageHelper.GetValue("ExportingPdfWait"));

            //导图中所有节点高清渲染
            Application.Current.Dispatcher.Invoke(() => RootNode.LoadAllNodeImage());

            // The preceding Dispatcher.Invoke blocks until every node of the map has loaded its
            // images, so this visual is built after that load has finished.
            DrawingVisual drawingVisual = GetNodeDrawingVisual(node, exportPDFWithoutWatemark);

            string exportFileName = saveFileDialog.FileName;

            MapXPSDocument xpsDocument = new MapXPSDocument(this);

            // ExportPDF returns a bool like ExportXPS and works from the same kind of
            // DrawingVisual.
            bool exportRet = xpsDocument.ExportPDF(exportFileName, drawingVisual, true);

            MemoryClear?.BeginInvoke(null, null);

            noticeInfo.Close();
            if (!exportRet)
            {
                ErrorInfoShow(LanguageHelper.GetValue("ExportPdf"), LanguageHelper.GetValue("ExportFail"));
            }
        }

        /// <summary>
        /// Exposes the notice-window factory to outside callers; whoever receives the Window is
        /// responsible for closing it.
        /// </summary>
        public Window CreateNoticeInfo(string info, string message)
        {
            return NoticeInfoShow_New(info, message);
        }

        /// <summary>
        /// 导出节点图片
        /// </summary>
        /// <param name="node"></param>
        /// <param name="quality"></param>
        public void NodeExportImage(MindBaseNode node, ImageExportQuality quality, string defFileName)
        {
            // Unlike the XPS and PDF exports, this method also needs RootNode when another node is
            // passed, because images for the whole map are loaded from RootNode below.
            if (RootNode is null)
            {
                return;
            }
            if (node == null)
            {
                return;
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // AddExtension appends the selected filter's extension when the user types a name
            // without one.
            saveFileDialog.AddExtension = true;
            saveFileDialog.Filter = LanguageHelper.GetValue("ImageFile") + "(*.png)|*.png";
            saveFileDialog.Filter += "|" + LanguageHelper.GetValue("ImageFile") + "(*.jpg)|*.jpg";
            saveFileDialog.Filter += "|" + LanguageHelper.GetValue("ImageFile") + "(*.jpeg)|*.jpeg";
            saveFileDialog.Filter += "|" + LanguageHelper.GetValue("ImageFile") + "(*.bmp)|*.bmp";
            // FilterIndex is one-based, so 2 preselects the second filter, the jpg entry.
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.FileName = defFileName;
            saveFileDialog.RestoreDirectory = true;
            if (!saveFileDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            // exRet holds an error message. An empty string means success, which is the reverse of
            // the bool results of the other two exports.
            string exRet = "";

            Window noticeInfo = NoticeInfoShow_New(string.Empty, LanguageHelper.GetValue("ExportingImageWait"));

            //导图中所有节点高清渲染
            RootNode.LoadAllNodeImage();

            DrawingVisual drawingVisual = GetNodeDrawingVisual(node);

            MapXPSDocument xpsDocument = new MapXPSDocument(this);
            // No separate format argument is passed, so the filter the user chose reaches
            // ExportImage only through the extension of the file name, alongside the quality
            // setting.
            exRet = xpsDocument.ExportImage(saveFileDialog.FileName, drawingVisual, true, quality);

            MemoryClear?.BeginInvoke(null, null);

            noticeInfo.Close();
            // A non-empty message is shown as the failure details.
            if (!string.IsNullOrEmpty(exRet))
            {
                ErrorInfoShow(LanguageHelper.GetValue("ExportImageFail"), exRet);
            }
        }

        #endregion


        #region --事件--

        /// <summary>
        /// 导出文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Map_ExportFile(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-Map-导出文件");
            // The handler delegates to the public ExportCurrentMap, so the same export can also be
            // started from code.
            ExportCurrentMap();
        }

        public void ExportCurrentMap()
        {
            Logger.LogInfo("用户事件-Map-导出MKR");

            TrackManager.Instance.RecordExportFile("画布右键导出MKR");
            // MindMapUtils.ExportFile receives the notice-window factory so it can open its own
            // progress window; the final true is passed through unchanged.
            MindMapUtils.ExportFile(this.MapModel, NoticeInfoShow_New, true);
        }
        /// <summary>
        /// 导出XPS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Map_ExportXPS(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-Map-导出XPS");
            // Passing RootNode exports the whole map, and the default file name comes from the map
            // model with the .xps extension.
            NodeExportXPS(RootNode, MapModel.ExportFileName(".xps"));
        }
        /// <summary>
        /// 导出PDF
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Map_ExportPDF(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-Map-导出PDF");

            TrackManager.Instance.RecordExportPDF("画布右键打印");
            NodeExportPDF(RootNode, MapModel.ExportFileName(".pdf"));
        }
        /// <summary>
        /// 导出图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Map_ExportImage(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo("用户事件-Map-导出图片");

            TrackManager.Instance.RecordExportPNG("画布右键截图");
            // Unlike XPS and PDF, the canvas image export does not call NodeExportImage directly.
            // It raises MapExportImageEvent with RootNode, a file name without an extension, and
            // false.
            MapExportImageEvent?.Invoke(RootNode, MapModel.ExportFileName(""), false);
        }
        private void Item_ExportXPS(object sender, RoutedEventArgs e)
        {
            // Node-level handlers act on _currentRightClickNode and do nothing while it is null.
            if (_currentRightClickNode == null)
            {
                return;
            }

            Logger.LogInfo("用户事件-Map-导出XPS");
            var model = _currentRightClickNode.NodeModel;
            // The default file name comes from the right-clicked node's own model, not from the
            // map.
            NodeExportXPS(_currentRightClickNode, model.ExportFileName(".xps"));

        }

        private void Item_ExportPDF(object sender, RoutedEventArgs e)
        {
            if (_currentRightClickNode == null)
            {
                return;
            }

            Logger.LogInfo("用户事件-Map-导出PDF");

            TrackManager.Instance.RecordExportPDF("节点右键导出PDF");

            var model = _currentRightClickNode.NodeModel;
            NodeExportPDF(_currentRightClickNode, model.ExportFileName(".pdf"));
        }


        /// <summary>
        /// Walks the descendants of node depth-first; node itself is never inspected. It adds to
        /// three counters passed by ref, so totals accumulate across the recursive calls and the
        /// caller must start them at the values it wants, normally zero.
        /// </summary>
        public void CountImageInfo(MindBaseNode node, ref int localMissing, ref int noUpdatedImage, ref int noUploadImage)
        {
            // A node without children returns at once. ChildNodes has to be non-null here, because
            // Any is called on it.
            if (!node.ChildNodes.Any())
            {
                return;
            }

            foreach (var childNode in node.ChildNodes)
            {
                if (childNode is MindImageNode)
                {
                    var nodeModel = childNode.NodeModel;
                    if (nodeModel != null)
                    {
                        bool localExist = false;
                        // An image counts as locally present when its resource path exists or its
                        // Identifier is empty. For example, an empty Identifier takes the else
                        // branch: localExist becomes true and localMissing does not change.
                        if (!File.Exists(ImageUtil.CreateImageResPath(nodeModel.Identifier)) && !String.IsNullOrEmpty(nodeModel.Identifier))
                        {
                            // A second resource location is checked before the image is counted as
                            // missing locally.
                            if (!File.Exists(ImageUtil.GetImageNodeResFile(nodeModel.Identifier)))
                            {
                                ++localMissing;
                            }
                            else
                            {
                                localExist = true;
                            }
                        }
                        else
                        {
                            localExist = true;
                        }

                        // An empty ImageUrl counts as not updated and never triggers an upload,
                        // because the upload branch is the else-if below.
                        if (String.IsNullOrEmpty(nodeModel.ImageUrl))
                        {
                            ++noUpdatedImage;
                        }
                        else if (!nodeModel.ImageUrl.Contains(nodeModel.Identifier))
                        {
                            // A URL that does not contain the identifier counts as not uploaded.
                            // For example, Identifier "a1" with ImageUrl "/img/b2.png" increments
                            // noUploadImage.
                            ++noUploadImage;
                            if (localExist)
                            {
                                // An upload is requested only when a local copy was found, so
                                // images that are missing locally are counted but never sent.
                                UploadImageEvent?.Invoke(nodeModel);
                            }
                        }
                    }
                }

                // The recursion runs into every child that has children, image or not, so images
                // nested under ordinary nodes are counted too.
                if (childNode.ChildNodes.Any())
                {
                    this.CountImageInfo(childNode, ref localMissing, ref noUpdatedImage, ref noUploadImage);
                }
            }
        }

        /// <summary>
        /// 节点丢失了子节点，找回事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_ItemRetrive_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordClickEvent("Node", "找回丢失的节点");

            NodeRepository repository = new NodeRepository(DatabaseType.LOCAL);
            MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL);
            if (_currentRightClickNode == null)
            {
                return;
            }

            // A transaction is opened before the lookup. The callback ends it on each of its three
            // exits (nothing found, no MapModel, after saving), and the catch ends it if
            // FindLostNodeById throws.
            DataInstanceManager.BeginTransaction();
            try
            {
                // The callback receives whether lost children were found for the right-clicked
                // node's identifier; false is shown as a warning that nothing is missing.
                repository.FindLostNodeById(_currentRightClickNode.NodeModel.Identifier, (success) =>
                {
                    if (!success)
                    {
                        ShowWarning(LanguageHelper.GetValue("OperationComplete"), LanguageHelper.GetValue("NoMissingChildNodes"));
                        DataInstanceManager.EndTransaction(null);
                        return;
                    }

                    if (this.MapModel == null)
                    {
                        DataInstanceManager.EndTransaction(null);
                        return;
                    }

                    // The map's node models are fetched from the repository again before the view
                    // reload below.
                    repository.GetNodeModelsByMap(this.MapModel);

                    // The reload is posted from a pool thread back to this control's dispatcher.
                    // Task.Run is not awaited, so the save and the transaction end below do not
                    // wait for the reload.
                    Task.Run(() => {
                        this.Dispatcher.Invoke(async () => await this.LoadData(this.MapModel, this.Skin, DatabaseType.LOCAL, false));
                    });

                    // Both priorities are set to NODES_CHANGED and ModifyTime is refreshed, which
                    // marks the map as changed by node edits before it is saved.
                    this.MapModel.FileModifyPriority = ModifyPriority.NODES_CHANGED;
                    this.MapModel.ModifyPriority = ModifyPriority.NODES_CHANGED;
                    this.MapModel.ModifyTime = Utils.GetCurrentTimeStamp();
                    mapRepository.SaveData(this.MapModel);

                    DataInstanceManager.EndTransaction(null);
                });
            }
            catch (Exception ex)
            {
                DataInstanceManager.EndTransaction(null);
                // An exception raised by the lookup call ends the transaction, warns the user and
                // logs the details.
                ShowWarning(LanguageHelper.GetValue("OperationFail"), LanguageHelper.GetValue("FindNodesError"));
                ELLEDEX.Infrastructure.Log.Logger.LogException(LanguageHelper.GetValue("FindNodesError"), ex);
            }
            

        }

        

        /// <summary>
        /// 新建标注节点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Item_CreateLabelNode_Click(object sender, RoutedEventArgs e)
        {
            if (_currentRightClickNode == null)
            {
                return;
            }

            // PaymentSource is set to this feature's label before the VIP check below.
            PaymentSource = "新建标注"; //付费来源：新建标注

            AnalysisServices.SendDataBuriedPoint("新建标注");
            NetPowAnalysisManager.ReportPageLoad("新建标注");

            Logger.LogInfo("新建标注节点");

            TrackManager.Instance.RecordClickEvent("Node", "新建标注节点");

            //增加20个节点的限制
            if ((this.RootNode.GetAllNodes(false).Count > 19) && !User.Instance.IsVIP)
            {
                // Non-VIP users get the VIP page once GetAllNodes(false) returns more than 19
                // nodes. For example, 19 nodes still allows a new node, which becomes the 20th; at
                // 20 nodes the VIP page opens instead.
                this.ShowVIPPage?.Invoke(VIPFunctionIDs.CreateANewTagging, true);
            }
            else
            {
                NewTextNode(_currentRightClickNode, true);
            }

            // This usage record is sent even when the VIP page was shown and no node was created.
            SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("新建", "标注节点", "节点右键菜单");
        }

        /// <summary>
        /// 删除节点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Item_Delete_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("删除节点");

            TrackManager.Instance.RecordClickEvent("Node", "删除节点");

            // The selection is copied so the right-clicked node can be added without changing
            // CurrentSelectedNodes, and the Contains check avoids a duplicate entry when that node
            // is already selected.
            List<MindBaseNode> selectedNode = new List<MindBaseNode>();
            selectedNode.AddRange(CurrentSelectedNodes);
            if (!selectedNode.Contains(_currentRightClickNode))
            {
                selectedNode.Add(_currentRightClickNode);
            }

            // The usage records below are chosen from the first list entry after DeleteNode
            // returns. That entry is the first selected node when there is a selection, otherwise
            // the right-clicked node.
            DeleteNode(selectedNode, true);

            if (selectedNode is not null && selectedNode.Count>0)
            {
                // Bracket nodes are checked before NodeType, so a bracket node is recorded under
                // the bracket category whatever its NodeType is.
                if (selectedNode[0].IsBracketNode())
                {
                    SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("汇总", "删除", "右键菜单");
                }
                else if (selectedNode[0].NodeModel.NodeType == MMNodeType.MMNodeTypeTag)
                {
                    SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("标注", "删除", "右键菜单");
                }
                else if (selectedNode[0].NodeModel.NodeType == MMNodeType.MMNodeTypeImage)
                {
                    SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("删除", "图片节点", "右键菜单");
                }
                else
                {
                    SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("删除", "普通节点", "右键菜单");
                }
            }

            // A second record with a different menu-source string is sent for every deletion. It
            // is keyed only on NodeType, so bracket nodes fall into the default case here.
            switch (selectedNode[0].NodeModel.NodeType)
            {
                case MMNodeType.MMNodeTypeTag: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("删除", "标注节点", "节点右键菜单");
                    break;
                case MMNodeType.MMNodeTypeImage: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("删除", "图片节点", "节点右键菜单");
                    break;
                default: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("删除", "普通节点", "节点右键菜单");
                    break;
            }
        }

        /// <summary>
        /// 创建子图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_CreateChildMap_Click(object sender, EventArgs e)
        {
            PaymentSource = "新建子图"; //付费来源：新建子图

            AnalysisServices.SendDataBuriedPoint("新建子图");
            NetPowAnalysisManager.ReportPageLoad("新建子图");

            Logger.LogInfo("创建子图");

            TrackManager.Instance.RecordClickEvent("Node", "创建子图");

            // Sub-map creation is VIP-only. For VIP users, NewSubmapEvent is raised with the
            // right-clicked node's model, and only when such a node exists.
            if (!User.Instance.IsVIP)
            {
                this.ShowVIPPage?.Invoke(VIPFunctionIDs.SubMapCreateID, true);
            }
            else
            {
                if (_currentRightClickNode != null)
                {
                    var nodeModel = _currentRightClickNode.NodeModel;

                    NewSubmapEvent?.Invoke(nodeModel);
                }
            }
        }

        /// <summary>
        /// 将所有子节点迁移到内容分支图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_MoveAllChildsToChildMap_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("将子节点迁移到子图");

            TrackManager.Instance.RecordClickEvent("Node", "将子节点迁移到子图");

            if (!User.Instance.IsVIP)
            {
                this.ShowVIPPage?.Invoke(VIPFunctionIDs.SubMapMigrateID, true);
            }
            else
            {
                if (_currentRightClickNode == null)
                {
                    return;
                }
                var nodeModel = _currentRightClickNode.NodeModel;
                // Image and label nodes cannot have their children migrated, so nothing happens
                // for them.
                if (nodeModel.NodeType != MMNodeType.MMNodeTypeImage && nodeModel.NodeType != MMNodeType.MMNodeTypeTag)
                {
                    // The node's state before the change is captured and registered in the
                    // modify-check pool before the transaction runs, and CheckFileModifyState runs
                    // at the end of the transaction action.
                    var preModifiedNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(nodeModel);

                    FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(nodeModel?.MapModel, new List<NodeModel>() { preModifiedNode });

                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        NodeRepository nodeRepository = new NodeRepository(this.DatabaseType);
                        MapRepository mapRepo = new MapRepository(this.DatabaseType);

                        // The new map is created as a sub-model of the map that owns the node.
                        // Without that owner map, the user sees an error and nothing is changed.
                        var rootMap = nodeModel.MapModel;
                        if(null == rootMap)
                        {
                            MessageBox.Show(LanguageHelper.GetValue("FailedGenerateSubgraph"));
                            return;
                        }

                        var newMapModel = mapRepo.CreateNewMapModel(rootMap);
                        // A fresh GUID replaces the identifier that CreateNewMapModel assigned.
                        newMapModel.Identifier = Guid.NewGuid().ToString();
                        mapRepo.AddSubModel(newMapModel, true, rootMap);
                        // The new map's root is a copy of the right-clicked node. It is reset to a
                        // normal node with empty content-map collections, so it carries none of
                        // the source node's sub-map links, and it gives the new map its name
                        // through its text.
                        var rootNode = nodeRepository.CopySelf(nodeModel);
                        rootNode.NodeType = MMNodeType.MMNodeTypeNormal;
                        rootNode.MapModel = newMapModel;
                        rootNode.ContentMapIds = new ObservableCollection<string>();
                        rootNode.ContentMapInfos= new ObservableCollection<ELLEDEX.Business.Model.ContentMap.ContentMapInfo>();
                        rootNode.ContentMapModels = new ObservableCollection<MapModel>();
                        rootNode.MapId = newMapModel.Identifier;
                        newMapModel.RootNodeModel = rootNode;
                        newMapModel.RootNodeId = rootNode.Identifier;
                        newMapModel.Name = rootNode.Text;
                        newMapModel.FileType = MMMapType.SubMapKnowledgeMap;
                        newMapModel.SourceNodeModel = nodeModel;
                        // The new map is linked to the source node as a Migrated content map.
                        // Revocation reads this type to decide how to undo the link.
                        nodeRepository.AddContentMapModel(newMapModel, nodeModel, ELLEDEX.Business.Model.ContentMap.ContentMapType.Migrated, nodeModel.MapModel);

                        // The children are copied into a separate list before they are re-parented
                        // under the new root, so the loop does not enumerate a collection that
                        // AddSubModel may be changing.
                        var childModels = new List<NodeModel>();
                        childModels.AddRange(nodeModel.Children);
                        foreach (var nodeModelChild in childModels)
                        {
                            nodeRepository.AddSubModel(nodeModelChild, null, false, rootNode);
                        }
                        nodeRepository.ValidateChildModel(rootNode);


                        // Sub-maps attached anywhere under the view's child nodes are collected.
                        // Each is then removed from the original map and added under the new map,
                        // so the sub-maps follow the moved nodes.
                        var childMaps = new List<MapModel>();
                        foreach (var childNode in _currentRightClickNode.ChildNodes)
                        {
                            childMaps.AddRange(nodeRepository.GetAllChildMapModels(childNode.NodeModel));
                        }

                        foreach (var childMap in childMaps)
                        {
                            mapRepo.RemoveModel(childMap, false, nodeModel.MapModel);
                            mapRepo.AddSubModel(childMap, false, newMapModel);
                        }

                        // The new map is saved, the original map is written to the database, and
                        // then MoveChildIntoSubmapEvent is raised with the new map.
                        mapRepo.SaveData(newMapModel);
                        mapRepo.SaveToDatabase(nodeModel.MapModel);
                        MoveChildIntoSubmapEvent?.Invoke(newMapModel);

                        FileModifyCheckManager.GetInstance().CheckFileModifyState(nodeModel?.MapModel, this.DatabaseType, ModifyPriority.NODES_CHANGED);
                    }, null, false);
                }
            }
            
        }

        /// <summary>
        /// 撤销子图（节点右键）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_RevokeContentMap_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("节点上撤销子图");

            TrackManager.Instance.RecordClickEvent("Node", "节点上撤销子图");

            if (!User.Instance.IsVIP)
            {
                // Revocation is VIP-only, and non-VIP users return right after the VIP page opens.
                this.ShowVIPPage?.Invoke(VIPFunctionIDs.SubMapRevokeID, true);
                return;

            }
            if (_currentRightClickNode == null)
                return;

            // The menu item's Tag carries the content map to revoke; any other sender or Tag type
            // does nothing.
            if (sender is MenuItem)
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem.Tag is not null && menuItem.Tag is MapModel)
                {
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        MapModel contentMap = menuItem.Tag as MapModel;


                        NodeModel nodeModel = _currentRightClickNode.NodeModel;

                        MapRepository repository = new MapRepository(this.DatabaseType);

                        NodeRepository nodeRepository = new NodeRepository(this.DatabaseType);

                        ELLEDEX.Business.Model.ContentMap.ContentMapInfo revokeItem = null;
                        if (null != nodeModel.ContentMapInfos && nodeModel.ContentMapInfos.Count > 0)
                        {
                            // Finds the link record for this content map by its identifier. A node
                            // with no link records leaves revokeItem null.
                            revokeItem = nodeModel.ContentMapInfos.FirstOrDefault(p => contentMap.identifier.Equals(p.ContentMapId));
                        }
                        // A missing record, or a Migrated or Created link, is undone with
                        // RevokeContentMapMigrate: the file node is removed and the whole map view
                        // is reloaded. Any other link type is detached with
                        // RevokeContentMapForAdd, and only the right-clicked node is redrawn.
                        if(null == revokeItem || ELLEDEX.Business.Model.ContentMap.ContentMapType.Migrated == revokeItem.ContentMapType || ELLEDEX.Business.Model.ContentMap.ContentMapType.Created == revokeItem.ContentMapType)
                        {
                            repository.RevokeContentMapMigrate(nodeModel, contentMap);
                            DeleteFileNode?.Invoke(contentMap, false);
                            this.LoadData(this.MapModel, this.Skin, this.DatabaseType, this.IsTeacher);
                        }
                        else
                        {
                            var revokedMap = repository.RevokeContentMapForAdd(nodeModel, contentMap, revokeItem);
                            // CheckHasSubmap runs before Render, so the redraw uses the node's
                            // updated sub-map state.
                            _currentRightClickNode.CheckHasSubmap();
                            _currentRightClickNode.Render();
                            // MoveFileNodeInto receives both the revoked content map and the map
                            // returned by the repository.
                            MoveFileNodeInto?.Invoke(contentMap, revokedMap);
                        }
                    }, null, false);
                }
            }
        }

        /// <summary>
        /// 复制单个节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Item_Copy_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("复制节点");

            TrackManager.Instance.RecordClickEvent("Node", "复制节点"); 

            // The selection is merged with the right-clicked node in the same way as for delete,
            // without changing CurrentSelectedNodes.
            List<MindBaseNode> selectedNode = new List<MindBaseNode>();
            selectedNode.AddRange(CurrentSelectedNodes);
            if (!selectedNode.Contains(_currentRightClickNode))
            {
                selectedNode.Add(_currentRightClickNode);
            }

            CopyNode(selectedNode);
            // The usage record is keyed on the node type of the first list entry.
            switch (selectedNode[0].NodeModel.NodeType)
            {
                case MMNodeType.MMNodeTypeTag: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("复制", "标注节点", "节点右键菜单");
                    break;
                case MMNodeType.MMNodeTypeImage: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("复制", "图片节点", "节点右键菜单");
                    break;
                default: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("复制", "普通节点", "节点右键菜单");
                    break;
            }
        }

        /// <summary>
        /// 剪切节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Item_Cut_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("剪切节点");

            TrackManager.Instance.RecordClickEvent("Node", "剪切节点"); 

            List<MindBaseNode> selectedNode = new List<MindBaseNode>();
            // The same merge as for copy: the right-clicked node is added only if it is not
            // already selected.
            selectedNode.AddRange(CurrentSelectedNodes);
            if (!selectedNode.Contains(_currentRightClickNode))
            {
                selectedNode.Add(_currentRightClickNode);
            }

            CutNode(selectedNode);
            switch (selectedNode[0].NodeModel.NodeType)
            {
                case MMNodeType.MMNodeTypeTag: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("剪切", "标注节点", "节点右键菜单");
                    break;
                case MMNodeType.MMNodeTypeImage: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("剪切", "图片节点", "节点右键菜单");
                    break;
                default: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("剪切", "普通节点", "节点右键菜单");
                    break;
            }
        }

        /// <summary>
        /// 粘贴节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Item_Paste_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("粘贴节点");

            TrackManager.Instance.RecordClickEvent("Node", "粘贴节点");

            if (_currentRightClickNode != null)
            {
                // Nothing can be pasted onto a label node; the user is warned and the method
                // returns.
                if (_currentRightClickNode.NodeModel.NodeType == MMNodeType.MMNodeTypeTag)
                {
                    ShowWarning(LanguageHelper.GetValue("OperationFail"), LanguageHelper.GetValue("CanNotPasteNode"));
                    return;
                }

                //从系统剪贴板粘贴
                if (ELLEDEX.Business.Model.Basic.PasteBoard.DefaultPasteBoard().VaildPasteType == CurrentVaildPasteType.SystemClipboard)
                {
                    // When the paste board reports the system clipboard as the valid source, the
                    // node tries to paste from it first. The internal PasteNode runs only if that
                    // attempt returns false.
                    if (_currentRightClickNode.PasetNodeBySystemClipBoard())
                    {
                        return;
                    }
                }

                PasteNode(_currentRightClickNode);
            }
            else if (IsFlowChart())
            {
                // With no right-clicked node, a flow chart pastes onto its RootNode; other maps do
                // nothing.
                PasteNode(RootNode);
            }

            // The usage record needs a right-clicked node, so flow-chart pastes onto RootNode are
            // not recorded. A successful system-clipboard paste has already returned without a
            // record.
            if (_currentRightClickNode == null)
            {
                return;
            }

            switch (_currentRightClickNode.NodeModel.NodeType)
            {
                case MMNodeType.MMNodeTypeTag: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("粘贴", "标注节点", "节点右键菜单");
                    break;
                case MMNodeType.MMNodeTypeImage: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("粘贴", "图片节点", "节点右键菜单");
                    break;
                default: SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("粘贴", "普通节点", "节点右键菜单");
                    break;
            }
        }

        /// <summary>
        /// (节点右键菜单栏）上跳转至子图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Item_GotoContentMap_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("节点上跳转至子图");
            TrackManager.Instance.RecordClickEvent("Node", "节点上跳转至子图");

            // The menu item's Tag carries the target content map; any other sender or Tag type
            // does nothing.
            if (sender is MenuItem)
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem.Tag is not null && menuItem.Tag is MapModel)
                {
                    MapModel contentMap = menuItem.Tag as MapModel;
                    
                    // GotoMap is a delegate and is called with the content map only when a handler
                    // is attached.
                    if (GotoMap is not null)
                    {
                        GotoMap(contentMap);
                    }   
                }
            }
        }

        #endregion
    }
}
