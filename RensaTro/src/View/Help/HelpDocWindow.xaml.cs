/*
 * Shows a getting-started mind map in an embedded map panel and lets the user pass a copy to a
 * subscriber for saving. The constructor hides the panel's tabs, fold buttons and toolbar.
 * LoadHelpDoc then unzips the archive under the application folder into a shared temp folder,
 * deserializes its JSON entry into a map model, loads the images that entry refers to, and
 * displays the map. finishedLoad stays false until the map is displayed, and the save click is
 * ignored until then. Saving raises SaveDocToLocal on a worker thread. Back on the UI thread it
 * then re-enables the save control and asks whether to close.
 */
using GoogleAnalysis.Shared;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker;
using MM.UI.Commons.Tip;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using RensaTro.Data;
using Newtonsoft.Json;

namespace RensaTro.View.Help
{
    /// <summary>
    /// HelpDocWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HelpDocWindow : Window
    {
        private static string TAG = "入门指南";

        /// <summary>
        /// Subscribers receive the map currently shown in the panel; the user-help window uses it
        /// to add the map to the file list.
        /// </summary>
        public delegate void HelpDocHandler(MapModel map);
        public event HelpDocHandler SaveDocToLocal;

        /// <summary>
        /// Relative to the application base directory; the file name without its extension becomes
        /// the imported map's name.
        /// </summary>
        private readonly string _helpDocPath = "Resource\\Other\\思维导图大师入门指南.mkr";

        /// <summary>
        /// Set only after the map is displayed, so the save click cannot act on an empty or
        /// half-loaded panel.
        /// </summary>
        private bool finishedLoad = false;

        public HelpDocWindow()
        {
            InitializeComponent();
            InitCenterPanel();

            LoadHelpDoc();
            this.Loaded += MainWindow_Loaded;
            this.Closed += MainWindow_Closed;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageEnter(TAG);

            //谷歌
            AnalysisServices.SendDataBuriedPoint("帮助弹窗-入门");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("帮助弹窗-入门");
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            TrackManager.Instance.PageExist(TAG);
        }

        private void InitCenterPanel()
        {
            centerPanel.tabControl.Visibility = Visibility.Collapsed;
            centerPanel.fileListFoldBtn.Visibility = Visibility.Collapsed;
            centerPanel.rightViewFoldBtn.Visibility = Visibility.Collapsed;
            centerPanel.mapTool.Visibility = Visibility.Collapsed;
        }

        public void LoadHelpDoc()
        {
            // Dispatcher.Invoke with an async lambda returns at the first await, so the
            // constructor continues before the map is loaded and finishedLoad is set later on the
            // UI thread.
            Application.Current.Dispatcher.Invoke(new Action(async () =>
            {
                string docFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _helpDocPath);

                MapModel helpMap = await ImportHelpDoc(docFilePath);
                // Picks the skin from the imported map so the help map is drawn in its own style.
                ELLEDEX.MapLibrary.Data.SkinInfo skinInfo = SkinManager.GetSkinInfo(helpMap);
                await centerPanel.mindMap.LoadData(helpMap, skinInfo, DatabaseType.Sqlite, false);
                finishedLoad = true;
            }));
        }

        /// <summary>
        /// 帮助文档导入方法
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private async Task<MapModel> ImportHelpDoc(string path)
        {
            // The shared temp folder is wiped first so files from an earlier import cannot mix
            // with this archive's entries.
            string tempPath = ZipPath.tempFilePath;
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }

            // Returns the paths of the extracted entries, which the loop below sorts into map JSON
            // and resource files.
            List<string> unzipFilePaths = ZipHelper.GetInstance().UnZip(path, tempPath);

            string fileName = Path.GetFileNameWithoutExtension(path);
            MapRepository mapRepository = new MapRepository(DatabaseType.Sqlite);

            MapModel rtnMap = null;
            // File reading and deserialization run on the thread pool so the UI thread stays free
            // while they work.
            await Task.Run(() =>
            {
                foreach (var fileItemPath in unzipFilePaths)
                {
                    // Any path containing "json" is treated as map data; if several entries parse,
                    // the last one becomes rtnMap.
                    if (fileItemPath.Contains("json"))
                    {
                        StreamReader sr = new StreamReader(fileItemPath, Encoding.UTF8);
                        string text = sr.ReadToEnd();
                        if (text.Length > 0)
                        {
                            try
                            {
                                var exportModel = JsonConvert.DeserializeObject<MMMapExportModel>(text);
                                if (exportModel != null)
                                {
                                    // Overrides the stored name with the archive's file name, so
                                    // the map appears under the help document's name.
                                    if (!string.IsNullOrEmpty(fileName))
                                    {
                                        exportModel.name = fileName;
                                    }
                                    sr.Dispose();
                                    sr.Close();
                                    
                                    MapModel mapModel = BusinessToExportExtension.ToModel(exportModel);
                                    // Image nodes are filled from files under the same temp folder
                                    // the archive was extracted into.
                                    mapRepository.LoadAllImageForContentImageNode(mapModel, ZipPath.tempFilePath);
                                    rtnMap = mapModel;
                                }
                                // A parse failure is logged and skipped, which leaves rtnMap null
                                // if no entry succeeds; the finally block disposes the reader on
                                // both paths.
                                continue;
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("GetExportModelFromFile", ex);
                                continue;
                            }
                            finally
                            {
                                sr.Dispose();
                                sr.Close();
                            }
                        }
                    }
                    else if (fileItemPath.Contains("/"))
                    {
                        // Other entries whose path contains a forward slash, which are those
                        // inside subfolders of the archive, are copied on as resource files.
                        ZipPath.CopyFileToOtherFile(fileItemPath);
                    }
                }
            });

            return rtnMap;

        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!finishedLoad)
            {
                return;
            }

            // Read on the UI thread before the work is handed to the worker.
            MapModel currentMap = centerPanel.mindMap.MapModel;

            // Disabled during the save so repeated clicks cannot raise the event again while a
            // save is running.
            bdDownload.IsEnabled = false;
            TrackManager.Instance.PageButton(TAG,"保存到本地");
            Task.Run(() =>
            {
                try
                {
                    // Subscribers run on the worker thread and must marshal any UI work
                    // themselves, as the user-help window does with its Dispatcher.
                    SaveDocToLocal?.Invoke(currentMap);
                }
                catch (Exception exception)
                {
                    Logger.LogException("帮助文档保存至本地发生异常！", exception);
                }
                finally
                {
                    // The finally block runs whether or not a subscriber threw, so the control is
                    // re-enabled and the close prompt appears even after a failure.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        bdDownload.IsEnabled = true;
                        MindMessageResult msgResult = MindMessageBox.ShowQuestion("提示", "已保存至本地,是否关闭当前页？", "是", "否");
                        if (msgResult == MindMessageResult.Yes)
                        {
                            Close();
                        }
                    }));
                }
            });
        }
    }
}
