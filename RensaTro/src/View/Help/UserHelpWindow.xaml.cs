/*
 * Hosts the help menu: it shows the application version, logs page and button tracking, and opens
 * the getting-started, formula, feedback, website and policy windows or links. The version text is
 * also a hidden switch. Clicks on it are counted, a one-second timer resets the count once a tick
 * passes with no new click, and the tenth click publishes SyncRecordEnabledStatusUpdated with
 * true. The switch is held in a static flag, so once it is set every instance only shows a message
 * on further clicks. Maps saved from the getting-started window are forwarded to
 * CurrentMainWindow's file list when that property has been set.
 */
using GoogleAnalysis.Shared;
using RensaTro.View.Formula;
using MM.UI.Commons;
using ELLEDEX.Tracker;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Infrastructure;

namespace RensaTro.View.Help
{
    /// <summary>
    /// UserHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserHelpWindow : MMBaseWindow
    {
        private static string TAG = "帮助文档";

        /// <summary>
        /// Static so the unlock lasts across closing and reopening the window for the rest of the
        /// process.
        /// </summary>
        private static bool syncRecordEntryOpened = false;

        private DispatcherTimer timer;

        /// <summary>
        /// The count seen at the previous timer tick; the timer compares against it to tell whether
        /// clicking has stopped.
        /// </summary>
        private int oldClickCount = 0;

        private int clickCount = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        public UserHelpWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            string edition = Utils.GetEdition();
            versionBlock.Text = string.Format("版本 {0}", edition);

            // Lets the user drag the window from any area whose own handlers do not mark the press
            // handled.
            this.MouseLeftButtonDown += (s, e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
            timer = new DispatcherTimer();
            // The interval sets the idle limit: a run of clicks may pause for at most about one to
            // two ticks before the count restarts.
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += Timer_Tick;
            this.Loaded += MainWindow_Loaded;
            this.Closed += MainWindow_Closed;
        }

        /// <summary>
        /// 窗口已加载完
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageEnter(TAG);

            //谷歌
            AnalysisServices.SendDataBuriedPoint("帮助弹窗-帮助");
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("帮助弹窗-帮助");
        }

        /// <summary>
        /// 窗口已关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            TrackManager.Instance.PageExist(TAG);
        }

        /// <summary>
        /// 当前主窗口
        /// </summary>
        public MainWindow CurrentMainWindow { get; set; }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // A rise since the last tick means clicking goes on, so the baseline moves up; no rise
            // resets both counters and stops the timer, e.g. counts 3 and then 3 at consecutive
            // ticks reset to 0.
            if (clickCount > oldClickCount)
            {
                oldClickCount = clickCount;
            }
            else
            {
                clickCount = 0;
                oldClickCount = 0;
                timer.Stop();
            }
        }

        /// <summary>
        /// 左键按下事件【版本号】
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VersionBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (syncRecordEntryOpened)
            {
                MMMessageBox.Show("", 1500);
                return;
            }

            clickCount++;
            // The timer starts only on a multi-click (e.ClickCount > 1), so single clicks spaced
            // far apart keep adding up until a double click starts it.
            if (e.ClickCount > 1)
            {
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            }
            if (clickCount == 5)
            {
                MMMessageBox.Show("", 1500);
            }
            else if (clickCount > 7 && clickCount < 10)
            {
                // The countdown is shown only on clicks 8 and 9: 10 - 8 = 2, then 10 - 9 = 1.
                var leftClickCount = 10 - clickCount;
                MMMessageBox.Show($"还需连击{leftClickCount}次便开启自动同步调试入口！", 1500);
            }
            else if (clickCount == 10)
            {
                // Set before publishing so later clicks in any instance take the early return
                // above.
                syncRecordEntryOpened = true;
                MMMessageBox.Show("", 1500);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SyncRecordEnabledStatusUpdated>().Publish(true);
            }
        }

        public UserHelpWindow ShowUserHelp()
        {
            // ShowWindow comes from MMBaseWindow and is given this class's type by its full name;
            // the `as` cast yields null if the returned window is not a UserHelpWindow.
            return ShowWindow(Type.GetType("RensaTro.View.Help.UserHelpWindow")) as UserHelpWindow;
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <returns></returns>
        private string GetEdition()
        {
            // Reads the executing assembly's version; the constructor uses Utils.GetEdition for
            // the label instead.
            Assembly asm = Assembly.GetExecutingAssembly();
            return asm.GetName().Version.ToString();
        }
        
        private void helpDocBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "入门指南");
            HelpDocWindow helpDocWindow = new HelpDocWindow();
            // Subscribing before ShowDialog ensures a save made during the modal session reaches
            // this window.
            helpDocWindow.SaveDocToLocal += HelpDocWindow_SaveDocToLocal;
            helpDocWindow.ShowDialog();
        }

        private void LatexHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "公式指南");
            LatexHelpWindow.ShowLatexHelp();
        }

        private void ContactUsBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "意见反馈");
            FeedbackWindow feedbackWindow = new FeedbackWindow();
            feedbackWindow.ShowDialog();
        }

        private void HomePageBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "产品官网");
            Process.Start("https://product.vendor.example/index.html");
        }
        
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "关闭页面");
            this.Close();
        }

        private void HelpDocWindow_SaveDocToLocal(MapModel map)
        {
            // When no main window has been assigned, nothing is added to any file list.
            if (CurrentMainWindow != null)
            {
                MainWindow carrentWindow = CurrentMainWindow;
                // The event arrives on a worker thread from HelpDocWindow, so the file-list update
                // is marshalled to this window's dispatcher.
                this.Dispatcher.Invoke(new Action(() =>
                  {
                      carrentWindow.MainContentView.leftSplitView.fileListView.CreateTreeNodebyMaps(new List<MapModel>() { map });
                  }));
            }
        }

        private void TbUserAgreement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the user agreement page with the system's default handler for the link.
            Process.Start("https://www.vendor.example/protocol/protocol_cn.html");
        }

        private void TbPrivacyPolicy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://www.vendor.example/privacy_policy/policy_cn.html");
        }
    }
}
