/*
 * Backs a WPF tree of local map files and folders: the constructor wires tree-view, search-box and
 * header events, each right-click or more-button press builds a fresh context menu, and the menu
 * handlers create, rename, copy, paste, import, delete and sync maps through the FileTreeNodeMgr
 * in FileMG and MapRepository writes wrapped in DataInstanceManager.DataTransactionChangeAction.
 * Most handlers act on _rightClickNode, and structural edits first call ExitSearchState so the
 * tree is back in tree mode. _needRenameNode and TreeViewUpdateAction hold work until the tree
 * view regenerates its items. Sync runs through FileSyncManager callbacks that are marshalled to
 * the dispatcher, and conflict handling clears the link on both maps of a conflict pair.
 */
using Microsoft.Win32;
using Microsoft.Practices.Prism.Events;
using HandyControl.Controls;
using HandyControl.Data;
using RensaTro.Data;
using RensaTro.Data.Sync;
using RensaTro.Util;
using RensaTro.View.Cloud;
using RensaTro.View.EditNew;
using RensaTro.View.EditNew.Presenter.Map;
using RensaTro.View.Other;
using RensaTro.View.UserModule;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Constant.UnBboxNode;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.MapLibrary;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.Mind.FormulaLib;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using MM.UI.Commons.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using FileDialog = Microsoft.Win32.FileDialog;
using MessageBox = System.Windows.Forms.MessageBox;

namespace RensaTro.View.LeftView
{
	/// <summary>
	/// FileListView.xaml 的交互逻辑
	/// </summary>
	public partial class FileListView : Border
	{
		/// <summary>
		/// Backing field for FileMG; ClearAllNodes and ItemDelete read it directly, while the other
		/// members go through the property.
		/// </summary>
		private FileTreeNodeMgr fileMG;

		public FileTreeNodeMgr FileMG
		{
			get { return fileMG; }
			// The handler is detached from the previous manager before the swap, so only the
			// current manager can raise FileMG_ConflictMarkShouldUpdateEvent here. value must be
			// non-null because the subscription line dereferences it.
			set
			{
				if (fileMG != null)
				{
					fileMG.ConflictMarkShouldUpdateEvent -= FileMG_ConflictMarkShouldUpdateEvent;
				}

				fileMG = value;
				fileMG.ConflictMarkShouldUpdateEvent += FileMG_ConflictMarkShouldUpdateEvent;
			}
		}

		/// <summary>
		/// One-shot work for after the tree view regenerates its items: TreeView_ItemChanged runs
		/// it once and then sets it to null. LoadAllFiles sets it so that the selection is restored
		/// once the new items exist.
		/// </summary>
		public Action TreeViewUpdateAction;

		//需要编辑的node
		private FileTreeNode _needRenameNode;

		/// <summary>
		/// Used by GetExportModelFromFile: success is false with a null model on any failure, and
		/// true with a null model when the path is empty.
		/// </summary>
		public delegate void UnzipRensaTroFileCallback(bool success, MMMapExportModel exportModel);

		public delegate void StringArgsDelegate(string keyword);

		/// <summary>
		/// needReRenderMap comes from the sync result's NeedReRenderMap and tells subscribers
		/// whether the open map must be drawn again.
		/// </summary>
		public delegate void FileLoadDelegate(MapModel mapModel, bool needReRenderMap);

		/// <summary>
		/// 选中节点发生改变时的通知
		/// </summary>
		/// <param name="selectNodes"></param>
		public delegate void SelectionChange(List<FileTreeNode> selectNodes);

		/// <summary>
		/// Shared signature for NewFileCreated and FileDeleted; FileDeleted is always raised with
		/// null in this class.
		/// </summary>
		public delegate void FileEventArgs(FileTreeNode node);

		/// <summary>
		/// Raised from TreeView_OnSelecting with only the nodes being newly selected, never the
		/// ones being unselected.
		/// </summary>
		public event SelectionChange SelectionChanged; //选中文件 响应文件的右侧显示

		public event FileEventArgs NewFileCreated; //打开新建的文件
		/// <summary>
		/// Raised on the UI thread after DeleteNodes reports success; subscribers get no node.
		/// </summary>
		public event FileEventArgs FileDeleted; //删除文件后回调

		/// <summary>
		/// Raised with an empty string when the search box is cleared and with the entered text
		/// when a search starts.
		/// </summary>
		public event StringArgsDelegate FileSearchEvent; //搜索

		public event StringArgsDelegate RerenderMap;

		public event FileLoadDelegate FileLoadEvent; //云端同步之后会出现，如果远端rootMap更新回调

		/// <summary>
		/// Results of the last successful non-empty search; expand-all and collapse-all use this
		/// list instead of the whole tree while in search mode.
		/// </summary>
		private List<FileTreeNode> searchedTreeNodes = new List<FileTreeNode>();

		/// <summary>
		/// TreeView or SearchedList; LoadSearchFile switches between the two and ExitSearchState
		/// returns to TreeView.
		/// </summary>
		private FileDisplayMode fileDisplayMode = FileDisplayMode.TreeView;

		/// <summary>
		/// A single conflict-sync dialog; a new one is made only when none exists or the previous
		/// one reports IsClose.
		/// </summary>
		private ConflictSyncWindow ConflictSyncWindow;

		/// <summary>
		/// Target of every context-menu action. It is set by a right-click on an item or by the
		/// more button, and is null after a right-click on empty space.
		/// </summary>
		private FileTreeNode _rightClickNode = null;

		private double indentTemp = 0; //记录当前缩进
		/// <summary>
		/// Last keyword applied by LoadSearchFile, so repeating the same keyword does nothing;
		/// ExitSearchState resets it to empty so the next search always runs.
		/// </summary>
		private string currKeyword;

		/// <summary>
		/// Recomputed each time createMenu runs; it decides whether Paste is enabled.
		/// </summary>
		private bool _isCopyProject;

		/// <summary>
		/// InitializeComponent must come first because every handler below is attached to elements
		/// declared in XAML (treeView, FileSearchBar, fileListHeader).
		/// </summary>
		public FileListView()
		{
			InitializeComponent();

			treeView.OnSelecting += TreeView_OnSelecting;

			treeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;

			treeView.ItemEndEdting += TreeView_ItemEndEdting;

			treeView.ItemChanged += TreeView_ItemChanged;

			treeView.ItemExpandChanged += TreeView_ItemExpandChanged;

			treeView.MouseDoubleClick += TreeView_MouseDoubleClick;

			treeView.ItemEnter += TreeView_ItemEnter;

			treeView.ItemLeave += TreeView_ItemLeave;

			SubscribeEvent();
			// Only clearing the box is handled here; searches with text arrive through
			// SearchBarStyle_SearchStarted.
			FileSearchBar.TextChanged += FileSearchBar_TextChanged;
			treeView.ScrollChangedEvent += ScrollChangedHandler;
			fileListHeader.AutosyncCommand += FileListHeader_AutosyncCommand;
		}

		/// <summary>
		/// The header's sync command goes through the same login check as the menu item, so a user
		/// who is not logged in sees the login window first.
		/// </summary>
		private void FileListHeader_AutosyncCommand(FileSyncConflictHandleType conflictHandleType)
		{
			LogOrSync(conflictHandleType);
		}

