/*
 * Hosts the left panel: a file list and a recycle-bin list whose grid row folds, with a splitter
 * that is enabled only while that row is expanded. The constructor wires the file list's search,
 * load, selection and delete events and binds the list to the shared FileTreeNodeMgr instance. A
 * single-node selection is pushed into that manager, and its CurrentMapChanged is raised outward
 * as DisplayMapChanged carrying the current map. Deleting a file re-reads the recycle database to
 * refresh the bin's count and list. Folding the bin header switches the third grid row between a
 * 30-pixel strip and a remembered height of at least 140.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using ELLEDEX.Business.Model;
using RensaTro.Data;
using ELLEDEX.Infrastructure.Util;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Service;
using MM.UI.Commons.Tip;
using ELLEDEX.Constant.Enums;
using Infrastructure.Exception;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant.Cloud;
using RensaTro.Data.Sync;
using ELLEDEX.Infrastructure;
using MM.UI.Commons;
using MM.Shortcut;
using RensaTro.ViewModel;
using MM.Data.Model;
using MM.FavoriteSeriesRecommend.Data;
using MM.Data.Model.Edit;
using MM.Data.Model.Edit.Transaction;
using MM.Data.Enum;
using RensaTro.PresentationModel;
using RensaTro.View.Wpf;
using MM.Cloud;
using MM.SystemParameter.Enum;
using MM.SystemParameter;
using MM.Cloud.Constant;
using MM.UI.Commons.Comm;
using MM.UI.Commons.FloatView;
using MM.UI.Commons.UC;
using ELLEDEX.Mind.Editor2.ViewModel;
using MM.Rendering;
using MM.Data.File;
using ELLEDEX.Mind.Editor2.Util;
using MM.Data;
using ELLEDEX.Mind.Editor2.Integration;
using MM.Banner.Panel;
using System.Windows.Threading;
using MM.UI.Commons.Editor;
using MM.Data.Model.InfoModel;
using MM.CheckOut;
using ELLEDEX.Mind.Editor.Util;
using HandyControl.Themes;
using System.Web;
using System.Windows.Controls.Primitives;
using ELLEDEX.Tracker;
using ELLEDEX.Mind.Editor2.ViewModel.PasteDialog;
using MM.Data.Enum2;
using MM.Cloud.Constant.Business.Directory;
using ELLEDEX.Mind.Editor2.Util.Markdown;
using MM.UI.Commons.Tip.Dialog;
using MM.FavoriteSeriesRecommend;
using RensaTro.ViewModel.WpfFloatView;
using ELLEDEX.Business;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Business.Undo;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Mind.Editor2;
using MM.UI.Commons.Login.PersonalSetting.LeftMenu;
using static RensaTro.View.LeftView.FileListView;
using System.Windows.Controls.Primitives;
using MM.UI.Commons.Login.PersonalSetting;
using ELLEDEX.Business.Model.Adapter.Vo;
using MM.Model;

namespace RensaTro.View.LeftView
{
    public partial class LeftSplitView : Border
    {
        /// <summary>
        /// Shared file-tree manager; the file list view is given the same instance, so selection
        /// and current-map state live in one place.
        /// </summary>
        public FileTreeNodeMgr FileMgr { get; set; }
        public delegate void DisplayMapChange(MapModel mapModel);
        public event DisplayMapChange DisplayMapChanged;
        /// <summary>
        /// Last expanded height of the recycle row, restored when the bin is unfolded; it starts at
        /// 250 and is raised to 140 before use if smaller.
        /// </summary>
        private GridLength m_HeightCache = new GridLength(250);
        public LeftSplitView()
        {
            this.InitializeComponent();
            // The splitter starts disabled and is enabled only while the recycle row is expanded
            // in HeadView_FoldedStateChanged.
            this.splitter.IsEnabled = false;
            this.splitter.PreviewDragOver += Splitter_PreviewDragOver;
            this.splitter.DragCompleted += Splitter_DragCompleted;
            this.recycleListView.headView.FoldedStateChanged += HeadView_FoldedStateChanged;
            this.fileListView.FileSearchEvent += FileListView_FileSearchEvent;
            this.fileListView.FileLoadEvent += this.FileListView_FileLoadEvent;
            // The manager is initialized with the file list's tree view before GetInstance fetches
            // it.
            FileTreeNodeMgr.InitInstanceWithTreeView(this.fileListView.treeView);
            FileMgr = FileTreeNodeMgr.GetInstance();
            this.FileMgr.CurrentMapChanged += FileMgr_CurrentMapChanged;
            this.fileListView.FileMG = this.FileMgr;
            this.fileListView.SelectionChanged += this.FileListView_SelectionChanged;
            this.fileListView.FileDeleted += FileListView_FileDeleted;
            this.FileMgr.NotifyCloudToDeleteEvent += FileMG_NotifyCloudToDeleteEvent;
        }

        private void Splitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        private void FileMG_NotifyCloudToDeleteEvent(MapModel needDeleteNode)
        {
        }

        /// <summary>
        /// A load request from the file list rebuilds the tree through LoadData, passing the
        /// rendering flag on.
        /// </summary>
        private void FileListView_FileLoadEvent(MapModel rootMap, bool needReRenderMap)
        {
            LoadData(rootMap, needReRenderMap);
        }

        private void FileListView_FileSearchEvent(string keyword)
        {
            // 去搜索
            this.fileListView.LoadSearchFile(keyword);
        }

        /// <summary>
        /// The recycle database is read on the calling thread; only the count update and the list
        /// reload are marshalled onto the application's dispatcher.
        /// </summary>
        private void FileListView_FileDeleted(FileTreeNode node)
        {
            var recycleRepository = new RecycleRepository(DatabaseType.RecycleDB);
            List<RecycleRecord> recycleRecords = recycleRepository.GetAll();
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.recycleListView.headView.SetRecycleItemCount(recycleRecords.Count);
                this.recycleListView.LoadRecycleData();
            });
        }

        /// <summary>
        /// Only a selection of exactly one node changes the current map; empty or multiple
        /// selections leave it as is, and a null entry throws.
        /// </summary>
        private void FileListView_SelectionChanged(List<FileTreeNode> selectNodes)
        {
            if (selectNodes.Count == 1)
            {
                if (selectNodes[0] is FileTreeNode node)
                {
                    FileMgr.ChangeCurrentMapModel(node.MapModel);
                }
                else throw new Exception("列表选中项数据类型异常");
            }
        }

        /// <summary>
        /// On load, the manager sets up its initial selection with no node passed.
        /// </summary>
        private void LeftSplitView_Loaded(object sender, RoutedEventArgs e)
        {
            FileMgr.InitSelectedNode(null);
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public void LoadData(MapModel rootMap, bool needKeepRenderingMap = false)
        {
            // The manager rebuilds its nodes from the root map before the tree is bound to them
            // and the loading indicator is hidden.
            this.FileMgr.LoadData(rootMap);
            this.fileListView.loading.Visibility = Visibility.Collapsed;
            this.fileListView.treeView.ItemsSource = FileMgr.Nodes;
            // When the list is already loaded, the next tree update queues InitSelectedNode(null)
            // on the dispatcher rather than running it inside the update callback.
            if (fileListView.IsLoaded)
            {
                fileListView.TreeViewUpdateAction = () =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FileMgr.InitSelectedNode(null);
                    }));
                };
            }

        }

        /// <summary>
        /// 改变当前预览内容
        /// </summary>
        private void FileMgr_CurrentMapChanged()
        {
            // Forwards the manager's change as DisplayMapChanged with whatever map is current at
            // that moment.
            this.DisplayMapChanged?.Invoke(FileMgr.CurrentMapModel);
        }

        private void Splitter_PreviewDragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// The decision is taken from the row's current height: exactly 30 means collapsed, so it
        /// expands; any other height collapses.
        /// </summary>
        private void HeadView_FoldedStateChanged(bool folded)
        {
            GridLength currentHeight = this.gridWorkBench.RowDefinitions[2].Height;
            GridLength gridLength = new GridLength(30);

            // Example: a row dragged to 100 is cached as 100, and the next unfold raises it to
            // 140, matching the MinHeight set below.
            if (m_HeightCache.Value < 140)
            {
                m_HeightCache = new GridLength(140);
            }

            if (currentHeight.Equals(gridLength))
            {
                // Expanding restores the cached height, allows resizing and reloads the bin
                // contents in the background.
                this.gridWorkBench.RowDefinitions[2].Height = m_HeightCache;
                this.splitter.IsEnabled = true;
                this.gridWorkBench.RowDefinitions[2].MinHeight = 140;
                this.recycleListView.LoadRecycleData();
            }
            else
            {
                // Collapsing stores the current height first so the next unfold returns to it.
                this.m_HeightCache = this.gridWorkBench.RowDefinitions[2].Height;
                this.gridWorkBench.RowDefinitions[2].Height = gridLength;
                this.splitter.IsEnabled = false;
                this.gridWorkBench.RowDefinitions[2].MinHeight = 30;
            }
        }
    }
}
