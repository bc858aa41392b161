/*
 * Panel for the cloud recycle bin list, built like the cloud file list. Nodes are recoloured on
 * selection, and the nodes being selected are passed to SelectionChanged. A right click on a
 * top-level node records it and offers restore or permanent delete, each confirmed before the node
 * is handed to the FileMG manager. Retry on the error panel publishes RefreshCloudRecycleList, and
 * loading progress comes back through UpdateLoadingState.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using RensaTro.Data;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons.Tip;
using MM.UI.Commons.Util;
using RensaTro.View.LeftView;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// 云端回收站文件列表视图
    /// </summary>
    public partial class CloudRecycleListView : UserControl
    {
        public CloudRecycleListView()
        {
            InitializeComponent();

            this.treeView.OnSelecting += TreeView_OnSelecting;
            this.treeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;

            this.errorRetryPanel.RetryHandler += ErrorRetryPanel_RetryHandler;
        }

        private void ErrorRetryPanel_RetryHandler()
        {
            // This is the recycle-bin reload event, separate from RefreshCloudFileList.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudRecycleList>().Publish(true);
        }

        /// <summary>
        /// 记录当前鼠标右键选中的菜单
        /// </summary>
        private FileTreeNode _rightClickNode;

        /// <summary>
        /// 记录右料库视图的引用实例
        /// </summary>
        public CloudRecycleTreeNodeMgr FileMG;

        /// <summary>
        /// Fonts are reset while SelectedItems still holds the nodes, and only then is the
        /// selection emptied. The manager's map model is cleared only when FileMG is set.
        /// </summary>
        public void Unselect()
        {
            if (this.FileMG != null)
            {
                this.FileMG.CurrentMapModel = null;
            }

            foreach (var selectedItem in this.treeView.SelectedItems)
            {
                if (selectedItem is FileTreeNode fileNode)
                {
                    fileNode.FontColor = ConsoleColor.Black.ToString();
                }
            }
            this.treeView.SelectItems(new List<FileTreeNode>());
        }

        public void UpdateLoadingState(LoadState loadState)
        {
            // The switch runs synchronously on the UI thread, and nothing happens without
            // Application.Current. Unlike the file list, only the loading and retry panels are
            // toggled here.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                switch (loadState)
                {
                    case LoadState.Loading:
                        this.loadingPanel.Visibility = Visibility.Visible;
                        this.errorRetryPanel.Visibility = Visibility.Collapsed;
                        break;
                    case LoadState.Success:
                        this.loadingPanel.Visibility = Visibility.Collapsed;
                        this.errorRetryPanel.Visibility = Visibility.Collapsed;
                        break;
                    case LoadState.Failed:
                        this.loadingPanel.Visibility = Visibility.Collapsed;
                        this.errorRetryPanel.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            });
        }

        public delegate void SelectionChange(List<FileTreeNode> selectNodes);
        /// <summary>
        /// 右料库当前选中内容改变事件
        /// </summary>
        public event SelectionChange SelectionChanged;

        /// <summary>
        /// Only items in ItemsToSelect that are FileTreeNode are passed on. An empty list is still
        /// raised.
        /// </summary>
        private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-预览云端回收站列表文件");
            var currentSelectedNodes = new List<FileTreeNode>();
            if (e.ItemsToUnSelect != null)
            {
                foreach (var item in e.ItemsToUnSelect)
                {
                    if (item is FileTreeNode fileNode)
                    {
                        fileNode.FontColor = ConsoleColor.Black.ToString();
                    }
                }
            }
            if (e.ItemsToSelect != null)
            {
                foreach (var item in e.ItemsToSelect)
                {
                    if (item is FileTreeNode)
                    {
                        FileTreeNode node = item as FileTreeNode;
                        node.FontColor = Colors.White.ToString();
                        currentSelectedNodes.Add(node);
                    }
                }
            }

            SelectionChanged?.Invoke(currentSelectedNodes);
        }

        /// <summary>
        /// The target is cleared before the hit test. Empty space clears the mark and removes the
        /// menu, while an item that is not a FileTreeNode leaves ContextMenu unchanged.
        /// </summary>
        private void TreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _rightClickNode = null;
            var currenttvei = this.treeView.GetTreeViewExItem(e.GetPosition(this.treeView));
            if (currenttvei != null)
            {
                var node = currenttvei.DataContext;
                if (node is FileTreeNode)
                {
                    var fileNode = node as FileTreeNode;
                    currenttvei.IsRightClick = true;
                    _rightClickNode = fileNode;
                    this.treeView.ContextMenu = createMenu(fileNode);
                }
            }
            else
            {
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

            // Menus are built only for nodes with no Parent. Right-clicking a child node sets
            // ContextMenu to null, so no menu opens, although _rightClickNode still holds that
            // node.
            if (node == null || node.Parent != null)
            {
                return null;
            }

            ContextMenu menu = new ContextMenu
            {
                MaxHeight = 600,
            };
            MenuItem restoreMenuItem = WPFUtil.CreateMenuItem("恢复数据", item_RestoreRecycleData_Click);
            menu.Items.Add(restoreMenuItem);

            MenuItem deleteMenuItem = WPFUtil.CreateMenuItem("彻底删除", item_DeleteRecycleData_Click);
            menu.Items.Add(deleteMenuItem);

            return menu;
        }

        private void item_RestoreRecycleData_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-恢复选中的云端回收站文件");
            if (_rightClickNode == null)
            {
                return;
            }

            // RestoreRecycleFile runs only on a YES answer, and only when FileMG is assigned.
            var result = MindMessageBox.ShowQuestion("是否要恢复选中的数据?", "恢复后可以再次从云端数据中查看");
            if (result == MindMessageResult.YES)
            {
                this.FileMG?.RestoreRecycleFile(_rightClickNode);
            }
        }

        private void item_DeleteRecycleData_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-彻底删除选中的云端回收站文件");
            if (_rightClickNode == null)
            {
                return;
            }

            // DeleteRecycleFile runs only on a YES answer, and only when FileMG is assigned.
            var result = MindMessageBox.ShowQuestion("是否要彻底删除选中的数据?", "删除后再也不能恢复该数据!");
            if (result == MindMessageResult.YES)
            {
                this.FileMG?.DeleteRecycleFile(_rightClickNode);
            }
        }
    }
}
