/*
 * Panel for the cloud file list. It wraps a tree view of FileTreeNode items, recolours nodes as
 * they are selected or unselected, and passes the nodes being selected to SelectionChanged. A
 * right click on a node records it in _rightClickNode and builds a context menu whose download and
 * recycle actions go to the FileMG manager; the recycle action asks for confirmation first. The
 * error panel's retry and the header's refresh both publish RefreshCloudFileList, and the loader
 * reports back through UpdateLoadingState and UpdateFileCount. FileMG is a public field assigned
 * from outside, and while it is null the menu actions do nothing.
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
    /// 云端文件列表视图控件
    /// </summary>
    public partial class CloudFileListView : UserControl
    {

        /// <summary>
        /// 记录当前鼠标右键选中的菜单
        /// </summary>
        private FileTreeNode _rightClickNode;

        /// <summary>
        /// 记录右料库视图的引用实例
        /// </summary>
        public CloudFileTreeNodeMgr FileMG;

        /// <summary>
        /// 文件操作方法委托
        /// </summary>
        /// <param name="fileTreeNode"></param>
        public delegate void FileEventArgs(FileTreeNode fileTreeNode);

        public CloudFileListView()
        {
            InitializeComponent();

            this.treeView.OnSelecting += TreeView_OnSelecting;
            this.treeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;
            this.errorRetryPanel.RetryHandler += ErrorRetryPanel_RetryHandler;
        }

       

        /// <summary>
        /// This publishes the same event as the header's refresh button, so retrying and refreshing
        /// share one reload path.
        /// </summary>
        private void ErrorRetryPanel_RetryHandler()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudFileList>().Publish(true);
        }

        /// <summary>
        /// Clears the manager's current map model and the visual selection. Fonts are reset to
        /// black while SelectedItems still lists the nodes, before SelectItems is called with an
        /// empty list.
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
                    // ConsoleColor.Black.ToString() gives the colour name "Black", which WPF can
                    // parse, while selected nodes get Colors.White.ToString(), a hex string of the
                    // form #AARRGGBB.
                    fileNode.FontColor = ConsoleColor.Black.ToString();
                }
            }
            this.treeView.SelectItems(new List<FileTreeNode>());
        }

        /// <summary>
        /// 更新加载状态
        /// </summary>
        /// <param name="loadState"></param>
        public void UpdateLoadingState(LoadState loadState)
        {
            // Dispatcher.Invoke runs the switch synchronously on the UI thread, so a worker thread
            // can call this and wait until the panels update. When there is no
            // Application.Current, nothing happens.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                switch (loadState)
                {
                    // Refresh stays disabled while loading. Success and Failed both enable it
                    // again, and Failed shows the retry panel instead of the loading panel.
                    case LoadState.Loading:
                        this.loadingPanel.Visibility = Visibility.Visible;
                        this.errorRetryPanel.Visibility = Visibility.Collapsed;
                        this.fileListHeader.refreshBtn.IsEnabled = false;
                        break;
                    case LoadState.Success:
                        this.loadingPanel.Visibility = Visibility.Collapsed;
                        this.errorRetryPanel.Visibility = Visibility.Collapsed;
                        this.fileListHeader.refreshBtn.IsEnabled = true;
                        break;
                    case LoadState.Failed:
                        this.loadingPanel.Visibility = Visibility.Collapsed;
                        this.errorRetryPanel.Visibility = Visibility.Visible;
                        this.fileListHeader.refreshBtn.IsEnabled = true;
                        break;
                    // Any other LoadState leaves the panels and the button as they are.
                    default:
                        break;
                }
            });
        }

        public void UpdateFileCount(int count)
        {
            this.fileListHeader.UpdateFileCount(count);
        }


        public delegate void SelectionChange(List<FileTreeNode> selectNodes);
        /// <summary>
        /// 右料库当前选中内容改变事件
        /// </summary>
        public event SelectionChange SelectionChanged;

        /// <summary>
        /// The list handed to SelectionChanged is built only from ItemsToSelect, so it holds the
        /// nodes being selected in this step. Items that are not FileTreeNode are skipped for both
        /// recolouring and the list. The event is raised even when the list is empty.
        /// </summary>
        private void TreeView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-预览云端文件列表选中文件");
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
        /// _rightClickNode is cleared first, so a click on empty space or on an item that is not a
        /// file leaves the menu handlers with no target. On empty space the right-click mark is
        /// cleared and ContextMenu becomes null, so no menu opens. On an item whose DataContext is
        /// not a FileTreeNode, ContextMenu is left as it was.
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

        /// <summary>
        /// A null node returns null, which removes the tree view's menu. For any other node a new
        /// menu is built on every right click.
        /// </summary>
        private ContextMenu createMenu(FileTreeNode node)
        {
            if (node == null)
            {
                return null;
            }

            ContextMenu menu = new ContextMenu
            {
                MaxHeight = 600,
            };

            // Both menu handlers act on _rightClickNode, not on the tree's current selection.
            MenuItem Download2LocalMenuItem = WPFUtil.CreateMenuItem("下载到本地", item_Download2Local_Click);
            menu.Items.Add(Download2LocalMenuItem);


            MenuItem RecycleMenuItem = WPFUtil.CreateMenuItem("移入到回收站", item_RecycleFile_Click);


            menu.Items.Add(RecycleMenuItem);

            return menu;
        }

        private void item_Download2Local_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-下载云端文件列表选中的文件");
            if (_rightClickNode == null)
            {
                return;
            }

            // Nothing happens if FileMG has not been assigned.
            this.FileMG?.DownloadFile(_rightClickNode);
        }

        private void item_RecycleFile_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("用户事件-右侧列表-将云端文件列表中选中的文件移入云端回收站");
            if (_rightClickNode == null)
            {
                return;
            }


            // The node goes to DeleteCloudFile only on a YES answer; any other answer does
            // nothing.
            var result = MindMessageBox.ShowQuestion("确定要删除该文件吗?", "删除的文件可以从云端回收站中恢复");
            if (result == MindMessageResult.YES)
            {
                this.FileMG?.DeleteCloudFile(_rightClickNode);
            }
        }
    }
}
