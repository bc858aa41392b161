/*
 * Shows the local recycle-bin records as a tree, loading them on a `BackgroundWorker` so the UI
 * thread is not blocked. Top-level entries can be restored or permanently deleted, either from a
 * hover button or from a right-click menu. Restoring only raises `RestoreFileEvent` and leaves the
 * work to its subscribers. Permanent deletion asks for confirmation and loads the map. It then
 * removes the recycle record, the cached images and the map data in one local transaction, removes
 * the node, selects the next map and reloads the list. The right-click handler stores the node in
 * `_rightClickNode`, which the menu handlers read.
 */
using RensaTro.Data;
using RensaTro.Data.Sync;
using RensaTro.View.Other;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using MM.UI.Commons.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RensaTro.View.LeftView
{
    /// <summary>
    /// RecycleListView.xaml 的交互逻辑
    /// </summary>
    public partial class RecycleListView : Grid
    {
        public delegate void EndSearchDelegate();
        public event EndSearchDelegate EndSearchEvent;
        public delegate void SelectionChange(List<RecycleTreeNode> selectNodes);
        public event SelectionChange SelectionChanged;

        /// <summary>
        /// Builds and holds the recycle tree nodes. It is created with this view as its owner.
        /// </summary>
        public RecycleTreeNodeMgr RecycleMG;

        /// <summary>
        /// Kept between deletions so an open loading window is reused instead of a second one being
        /// opened.
        /// </summary>
        LoadingWindow loadingWindow;


        public delegate void FileEventArgs(RecycleTreeNode node);
        public event FileEventArgs RestoreFileEvent;

        /// <summary>
        /// Created on the first load and reused afterwards.
        /// </summary>
        BackgroundWorker backgroundWorker;

        public RecycleListView()
        {
            this.InitializeComponent();
            RecycleMG = new RecycleTreeNodeMgr(this);
            loadingPanel.Visibility = Visibility.Collapsed;
            treeView.OnSelecting += new EventHandler<SelectionChangedCancelEventArgs>(TreeView_OnSelecting);
            treeView.ItemEnter += TreeView_ItemEnter;
            treeView.ItemLeave += TreeView_ItemLeave;
            treeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;
        }

        /// <summary>
        /// On the first call the worker is created. On later calls a cancel is requested first. If
        /// a run is still busy, no new run starts, and the flag only matters if `DoWork` has not
        /// yet reached its check. When the worker is idle, `RunWorkerAsync` starts a fresh load.
        /// The loading panel is shown immediately and hidden in the completion handler.
        /// </summary>
        public void LoadRecycleData()
        {
            loadingPanel.Visibility = Visibility.Visible;
            if (backgroundWorker == null)
            {
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += BackgroundWorker_DoWork;
                backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            }
            else
            {
                backgroundWorker.CancelAsync();
            }

            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync();
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled runs leave the list and the loading panel untouched.
            if (!e.Cancelled)
            {
                // `ItemsSource` is assigned only when there are nodes. The count is still updated
                // when the collection is empty, so it can show zero.
                if (RecycleMG.Nodes != null && RecycleMG.Nodes.Count > 0)
                {
                    treeView.ItemsSource = RecycleMG.Nodes;
                }
                if (RecycleMG.Nodes != null)
                {
                    headView.SetRecycleItemCount(RecycleMG.Nodes.Count);
                }
                loadingPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Cancellation is checked only here, before the repository is read. A cancel requested
            // after this point lets the load finish.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            RecycleRepository repository = new RecycleRepository(DatabaseType.Local);
            List<RecycleRecord> records = repository.GetAll();
            // Reads every local recycle record and builds the tree off the UI thread.
            RecycleMG.LoadRecycleTreeView(records, true);
        }

        /// <summary>
        /// The event carries only the items that are newly selected, not the whole selection. Items
        /// that are being unselected get their font colour reset to `Black`, the name
        /// `ConsoleColor.Black.ToString()` produces. Items that are not `RecycleTreeNode` are
        /// skipped.
        /// </summary>
        private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            List<RecycleTreeNode> nodes = new List<RecycleTreeNode>();
            if (e.ItemsToUnSelect != null)
            {
                foreach (var item in e.ItemsToUnSelect)
                {
                    if (item is RecycleTreeNode)
                    {
                        RecycleTreeNode node = item as RecycleTreeNode;
                        node.FontColor = ConsoleColor.Black.ToString();
                    }
                }

            }
            if (e.ItemsToSelect != null)
            {
                foreach (var item in e.ItemsToSelect)
                {
                    if (item is RecycleTreeNode)
                    {
                        RecycleTreeNode node = item as RecycleTreeNode;
                        nodes.Add(node);
                    }
                }
            }
            if (SelectionChanged != null)
            {
                SelectionChanged(nodes);
            }
        }

        RecycleTreeNode _rightClickNode;//当前右键选中的节点        
        private void TreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared first, so a right-click on empty space leaves the menu handlers with nothing
            // to act on.
            _rightClickNode = null;
            var p = e.GetPosition(treeView);
            var node = treeView.GetTreeViewExItem(p);
            if (node != null)
            {
                var source = node.DataContext;
                if (source is RecycleTreeNode)
                {
                    var n = source as RecycleTreeNode;
                    node.IsRightClick = true;
                    _rightClickNode = n;
                    // The menu is rebuilt on each right-click. For child nodes `createMenu`
                    // returns null, so they get no menu. A hit item whose data is not a
                    // `RecycleTreeNode` keeps whatever menu was set before.
                    treeView.ContextMenu = createMenu(n);
                }
            }
            else
            {
                // On empty space the right-click highlight is cleared and the menu removed, since
                // `createMenu(null)` returns null.
                treeView.clearRightItem();
                treeView.ContextMenu = createMenu(null);
            }
        }

        /// <summary>
        /// Resets the font colour of every selected recycle node, then clears the selection by
        /// passing an empty list.
        /// </summary>
        public void Unselect()
        {
            foreach (var item in treeView.SelectedItems)
            {
                if (item is RecycleTreeNode)
                {
                    RecycleTreeNode node = item as RecycleTreeNode;
                    node.FontColor = ConsoleColor.Black.ToString();
                }
            }
            treeView.SelectItems(new List<FileTreeNode>());
        }

        /// <summary>
        /// 创建菜单项
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private ContextMenu createMenu(RecycleTreeNode node)
        {
            // Only top-level entries, those with no `Parent`, get the restore and permanent-delete
            // items.
            if (node == null || node.Parent != null)
            {
                return null;
            }
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.MaxHeight = 600;
            var restoreItem = WPFUtil.CreateMenuItem("恢复", item_RestoreFile_Click);
            contextMenu.Items.Add(restoreItem);
            var deleteItem = WPFUtil.CreateMenuItem("彻底删除", item_DeleteFile_Click);
            contextMenu.Items.Add(deleteItem);

            return contextMenu;
        }

        private void item_RestoreFile_Click(object sender, EventArgs e)
        {
            // Both menu handlers act on the node stored by the last right-click and do nothing if
            // it was cleared.
            if (_rightClickNode == null) return;
            RestoreFile(_rightClickNode);
        }

        private void item_DeleteFile_Click(object sender, EventArgs e)
        {
            if (_rightClickNode == null) return;

            RecycleItemDelete(_rightClickNode);
        }

        #region ItemHover事件

        /// <summary>
        /// On hover, a top-level node shows its restore button and narrows its text to the width
        /// computed by `GetRestoreBtnPosition`. Child nodes and other data types are left as they
        /// are.
        /// </summary>
        void TreeView_ItemEnter(TreeViewExItem item)
        {
            var data = item.DataContext;
            var pos = Mouse.GetPosition(item);
            //需要判断当前监听的节点类型
            if (data is RecycleTreeNode)
            {
                RecycleTreeNode node = data as RecycleTreeNode;
                if (node != null && node.Parent != null)
                {
                    return;
                }
                if (node != null)
                {
                    var width = GetRestoreBtnPosition(item);
                    node.TextWidth = width;
                    node.ShowRestoreFile = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Undoes the hover: the text width goes back to NaN and the restore button is hidden.
        /// </summary>
        void TreeView_ItemLeave(TreeViewExItem item)
        {
            var data = item.DataContext;
            //需要判断当前监听的节点类型
            if (data is RecycleTreeNode)
            {
                (data as RecycleTreeNode).TextWidth = double.NaN;
                (data as RecycleTreeNode).ShowRestoreFile = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Width left for the text = visible tree width + horizontal scroll − item indent − 55 px
        /// button width. For example, a 300 px tree with no scroll and a 40 px offset gives 300 + 0
        /// − 40 − 55 = 205.
        /// </summary>
        public double GetRestoreBtnPosition(TreeViewExItem item)
        {
            double offset = item.Offset;
            int btnWidth = 55;
            var node = item.DataContext;
            var parentWidth = item.ParentTreeView.ActualWidth;
            var internalScroll = item.ParentTreeView.ScrollPositionX;
            var result = parentWidth + internalScroll - offset - btnWidth;

            return result;
        }

        #endregion


        //还原本地文件夹
        public void RestoreFile(RecycleTreeNode treeNode)
        {
            // The usage event is recorded before the restore request is raised, even if no one
            // handles it.
            TrackManager.Instance.RecordChargeableEvent("导图基本使用", "从本地回收站恢复文件");
            if (RestoreFileEvent != null)
            {
                RestoreFileEvent(treeNode);
            }
        }

        //更新回收站列表状态
        public void UpdateRecycleList()
        {
            RecycleRepository repository = new RecycleRepository(DatabaseType.Local);
            List<RecycleRecord> records = repository.GetAll();
            headView.SetRecycleItemCount(records.Count);
            LoadRecycleData();
        }

        //删除回收站文件夹
        void RecycleItemDelete(RecycleTreeNode treeNode)
        {
            // A node without a map cannot be deleted and stops the operation with an exception.
            if (treeNode.MapModel == null)
            {
                throw new Exception();
            }

            var message = MindMessageBox.ShowQuestion("确定要彻底删除该文件吗?", "注意！删除后无法找回");
            // Only an explicit Yes continues. Any other answer leaves the data untouched.
            if (MindMessageResult.Yes != message)
            {
                return;
            }
            DeleteRecycleData(treeNode);

        }

        /// <summary>
        /// The loading window is shown through the application dispatcher before the map is loaded.
        /// On success the three deletions run inside one `TransactionManager` transaction, the
        /// window is closed after a 50 ms pause, and then the tree is updated. When loading fails
        /// or returns no map, the window is closed and an error is shown.
        /// </summary>
        void DeleteRecycleData(RecycleTreeNode treeNode)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (loadingWindow == null || loadingWindow.IsClosed)
                {
                    loadingWindow = new LoadingWindow();
                    loadingWindow.ShowAsynchronously();
                }

                loadingWindow.SetTitle("正在删除，请稍后...");
            }));

            MapModel mapModel = treeNode.MapModel;
            RecycleRepository recycleRepository = new RecycleRepository(DatabaseType.Local);
            try
            {
                //加载图
                LocalDataLoader.LoadMapAsync(mapModel, DatabaseType.Local, (map, success) =>
                {
                    if (success && map != null)
                    {
                        Action deleteAction = () =>
                        {
                            //先删除回收站数据，再删除已恢复节点的数据
                            MapModel mapModel1 = mapModel;
                            RecycleRecord record = recycleRepository.GetModel(mapModel1.Identifier);
                            // The recycle record and its descendants are removed by
                            // `DeleteByRecursion`.
                            recycleRepository.DeleteByRecursion(record);
                            MapRepository mapRepository = new MapRepository(DatabaseType.Local);
                            //删除图片缓存
                            mapRepository.DeleteAllImage(mapModel1);
                            // The cached images are deleted while the map data still exists, and
                            // only then is the map removed recursively.
                            mapRepository.DeleteByRecursion(mapModel1);

                        };
                        TransactionManager tManager = new TransactionManager(DatabaseType.Local);
                        tManager.ExecuteTransaction(deleteAction);
                        System.Threading.Thread.Sleep(50);
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (loadingWindow != null && !loadingWindow.IsClosed)
                            {
                                loadingWindow.Close();
                            }
                        }));

                        // The node list changes on the UI thread. After the removal the next map
                        // is selected from the list as it stands, then the bin is reloaded.
                        this.Dispatcher.Invoke(
                           new Action(() =>
                           {
                               RecycleMG.DeleteNode(treeNode);
                               //然后打开另一个文档                           
                               OpenNextRecycleRecordFile();
                               //刷新回收站
                               this.UpdateRecycleList();
                           }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (loadingWindow != null && !loadingWindow.IsClosed)
                            {
                                loadingWindow.Close();
                            }
                        }));
                        MindMessageBox.ShowError("彻底删除失败");
                    }
                });
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (loadingWindow != null && !loadingWindow.IsClosed)
                    {
                        loadingWindow.Close();
                    }
                }));
                MindMessageBox.ShowError("彻底删除失败");
            }

        }

        /// <summary>
        /// Asks the manager for the map to show next. If it returns null nothing changes. Otherwise
        /// its node's parent is expanded and the node is selected. `SelectionChanged` is then
        /// raised with that single node, as if the user had picked it.
        /// </summary>
        void OpenNextRecycleRecordFile()
        {
            MapModel mapModel = RecycleMG.GetNextRenderMap();
            if (mapModel != null)
            {
                RecycleTreeNode node = RecycleMG.GetTreeNode(mapModel.Identifier);
                RecycleMG.ExpandParent(node);
                RecycleMG.SetSelectNode(mapModel.Identifier);
                List<RecycleTreeNode> nodes = new List<RecycleTreeNode>();
                nodes.Add(node);
                if (SelectionChanged != null)
                {
                    SelectionChanged(nodes);
                }
            }
        }

        //执行恢复文件操作
        private void RestoreFileBtn_Click(object sender, RoutedEventArgs e)
        {
            var source = (sender as Button).DataContext;
            if (source is RecycleTreeNode)
            {
                RecycleTreeNode n = source as RecycleTreeNode;
                RestoreFile(n);
            }
        }
    }
}
