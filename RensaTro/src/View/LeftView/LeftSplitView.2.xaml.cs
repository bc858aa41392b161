/*
 * Wires the file tree, the local recycle-bin list and the splitter that divides them into one
 * left-hand panel. The constructor sets up the shared `FileTreeNodeMgr` instance and subscribes to
 * the file list, the manager and the recycle header. Selecting a single file makes its map current
 * in the manager, and each change of the current map is passed on through `DisplayMapChanged`.
 * Deleting a file re-reads the local recycle records and refreshes the bin. Folding or unfolding
 * the bin resizes grid row 2 and turns the splitter on or off to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RensaTro.Data;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;

namespace RensaTro.View.LeftView
{
    /// <summary>
    /// LeftSplitView.xaml 的交互逻辑
    /// </summary>
    public partial class LeftSplitView : Border
    {
        public FileTreeNodeMgr FileMgr { get; set; }

        /// <summary>
        /// Remembers the height of grid row 2 while the bin is folded, so unfolding can restore it.
        /// It starts at 250 and is raised to at least 140 before it is used.
        /// </summary>
        private GridLength m_HeightCache = new GridLength(250);

        public delegate void DisplayMapChange(MapModel mapModel);
        public event DisplayMapChange DisplayMapChanged;
        public LeftSplitView()
        {
            this.InitializeComponent();
            // The splitter starts disabled because the recycle header starts folded (its `_folded`
            // field is true).
            splitter.IsEnabled = false;
            splitter.PreviewDragOver += Splitter_PreviewDragOver;
            splitter.DragCompleted += Splitter_DragCompleted;
            recycleListView.headView.FoldedStateChanged += HeadView_FoldedStateChanged;

            fileListView.FileSearchEvent += FileListView_FileSearchEvent;
            fileListView.FileLoadEvent += FileListView_FileLoadEvent;
            Loaded += LeftSplitView_Loaded;

            // The instance must be set up with the tree view before `GetInstance` is called on the
            // next line.
            FileTreeNodeMgr.InitInstanceWithTreeView(fileListView.treeView);
            FileMgr = FileTreeNodeMgr.GetInstance();
            FileMgr.CurrentMapChanged += FileMgr_CurrentMapChanged;

            fileListView.FileMG = FileMgr;
            fileListView.SelectionChanged += FileListView_SelectionChanged;
            fileListView.FileDeleted += FileListView_FileDeleted;
            FileMgr.NotifyCloudToDeleteEvent += FileMG_NotifyCloudToDeleteEvent;
        }

        private void Splitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
        }

        private void FileMG_NotifyCloudToDeleteEvent(MapModel needDeleteNode)
        {
        }

        private void FileListView_FileLoadEvent(MapModel rootMap, bool needReRenderMap)
        {
            LoadData(rootMap, needReRenderMap);
        }

        private void FileListView_FileSearchEvent(string keyword)
        {
            fileListView.LoadSearchFile(keyword);
        }

        /// <summary>
        /// 文件被删除 更新图标
        /// </summary>
        /// <param name="node"></param>
        void FileListView_FileDeleted(FileTreeNode node)
        {
            // The local records are read here only to get the count shown in the header. The
            // header and list are then updated through the application dispatcher, so this handler
            // does not depend on which thread raised `FileDeleted`.
            RecycleRepository repository = new RecycleRepository(ELLEDEX.Constant.Enums.DatabaseType.Local);
            List<RecycleRecord> records = repository.GetAll();
            Application.Current.Dispatcher.Invoke(new Action(() => {
                recycleListView.headView.SetRecycleItemCount(records.Count);
                recycleListView.LoadRecycleData();
            }));

        }

        private void FileListView_SelectionChanged(List<FileTreeNode> selectNodes)
        {
            // Only a selection of exactly one node changes the current map. Empty and multiple
            // selections are ignored.
            if (selectNodes.Count == 1)
            {
                FileTreeNode node = selectNodes[0];
                if (node != null)
                {
                    FileMgr.ChangeCurrentMapModel(node.MapModel);
                }
                else
                {
                    // A single selected entry that is null stops the selection with an exception
                    // instead of being skipped.
                    throw new Exception("列表选中项数据类型异常");
                }
            }
        }

        private void LeftSplitView_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing null to `InitSelectedNode` is how the manager is told to pick its initial
            // selection once the view is shown.
            FileMgr.InitSelectedNode(null);
        }

        public void LoadData(MapModel rootMap, bool needKeepRenderingMap = false)
        {
            FileMgr.LoadData(rootMap);

            fileListView.loading.Visibility = Visibility.Collapsed;

            // The tree is bound only after the manager has loaded `rootMap`, so the first binding
            // already sees the filled `Nodes` collection.
            fileListView.treeView.ItemsSource = FileMgr.Nodes;

            // If the file list is already loaded, the initial selection is deferred through
            // `TreeViewUpdateAction` and queued with `BeginInvoke`. If it is not loaded yet, no
            // action is set and the `Loaded` handler of this view selects instead.
            if (fileListView.IsLoaded)
            {
                fileListView.TreeViewUpdateAction = () =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FileMgr.InitSelectedNode(null);
                    }));
                };
            }
        }

        void FileMgr_CurrentMapChanged()
        {
            if (DisplayMapChanged != null)
            {
                // Relays the manager's current map. Without a subscriber nothing is raised.
                DisplayMapChanged(FileMgr.CurrentMapModel);
            }
        }



        private void Splitter_PreviewDragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// The `folded` argument is not read. The handler decides by comparing row 2 with the 30 px
        /// folded height. If the row is 30 px it expands to the cached height. For example, if the
        /// user dragged the row to 180, folding caches 180 and the next unfold restores 180, while
        /// a cached 100 would first be raised to 140.
        /// </summary>
        private void HeadView_FoldedStateChanged(bool folded)
        {
            GridLength gridUp = gridWorkBench.RowDefinitions[2].Height;
            GridLength gridDown = new GridLength(30);
            if (m_HeightCache.Value < 140)
            {
                m_HeightCache = new GridLength(140);
            }
            if (true == gridUp.Equals(gridDown))
            {
                gridWorkBench.RowDefinitions[2].Height = m_HeightCache;
                splitter.IsEnabled = true;
                // `MinHeight` follows the state: 140 while open, so the splitter cannot shrink the
                // row below it, and 30 while folded.
                gridWorkBench.RowDefinitions[2].MinHeight = 140;
                // The bin contents are loaded again each time it is opened.
                recycleListView.LoadRecycleData();
            }
            else
            {
                m_HeightCache = gridWorkBench.RowDefinitions[2].Height;
                gridWorkBench.RowDefinitions[2].Height = gridDown;
                splitter.IsEnabled = false;
                gridWorkBench.RowDefinitions[2].MinHeight = 30;
            }
        }
    }
}
