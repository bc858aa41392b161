/*
 * Coordinates the main editing window: a left panel with the local file tree and local recycle
 * bin, a center mind-map canvas with tabs and zoom, and a right panel with style settings, skins,
 * search and cloud file lists. The constructor subscribes to events from all three panels, and
 * each handler routes work between them. Selecting a map file in any of the four lists loads it
 * into the canvas with its skin and a DatabaseType tag; the canvas's MapChanged then unselects the
 * other lists and refreshes the settings page. Style edits from the right panel are applied to the
 * canvas's selected nodes or lines inside undo transactions. The class also restores recycle-bin
 * files into the local tree, runs keyword search on a background thread, and reloads lists and
 * starts sync after an account switch.
 */
using RensaTro.Data;
using RensaTro.Data.Image;
using RensaTro.Data.Sync;
using RensaTro.View.Cloud;
using RensaTro.View.CenterPanel;
using RensaTro.View.Controls;
using RensaTro.View.LeftView;
using RensaTro.View.Other;
using RensaTro.View.RightView;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using System;
using System.Threading.Tasks;
using HandyControl.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MessageBox = HandyControl.Controls.MessageBox;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Mind.FormulaLib.Commons;
using GoogleAnalysis.Shared;
using NetPowAnalysisUnite;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Visuals;
using Microsoft.Practices.Prism;

namespace RensaTro.View
{
	using ELLEDEX.Business.Model;

	/// <summary>
	/// MainContentView.xaml 的交互逻辑
	/// </summary>
	public partial class MainContentView : Border
	{
		/// <summary>
		/// Progress window shown while a recycle-bin file is being restored. It is recreated when
		/// null or already closed, and CloseLoadingWindow closes it.
		/// </summary>
		private LoadingWindow loadingWindow;
		/// <summary>
		/// Root of the local file tree, read through the left file list's manager. Restore and
		/// search both walk every map under it.
		/// </summary>
		public ELLEDEX.Business.Model.Map.MapModel RootMap
		{
			get
			{
				return this.leftSplitView.fileListView.FileMG.RootMap;
			}
		}

		/// <summary>
		/// Handler shape for MapChanged and RightViewFolded. MapChanged always passes true;
		/// RightViewFolded passes the new folded state.
		/// </summary>
		public delegate void DeleWork(bool folded);

		public event DeleWork MapChanged;
		public event DeleWork RightViewFolded;

		/// <summary>
		/// The handlers reach the panels through their XAML fields, so InitializeComponent has to
		/// run before any subscription. The tab control starts with an empty item list. The
		/// recycle-bin header count is read straight from the recycle database here, not from the
		/// list view.
		/// </summary>
		public MainContentView()
		{
			InitializeComponent();
			leftSplitView.DisplayMapChanged += LeftSplitView_DisplayMapChanged;

			leftSplitView.fileListView.NewFileCreated += FileListView_NewFileCreated;
			leftSplitView.fileListView.RerenderMap += FileListView_RerenderMap;
			leftSplitView.recycleListView.RestoreFileEvent += RecycleListView_RestoreFileEvent;
			leftSplitView.recycleListView.SelectionChanged += RecycleListView_SelectionChanged;
			this.centerPanel.mindMap.NodeSelectedChanged += MindMap_NodeSelectedChanged;
			this.centerPanel.mindMap.MapChanged += MindMap_MapChanged;
			this.centerPanel.mindMap.SkinChanged += MindMap_SkinChanged;
			this.centerPanel.mindMap.TableActiveChanged += MindMap_TableActiveChanged;
			this.centerPanel.mindMap.MapMouseDownEvent += MindMap_MapMouseDownEvent;
			this.centerPanel.mindMap.MoveFileNodeInto += MindMap_MoveFileNodeInto;
			this.centerPanel.mindMap.DeleteFileNode += MindMap_DeleteFileNode;
			this.centerPanel.mindMap.GotoMainMapEvent += MindMap_GotoMainMapEvent;
			this.centerPanel.mindMap.GotoMap += MindMap_GotoMap;
			this.centerPanel.mindMap.NewSubmapEvent += MindMap_NewSubmapEvent;
			this.centerPanel.mindMap.MoveChildIntoSubmapEvent += MindMap_MoveChildIntoSubmapEvent;
			this.centerPanel.mindMap.NodeLinkGotoEvent += MindMap_NodeLinkGotoEvent;
			this.centerPanel.mindMap.UploadImageEvent += MindMap_UploadImageEvent;
			this.centerPanel.mindMap.ReFetchImageEvent += MindMap_ReFetchImageEvent;
			this.centerPanel.FoldLeftView += CenterPanel_FoldLeftView;
			this.centerPanel.FoldRightView += CenterPanel_FoldRightView;
			this.centerPanel.PreFileEvent += CenterPanel_PreFileEvent;
			this.centerPanel.NextFileEvent += CenterPanel_NextFileEvent;
			this.centerPanel.FreeLayoutChanged += FontStylePage_FreeLayoutChanged;
			this.RightContentView.SettingTabPage.BackColorChanged += FontStylePage_BackColorChanged;
			this.RightContentView.SettingTabPage.BorderColorChanged += FontStylePage_BorderColorChanged;
			this.RightContentView.SettingTabPage.TextColorChanged += FontStylePage_TextColorChanged;
			this.RightContentView.SettingTabPage.MapSetting.LineCapChanged += FontStylePage_LineCapChanged;
			this.RightContentView.SettingTabPage.nodeSetting.lineSetting.LineColorChanged += NodeLine_LineColorChanged;
			this.RightContentView.SettingTabPage.nodeSetting.lineSetting.LineThicknessChanged += NodeLine_LineThicknessChanged;
			this.RightContentView.SettingTabPage.nodeSetting.lineSetting.LineCapChanged += NodeLine_LineCapChanged;
			this.RightContentView.SettingTabPage.nodeSetting.lineSetting.LineTypeChanged += LineSetting_LineTypeChanged;
			this.RightContentView.SettingTabPage.MapSetting.LineTypeChanged += FontStylePage_LineTypeChanged;
			this.RightContentView.SettingTabPage.MapSetting.LineThicknessChanged += FontStylePage_LineThicknessChanged;
			this.RightContentView.SettingTabPage.nodeSetting.bracketSetting.BracketTypeChanged += BracketSetting_BracketTypeChanged;
			this.RightContentView.SettingTabPage.nodeSetting.bracketSetting.BracketThicknessChanged += BracketSetting_BracketThicknessChanged;
			this.RightContentView.SettingTabPage.nodeSetting.bracketSetting.BracketColorChanged += BracketSetting_BracketColorChanged;
			this.RightContentView.SettingTabPage.LineColorChanged += FontStylePage_LineColorChanged;
			this.RightContentView.SettingTabPage.BracketColorChanged += FontStylePage_BracketColorChanged;
			this.RightContentView.SettingTabPage.MapBackColorChanged += FontStylePage_MapBackColorChanged;
			this.centerPanel.mindMap.FreeLayoutStateChangedEvent += FreeLayoutState_ChangedEvent;
			this.RightContentView.CloudSplitView.recycleListView.SelectionChanged += CloudRecycleListView_SelectionChanged;
			this.RightContentView.CloudSplitView.cloudFileListView.SelectionChanged += CloudFileListView_SelectionChanged;
			this.RightContentView.CloudSplitView.recycleListView.FileMG.CurrentMapChanged += CloudRecycleFileMG_CurrentMapChanged;
			this.RightContentView.CloudSplitView.cloudFileListView.FileMG.CurrentMapChanged += FileMG_CurrentMapChanged;
			this.RightContentView.SettingTabPage.MapSetting.SkinChanged += SkinPickPage_SkinChanged;
			this.RightContentView.SkinPickPage.SkinChanged += SkinPickPage_SkinChanged;
			this.RightTabBar.DisplayTypeChanged += RightTabBar_DisplayTypeChanged;
			this.RightContentView.SettingTabPage.MapSetting.StyleChanged += StyleChanged_SkinChanged;
			this.leftSplitView.fileListView.FileMG.TabNodesChanged += FileMG_TabNodesChanged;
			this.leftSplitView.fileListView.FileMG.TabIndexChanged += FileMG_TabIndexChanged;
			this.leftSplitView.fileListView.FileMG.PreOrNextFilesChanged += FileMG_PreOrNextFilesChanged;
			this.leftSplitView.fileListView.FileMG.SubmapRemoved += FileMG_SubmapRemoved;
			this.leftSplitView.recycleListView.RecycleMG.CurrentMapChanged += RecycleMG_CurrentMapChanged;
			this.centerPanel.tabControl.SelectionChanged += TabControl_SelectionChanged;
			this.centerPanel.tabControl.ItemChanged += TabControl_ItemChanged;
			this.centerPanel.tabControl.SetTabItems(new List<MindTabItem>());
			this.RightContentView.SearchContentPage.StartSearch += SearchContentPage_StartSearch;
			this.RightContentView.SearchContentPage.SearchItemSelected += SearchContentPage_SearchItemSelected;
			this.Loaded += MainContentView_Loaded;
			// Count of recycle records at construction time, taken from every record in the
			// recycle database.
			List<RecycleRecord> recycleRecords = new RecycleRepository(DatabaseType.RensaTro_Recycle).GetAll();
			leftSplitView.recycleListView.headView.SetRecycleItemCount(recycleRecords.Count);

			this.leftSplitView.recycleListView.RecycleMG.MapClear += FileMG_MapClear;
			this.leftSplitView.fileListView.FileMG.MapClear += FileMG_MapClear;
			// The sync manager asks this view whether the canvas is being edited, and the answer
			// comes from MindMap.EditingState.
			FileSyncManager.GetInstance().CheckEditStateEvent += MainContentView_CheckEditStateEvent;
		}

		/// <summary>
		/// Shows the cell settings page while a table inside a node is active, and switches back to
		/// the node settings page when it is not.
		/// </summary>
		private void MindMap_TableActiveChanged(bool value)
		{
			if (value)
			{
				this.RightContentView.SettingTabPage.SetCurrentTabPage((int)TabPageType.CellSetting);
			}
			else
			{
				this.RightContentView.SettingTabPage.SetCurrentTabPage((int)TabPageType.NodeSetting);
			}
		}

		/// <summary>
		/// Applies the map page's line cap choice to the whole canvas through
		/// MindMap.LineCapChanged.
		/// </summary>
		private void FontStylePage_LineCapChanged(MapSettingPage stylePage)
		{
			MindMap map = this.centerPanel.mindMap;
			LineCapType[] lineCapTypes = stylePage.LineCapTypes;
			map.LineCapChanged(lineCapTypes);
		}

		private void FontStylePage_MapBackColorChanged(SolidColorBrush color, bool IsDefaultSkinColor = false)
		{
			centerPanel.mindMap.SetMapBack(color);
		}

		/// <summary>
		/// The panel's free-layout toggle is forwarded to the canvas with false as the second
		/// argument. FreeLayoutState_ChangedEvent carries the canvas's own state back to the panel.
		/// </summary>
		private void FontStylePage_FreeLayoutChanged(bool bEnable)
		{
			this.centerPanel.mindMap.UpdateFreeLayoutMode(bEnable, false);
		}

		public void FreeLayoutState_ChangedEvent(bool isChecked)
		{
			this.centerPanel.FreeLayoutEnable = isChecked;
		}

		/// <summary>
		/// Reloads the canvas with its current map and skin under the local database tag, awaits
		/// that load, and only then shows keyword in a message box with 1500 as the second
		/// argument.
		/// </summary>
		private async void FileListView_RerenderMap(string keyword)
		{
			await centerPanel.mindMap.LoadData(centerPanel.mindMap.MapModel, centerPanel.mindMap.Skin, DatabaseType.RensaTro);
			MMMessageBox.Show(keyword, 1500);
		}

		private void MindMap_ReFetchImageEvent()
		{
			// Image re-fetch requests from the canvas are passed straight to the shared fetcher.
			ImageURIFetcher.GetInstance().ForceToFetchImageURI();
		}

