/*
 * Shows recycle-bin records as a tree, loading them from the recycle database on a
 * BackgroundWorker and binding the RecycleTreeNodeMgr's nodes when the work completes. Root rows
 * show an inline restore button on hover, and a context menu offers restoring one file or
 * permanently deleting the selection. Restoring is passed outward through RestoreFileEvent, while
 * permanent deletion is done here: it loads the selected root maps, deletes their records, images
 * and maps in one transaction, removes the tree nodes, selects the next record and reloads the
 * list. A LoadingWindow stays open during deletion and is closed when it finishes or fails.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using MM.UI.Commons.Util;
using RensaTro.Data;
using RensaTro.Data.Sync;
using RensaTro.View.Other;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RensaTro.View.LeftView
{
    public partial class RecycleListView : Grid
    {
        /// <summary>
        /// Holds the tree nodes and selection helpers; it is created with this view and filled by
        /// the background load.
        /// </summary>
        public RecycleTreeNodeMgr RecycleMG;
        /// <summary>
        /// Category label passed to the RecordEvent tracking calls in this view.
        /// </summary>
        private static string TAG = "回收站";
        /// <summary>
        /// Created on the first load and reused; it supports cancellation so a reload can ask a
        /// running load to stop.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Node under the last right-click, read by the menu handlers; null when the click hit
        /// empty space.
        /// </summary>
        private RecycleTreeNode _rightClickNode;

        public RecycleListView()
        {
            this.InitializeComponent();
            RecycleMG = new RecycleTreeNodeMgr(this);
            this.loadingPanel.Visibility = Visibility.Collapsed;
            this.treeView.OnSelecting += TreeView_OnSelecting;
            this.treeView.ItemEnter += TreeView_ItemEnter;
            this.treeView.ItemLeave += TreeView_ItemLeave;
            this.treeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;
        }


        public void LoadRecycleData()
        {
            // The loading panel is shown immediately and hidden only by a completed, uncancelled
            // run.
            this.loadingPanel.Visibility = Visibility.Visible;
            if (backgroundWorker == null)
            {
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
            }
            else
            {
                // An existing worker is asked to cancel; a new run starts only if the worker is
                // not busy.
                backgroundWorker.CancelAsync();
            }
            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync();
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled runs change nothing on screen.
            if (!e.Cancelled)
            {
                // An empty result leaves the previous ItemsSource in place but still updates the
                // count, e.g. to (0).
                if (RecycleMG.Nodes != null && RecycleMG.Nodes.Count > 0)
                {
                    treeView.ItemsSource = RecycleMG.Nodes;
                }
                if (RecycleMG.Nodes != null)
                {
                    headView.SetRecycleItemCount(RecycleMG.Nodes.Count);
                }
                this.loadingPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cancellation is checked once, before the database read; later cancel requests do not
            // interrupt the read.
            if ((sender as BackgroundWorker).CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            RecycleRepository recycleRepository = new RecycleRepository(DatabaseType.RecycleDB);
            List<RecycleRecord> recordList = recycleRepository.GetAll();
            // Runs on the worker thread; the nodes it builds are bound to the tree in the
            // completion handler.
            RecycleMG.LoadRecycleTreeView(recordList, true);
        }

        #region 构造方法
        private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            TrackManager.Instance.RecordEvent("基本操作", TAG, "选择文件");

            // Only recycle nodes among the items about to be selected are forwarded; a null
            // ItemsToSelect raises SelectionChanged with an empty list.
            List<RecycleTreeNode> allSelectTree = new List<RecycleTreeNode>();

            if (e.ItemsToSelect != null)
                foreach (var selected in e.ItemsToSelect)
                {
                    if (selected is RecycleTreeNode)
                    {
                        var recycleTreeNode = selected as RecycleTreeNode;
                        allSelectTree.Add(recycleTreeNode);
                    }
                }
            this.SelectionChanged?.Invoke(allSelectTree);
        }

        private void TreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TrackManager.Instance.RecordEvent("基本操作", TAG, "右键点击");
            _rightClickNode = null;
            // Hit-tests the tree at the mouse position to find the row under the cursor.
            var item = treeView.GetTreeViewExItem(e.GetPosition(this.treeView));
            if (item != null)
            {
                var field = item.DataContext;
                if (field is RecycleTreeNode)
                {
                    var node = field as RecycleTreeNode;

                    // A right-click inside an existing multi-selection keeps it, so the menu acts
                    // on all selected rows; otherwise only the clicked row is selected.
                    if (!treeView.SelectedItems.Contains(node))
                    {
                        treeView.SelectItems(new List<RecycleTreeNode>() { node });
                    }
                    item.IsRightClick = true;
                    _rightClickNode = node;
                    this.treeView.ContextMenu = createMenu(node);
                }
            }
            else
            {
                // Clicking empty space clears the right-click mark and removes the menu, since
                // createMenu(null) returns null.
                this.treeView.clearRightItem();
                this.treeView.ContextMenu = createMenu(null);
            }
        }

        public void Unselect()
        {
            // Selected recycle nodes get their font color reset to the text Black before the
            // selection is cleared with an empty list.
            foreach (var item in this.treeView.SelectedItems)
            {
                if (item is RecycleTreeNode recycleNode)
                    recycleNode.FontColor = ConsoleColor.Black.ToString();
            }
            this.treeView.SelectItems(new List<FileTreeNode>());
        }

        /// <summary>
        /// Returns null, meaning no menu, for a null node, or for a child node unless at least two
        /// rows are selected. Example: one root selected gives Recover and RemoveCompletely; two
        /// selected rows give only RemoveCompletely.
        /// </summary>
        private ContextMenu createMenu(RecycleTreeNode node)
        {
            if (node == null)
                return null;
            if (node.Parent != null && treeView.SelectedItems.Count < 2)
                return null;

            ContextMenu mn = new ContextMenu();
            mn.FontSize = 14;
            mn.MaxHeight = 600;

            // 恢复文件
            if (node.Parent == null && treeView.SelectedItems.Count == 1)
            {
                var restoreItem = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("Recover"), item_RestoreFile_Click);
                mn.Items.Add(restoreItem);

            }
            MenuItem deleteItem = WPFUtil.CreateMenuItem(LanguageHelper.GetValue("RemoveCompletely"), item_DeleteFile_Click);
            mn.Items.Add(deleteItem);



            return mn;
        }
        private void item_RestoreFile_Click(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordEvent("基本操作", TAG, "右键菜单恢复选择的文件");
            // Restores only the right-clicked node, not the rest of the selection.
            if (_rightClickNode == null)
                return;
            RestoreFile(_rightClickNode);
        }
        private void item_DeleteFile_Click(object sender, EventArgs e)
        {
            TrackManager.Instance.RecordEvent("基本操作", TAG, "右键菜单删除选择的文件");
            if (_rightClickNode == null) return;
            List<RecycleTreeNode> selectedTreeNodes = new List<RecycleTreeNode>();
            // Deletion covers every selected row, not only the right-clicked one; the right-click
            // node only gates the action.
            foreach (RecycleTreeNode item in this.treeView.SelectedItems)
            {
                selectedTreeNodes.Add(item);
            }
            this.RecycleItemDelete(selectedTreeNodes);

        }
        #endregion

        #region 事件定义
        public delegate void FileEventArgs(RecycleTreeNode node);

        public delegate void EndSearchDelegate();
        public delegate void SelectionChange(List<RecycleTreeNode> selectNodes);
        public event SelectionChange SelectionChanged;

        public event FileEventArgs RestoreFileEvent;
        #endregion

        #region 控件事件

        /// <summary>
        /// 树节点进入(面)
        /// </summary>
        /// <param name="item"></param>
        private void TreeView_ItemEnter(TreeViewExItem item)
        {

            // 更改文本长度，使省略号的位置调整到最左侧
            var data = item.DataContext;
            var position = Mouse.GetPosition(item);
            if (data is RecycleTreeNode)
            {
                var node = data as RecycleTreeNode;

                // Only root rows get the inline restore button; child rows are left unchanged.
                if (node == null || node.Parent != null)
                {
                    return;
                }

                // The text is narrowed to the space left of the restore button that becomes
                // visible next.
                var maxWidth = GetRestoreBtnPosition(item);

                node.TextWidth = maxWidth;

                node.ShowRestoreFile = Visibility.Visible;
            }
        }

        /// <summary>
        /// 树节点离开(面)
        /// </summary>
        /// <param name="item"></param>
        private void TreeView_ItemLeave(TreeViewExItem item)
        {
            var data = item.DataContext;
            if (data is RecycleTreeNode recycleNode)
            {
                // NaN returns the text width to automatic sizing.
                recycleNode.TextWidth = double.NaN;
                recycleNode.ShowRestoreFile = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Width left for a row's text: tree width plus horizontal scroll, minus the row's offset,
        /// minus a fixed 55-pixel allowance. Example: width 300, no scroll, offset 40 gives 300 + 0
        /// - 40 - 55 = 205.
        /// </summary>
        public double GetRestoreBtnPosition(TreeViewExItem item)
        {
            var itemWidth = item.Offset;

            const int showPower = 55;
            var node = item.DataContext;
            var parentTreeViewWidth = item.ParentTreeView.ActualWidth;
            var scrollPosition = item.ParentTreeView.ScrollPositionX;
            return parentTreeViewWidth + scrollPosition - itemWidth - showPower;
        }


        /// <summary>
        /// Only records the action and raises RestoreFileEvent; the restore itself is done by
        /// whoever handles the event.
        /// </summary>
        public void RestoreFile(RecycleTreeNode treeNode)
        {
            TrackManager.Instance.RecordRecycle();
            this.RestoreFileEvent?.Invoke(treeNode);
        }

        /// <summary>
        /// Busy window shared by deletion runs; a new one is created only if none exists or the
        /// last one was closed.
        /// </summary>
        private LoadingWindow loadingWindow;

        /// <summary>
        /// 刷新回收站列表
        /// </summary>
        public void UpdateRecycleList()
        {
            // The count is set right away from the database, while the tree itself reloads in the
            // background.
            RecycleRepository RePo = new RecycleRepository(DatabaseType.RecycleDB);
            var records = RePo.GetAll();
            this.headView.SetRecycleItemCount(records.Count);
            this.LoadRecycleData();
        }

        private void RecycleItemDelete(List<RecycleTreeNode> recycleTreeNodes)
        {
            if (recycleTreeNodes == null || recycleTreeNodes.Count == 0)
                return;

            // Deletion proceeds only when the user confirms with OK.
            if (MindMessageBox.ShowQuestion(LanguageHelper.GetValue("SureDeleteSelectedFiles"), LanguageHelper.GetValue("NoticeDeletion")) == MindMessageResult.OK)
            {
                DeleteRecycleData(recycleTreeNodes);
            }
        }
        /// <summary>
        /// 回收站彻底删除
        /// </summary>
        /// <param name="recycleTreeNodes"></param>
        private void DeleteRecycleData(List<RecycleTreeNode> recycleTreeNodes)
        {
            // The busy window is created and titled on the UI thread, whichever thread calls this.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (loadingWindow == null || loadingWindow.IsClosed)
                {
                    loadingWindow = new LoadingWindow();
                    loadingWindow.ShowAsynchronously();
                }

                loadingWindow.SetTitle(LanguageHelper.GetValue("DeletingWait"));
            });

            List<MapModel> deleteRootMaps = new List<MapModel>();

            foreach (var treeNode in recycleTreeNodes)
            {
                // Only root rows are collected, deduplicated by identifier; child rows in the
                // selection add no maps of their own.
                if (treeNode.Parent == null)
                {
                    //  回收站的根节点的mapModel就是recycleRecord
                    MapModel mapModel = treeNode.MapModel;
                    if (mapModel != null && deleteRootMaps.FirstOrDefault(p => p.identifier.Equals(mapModel.identifier)) == null)
                    {
                        deleteRootMaps.Add(mapModel);
                    }
                }
            }
            // With no root rows selected, e.g. only child rows, the window is closed and nothing
            // is deleted.
            if (deleteRootMaps.Count == 0)
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (loadingWindow != null && !loadingWindow.IsClosed)
                    {
                        loadingWindow.Close();
                    }
                });
                return;
            }

            RecycleRepository recycleRepository = new RecycleRepository(DatabaseType.RecycleDB);

            try
            {
                // The maps are loaded from the recycle database first; the callback deletes only
                // when loading succeeded and returned at least one map.
                LocalDataLoader.LoadMapsAsync(deleteRootMaps, DatabaseType.RecycleDB, (mapModels, success) =>
                {
                    if (success && mapModels.Count > 0)
                    {
                        TransactionManager manager = new TransactionManager(DatabaseType.RecycleDB);
                        // For each root, its recycle record is removed recursively, then its
                        // images and the map itself; all of it runs inside one recycle-database
                        // transaction.
                        Action action = () =>
                        {
                            //  对回收站中的文件彻底删除内存中
                            foreach (var deleteRootMap in deleteRootMaps)
                            {
                                RecycleRecord record = recycleRepository.GetModel(deleteRootMap.Identifier);
                                recycleRepository.DeleteByRecursion(record);
                                //删除此地图的图片
                                MapRepository mapRepository = new MapRepository(DatabaseType.RecycleDB);
                                mapRepository.DeleteAllImage(deleteRootMap);
                                mapRepository.DeleteByRecursion(deleteRootMap);
                            }
                        };
                        manager.ExecuteTransaction(action);
                        System.Threading.Thread.Sleep(50);

                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            if (loadingWindow != null && !loadingWindow.IsClosed)
                            {
                                loadingWindow.Close();
                            }
                        });

                        // Runs after the busy window is closed. Tree nodes are removed and the next
                        // record is selected before the list reloads from the database.
                        Dispatcher.Invoke(() =>
                        {
                            foreach (var recycleTreeNode in recycleTreeNodes)
                            {
                                RecycleMG.DeleteNode(recycleTreeNode);
                            }
                            //刷新回收站和切换光标
                            OpenNextRecycleRecordFile();
                            UpdateRecycleList();
                        });
                    }
                    else
                    {
                        // On a failed or empty load the window is closed and an error is shown;
                        // nothing is deleted.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            if (loadingWindow != null && !loadingWindow.IsClosed)
                            {
                                loadingWindow.Close();
                            }
                        });
                        MindMessageBox.ShowError(LanguageHelper.GetValue("RemoveCompletelyFail"));
                    }
                });
            }
            catch (Exception)
            {
                // Exceptions that reach this call close the busy window and show the same error.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (loadingWindow != null && !loadingWindow.IsClosed)
                    {
                        loadingWindow.Close();
                    }
                });
                MindMessageBox.ShowError(LanguageHelper.GetValue("RemoveCompletelyFail"));
            }
        }

        private void OpenNextRecycleRecordFile()
        {
            // Asks the manager which map to show next; when none is returned, the selection is
            // left as is.
            var map = RecycleMG.GetNextRenderMap();
            if (map != null)
            {
                var node = RecycleMG.GetTreeNode(map.Identifier);
                RecycleMG.ExpandParent(node);
                // The node's ancestors are expanded before it is selected, and SelectionChanged is
                // then raised with it alone.
                RecycleMG.SetSelectNode(map.Identifier);

                List<RecycleTreeNode> allSelectTree = new List<RecycleTreeNode>();
                allSelectTree.Add(node);
                this.SelectionChanged?.Invoke(allSelectTree);

            }
        }
        private void RestoreFileBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("基本操作", TAG, "恢复选择的文件");
            // The row comes from the button's DataContext, so the clicked row is restored
            // regardless of the current selection.
            var btn = sender as Button;
            var field = btn.DataContext;
            if (field is RecycleTreeNode)
            {
                var treeNode = field as RecycleTreeNode;
                RestoreFile(treeNode);
            }
        }
        #endregion
    }
}
