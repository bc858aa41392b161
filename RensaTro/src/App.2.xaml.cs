/*
 * Starts the application as a single instance. A named wait handle detects a copy that is already
 * running, and that copy is handed the file path from the command line through a window message
 * before this process exits. The first instance installs global exception handlers, shows a splash
 * window, loads the account's data from the database and sets up usage tracking. When loading
 * yields a root map, the main window opens with it; otherwise a startup window lets the user
 * create or sync a project, and either choice runs loading again. Pending image uploads and image
 * caches are written to disk on exit and after caught unhandled exceptions.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using RensaTro.Data.Image;
using RensaTro.Data.Sync;
using RensaTro.Util;
using RensaTro.View.SplashScreen;
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Render;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.Tracker.Manager;
using ELLEDEX.Tracker.Model;
using MM.UI.Commons;
using Newtonsoft.Json;
using ELLEDEX.Business.Service.Sync;

namespace RensaTro
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Splash shown while data loads; whichever of Show or ShowStartupWindow runs first closes
        /// it and sets it to null, so the other skips closing it.
        /// </summary>
        private SplashWindow applicationSplashScreen;
        private MainWindow fluentMainWindow;
        /// <summary>
        /// Root map delivered by the database load callback, possibly null, and handed to the main
        /// window in LaunchMainWindow.
        /// </summary>
        private MapModel _rootMap;
        #region processing file
        private static string targetExeName = Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Name of the entry assembly, used both as the name of the single-instance wait handle and
        /// to find the running process by name.
        /// </summary>
        private static string productName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
        /// <summary>
        /// Named handle whose creation tells whether this is the first instance; the field keeps
        /// the handle referenced for the life of the app.
        /// </summary>
        public EventWaitHandle ProgramStarted { get; set; }

        /// <summary>
        /// Full path of a file passed as the only command-line argument; it stays empty unless that
        /// file exists.
        /// </summary>
        private string filePath = "";
        #endregion

        public App()
        {
            // Runs in the constructor, which executes on the UI thread, so the recorded id is that
            // thread's.
            Utils.RecordMainThreadId();

            this.Startup += new System.Windows.StartupEventHandler(delegate (object sender, StartupEventArgs e)
            {
                bool result;
                // result is true only when this call created the named handle, that is, when no
                // other instance currently holds it.
                this.ProgramStarted = new EventWaitHandle(false, EventResetMode.AutoReset, productName, out result);
                // Only a single argument is taken as a file to open, for example a document that
                // was double-clicked; with zero or several arguments filePath stays empty.
                if (e.Args.Length == 1)
                {
                    FileInfo fileInfo = new FileInfo(e.Args[0]);
                    if (fileInfo.Exists)
                    {
                        this.filePath = fileInfo.FullName;
                    }
                }
                // A second instance forwards its file to the running one and then terminates, so
                // none of the startup steps below run in it.
                if (!result)
                {
                    if (!string.IsNullOrEmpty(this.filePath)) 
                    {
                        StartProcessWithFile(this.filePath);
                    }
                    this.filePath = "";
                    Application.Current.Shutdown();
                    // Exit ends the process immediately after Shutdown, so execution never
                    // continues into the handler registration below.
                    Environment.Exit(0);
                }


                // Three handlers cover exceptions on the UI dispatcher, in unobserved tasks, and
                // on any other thread of the app domain.
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                var showPrivay = ConfigHelper.GetPrivacyAndTermsState();
                var appType = Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]);

                // The splash is shown before loadData so it stays visible while the database is
                // read.
                showSplashView();
                loadData();

                // Tracking is set up after loading has been started, so it runs while the load may
                // still be in progress.
                InitTrack();

            });

            this.Exit += delegate (object sender, ExitEventArgs e)
            {
                // On normal exit, queued image uploads and image caches are persisted so they can
                // be picked up on the next launch.
                ImageUploader.GetInstance().SaveAllImageUploadTask2Local();
                ImageCacheMg.GetInstance().SaveAllImageCaches2Local();
            };
        }
        #region 统计相关
        void InitTrack()
        {
            // The tracking model is kept as JSON in configuration; when it is empty or fails to
            // parse, the tracker is initialized with null.
            var trackModelStr = ConfigHelper.GetTrackModel();
            TrackModel trackModel = null;
            if (!string.IsNullOrEmpty(trackModelStr))
            {
                try
                {
                    trackModel = JsonConvert.DeserializeObject<TrackModel>(trackModelStr);
                }
                catch (Exception e)
                {
                    Logger.LogError("解析错误！", e);
                }
            }
            TrackManager.Instance.InitWithTrackModel(trackModel);
            // The tracker's current model is written back to configuration; failures while saving
            // are ignored so startup continues.
            try
            {
                ConfigHelper.UpdateTrackModel(JsonConvert.SerializeObject(TrackManager.Instance.TrackModel));
            }
            catch (Exception)
            {
            }
            SendUserInfo();
        }
        /// <summary>
        /// 上报用户信息（给PM使用，以统计渠道用户）
        /// 版本号--（4.2.0）
        /// 首次安装用户-（4.2.0）
        /// 版本更新用户-（3.2.0）
        /// </summary>
        public void SendUserInfo()
        {
            try
            {
                var channelOfPackage = ConfigurationManager.AppSettings["PacakgeChannnel"];
                var currentVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(fieldCount: 3);//4.2.0

                var userIniPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                  ConfigurationManager.AppSettings["UserIni"];

                var versionKey = (currentVersion + channelOfPackage).Replace(".", "_");

                // An empty result means this version has not recorded channel info yet, so the
                // report below is sent only on the first launch of each version.
                var lastVersionAndChannelInfo = ConfigHelper.GetCurrentChannelInfo(currentVersion);

                if (string.IsNullOrEmpty(lastVersionAndChannelInfo))
                {
                    // Users with no recorded history are reported as first installs; everyone else
                    // reaching this branch counts as upgraded to this version.
                    bool isNewUser = ConfigHelper.IsNewUser(); 
                    String flag = "版本更新用户";
                    if (isNewUser)
                    {
                        flag = "首次安装用户";
                    }

                    flag = flag + "(" + currentVersion + ")";
                    
                    // Recording the user and the version's channel before sending ensures later
                    // launches of the same version skip the report.
                    ConfigHelper.RecordUser();
                    ConfigHelper.SetChannelInfo(currentVersion, channelOfPackage);


                    var channelOrigin = "来自渠道" + channelOfPackage;
                    TrackManager.Instance.SendUserInfo(channelOrigin, flag);

                }
            }
            catch (Exception e)
            {
                Logger.LogException("记录用户渠道信息出错！", e);
            }
        }
        #endregion

        #region 处理进程导入有关信息

        /// <summary>
        /// Field order and types follow the Win32 COPYDATASTRUCT passed with a copy-data message;
        /// lpData is marshaled as a pointer to an ANSI string.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr wnd, int msg, IntPtr wP, ref COPYDATASTRUCT IParam);

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// Forwards a file path to the already running instance by sending a copy-data message to
        /// its main window; any exception shows an import-failure message box.
        /// </summary>
        private static void StartProcessWithFile(string path)
        {
            // Picks the first process whose name equals the product name.
            Process prc = Process.GetProcesses()
                .FirstOrDefault(p => p.ProcessName == productName);

            try
            {
                COPYDATASTRUCT cds;
                cds.dwData = (IntPtr)100;
                cds.lpData = path;
                cds.cbData = path.Length * 2;
                // MainWindowHandle is zero when the process has no visible main window; the window
                // is then looked up by its title "RensaTro".
                var hwnd = prc.MainWindowHandle;
                if (hwnd.ToInt32() == 0)
                {
                    hwnd = FindWindow(null, "RensaTro");
                    int processid = -1;
                    GetWindowThreadProcessId(hwnd, out processid);
                }
                // 0x4A is WM_COPYDATA; SendMessage blocks until the receiving window has processed
                // the data.
                SendMessage(hwnd, 0x4A, IntPtr.Zero, ref cds);
                Logger.LogError("已经向主程序发送文件导入信息",null);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("导入失败");
            }
        }
        #endregion





        private void LaunchMainWindow()
        {
            // loadData normally creates the window ahead of time, so this usually reuses that
            // instance.
            if (fluentMainWindow == null)
            {
                fluentMainWindow = new MainWindow();
            }

            // RootMap and FilePath are assigned before Show so the window has its data when it
            // first appears.
            fluentMainWindow.RootMap = _rootMap;
            fluentMainWindow.FilePath = filePath;
            fluentMainWindow.Show();
            UIUtil.MainWindow = this.fluentMainWindow;
        }

        private void showSplashView()
        {
            applicationSplashScreen = new SplashWindow();
            applicationSplashScreen.Show();
        }

        /// <summary>
        /// 展示启动页面
        /// </summary>
        /// <returns></returns>
        public void ShowStartupWindow()
        {
            // Both callbacks end in loadData again: one after a new map has been created, the
            // other after a home tree has been synced.
            var view = new View.Other.StartupWindow();
            view.ShowWithComplete(StartupWindow_MapStyleSelected, SyncUserHomeTreeComplete);
            if (applicationSplashScreen != null)
            {
                applicationSplashScreen.Close();
                applicationSplashScreen = null;
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void loadData()
        {
            UIUtil.LoadVIPInfoForUser(UIUtil.GetUserInfo());

            Stopwatch sw = new Stopwatch();
            sw.Start();

            ELLEDEX.Constant.DataAccount.UpdateAccount();
            // Sync is switched off while the database is read and switched back on in the
            // completion callback.
            FileSyncManager.GetInstance().SyncDisable();
            // The callback receives the loaded root map, or null when the account has no project
            // yet.
            DataInstanceManager.GetInstance().InitDataFromDataBase(delegate (MapModel rootMap)
            {
                // Image caches are tied to the loaded map, so they are initialized before sync
                // resumes.
                ImageCacheMg.GetInstance().InitImageCachesForCurrentAccount(rootMap);
                FileSyncManager.GetInstance().SyncEnable();

                _rootMap = rootMap;
                // Text drawers are only prepared when there is a map whose nodes can supply font
                // names.
                if (rootMap != null)
                {
                    LoadTextDrawer(rootMap);
                }

                sw.Stop();
                TimeSpan ts2 = sw.Elapsed;
                FileSyncManager.GetInstance().SyncEnable(); // 初始化完毕后开启sync
                // With data the main window is shown; without it the startup window offers to
                // create or sync a project. Both go through the dispatcher so the UI is touched on
                // its own thread.
                if (rootMap != null)
                {
                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        Show();
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            ShowStartupWindow();
                        }));
                    }));
                }
            });

            ABTestManager.GetInstance();
                // The main window is created here, after the load has been started, and
                // LaunchMainWindow reuses it.
                if (fluentMainWindow == null)
                {
                    fluentMainWindow = new MainWindow();
                }
        }

        private void Show()
        {
            LaunchMainWindow();

            if (applicationSplashScreen != null)
            {
                applicationSplashScreen.Close();
                applicationSplashScreen = null;
            }
        }


        private void LoadTextDrawer(MapModel rootMap)
        {
            // Collects the fonts used by every non-math node of every child map, including each
            // styled text run, so drawers exist before rendering.
            if (rootMap.ChildFileModels != null && rootMap.ChildFileModels.Any())
            {
                foreach (var map in rootMap.ChildFileModels)
                {
                    foreach (var node in map.NodeModels)
                    {
                        // 创建节点的文字render
                        if (node.NodeType != MMNodeType.Math)
                        {
                            NodeRender.GetInstance().AddTextDrawerByFontIfNot(node.FontName, node.FontStyle);

                            if (node.TextAttributeModels?.Count > 0)
                            {
                                foreach (var style in node.TextAttributeModels)
                                {
                                    NodeRender.GetInstance().AddTextDrawerByFontIfNot(style.FName, (int)style.FStyle);
                                }
                            }
                        }
                    }
                }
            }

            // 初始化公式为默认字体
            var familyName = FontUtil.DefaultFontFamily.Source;
            // Style 0 is the plain style used for the default drawer, which formulas are
            // initialized with.
            int style1 = 0;
            var drawer = NodeRender.GetInstance().AddTextDrawerByFontIfNot(familyName, style1);
            // The default drawer is replaced only when a drawer was returned for the default font.
            if (drawer != null)
            {
                NodeRender.GetInstance().DefaultDrawer = drawer;
            }
        }

        #region 全局异常捕获
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled keeps the dispatcher running instead of ending the
                // process.
                e.Handled = true; // 标记异常位置已处理，避免exe进程退出
                if (e.Exception != null)
                {
                    // The inner exception is recorded first because it usually holds the root
                    // cause hidden by a wrapper.
                    if (e.Exception.InnerException != null)
                    {
                        TrackManager.Instance.RecordException("全局异常捕获 Inner", e.Exception.InnerException);
                    }
                    TrackManager.Instance.RecordException("全局异常捕获 outter", e.Exception);
                }
                // Pending uploads and caches are flushed here as well, so nothing queued is lost
                // if the app later fails for good.
                ImageUploader.GetInstance().SaveAllImageUploadTask2Local();
                ImageCacheMg.GetInstance().SaveAllImageCaches2Local();
                Logger.LogException("捕获未处理异常！", e.Exception);
            }
            catch (Exception ex)
            {
                TrackManager.Instance.RecordException("程序发生致命错误", ex);
                Logger.LogException("程序发生致命错误，将终止！", ex);
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                if (e.Exception.InnerException != null)
                {
                    TrackManager.Instance.RecordException("线程内异常捕获 Inner", e.Exception.InnerException);
                }
                TrackManager.Instance.RecordException("线程内异常捕获 outter", e.Exception);
            }

            ImageUploader.GetInstance().SaveAllImageUploadTask2Local();
            ImageCacheMg.GetInstance().SaveAllImageCaches2Local();
            Logger.LogException("捕获线程内未处理异常", e.Exception);
            // Marking the exception observed stops the runtime from escalating it once the faulted
            // task is finalized.
            e.SetObserved();
        }

        /// <summary>
        /// This event cannot stop termination; it saves pending image data first and then logs what
        /// it can.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ImageUploader.GetInstance().SaveAllImageUploadTask2Local();
            ImageCacheMg.GetInstance().SaveAllImageCaches2Local();
            var sb = new StringBuilder();
            // IsTerminating is true when the runtime will end the process after this handler, and
            // the log line is then prefixed with a fatal-error notice.
            if (e.IsTerminating)
            {
                sb.Append($"程序发生致命错误，将终止，请联系运营商！\n");
            }

            sb.Append("捕获未处理异常：");
            // ExceptionObject need not be an Exception; other objects are appended through their
            // string form.
            if (e.ExceptionObject is Exception exception)
            {
                if (exception.InnerException != null)
                {
                    TrackManager.Instance.RecordException("非UI线程异常捕获 Inner", exception.InnerException);
                }
                TrackManager.Instance.RecordException("非UI线程异常捕获 outter", exception);
                sb.Append(exception.Message);
            }
            else
            {
                sb.Append(e.ExceptionObject);
            }

            Logger.LogError(sb.ToString(), null);
        }
        #endregion

        #region 导图选择及导入回调
        /// <summary>
        /// 导图选择回调
        /// </summary>
        void StartupWindow_MapStyleSelected(PageLayoutType layoutType, MMLineType lineType, int skinIndex)
        {
            MapModel rootMap = null;
            // The root map is created inside a data transaction, and the second delegate runs when
            // that transaction completes.
            DataInstanceManager.DataTransactionChangeAction(delegate
            {
                var mgr = new MapRepository();
                rootMap = mgr.CreateRootMapWithDefaultChild(skinIndex, layoutType, lineType);
            }, delegate (bool finished)
            {
                // Success is judged by whether a map was created, not by the finished flag;
                // loadData then finds the map and opens the main window.
                if (rootMap != null)
                {
                    loadData();
                }
                else
                {
                    // On failure the user is told and returned to the startup window to try again.
                    MessageBox.Show("创建项目失败,请重试!");
                    ShowStartupWindow();
                }
            });
        }

        /// <summary>
        /// After syncing, the home tree is read again from the database through the normal loading
        /// path.
        /// </summary>
        void SyncUserHomeTreeComplete()
        {
            loadData();
        }
        #endregion
    }
}