		private void MindMap_UploadImageEvent(NodeModel node)
		{
			// A null node is ignored. Otherwise the node is flagged as not uploaded before it is
			// handed to the uploader as a one-item list.
			if (node != null)
			{
				List<NodeModel> nodeModelList = new List<NodeModel>();
				nodeModelList.Add(node);
				node.NodeImageUploaded = false;
				ImageUploader.GetInstance().UploadImages2Cloud(nodeModelList, true);
			}
		}
		/// <summary>
		/// Follows a node link across the local file tree: it opens the map that holds linkID,
		/// focuses and selects that node, and marks the link as lost when no node has that id. The
		/// tip button is hidden before the search starts.
		/// </summary>
		private async void MindMap_NodeLinkGotoEvent(string linkID)
		{
			MapModel mapModel = null;
			centerPanel.mindMap.HideTipBtn();
			NodeModel nodeModel = null;
			await Task.Run(() =>
			{
				// The search over every local map runs off the UI thread, and mapModel and
				// nodeModel are filled through out parameters.
				leftSplitView.fileListView.FileMG.FindMapAndNodeModelByNodeId(linkID, out mapModel, out nodeModel);
				if (nodeModel != null)
				{
					// Invoke blocks until the file is selected and the focus node is set. Only
					// after that is the node selection queued below.
					centerPanel.mindMap.Dispatcher.Invoke(() =>
					{
						leftSplitView.fileListView.FileMG.SetSelectFile(nodeModel.MapModel, true);
						centerPanel.mindMap.FocusNodeModel = nodeModel;
					});
					// The short pause and BeginInvoke place the node selection behind work already
					// queued on the dispatcher, so selection follows the file switch.
					Thread.Sleep(10);
					centerPanel.mindMap.Dispatcher.BeginInvoke(new Action(() =>
					{
						centerPanel.mindMap.SelectNode(nodeModel);
						centerPanel.mindMap.IsLostCurrentLink(false);
					}));
				}
				else
				{
					// The link target is not in the local tree, so the canvas is told the link is
					// lost.
					centerPanel.mindMap.Dispatcher.Invoke(() =>
					{
						centerPanel.mindMap.IsLostCurrentLink(true);
					});
				}
			});
		}

