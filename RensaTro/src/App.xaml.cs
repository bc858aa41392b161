/*
 * Boots the desktop application as a single instance. The Startup handler reads the package
 * channel from configuration and uses a named wait handle to detect a copy that is already
 * running; if one exists, it forwards the command-line file path, or an open-window request, to
 * that copy by WM_COPYDATA and exits. A first instance picks a language, registers three global
 * exception handlers, shows a splash window, awaits A/B test data, reports the launch to
 * analytics, loads the local database and initialises tracking. loadData hands the loaded root map
 * to a callback that either shows the main window in place of the splash or creates a default map
 * and loads again. On exit, and in every global exception handler, pending image uploads and image
 * caches are saved locally.
 */
using System;
using System.Collections.Generic;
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
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using RensaTro.Data.Image;
using RensaTro.Data.Sync;
using RensaTro.UserAccount;
using RensaTro.View.Help;
using RensaTro.View.Other;
using RensaTro.View.SplashScreen;
using RensaTro.View.UserModule;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Render;
using ELLEDEX.Tracker;
using ELLEDEX.Tracker.Model;
using MM.UI.Commons;
using Newtonsoft.Json;
using NetPowAnalysisUnite;
using GoogleAnalysis.Shared;

namespace RensaTro
{
    public partial class App : Application
    {
        /// <summary>
        /// 程序运行开始的时间.
        /// </summary>
        public static DateTime StartUpTime { get; set; }

        /// <summary>
        ///   隐私和协议页面 1.3.1增加验证
        /// </summary>
        private PrivacyAndTermsWindow privacyAndTermsWindow;


        /// <summary>
        /// 启动屏幕页面
        /// </summary>
        private SplashWindow applicationSplashScreen;

        /// <summary>
        /// 主窗口
        /// </summary>
        private MainWindow fluentMainWindow;

        /// <summary>
        /// Root map produced by the database load callback in loadData; LaunchMainWindow hands it
        /// to the main window, so it must be set before Show runs.
        /// </summary>
        private MapModel _rootMap = null;

        /// <summary>
        /// Parsed from the PacakgeChannel app setting during startup and passed to analytics and
        /// account initialisation, so it holds a meaningful value only once the Startup handler has
        /// reached the parse.
        /// </summary>
        public static DataServicesPlatform Platform;
        /// <summary>
        /// 数据初始化完成锁定值和当前线程
        /// </summary>
        public EventWaitHandle ProgramStarted { set; get; }

        #region 信息传递
        static string targetExeName = Assembly.GetExecutingAssembly().Location;

        // 获取托盘化唯一程序的名称
        static string productName = Path.GetFileName((Assembly.GetEntryAssembly().GetName().Name));
        
        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT in field order, so sequential layout is required for
        /// SendMessage to read it; lpData is marshalled as a pointer to an ANSI copy of the string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData; //用户定义数据
            public int cbData; //指定lpData内存区域的字节数
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData; //发送给目标窗口所在进程的数据,要传递的内容？(传递的指针参数最大为2K左右)
        }
        List<string> _startProcessEventList = new List<string>();
        /// <summary>
        /// Path of a file given as the only command-line argument, kept only if that file exists;
        /// LaunchMainWindow passes it to the main window.
        /// </summary>
        private string filePath = "";
        /// <summary>
        /// Sends a message synchronously, so the call returns only after the target window's
        /// procedure has handled it.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr wnd, int msg, IntPtr wP, ref COPYDATASTRUCT IParam);

