/*
 * Shows the cloud file tree, tracks which nodes are selected or right-clicked, and turns those
 * actions into calls on the attached CloudFileTreeNodeMgr. Selection changes recolor the affected
 * nodes and are reported through SelectionChanged. A right click records the target node in
 * _rightClickNode and builds a context menu whose download and recycle handlers act on that node.
 * UpdateLoadingState and UpdateFileCount let the owner drive the loading, error and header
 * display. Retry and refresh requests go out as a RefreshCloudFileList event rather than a direct
 * reload. The owner must assign FileMG before downloads, deletes or map clearing have any effect.
 */
using RensaTro.Data;
using RensaTro.View.LeftView;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons.Tip;
using MM.UI.Commons.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// CloudFileListView.xaml 的交互逻辑
    /// </summary>
    public partial class CloudFileListView : UserControl
    {
        public CloudFileListView()
        {
            InitializeComponent();

            // OnSelecting hands over both the items leaving and the items entering the selection,
            // and the handler below recolors each group.
            this.treeView.OnSelecting += TreeView_OnSelecting;
            this.treeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;
            // The error panel's retry does the same as the header's refresh button: it only
            // publishes RefreshCloudFileList with true.
            this.errorRetryPanel.RetryHandler += ErrorRetryPanel_RetryHandler;
        }

        private void ErrorRetryPanel_RetryHandler()
        {
            // 重试
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudFileList>().Publish(true);
        }  

        /// <summary>
        /// 右击的文件项
        /// </summary>
        private FileTreeNode _rightClickNode;

        /// <summary>
        /// 取消选择
        /// </summary>
        public void Unselect()
        {
            // Clearing CurrentMapModel is skipped while FileMG is unset; the tree selection is
            // still cleared below.
            if (FileMG != null)
            {
                FileMG.CurrentMapModel = null;
            }

            // Colors are reset before the selection is emptied, because afterwards SelectedItems
            // no longer lists the nodes that need resetting.
            foreach (var item in this.treeView.SelectedItems)
            {
                if (item is FileTreeNode)
                {
                    (item as FileTreeNode).FontColor = ConsoleColor.Black.ToString();
                }
            }

            this.treeView.SelectItems(new List<FileTreeNode> { });
        }

        /// <summary>
        /// 更新加载状态
        /// </summary>
        /// <param name="loadState"></param>
        public void UpdateLoadingState(LoadState loadState)
        {
            // 更新UI
            Application.Current.Dispatcher.Invoke(() => {

                // Dispatcher.Invoke runs this on the UI thread and blocks the caller until it
                // finishes, so the method can be called from a loading thread. Refresh is disabled
                // only while Loading. Any other LoadState value falls to default and leaves the
                // panels as they are.
                switch (loadState)
                {
                    case LoadState.Loading:
                        {
                            this.loadingPanel.Visibility = Visibility.Visible;
                            this.errorRetryPanel.Visibility = Visibility.Hidden;
                            this.fileListHeader.refreshBtn.IsEnabled = false;
                            break;
                        }


                    case LoadState.Completed:
                        {
                            this.loadingPanel.Visibility = Visibility.Hidden;
                            this.errorRetryPanel.Visibility = Visibility.Hidden;
                            this.fileListHeader.refreshBtn.IsEnabled = true;
                            break;
                        }

                    case LoadState.Failure:
                        {
                            this.loadingPanel.Visibility = Visibility.Hidden;
                            this.errorRetryPanel.Visibility = Visibility.Visible;
                            this.fileListHeader.refreshBtn.IsEnabled = true;
                            break;
                        }

                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// 更新云端文件数量
        /// </summary>
        /// <param name="count">数量</param>
        public void UpdateFileCount(int count)
        {
            this.fileListHeader.UpdateFileCount(count);
        }

        /// <summary>
        /// 文件事件回调
        /// </summary>
        /// <param name="fileTreeNode"></param>
        public delegate void FileEventArgs(FileTreeNode fileTreeNode);

        /// <summary>
        /// 选中项改变回调
        /// </summary>
        /// <param name="selectNodes"></param>
        public delegate void SelectionChange(List<FileTreeNode> selectNodes);

        public event SelectionChange SelectionChanged;

        /// <summary>
        /// 选中项改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            // 记录日志
            Logger.LogInfo("用户事件-右侧列表-预览云端文件列表选中文件");

            // 选中项集合
            List<FileTreeNode> nodes = new List<FileTreeNode>();

            // Deselected nodes go back to black here; the newly selected ones below turn white.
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
                foreach (var item in e.ItemsToSelect)
                {
                    if (item is FileTreeNode)
                    {
                        FileTreeNode selectedNode = item as FileTreeNode;
                        selectedNode.FontColor = Colors.White.ToString();

                        nodes.Add(selectedNode);
                    }
                }
            }

            // Listeners receive only the nodes entering the selection in this change, not
            // everything still selected, and they are called even when that list is empty.
            SelectionChanged?.Invoke(nodes);
        }

        /// <summary>
        /// 右击菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The target is cleared first, so a click on empty space, or on an item whose data is
            // not a FileTreeNode, leaves the menu handlers with nothing to act on.
            this._rightClickNode = null;
            var item = treeView.GetTreeViewExItem(e.GetPosition(treeView));
            if (item != null)
            {
                //右键单击图标/文本
                var dataConetxt = (item as FrameworkElement).DataContext;
                // If the item holds other data, ContextMenu keeps whatever was last assigned, but
                // its handlers return early because _rightClickNode is null.
                if (dataConetxt is FileTreeNode)
                {
                    FileTreeNode node = dataConetxt as FileTreeNode;
                    // IsRightClick marks this item in the tree control as the right-clicked one; a
                    // click on empty space calls clearRightItem instead.
                    item.IsRightClick = true;
                    this._rightClickNode = node;
                    this.treeView.ContextMenu = createMenu(node);
                }
            }
            else
            {
                this.treeView.clearRightItem();
                // createMenu returns null for a null node, so right-clicking empty space removes
                // the menu.
                this.treeView.ContextMenu = createMenu(null);

            }
        }

        private ContextMenu createMenu(FileTreeNode node)
        {
            if (node == null)
            {
                return null;
            }

            // A fresh menu is built for each right click; both entries act on _rightClickNode at
            // click time, not on the node passed here.
            ContextMenu menu = new ContextMenu() { MaxHeight = 600 };

            // 下载到本地
            MenuItem item_DownLoad = WPFUtil.CreateMenuItem("下载到本地", new RoutedEventHandler(item_Download2Local_Click));
            menu.Items.Add(item_DownLoad);

            // 移入到回收站
            MenuItem item_Clear = WPFUtil.CreateMenuItem("移入到回收站", new RoutedEventHandler(item_RecycleFile_Click));
            menu.Items.Add(item_Clear);

            return menu;
        }

        /// <summary>
        /// 下载到本地
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_Download2Local_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-下载云端文件列表选中的文件");
            if (this._rightClickNode == null)
            {
                return;
            }

            // Nothing happens when FileMG is not assigned.
            FileMG?.DownloadFile(this._rightClickNode);
            return;
        }

        /// <summary>
        /// 将文件删除到云端回收站
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_RecycleFile_Click(Object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-将云端文件列表中选中的文件移入云端回收站");
            if (this._rightClickNode == null)
            {
                return;
            }

            // The file goes to the recycle bin only when the user confirms with OK; any other
            // result cancels.
            MindMessageResult result = MindMessageBox.ShowQuestion("确定要删除该文件吗?", "删除的文件可以从云端回收站中恢复");
            if (result == MindMessageResult.OK)
            {
                FileMG?.DeleteCloudFile(this._rightClickNode);
            }
        }

        /// <summary>
        /// 云端文件树
        /// </summary>
        public CloudFileTreeNodeMgr FileMG;
    }
}