		/// <summary>
		/// 同步本地
		/// </summary>
		/// <param name="conflictHandleType">本地冲突处理类型</param>
		public void SyncFile(FileSyncConflictHandleType conflictHandleType = FileSyncConflictHandleType.Default)
		{
			// Collects the nodes to mark as syncing, then hands the job to FileSyncManager with
			// three callbacks: start, success and failure. The same node list is used to show the
			// sync marks at start and to hide them at the end, whatever the outcome.
			TrackManager.Instance.RecordSync();
			List<FileTreeNode> allModifyNodes = new List<FileTreeNode>();
			allModifyNodes = fileMG.GetAllModifyStateNode();
			List<ELLEDEX.Business.Model.Map.MapModel> needSyncModels = new List<ELLEDEX.Business.Model.Map.MapModel>();
			List<FileTreeNode> needSyncTreeNodes = new List<FileTreeNode>();
			if (allModifyNodes.Any())
			{
				foreach (var node in allModifyNodes)
				{
					// Only maps whose ModifyPriority is above PriorityUnModified get a sync mark;
					// an unmodified map in the modify-state list is skipped.
					if (node.MapModel.ModifyPriority > ModifyPriority.PriorityUnModified)
					{
						needSyncTreeNodes.Add(node);
					}
				}
			}
			
			//同步开始
			FileSyncManager.GetInstance().SyncFiles(new FileSyncInfo() {ConflictHandleType = conflictHandleType,IsSyncByHand=true}, () =>
			{
				// Start callback: publishes 0 on DataSyncingFileStatusEvent, shows the sync marks
				// on the collected nodes and opens a loading notice that the success or failure
				// callback later closes.
				EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncingFileStatusEvent>()
						.Publish(0);
				//刷新UI
				SetSyncMark(needSyncTreeNodes, Visibility.Visible);
				MindMessageNotice.ShowNotice("正在同步中...", MessageNoticeType.loading);
			}, (syncSucceedResult) =>
			{
				// The OK state is published before switching threads; the UI updates then run
				// through Dispatcher.Invoke so WPF elements are touched on the UI thread, whatever
				// thread the callback comes on.
				FileSyncManager.GetInstance().PublishSyncState(TaskStatusCode.OK);
				Application.Current.Dispatcher.Invoke(() =>
				{
					
					MindMessageNotice.CloseNotice("同步成功");
					SetSyncMark(needSyncTreeNodes, Visibility.Collapsed);
					// The file list is reloaded only when the sync returned a root map and asked
					// for a reload; NeedReRenderMap is passed on to FileLoadEvent subscribers.
					if (syncSucceedResult.RootMap!=null&&syncSucceedResult.NeedReloadLocalFileList==true)
					{
						FileLoadEvent?.Invoke(syncSucceedResult.RootMap, syncSucceedResult.NeedReRenderMap);
					}
					// The recycle list is refreshed separately through the event aggregator when
					// the sync result flags it.
					if (syncSucceedResult.NeedReloadLocalRecycleFileList == true)
					{
						EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshLocalRecycleList>()
						 .Publish(true);
					}
				});
			}, (syncFailedResult) =>
			{
				// Failure callback: closes the notice with the text for the status code, hides the
				// sync marks, logs the error and publishes the numeric status code on
				// DataSyncFailedStatusEvent.
				Application.Current.Dispatcher.Invoke(() =>
				{
					MindMessageNotice.CloseNotice(TaskStatusCodeString.ToString(syncFailedResult.TaskStatusCode), MessageNoticeType.error);
					SetSyncMark(needSyncTreeNodes, Visibility.Collapsed);
					// A blank error message is replaced before logging, so the log line always
					// carries some text.
					if (string.IsNullOrEmpty(syncFailedResult.ErrorMessage))
					{
						syncFailedResult.ErrorMessage = "未知错误！";
					}
					Logger.LogError("同步失败：" + syncFailedResult.ErrorMessage);
					EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncFailedStatusEvent>()
					.Publish((int)syncFailedResult.TaskStatusCode);
				});
				// The conflict question is queued with BeginInvoke, so it runs after the notice
				// and mark updates above. Only ConflictDetected prompts the user; every other
				// failure code ends here.
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					switch (syncFailedResult.TaskStatusCode)
					{
						case TaskStatusCode.ConflictDetected:

							// The first button answers Yes1 (upload local) and the second Yes2
							// (download cloud); choosing either runs the whole SyncFile again with
							// that conflict handling type, and cancel leaves the conflict as it
							// is.
							MindMessageResult result = MindMessageBox.ShowQuestion("同步文件存在版本冲突", "本地和云端文件都发生了修改，您想要？", "上传本地文件", "下载云端文件", "取消");
							switch (result)
							{
								case MindMessageResult.Yes1:
									//上传本地文件
									SyncFile(FileSyncConflictHandleType.Upload);
									break;
								case MindMessageResult.Yes2:
									//下载云端文件
									SyncFile(FileSyncConflictHandleType.Download);
									break;
								default:
									break;
							}
							break;

						default:
							break;
					}
				}));
			});
		}

		private void FileMG_NotifyCloudToDeleteEvent(MapModel needDeleteNode)
		{

		}


		/// <summary>
		/// The search is cleared through FileSearchEvent only when the text becomes empty; typing
		/// does not search by itself.
		/// </summary>
		private void FileSearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(this.FileSearchBar.Text))
			{
			    FileSearchEvent?.Invoke("");
			}
		}

		/// <summary>
		/// Subscribes to events on the shared Prism event aggregator; map renames done elsewhere
		/// reach this view through MapNameChanged.
		/// </summary>
		private void SubscribeEvent()
		{
			EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<MapNameChangedEvent>()
								.Subscribe(MapNameChanged);

			EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncStatusEvent>()
				.Subscribe(OnDataSyncSuccessStatusEvent);
		}

		/// <summary>
		/// A rename published elsewhere updates both the tree label (and any default-named
		/// ancestors) and the open tab headers.
		/// </summary>
		private void MapNameChanged(MapModel map)
		{
			RefreshTreeNodeName(map);
			NameChangeToRefreshTabNodes(map);
		}



		/// <summary>
		/// Calls RefreshTabNode once for each open tab whose map identifier matches; when no tab
		/// matches, or TabNodes is null, the tabs are left as they are.
		/// </summary>
		private void NameChangeToRefreshTabNodes(MapModel map)
		{
			if (FileMG.TabNodes != null)
			{
				foreach (var tabNode in FileMG.TabNodes)
				{
					if (tabNode.MapModel.Identifier.Equals(map.Identifier))
					{
						FileMG.RefreshTabNode();
					}
				}
			}
		}

		/// <summary>
		/// Finds the tree node by identifier instead of by object, so a map object that differs
		/// from the one held by the tree still updates the right node. It returns without changes
		/// when the map is not in the tree.
		/// </summary>
		private void RefreshTreeNodeName(MapModel mapModel, FileTreeNode treeNode = null)
		{
			if (treeView == null || mapModel == null)
			{
				return;
			}
			FileTreeNode fileTreeNode = FileMG.GetTreeNode(mapModel.Identifier);
			if (fileTreeNode == null)
			{
				return;
			}
			var newName = mapModel.Name;
			if (!string.IsNullOrEmpty(newName))
			{
				DataInstanceManager.DataTransactionChangeAction(() =>
				{
					var mapRepository = new MapRepository(DatabaseType.LocalDB);
					try
					{
						var topNode = fileTreeNode.Parent;
						// Walks upward while the parent still has one of the default names and has
						// exactly one child, giving each such ancestor the new name and saving it.
						// Example: renaming a file to "Plan" inside a lone "新建文件夹" whose parent is
						// another lone "新建文件夹" renames both folders; the walk stops at the first
						// ancestor with another name, with more than one child, or at the top.
						while (topNode != null && (!string.IsNullOrEmpty(topNode.Name) && (topNode.Name == "新建文件夹" || topNode.Name == "新建文件" || topNode.Name == "中心节点") && topNode.Children.Count == 1))
						{
							topNode.Name = newName;
							topNode.MapModel.Name = newName;
							mapRepository.SaveToDatabase(topNode.MapModel);
							topNode = topNode.Parent;
						}

					}
					catch (Exception ex)
					{
						// An exception is logged and not rethrown; ancestors renamed before it
						// keep their new names.
						Logger.LogException("刷新本地文件列表时出错！", ex);
					}
				});
			}
			if (fileTreeNode != null)
			{
				// The node's own label follows the model name even when that name is empty; only
				// the ancestor renaming above needs a non-empty name.
				fileTreeNode.Name = mapModel.Name;
			}
			RefreshTreeView();
		}

		/// <summary>
		/// Copies the nodes into a new list and assigns it as ItemsSource; because the reference is
		/// new, the tree view rebuilds its items, which assigning the same list instance would not
		/// do.
		/// </summary>
		public void RefreshTreeView()
		{
			List<FileTreeNode> nodes = new List<FileTreeNode>();
			nodes.AddRange(FileMG.Nodes);
			FileMG.Nodes = nodes;
			treeView.ItemsSource = FileMG.Nodes;
		}

		/// <summary>
		/// Hit-tests the double-click position; a double-click on an item opens its map as a tab
		/// through AddTabNodes, and one on empty space does nothing.
		/// </summary>
		private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Logger.LogInfo("用户事件-左侧列表-文件列表双击打开选中文件");
			var p = e.GetPosition(treeView);

			var item = treeView.GetTreeViewExItem(p);
			if (item != null)
			{
				var ds = item.DataContext;
				if (ds is FileTreeNode)
				{
					var node = ds as FileTreeNode;
					FileMG.AddTabNodes(node);
				}
			}
		}

		/// <summary>
		/// Saves an item's expanded state to the local database so it is restored on the next load.
		/// </summary>
		private void TreeView_ItemExpandChanged(TreeViewExItem item)
		{
			Logger.LogInfo("用户事件-左侧列表-本地文件收起展开子文件");
			if (item.DataContext is FileTreeNode)
			{
				var node = item.DataContext as FileTreeNode;
				// Skips nodes no longer in their parent's Children, so an item that is still on
				// screen after its node was removed causes no database write.
				if(node.Parent!=null && !node.Parent.Children.Contains(node))
				{
					return;
				}
				var mapModel = node?.MapModel;
				// Writes only when the tree state differs from the stored Expanded value, so an
				// event that reports the already stored state costs no save.
				if (item.IsExpanded != mapModel.Expanded)
				{
					var mapRepository = new MapRepository(DatabaseType.LocalDB);
					{
						node.SetExpand(item.IsExpanded);
						mapRepository.SaveToDatabase(mapModel);
					}
				}
			}
		}

		/// <summary>
		/// A folder created by AddNewTopPage or AddNewPage gets its item container only after the
		/// tree view regenerates, so the pending rename is retried on every ItemChanged until the
		/// container exists and then cleared.
		/// </summary>
		private void TreeView_ItemChanged(TreeViewExItem item)
		{
			if (_needRenameNode != null)
			{
				var newitem2 = treeView.GetTreeViewItemFor(_needRenameNode);
				if (newitem2 != null)
				{
					FileMG.SetSelectFile(_needRenameNode.MapModel);
					treeView.EditItem(newitem2);
					_needRenameNode = null;
				}
			}

			// Queued with BeginInvoke so it runs after the current item change is processed; the
			// action runs at most once because it is cleared after the call.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (TreeViewUpdateAction != null)
				{
					TreeViewUpdateAction();
					TreeViewUpdateAction = null;
				}
			}));
		}

		/// <summary>
		/// Clears the current map, restores the default font colour of every selected node, then
		/// selects an empty list.
		/// </summary>
		public void Unselect()
		{
			FileMG.CurrentMapModel = null;
			foreach (var i in treeView.SelectedItems)
			{
				if (i is FileTreeNode)
				{
					(i as FileTreeNode).FontColor = (i as FileTreeNode).DefaultFontColor;
				}
			}

			treeView.SelectItems(new List<FileTreeNode>());
		}

		/// <summary>
		/// Commits an inline rename: the header text becomes the map name, and an unchanged name
		/// returns before any database work. The map is marked modified and time-stamped,
		/// default-named single-child ancestors take the same name (as in RefreshTreeNodeName), and
		/// the changed maps are saved in one batch.
		/// </summary>
		private void TreeView_ItemEndEdting(TreeViewExItem item)
		{
			if (item.DataContext is FileTreeNode)
			{
				var node = item.DataContext as FileTreeNode;
				string newName = item.Header.ToString();

				if(node.MapModel.Name.Equals(newName))
				{
					return;
				}

				DataInstanceManager.DataTransactionChangeAction(() =>
				{
					var mapRepository = new MapRepository(DatabaseType.LocalDB);

					List<MapModel> needUpdateMaps = new List<MapModel>();
					var time = Utils.GetCurrentTimeStamp();
					var map = node.MapModel;
					if (map!=null)
					{
						map.Name = newName;
						// The priority is only raised to PriorityModified; a higher priority
						// already set is kept.
						if (map.ModifyPriority < ModifyPriority.PriorityModified)
						{
							map.ModifyPriority = ModifyPriority.PriorityModified;
						}
						map.ModifyTime = time;
						needUpdateMaps.Add(map);
					}
					
					// The edited map is saved on its own first and then again in the
					// needUpdateMaps batch below.
					mapRepository.SaveToDatabase(node.MapModel);
					bool needRefresh = false;
					var topNode = node.Parent;
					// Same rule as RefreshTreeNodeName: each ancestor with a default name and a
					// single child is renamed, marked modified with the same timestamp and queued
					// for saving.
					while (topNode != null && ((topNode.Name == "新建文件夹" || topNode.Name == "新建文件" || topNode.Name == "中心节点") && topNode.Children.Count == 1))
					{
						topNode.Name = newName;
						var topMap = topNode.MapModel;
						if (topMap != null)
						{
							topMap.Name = newName;
							if (topMap.ModifyPriority < ModifyPriority.PriorityModified)
							{
								topMap.ModifyPriority = ModifyPriority.PriorityModified;
							}
							topMap.ModifyTime = time;
							needUpdateMaps.Add(topMap);
						}
						
						needRefresh = true;
						topNode = topNode.Parent;
					}

					// Removes entries that MapComparer treats as equal, so a map reached twice is
					// written once in the batch.
					needUpdateMaps = needUpdateMaps.Distinct(new MapComparer()).ToList();
					if (needUpdateMaps != null && needUpdateMaps.Count > 0)
					{
						mapRepository.SaveToDatabase(needUpdateMaps);
					}

					// The tree is rebound only when an ancestor label changed; the edited node's
					// own header already shows the new text.
					if (needRefresh)
					{
						RefreshTreeView();
					}
				});
				// Runs after the transaction so open tabs show the committed name.
				NameChangeToRefreshTabNodes(node.MapModel);
			}
		}

		/// <summary>
		/// Builds the context menu at right-click time: an item marks itself right-clicked and
		/// becomes _rightClickNode, while empty space clears the mark and builds the menu with no
		/// node, which disables the node-only entries.
		/// </summary>
		private void TreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Reset first so a right-click on empty space never reuses the node from an earlier
			// click.
			_rightClickNode = null;
			var p = e.GetPosition(treeView);
			var item = treeView.GetTreeViewExItem(p);
			if (item != null)
			{
				var ds = item.DataContext;
				if (ds is FileTreeNode)
				{
					var node = ds as FileTreeNode;
					item.IsRightClick = true;
					_rightClickNode = node;
					treeView.ContextMenu = createMenu(node);
				}
			}
			else
			{
				// 取消右键标记
				treeView.clearRightItem();
				treeView.ContextMenu = createMenu(null);
			}
		}

		/// <summary>
		/// On hover, shows the more button and narrows the text via TextWidth so the buttons fit;
		/// nodes in the Conflict state also hide their sync mark and show the conflict edit and
		/// delete buttons.
		/// </summary>
		private void TreeView_ItemEnter(TreeViewExItem item)
		{
			var ds = item.DataContext;
			var p = Mouse.GetPosition(item);

			if (ds is FileTreeNode)
			{
				var node = ds as FileTreeNode;
				double pos = 0;
				bool showConflict = false;
				if (node.FileState == FileTreeNode.FileMarkState.Conflict)
				{
					showConflict = true;
				}

				// A conflict node reserves 140 pixels for its buttons and any other node 80 (see
				// GetConflictBtnPosition).
				pos = GetConflictBtnPosition(item, showConflict);

				node.TextWidth = pos; 
				if (showConflict)
				{
					if (node.SyncMarkVisible == Visibility.Visible)
					{
						node.SyncMarkVisible = Visibility.Collapsed;
					}
					node.ShowConflictEdit = Visibility.Visible;
					node.ShowConflictDel = Visibility.Visible;
				}
				node.ShowMoreButton = Visibility.Visible;
			}
		}

		/// <summary>
		/// 获取冲突操作按钮的位置
		/// </summary>
		/// <param name="item"></param>
		/// <param name="showConflict"></param>
		/// <returns></returns>
		public double GetConflictBtnPosition(TreeViewExItem item,bool showConflict = false)
		{
			// Returns the width left for the text: the visible tree width plus the horizontal
			// scroll, minus the item's indent and the button area. Example: width 300, scroll 0,
			// offset 40 gives 300 + 0 - 40 - 140 = 120 for a conflict node and 180 otherwise. A
			// narrow tree or deep indent can make the result negative.
			double itemAllowOffsetX = item.Offset;
			int btnWidth = 80;
			var node = item.DataContext;
			double treeviewActualWidth = item.ParentTreeView.ActualWidth;
			double scrollX = item.ParentTreeView.ScrollPositionX;
			if (showConflict)
			{
				btnWidth = 140;
			}
			return treeviewActualWidth + scrollX - itemAllowOffsetX - btnWidth;
		}

		/// <summary>
		/// Undoes TreeView_ItemEnter: NaN removes the fixed text width, the conflict buttons are
		/// hidden only if they were shown, and the more button is hidden.
		/// </summary>
		private void TreeView_ItemLeave(TreeViewExItem item)
		{
			var ds = item.DataContext;
			if (ds is FileTreeNode)
			{
				var node = ds as FileTreeNode;
				node.TextWidth = double.NaN;
				if (node.ShowConflictDel == Visibility.Visible)
				{
					node.ShowConflictEdit = Visibility.Collapsed;
					node.ShowConflictDel = Visibility.Collapsed;
				}
				node.ShowMoreButton = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 创建menu.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private ContextMenu createMenu(FileTreeNode node)
		{
			// The menu is rebuilt on every call, so its enabled states match the moment of the
			// click. With no node, export, copy, rename and delete are disabled, while the create,
			// import, paste, sync and expand or collapse entries remain.
			bool isNull = node == null;
			//判断本地复制板中是否有文件
			_isCopyProject = PasteBoard.DefaultPasteBoard().pasteMapModels.Count > 0;

			ContextMenu menu = new ContextMenu();
			menu.MaxHeight = 600;
			///新建思维导图
			var composeMenu = WPFUtil.CreateMenuItem("新建思维导图", item_AddVertiRensaTro_Click);
			menu.Items.Add(composeMenu);

			//新建流程图
			var chartFlow = WPFUtil.CreateMenuItem("新建流程图", item_AddFlowChart_Click);
			menu.Items.Add(chartFlow);
			var composeFolder = WPFUtil.CreateMenuItem("新建文件夹", item_AddFolder_Click);
			menu.Items.Add(composeFolder);

			menu.Items.Add(new Separator());

			// The conflict submenu depends on _rightClickNode, not on the node argument; both
			// callers set _rightClickNode to the clicked node before building the menu.
			if (_rightClickNode?.MapModel != null && _rightClickNode.FileState == FileTreeNode.FileMarkState.Conflict)
			{
				//冲突解决
				var conflictSolve = WPFUtil.CreateMenuItem("解决冲突");
				menu.Items.Add(conflictSolve);
				var uploadFile = WPFUtil.CreateMenuItem("上传本地文件", item_HandleConflict_Upload_Click);
				var downloadFile = WPFUtil.CreateMenuItem("下载云端文件", item_HandleConflict_Download_Click);
				var preViewFile = WPFUtil.CreateMenuItem("预览冲突文件", item_HandleConflict_Preview_Click);
				conflictSolve.Items.Add(uploadFile);
				conflictSolve.Items.Add(downloadFile);
				conflictSolve.Items.Add(preViewFile);

				menu.Items.Add(new Separator());
			}

			//导入文件
			var importFile = WPFUtil.CreateMenuItem("导入文件", item_ImportFile_Click);
			menu.Items.Add(importFile);

			//导出文件
			var exportFile = WPFUtil.CreateMenuItem("导出文件", item_ExportFile_Click);
			exportFile.IsEnabled = !isNull;

			menu.Items.Add(exportFile);

			menu.Items.Add(new Separator());

			bool needSep = false;
			// For the MINE_MAP app type the sync entry runs item_UploadFile_Click and is disabled
			// with no right-clicked node; otherwise it runs item_AutoSync_Click. A separator
			// follows in both cases.
			if (WPFUtil.CurrentAppType() == WPFUtil.AppType.MINE_MAP)
			{
				var cloudSync = WPFUtil.CreateMenuItem("同步到云端", item_UploadFile_Click);

				//云同步
				if (_rightClickNode == null)
				{
					cloudSync.IsEnabled = false;
				}

				needSep = true;

				menu.Items.Add(cloudSync);
			}
			else
			{
				var autoSync = WPFUtil.CreateMenuItem("同步到云端", item_AutoSync_Click);
				needSep = true;
				menu.Items.Add(autoSync);
			}

			if (needSep)
			{
				menu.Items.Add(new Separator());
			}

			//复制单文件
			var copy = WPFUtil.CreateMenuItem("复制", item_Copy_Click);
			copy.IsEnabled = !isNull;
			menu.Items.Add(copy);

			//粘贴文件
			var paste = WPFUtil.CreateMenuItem("粘贴", item_Paste_Click);
			// Paste is enabled only if the pasteboard held maps when the menu was built.
			if (_isCopyProject)
			{
				paste.IsEnabled = true;
			}
			else
			{
				paste.IsEnabled = false;
			}
			menu.Items.Add(paste);

			menu.Items.Add(new Separator());

			//重命名
			var reName = WPFUtil.CreateMenuItem("重命名", item_ReName_Click);
			reName.IsEnabled = !isNull;
			menu.Items.Add(reName);

			menu.Items.Add(new Separator());

			//删除文件
			var deleteNote = WPFUtil.CreateMenuItem("删除", item_Delete_Click);
			deleteNote.IsEnabled = !isNull;

			menu.Items.Add(deleteNote);

			menu.Items.Add(new Separator());

			//全部展开
			var expandAll = WPFUtil.CreateMenuItem("全部展开", item_ExpandAllNode_Click);
			menu.Items.Add(expandAll);

			//全部收起
			var collapseAll = WPFUtil.CreateMenuItem("全部收起", item_CollapseAllNode_Click);
			menu.Items.Add(collapseAll);

			// The trailing separator is added only for app types other than MINE_MAP.
			if (WPFUtil.CurrentAppType() != WPFUtil.AppType.MINE_MAP)
			{
				menu.Items.Add(new Separator());
			}

			return menu;
		}

		/// <summary>
		/// 自动同步按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_AutoSync_Click(object sender, RoutedEventArgs e)
		{
			Logger.LogInfo("用户事件-右键-自动同步");
		}

		/// <summary>
		/// Returns the RootFileModel of the first top-level node that has one, or null when there
		/// are no nodes or none has a root.
		/// </summary>
		private MapModel GetRootMapModelsInTreeView()
		{
			foreach (var tn in FileMG.Nodes)
			{
				var rootMap = tn.MapModel.RootFileModel;
				if (rootMap != null)
				{
					return rootMap;
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces the node list with an empty one and rebinds, leaving an empty tree.
		/// </summary>
		public void ClearAllNodes()
		{
			fileMG.Nodes = new List<FileTreeNode>();
			treeView.ItemsSource = FileMG.Nodes;
		}

		/// <summary>
		/// keyword must be non-null because Equals is called on it, and a repeat of the current
		/// keyword returns at once. An empty keyword returns to tree mode and reloads
		/// synchronously; any other text switches to search mode and loads matches asynchronously,
		/// with the results bound on the UI thread.
		/// </summary>
		public void LoadSearchFile(string keyword)
		{
			if (keyword.Equals(currKeyword))
			{
				return;
			}
			currKeyword = keyword;
			if (string.IsNullOrEmpty(keyword))
			{
				fileDisplayMode = FileDisplayMode.TreeView;
				noContentTips.Visibility = Visibility.Collapsed;
				loading.Visibility = Visibility.Visible;
				LoadAllFiles();
				loading.Visibility = Visibility.Collapsed;
				return;
			}
			fileDisplayMode = FileDisplayMode.SearchedList;
			loading.Visibility = Visibility.Visible;
			var rootMap = GetRootMapModelsInTreeView();
			// The callback comes back through Dispatcher.Invoke before touching any control; a
			// failure or an empty result shows the no-content tip.
			FileMG.LoadSearchedNodes(rootMap, keyword, (success, nodes) =>
			{
				Application.Current.Dispatcher.Invoke(() =>
				 {
					 loading.Visibility = Visibility.Collapsed;
					 treeView.ItemsSource = nodes;
					 // Earlier results are cleared even on failure, so expand or collapse in
					 // search mode then acts on an empty list.
					 searchedTreeNodes.Clear();
					 if (!success || nodes.Count == 0)
					 {
						 noContentTips.Visibility = Visibility.Visible;
						 return;
					 }
					 noContentTips.Visibility = Visibility.Collapsed;
					 searchedTreeNodes.AddRange(nodes);
				});
			});
		}

		/// <summary>
		/// Reloads the tree from the root map and binds it. When the control is already loaded,
		/// restoring the selection waits for the next ItemChanged and is then queued once more with
		/// BeginInvoke, so InitSelectedNode runs against the rebuilt items.
		/// </summary>
		public void LoadAllFiles()
		{
			var rootMap = GetRootMapModelsInTreeView();

			FileMG.LoadData(rootMap);
			treeView.ItemsSource = FileMG.Nodes;
			loading.Visibility = Visibility.Collapsed;
			if (IsLoaded)
			{
				TreeViewUpdateAction = () =>
				{
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						FileMG.InitSelectedNode();
					}));

				};
			}
		}


		/// <summary>
		/// 处理加载根map问题
		/// </summary>
		/// <param name="mapModel"></param>
		/// <returns></returns>
		public FileTreeNode LoadTopNode(MapModel mapModel)
		{
			// Creates a node with no parent and inserts it at top level inside a data transaction,
			// then selects it.
			FileTreeNode treeNode = FileMG.LoadTreeNode(null, mapModel, null, -1);

			DataInstanceManager.DataTransactionChangeAction(() =>
			{
				MapModel currMap = FileMG.CurrentMapModel;
				MapModel rootMap = FileMG.RootMap;
				// The index is 0 unless both a current map and a root map exist, in which case it
				// is the root's child count, which appends. Example: an open map and a root with 5
				// children give index 5, after the existing top-level entries.
				int index = 0;
				if (currMap != null && rootMap != null)
				{
					index = rootMap.ChildFileModels.Count;
				}
				if (index < 0)
				{
					index = rootMap.ChildFileModels.Count;
				}
				FileMG.Node_InsertTopNode(treeNode, null, true, index);
				FileMG.SetSelectFile(treeNode.MapModel);

			});

			return treeNode;
		}


		/// <summary>
		/// 处理加载fileNode问题
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="mapModel"></param>
		/// <param name="insert"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public FileTreeNode LoadFileNode(FileTreeNode parentNode, MapModel mapModel, bool insert, int index, bool forbidCopy = false)
		{
			// With no parent given, the parent is looked up by ParentId; if that is empty or not
			// in the tree, the map is loaded as a top-level node through LoadTopNode.
			if (parentNode == null)
			{
				if (!string.IsNullOrEmpty(mapModel.ParentId))
				{
					parentNode = FileMG.GetTreeNode(mapModel.ParentId);
				}
				if (parentNode == null)
				{
					return LoadTopNode(mapModel);
				}
			}


			var newTreeNode = FileMG.LoadTreeNode(parentNode, mapModel, null, -1);
			if (newTreeNode == null)
			{
				return newTreeNode;
			}
			// Inserts at index only when insert is set and the index is inside the child list;
			// otherwise appends. Example: a parent with 3 children and index 3 appends through
			// AddTo.
			if (insert && index < parentNode.Children.Count)
			{
				newTreeNode.InsertTo(parentNode, index, forbidCopy);
			}
			else
			{
				newTreeNode.AddTo(parentNode, forbidCopy);
			}

			return newTreeNode;
		}

		/// <summary>
		/// Keeps a conflict pair consistent after one side moves. While both maps are top-level, or
		/// share one parent, the pair is left alone. Otherwise the link is cleared on both maps,
		/// the other map is marked cloud-modified with a new timestamp and saved, and the tips and
		/// marks on both tree nodes are updated. An exception is logged and not rethrown.
		/// </summary>
		private void FileMG_ConflictMarkShouldUpdateEvent(MapModel mapModel)
		{
			try
			{
				if (mapModel == null)
				{
					return;
				}
				var mapRepository = new MapRepository(DatabaseType.LocalDB);
				var allTreeNodes = FileMG.GetAllNodes();
				// Null when the map is not in the tree; every later use of the node checks for
				// null.
				FileTreeNode treeNode = allTreeNodes.FirstOrDefault((p) => p.MapModel.Identifier.Equals(mapModel.Identifier));
				FileTreeNode relatedTreeNode = null;

				DataInstanceManager.DataTransactionChangeAction(() =>
				{
					// This branch runs when mapModel is the conflict copy; the other map is the
					// one in ConflictOriginalFile.
					if (mapModel.ConflictOriginalFile != null)
					{ //当前mapModel是冲突文件后缀的
						var originalFile = mapModel.ConflictOriginalFile;
						relatedTreeNode = allTreeNodes.FirstOrDefault((p) => p.MapModel.Identifier.Equals(originalFile.Identifier));
						//两个文件都是顶层文件
						if (treeNode != null && treeNode.Parent == null && relatedTreeNode != null && relatedTreeNode.Parent == null)
						{
							return;
						}
						//两个文件是同一个父节点的子文件
						if (treeNode != null && relatedTreeNode != null && treeNode.Parent != null && relatedTreeNode.Parent != null
							&& treeNode.Parent == relatedTreeNode.Parent)
						{
							return;
						}
						// The link is removed from both sides (ConflictFile, ConflictFileId and
						// ConflictOriginalFile), and only the other map is saved here.
						originalFile.ConflictFile = null;
						originalFile.ConflictFileId = null;
						mapModel.ConflictOriginalFile = null;
						originalFile.ModifyPriority = ModifyPriority.PriorityCloudModified;
						originalFile.FileModifyPriority = ModifyPriority.PriorityCloudModified;
						originalFile.ModifyTime = Utils.GetCurrentTimeStamp();
						mapRepository.SaveToDatabase(originalFile);

						if (relatedTreeNode != null)
						{
							relatedTreeNode.SetFileTip();
						}
						if (treeNode != null)
						{
							treeNode.FontColor = treeNode.DefaultFontColor;
							treeNode.RemoveConflictMark();
						}

					}
					else if (mapModel.ConflictFile != null)
					{
						//当前mapModel是原始文件
						var conflictFile = mapModel.ConflictFile;
						relatedTreeNode = allTreeNodes.FirstOrDefault((p) => p.MapModel.Identifier.Equals(conflictFile.Identifier));
						//两个文件都是顶层文件
						if (treeNode != null && treeNode.Parent == null && relatedTreeNode != null && relatedTreeNode.Parent == null)
						{
							return;
						}
						//两个文件是同一个父节点的子文件
						if (treeNode != null && relatedTreeNode != null && treeNode.Parent != null && relatedTreeNode.Parent != null
							&& treeNode.Parent == relatedTreeNode.Parent)
						{
							return;
						}
						conflictFile.ConflictOriginalFile = null;
						mapModel.ConflictFile = null;
						mapModel.ConflictFileId = null;
						conflictFile.ModifyPriority = ModifyPriority.PriorityCloudModified;
						conflictFile.FileModifyPriority = ModifyPriority.PriorityCloudModified;
						conflictFile.ModifyTime = Utils.GetCurrentTimeStamp();
						mapRepository.SaveToDatabase(conflictFile);

						if (relatedTreeNode != null)
						{
							relatedTreeNode.FontColor = relatedTreeNode.DefaultFontColor;
							relatedTreeNode.RemoveConflictMark();
						}

						if (treeNode != null)
						{
							treeNode.SetFileTip();
						}
					}
				});
				// Runs after the transaction and only for a related node inside a folder, so the
				// folder's conflict mark can be updated from its remaining children.
				if (relatedTreeNode != null && relatedTreeNode.Parent != null)
				{
					relatedTreeNode.SolveParentMark(FileTreeNode.FileMarkState.Conflict);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("更新文件列表冲突标记状态时出错！", ex);
			}
		}

		/// <summary>
		/// 删除菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_Delete_Click(object sender, EventArgs e)
		{
			Logger.LogInfo("用户事件-左侧列表-文件删除");
			if (_rightClickNode != null)
			{
				ItemDelete(null);
			}
		}


		/// <summary>
		/// Builds one record with identifier and upload time for each non-null node; a null or
		/// empty list gives an empty result.
		/// </summary>
		public List<MapDelRecord> GetDelRecordfromMainNodes(List<FileTreeNode> mainNodes)
		{
			var delRecords = new List<MapDelRecord>();
			if (mainNodes != null && mainNodes.Any())
			{
				foreach (var item in mainNodes)
				{
					var record = new MapDelRecord();
					if (item != null)
					{
						record.identifier = item.MapModel.identifier;
						record.uploadTime = item.MapModel.UploadTime;
						delRecords.Add(record);
					}
				}
			}

			return delRecords;
		}

		public delegate void ItemDeleteCallBack(bool success);
		/// <summary>
		/// Deletes the right-clicked node, or the whole selection when the right-clicked node is
		/// part of it, after asking for confirmation. Delete records are saved only for top-level
		/// nodes. A modal loading window is shown until DeleteNodes reports back, and
		/// itemDeleteCallBack then gets the outcome.
		/// </summary>
		public void ItemDelete(ItemDeleteCallBack itemDeleteCallBack)
		{
			if (_rightClickNode == null || _rightClickNode.MapModel == null)
			{
				return;
			}

			var mainNodes = new List<FileTreeNode>();

			// See GetSelectedMapsWhileRightClick: nested selections are reduced to their topmost
			// maps, so a folder and a file inside it are deleted once, through the folder.
			var deleteMaps = GetSelectedMapsWhileRightClick().ToList();
			if (deleteMaps.Count <= 0)
			{
				return;
			}

			// Worked out before deleting, while the current map's parent chain still exists.
			var needSetDefaultFile = needSetDefaultFileAfterDelete(deleteMaps);
			var deleteTreeNodes = new List<FileTreeNode>();
			foreach (var file in deleteMaps)
			{
				var node = fileMG.GetTreeNode(file.identifier);
				if (node != null)
				{
					deleteTreeNodes.Add(node);
					// Only top-level nodes are collected for delete records; children go with
					// their parents.
					if (node.Parent == null)
					{
						mainNodes.Add(node);
					}
				}
			}

			var needSaveDelRecords = GetDelRecordfromMainNodes(mainNodes);
			string msg = "";
			if (deleteMaps.Count > 1)
			{
				msg = "确定要删除所选的文件吗";
			}
			else
			{
				msg = "确定要删除该文件吗?";
			}
			// Only the Ok answer proceeds; any other answer leaves everything as it is.
			if (MindMessageBox.ShowQuestion(msg,
				"删除的文件可以从回收站中恢复") == MindMessageResult.Ok)
			{
				// In search mode this reloads the tree and replaces _rightClickNode with the
				// matching node in the rebuilt tree.
				ExitSearchState(ref _rightClickNode);

				// If DeleteNodes completes its callback before this method continues, the flag is
				// already false and the loading window is never shown; otherwise ShowDialog blocks
				// until the callback closes it.
				bool needShowLoadingHud = true;
				LoadingWindow loadingWindow = new LoadingWindow();
				loadingWindow.SetTitle("正在删除，请稍候...");
				bool isConflictPair = _rightClickNode.MapModel.ConflictOriginalFile != null || _rightClickNode.MapModel.ConflictFile != null;
				fileMG.DeleteNodes(deleteTreeNodes, (success) =>
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						if (success)
						{
							FileDeleted?.Invoke(null);
							if (needSaveDelRecords != null && needSaveDelRecords.Any())
							{
								DeleteSyncService.Instance.SaveAllRecords(needSaveDelRecords);
							}
							treeView.SelectedItems.Clear();
							// When the current map or one of its ancestors was deleted (or nothing
							// was current), a default file is selected; otherwise the
							// still-existing current map is selected again.
							if (needSetDefaultFile)
							{
								FileMG.SetDefaultFile(_rightClickNode);
							}
							else
							{
								// needSetDefaultFile is false only when CurrentMapModel was
								// non-null and outside the deleted set, so the identifier is read
								// from a surviving map.
								FileMG.SetSelectNode(FileMG.CurrentMapModel.Identifier);
							}
							if (itemDeleteCallBack != null)
							{
								itemDeleteCallBack(true);
							}
						}
						else
						{
							if (itemDeleteCallBack != null)
							{
								itemDeleteCallBack(false);
							}
							MindMessageBox.ShowError("删除失败!");
						}
						needShowLoadingHud = false;
						if (loadingWindow != null && loadingWindow.IsVisible)
						{
							loadingWindow.Close();
						}
						TrackManager.Instance.RecordEvent("导图基本使用", "将文件移入本地回收站");
					});

				});
				if (needShowLoadingHud)
				{
					loadingWindow.ShowDialog();
				}
			}
		}

		/// <summary>
		/// 是否需要重置默认选中文件
		/// </summary>
		/// <param name="selectedMaps">多选文件集合</param>
		/// <returns></returns>
		private bool needSetDefaultFileAfterDelete(List<MapModel> selectedMaps)
		{
			// Walks from the current map up through ParentFileModel and returns true as soon as
			// any map on that chain is among the selected maps; with no current map it returns
			// true. Example: an open file inside folder F, with F being deleted, gives true.
			var result = false;
			if (fileMG.CurrentMapModel != null)
			{
				var parentModel = fileMG.CurrentMapModel;
				while (parentModel != null)
				{
					var target = selectedMaps.Find(m => m.identifier.Equals(parentModel.identifier));
					if (target != null)
					{
						result = true;
						break;
					}
					parentModel = parentModel.ParentFileModel;
				}
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// 重命名菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_ReName_Click(object sender, EventArgs e)
		{
			Logger.LogInfo("用户事件-左侧列表-文件重命名");
			if (_rightClickNode == null)
			{
				return;
			}

			// Starts inline editing of the right-clicked node; the rename is committed in
			// TreeView_ItemEndEdting.
			var item = treeView.GetTreeViewItemFor(_rightClickNode);
			treeView.EditItem(item);
		}

		private void item_HandleConflict_Upload_Click(object sender, EventArgs e)
		{
		}
		private void item_HandleConflict_Download_Click(object sender, EventArgs e)
		{
		}

		private void item_HandleConflict_Preview_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// 新建文件夹菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_AddFolder_Click(object sender, EventArgs e)
		{
			// Creates a folder next to or inside the right-clicked node, or at top level when
			// there is none.
			Logger.LogInfo("用户事件-左侧列表-新建文件夹");
			CreateFolderInTreeView(_rightClickNode);
		}

		/// <summary>
		/// 新建横型思维导图菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_AddHoriRensaTro_Click(object sender, EventArgs e)
		{
			// Requests a Symmetry layout, which createNewMap replaces with the open file's layout
			// whenever a file map is current.
			CreateFileInTreeView(PageLayoutType.Symmetry, _rightClickNode);
		}

		/// <summary>
		/// 新建竖型思维导图菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_AddVertiRensaTro_Click(object sender, EventArgs e)
		{
			// The mind-map menu entry requests a Free layout, subject to the same replacement in
			// createNewMap.
			CreateFileInTreeView(PageLayoutType.Free, _rightClickNode);
		}

		/// <summary>
		/// 新建流程图菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_AddFlowChart_Click(object sender, EventArgs e)
		{
			CreateFlowChartInTreeView(_rightClickNode);
		}

		/// <summary>
		/// Flow charts are for VIP users only; others get the VIP tip and nothing is created. The
		/// new chart goes under the node when NeedCreateMainPage reports so, and to top level
		/// otherwise.
		/// </summary>
		private void CreateFlowChartInTreeView(FileTreeNode node)
		{
			//非VIP会员判断
			if (!ELLEDEX.Constant.User.Instance.IsVIP)
			{
				VIPTipManager.ShowTip(true, VIPFunctionIDs.FlowChartID, "该功能仅对会员开放");
				return;
			}

			ExitSearchState(ref node);
			if (node != null && node.NeedCreateMainPage())
			{
				AddNewChartFlowMap(node);
			}
			else
			{
				AddNewTopPage(PageLayoutType.FlowChart, MMMapType.FileType, MMItemType.FlowChart);
			}
		}

		private void AddNewChartFlowMap(FileTreeNode targetNode)
		{
			DataInstanceManager.DataTransactionChangeAction(() =>
			{
				// Requests Free layout and ChartFlowByLine lines, but createNewMap takes the
				// layout and line type of the current file map instead when one is open.
				var newModel = createNewMap(PageLayoutType.Free, MMMapType.FileType, MMLineType.ChartFlowByLine, MMItemType.FlowChart);
				var newNode = AddNewNode(newModel, targetNode);
				FileMG.SetSelectFile(newNode.MapModel);
				NewFileCreated?.Invoke(newNode);
			});
		}

		private MapModel createNewChartMap()
		{
			var skinIndex = 0;
			var isFreelayout = false;
			var newModel = (new MapRepository(DatabaseType.LocalDB)).CreateNewMapModel(skinIndex, PageLayoutType.Free, MMLineType.ChartFlowByLine,
				MMMapType.FileType, isFreelayout,MMItemType.FlowChart);
			return newModel;
		}

		/// <summary>
		/// 新建文件夹
		/// </summary>
		/// <param name="node"></param>
		private void CreateFolderInTreeView(FileTreeNode node)
		{
			// Leaves search mode first so the node refers to the rebuilt tree before the new
			// folder is attached to it.
			ExitSearchState(ref node);
			if (node != null && node.NeedCreateMainPage())
			{
				AddNewPage(node, PageLayoutType.Free, MMMapType.FolderType);
			}
			else
			{
				AddNewTopPage(PageLayoutType.Free, MMMapType.FolderType);
			}
		}

		/// <summary>
		/// node is passed by ref because the node object belongs to the search results: after the
		/// reload, the caller's variable is remapped by identifier to the node in the rebuilt tree.
		/// Outside search mode nothing changes.
		/// </summary>
		private void ExitSearchState(ref FileTreeNode node)
		{
			if (fileDisplayMode == FileDisplayMode.SearchedList)
			{
				fileDisplayMode = FileDisplayMode.TreeView;
				var reservedMap = node?.MapModel;
				currKeyword = string.Empty;
				LoadAllFiles();
				if (node != null && reservedMap != null)
				{
					node = FileMG.GetTreeNode(reservedMap.Identifier);
				}
			}
		}

		/// <summary>
		/// 新建文件
		/// </summary>
		/// <param name="pageLayoutType"></param>
		/// <param name="node"></param>
		private void CreateFileInTreeView(PageLayoutType pageLayoutType, FileTreeNode node,MMItemType itemType = MMItemType.File)
		{
			// Same placement rule as the other create paths: under the node when
			// NeedCreateMainPage reports so, otherwise at top level.
			ExitSearchState(ref node);
			if (node != null && node.NeedCreateMainPage())
			{
				AddNewPage(node, pageLayoutType, MMMapType.FileType,itemType);
			}
			else
			{
				AddNewTopPage(pageLayoutType, MMMapType.FileType,itemType);
			}
			// The flow-chart event is recorded only when a FlowChart layout is requested; NewFile
			// is the public path that can pass one.
			if(pageLayoutType == PageLayoutType.FlowChart)
			{
				TrackManager.Instance.RecordEvent("创作", "新建流程图");
			}

		}

		/// <summary>
		/// 添加最顶上的创建文件方法
		/// </summary>
		/// <param name="layoutType"></param>
		/// <param name="mapType"></param>
		private void AddNewTopPage(PageLayoutType layoutType, MMMapType mapType, MMItemType itemType = MMItemType.File)
		{
			//非VIP会员判断
			if (itemType == MMItemType.FlowChart && !ELLEDEX.Constant.User.Instance.IsVIP)
			{
				VIPTipManager.ShowTip(true, VIPFunctionIDs.FlowChartID, "该功能仅对会员开放");
				return;
			}

			DataInstanceManager.DataTransactionChangeAction(() =>
			{
				var rootMap = FileMG.RootMap;
				var newMap = createNewMap(layoutType, mapType,MMLineType.MindMap,itemType);

				switch (mapType)
				{
					case MMMapType.FolderType:
						newMap.Name = "新建文件夹";

						break;
					case MMMapType.FileType:
						switch (itemType)
						{
							case MMItemType.File:
								newMap.Name = "新建文件";
								break;
							case MMItemType.FlowChart:
								newMap.Name = "新建流程图";
								break;
						}
						
						break;
				}

				var repository = new MapRepository(DatabaseType.LocalDB);
				repository.AddSubModel(newMap, true, rootMap);
				var node = LoadTopNode(newMap);
				if (newMap.FileType == MMMapType.FileType)
				{
					NewFileCreated?.Invoke(node);
				}
				else
				{
					// The folder's item container does not exist yet, so TreeView_ItemChanged
					// starts the edit later.
					_needRenameNode = node;
				}

			});
		}

		/// <summary>
		/// 创建新map
		/// </summary>
		/// <param name="layoutType"></param>
		/// <param name="mapType"></param>
		/// <returns></returns>
		private MapModel createNewMap(PageLayoutType layoutType, MMMapType mapType , MMLineType lineType = MMLineType.MindMap,MMItemType itemType = MMItemType.File)
		{
			// Records a tracking event, then builds the map with the given layout and line type
			// unless a file map is current. In that case the skin, layout and line type come from
			// it, and isFreelayout too unless it is a flow chart. Example: with a file of skin 3
			// open, a new folder is also created with skin 3, since mapType does not gate the
			// copying.
			MapModel currentMap = fileMG.CurrentMapModel;
			int skinIndex = 0;
			bool isFreelayout = false;
			if(itemType == MMItemType.FlowChart)
			{
				TrackManager.Instance.RecordNewFlowChart();
			}
			else
			{
				TrackManager.Instance.RecordNewFile();
			}
			if (currentMap != null && currentMap.FileType == MMMapType.FileType)
			{
				if (currentMap.ItemType != MMItemType.FlowChart)
				{
					isFreelayout = currentMap.isFreelayout;
				}
				skinIndex = currentMap.SkinIndex;
				layoutType = currentMap.LayoutType;
				lineType = currentMap.LineType;
			}

			var newMap = (new MapRepository(DatabaseType.LocalDB)).CreateNewMapModel(skinIndex, layoutType, lineType, mapType,
				isFreelayout, itemType);
			return newMap;
		}

		/// <summary>
		/// 新建map.
		/// </summary>
		/// <param name="targetNode"></param>
		/// <param name="layoutType"></param>
		/// <param name="mapType"></param>
		private void AddNewPage(FileTreeNode targetNode, PageLayoutType layoutType, MMMapType mapType, MMItemType itemType = MMItemType.File)
		{
			// Creates a map beside or inside targetNode (see AddNewNode) and selects it; files
			// raise NewFileCreated and folders are queued for inline rename. Any exception is
			// logged and not rethrown.
			DataInstanceManager.DataTransactionChangeAction(() =>
			{
				try
				{
					var file = createNewMap(layoutType, mapType, MMLineType.MindMap, itemType);

					switch (mapType)
					{
						case MMMapType.FolderType:
							file.Name = "新建文件夹";
							break;
						case MMMapType.FileType:
							switch (itemType)
							{
								case MMItemType.File:
									file.Name = "新建文件";
									break;
								case MMItemType.FlowChart:
									file.Name = "新建流程图";
									break;
							}
							break;
					}

					var newNode = AddNewNode(file, targetNode);

					FileMG.SetSelectFile(newNode.MapModel);
					if (file.FileType == MMMapType.FileType)
					{
						NewFileCreated?.Invoke(newNode);
					}
					else
					{
						_needRenameNode = newNode;
					}

				}
				catch (Exception ex)
				{
					Logger.LogException("新建文件出错！", ex);
				}
			});
		}



		/// <summary>
		/// 新建子地图
		/// </summary>
		/// <param name="sourceNodeModel"></param>
		public void NewSubmap(NodeModel sourceNodeModel)
		{
			// Temporary nodes never get a submap. A content node gives the new map the default
			// file name; any other node gives it its text, cut to the first 80 characters, which
			// also becomes the new root node's text.
			if(sourceNodeModel.NodeType != MMNodeType.TempNode)
			{
				DataInstanceManager.DataTransactionChangeAction(() =>
				{
					var mapRepository = new MapRepository(DatabaseType.LocalDB);
					var nodeRepository = new NodeRepository(DatabaseType.LocalDB);
					var newMap = mapRepository.CreateNewMapModel(sourceNodeModel.MapModel.SkinIndex, sourceNodeModel.MapModel.LayoutType,sourceNodeModel.MapModel.LineType,
						MMMapType.FileType, sourceNodeModel.MapModel.isFreelayout);
					if( sourceNodeModel.NodeType == MMNodeType.ContentNode)
					{
						newMap.Name = "新建文件";
					}
					else
					{
						// Example: a 100-character node text yields a name made of its first 80
						// characters; text of 80 characters or fewer is used whole.
						if (sourceNodeModel.Text.Length>80)
						{
							newMap.Name = sourceNodeModel.Text.Substring(0, 80);
						}
						else
						{
							newMap.Name = sourceNodeModel.Text;
						}
						newMap.RootNodeModel.Text = newMap.Name;
					}

					// Both models go to NodeRepository.AddContentMapModel before the tree node is
					// created.
					nodeRepository.AddContentMapModel(newMap, sourceNodeModel);

					var targetNode = FileMG.GetTreeNode(sourceNodeModel.MapId);
					// forceToChild puts the submap under the tree node of the source node's map,
					// even though that map is a file.
					var newNode = AddNewNode(newMap, targetNode, true);
					FileMG.SetSelectFile(newNode.MapModel);
					if (newMap.FileType == MMMapType.FileType)
					{
						NewFileCreated?.Invoke(newNode);
					}
					else
					{
						_needRenameNode = newNode;
					}
				});
			}
		}

		/// <summary>
		/// 创建子文件
		/// </summary>
		/// <param name="newModel"></param>
		/// <param name="targetNode"></param>
		/// <param name="forceToChild"></param>
		/// <returns></returns>
		public FileTreeNode AddNewNode(MapModel newModel, FileTreeNode targetNode, bool forceToChild = false)
		{
			FileTreeNode parentTreeNode = null;
			bool insert = false;
			int index = 0;
			if (targetNode.MapModel.FileType == MMMapType.FolderType || forceToChild)
			{
				parentTreeNode = targetNode;
			}
			else
			{
				parentTreeNode = targetNode.Parent;
				if (parentTreeNode != null)
				{
					insert = true;
					index = parentTreeNode.Children.IndexOf(targetNode) + 1;
				}
			}

			if (parentTreeNode != null)
			{
				// ParentId is set so the model records its parent before LoadFileNode attaches it.
				newModel.ParentId = parentTreeNode.MapModel.Identifier;
			}

			// forbidCopy is always true on this path and is passed through to InsertTo or AddTo.
			return LoadFileNode(parentTreeNode, newModel, insert, index, true);
		}

		/// <summary>
		/// 选择要复制的节点
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_Copy_Click(object sender, EventArgs e)
		{
			// Copies the selected (topmost) maps into the pasteboard as detached copies with
			// rebuilt hyperlinks; the parent links are cleared so a paste can place them anywhere.
			if (_rightClickNode == null)
			{
				return;
			}

			var selectedMaps = GetSelectedMapsWhileRightClick();

			var copyMaps = new List<MapModel>();

			foreach (var map in selectedMaps)
			{
				var mapRepository = new MapRepository(DatabaseType.LocalDB);
				var newMap = mapRepository.CopyMapModel(map, false, true);
				mapRepository.RebuildHyperlinksInMap(newMap, false);
				newMap.ParentFileModel = null;
				newMap.ParentId = null;

				copyMaps.Add(newMap);
			}

			if (copyMaps.Any())
			{
				PasteBoard.DefaultPasteBoard().AddMapModels(copyMaps);
			}
		}

		/// <summary>
		/// Keeps only maps with no ancestor in the same list. Example: [folder A, file B inside A,
		/// file C elsewhere] gives [A, C], because B's chain reaches A.
		/// </summary>
		private List<MapModel> GetTopmostMaps(List<MapModel> maps)
		{
			var topmostMaps = new List<MapModel>();
			foreach (var map in maps)
			{
				var topmostMap = map.ParentFileModel;
				while (topmostMap != null)
				{
					if (maps.Contains(topmostMap))
					{
						break;
					}
					topmostMap = topmostMap.ParentFileModel;
				}
				if (topmostMap == null)
				{
					topmostMaps.Add(map);
				}

			}

			return topmostMaps;
		}

		/// <summary>
		/// 获取选中的思维导图文件
		/// </summary>
		/// <returns></returns>
		private List<MapModel> GetSelectedMapsWhileRightClick()
		{
			var selectedMaps = new List<MapModel>();
			if (_rightClickNode == null)
			{
				return selectedMaps;
			}

			var selectedNodes = FileMG.GetCurrSelectNode();
			if (selectedNodes != null && selectedNodes.Count > 0)
			{
				selectedMaps = selectedNodes.Select(s => s.MapModel).ToList();
			}

			var map = _rightClickNode.MapModel;
			// A right-click outside the selection acts on the clicked item only, not on the other
			// selected items.
			if (!selectedMaps.Contains(map))
			{
				selectedMaps.Clear();
				selectedMaps.Add(map);
			}
			if (selectedMaps.Count > 1)
			{
				selectedMaps = GetTopmostMaps(selectedMaps);
			}

			return selectedMaps;
		}

		/// <summary>
		/// 粘贴
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_Paste_Click(object sender, EventArgs e)
		{
			// Leaves search mode first (remapping _rightClickNode), then pastes fresh copies of
			// each pasteboard map inside one data transaction and selects them afterwards. The
			// pasteboard is not cleared, so the same maps can be pasted again.
			ExitSearchState(ref _rightClickNode);

			bool needRefreshTree = false;
			bool scrollToBottom = false;

			DataInstanceManager.DataTransactionChangeAction(() =>
			{
				var mapRepository = new MapRepository(DatabaseType.LocalDB);
				if (PasteBoard.DefaultPasteBoard().pasteMapModels.Count <= 0)
				{
					return;
				}
				//粘贴模型集合
				var pastePb = PasteBoard.DefaultPasteBoard().pasteMapModels;
				//创建新模型
				var newMaps = new List<MapModel>();

				//连续粘贴问题处理
				var pasteCount = 1;
				// pasteCount offsets consecutive inserts beside a file inside a folder: the first
				// copy goes to index + 1, the second to index + 2, keeping the pasteboard order.
				foreach (var pbModel in pastePb)
				{
					//新复制的mode且保证是顶层mapModel对象
					var m = mapRepository.CopyMapModel(pbModel, false, true);
					// Each paste makes a new copy with rebuilt hyperlinks, so repeated pastes
					// never share a model.
					mapRepository.RebuildHyperlinksInMap(m, false);

					var newNode = FileMG.LoadTreeNode(null, m, null, -1);
					if (_rightClickNode != null)
					{
						// A folder target takes the copies as children appended at the end.
						if (_rightClickNode.MapModel.FileType == MMMapType.FolderType)
						{
							newNode.AddTo(_rightClickNode);
						}
						else
						{
							var parent = _rightClickNode.Parent;
							if (parent != null)
							{
								var parentChildren = parent.MapModel.ChildFileModels;
								var index = parentChildren.IndexOf(_rightClickNode.MapModel);
								newNode.InsertTo(parent, index + pasteCount);
								pasteCount++;
							}
							else
							{
								// For a top-level file the position comes from the root's
								// ChildFileModels, and the copy is placed right after it;
								// top-level changes need the ItemsSource rebind below.
								var index = _rightClickNode.MapModel.ParentFileModel.ChildFileModels.IndexOf(_rightClickNode.MapModel);
								FileMG.Node_InsertTopNode(newNode, null, false, index + 1);
								needRefreshTree = true;
							}
						}
					}
					else
					{
						// With no target the copy is appended at top level (index -1) and the view
						// scrolls to the bottom to show it.
						FileMG.Node_InsertTopNode(newNode, null, false, -1);
						scrollToBottom = true;
						needRefreshTree = true;
					}


					newMaps.Add(newNode.MapModel);

				}
				if (newMaps.Count > 0)
				{
					if (needRefreshTree)
					{
						// Setting null first forces the tree view to rebuild from the same list
						// instance, which assigning it again alone would not do.
						treeView.ItemsSource = null;
						treeView.ItemsSource = FileMG.Nodes;
					}
					if (scrollToBottom)
					{
						treeView.ScrollToBottom();
					}

					// Selection waits 50 ms on a worker thread and is then marshalled back to the
					// UI thread, by which time the tree view has had a turn to create items for
					// the new nodes.
					Task.Run(() =>
					{
						System.Threading.Thread.Sleep(50);
						this.Dispatcher.Invoke(() =>
						{
							if (newMaps.Count > 1)
							{
								FileMG.SetSelectFiles(newMaps);
							}
							else
							{
								FileMG.SetSelectFile(newMaps[0]);
							}
						});
					});
				}

			});
		}

		/// <summary>
		/// 所有节点全部展开
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_ExpandAllNode_Click(object sender, EventArgs e)
		{
			CollapseOrExpendAllNode(true);
		}

		/// <summary>
		/// 所有节点全部收起
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_CollapseAllNode_Click(object sender, EventArgs e)
		{
			CollapseOrExpendAllNode(false);
		}

		/// <summary>
		/// Acts on the right-clicked node's subtree when there is one, otherwise on the whole tree
		/// or, in search mode, on the search results; the matching data is then refreshed so the
		/// view shows the new states.
		/// </summary>
		private void CollapseOrExpendAllNode(bool expend)
		{
			if (_rightClickNode != null)
			{
				_rightClickNode.ExpandAllNode(expend);
			}
			else
			{
				if (this.fileDisplayMode == FileDisplayMode.TreeView)
				{
					FileMG.ExpandAllNode(expend);
				}
				else
				{
					FileMG.ExpandAllNode(searchedTreeNodes, expend);
				}
			}
			if (this.fileDisplayMode == FileDisplayMode.TreeView)
			{
				FileMG.RefreshData();
			}
			else
			{
				FileMG.RefreshData(searchedTreeNodes);
			}
		}

		/// <summary>
		/// 导入文件菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_ImportFile_Click(object sender, EventArgs e)
		{
			// Only .mkr archives can be chosen; cancelling the dialog imports nothing.
			using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
			{
				openFileDialog.Filter = "导图文件(*.mkr)|*.mkr";

				if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					ImportFile(openFileDialog.FileName);
				}
			}
		}

		/// <summary>
		/// Unzips and parses the archive on a worker thread while a modal loading window waits. A
		/// map whose identifier already exists in the tree triggers a prompt. The map is then
		/// converted, given a fresh identity and placed next to or inside the right-clicked node,
		/// or at top level. Exceptions thrown before the worker starts are logged.
		/// </summary>
		public void ImportFile(string filePath)
		{
			if (filePath.Length > 0)
			{
				try
				{
					bool isImport = false;
					bool needShowLoadingHud = true;
					var loadingWindow = new LoadingWindow();
					GetExportModelFromFile(filePath, (success, mapExModel) =>
					{
						Application.Current.Dispatcher.Invoke(() =>
						{
							if (!success)
							{
								if (loadingWindow != null)
								{
									loadingWindow.Close();
								}
								MindMessageBox.ShowError("文件导入失败");
								return;
							}
							// A null model with success comes only from an empty path, which this
							// method never passes because it requires a non-empty path.
							if (mapExModel == null)
							{
								return;
							}
							var mapRepository = new MapRepository(DatabaseType.LocalDB);
							// Duplicates are detected by identifier; the second button continues
							// the import as a copy, and the first falls through to selecting the
							// existing file.
							var existNode = FileMG.GetTreeNode(mapExModel.identifier);
							if (existNode != null)
							{
								if (loadingWindow != null)
								{
									loadingWindow.Close();
								}
								if (MindMessageBox.ShowQuestion("检测到本地已有相同文件，是否继续导入？",null,"打开已有文件","继续导入")==MindMessageResult.Yes2)
								{
									isImport = true;
									needShowLoadingHud = true;
								}
							}
							else
							{
								isImport = true;
							}
							if (loadingWindow.IsVisible)
							{
								loadingWindow.SetTitle("正在保存，请稍候...");
							}
							if (isImport)
							{
								ExitSearchState(ref _rightClickNode);

								// Runs on a worker thread: converts the export model, loads images
								// from the temp extract folder, copies the map so it gets its own
								// identity and rebuilds hyperlinks. Tree changes are marshalled
								// back with Dispatcher.Invoke.
								Task.Run(() =>
								{
									DataInstanceManager.DataTransactionChangeAction(() =>
									{
										var newMap = mapExModel.ToModel();
										mapRepository.LoadAllImageForContentImageNode(newMap,ZipPath.tempFilePath);
										newMap = mapRepository.CopyMapModel(newMap, false, true);
										mapRepository.RebuildHyperlinksInMap(newMap,false);

										// The right-clicked node is used only if it is still in
										// the tree; otherwise the map is appended at top level.
										if (_rightClickNode != null && FileMG.ContainedNode(_rightClickNode))
										{
											newMap.SaveImage();

											Application.Current.Dispatcher.Invoke(() =>
											{
												var newNode = AddNewNode(newMap, _rightClickNode);
												mapRepository.SaveData(newMap);
												if (loadingWindow != null)
												{
													loadingWindow.Close();
												}
												FileMG.SetSelectFile(newNode.MapModel); //选中新增的节点
											});
										}
										else
										{
											newMap.SaveImage();

											Application.Current.Dispatcher.Invoke(() =>
											{
												var newNode = FileMG.LoadTreeNode(null, newMap, null, -1);
												FileMG.Node_InsertTopNode(newNode, null, true, -1);
												if (loadingWindow != null)
												{
													loadingWindow.Close();
												}
												FileMG.SetSelectFile(newNode.MapModel); //选中新增的节点
											});


										}
										needShowLoadingHud = false;
									});
								});
								// If the worker has not cleared the flag yet, a second modal
								// window is shown here; the worker closes it through loadingWindow
								// once the node is added.
								if (needShowLoadingHud)
								{
									needShowLoadingHud = false;
									loadingWindow = new LoadingWindow();
									loadingWindow.SetTitle("正在保存，请稍候...");
									loadingWindow.ShowDialog();
								}

							}
							else
							{
								if (existNode != null)
								{
									if (loadingWindow != null)
									{
										loadingWindow.Close();
									}
									FileMG.SetSelectFile(existNode.MapModel);
								}
								else
								{
									if (loadingWindow != null)
									{
										loadingWindow.Close();
									}
									MindMessageBox.ShowError("导入文件失败");
								}
							}
						});
					});
					// This first modal window stays up while the archive is unzipped; the callback
					// closes it, and if the callback completed before this point the flag is
					// already false and no window is shown.
					if (needShowLoadingHud)
					{
						needShowLoadingHud = false;
						loadingWindow.SetTitle("正在解压文件，请稍候...");
						loadingWindow.ShowDialog();
					}
				}
				catch (Exception ex)
				{
					Logger.LogException("导入文件失败", ex);
				}
			}
		}

		/// <summary>
		/// 导出文件菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_ExportFile_Click(object sender, EventArgs e)
		{
			// Export needs a right-clicked node; the actual export is done by
			// MindMapUtils.ExportFile.
			if (_rightClickNode == null) return;
			TrackManager.Instance.RecordExportFile();
			MindMapUtils.ExportFile(_rightClickNode.MapModel);
		}

		/// <summary>
		/// 读取导入的文件
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		private void GetExportModelFromFile(string path, UnzipRensaTroFileCallback callback)
		{
			// Works on a worker thread: clears the temp folder, unzips the archive into it, and
			// takes the first extracted path containing "json" that deserializes into a non-null
			// MMMapExportModel. The model's name is set to the archive's file name without
			// extension. Each failure ends in callback(false, null).
			Task.Run(() =>
			{
				if (string.IsNullOrEmpty(path))
				{
					callback?.Invoke(true, null);
					return;
				}

				try
				{
					var tempPath = ZipPath.tempFilePath;
					if (Directory.Exists(tempPath))
					{
						// The temp folder is deleted before unzipping so files from an earlier
						// import are not read again.
						Directory.Delete(tempPath, true);
					}
					var filepaths = ZipHelper.GetInstance().UnZip(path, tempPath);
					var name = Path.GetFileNameWithoutExtension(path);
					var callbackInvoked = false;
					foreach (var filePath in filepaths)
					{
						if (filePath.Contains("json"))
						{
							var reader = new StreamReader(filePath, Encoding.UTF8);
							var json = reader.ReadToEnd();
							if (json.Length > 0)
							{
								try
								{
									var model = (JsonConvert.DeserializeObject<MMMapExportModel>(json));
									//将文件名字替换为对应的map名字（防止删除过，解压出多余的文件）
									if (model != null)
									{
										if (!string.IsNullOrEmpty(name))
										{
											model.name = name;
										}

										reader.Dispose();
										reader.Close();
										callbackInvoked = true;
										callback?.Invoke(true, model);
									}
								}
								catch (Exception ex)
								{
									Logger.LogException("GetExportModelFromFile", ex);
									callbackInvoked = true;
									callback?.Invoke(false, null);
								}
								finally
								{
									reader.Dispose();
									reader.Close();
								}
							}
						}
					}
					// No extracted file yielded a model, so the caller is told the import failed.
					if (!callbackInvoked)
					{
						callback?.Invoke(false, null);
					}
				}
				catch (Exception ex)
				{
					Logger.LogException("GetExportModelFromFile", ex);
					callback?.Invoke(false, null);
				}
			});


		}


		public delegate void UploadCallbackAction(bool success, string message);



		/// <summary>
		/// 上传单个文件菜单按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void item_UploadFile_Click(object sender, EventArgs e)
		{
			LogOrSync(FileSyncConflictHandleType.Default);
		}

		/// <summary>
		/// Syncs at once when the user has a token; otherwise it opens the login window, which runs
		/// SyncFile with Default handling after a successful login.
		/// </summary>
		public void LogOrSync(FileSyncConflictHandleType conflictHandleType = FileSyncConflictHandleType.Default)
		{
			if (ELLEDEX.Constant.User.Instance != null && !string.IsNullOrEmpty(ELLEDEX.Constant.User.Instance.token))
			{
				SyncFile(conflictHandleType);
			}
			else
			{
				UserLogin();
			}
		}

		/// <summary>
		/// 用户登录
		/// </summary>
		private void UserLogin()
		{
			// The window is created on the UI thread. The callback checks the token again, so
			// closing the window without logging in starts no sync.
			Application.Current.Dispatcher.Invoke(() =>
			{
				var loginWindow = new UserLoginWindow();
				loginWindow.ShowLoginPanel(() =>
				{
					var user = ELLEDEX.Constant.User.Instance;
					if (user != null && !string.IsNullOrEmpty(user.token))
					{
						SyncFile(FileSyncConflictHandleType.Default);
					}
				});
			});
		}

		public void HandleConflictFile(FileSyncConflictHandleType conflictHandleType)
		{
			switch (conflictHandleType)
			{
				case FileSyncConflictHandleType.Default:
					{
					}
					break;
				case FileSyncConflictHandleType.Upload:
					{
					}
					break;
				case FileSyncConflictHandleType.Download:
					{
					}
					break;
				default:
					break;
			}
		}

		private List<FileTreeNode> loadSyncMark(List<MapModel> needSyncModels)
		{
			// Maps each model to its tree node by identifier, skipping null models and maps not in
			// the tree, and shows the sync mark on the nodes found.
			var needSyncTreeNodes = new List<FileTreeNode>();
			if (needSyncModels.Any())
			{
				needSyncModels.ForEach(mapmodel =>
				{
					if (mapmodel != null)
					{
						var syncTreeNode = FileMG.GetTreeNode(mapmodel.Identifier);
						if (syncTreeNode != null)
						{
							needSyncTreeNodes.Add(syncTreeNode);
						}
					}
				});
				SetSyncMark(needSyncTreeNodes, Visibility.Visible);
			}
			return needSyncTreeNodes;
		}

		public void SetSyncMark(List<FileTreeNode> targetTreeNode, Visibility visible)
		{
			// A null or empty list changes nothing.
			if (targetTreeNode != null && targetTreeNode.Any())
			{
				targetTreeNode.ForEach(node =>
				{
					node.SyncMarkVisible = visible;
				});
			}
		}

		private void OnDataSyncSuccessStatusEvent(List<MapModel> needUploadKnowledgeLibMaps)
		{
		}

		private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
		{
			// Unselected nodes get their default font colour back; the handler reports only the
			// items being selected, ignoring anything that is not a FileTreeNode.
			List<FileTreeNode> sels = new List<FileTreeNode>();
			if (e.ItemsToUnSelect != null)
			{
				foreach (var item in e.ItemsToUnSelect)
				{
					if (item is FileTreeNode)
					{
						(item as FileTreeNode).FontColor = (item as FileTreeNode).DefaultFontColor;
					}
				}
			}
			if (e.ItemsToSelect != null)
			{
				foreach (var item in e.ItemsToSelect)
				{
					if (item is FileTreeNode)
					{
						var node = item as FileTreeNode;
						sels.Add(node);
					}
				}
			}
			SelectionChanged?.Invoke(sels);
		}
		/// <summary>
		/// Publishes success or failure on separate aggregator events, both with isSuccess as
		/// payload; the message box is shown through the dispatcher only when asked for.
		/// </summary>
		public void SendUploadStatus(string result, bool isSuccess, bool showMessage)
		{
			if (isSuccess)
			{
				EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<UploadFileSuccessStatusEvent>()
					.Publish(isSuccess);
			}
			else
			{
				EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<UploadFileErrorStatusEvent>()
					.Publish(isSuccess);
			}

			if (showMessage)
			{
				this.Dispatcher.Invoke(() =>
				{
					MMMessageBox.Show(result);
				});
			}
		}


		public void NewFile(PageLayoutType filetype = PageLayoutType.Symmetry, MMItemType itemType = MMItemType.File)
		{
			// New files and folders go next to or inside the default node from DefaultNode, or at
			// top level when nothing is selected.
			var selectNode = DefaultNode();
			CreateFileInTreeView(filetype, selectNode,itemType);
		}

		public void NewFolder()
		{
			var selectNode = DefaultNode();
			CreateFolderInTreeView(selectNode);
		}

		private FileTreeNode DefaultNode()
		{
			// With several nodes selected, the current map's node is used if there is a current
			// map; with one selected, that node; with none, null, which makes the callers create
			// at top level. With several selected and no current map, the result is null as well.
			var selectedNodes = FileMG.GetCurrSelectNode();
			FileTreeNode selectedNode = null;
			if (selectedNodes.Count > 1 && FileMG.CurrentMapModel != null)
			{
				selectedNode = FileMG.GetTreeNode(FileMG.CurrentMapModel.Identifier);
			}
			else if (selectedNodes.Count > 0)
			{
				selectedNode = selectedNodes[0];
			}
			else
			{
				return null;
			}

			return selectedNode;
		}

		private void SearchBarStyle_SearchStarted(object sender, FunctionEventArgs<string> e)
		{
			var text = e.Info;
			// Raised with the typed text; LoadSearchFile is expected to receive it through
			// FileSearchEvent subscribers.
			FileSearchEvent?.Invoke(text);
		}

		private void ConflictDelBtn_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			var node = button.DataContext as FileTreeNode;
			ItemDeleteAndResolveConflict(node);
		}

		/// <summary>
		/// Deletes the node with the conflict delete button as the target by setting
		/// _rightClickNode first, so ItemDelete also asks for confirmation. After a successful
		/// delete the conflict link is cleared on the surviving map, which is saved as
		/// cloud-modified, and its node is found among the deleted node's siblings to update its
		/// tip or remove its conflict mark.
		/// </summary>
		private void ItemDeleteAndResolveConflict(FileTreeNode treeNode)
		{
			var mapModel = treeNode?.MapModel;
			if (mapModel == null)
			{
				return;
			}

			var mapRepository = new MapRepository(DatabaseType.LocalDB);

			_rightClickNode = treeNode;
			ItemDelete((suceess) =>
			{
				if (suceess)
				{
					// Skipped when the delete failed or was cancelled in the failure path; a
					// cancel at the confirmation prompt never calls back.
					DataInstanceManager.DataTransactionChangeAction(() =>
					{

						if (mapModel.ConflictOriginalFile != null)
						{ 
							//被提示冲突的文件被删除了
							var originalFile = mapModel.ConflictOriginalFile;
							originalFile.ConflictFile = null;
							originalFile.ConflictFileId = null;
							mapModel.ConflictOriginalFile = null;
							originalFile.ModifyPriority = ModifyPriority.PriorityCloudModified;
							originalFile.FileModifyPriority = ModifyPriority.PriorityCloudModified;
							originalFile.ModifyTime = Utils.GetCurrentTimeStamp();
							mapRepository.SaveToDatabase(originalFile);
							if (treeNode.Parent == null)
							{
								FileMG.Nodes.Find(p => p.MapModel.Identifier == originalFile.Identifier)?.SetFileTip();
							}
							else
							{
								treeNode.Parent.Children.FirstOrDefault(p => p.MapModel.Identifier == originalFile.Identifier)?.SetFileTip();
							}
						}
						else if (mapModel.ConflictFile != null)
						{ //提示解决冲突的文件被删除
							var conflictFile = mapModel.ConflictFile;
							conflictFile.ConflictOriginalFile = null;
							mapModel.ConflictFile = null;
							mapModel.ConflictFileId = null;
							conflictFile.ModifyPriority = ModifyPriority.PriorityCloudModified;
							conflictFile.FileModifyPriority = ModifyPriority.PriorityCloudModified;
							conflictFile.ModifyTime = Utils.GetCurrentTimeStamp();
							mapRepository.SaveToDatabase(conflictFile);
							if (treeNode.Parent == null)
							{
								if (FileMG.Nodes != null)
								{
									var node = FileMG.Nodes.Find(p => p.MapModel.Identifier == conflictFile.Identifier);
									if (node != null)
									{
										node.FontColor = node.DefaultFontColor;
										node.RemoveConflictMark();
									}
								}
							}
							else
							{
								var node = treeNode.Parent.Children.FirstOrDefault(p => p.MapModel.Identifier == conflictFile.Identifier);
								if (node != null)
								{
									node.FontColor = node.DefaultFontColor;
									node.RemoveConflictMark();
								}
							}
						}
						treeNode.ShowConflictDel = Visibility.Collapsed;
						treeNode.ShowConflictEdit = Visibility.Collapsed;
					});
					// Updates the parent folder's conflict mark after the change, only when the
					// node sat inside a folder.
					if (treeNode.Parent != null)
					{
						treeNode.SolveParentMark(FileTreeNode.FileMarkState.Conflict);
					}
				}
			});
		}

		/// <summary>
		/// Resolves a conflict by keeping the conflict copy as its own file; it works only on the
		/// copy side, where ConflictOriginalFile is set. The link is cleared on both maps and the
		/// other map is saved as cloud-modified. The copy's label gets "(1)" appended and inline
		/// editing starts, so the user can confirm or change the name.
		/// </summary>
		private void ConflictEditBtn_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			var node = button.DataContext as FileTreeNode;
			var currentFileModel = node.MapModel;
			var mapRepository = new MapRepository(DatabaseType.LocalDB);
			var originalFile = currentFileModel.ConflictOriginalFile;
			if (originalFile == null)
			{
				return;
			}
			originalFile.ConflictFile = null;
			originalFile.ConflictFileId = null;
			currentFileModel.ConflictOriginalFile = null;
			originalFile.FileModifyPriority = ModifyPriority.PriorityCloudModified;
			originalFile.ModifyPriority = ModifyPriority.PriorityCloudModified;
			originalFile.ModifyTime = Utils.GetCurrentTimeStamp();
			mapRepository.SaveToDatabase(originalFile);

			var item = treeView.GetTreeViewItemFor(node);
			// Example: a header "Plan" becomes "Plan(1)"; the name reaches the model only when the
			// edit is committed in TreeView_ItemEndEdting.
			node.Name = item.Header.ToString() + "(1)";
			treeView.EditItem(item);

			node.RemoveConflictMark();
			node.ShowConflictDel = Visibility.Collapsed;
			node.ShowConflictEdit = Visibility.Collapsed;
			node.FontColor = node.DefaultFontColor;
			node.TipContent = "本地文件";
			node.TipEnable = false;
			// The other map's node is searched among the copy's siblings, or among the top-level
			// nodes for a top-level copy, and gets its tip reset and conflict buttons hidden.
			FileTreeNode originalNode = null;
			//找到原始文件并且取消冲突标记 
			if (node.Parent == null)
			{
				originalNode = FileMG.Nodes.Find(p => p.MapModel.Identifier == originalFile.Identifier);
			}
			else
			{
				originalNode = node.Parent.Children.FirstOrDefault(p => p.MapModel.Identifier == originalFile.Identifier);
			}

			if (originalNode != null)
			{
				originalNode.SetFileTip();
				originalNode.ShowConflictDel = Visibility.Collapsed;
				originalNode.ShowConflictEdit = Visibility.Collapsed;
			}
			if (node.Parent != null)
			{
				node.SolveParentMark(FileTreeNode.FileMarkState.Conflict);
			}
		}

		private void Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// 获取不同步标记的位置
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public double GetSyncMarkPosition(TreeViewExItem item)
		{
			// Returns the x position for the sync mark: tree width plus horizontal scroll minus
			// indent, minus 79 for nodes whose IsGroup is visible and 75 otherwise. Example: width
			// 300, scroll 0, offset 40 gives 181 for a group node and 185 for others.
			double itemAllowOffsetX = item.Offset;
			var node = item.DataContext as FileTreeNode;
			double treeviewActualWidth = item.ParentTreeView.ActualWidth;
			double scrollX = item.ParentTreeView.ScrollPositionX;

			double returnWidth = 0;

			//未同步文件有两种情况(+)号按钮存在和不存在的情况
			if (node.IsGroup == Visibility.Visible)
			{
				returnWidth = treeviewActualWidth + scrollX - itemAllowOffsetX - 79;
			}
			else
			{
				returnWidth = treeviewActualWidth + scrollX - itemAllowOffsetX - 75;
			}
			return returnWidth;
		}

		private void ScrollChangedHandler(object sender, ScrollChangedEventArgs e)
		{
		}

		//冲突文件上传
		private void conflictUploadBtn_Click(object sender, RoutedEventArgs e)
		{
			// Opens the conflict-sync dialog in upload mode unless one is already open.
			handleConflictWithUpload();
		}

		//冲突文件下载
		private void conflictDownloadBtn_Click(object sender, RoutedEventArgs e)
		{
			// Opens the conflict-sync dialog in download mode unless one is already open.
			handleConflictWithDownload();
		}

		//冲突文件文件预览
		private void conflictPreviewBtn_Click(object sender, RoutedEventArgs e)
		{
			// The button's DataContext is the node of its row; a node without a map is not
			// previewed.
			var button = sender as Button;
			var node = button.DataContext as FileTreeNode;
			var mapModel = node.MapModel;
			if (mapModel != null)
			{
				previewConflict(mapModel);
			}
		}

		//更多操作扩展菜单
		private void ItemMoreBtn_Click(object sender, RoutedEventArgs e)
		{
			// Makes the row's node the menu target, then opens the same menu as a right-click, on
			// this control and at the mouse position.
			Button btn = sender as Button;
			var node = btn.DataContext as FileTreeNode;
			_rightClickNode = node;
			ContextMenu menu = createMenu(node);
			if (menu != null)
			{
				this.ContextMenu = menu;
				this.ContextMenu.PlacementTarget = btn;
				this.ContextMenu.Placement = PlacementMode.Mouse;
				this.ContextMenu.IsOpen = true;
			}
		}

		//处理有冲突文件的上传
		private void handleConflictWithUpload()
		{
			// Only one dialog at a time: a new one, with fresh success and failure handlers, is
			// made only when none exists or the previous one is closed. ShowDialog blocks until it
			// closes.
			if (ConflictSyncWindow == null || ConflictSyncWindow.IsClose)
			{
				ConflictSyncWindow = new ConflictSyncWindow();
				ConflictSyncWindow.SyncSucceed += ConflictSyncWindow_SyncSucceed;
				ConflictSyncWindow.SyncFailed += ConflictSyncWindow_SyncFailed;
				ConflictSyncWindow.ViewModel.ConflictHandleType = FileSyncConflictHandleType.Upload;
				ConflictSyncWindow.ShowDialog();
			}
		}


		//处理有冲突文件的下载
		private void handleConflictWithDownload()
		{
			if (ConflictSyncWindow == null || ConflictSyncWindow.IsClose)
			{
				ConflictSyncWindow = new ConflictSyncWindow();
				ConflictSyncWindow.SyncSucceed += ConflictSyncWindow_SyncSucceed;
				ConflictSyncWindow.SyncFailed += ConflictSyncWindow_SyncFailed;
				ConflictSyncWindow.ViewModel.ConflictHandleType = FileSyncConflictHandleType.Download;
				ConflictSyncWindow.ShowDialog();
			}
		}


		/// <summary>
		/// 冲突文档预览方案(最简易方案)
		/// </summary>
		private void previewConflict(MapModel mapModel)
		{
			// Opens the conflict preview window for the given map.
			ConflictFilePreviweWindow.Show(mapModel);
		}

		/// <summary>
		/// 处理冲突，同步成功
		/// </summary>
		/// <param name="succeedResult"></param>
		private void ConflictSyncWindow_SyncSucceed(SyncSucceedResult succeedResult)
		{
			// Same reload rules as the success callback in SyncFile: the file list reloads only
			// when a root map came back and a reload was requested, and the recycle list refreshes
			// on its own flag.
			Application.Current.Dispatcher.Invoke(() =>
			{
				//同步UI结束成功，如果有下载数据则刷新界面
				//加载所有map数据
				if (succeedResult.RootMap != null && succeedResult.NeedReloadLocalFileList == true)
				{
					FileLoadEvent?.Invoke(succeedResult.RootMap, succeedResult.NeedReRenderMap);
				}
				if (succeedResult.NeedReloadLocalRecycleFileList == true)
				{
					EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshLocalRecycleList>()
					 .Publish(true);
				}
			});
		}

		/// <summary>
		/// 处理冲突，同步失败
		/// </summary>
		/// <param name="failedResult"></param>
		private void ConflictSyncWindow_SyncFailed(SyncFailedResult failedResult)
		{
			// Logs the failure and publishes the numeric status code on DataSyncFailedStatusEvent,
			// on the UI thread.
			Application.Current.Dispatcher.Invoke(() =>
			{
				Logger.LogError("冲突处理-文件同步失败！");
				EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<DataSyncFailedStatusEvent>()
					 .Publish((int)failedResult.TaskStatusCode);
			});
		}
	}
}
