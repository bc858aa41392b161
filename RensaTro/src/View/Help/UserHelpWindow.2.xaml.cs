/*
 * A help window that shows the version, can be dragged by its panel, and opens the share,
 * feedback, homepage and LaTeX help actions. Clicks on the version text are counted, and a
 * one-second timer, started by a multi-click, resets the count after a full tick with no new
 * click. Hints appear at 5, 8 and 9 clicks. At 10, a static flag is set and
 * SyncRecordEnabledStatusUpdated is published with true through the shared event aggregator.
 * Because the flag is static, every later window instance refuses more clicks.
 */
using RensaTro.View.Formula;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using MM.UI.Commons;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace RensaTro.View.Help
{
    /// <summary>
    /// 用户帮助窗口
    /// </summary>
    public partial class UserHelpWindow:MMBaseWindow
    {
        private System.Windows.Threading.DispatcherTimer timer;

        /// <summary>
        /// oldClickCount holds the count seen at the last tick; comparing it with clickCount shows
        /// whether any click arrived in the past second.
        /// </summary>
        private int oldClickCount = 0;
        private int clickCount = 0;

        /// <summary>
        /// Static, so it survives closing this window and applies to every instance in the process.
        /// </summary>
        private static bool syncRecordEntryOpened = false;

        public UserHelpWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            string version = Utils.GetEdition();
            versionBlock.Text = string.Format("版本 {0}",version);
            // Only the left button drags the window.
            helpStack.MouseDown += (s,e) => 
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    this.DragMove();
                }
            };

            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += Timer_Tick;
            versionBlock.MouseLeftButtonDown += VersionBlock_MouseLeftButtonDown;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // For example, a count of 4 against an old value of 2 keeps the streak and stores 4;
            // if the next tick still sees 4, both reset to 0 and the timer stops.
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

        private void VersionBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (syncRecordEntryOpened)
            {
                MMMessageBox.Show("自动同步调试入口已打开，不要再点了哦！");
                return;
            }

            clickCount = clickCount + 1;
            // The timer starts only on a double or faster click; slow single clicks still add to
            // the count, and nothing resets them until a timer is running.
            if (e.ClickCount > 1)
            {
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }
            }

            if (clickCount == 5)
            {
                MMMessageBox.Show("连击十次可以开启自动同步调试入口哦！");
            }
            else if (clickCount > 7 && clickCount < 10)
            {
                // For example, 8 clicks gives 2 and 9 gives 1.
                int remainingClickCount = 10 - clickCount;
                MMMessageBox.Show($"还需连击{remainingClickCount}次便开启自动同步调试入口！");
            }
            else if (clickCount == 10)
            {
                // Set before publishing so that any later click gets the already-opened message
                // instead.
                syncRecordEntryOpened = true;
                MMMessageBox.Show("已成功开启自动同步调试入口！");
                //如果连击十次则打开自动同步记录调试入口
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SyncRecordEnabledStatusUpdated>().Publish(true);
            }
        }

        public void ShowUserHelp() {
            // Looks up the window by its full type name, so the string must match this class's
            // namespace and name.
            MMBaseWindow.ShowWindow(Type.GetType("RensaTro.View.Help.UserHelpWindow"));
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <returns></returns>
        private string GetEdition()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void ShareBtn_Click(object sender, RoutedEventArgs e)
        {
            // Copies the homepage link so the user can paste it elsewhere.
            Clipboard.SetText("https://www.rensatro.example/index.html");
            MMMessageBox.Show("分享链接已复制到剪切板!");
        }

        private void ContactUsBtn_Click(object sender, RoutedEventArgs e)
        {
            FeedbackWindow window = new FeedbackWindow();            
            // Modal: blocks until the feedback window is closed.
            window.ShowDialog();
        }

        private void HomePageBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.rensatro.example/index.html");            
        }

        private void CheckVersionBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void LatexHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            LatexHelpWindow.ShowLatexHelp();            
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