		/// <summary>
		/// The three CurrentMapChanged handlers differ only in the list manager they read and the
		/// DatabaseType tag they pass to LoadData. Non-map file types, such as folders, are
		/// ignored, and the load is not awaited.
		/// </summary>
		private void CloudRecycleFileMG_CurrentMapChanged()
		{
			var mapModel = RightContentView.CloudSplitView.recycleListView.FileMG.CurrentMapModel;
			if (mapModel.FileType == MMMapType.Map)
			{
				SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);

				centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.CloudRecycle);
			}
		}
		/// <summary>
		/// Loads the cloud file list's current map under the CloudMap tag.
		/// </summary>
		private void FileMG_CurrentMapChanged()
		{
			var mapModel = RightContentView.CloudSplitView.cloudFileListView.FileMG.CurrentMapModel;
			if (mapModel.FileType == MMMapType.Map)
			{
				SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);

				centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.CloudMap);
			}
		}
		/// <summary>
		/// Loads the local recycle list's current map under the RensaTro_Recycle tag.
		/// </summary>
		private void RecycleMG_CurrentMapChanged()
		{
			var mapModel = leftSplitView.recycleListView.RecycleMG.CurrentMapModel;
			if (mapModel.FileType == MMMapType.Map)
			{
				SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);

				centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.RensaTro_Recycle);
			}
		}
		/// <summary>
		/// Refreshes the canvas after a submap is removed from the file tree. The work runs on the
		/// UI thread because it touches rendered nodes.
		/// </summary>
		private void FileMG_SubmapRemoved(NodeModel sourceNodeModel, MapModel submap)
		{
			System.Windows.Application.Current?.Dispatcher.Invoke(() =>
			{
				// The source node shows a submap marker only when its map is on the canvas.
				// CheckHasSubmap recomputes the marker before the node is re-rendered.
				if (this.centerPanel.mindMap.RootNode != null && this.centerPanel.mindMap.MapModel == sourceNodeModel.MapModel)
				{
					MindBaseNode node = this.centerPanel.mindMap.RootNode.GetNodeByModel(sourceNodeModel);
					if (node != null)
					{
						node.CheckHasSubmap();
						node.Render(true);
					}
				}
				// If the canvas is showing the removed submap itself, its root node's ability to
				// go back to the main map is re-checked.
				if (this.centerPanel.mindMap.MapModel == submap && this.centerPanel.mindMap.RootNode != null)
				{
					var root = this.centerPanel.mindMap.RootNode;
					root.CheckCanGotoMainMap();
					root.Render(true);
				}
			});
		}

		/// <summary>
		/// Puts a newly created submap into the file tree under the map on the canvas, then moves
		/// the file children the submap carries beneath it. Its ChildFileModels list is emptied
		/// before AddNewNode runs and restored right after, and this loop then places each child.
		/// </summary>
		private void MindMap_MoveChildIntoSubmapEvent(MapModel mapModel)
		{
			var fileMG = this.leftSplitView.fileListView.FileMG;
			var childMapModels = new ObservableCollection<MapModel>();
			foreach (var map in mapModel.ChildFileModels) childMapModels.Add(map);
			mapModel.ChildFileModels = new ObservableCollection<MapModel>();
			var parentNode = fileMG.GetTreeNode(this.centerPanel.mindMap.MapModel.Identifier);
			DataInstanceManager.DataTransactionChangeAction(() =>
			{
				var subTreeNode = this.leftSplitView.fileListView.AddNewNode(mapModel, parentNode, true);
				mapModel.ChildFileModels = childMapModels;
				foreach (var child in childMapModels)
				{
					// A child with no tree node yet gets a new one. An existing one is detached
					// from its old parent and reparented under the submap, so it never sits in two
					// places.
					var childTreeNode = fileMG.GetTreeNode(child.Identifier);
					if (childTreeNode == null)
						this.leftSplitView.fileListView.AddNewNode(child, subTreeNode, true);
					else
					{
						if (childTreeNode.Parent != null) childTreeNode.Parent.Children.Remove(childTreeNode);
						subTreeNode.Children.Add(childTreeNode);
						childTreeNode.Parent = subTreeNode;
					}
				}
				// The new submap ends up selected in the file tree.
				fileMG.SetSelectFile(subTreeNode.MapModel, true);
			});
		}

		private void MindMap_NewSubmapEvent(NodeModel node)
		{
			this.leftSplitView.fileListView.NewSubmap(node);
		}

		/// <summary>
		/// Navigates to mapModel through the list that owns the canvas's current database, so the
		/// target opens from the same source. A local map is selected directly. Recycle maps get
		/// their nodes read from the recycle database first when RootNodeModel is null. Cloud maps
		/// without nodes are fetched first while the loading HUD shows. A null map does nothing.
		/// </summary>
		private void MindMap_GotoMap(MapModel mapModel)
		{
			if (mapModel != null)
			{
				if (this.centerPanel.mindMap.DatabaseType == DatabaseType.RensaTro)
				{
					this.leftSplitView.fileListView.FileMG.SetSelectFile(mapModel, true);
				}
				else if (this.centerPanel.mindMap.DatabaseType == DatabaseType.RensaTro_Recycle)
				{
					var recycleMG = this.leftSplitView.recycleListView.RecycleMG;
					if (mapModel.RootNodeModel == null)
					{
						// Fills the map's nodes synchronously from the recycle database before it
						// is selected.
						new NodeRepository(DatabaseType.RensaTro_Recycle).GetNodeModelsByMap(mapModel);
					}
					recycleMG.SetSelectFile(mapModel, true);
				}
				else if (this.centerPanel.mindMap.DatabaseType == DatabaseType.CloudMap)
				{
					if (mapModel.RootNodeModel == null)
					{
						centerPanel.mindMap.ShowLoadingHud(true);
						// On success the map is selected in the cloud list, and the HUD is hidden
						// here only when the request fails. The callback is sent to the UI thread
						// because it touches UI objects.
						CloudDataTransMg.GetInstance().RequestCloudMapData(mapModel, (success, dataRequestResult) =>
						{
							Application.Current?.Dispatcher.Invoke(() =>
							{
								if (success)
								{
									this.RightContentView.CloudSplitView.cloudFileListView.FileMG.SetSelectFile(mapModel, true);
								}
								else
								{
									this.centerPanel.mindMap.ShowLoadingHud(false);
								}
							});
						});
					}
					else
					{
						// Nodes are already present, so the map is selected on the UI thread with
						// no request.
						Application.Current?.Dispatcher.Invoke(() =>
						{
							this.RightContentView.CloudSplitView.cloudFileListView.FileMG.SetSelectFile(mapModel, true);
						});
					}
				}
				else if (this.centerPanel.mindMap.DatabaseType == DatabaseType.CloudRecycle)
				{
					if (mapModel.RootNodeModel == null)
					{
						centerPanel.mindMap.ShowLoadingHud(true);
						// Same fetch-then-select pattern as the cloud map branch, using the cloud
						// recycle request and list.
						CloudDataTransMg.GetInstance().RequestCloudRecycleMapData(mapModel, (success, dataRequestResult) =>
						{
							Application.Current?.Dispatcher.Invoke(() =>
							{
								if (success)
								{
									this.RightContentView.CloudSplitView.recycleListView.FileMG.SetSelectFile(mapModel, true);
								}
								else
								{
									this.centerPanel.mindMap.ShowLoadingHud(false);
								}
							});
						});
					}
					else
					{
						Application.Current?.Dispatcher.Invoke(() =>
						{
							this.RightContentView.CloudSplitView.recycleListView.FileMG.SetSelectFile(mapModel, true);
						});
					}
				}
			}
		}

		/// <summary>
		/// Uses the same routing as MindMap_GotoMap, applied to the node's own map. FocusNodeModel
		/// is set first in every branch so the canvas can focus that node once the map loads.
		/// Nothing happens when the node or its map is null.
		/// </summary>
		private void MindMap_GotoMainMapEvent(NodeModel nodeModel)
		{
			if (nodeModel != null && nodeModel.MapModel != null)
			{
				if (this.centerPanel.mindMap.DatabaseType == DatabaseType.RensaTro)
				{
					this.centerPanel.mindMap.FocusNodeModel = nodeModel;
					this.leftSplitView.fileListView.FileMG.SetSelectFile(nodeModel.MapModel, true);
				}
				else if (this.centerPanel.mindMap.DatabaseType == DatabaseType.RensaTro_Recycle)
				{
					this.centerPanel.mindMap.FocusNodeModel = nodeModel;
					var recycleMG = this.leftSplitView.recycleListView.RecycleMG;
					var mapModel = nodeModel.MapModel;
					if (mapModel.RootNodeModel == null)
					{
						new NodeRepository(DatabaseType.RensaTro_Recycle).GetNodeModelsByMap(mapModel);
					}
					recycleMG.SetSelectFile(mapModel, true);
				}
				else if (this.centerPanel.mindMap.DatabaseType == DatabaseType.CloudMap)
				{
					this.centerPanel.mindMap.FocusNodeModel = nodeModel;
					if (nodeModel.MapModel.RootNodeModel == null)
					{
						centerPanel.mindMap.ShowLoadingHud(true);
						CloudDataTransMg.GetInstance().RequestCloudMapData(nodeModel.MapModel, (success, dataRequestResult) =>
						{
							Application.Current?.Dispatcher.Invoke(() =>
							{
								if (success)
								{
									this.RightContentView.CloudSplitView.cloudFileListView.FileMG.SetSelectFile(nodeModel.MapModel, true);
								}
								else
								{
									this.centerPanel.mindMap.ShowLoadingHud(false);
								}
							});
						});
					}
					else
					{
						Application.Current?.Dispatcher.Invoke(() =>
						{
							this.RightContentView.CloudSplitView.cloudFileListView.FileMG.SetSelectFile(nodeModel.MapModel, true);
						});
					}
				}
				else if (this.centerPanel.mindMap.DatabaseType == DatabaseType.CloudRecycle)
				{
					this.centerPanel.mindMap.FocusNodeModel = nodeModel;
					if (nodeModel.MapModel.RootNodeModel == null)
					{
						centerPanel.mindMap.ShowLoadingHud(true);
						CloudDataTransMg.GetInstance().RequestCloudRecycleMapData(nodeModel.MapModel, (success, dataRequestResult) =>
						{
							Application.Current?.Dispatcher.Invoke(() =>
							{
								if (success)
								{
									this.RightContentView.CloudSplitView.recycleListView.FileMG.SetSelectFile(nodeModel.MapModel, true);
								}
								else
								{
									this.centerPanel.mindMap.ShowLoadingHud(false);
								}
							});
						});
					}
					else
					{
						Application.Current?.Dispatcher.Invoke(() =>
						{
							this.RightContentView.CloudSplitView.recycleListView.FileMG.SetSelectFile(nodeModel.MapModel, true);
						});
					}
				}
			}
		}

		/// <summary>
		/// Mirrors a file move made on the canvas into the left tree. The moved node is detached
		/// from its parent, or from the top level when it has none. It is then added under the
		/// parent map's tree node, or at the top level when the parent has no tree node.
		/// </summary>
		private void MindMap_MoveFileNodeInto(MapModel subMapModel, MapModel parentMapModel)
		{
			var fileMG = this.leftSplitView.fileListView.FileMG;
			var movedTreeNode = fileMG.GetTreeNode(subMapModel.Identifier);
			var parentTreeNode = fileMG.GetTreeNode(parentMapModel.Identifier);
			if (movedTreeNode != null)
			{
				if (movedTreeNode.Parent != null) movedTreeNode.Parent.Children.Remove(movedTreeNode);
				else fileMG.RemoveNode(movedTreeNode);
			}
			if (parentTreeNode != null)
			{
				parentTreeNode.Children.Add(movedTreeNode);
				movedTreeNode.Parent = parentTreeNode;
			}
			else fileMG.Nodes.Add(movedTreeNode);
		}

		/// <summary>
		/// Mirrors a file deletion made on the canvas into the left tree. Nothing happens when the
		/// map has no tree node.
		/// </summary>
		private void MindMap_DeleteFileNode(MapModel mapModel, bool includeChild)
		{
			var fileMG = this.leftSplitView.fileListView.FileMG;
			var treeNode = fileMG.GetTreeNode(mapModel.Identifier);
			if (treeNode != null)
			{
				// Children are copied before the node is removed, so they can still be placed
				// elsewhere afterwards.
				var childNodes = treeNode.Children.ToList();
				if (treeNode.Parent != null)
				{
					treeNode.Parent.Children.Remove(treeNode);
					// When includeChild is false, the children move up one level: under the
					// deleted node's parent, or to the top-level list when the deleted node was a
					// root entry. Example: deleting B in A>B>{C,D} leaves A>{C,D}.
					if (!includeChild && childNodes != null && childNodes.Count > 0)
					{
						foreach (var node in childNodes)
						{
							node.AddTo(treeNode.Parent);
						}
					}
				}
				else
				{
					fileMG.RemoveNode(treeNode);
					if (!includeChild && childNodes != null && childNodes.Count > 0)
					{
						fileMG.Nodes.AddRange(childNodes);
					}
				}
			}
		}

		/// <summary>
		/// Opens a cloud map only when exactly one item is selected and that item is a map; folders
		/// and multiple selections are ignored. Maps without nodes are fetched from the cloud
		/// first. After the awaited canvas load, the local file list, local recycle list and cloud
		/// recycle list are unselected, so only this list keeps a selection.
		/// </summary>
		private void CloudFileListView_SelectionChanged(List<FileTreeNode> selectNodes)
		{
			if (selectNodes.Count == 1)
			{
				var treeNode = selectNodes[0];
				if (treeNode.MapModel.FileType == MMMapType.Map)
				{
					var mapModel = treeNode.MapModel;
					var skinInfo = SkinManager.GetSkinInfo(mapModel);
					if (mapModel.RootNodeModel == null)
					{
						centerPanel.mindMap.ShowLoadingHud(true);
						CloudDataTransMg.GetInstance().RequestCloudMapData(mapModel, (success, dataRequestResult) =>
						{
							Application.Current?.Dispatcher.Invoke(async () =>
							{
								if (success)
								{
									await centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.CloudMap);
									leftSplitView.fileListView.Unselect();
									leftSplitView.recycleListView.Unselect();
									this.RightContentView.CloudSplitView.recycleListView.Unselect();
								}
								else
								{
									this.centerPanel.mindMap.ShowLoadingHud(false);
								}
							});
						});
					}
					else
					{
						Application.Current?.Dispatcher.Invoke(async () =>
						{
							await centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.CloudMap);
							leftSplitView.fileListView.Unselect();
							leftSplitView.recycleListView.Unselect();
							this.RightContentView.CloudSplitView.recycleListView.Unselect();
						});
					}
				}
			}
		}

		/// <summary>
		/// Mirror of CloudFileListView_SelectionChanged for the cloud recycle list. It uses the
		/// cloud recycle request and CloudRecycle tag, and it unselects the cloud file list instead
		/// of the cloud recycle list.
		/// </summary>
		private void CloudRecycleListView_SelectionChanged(List<FileTreeNode> selectNodes)
		{
			if (selectNodes.Count == 1)
			{
				var treeNode = selectNodes[0];
				if (treeNode.MapModel.FileType == MMMapType.Map)
				{
					var mapModel = treeNode.MapModel;
					var skinInfo = SkinManager.GetSkinInfo(mapModel);
					if (mapModel.RootNodeModel == null)
					{
						centerPanel.mindMap.ShowLoadingHud(true);
						CloudDataTransMg.GetInstance().RequestCloudRecycleMapData(mapModel, (success, dataRequestResult) =>
						{
							Application.Current?.Dispatcher.Invoke(async () =>
							{
								if (success)
								{
									await centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.CloudRecycle);
									leftSplitView.fileListView.Unselect();
									leftSplitView.recycleListView.Unselect();
									this.RightContentView.CloudSplitView.cloudFileListView.Unselect();
								}
								else
								{
									this.centerPanel.mindMap.ShowLoadingHud(false);
								}
							});
						});
					}
					else
					{
						Application.Current?.Dispatcher.Invoke(async () =>
						{
							await centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.CloudRecycle);
							leftSplitView.fileListView.Unselect();
							leftSplitView.recycleListView.Unselect();
							this.RightContentView.CloudSplitView.cloudFileListView.Unselect();
						});
					}
				}
			}
		}

		private void MindMap_MapMouseDownEvent()
		{
			// A mouse press on the canvas ends any rename in progress in the left file tree.
			this.leftSplitView.fileListView.treeView.EndEdting();
		}

		private void FileMG_MapClear()
		{
			// Clears the canvas when either the local file manager or the recycle manager raises
			// MapClear.
			this.centerPanel.mindMap.Clear();

		}
		/// <summary>
		/// Restores the fold states saved in config. Only folded sides are applied; unfolded sides
		/// keep the widths set in XAML.
		/// </summary>
		private void MainContentView_Loaded(object sender, RoutedEventArgs e)
		{
			bool isLeftViewFolded = ConfigHelper.GetIsFoldedLeftView();
			bool isRightViewFolded = ConfigHelper.GetIsFoldedRightView();
			if (isLeftViewFolded)
			{
				CenterPanel_FoldLeftView(true);
			}
			if (isRightViewFolded)
			{
				CenterPanel_FoldRightView(true);
			}
		}

		private void CenterPanel_NextFileEvent()
		{
			this.leftSplitView.fileListView.FileMG.NextFile();
		}

		private void CenterPanel_PreFileEvent()
		{
			this.leftSplitView.fileListView.FileMG.PreFile();
		}

		/// <summary>
		/// Enables the previous and next file buttons according to whether the file manager can
		/// move in each direction.
		/// </summary>
		private void FileMG_PreOrNextFilesChanged()
		{
			var fileMSG = this.leftSplitView.fileListView.FileMG;
			var preFileBtn = this.centerPanel.PreFileBtn;
			var nextFileBtn = this.centerPanel.NextFileBtn;
			preFileBtn.IsEnabled = fileMSG.CanPreFile();
			nextFileBtn.IsEnabled = fileMSG.CanNextFile();
		}

		private void CenterPanel_FoldRightView(bool folded)
		{
			RightView_FoldedStateChanged(folded);
		}

		private void CenterPanel_FoldLeftView(bool folded)
		{
			LeftView_FoldedStateChanged(folded);
		}

		/// <summary>
		/// 右侧大纲列表是否折叠
		/// </summary>
		/// <param name="folded"></param>
		public void RightView_FoldedStateChanged(bool folded)
		{
			// Informs the center panel and RightViewFolded listeners and saves the state before
			// resizing. The column is opened to a fixed 210 only when it is currently 0 wide.
			// Folding pins its width, minimum and maximum to 0.
			centerPanel.RightViewFolded = folded;
			RightViewFolded?.Invoke(folded);
			ConfigHelper.UpdateRightViewFoldedState(folded);
			var oldWidth = center_rightGrid.ColumnDefinitions[1].Width;
			if (oldWidth.Equals(new GridLength(0)) && !folded)
			{
				center_rightGrid.ColumnDefinitions[1].Width = new GridLength(210);
				center_rightGrid.ColumnDefinitions[1].MinWidth = 210;
				center_rightGrid.ColumnDefinitions[1].MaxWidth = 210;
			}
			else if (folded)
			{
				center_rightGrid.ColumnDefinitions[1].Width = new GridLength(0);
				center_rightGrid.ColumnDefinitions[1].MinWidth = 0;
				center_rightGrid.ColumnDefinitions[1].MaxWidth = 0;
			}
		}
		/// <summary>
		/// Width the left column had before it was last folded, restored on unfold. Its start value
		/// 205 matches the minimum width enforced while the column is open.
		/// </summary>
		private GridLength cacheWidth = new GridLength(205);

		/// <summary>
		/// 左侧大纲列表是否折叠
		/// </summary>
		/// <param name="folded"></param>
		private void LeftView_FoldedStateChanged(bool folded)
		{
			// The column unfolds only when it is 0 wide. Every other call, including folded set to
			// false while the column is already open, caches the current width and collapses the
			// column with the splitter disabled. Example: a column dragged to 260 is cached as 260
			// on fold and reopens at 260.
			centerPanel.LeftViewFolded = folded;
			ConfigHelper.UpdateLeftListFoldedState(folded);
			var oldWidth = MainGrid.ColumnDefinitions[0].Width;
			if (oldWidth.Equals(new GridLength(0)) && !folded)
			{
				MainGrid.ColumnDefinitions[0].Width = cacheWidth;
				leftSplitter.IsEnabled = true;
				MainGrid.ColumnDefinitions[0].MinWidth = 205;
			}
			else
			{
				cacheWidth = MainGrid.ColumnDefinitions[0].Width;
				MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
				leftSplitter.IsEnabled = false;
				MainGrid.ColumnDefinitions[0].MinWidth = 0;
			}
		}

		/// <summary>
		/// Opens a local recycle-bin map on a single selection. Its nodes are read synchronously
		/// from the recycle database when they are not loaded yet. After the awaited load, the
		/// local file list and both cloud lists are unselected.
		/// </summary>
		private async void RecycleListView_SelectionChanged(List<RecycleTreeNode> selectNodes)
		{
			if (selectNodes.Count == 1)
			{
				var treeNode = selectNodes[0];
				if (treeNode.MapModel.FileType == MMMapType.Map)
				{
					var mapModel = treeNode.MapModel;
					SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);
					if (mapModel.RootNodeModel == null)
					{
						new NodeRepository(DatabaseType.RensaTro_Recycle).GetNodeModelsByMap(mapModel);
					}
					await this.centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.RensaTro_Recycle);
					this.leftSplitView.fileListView.Unselect();
					this.RightContentView.CloudSplitView.cloudFileListView.Unselect();
					this.RightContentView.CloudSplitView.recycleListView.Unselect();
				}
			}
		}

		/// <summary>
		/// Restores a recycle-bin file into the local tree. The steps are: show a progress window,
		/// load the recycled map, copy it with id prefixes removed, resolve name clashes, delete it
		/// from the recycle stores, add the copy under its old parent or the root, save, and
		/// refresh both lists.
		/// </summary>
		private void RecycleListView_RestoreFileEvent(RecycleTreeNode treeNode)
		{
			// The progress window is created or reused on the UI thread and given the waiting
			// title before any data work begins.
			System.Windows.Application.Current?.Dispatcher.Invoke(() =>
			{
				if (loadingWindow == null || loadingWindow.IsClosed)
				{
					loadingWindow = new LoadingWindow();
					loadingWindow.ShowAsynchronously();
				}
				loadingWindow.SetTitle(LanguageHelper.GetValue("RecoverDataWait"));
			});
			try
			{
				var fileListView = leftSplitView.fileListView;
				var recycleListView = leftSplitView.recycleListView;
				var mMMap = treeNode.MapModel;
				// The whole restore runs inside a data transaction; a tree node without a map
				// returns at once.
				DataInstanceManager.DataTransactionChangeAction(() =>
				{
					MapModel parentMapModel = null;
					if (mMMap == null)
						return;
					LocalDataLoader.LoadMapsAsync(new List<ELLEDEX.Business.Model.Map.MapModel> { mMMap }, DatabaseType.RensaTro_Recycle, (mapModels, success) =>
					{
						if (success && mapModels != null)
						{
							var recycleMapRepo = new MapRepository(DatabaseType.RensaTro_Recycle);
							// The copy is made from the recycle data, then RemoveMapPrefix strips
							// ids through Utils.RemoveIdPrefix across the whole copied tree.
							var copyMap = recycleMapRepo.CopyMapModel(mMMap, false);
							RemoveMapPrefix(copyMap);
							// A copy that clashes with a map already in the local tree is copied
							// again, with the third argument true, and renamed with the suffix
							// （1）. Otherwise each descendant is checked on its own by
							// RestoreModelCheckChild.
							if (MapRepository.ContainSameMap(fileListView.FileMG.RootMap, copyMap))
							{
								copyMap = recycleMapRepo.CopyMapModel(copyMap, false, true);
								copyMap.Name += "（1）";
							}
							else
							{
								RestoreModelCheckChild(copyMap);
							}
							var fileMapRepo = new MapRepository(DatabaseType.RensaTro);
							// The parent is looked up by the original ParentId among all local
							// maps. When no local map has that id, the copy goes under the root
							// map.
							var model = RootMap.GetAllMapModel().Find(s => s.Identifier == mMMap.ParentId);
							//编辑器，目录树，回收站并行时，copymap父节点和父节点的childmap会丢失，通过根节点查找父节点恢复,查寻父节点异常也会导致文件恢复时的父节点丢失
							if (model != null)
							{
								parentMapModel = model;
							}

							if (parentMapModel == null)
							{
								parentMapModel = RootMap;
							}
							//老数据，父文件被删除的时候，子文件不会删除。父节点的profiles没有及时更新。造成获取到父文件的时候抛异常
							RecycleRepository recycleModelRepository = new RecycleRepository(DatabaseType.RensaTro_Recycle);
							// The recycle records and recycle maps are deleted recursively before
							// the copy is added to the local repository. The copy and the root map
							// are then both saved.
							recycleModelRepository.DeleteByRecursion(recycleModelRepository.GetModel(mMMap.Identifier));
							new MapRepository(DatabaseType.RensaTro_Recycle).DeleteByRecursion(mMMap);
							fileMapRepo.AddSubModel(copyMap, true, parentMapModel);

							fileMapRepo.SaveData(copyMap);
							fileMapRepo.SaveToDatabase(RootMap);

							Thread.Sleep(50);

							CloseLoadingWindow();
							// Tree and list updates run on the UI thread. The copy's top-file
							// delete record is removed, the copy is loaded into the file list with
							// index -1, and the recycle list is refreshed.
							this.Dispatcher.Invoke(() =>
							{
								TopFileDeleteManager.GetInstance().RemoveRecord(copyMap);
								fileListView.LoadFileNode(null, copyMap, false, index: -1);
								recycleListView.UpdateRecycleList();
							});
						}
						else
						{
							CloseLoadingWindow();
							MessageBox.Show(LanguageHelper.GetValue("RecoverDataFail"));
						}
					});

				});
			}
			catch
			{
				CloseLoadingWindow();
				MessageBox.Show(LanguageHelper.GetValue("RecoverDataFail"));
			}
		}

		private void CloseLoadingWindow()
		{
			// Closing goes through the UI dispatcher, so the restore callback can call this from
			// any thread.
			System.Windows.Application.Current?.Dispatcher.Invoke(() =>
			{
				if (loadingWindow != null && !loadingWindow.IsClosed)
				{
					loadingWindow.Close();
				}
			});
		}

		/// <summary>
		/// Resolves a clash for one restored map and its subtree. A null map is skipped.
		/// </summary>
		public void RestoreModelCheckAll(ELLEDEX.Business.Model.Map.MapModel map)
		{
			if (map == null)
			{
				return;
			}

			// Matching is by substring: a top-level file node matches when its non-empty
			// identifier occurs anywhere inside map's identifier.
			var podel = leftSplitView.fileListView.FileMG.Nodes.Find(p => !string.IsNullOrEmpty(p.MapModel.identifier) && map.identifier.Contains(p.MapModel.identifier));
			if (podel != null)
			{
				// On a match, the map is swapped out of its parent's ChildFileModels and ChildIds
				// for a renamed copy that keeps the same ParentId. The matched map's own children
				// are not walked.
				var recycleCopyMap = new MapRepository(DatabaseType.RensaTro_Recycle).CopyMapModel(map, false, true);
				recycleCopyMap.Name += "（1）";
				recycleCopyMap.ParentId = map.ParentId;
				var mapModel = map.ParentFileModel;
				if (mapModel != null)
				{
					mapModel.ChildFileModels.Remove(map);
					mapModel.ChildIds.Remove(map.identifier);
					mapModel.ChildFileModels.Add(recycleCopyMap);
					mapModel.ChildIds.Add(recycleCopyMap.identifier);
				}
			}
			else
			{
				RestoreModelCheckChild(map);
			}
		}

		/// <summary>
		/// Walks a snapshot of the children because RestoreModelCheckAll may swap entries in
		/// ChildFileModels during the loop. This method and RestoreModelCheckAll recurse into each
		/// other.
		/// </summary>
		public void RestoreModelCheckChild(ELLEDEX.Business.Model.Map.MapModel map)
		{
			var childMapList = map.ChildFileModels;
			if (childMapList != null && childMapList.Any())
			{
				foreach (var mapModel in childMapList.ToList())
				{
					RestoreModelCheckAll(mapModel);
				}
			}
		}

		/// <summary>
		/// Recursively strips id prefixes from a map, from its child-map ids and from its child
		/// maps. For Map file types it also strips the RootNodeId and the whole node tree; folders
		/// carry only their own ids and children. A null map is skipped, which also ends the
		/// recursion.
		/// </summary>
		public void RemoveMapPrefix(ELLEDEX.Business.Model.Map.MapModel map)
		{
			if (map == null)
			{
				return;
			}
			map.identifier = Utils.RemoveIdPrefix(map.Identifier);
			map.ParentId = Utils.RemoveIdPrefix(map.ParentId);
			if (map.FileType == MMMapType.Map)
			{
				map.RootNodeId = Utils.RemoveIdPrefix(map.RootNodeId);
			}
			RemoveChildsPrefix(map);
			if (map.ChildFileModels != null && map.ChildFileModels.Any())
			{
				foreach (var childMap in map.ChildFileModels)
				{
					RemoveMapPrefix(childMap);
				}
			}
			if (map.FileType == MMMapType.Map)
			{
				var node = map.RootNodeModel;
				RemoveNodePrefix(node);
			}
		}

		/// <summary>
		/// Strips prefixes from the node's own, parent and map ids, its line data, its child and
		/// side id lists, and its content-map references. It then recurses into child nodes and
		/// into each bracket's sub node after fixing the bracket's two ids.
		/// </summary>
		public void RemoveNodePrefix(NodeModel node)
		{
			if (node == null)
			{
				return;
			}
			node.identifier = Utils.RemoveIdPrefix(node.Identifier);
			node.ParentId = Utils.RemoveIdPrefix(node.ParentId);
			node.MapId = Utils.RemoveIdPrefix(node.MapId);
			node.RemoveLineDataIDPrefix();
			RemoveChildsPrefix(node);
			RemoveContentMapsPrefix(node);
			if (node.Children != null && node.Children.Any())
			{
				foreach (var childNode in node.Children)
				{
					RemoveNodePrefix(childNode);
				}
			}
			if (node.BracketData != null && node.BracketData.Any())
			{
				foreach (var bracket in node.BracketData)
				{
					bracket.attachedNodeId = Utils.RemoveIdPrefix(bracket.attachedNodeId);
					bracket.subNodeId = Utils.RemoveIdPrefix(bracket.subNodeId);
					RemoveNodePrefix(bracket.SubNode);
				}
			}

		}

		/// <summary>
		/// Each id list is rewritten through a copy, then cleared and refilled in the same order.
		/// Example: [a, b] becomes [RemoveIdPrefix(a), RemoveIdPrefix(b)]. A null ChildIds returns
		/// before the left and right side lists are touched.
		/// </summary>
		public void RemoveChildsPrefix(NodeModel node)
		{
			if (node.ChildIds == null)
			{
				return;
			}
			var childIds = node.ChildIds.ToList();
			if (childIds != null && childIds.Any())
			{
				for (int i = 0, count = childIds.Count; i < count; i++)
				{
					childIds[i] = Utils.RemoveIdPrefix(childIds[i]);
				}
				node.ChildIds.Clear();
				node.ChildIds.AddRange(childIds);
			}
			if (node.LeftNodeIDs != null && node.LeftNodeIDs.Any())
			{
				var leftNodeIDs = node.LeftNodeIDs.ToList();
				for (int i = 0, count = leftNodeIDs.Count; i < count; i++)
				{
					leftNodeIDs[i] = Utils.RemoveIdPrefix(leftNodeIDs[i]);
				}
				node.LeftNodeIDs.Clear();
				node.LeftNodeIDs.AddRange(leftNodeIDs);
			}
			if (node.RightNodeIDs != null && node.RightNodeIDs.Any())
			{
				var rightNodeIDs = node.RightNodeIDs.ToList();
				for (int i = 0, count = rightNodeIDs.Count; i < count; i++)
				{
					rightNodeIDs[i] = Utils.RemoveIdPrefix(rightNodeIDs[i]);
				}
				node.RightNodeIDs.Clear();
				node.RightNodeIDs.AddRange(rightNodeIDs);
			}
		}

		/// <summary>
		/// Rewrites content-map ids and, for each content-map info, its ContentMapId and every id
		/// in ParentPath. ParentPath is replaced with a new list rather than edited in place. A
		/// null ContentMapIds returns before ContentMapInfos is touched.
		/// </summary>
		public void RemoveContentMapsPrefix(NodeModel node)
		{
			if (node.ContentMapIds == null)
			{
				return;
			}
			var contentMapIds = node.ContentMapIds.ToList();
			if (contentMapIds != null && contentMapIds.Any())
			{
				for (int i = 0, count = contentMapIds.Count; i < count; i++)
				{
					contentMapIds[i] = Utils.RemoveIdPrefix(contentMapIds[i]);
				}
				node.ContentMapIds.Clear();
				node.ContentMapIds.AddRange(contentMapIds);
			}
			if (node.ContentMapInfos != null && node.ContentMapInfos.Count > 0)
			{
				foreach (var mapInf in node.ContentMapInfos)
				{
					string cMapId = Utils.RemoveIdPrefix(mapInf.ContentMapId);
					mapInf.ContentMapId = cMapId;
					var newPath = new List<string>();
					foreach (var nId in mapInf.ParentPath)
					{
						newPath.Add(Utils.RemoveIdPrefix(nId));
					}
					mapInf.ParentPath = newPath;
				}
			}
		}

		/// <summary>
		/// Map version of the child-id rewrite, using the same clear-and-refill order as the node
		/// version.
		/// </summary>
		public void RemoveChildsPrefix(MapModel map)
		{
			var childIds = map.ChildIds.ToList();
			if (childIds == null)
			{
				return;
			}
			if (childIds != null && childIds.Any())
			{
				for (int i = 0, count = childIds.Count; i < count; i++)
				{
					childIds[i] = Utils.RemoveIdPrefix(childIds[i]);
				}
			}
			map.ChildIds.Clear();
			map.ChildIds.AddRange(childIds);
		}
		/// <summary>
		/// A map result selects that file in the left tree. A node result also sets the focus node
		/// and then selects the node. Each branch sends its own usage event.
		/// </summary>
		private void SearchContentPage_SearchItemSelected(SearchNode searchNode)
		{
			if (searchNode.Tag is MapModel)
			{
				var selectedMap = searchNode.Tag as MapModel;
				this.leftSplitView.fileListView.FileMG.SetSelectFile(selectedMap, true);
				SelfBuiltWarehouseDataUpload.SearchDataUpload("文件搜索");//用户操作日志统计：文件搜索定位文件
			}
			else if (searchNode.Tag is NodeModel)
			{
				var selectedNodeModel = searchNode.Tag as NodeModel;
				this.leftSplitView.fileListView.FileMG.SetSelectFile(selectedNodeModel.MapModel, true);
				this.centerPanel.mindMap.FocusNodeModel = selectedNodeModel;
				// The node selection is queued with BeginInvoke so it runs after the file switch
				// started above.
				this.centerPanel.mindMap.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.centerPanel.mindMap.SelectNode(selectedNodeModel);
				}));
				SelfBuiltWarehouseDataUpload.SearchDataUpload("节点搜索");//用户操作日志统计：节点搜索定位文件
			}
		}

		private void SearchContentPage_StartSearch()
		{
			// Search runs on a separate named thread; startSearch sends its results back to the UI
			// thread.
			new Thread(startSearch) { Name = "load data bg thread" }.Start();

		}

		/// <summary>
		/// Runs on the background search thread. NodeContainsKeyword adds matches to searchItems as
		/// a side effect, grouped by map, so the Where/ToList only drives that walk. An empty
		/// keyword still sends an empty list to the page.
		/// </summary>
		private void startSearch()
		{
			var searchPage = RightContentView.SearchContentPage;
			string keyword = searchPage.CurrentKeyword;
			var searchItems = new List<SearchNode>();
			if (!string.IsNullOrEmpty(keyword))
			{
				var maps = GetAllMapModels();
				var nodeMaps = maps.SelectMany(m => m.GetNodeModels()).Where(c =>
				{
					if (!string.IsNullOrEmpty(c.Text))
					{
						var map = c.MapModel;
						// Normal nodes inside maps whose item type is TOPIC are left out of the
						// search, and nodes with empty text never match.
						if (map?.ItemType == MMItemType.TOPIC && c.NodeType == MMNodeType.NORMAL)
						{
							return false;
						}
						else
						{
							return NodeContainsKeyword(searchItems, c, keyword);
						}
					}
					else
					{
						return false;
					}
				}).ToList();
			}
			// The search page is updated on the UI thread.
			this.Dispatcher.Invoke(() =>
			{
				searchPage.SetSearchItem(searchItems);
			});
		}

		/// <summary>
		/// Tests the node text against the trimmed keyword. Only when that fails are the node's
		/// tables checked, with the untrimmed keyword, and the first non-empty table text becomes
		/// the match string. Each match is added under the SearchNode for its map, created on the
		/// first hit. Example: two matching nodes in map M yield one M entry with two children.
		/// </summary>
		private bool NodeContainsKeyword(List<SearchNode> searchItems, NodeModel node, string keyword)
		{
			bool contains = node.Text.Contains(keyword.Trim());
			string findStr = "";
			var map = node.MapModel;
			if (contains)
			{
				findStr = node.Text;
			}
			if (!contains)
			{
				if (node.TableInfos != null && node.TableInfos.Count > 0)
				{
					foreach (var tableInfo in node.TableInfos)
					{
						string tableText = tableInfo.ContainKeyword(keyword);
						if (!string.IsNullOrEmpty(tableText))
						{
							findStr = tableText;
							contains = true;
							break;
						}
					}
				}
			}

			if (contains)
			{
				var pnode = searchItems.Find(p =>
				{
					if (p.Tag is MapModel && (p.Tag as MapModel) == map)
					{
						return true;
					}
					else
					{
						return false;
					}
				});
				if (pnode == null)
				{
					pnode = new SearchNode(map);
					searchItems.Add(pnode);
				}
				var cnode = new SearchNode(node, findStr, keyword);
				pnode.AddChild(cnode);
			}

			return contains;
		}

		private List<MapModel> GetAllMapModels()
		{
			var maps = RootMap.GetAllMapModel();
			return maps;
		}

		/// <summary>
		/// Rebuilds FileMG.TabNodes from the tabs that still carry a FileTreeNode, in tab order,
		/// and hides the tab bar when none remain.
		/// </summary>
		private void TabControl_ItemChanged()
		{
			var fileMG = this.leftSplitView.fileListView.FileMG;
			var tabControl = this.centerPanel.tabControl;
			List<FileTreeNode> nodes = new List<FileTreeNode>();
			if (tabControl.Items.Count > 0)
			{
				int i = 0;
				foreach (var tabItem in tabControl.Items)
				{
					if (tabItem is MindTabItem)
					{
						var item = tabItem as MindTabItem;
						if (item.Tag is FileTreeNode)
						{
							var fileNode = item.Tag as FileTreeNode;
							nodes.Add(fileNode);
						}
					}
					i++;
				}
				// The loop counts every item and never exits early. After it, i equals
				// Items.Count, so the selection is cleared whenever any tab exists.
				if (i >= tabControl.Items.Count)
				{
					tabControl.SelectedIndex = -1;
				}
			}

			fileMG.TabNodes = nodes;
			if (nodes.Count <= 0)
			{
				tabControl.Hide();
			}
		}

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var fileMG = this.leftSplitView.fileListView.FileMG;
			var tabControl = this.centerPanel.tabControl;
			int index = tabControl.SelectedIndex;
			// Selecting a tab selects its file in the left tree. An out-of-range index, including
			// -1, does nothing.
			if (index >= 0 && tabControl.Items.Count > index)
			{
				var selectedTab = tabControl.Items[index];
				if (selectedTab is MindTabItem)
				{
					var item = selectedTab as MindTabItem;
					if (item.Tag is FileTreeNode)
					{
						var fileNode = item.Tag as FileTreeNode;
						fileMG.SetSelectFile(fileNode.MapModel, true);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds every tab from FileMG.TabNodes and caches the items in tabItems for
		/// FileMG_TabIndexChanged. The selected tab is the one whose map is on the canvas, or -1
		/// when that map has no tab. Example: tab nodes [A, B, C] with B on the canvas give
		/// SelectedIndex 1.
		/// </summary>
		private void FileMG_TabNodesChanged()
		{
			var fileMG = this.leftSplitView.fileListView.FileMG;
			var tabControl = this.centerPanel.tabControl;
			if (fileMG.TabNodes.Count > 0)
			{
				tabControl.Visibility = Visibility.Visible;
			}
			else
			{
				tabControl.Visibility = Visibility.Collapsed;
			}
			int i = 0;
			List<MindTabItem> tabItems = new List<MindTabItem>();
			int selectedIndex = -1;
			foreach (var tabNode in fileMG.TabNodes)
			{
				MindTabItem tabItem = new MindTabItem();
				tabItem.Header = tabNode.MapModel.Name;
				tabItem.Tag = tabNode;
				if (tabNode.MapModel == this.centerPanel.mindMap.MapModel)
				{
					selectedIndex = i;
				}
				tabItems.Add(tabItem);
				i++;
			}
			this.tabItems.Clear();
			this.tabItems.AddRange(tabItems);
			tabControl.SetTabItems(tabItems);
			tabControl.SelectedIndex = selectedIndex;
		}

		private void FileMG_TabIndexChanged(FileTreeNode treeNode)
		{
			// Moves the tab tagged with treeNode to the front. Tags are compared by reference, so
			// only the cached items from the last rebuild can match.
			tabItems.ForEach(tabItem =>
			{
				if (tabItem.Tag == treeNode)
				{
					this.centerPanel.tabControl.MoveItemToFirst(tabItem);
				}
			});
		}

		/// <summary>
		/// Tab items from the last FileMG_TabNodesChanged rebuild.
		/// </summary>
		private List<MindTabItem> tabItems = new List<MindTabItem>();

		public void ZoomIn()
		{
			this.centerPanel.ZoomIn();
		}

		public void ZoomOut()
		{
			this.centerPanel.ZoomOut();
		}

		/// <summary>
		/// Opens a newly created map file in the canvas, then runs four rounds of ending the
		/// current edit and adding a text node with CreateNewNodes. Folders are ignored.
		/// </summary>
		private async void FileListView_NewFileCreated(FileTreeNode node)
		{
			var mapModel = node.MapModel;
			if (mapModel.FileType == MMMapType.Map)
			{
				SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);

				await centerPanel.mindMap.LoadNewData(mapModel, skinInfo);
				centerPanel.mindMap.CurrentEditNode.EndEdting(true);
				CreateNewNodes();
				centerPanel.mindMap.CurrentEditNode.EndEdting(true);
				CreateNewNodes();
				centerPanel.mindMap.CurrentEditNode.EndEdting(true);
				CreateNewNodes();
				centerPanel.mindMap.CurrentEditNode.EndEdting(true);
				CreateNewNodes();
				centerPanel.mindMap.CurrentEditNode.EndEdting(true);
			}
		}

		/// <summary>
		/// Adds one text node on local maps only. The anchor is the first selected node, or the
		/// root when nothing is selected. A root anchor gets a child. A floating-theme anchor gets
		/// a child. A label anchor gets nothing. Any other anchor gets a sibling, created under its
		/// parent.
		/// </summary>
		private void CreateNewNodes()
		{
			var mind = centerPanel.mindMap;
			bool isSharingMindmap = mind.DatabaseType != DatabaseType.RensaTro;
			if (mind != null && !isSharingMindmap)
			{
				var parent = mind.CurrentSelectedNodes.FirstOrDefault() ?? mind.RootNode;
				if (parent != null)
				{
					if (parent.ParentNode != null)
					{
						if (parent.NodeModel.NodeType == MMNodeType.LABEL)
						{
							return;
						}
						if (parent.NodeModel.IsFloatingTheme)
						{
							mind.NewTextNode(parent);
						}
						else
						{
							mind.NewTextNode(parent.ParentNode);
						}
					}
					else
					{
						mind.NewTextNode(parent);
					}
				}
			}
		}

		/// <summary>
		/// Syncs the whole UI to the map just shown on the canvas. It fills the map settings page
		/// from the map, sets layout gaps, decides which lists stay selected, enables right-panel
		/// edits only for local maps, resets zoom and background, selects the matching tab, and
		/// pushes skin and layout to both settings pages.
		/// </summary>
		private void MindMap_MapChanged(MapModel mapModel)
		{
			MapChanged?.Invoke(true);
			var mindDocument = centerPanel.mindMap;
			RightContentView.SettingTabPage.MapSetting.LineThickness = mapModel.RootNodeModel.LineThickness;
			RightContentView.SettingTabPage.MapSetting.LineType = mindDocument.GetLineTypeIncludeSkin(null);
			RightContentView.SettingTabPage.MapSetting.LineColor = mindDocument.GetLineColor(null);
			RightContentView.SettingTabPage.MapSetting.LineCapTypes = mindDocument.GetLineCaps();
			SkinInfo skin = mindDocument.Skin;
			RightContentView.SettingTabPage.MapSetting.MapBackColor = new SolidColorBrush(mindDocument.GetMapBack());
			// A stored spacing of 0 means unset and falls back to 30 on both axes. For example, X
			// 0 and Y 45 give gaps of 30 and 45.
			double xSpacingScale = mindDocument.MapModel.TheXAxisSpacingValue == 0 ? 30.0 : mindDocument.MapModel.TheXAxisSpacingValue;
			double ySpacingScale = mindDocument.MapModel.TheYAxisSpacingValue == 0 ? 30.0 : mindDocument.MapModel.TheYAxisSpacingValue;
			RightContentView.SettingTabPage.MapSetting.TheXAxisSpacingValue = xSpacingScale;
			RightContentView.SettingTabPage.MapSetting.TheYAxisSpacingValue = ySpacingScale;
			mindDocument.LayoutHelper.NodeXGap = xSpacingScale;
			mindDocument.LayoutHelper.NodeYGap = ySpacingScale;
			RightContentView.SettingTabPage.MapSetting.MapStyleType = mindDocument.MapModel.type;
			// RenderingMap is cleared first and set again only for local maps, so it never points
			// at a recycle or cloud map.
			this.leftSplitView.fileListView.FileMG.RenderingMap = null;
			switch (mindDocument.DatabaseType)
			{
				case DatabaseType.RensaTro:
					this.leftSplitView.recycleListView.Unselect();
					//本地图当前激活
					this.leftSplitView.fileListView.FileMG.RenderingMap = mapModel;
					this.RightContentView.CloudSplitView.cloudFileListView.Unselect();
					this.RightContentView.CloudSplitView.recycleListView.Unselect();
					break;
				case DatabaseType.RensaTro_Recycle:
					this.leftSplitView.fileListView.Unselect();
					this.RightContentView.CloudSplitView.cloudFileListView.Unselect();
					this.RightContentView.CloudSplitView.recycleListView.Unselect();
					break;
				case DatabaseType.CloudMap:
					this.leftSplitView.fileListView.Unselect();
					this.leftSplitView.recycleListView.Unselect();
					//云端图有可能被选中
					this.RightContentView.CloudSplitView.recycleListView.Unselect();
					break;
				case DatabaseType.CloudRecycle:
					this.leftSplitView.fileListView.Unselect();
					this.leftSplitView.recycleListView.Unselect();
					this.RightContentView.CloudSplitView.cloudFileListView.Unselect();
					break;
				default:
					break;
			}
			// Style edits from the right panel are enabled only while a local map is on the
			// canvas.
			if (mindDocument.DatabaseType != DatabaseType.RensaTro)
			{
				this.RightContentView.SetEventEnable(false);
			}
			else
			{
				this.RightContentView.SetEventEnable(true);
			}
			this.centerPanel.UnZoom();
			this.centerPanel.ZoomInBtn.IsEnabled = true;
			this.centerPanel.ZoomOutBtn.IsEnabled = true;
			var theMapBrush = this.centerPanel.mindMap.GetMapBackBrush();
			this.centerPanel.scroll.Background = theMapBrush;
			var tabControl = this.centerPanel.tabControl;
			// Here the loop breaks on a match before i is incremented, so i stays below
			// Items.Count and the selection holds. Example: with three tabs and a match at index
			// 1, SelectedIndex becomes 1 and is not reset. With no match, i reaches Items.Count
			// and the selection clears.
			if (tabControl.Items.Count > 0)
			{
				int i = 0;
				foreach (var tabItem in tabControl.Items)
				{
					if (tabItem is MindTabItem)
					{
						var item = tabItem as MindTabItem;
						if (item.Tag is FileTreeNode)
						{
							var fileNode = item.Tag as FileTreeNode;
							if (fileNode.MapModel.Identifier == mapModel.Identifier)
							{
								tabControl.SelectedIndex = i;
								break;
							}
						}
					}
					i++;
				}
				if (i >= tabControl.Items.Count)
				{
					tabControl.SelectedIndex = -1;
				}
			}
			var layoutType = SkinManager.GetInstance().GetMapLayoutType(mapModel);
			RightContentView.SettingTabPage.MapSetting.SetCurrentSkinLayout(mindDocument, layoutType, skin.ListIndex, false);
			RightContentView.SkinPickPage.SetCurrentSkinLayout(mindDocument, layoutType, skin.ListIndex, false);
			RightContentView.SettingTabPage.onMapSkinChange(mindDocument);
		}

		private void MindMap_SkinChanged()
		{
			// Runs through the dispatcher so the canvas background and the map page's back colour
			// follow the new skin from any thread.
			this.Dispatcher.Invoke(() =>
			{
				var theMapBrush = this.centerPanel.mindMap.GetMapBackBrush();
				this.centerPanel.scroll.Background = theMapBrush;
				this.RightContentView.SettingTabPage.MapSetting.MapBackColor = theMapBrush;
			});

		}

		/// <summary>
		/// Applies the map settings page's current layout and skin index to the canvas, then
		/// reloads line settings from the result.
		/// </summary>
		private void SkinPickPage_SkinChanged(MapSettingPage mapSettingPage, SkinChangeMode skinChange, int nMode, bool isSelectSkin = false)
		{
			var layoutType = mapSettingPage.CurrentMapLayoutType;
			int skinIndex = mapSettingPage.CurrentMapSkinIndex;
			MindMap map = this.centerPanel.mindMap;
			var skinInfo = SkinManager.GetInstance().GetSkinAccordingToIndex(skinIndex);
			var rawLayoutType = map.GetMapLayout();
			// Applies only when the layout or skin index actually differs from the canvas's, or
			// when isSelectSkin forces it.
			if (layoutType != rawLayoutType || skinIndex != map.MapModel.SkinIndex || isSelectSkin == true)
			{
				// The last render rectangle is reset before the skin is reconfigured.
				MindMap.LastRenderRect = System.Windows.Rect.Empty;
				map.ConfigSkinInfo(skinInfo, skinIndex, layoutType, skinChange, nMode: nMode);
				RightContentView.SettingTabPage.MapSetting.LineType = map.GetLineTypeIncludeSkin(null);
				RightContentView.SettingTabPage.MapSetting.LineColor = map.GetLineColor(null);
				RightContentView.SettingTabPage.MapSetting.LineThickness = map.GetLineThickness();
				RightContentView.SettingTabPage.MapSetting.LineCapTypes = map.GetLineCaps();
				var contentPage = RightContentView.SettingTabPage;
				contentPage.onMapSkinChange(map);
				// Only nMode 0 can raise the notice, shown for 3000 when the new layout supports
				// neither brackets nor flow-chart mode. The skin page's overload passes 1, so it
				// never shows the notice.
				if (nMode == 0 && !map.SupportBrackets() && !map.IsFlowChart())
				{
					MindMessageNotice.ShowNotice(LanguageHelper.GetValue("FishboneNotSupportOutlines"), MessageNoticeType.Information);
					MindMessageNotice.HideNotice(3000);
				}
			}

		}

		/// <summary>
		/// The skin page's choice takes the map settings page's path: that page is given the
		/// family and skin, then the map applies them through ConfigSkinInfo as a skin choice.
		/// Preview comes only from a selection the page set in code to show the map's own skin,
		/// so it changes nothing.
		/// </summary>
		private void SkinPickPage_SkinChanged(SkinPickPage skinPage, SkinChangeMode skinChange)
		{
			if (skinChange == SkinChangeMode.Preview)
			{
				return;
			}
			var mapSetting = RightContentView.SettingTabPage.MapSetting;
			// The skin page's layout index is cast straight to MapLayoutType and given to the map
			// settings page, which then drives the shared path.
			mapSetting.SetCurrentSkinLayout(this.centerPanel.mindMap, (MapLayoutType)skinPage.CurrentMapLayoutIndex, skinPage.CurrentMapSkinIndex, false);
			SkinPickPage_SkinChanged(mapSetting, skinChange, 1);
		}

		/// <summary>
		/// Changes the map style only when the page's choice differs from the map's current type,
		/// recording the change for undo.
		/// </summary>
		private void StyleChanged_SkinChanged(MapSettingPage skinPage)
		{
			MindMap map = this.centerPanel.mindMap;
			StyleType styleType = skinPage.MapStyleType;
			StyleType mapStyleType = map.MapModel.type;
			if (map != null && mapStyleType != styleType)
			{
				map.SetCurrentStyleWithUndo(mapStyleType, styleType, true);
			}
		}

		/// <summary>
		/// Chooses which settings page to show from what is selected, syncs its controls, and
		/// enables right-panel edits only for local maps.
		/// </summary>
		private void MindMap_NodeSelectedChanged(List<MindBaseNode> nodes)
		{
			MindMap map = this.centerPanel.mindMap;
			if (map.DatabaseType != DatabaseType.RensaTro)
			{
				this.RightContentView.SetEventEnable(false);
			}
			else
			{
				this.RightContentView.SetEventEnable(true);
			}
			// The selection types add distinct values: lines add 4, nodes add 1 and brackets add
			// 32. If nothing is selected, the value 2 is used. Example: a selected bracket node
			// gives 1 + 32 = 33.
			int theNeedSelectedTabIndex = 0;

			#region 线条

			if (map.CurrentSelectedLines.Count > 0)
			{
				this.RightContentView.SettingTabPage.nodeSetting.lineSetting.SyncLines(map.CurrentSelectedLines, map);
				theNeedSelectedTabIndex += 4;
			}

			#endregion

			#region 节点

			if (nodes != null && nodes.Count > 0)
			{
				//cell 能编辑的时候，正在编辑的单元格不刷新单元格设置项
				if (map.CurrentEditNode == null || !map.CurrentEditNode.IsEditing)
				{
					// Node settings are refreshed only when no node is being edited.
					SyncNodes(nodes);

				}
				theNeedSelectedTabIndex += 1;

			}

			#endregion

			#region 括号

			if (nodes != null && nodes.Count > 0)
			{
				var brackets = nodes.FindAll(p => p is MindBracketNode);
				if (brackets != null && brackets.Any())
				{
					theNeedSelectedTabIndex += 32;
					RightContentView.SettingTabPage.nodeSetting.bracketSetting.SyncBrackets(brackets, map);
				}

			}

			#endregion

			if (theNeedSelectedTabIndex == 0)
			{
				theNeedSelectedTabIndex = 2;
			}
			this.RightContentView.SettingTabPage.SetCurrentTabPage(theNeedSelectedTabIndex);
			this.RightContentView.SettingTabPage.onMapSkinChange(map);
		}

		/// <summary>
		/// Merges the custom attributes of the selected normal nodes, each set from the node's back
		/// colour, border colour and border type, into one attribute. It then publishes that
		/// attribute and a new change handler on the shared CustomAttributeManager. Non-normal
		/// nodes are skipped, and an empty list leaves a default attribute.
		/// </summary>
		public void SyncNodes(List<MindBaseNode> nodes)
		{
			SolidColorBrush nodeBackColor = null;
			List<CustomAttribute> list = new System.Collections.Generic.List<ELLEDEX.Mind.FormulaLib.Commons.CustomAttribute>();
			foreach (MindBaseNode node in nodes)
			{
				MindNormalNode normalNode = node as MindNormalNode;
				if (normalNode != null)
				{
					var attr = normalNode.GetCustomAttribute(true);
					if (normalNode.BackColor != null)
						attr.ContentColor = Utils.BrushToArgbStr(normalNode.BackColor);
					if (normalNode.BorderColor != null)
						attr.BorderColor = Utils.BrushToArgbStr(normalNode.BorderColor);
					attr.BorderShape = (int)normalNode.NodeModel.BorderType;
					list.Add(attr);
				}
			}

			CustomAttribute attribute = new CustomAttribute();
			if (list.Count > 0)
			{
				attribute = CustomAttribute.CombineAttributes(list);
			}

			var pages = RightContentView.SettingTabPage.nodeSetting;
			CustomAttributeManager.ShareInstance().CustomAttribute = attribute;
			CustomAttributeManager.ShareInstance().AttributeChanged = GetAttributeChangedEvent();
			pages.BackColor = nodeBackColor;
			if (list.Count > 0 && pages.CustomAttribute != null)
			{
				pages.CustomAttribute.BorderShape = attribute.BorderShape;
			}
		}

		/// <summary>
		/// Builds the handler that sends each attribute change type to the matching style method
		/// for the selected nodes.
		/// </summary>
		private CustomAttribute.AttributeChangedEventHandler GetAttributeChangedEvent()
		{
			// solidColor lives in the closure and persists across calls of this handler. When a
			// colour string is empty or fails to parse, the brush from the previous call, or null
			// on the first call, is passed on.
			SolidColorBrush solidColor = null;
			return (attribute, changeType) =>
			{
				switch (changeType)
				{
					case AttributeChangeType.FontName:
						this.FontStylePage_FontNameChanged(attribute, changeType);
						//用户操作日志统计：整体字体美化样式
						SelfBuiltWarehouseDataUpload.AppearanceDataUpload("整体字体", "右侧装扮列表");
						break;
					case AttributeChangeType.FontSize:
						this.FontStylePage_FontSizeChanged(attribute, changeType);
						break;
					case AttributeChangeType.Bold:
						this.FontStylePage_BoldChanged(attribute, changeType);
						break;
					case AttributeChangeType.Italic:
						this.FontStylePage_ItalicChanged(attribute, changeType);
						break;
					case AttributeChangeType.Marklines:
					case AttributeChangeType.Outlines:
						this.NodeSetting_MarklineChanged(attribute, changeType);
						break;
					case AttributeChangeType.Alignment:
						this.FontStylePage_AligmentChanged(attribute, changeType);
						break;
					case AttributeChangeType.Foreground:
						this.NodeSetting_ForegroundChanged(attribute, changeType);
						break;
					case AttributeChangeType.Background:
						this.NodeSetting_BackgroundChanged(attribute, changeType);
						break;
					case AttributeChangeType.ContentColor:
						if (!string.IsNullOrEmpty(attribute.ContentColor))
						{
							try
							{
								solidColor = Utils.BrushFromArgbStr(attribute.ContentColor);
							}
							catch (Exception)
							{

							}
						}
						this.FontStylePage_BackColorChanged(solidColor, attribute.IsDefaultSkinColor);
						attribute.IsDefaultSkinColor = false;
						break;
					case ELLEDEX.Mind.FormulaLib.Commons.AttributeChangeType.BorderColor:
						if (!string.IsNullOrEmpty(attribute.BorderColor))
						{
							try
							{
								solidColor = Utils.BrushFromArgbStr(attribute.BorderColor);
							}
							catch (Exception)
							{

							}
						}
						this.FontStylePage_BorderColorChanged(solidColor, attribute.IsDefaultSkinColor);
						attribute.IsDefaultSkinColor = false;

						break;
					case ELLEDEX.Mind.FormulaLib.Commons.AttributeChangeType.BorderShape:
						// Negative border shapes are raised to 0 before the enum cast.
						if (attribute.BorderShape < 0)
						{
							attribute.BorderShape = 0;
						}
						this.FontStylePage_BorderTypeChanged((MMBorderType)attribute.BorderShape);
						MindMap.PaymentSource = "节点-圆角矩形";
						AnalysisServices.SendDataBuriedPoint("节点-圆角矩形");
						NetPowAnalysisManager.ReportPageLoad("节点-圆角矩形");
						break;
					default:
						break;
				}
			};
		}

		/// <summary>
		/// Sets the text alignment on every selected normal node in one undo transaction.
		/// </summary>
		private void FontStylePage_AligmentChanged(CustomAttribute attribute, AttributeChangeType changeType)
		{
			var list = this.centerPanel.mindMap.CurrentSelectedNodes;
			this.centerPanel.mindMap.RunUndoTransection(() =>
			{
				foreach (MindBaseNode node in list)
				{
					MindNormalNode normalNode = node as MindNormalNode;
					if (normalNode != null)
					{
						normalNode.SetAlignmentWithUndo((TextAlignment)attribute.Alignment);
					}
				}
			}, true, false);
		}
		private void FontStylePage_FontSizeChanged(CustomAttribute attribute, AttributeChangeType changeType)
		{
			var fontSize = attribute.FontSize;
			NodesAttributeSettingAction(attribute, changeType, normalNode =>
			{
				// A size of 0 or below means the node's default size, computed per node from its
				// model.
				if (fontSize <= 0)
				{
					fontSize = MindNormalNode.GetDefaultFontSize(normalNode.NodeModel);
				}
				normalNode.SetFontSizeWithUndo(fontSize, false);
			});

		}

		private void FontStylePage_FontNameChanged(CustomAttribute attribute, AttributeChangeType changeType)
		{
			var fontName = attribute.FontName;
			NodesAttributeSettingAction(attribute, changeType, normalNode =>
			{
				// Font styles outside 0–3 are treated as 0. The name is applied with the node's
				// existing style.
				int fontStyle = normalNode.NodeModel.FontStyle;
				if (fontStyle < 0 || fontStyle >= 4)
				{
					fontStyle = 0;
				}
				var typeface = FontUtil.CreateTypeface(fontName, fontStyle);
				normalNode.SetFontWithUndo(typeface, fontStyle, false);
			});
		}

		private void FontStylePage_BoldChanged(CustomAttribute attribute, AttributeChangeType changeType)
		{
			var isBold = attribute.IsBold;
			NodesAttributeSettingAction(attribute, changeType, normalNode =>
			{
				int fontStyle = normalNode.NodeModel.FontStyle;
				if (fontStyle < 0 || fontStyle >= 4)
				{
					fontStyle = 0;
				}
				// Bold adds 2 and italic is the odd bit, so styles run 0–3. Example: style 1 with
				// bold turned on becomes 3, and style 3 with bold turned off becomes 1.
				if (isBold)
				{
					if (fontStyle < 2)
					{
						fontStyle += 2;
					}
				}
				else
				{
					if (fontStyle >= 2)
					{
						fontStyle -= 2;
					}
				}
				var typeface = FontUtil.CreateTypeface(normalNode.NodeModel.FontName, fontStyle);
				normalNode.SetFontWithUndo(typeface, fontStyle, false);
			});
		}

		private void FontStylePage_ItalicChanged(CustomAttribute attribute, AttributeChangeType changeType)
		{
			var isItalic = attribute.IsItalic;
			NodesAttributeSettingAction(attribute, changeType, normalNode =>
			{
				int fontStyle = normalNode.NodeModel.FontStyle;
				if (fontStyle < 0 || fontStyle >= 4)
				{
					fontStyle = 0;
				}
				if (isItalic)
				{
					// Italic sets or clears the odd bit. Example: style 2 with italic turned on
					// becomes 3, and style 3 with italic turned off becomes 2.
					if (fontStyle % 2 == 0)
					{
						fontStyle += 1;
					}
				}
				else
				{
					if (fontStyle % 2 != 0)
					{
						fontStyle -= 1;
					}
				}
				var typeface = FontUtil.CreateTypeface(normalNode.NodeModel.FontName, fontStyle);
				normalNode.SetFontWithUndo(typeface, fontStyle, false);
			});
		}

		/// <summary>
		/// Per-node callback run after the whole attribute is applied.
		/// </summary>
		delegate void NodesEnumeratorAction(MindNormalNode node);

		private void NodeSetting_MarklineChanged(CustomAttribute attribute, AttributeChangeType changeType)
		{
			NodesAttributeSettingAction(attribute, changeType);
		}

		private void NodeSetting_ForegroundChanged(CustomAttribute attribute, AttributeChangeType changeType)
		{
			SolidColorBrush solidColor = null;

			// An empty or unparsable foreground string leaves the text colour brush null.
			if (!string.IsNullOrEmpty(attribute.ForegroundColor))
			{
				try
				{
					solidColor = Utils.BrushFromArgbStr(attribute.ForegroundColor);
				}
				catch (Exception)
				{

				}
			}
			NodesAttributeSettingAction(attribute, changeType, normalNode =>
			{
				normalNode.SetTextColorWithUndo(solidColor);
			});
		}

		private void NodeSetting_BackgroundChanged(CustomAttribute attribute, AttributeChangeType changeType)
		{
			NodesAttributeSettingAction(attribute, changeType);
		}

		/// <summary>
		/// Applies the whole attribute to each selected normal node, then runs the optional extra
		/// step on that node, all inside one undo transaction. needSave is passed through to each
		/// node.
		/// </summary>
		private void NodesAttributeSettingAction(CustomAttribute attribute, AttributeChangeType changeType, NodesEnumeratorAction action = null, bool needSave = true)
		{
			var list = this.centerPanel.mindMap.CurrentSelectedNodes;
			this.centerPanel.mindMap.RunUndoTransection(() =>
			{
				foreach (MindBaseNode node in list)
				{
					MindNormalNode normalNode = node as MindNormalNode;
					if (normalNode != null)
					{
						normalNode.SetWholeAttribute(attribute, changeType, needSave);
						action?.Invoke(normalNode);
					}
				}
			}, true, true);
		}

		private void FontStylePage_CellFontChanged(CellSettingPage stylePage)
		{
			var activeVisual = this.centerPanel.mindMap.CurrentEditNode.TextEditor.ActiveVisual;

			if (activeVisual is VisualTable)
			{
				var visualTabe = activeVisual as VisualTable;
				var activeCell = visualTabe.ActiveCell;
				if (activeCell == null)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Sets the border type on every selected normal node in one undo transaction.
		/// </summary>
		private void FontStylePage_BorderTypeChanged(MMBorderType borderType)
		{
			var list = this.centerPanel.mindMap.CurrentSelectedNodes;
			this.centerPanel.mindMap.RunUndoTransection(() =>
			{
				foreach (var node in list)
				{
					if (node is MindNormalNode)
					{
						var nodeModel = node as MindNormalNode;
						nodeModel.SetBorderTypeWithUndo(borderType, true);
					}
				}
			}, true, true);

		}

		/// <summary>
		/// Sets the text colour on every selected normal node in one undo transaction.
		/// </summary>
		private void FontStylePage_TextColorChanged(SolidColorBrush color, bool IsDefaultSkinColor)
		{
			MindMap map = this.centerPanel.mindMap;
			var list = map.CurrentSelectedNodes;
			map.RunUndoTransection(() =>
			{
				foreach (var node in list)
				{
					if (node is MindNormalNode)
					{
						var nodeModel = node as MindNormalNode;
						nodeModel.SetTextColorWithUndo(color);

					}
				}
			}, true, false);
		}

		/// <summary>
		/// Sets the border colour on every selected normal node. When IsDefaultSkinColor is true,
		/// the given brush is replaced for each node by the colour its skin defines.
		/// </summary>
		private void FontStylePage_BorderColorChanged(SolidColorBrush solidColorBrush, bool IsDefaultSkinColor)
		{
			MindMap map = this.centerPanel.mindMap;
			var list = map.CurrentSelectedNodes;
			map.RunUndoTransection(() =>
			    {
			        foreach (var node in list)
			        {
			            if (node is MindNormalNode)
			            {
			                var nodeModel = node as MindNormalNode;
							if (IsDefaultSkinColor)
			                {
			                    Color rootNodeBackColor;
			                    if (nodeModel.Skin.isColorMode)
			                    {
			                        // In colour mode, the RootOnBottom and RootOnLeftRight layouts
			                        // give the root its skin border colour, main nodes their
			                        // colour-group entry and other nodes a transparent border.
			                        // Other layouts use the colour-group entry for every node.
			                        if (node.LayoutType == PageLayoutType.RootOnBottom || node.LayoutType == PageLayoutType.RootOnLeftRight)
			                        {

			                            if (node.IsRootNode())
			                            {
			                                rootNodeBackColor = node.Skin.rootNodeBorderColor;
			                            }
			                            else
			                            {
			                                // The group index wraps around. Example:
			                                // MainNodeColorNumber 7 with 5 group colours picks
			                                // index 2.
			                                rootNodeBackColor = node.IsMainNode() ? nodeModel.Skin.ColorGroup[nodeModel.MainNodeColorNumber % nodeModel.Skin.ColorGroup.Count] : Colors.Transparent;
			                            }
			                        }
			                        else
			                        {
			                            rootNodeBackColor = nodeModel.Skin.ColorGroup[nodeModel.MainNodeColorNumber % nodeModel.Skin.ColorGroup.Count];
			                        }
			                    }
			                    else
			                    {
			                        // Outside colour mode, root, main and normal nodes each take
			                        // their own border colour from the skin.
			                        if (nodeModel.IsRootNode())
			                        {
			                            rootNodeBackColor = nodeModel.Skin.rootNodeBorderColor;
			                        }
			                        else if (nodeModel.IsMainNode())
			                        {
			                            rootNodeBackColor = nodeModel.Skin.mainNodeBorderColor;
			                        }
			                        else
			                        {
			                            rootNodeBackColor = nodeModel.Skin.normalNodeBorderColor;
			                        }
			                    }
			                    solidColorBrush = new SolidColorBrush(rootNodeBackColor);
			                }

			                nodeModel.SetBorderColorWithUndo(solidColorBrush);
			            }
			        }
			    }, true, false);
		}

		private void FontStylePage_LineTypeChanged(MapSettingPage stylePage)
		{
			MindMap map = this.centerPanel.mindMap;
			MMLineType lineType = stylePage.LineType;
			map.LineTypeChange(lineType);
		}

		private void BracketSetting_BracketTypeChanged(BracketPage stylePage)
		{
			MindMap map = this.centerPanel.mindMap;
			MMBracketType bracketType = stylePage.BracketType;
			map.BracketTypeChange(bracketType);
		}

		private void BracketSetting_BracketThicknessChanged(BracketPage stylePage)
		{
			MindMap map = this.centerPanel.mindMap;
			MMLineThickness bracketThickness = stylePage.BracketThickness;
			map.BracketThicknessChange(bracketThickness);
		}

		private void FontStylePage_LineThicknessChanged(MapSettingPage stylePage)
		{
			MindMap map = this.centerPanel.mindMap;
			MMLineThickness lineThickness = stylePage.LineThickness;
			map.LineThicknessChanged(lineThickness);
		}

		private void FontStylePage_LineColorChanged(SolidColorBrush color, bool IsDefaultSkinColor = false)
		{
			MindMap map = this.centerPanel.mindMap;
			// Line and bracket colours are passed to the canvas as strings converted from the
			// brush.
			string lineColor = Utils.BrushToRgbaStr(color);
			map.LineColorChanged(lineColor);
		}

		private void FontStylePage_BracketColorChanged(SolidColorBrush color, bool IsDefaultSkinColor = false)
		{
			MindMap map = this.centerPanel.mindMap;
			string bracketColor = Utils.BrushToRgbaStr(color);
			// Brackets set from the map page never count as default skin colour.
			map.SelectedBracketColorChanged(bracketColor, false);
		}

		private void BracketSetting_BracketColorChanged(BracketPage stylePage)
		{
			MindMap map = this.centerPanel.mindMap;
			string bracketColor = Utils.BrushToRgbaStr(stylePage.BracketBrush as SolidColorBrush);
			map.SelectedBracketColorChanged(bracketColor, stylePage.IsDefaultSkinColor);
			// The default-skin flag is consumed here, so the next colour change on the page is
			// treated as a user choice.
			stylePage.IsDefaultSkinColor = false;
		}

		/// <summary>
		/// Sets the back colour on every selected normal node. When IsDefaultSkinColor is true,
		/// each node gets its skin's back colour instead of the given brush.
		/// </summary>
		private void FontStylePage_BackColorChanged(SolidColorBrush solidColorBrush, bool IsDefaultSkinColor = false)
		{
			MindMap map = this.centerPanel.mindMap;
			var list = map.CurrentSelectedNodes;
			map.RunUndoTransection(() =>
			{
				foreach (var node in list)
				{
					if (node is MindNormalNode)
					{
						var nodeModel = node as MindNormalNode;
						if (IsDefaultSkinColor)
						{
							Color backColor;
							// Labels always take the skin's label colour. In colour mode, layouts
							// other than RootOnBottom and RootOnLeftRight give a transparent back
							// when the skin says so, and the wrapped colour-group entry otherwise.
							if (nodeModel.NodeModel.NodeType == MMNodeType.LABEL)
							{
								backColor = node.Skin.labelNodeBackColor;
							}
							else if (nodeModel.Skin.isColorMode)
							{
								if (node.LayoutType == PageLayoutType.RootOnBottom || node.LayoutType == PageLayoutType.RootOnLeftRight)
								{
									if (node.IsRootNode())
									{
										backColor = node.Skin.rootNodeBackColor;
									}
									else
									{
										backColor = node.IsMainNode() ? nodeModel.Skin.ColorGroup[nodeModel.MainNodeColorNumber % nodeModel.Skin.ColorGroup.Count] : Colors.Transparent;
									}
								}
								else
								{
									backColor = nodeModel.Skin.isTransparentBack ? Colors.Transparent : nodeModel.Skin.ColorGroup[nodeModel.MainNodeColorNumber % nodeModel.Skin.ColorGroup.Count];
								}
							}
							else if (nodeModel.IsRootNode())
							{
								backColor = nodeModel.Skin.rootNodeBackColor;
							}
							else if (nodeModel.IsMainNode())
							{
								backColor = nodeModel.Skin.mainNodeBackColor;
							}
							else
							{
								backColor = nodeModel.Skin.normalNodeBackColor;
							}
							solidColorBrush = new SolidColorBrush(backColor);
						}
						nodeModel.SetBackColorWithUndo(solidColorBrush, true, true, false, nodeModel);
					}
				}
			}, true, false);
		}

		private void NodeLine_LineColorChanged(NodeLinePage linePage)
		{
			string lineColor = linePage.LineColor;
			this.centerPanel.mindMap.ChangeSelectLineColor(lineColor);
		}

		private void NodeLine_LineThicknessChanged(NodeLinePage linePage)
		{
			MMLineThickness lineThickness = linePage.LineThickness;
			MindMap map = this.centerPanel.mindMap;
			var lines = map.CurrentSelectedLines;
			// Line thickness is set per selected line through the node it is attached to, in one
			// undo transaction.
			map.RunUndoTransection(() =>
			{
				foreach (MindLine line in lines)
				{
					line.AttachedNode.SetLineThicknessUndo(line, lineThickness, true);
				}
			}, true, false);
		}

		private void NodeLine_LineCapChanged(NodeLinePage linePage)
		{
			LineCapType[] lineCapsTypes = linePage.LineCapTypes;
			MindMap map = this.centerPanel.mindMap;
			var lines = map.CurrentSelectedLines;
			map.RunUndoTransection(() =>
			{
				foreach (MindLine line in lines)
				{
					line.AttachedNode.SetLineCapsWithUndo(line, lineCapsTypes, true);
				}
			}, true, false);
		}

		private void LineSetting_LineTypeChanged(NodeLinePage stylePage)
		{
			MMLineType lineType = stylePage.LineType;
			MindMap map = this.centerPanel.mindMap;
			var lines = map.CurrentSelectedLines;
			map.RunUndoTransection(() =>
			{
				foreach (MindLine line in lines)
				{
					// Only lines whose type differs are changed, and each change goes through the
					// line's attached node.
					if (line.LineType != lineType)
					{
						line.AttachedNode.SetLineTypeUndo(lineType, true);
					}
				}
			}, true, false);
		}

		/// <summary>
		/// Reloads the local file list, then the recycle list on the UI thread, and asks both cloud
		/// lists to refresh. With needAutoSync, sync is enabled. Without a root map, one is created
		/// and a sync starts; otherwise the file list syncs, keeping both sides on conflict.
		/// </summary>
		public void ReloadFileListsForAccountSwitch(MapModel rootMap, bool needAutoSync = false)
		{
			if (rootMap != null)
			{
				System.Windows.Application.Current?.Dispatcher.Invoke(() =>
				{
					this.leftSplitView.LoadData(rootMap, false);
				});
			}
			System.Windows.Application.Current?.Dispatcher.Invoke(() =>
			{
				this.leftSplitView.recycleListView.LoadRecycleData();
			});
			EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.RefreshCloudFileList>().Publish(true);
			EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.RefreshCloudRecycleList>().Publish(true);
			if (needAutoSync)
			{
				FileSyncManager.GetInstance().SyncEnable();
				if (rootMap == null)
				{
					new MapRepository(DatabaseType.RensaTro).CreateRootMap();
					SyncTask();
				}
				else
				{
					this.leftSplitView.fileListView.SyncFile(FileSyncConflictHandleType.AutoKeepAll, needAutoSync);
				}
			}
		}

		public void SyncTask()
		{
			// Sync runs only with a user token and with sync enabled.
			if (!string.IsNullOrEmpty(ELLEDEX.Constant.User.Instance.token))
			{
				if (!FileSyncManager.GetInstance().IsSyncEnabled())
				{
					return;
				}
				// Conflicts are reset and a syncing status of 200 is published before the manual
				// sync starts.
				FileSyncManager.GetInstance().IsConflictExist = false;
				EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.DataSyncingFileStatusEvent>().Publish(200);
				FileSyncManager.GetInstance().SyncByHand = true;
				FileSyncManager.GetInstance().SyncFiles(new FileSyncInfo(), () =>
				{
					MindMessageNotice.ShowNotice(LanguageHelper.GetValue("Synchronizating"), MessageNoticeType.Information);
				},
				(succeedResult) =>
				{
					this.Dispatcher.Invoke(() =>
					{

						MindMessageNotice.CloseNotice(LanguageHelper.GetValue("SynchronizationSuccess"), MessageNoticeType.Success);//同步成功
						AnalysisServices.SendDataBuriedPoint("同步成功");
						NetPowAnalysisManager.ReportPageLoad("同步成功");
						EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.DataSyncSuccessStatusEvent>().Publish(200);

						// After success, the local file list is reloaded only when the result has
						// a root map and asks for a reload. The recycle list refresh is requested
						// separately.
						if (succeedResult.RootMap != null && succeedResult.NeedReloadLocalFileList == true)
						{
							leftSplitView.LoadData(succeedResult.RootMap, succeedResult.NeedReRenderMap);
						}
						if (succeedResult.NeedReloadLocalRecycleFileList == true)
						{
							EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.RefreshLocalRecycleList>().Publish(true);
						}
					});
				},
				(failedResult) =>
				{
					this.Dispatcher.Invoke(() =>
					{
						MindMessageNotice.CloseNotice(TaskStatusCodeString.ToString(failedResult.TaskStatusCode), MessageNoticeType.Error);
						// An empty error message is replaced with a generic text before it is
						// logged, and the failure status code is published.
						if (string.IsNullOrEmpty(failedResult.ErrorMessage))
						{
							failedResult.ErrorMessage = "未知错误！";
						}
						Logger.LogError("同步数据失败：" + failedResult.ErrorMessage);
						EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ELLEDEX.Business.Model.Events.DataSyncFailedStatusEvent>().Publish((int)failedResult.TaskStatusCode);
					});

				});

			}
		}

		private bool MainContentView_CheckEditStateEvent()
		{
			return this.centerPanel.mindMap.EditingState();
		}

		public void LoadData(MapModel rootMap)
		{
			// Loads the local file tree on the UI thread.
			System.Windows.Application.Current?.Dispatcher.Invoke(() =>
			{
				this.leftSplitView.LoadData(rootMap, false);
			});
		}

		private void LeftSplitView_DisplayMapChanged(MapModel mapModel)
		{
			// A map chosen in the left file tree is loaded under the local tag; folders are
			// ignored.
			if (mapModel.FileType == MMMapType.Map)
			{
				SkinInfo skinInfo = SkinManager.GetSkinInfo(mapModel);
				this.centerPanel.mindMap.LoadData(mapModel, skinInfo, DatabaseType.RensaTro);
			}
		}

		private void RightTabBar_DisplayTypeChanged(RightContentPageDisplayType type)
		{
			// Any tab other than the folded one unfolds the right view and shows that page. The
			// folded tab only folds the view.
			if (type != RightContentPageDisplayType.RightViewFolded)
			{
				this.RightView_FoldedStateChanged(false);
				this.RightContentView.DisplayType = type;
			}
			else
			{
				this.RightView_FoldedStateChanged(true);
			}
		}

	}
}
