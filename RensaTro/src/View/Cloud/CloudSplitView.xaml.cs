/*
 * Builds the cloud side panel: a tree of server files above a collapsible recycle-bin tree,
 * separated by a splitter. When the app type is RensaTro, the constructor creates one node manager
 * per tree, connects the header's fold handler and subscribes to shared aggregator events. Login
 * notifications show or hide the login panel, and refresh or upload-success events move the file
 * list into the loading state while the user is online. Opening the recycle bin fetches its items
 * on a worker thread, rebuilds them into trees and applies the result through the dispatcher.
 * LoadServerData compares server maps with local ones, removes or downloads as needed, and rr
 * saves downloads and rebuilds the tree.
 */
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons.Util;
using RensaTro.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Cloud
{
  /// <summary>
  /// 云端的视图控件
  /// </summary>
  public partial class CloudSplitView : Border
  {
    /// <summary>
    /// 云端文件列表的节点管理
    /// </summary>
    private CloudFileTreeNodeMgr cloudFileTreeNodeMgr { get; set; }

    /// <summary>
    /// 云端回收站文件树的节点管理
    /// </summary>
    private CloudRecycleTreeNodeMgr recycleFileTreeNodeMgr { get; set; }

    /// <summary>
    /// 收起状态之前的高度
    /// </summary>
    private GridLength recycleHeightCatch = new GridLength(250);

    /// <summary>
    /// 回收站列表面板的最小高度
    /// </summary>
    private int miniHeight = 200;

    /// <summary>
    /// 收起状态的高度
    /// </summary>
    private GridLength collapsedHeight = new GridLength(30);

    /// <summary>
    /// Managers, the fold handler and the subscriptions are created only for the RensaTro app type;
    /// in any other app type the panel shows its XAML layout and none of the handlers below are
    /// connected.
    /// </summary>
    public CloudSplitView()
    {
      InitializeComponent();

      if (WPFUtil.CurrentAppType() == WPFUtil.AppType.RensaTro)
      {
        cloudFileTreeNodeMgr = new CloudFileTreeNodeMgr(cloudFileListView.treeView);
        recycleFileTreeNodeMgr = new CloudRecycleTreeNodeMgr(recycleListView.treeView);

        // Each list view gets the same manager instance that owns its tree view, so the view and
        // this control work on one set of nodes.
        cloudFileListView.FileMG = cloudFileTreeNodeMgr;
        recycleListView.FileMG = recycleFileTreeNodeMgr;

        recycleListHeader.FoldedStateChanged += HeadView_FoldedStateChanged;

        SubscribeEvent();
      }
    }

    /// <summary>
    /// 展开或收起状态改变
    /// </summary>
    /// <param name="folded"></param>
    private void HeadView_FoldedStateChanged(bool folded)
    {
      // The folded flag is used only for the log text; the branch taken below is chosen from the
      // row's actual height.
      Logger.LogInfo($"用户事件-右侧列表-云端回收站列表{(folded ? "隐藏" : "显示")}");

      // Row 2 of cloudSplitGrid holds the recycle list, and its current height is what decides
      // whether this call expands or collapses it.
      GridLength nowHeight = this.cloudSplitGrid.RowDefinitions[2].Height;

      // The remembered height is raised to at least miniHeight, so a row dragged to 150 before
      // collapsing reopens at 200.
      if (recycleHeightCatch.Value < miniHeight)
      {
        recycleHeightCatch = new GridLength(miniHeight);
      }

      // The row counts as folded only at exactly the 30-pixel collapsed height; any other height,
      // including one set by dragging the splitter, counts as open.
      if (nowHeight.Equals(collapsedHeight))//折起状态
      {
        this.cloudSplitGrid.RowDefinitions[2].Height = recycleHeightCatch;
        this.splitter.IsEnabled = true;
        // Re-enabling the splitter and restoring the minimum keeps later drags from shrinking the
        // open list below 200; the recycle data is fetched again on every expand.
        this.cloudSplitGrid.RowDefinitions[2].MinHeight = miniHeight;
        LoadCloudRecycleDataList();
      }
      else//展开或者拖拽后的状态
      {
        // The current height, possibly set by dragging, is saved so the next expand returns to it.
        recycleHeightCatch = this.cloudSplitGrid.RowDefinitions[2].Height;
        this.cloudSplitGrid.RowDefinitions[2].Height = collapsedHeight;
        this.splitter.IsEnabled = false;
        // The minimum is lowered to the collapsed height because a WPF row's MinHeight wins over a
        // smaller Height, so a 200 minimum would keep the row from folding to 30.
        this.cloudSplitGrid.RowDefinitions[2].MinHeight = collapsedHeight.Value;
      }
    }

    #region 事件
    /// <summary>
    /// 订阅事件
    /// </summary>
    private void SubscribeEvent()
    {
      // All four subscriptions go through the shared aggregator instance; LoginNotify drives the
      // login panel and the other three lead to list refreshes.
      EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
      EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FileUploadSuccessEvent>().Subscribe(OnFileUploadSuccessEvent);

      EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudFileList>().Subscribe(OnRefreshCloudFileList);
      EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<RefreshCloudRecycleList>().Subscribe(OnRefreshCloudRecycleList);
    }

    /// <summary>
    /// 刷新云端文件列表
    /// </summary>
    /// <param name="state"></param>
    private void OnRefreshCloudFileList(bool state)
    {
      // A false payload is ignored, and the reload also needs a non-null User.Instance that is
      // online.
      if (!state)
      {
        return;
      }

      if (User.Instance != null && User.Instance.isOnline)
      {
        Logger.LogInfo($"用户事件-右侧列表-刷新云端文件列表");
        LoadServerDataList();
      }
    }

    /// <summary>
    /// 刷新云端回收站列表
    /// </summary>
    /// <param name="state"></param>
    private void OnRefreshCloudRecycleList(bool state)
    {
      if (!state)
      {
        return;
      }

      // Only logs when online; the recycle tree itself is reloaded by expanding the header.
      if (User.Instance != null && User.Instance.isOnline)
      {
        Logger.LogInfo($"用户事件-右侧列表-刷新云端回收站列表");
      }
    }

    /// <summary>
    /// 文件上传成功事件
    /// </summary>
    /// <param name="state"></param>
    private void OnFileUploadSuccessEvent(bool state)
    {
      if (!state)
      {
        return;
      }

      // An upload success is handled the same way as an explicit refresh of the file list.
      if (User.Instance != null && User.Instance.isOnline)
      {
        Logger.LogInfo($"用户事件-右侧列表-文件上传成功");
        LoadServerDataList();
      }
    }
    #endregion

    /// <summary>
    /// 获取用户信息
    /// </summary>
    private void GetUserInformation(bool state)
    {
      try
      {
        // The login panel is hidden only for a true notification with a non-empty token; a false
        // notification, a missing user or token, or an exception all show it.
        if (state)
        {
          if (User.Instance != null && !string.IsNullOrEmpty(User.Instance.token))
          {
            cloudUserLoginPanel.Visibility = Visibility.Collapsed;
          }
          else
          {
            cloudUserLoginPanel.Visibility = Visibility.Visible;
          }
        }
        else
        {
          cloudUserLoginPanel.Visibility = Visibility.Visible;
        }
      }
      catch (Exception e)
      {
        ELLEDEX.Infrastructure.Log.Logger.LogException("获取用户信息时出错!", e);
        cloudUserLoginPanel.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// 将云端文件列表置为加载中状态
    /// </summary>
    private async Task LoadServerDataList()
    {
      try
      {
        // Only the loading state is set here; if that throws, the list is marked failed with a
        // file count of 0.
        cloudFileListView.UpdateLoadingState(LoadState.Loading);
      }
      catch (Exception ex)
      {
        Logger.LogException("加载云端文件列表时出错!", ex);
        // The failure state is applied on the UI thread, and nothing happens when
        // Application.Current is null.
        Application.Current?.Dispatcher.Invoke(() => {
          cloudFileListView.UpdateLoadingState(LoadState.LoadingFailed);
          cloudFileListView.UpdateFileCount(0);
        });
      }
    }

    /// <summary>
    /// 加载云端文件列表信息
    /// </summary>
    private async void LoadServerData()
    {
      try
      {
        cloudFileListView.UpdateLoadingState(LoadState.Loading);
        // Both repositories read and write the local database, which is compared with the server
        // list below.
        MapRepository mapRepository = new MapRepository(DatabaseType.LocalDatabase);
        NodeRepository nodeRepository = new NodeRepository(DatabaseType.LocalDatabase);
        List<MapModel> maplist = new List<MapModel>();

        // The request, the comparison and the local deletions run on a thread-pool thread so the
        // UI stays responsive.
        await Task.Run(() => {
          maplist = mapRepository.GetAll();
          CloudDataInfo fileList;
          fileList = ServerSessionUtil.RequestDataInfoList(User.Instance, out DataRequestResult requestResult1, false);
          string state = requestResult1.State;
          // An empty or non-"200" state marks the list failed and resets the file count to 0
          // through rp.
          if (string.IsNullOrEmpty(state) || !state.Equals("200"))
          {
            cloudFileListView.UpdateLoadingState(LoadState.LoadingFailed);
            Application.Current?.Dispatcher.Invoke(rp);
            return;
          }
          else
          {
            // A successful request with no list is treated as an empty cloud: the load succeeds
            // and the count is 0 through rq.
            if (fileList == null)
            {
              cloudFileListView.UpdateLoadingState(LoadState.Success);
              Application.Current?.Dispatcher.Invoke(rq);
              return;
            }

            List<MapModel> serverMapModels = fileList.tfiles.ToModelList();
            List<FileList> fileListDetails = new List<FileList>();

            if (state == "200")
            {
              // A server map is queued for download when no local map has its identifier or the
              // upload times differ; for example, server A at T2 with local A at T1 is queued,
              // server B with no local copy is queued, and server C with equal times is skipped.
              foreach (MapModel fileModel in serverMapModels)//件列表
              {
                if (fileModel != null && !string.IsNullOrEmpty(fileModel.Identifier))
                {
                  MapModel map = maplist.FirstOrDefault(p => p.Identifier == fileModel.Identifier);
                  if (map != null)
                  {

                    if (fileModel.UploadTime != map.UploadTime)//本地文件的上传时间与服务器端的文件上传时间不一致，需要下载到本地并进行更新
                    {
                      fileListDetails.Add(new FileList(fileModel.Name, fileModel.Identifier));
                    }
                  }//更新
                  else
                  {
                    fileListDetails.Add(new FileList(fileModel.Name, fileModel.Identifier));//添加
                  }

                }

              }

              // Any local map whose identifier is absent from the server list is deleted together
              // with its contents, so the local store mirrors the server.
              foreach (MapModel mapModel in maplist)//判断如果本地文件列表中的文件在文件列表中不存在，在本地删除
              {
                if (!serverMapModels.Exists(c => c.Identifier == mapModel.Identifier))
                {
                  mapRepository.DeleteByRecursion(mapModel);//删除记录 
                }
              }

              // When something is queued, RequestFileList downloads it and calls rr, which saves
              // it and rebuilds the tree; otherwise the tree is rebuilt straight from the local
              // database.
              if (fileListDetails.Count > 0)
              {
                HttpWebRequest request2 = null;
                ServerSessionUtil.RequestFileList(fileListDetails, ref request2, rr);
              }
              else
              {
                UpdateFileTreeView();
              }
            }
            else
            {
              UpdateFileTreeView();
            }
          }
        });

      }
      catch (Exception ex)
      {
        Logger.LogException("加载云端文件列表时出错!", ex);
        Application.Current?.Dispatcher.Invoke(() => {
          cloudFileListView.UpdateLoadingState(LoadState.LoadingFailed);
          cloudFileListView.UpdateFileCount(0);
        });
      }
    }

    /// <summary>
    /// 更新界面中的云端文件树
    /// </summary>
    private void UpdateFileTreeView()
    {
      // The root folder is read on the calling thread, and the tree is cleared and reloaded from
      // it on the UI thread.
      MapRepository mapRepository = new MapRepository(DatabaseType.LocalDatabase);
      MapModel rootMap = mapRepository.GetRootFolder();

      Application.Current?.Dispatcher.Invoke(() => {
        cloudFileListView.UpdateLoadingState(LoadState.Success);
        cloudFileTreeNodeMgr.ClearAllNodes();
        cloudFileTreeNodeMgr.LoadCloudTreeNode(rootMap);
      });
    }

    /// <summary>
    /// 加载云端回收站中的数据
    /// </summary>
    private void LoadCloudRecycleDataList()
    {
      // The loading state is shown before the request so the user sees it while the worker thread
      // waits on the server.
      Application.Current?.Dispatcher.Invoke(() => {
        recycleListView.UpdateLoadingState(LoadState.Loading);
      });

      Task.Run(() => {
        try
        {
          string errCode = "";
          // errCode carries the server status; "200" is success, 204 to 206 mean the login has
          // expired, and any other non-empty code is a failure.
          List<CloudRecycleItem> cloudRecycleList = ServerSessionUtil.RequestCloudRecycleFileList(User.Instance, ref errCode);
          if (!string.IsNullOrEmpty(errCode))
          {
            if (errCode.Equals("200"))
            {
              // An empty bin is a success with count 0, and ItemsSource is cleared so no old nodes
              // remain visible.
              if (cloudRecycleList == null || !cloudRecycleList.Any())
              {//回收站数据为空
                Application.Current?.Dispatcher.Invoke(() => {
                  recycleListView.UpdateLoadingState(LoadState.Success);
                  recycleListHeader.UpdateRecycleFileCount(0);
                  recycleListView.treeView.ItemsSource = null;
                });
              }
              else
              {
                // Negating the comparison sorts by recycle time in descending order, so the most
                // recently recycled item comes first.
                cloudRecycleList.Sort((first, second) => first.recycleTime.CompareTo(second.recycleTime) * -1);//按回收时间降序排列

                List<MapModel> recycleList = new List<MapModel>();
                // Items without tfiles are skipped; for the rest, top-level maps are collapsed,
                // parent links are rebuilt, and the entry whose identifier matches the item
                // becomes that item's root.
                cloudRecycleList.ForEach(recycleItem => {
                  if (recycleItem.tfiles != null && recycleItem.tfiles.Any())
                  {
                    List<MapModel> rebuildList = recycleItem.tfiles.ToModelList();
                    rebuildList.FindAll(p => p.ParentFileModel == null && p.FileType == MMMapType.MAP).ForEach(map =>
                    {
                      map.Expanded = false;
                    });
                    CloudDataTransMg.RebuildRelationship(rebuildList);

                    MapModel rebuildMap = rebuildList.Find(p => p.Identifier.Equals(recycleItem.identifier));
                    if (rebuildMap != null)
                    {
                      // Only items whose own identifier appears among their rebuilt entries are
                      // added, so the header count reflects matched items, not every returned
                      // item.
                      recycleList.Add(rebuildMap);
                    }

                  }
                });

                // The tree is applied on the UI thread: old nodes are cleared, the new roots are
                // loaded, and the tree view is bound to the manager's Nodes.
                Application.Current?.Dispatcher.Invoke(() => {
                  recycleFileTreeNodeMgr.ClearAllNodes();
                  recycleListView.UpdateLoadingState(LoadState.Success);
                  recycleFileTreeNodeMgr.LoadRecycleTreeNode(recycleList);
                  int recycleFileCount = recycleList.Count;

                  recycleListHeader.UpdateRecycleFileCount(recycleFileCount);

                  recycleListView.treeView.ItemsSource = this.recycleFileTreeNodeMgr.Nodes;
                });

              }
            }
            else if (errCode.Equals("204") || errCode.Equals("205") || errCode.Equals("206"))
            {
              // After the expiry message, LoginNotify(false) is published, and GetUserInformation
              // then shows the login panel.
              MessageBox.Show("登录信息已过期，请重新登录后在试");
              Application.Current?.Dispatcher.Invoke(() => {
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Publish(false);
              });
            }
            else
            {
              Application.Current?.Dispatcher.Invoke(() => {
                recycleListView.UpdateLoadingState(LoadState.LoadingFailed);
                recycleListHeader.UpdateRecycleFileCount(0);
              });
            }
          }
        }
        catch (Exception ex)
        {
          // Any exception during the request or rebuild leaves the bin marked failed with a count
          // of 0.
          Logger.LogException("加载云端回收站列表时出错！", ex);
          Application.Current?.Dispatcher.Invoke(() => {
            recycleListView.UpdateLoadingState(LoadState.LoadingFailed);
            recycleListHeader.UpdateRecycleFileCount(0);
          });
        }

      });
    }

    /// <summary>
    /// 获取回收站数据
    /// </summary>
    private async void LoadRecycleData()
    {
      // Loads the bin differently: it downloads full map and node records for the recycled entries
      // and rebuilds the trees from them.
      try
      {
        recycleListView.UpdateLoadingState(LoadState.Loading);
        ServerHelp server = new ServerHelp();

        List<ServerMapModel> mapModels = new List<ServerMapModel>();
        List<ServerNodeModel> nodeModels = new List<ServerNodeModel>();
        List<MapModel> convertMapModelList = new List<MapModel>();
        List<NodeModel> convertNodeModelList = new List<NodeModel>();
        List<string> fileids = new List<string>();


        List<MapModel> mapListeds = await Task.Run(() => {
          List<DataRecycleListItemInfo> dataRecycleListInfos = server.RequestDataRecycleList();
          // Only entries of type 2 are selected for download, and their identifiers are kept for
          // the count below.
          fileids = dataRecycleListInfos.Where(p => p.type == 2).Select(s => s.identifier).ToList();
          if (server.RequestDataRecycleDownload(fileids, out mapModels, out nodeModels))
          {
            convertMapModelList = mapModels.ToModelList();
            convertNodeModelList = nodeModels.ToModelList();

            DownloadModel downloadModel = new DownloadModel();
            // On a failed download the lambda returns null, and that null is what is passed to
            // LoadRecycleTreeNode below.
            return downloadModel.RebuildRelationship(convertMapModelList, convertNodeModelList);
          }
          else
          {
            return null;
          }

        });

        recycleFileTreeNodeMgr.ClearAllNodes();
        recycleListView.UpdateLoadingState(LoadState.Success);

        recycleFileTreeNodeMgr.LoadRecycleTreeNode(mapListeds);

        int recycleFileCount = 0;
        // Each type-2 identifier found among the converted maps is also loaded on its own and
        // counted; identifiers with no converted map are not counted.
        foreach (string fileid in fileids)
        {
          MapModel mapModel = convertMapModelList.FirstOrDefault(p => p.Identifier == fileid);
          if (mapModel != null)
          {
            recycleFileTreeNodeMgr.LoadRecycleTreeNode(mapModel);
            recycleFileCount++;
          }
        }
        recycleListHeader.UpdateRecycleFileCount(recycleFileCount);

      }
      catch (Exception ex)
      {
        Logger.LogException("加载云端回收站时出错！", ex);
        recycleListView.UpdateLoadingState(LoadState.LoadingFailed);
        recycleListHeader.UpdateRecycleFileCount(0);
      }


    }

    #region 网络下载回调函数
    /// <summary>
    /// rp runs after a failed list request and rq after an empty one; both reset the displayed file
    /// count to 0.
    /// </summary>
    private void rp()
    {
      cloudFileListView.UpdateFileCount(0);
    }

    private void rq()
    {
      cloudFileListView.UpdateFileCount(0);
    }

    /// <summary>
    /// 获取文件列表的信息
    /// </summary>
    /// <param name="progress"></param>
    /// <param name="downloadModel"></param>
    /// <param name="dataRequestResult1"></param>
    private async void rr(double progress, DownloadModel downloadModel, DataRequestResult dataRequestResult1)
    {
      // The download is saved under the RensaTro client type and the tree is rebuilt only when a
      // model is present and the state is "200"; any other result leaves the tree as it was.
      string state = dataRequestResult1.State; ;
      if (downloadModel != null && "200".Equals(state))
      {
        await downloadModel.SaveToDatabase(ClientType.RensaTro);
        UpdateFileTreeView();
      }
    }
    #endregion
  }
}