        /// <summary>
        /// Finds a top-level window by its title, with a null class name matching any class; it
        /// yields a zero handle when no window matches.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 根据窗口句柄获取进程ID
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        [DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);
        /// <summary>
        /// Passes a string to the copy that is already running: it takes the first process whose
        /// name equals productName, packs the string into a COPYDATASTRUCT and sends WM_COPYDATA
        /// (0x004A) to that process's main window. Any exception, including one from a lookup that
        /// found no process, is caught and reported only with a message box.
        /// </summary>
        private static void StartProcessWithFile(string path)
        {
            // ProcessName carries no path or extension, so it is compared with the bare entry
            // assembly name.
            Process instance = Process.GetProcesses().FirstOrDefault(p => p.ProcessName == productName);//查找后台进程
            try
            {
                COPYDATASTRUCT copyDATA;

                copyDATA.dwData = new IntPtr(100);
                copyDATA.lpData = path;
                // Two bytes per character: the request string OpenMainWindow has 14 characters,
                // giving cbData 28.
                copyDATA.cbData = path.Length * 2;
                var h = instance.MainWindowHandle;
                // When the running copy reports no main window handle, the fallback is the
                // top-level window titled "RensaTro".
                if (h.ToInt32() == 0)
                {
                    h = FindWindow(null, "RensaTro");
                    int _procID = -1;
                    GetWindowThreadProcessId(h, out _procID);
                }
                // With WM_COPYDATA the system copies the data into the receiving process for the
                // duration of the call, so the string can cross the process boundary.
                SendMessage(h, 0X004A, IntPtr.Zero, ref copyDATA);//发送信息
            }
            catch (Exception)
            {
                MessageBox.Show("导入失败");
            }
        }
        #endregion

