/*
 * Displays the cloud recycle-bin files in a tree view and lets the user restore or permanently
 * delete them. Selecting items recolours them and reports the newly selected nodes through
 * SelectionChanged. A right-click records the node under the mouse and attaches a restore/delete
 * context menu, but only for top-level nodes. The menu handlers ask for confirmation and then hand
 * that recorded node to FileMG. Loading and error panels follow UpdateLoadingState, and the retry
 * button publishes a refresh event so the list is loaded again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RensaTro.Data;
using RensaTro.View.LeftView;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons.Tip;
using MM.UI.Commons.Util;
using ELLEDEX.Business.Model.Events;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// CloudRecycleListView.xaml 的交互逻辑
    /// </summary>
    public partial class CloudRecycleListView : UserControl
    {
        public delegate void SelectionChange(List<FileTreeNode> selectNodes);

        /// <summary>
        /// Receives only the nodes being added by the current selection change, not the whole
        /// selection; it gets an empty list when nothing new is selected.
        /// </summary>
        public event SelectionChange SelectionChanged;

        /// <summary>
        /// Set on each right-click and read by both menu handlers, so they act on the node from the
        /// most recent right-click.
        /// </summary>
        private FileTreeNode _rightClickNode;

        /// <summary>
        /// Target of restore and delete requests; when it is null the confirmed actions do nothing.
        /// </summary>
        public CloudRecycleTreeNodeMgr FileMG;

        public CloudRecycleListView()
        {
            InitializeComponent();

            this.treeView.OnSelecting += this.TreeView_OnSelecting;
            this.treeView.MouseRightButtonDown += this.TreeView_MouseRightButtonDown;

            this.errorRetryPanel.RetryHandler += new ErrorRetryPanel.RetryEvent(this.ErrorRetryPanel_RetryHandler);
        }

        private void ErrorRetryPanel_RetryHandler()
        {
            //右侧云端文件加载失败，点击重试，重新加载云端文件数据
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudRecycleList>().Publish(true);
        }

        /// <summary>
        /// Clears the manager's current model, resets the highlight colour of selected nodes, then
        /// empties the tree selection.
        /// </summary>
        public void Unselect()
        {
            if (FileMG != null)
            {
                FileMG.CurrentMapModel = null;
            }

            foreach (var node in this.treeView.SelectedItems)
            {
                if (node is FileTreeNode)
                {
                    (node as FileTreeNode).FontColor = ConsoleColor.Black.ToString();
                }
            }

            this.treeView.SelectItems(new List<FileTreeNode>());
        }

        public void UpdateLoadingState(LoadState loadState)
        {
            // Dispatcher.Invoke runs the panel changes on the UI thread and blocks until they
            // finish, so callers on background threads can use this method.
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (loadState)
                {
                    case LoadState.LOADING:
                        this.loadingPanel.Visibility = Visibility.Visible;
                        this.errorRetryPanel.Visibility = Visibility.Collapsed;
                        break;
                    case LoadState.SUCCESSED:
                        this.loadingPanel.Visibility = Visibility.Collapsed;
                        this.errorRetryPanel.Visibility = Visibility.Collapsed;
                        break;
                    case LoadState.FAILED:
                        this.loadingPanel.Visibility = Visibility.Collapsed;
                        this.errorRetryPanel.Visibility = Visibility.Visible;
                        break;
                    // Any other state leaves both panels as they are.
                    default:
                        break;
                }
            });
        }


        private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-预览云端回收站列表文件");

            List<FileTreeNode> selectedNodes = new List<FileTreeNode>();
            // Nodes leaving the selection go back to black text before the new ones are
            // highlighted in white.
            if (e.ItemsToUnSelect != null)
            {
                foreach (var item in e.ItemsToUnSelect)
                {
                    if (item is FileTreeNode)
                    {
                        (item as FileTreeNode).FontColor = ConsoleColor.Black.ToString();
                    }
                }
            }

            if (e.ItemsToSelect != null)
            {
                foreach (var node in e.ItemsToSelect)
                {
                    if (node is FileTreeNode)
                    {
                        FileTreeNode treeItem = node as FileTreeNode;
                        treeItem.FontColor = Colors.White.ToString();
                        selectedNodes.Add(treeItem);
                    }
                }
            }

            // Only FileTreeNode items are reported; other item types are recoloured nowhere and
            // skipped.
            SelectionChanged?.Invoke(selectedNodes);
        }

        private void TreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared first so a click on empty space leaves no stale target for the menu
            // handlers.
            _rightClickNode = null;

            TreeViewExItem tempItem = this.treeView.GetTreeViewExItem(e.GetPosition(this.treeView));

            if (tempItem != null)
            {
                object data = tempItem.DataContext;
                if (data is FileTreeNode node)
                {
                    tempItem.IsRightClick = true;
                    _rightClickNode = node;
                    this.treeView.ContextMenu = createMenu(node);
                }
            }
            else
            {
                // On empty space the right-click marking is cleared, and createMenu(null) returns
                // null, so no menu opens.
                this.treeView.clearRightItem();
                this.treeView.ContextMenu = createMenu(null);
            }
        }

        private ContextMenu createMenu(FileTreeNode node)
        {
            if (node == null)
            {
                return null;
            }

            // Child nodes (Parent set) get no menu, so restore and delete only apply to top-level
            // recycle entries.
            if (node == null || node.Parent != null)
            {
                return null;
            }

            ContextMenu treeMenu = new ContextMenu()
            {
                MaxHeight = 600,
            };

            //恢复回收站数据
            MenuItem restoreData = WPFUtil.CreateMenuItem("恢复数据", this.item_RestoreRecycleData_Click);
            treeMenu.Items.Add(restoreData);

            //彻底删除回收站数据
            MenuItem deleteData = WPFUtil.CreateMenuItem("彻底删除", this.item_DeleteRecycleData_Click);
            treeMenu.Items.Add(deleteData);


            return treeMenu;
        }

        /// <summary>
        /// 右键菜单--恢复回收站数据
        /// </summary>
        private void item_RestoreRecycleData_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-恢复选中的云端回收站文件");

            if (_rightClickNode == null)
            {
                return;
            }

            // Restore runs only when the dialog returns OK; any other answer cancels it.
            MindMessageResult result= MindMessageBox.ShowQuestion(string.Format("是否要恢复选中的数据?"), "恢复后可以再次从云端数据中查看");
            if (MindMessageResult.OK==result)
            {
                FileMG?.RestoreRecycleFile(_rightClickNode);
            }
        }

        /// <summary>
        /// 右键菜单--彻底删除
        /// </summary>
        private void item_DeleteRecycleData_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-彻底删除选中的云端回收站文件");

            if (_rightClickNode == null)
            {
                return;
            }

            // Same OK-only confirmation as restore, with a warning that the data cannot be
            // recovered afterwards.
            MindMessageResult result = MindMessageBox.ShowQuestion(string.Format("是否要彻底删除选中的数据?"), "删除后再也不能恢复该数据!");
            if (MindMessageResult.OK == result)
            {
                //彻底删除云端文件
                FileMG?.DeleteRecycleFile(_rightClickNode);
            }
        }

    }
}