        /// <summary>
        /// Only sets render options and wires the Startup and Exit handlers; all startup work
        /// happens in Startup, which receives the command-line arguments through StartupEventArgs.
        /// </summary>
        public App()
        {
            // Default lets WPF use hardware rendering where the machine supports it and fall back
            // to software otherwise.
            RenderOptions.ProcessRenderMode = RenderMode.Default; 
            // Runs in the constructor, which executes on the thread that creates the Application
            // and later runs its dispatcher.
            Utils.RecordMainThreadId();

            // The handler is async, so the await below yields back to the dispatcher: the splash
            // stays responsive while A/B data loads, and every step after the await runs on the UI
            // thread again.
            this.Startup += async (object sender, StartupEventArgs e) =>
            {
                var packigeChannel = ConfigurationManager.AppSettings["PacakgeChannel"];
                var ver = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
                Console.WriteLine($"--------App - PacakgeChannel:{packigeChannel}, Version:{ver}--------");
              
                bool isNewApplicationStarted;
                // The named auto-reset event doubles as a single-instance lock:
                // isNewApplicationStarted is true only for the process that creates it, and
                // keeping the handle in ProgramStarted holds the name open for the life of this
                // process.
                ProgramStarted = new EventWaitHandle(false, EventResetMode.AutoReset, productName, out isNewApplicationStarted);


                // Only a single argument is treated as a file; a missing file, or zero or several
                // arguments, leaves filePath empty.
                if (e.Args.Length == 1)
                {
                    FileInfo file = new FileInfo(e.Args[0]);
                    if (file.Exists)
                    {
                        filePath = file.FullName;
                    }
                }


                // A second instance forwards either the file to open or the request string
                // OpenMainWindow to the running copy, and then ends.
                if (!isNewApplicationStarted)
                {
                    if (string.IsNullOrEmpty(filePath))
                    {
                        StartProcessWithFile("OpenMainWindow");
                    }
                    else
                    {
                        StartProcessWithFile(filePath);
                    }
                    filePath = "";
                    Application.Current.Shutdown();
                    // Environment.Exit ends the process at once, so none of the startup steps
                    // below run in a second instance.
                    Environment.Exit(0);
                }


                // Everything from here on runs only in the first instance.
                App.StartUpTime = DateTime.Now;
                string packagechanner = ConfigurationManager.AppSettings["PacakgeChannel"].ToString();
                // The setting must be the exact name of a DataServicesPlatform member; Enum.Parse
                // throws otherwise.
                Platform = (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform), packagechanner);


                if (Platform == DataServicesPlatform.Windows)
                {
                    // Only the Windows channel follows the system culture, e.g. a German system
                    // asks for Resource/Language/de.xaml, with English as the fallback inside
                    // SetLanguage.
                    this.SetLanguage(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower());
                }

                // The global handlers are attached only after the single-instance check and the
                // platform parse, so failures before this point do not reach them.
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                int appType = Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]);

                // The splash is shown before the awaited A/B request, so the user sees a window
                // while that request runs.
                showSplashView();


                /*
                 * abtest
                 */

                await ABTest.Instance.GetABTestInfoAsync();


                // Both the stored install ticks and the last write time of the program directory
                // go into the launch report.
                var lasttime = ConfigHelper.GetInstallTicks();
                DirectoryInfo info = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                long currentVerInstall = info.LastWriteTime.Ticks;
                // User.Instance may be null at this point, in which case the user is reported as
                // non-VIP.
                var isvip = ELLEDEX.Constant.User.Instance != null ? ELLEDEX.Constant.User.Instance.IsVIP : false;
                NetPowAnalysisManager.ReportAppLaunch("YOUR_APP_ID", Assembly.GetEntryAssembly().GetName().Version.ToString(3), Platform, lasttime, currentVerInstall, "rensatro", isvip, ABTest.HeaderDic());


                // Init comes before Start and before the first event is sent; the same start event
                // then goes to both analytics services.
                NetPowAnalysisManager.RegisterThrowExceptionToGA("YOUR_TRACKING_ID", "思创脑图");
                AnalysisServices.Init("YOUR_TRACKING_ID", "思创脑图", Assembly.GetEntryAssembly().GetName().Version.ToString(3), Platform);
                AnalysisServices.Start();
                AnalysisServices.SendDataBuriedPoint("应用启动");
                NetPowAnalysisManager.ReportPageLoad("应用启动");

                // loadData runs before InitTrack, so tracking is initialised only after the
                // database load has been started.
                loadData();
           
                InitTrack();
            };

            // Persists pending image upload tasks and image caches when the application exits; the
            // three exception handlers below save the same pair.
            this.Exit += (object sender, ExitEventArgs e) =>
            {
                //程序退出时保存做参数
                ImageUploader.GetInstance().SaveAllImageUploadTask2Local();
                ImageCacheMg.GetInstance().SaveAllImageCaches2Local();
            };
        }

        #region 1.1.6版新增调用

        /// <summary>
        /// 弹出用户协议窗口
        /// </summary>
        private void ShowAgreement()
        {
            // A refusal stores false and ends the process; acceptance stores true, including an
            // earlier consent that needed no dialog.
            bool agreed =  ShowPolicyDialog();
            if (!agreed)
            {
                ConfigHelper.WriteConsentAgreement(false);
                Environment.Exit(0);
            }
            ConfigHelper.WriteConsentAgreement(true);
        }

        /// <summary>
        /// Returns true without showing anything only when the terms are unchanged and consent was
        /// already stored. Otherwise it shows the agreement dialog modally and returns its result,
        /// and a dialog closed without a result counts as false.
        /// </summary>
        private bool ShowPolicyDialog() {
            bool update = IsRenewalAgreement();
            bool needShow = ConfigHelper.IsConsentAgreement();
            // E.g. update false with stored consent true gives agreed true and skips the dialog,
            // while update true forces the dialog even after an earlier consent.
            bool agreed = !update  && needShow;

            if (!agreed)
            {
                // Dispatcher.Invoke runs the dialog on the UI thread and waits for it, so the
                // result is set before the return below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    UserAgreementWindow privacyAndTermsWindow = new UserAgreementWindow();
                    agreed = privacyAndTermsWindow.ShowDialog().GetValueOrDefault();
                }));
            }
            return agreed;
        }

        /// <summary>
        /// Reports whether the published user agreement or privacy policy differs from the copies
        /// stored locally: it downloads both pages and compares each text with its stored file. On
        /// any difference it overwrites both files and returns true.
        /// </summary>
        private bool IsRenewalAgreement()
        {
            try
            {
                ServerHelp serverHelp = new ServerHelp();
                var packigeChannel = ConfigurationManager.AppSettings["PacakgeChannel"].ToString();
                DataServicesPlatform Platform = (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform), packigeChannel);
                string updateUrl = "";
                string policyUrl = "";
                // English pages are used only for the Windows channel with a non-Chinese UI; every
                // other case uses the Chinese pages.
                if (Platform == DataServicesPlatform.Windows && LanguageHelper.GetCurrentLanguageType() != "zh")
                {
                    updateUrl = "https://www.app-site.example/protocol/audioEditor/protocol_en.html";
                    policyUrl = "https://www.app-site.example/moreapps/privacy_policy/mindmap/policy_mind_en.html";
                }
                else {
                    updateUrl = "https://www.app-site.example/protocol/audioEditor/protocol_cn.html";
                    policyUrl = "https://www.app-site.example/moreapps/privacy_policy/mindmap/policy_mind_cn.html";
                }
                string updateStr = serverHelp.GetHtmlStr(updateUrl);
                string policyStr = serverHelp.GetHtmlStr(policyUrl); ;

                // Reading the local copies throws if they do not exist yet; like any download or
                // write failure, this ends in the catch.
                var localAgreement = File.ReadAllText(ConfigHelper.GetUserAgreementStoragePath());
                var localPolicy = File.ReadAllText(ConfigHelper.GetPrivacyPolicyStoragePath());

                // Both texts must match exactly; a change in either page counts as a renewal.
                if (localAgreement.Equals(updateStr) && policyStr.Equals(localPolicy))
                {
                    return false;
                }

                //服务端有更新，需要更新本地存储
                File.WriteAllText(ConfigHelper.GetUserAgreementStoragePath(), updateStr);
                File.WriteAllText(ConfigHelper.GetPrivacyPolicyStoragePath(), policyStr);
                return true;
            }
            catch (System.Exception)
            {
                // A failure counts as no renewal, so the consent decision then rests only on the
                // stored consent flag.
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 初始化第三方统计代码并记录首次启动应用的时间等信息
        /// </summary>
        private void InitTrack()
        {
            // Restores the tracking model saved by an earlier run; an empty setting or a parse
            // error leaves it null, and the trackers are then initialised with null.
            var trackModel2Str = ConfigHelper.GetTrackModel();
            GoogleTrackModel googleTrackModel = null;
            if (!string.IsNullOrEmpty(trackModel2Str))
            {
                try
                {
                    googleTrackModel = JsonConvert.DeserializeObject<GoogleTrackModel>(trackModel2Str);
                }
                catch (Exception e)
                {
                    Logger.LogError("解析错误！", e);
                }
            }

            try
            {
                // Both tracker instances are initialised before the model is written back and
                // before SendUserInfo and SendLaunchTicks record events through TrackManager.
                long installTicks = ConfigHelper.GetInstallTicks();

                TrackManager.Instance.InitWithTrackModel(googleTrackModel, installTicks);
                ELLEDEX.Tracker.Manager.TrackManager.Instance.InitWithTrackModel(googleTrackModel);

                // The model is saved back after initialisation; a null model is written as the
                // JSON text null.
                ConfigHelper.UpdateTrackModel(JsonConvert.SerializeObject(googleTrackModel));

                SendUserInfo();

                SendLaunchTicks(installTicks);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// 记录用户区分来源渠道 首次安装 版本更新
        /// </summary>
        public void SendUserInfo()
        {
            try
            {
                // Sends a user-info event only on the first launch of each version: the stored
                // channel entry for the current version stays empty until SetChannelInfo writes it
                // below, so later launches of the same version send nothing.
                var packigeChannel = ConfigurationManager.AppSettings["PacakgeChannel"];
                var ver = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
                var udriver = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ConfigurationManager.AppSettings["UserIni"];
                var currentUserChannelKey = (ver + packigeChannel).Replace(".", "_");

                var currentUserChannedlInfo = ConfigHelper.GetCurrentChannelInfo(ver);

                if (string.IsNullOrEmpty(currentUserChannedlInfo))
                {
                    //当前ini中的渠道信息为空 说明是首装或者版本更新 不统计日常启动
                    //(需区分首装 还是 版本更新)
                    bool isNewUser = ConfigHelper.IsNewUser();

                    // A new user is labelled as a first install and gets an install timestamp;
                    // anyone else reaching this branch is labelled as a version update, e.g.
                    // 版本更新用户(1.2.3) for version 1.2.3.
                    var versionInfo = "版本更新用户";
                    if (isNewUser)
                    {
                        versionInfo = "首次安装用户";
                        ConfigHelper.SetInstallTime(Utils.GetCurrentTimeStamp());
                    }
                    versionInfo = versionInfo + "(" + ver + ")";
                    // Writing the channel info here is what keeps the event from repeating on
                    // later launches of this version; the channel text becomes e.g. 来自渠道Windows.
                    ConfigHelper.SetChannelInfo(ver, packigeChannel);
                    string channel = "来自渠道" + packigeChannel;
                    TrackManager.Instance.SendUserInfo(channel, versionInfo);
                }


            }
            catch (Exception ex)
            {
                Logger.LogException("记录用户渠道信息出错！", ex);
            }
        }


        /// <summary>
        /// 记录首次启动应用的时间
        /// </summary>
        public void SendLaunchTicks(long installTicks)
        {
            // Both the first-install and first-launch fields receive the stored install ticks, so
            // the event reports them as the same moment.
            LaunchTrackModel launchTrackModel = new LaunchTrackModel();
            launchTrackModel.first_install = installTicks;
            launchTrackModel.first_launch = installTicks;
            TrackManager.Instance.RecordEvent(launchTrackModel);
        }
        /// <summary>
        /// Reuses the window that loadData may already have created, so repeated calls do not build
        /// a second MainWindow.
        /// </summary>
        private void LaunchMainWindow()
        {
            if (fluentMainWindow == null)
            {
                fluentMainWindow = new MainWindow();
            }

            // RootMap and FilePath are set before Show, so the window opens with the loaded map
            // and the command-line file.
            fluentMainWindow.RootMap = this._rootMap;
            fluentMainWindow.FilePath = filePath;
            fluentMainWindow.Show();
            // The shown window is then published through the UIUtil static for other code to
            // reach.
            UIUtil.MainWindow = fluentMainWindow;
        }

        /// <summary>
        /// Each call creates a new splash and overwrites the field; Show, ShowStartupWindow and
        /// ShowDefaultMapModel close whichever one the field holds and clear it.
        /// </summary>
        private void showSplashView()
        {
            applicationSplashScreen = new SplashWindow();
            applicationSplashScreen.Show();
        }

        /// <summary>
        /// 隐私和条款弹框
        /// </summary>
        private void ShowPrivacyAndTermsWindow()
        {
            // The window reports its choice through ResultEvent: acceptance records consent, shows
            // the splash, closes the dialog and loads data, while refusal records the refusal and
            // ends the process.
            privacyAndTermsWindow = new PrivacyAndTermsWindow();
            privacyAndTermsWindow.ResultEvent = delegate(bool agree)
            {
                if (agree)
                {
                    ConfigHelper.UpdatePrivacyAndTermsState(true);
                    // The splash opens before the dialog closes, so a window stays open while
                    // loadData runs.
                    showSplashView();
                    this.privacyAndTermsWindow.Close();

                    this.loadData();
                }
                else
                {
                    ConfigHelper.UpdatePrivacyAndTermsState(false);
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }
            };//声明回调
            privacyAndTermsWindow.Show();
        }

        /// <summary>
        /// 启动界面，选择启动模式：1.按模板 2.自定义模板
        /// </summary>
        public void ShowStartupWindow()
        {
            // ShowWithComplete takes two callbacks: the first receives the chosen layout, line
            // type and skin and creates a new root map inside a data transaction, and the second
            // just loads data.
            StartupWindow startupWindow = new StartupWindow();


            startupWindow.ShowWithComplete(delegate(PageLayoutType layoutType, MMLineType lineType, int skinIndex)
            {
                MapModel rootMap = null;
                // The first delegate builds the map, and the second runs when the transaction
                // completes and checks the captured rootMap: a map leads to a full reload, while
                // null shows an error and opens the startup window again.
                DataInstanceManager.DataTransactionChangeAction(delegate()
                {
                    MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL);
                    rootMap = mapRepository.CreateRootMapWithDefaultChild(skinIndex, layoutType, lineType);
                }, delegate(bool finished)
                {
                    if (rootMap != null)
                    {
                        this.loadData();
                    }
                    else
                    {
                        MessageBox.Show(LanguageHelper.GetValue("CreatProjectFailed"));
                        ShowStartupWindow();
                    }
                }, firstInitDataBase: false);
            }, delegate()          {                loadData();            });
            // The splash is closed once the startup window is up, so the two do not stay open
            // together.
            if (this.applicationSplashScreen != null)
            {
                this.applicationSplashScreen.Close();
                this.applicationSplashScreen = null;
            }
        }

        /// <summary>
        /// Creates a root map with skin 20, centred layout and no line type, then reloads; on
        /// failure it shows an error and calls itself again, so it repeats until creation succeeds.
        /// </summary>
        public void ShowDefaultMapModel()
        {
            MapModel rootMap = null;

            DataInstanceManager.DataTransactionChangeAction(delegate ()
            {
                MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL);
                rootMap = mapRepository.CreateRootMapWithDefaultChild(20, PageLayoutType.CENTER, MMLineType.NONE);
            }, delegate (bool finished)
           {
               if (rootMap != null)
               {
                   this.loadData();
               }
               else
               {
                   MessageBox.Show(LanguageHelper.GetValue("CreatProjectFailed"));
                   ShowDefaultMapModel();
               }
           }, firstInitDataBase: false);

            // The splash closes here, and the main window appears later through loadData and Show.
            if (this.applicationSplashScreen != null)
            {
                this.applicationSplashScreen.Close();
                this.applicationSplashScreen = null;
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void loadData()
        {
            // Sets up account state, then loads the root map from the local database; the callback
            // decides between showing the main window and creating a default map.
            UserAccountHelper.Initialize(DateTime.Now.ToString(), Platform);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            DataAccount.UpdateAccount();
            DataAccount.Initialize(ConfigHelper.GetCutDownFirstTime());  //初始Account 相关。

            // File sync is turned off before loading and turned back on in the callback, after the
            // image caches for the loaded account have been rebuilt.
            FileSyncManager.GetInstance().SyncDisable();
            DataInstanceManager.GetInstance().InitDataFromDataBase(delegate(MapModel rootMap)
            {
                // 先清除上一个账号的缓存，在建立该账号的缓存
                ImageCacheMg.GetInstance().InitImageCachesForCurrentAccount(rootMap);

                //清除上一个账号的文件同步队列，在建立该账号的文件同步队列
                FileSyncManager.GetInstance().SyncEnable();

                // Stored before Show runs, so LaunchMainWindow hands this map to the window.
                this._rootMap = rootMap;
                if (rootMap != null)
                {
                    // Text drawers are prepared only when a map was loaded; with no map the
                    // default drawer is not reassigned here.
                    LoadTextDrawer(rootMap);
                }
                sw.Stop();
                long time = sw.Elapsed.Ticks;

                FileSyncManager.GetInstance().SyncEnable();

                // Window work is marshalled to the dispatcher from the callback; a null map leads
                // to creating a default map instead of showing the window.
                if (rootMap != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Show();

                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ShowDefaultMapModel();
                        }));
                    }));
                }
            });

            ELLEDEX.Business.Service.ABTestManager.GetInstance();
            // Creating the main window here lets LaunchMainWindow reuse it when the map arrives
            // instead of constructing it then.
            if (fluentMainWindow == null)
            {
                fluentMainWindow = new MainWindow();
            }


            //始终更新协议
            ConfigHelper.WriteConsentAgreement(true);


            ABTest.SaveLocalRole();
            //设置默认账户后自动登录

            if (!string.IsNullOrEmpty(User.Instance.token) && !string.IsNullOrEmpty(User.Instance.Email) && !string.IsNullOrEmpty(User.Instance.Password))
            {
                // Automatic login happens only when a token, an email and a password are all
                // stored for the current user.
                UserAccountHelper.DefaultAccount.LoginUserByInfo();
            }

        }

        /// <summary>
        /// The main window is shown before the splash closes, so a window stays open throughout;
        /// under WPF's default shutdown mode, closing the last open window would end the
        /// application.
        /// </summary>
        private void Show()
        {
            LaunchMainWindow();

            if (this.applicationSplashScreen != null)
            {
                this.applicationSplashScreen.Close();
                this.applicationSplashScreen = null;
            }
        }
        #region 公式等非文本绘制

        /// <summary>
        /// 加载文本绘制器
        /// </summary>
        /// <param name="rootMap"></param>
        private void LoadTextDrawer(MapModel rootMap)
        {
            // Walks every node of every child map, skipping nodes of type NONE, and registers a
            // text drawer for each font name and style used by a node or by its text attributes.
            if (rootMap.ChildFileModels != null && rootMap.ChildFileModels.Any())
            {
                foreach (var mapModel in rootMap.ChildFileModels)
                {
                    foreach (var node in mapModel.NodeModels)
                    {
                        if (node.NodeType != MMNodeType.NONE)
                        {
                            NodeRender.GetInstance().AddTextDrawerByFontIfNot(node.FontName, node.FontStyle);
                            // The null-conditional makes a null attribute list count as empty.
                            if (node.TextAttributeModels?.Count > 0)
                            {
                                foreach (var textAttributeModel in node.TextAttributeModels)
                                {
                                    NodeRender.GetInstance().AddTextDrawerByFontIfNot(textAttributeModel.FName, (int)textAttributeModel.FStyle);
                                }
                            }
                        }

                    }

                    // Each child map also reports one size bucket by node count: under 50, 50 to
                    // 99, 100 to 199, or 200 and more; e.g. a map with 120 nodes reports
                    // 节点个数100-200 to both analytics services.
                    if (mapModel.NodeModels.Count >= 0 && mapModel.NodeModels.Count < 50)
                    {
                        NetPowAnalysisManager.ReportPageLoad("节点个数50内");
                        AnalysisServices.SendDataBuriedPoint("节点个数50内");
                    }
                    if (mapModel.NodeModels.Count >= 50 && mapModel.NodeModels.Count < 100)
                    {
                        NetPowAnalysisManager.ReportPageLoad("节点个数50-100");
                        AnalysisServices.SendDataBuriedPoint("节点个数50-100");
                    }
                    if (mapModel.NodeModels.Count >= 100 && mapModel.NodeModels.Count < 200)
                    {
                        NetPowAnalysisManager.ReportPageLoad("节点个数100-200");
                        AnalysisServices.SendDataBuriedPoint("节点个数100-200");
                    }
                    if (mapModel.NodeModels.Count >= 200)
                    {
                        NetPowAnalysisManager.ReportPageLoad("节点个数200以上");
                        AnalysisServices.SendDataBuriedPoint("节点个数200以上");
                    }
                }
            }
            // After the map fonts, the default font family in regular style is registered too, and
            // the drawer returned for it, when not null, becomes the renderer's default.
            string familyName = FontUtil.DefaultFontFamily.Source;
            int fontStyle = (int)CustomFontStyle.Regular;
            GlyphRunTextDrawer drawer = NodeRender.GetInstance().AddTextDrawerByFontIfNot(familyName, fontStyle);
            if (drawer != null)
            {
                //存在一种情况，系统没有默认字体，则需要更改默认字体
                NodeRender.GetInstance().DefaultDrawer = drawer;
            }
        }
        #endregion

        #region 程序异常全局捕获
        /// <summary>
        /// Setting Handled keeps the application running after an exception on the UI thread. The
        /// inner exception is recorded before the outer one, then pending image work is saved, and
        /// the error is logged and sent to analytics.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (e.Exception != null)
                {
                    if (e.Exception.InnerException != null)
                    {
                        TrackManager.Instance.RecordException("全局异常捕获 Inner", e.Exception.InnerException);
                    }
                    TrackManager.Instance.RecordException("全局异常捕获 outter", e.Exception);
                }

                ImageUploader.GetInstance().SaveAllImageUploadTask2Local();
                ImageCacheMg.GetInstance().SaveAllImageCaches2Local();

                Logger.LogException("捕获未处理异常！", e.Exception);

                AnalysisServices.SendExceptionTrack("捕获线程内未处理异常：" + e.Exception.ToString());
            }
            catch (Exception exception)
            {
                // Reached when reporting itself fails; the failure is recorded and logged but not
                // rethrown.
                TrackManager.Instance.RecordException("程序发生致命错误", exception);
                Logger.LogException("程序发生致命错误，将终止！", exception);
            }
        }

        /// <summary>
        /// Receives exceptions of faulted tasks whose exceptions were never read; these are raised
        /// when such a task is finalised.
        /// </summary>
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
            // SetObserved marks the exception as handled, so the runtime's unobserved-exception
            // policy does not escalate it.
            e.SetObserved();

            AnalysisServices.SendExceptionTrack("捕获线程内未处理异常：" + e.Exception.ToString());
        }

        /// <summary>
        /// Runs for exceptions that no other handler caught. It cannot stop termination, so it
        /// saves pending image work first and reports afterwards.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ImageUploader.GetInstance().SaveAllImageUploadTask2Local();
            ImageCacheMg.GetInstance().SaveAllImageCaches2Local();

            StringBuilder errMsg = new StringBuilder();
            // When the runtime is terminating, the message starts with a fatal-error notice.
            if (e.IsTerminating)
                errMsg.Append("程序发生致命错误，将终止，请联系运营商！\n");
            errMsg.Append("捕获未处理异常：");
            // ExceptionObject need not be an Exception; any other object is appended through its
            // string form.
            if (e.ExceptionObject is Exception eo)
            {
                if (eo.InnerException != null)
                {
                    TrackManager.Instance.RecordException("非UI线程异常捕获 Inner", eo.InnerException);
                }
                TrackManager.Instance.RecordException("非UI线程异常捕获 outter", eo);
                errMsg.Append(eo.Message);
            }
            else
            {
                errMsg.Append(e.ExceptionObject);
            }

            AnalysisServices.SendExceptionTrack(errMsg.ToString());

            Logger.LogError(errMsg.ToString(), null);
        }
        #endregion

        /// <summary>
        /// Moves the language dictionary for a two-letter code to the end of the application's
        /// merged dictionaries; WPF searches merged dictionaries from last to first, so keys in the
        /// moved dictionary override those in the others.
        /// </summary>
        private void SetLanguage(string name)
        {
            List<ResourceDictionary> Temp = new List<ResourceDictionary>();
            foreach (ResourceDictionary r in Application.Current.Resources.MergedDictionaries)
            {
                Temp.Add(r);
            }
            string requestedCulture = $@"Resource/Language/{name}.xaml";
            // Matching is on the exact source string, e.g. fr looks for Resource/Language/fr.xaml;
            // when none matches, en.xaml is used instead.
            var resourceDictionary = Temp.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (resourceDictionary == null) 
            {
                requestedCulture = @"Resource/Language/en.xaml";
                resourceDictionary = Temp.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            }
            // Remove followed by Add reorders the dictionary rather than duplicating it.
            Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }
    }
}
