/*
 * Collects a feedback message and a contact email, checks both, and sends them with the
 * application name and edition to the server, logging each step to the tracker under one page tag.
 * The submit button is enabled only while both text boxes are non-empty, and this is recomputed on
 * every text change. The stricter checks (whitespace only, email format) run only at click time
 * and show a red tip in the inline text block. A server reply of exactly "200" counts as success
 * and closes the window; any other reply or an exception shows the failure box and leaves the
 * window open for a retry.
 */
using GoogleAnalysis.Shared;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.Help
{
    /// <summary>
    /// FeedbackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackWindow
    {
        /// <summary>
        /// Page name shared by the enter, exit and button tracking calls, so all events from this
        /// window group under one key.
        /// </summary>
        private static string TAG = "联系我们";

        /// <summary>
        /// 构造函数
        /// </summary>
        public FeedbackWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            // Starts disabled; UpdateCommitBtnState turns it on once both boxes hold text, and the
            // tip line stays hidden until ShowMessage reports a validation error.
            commitBtn.IsEnabled = false;
            tipsTextBlock.Visibility = Visibility.Collapsed;
            // Pre-fills the contact box with the signed-in user's email when one is known; setting
            // Text here can raise ContactBox_TextChanged and so recompute the button state.
            string content = User.Instance.Email;
            if (!string.IsNullOrEmpty(content))
            {
                contactBox.Text = content;
            }

            // Enter and exit tracking are tied to Loaded and Closed so each shown window logs one
            // visit.
            this.Loaded += MainWindow_Loaded; ;
            this.Closed += MainWindow_Closed;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageEnter(TAG);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            TrackManager.Instance.PageExist(TAG);
        }

        /// <summary>
        /// 提交按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommitBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.PageButton(TAG, "提交");
            string content = feedbackBox.Text, contactContent = contactBox.Text;
            // IsNullOrWhiteSpace already covers the empty case; a message of only spaces is
            // rejected here even though it was enough to enable the button.
            if (string.IsNullOrEmpty(content) || string.IsNullOrWhiteSpace(content))
            {
                ShowMessage("反馈信息不能为空噢！", 0);
                return;
            }
            if (string.IsNullOrEmpty(contactContent) || string.IsNullOrWhiteSpace(contactContent))
            {
                ShowMessage("联系方式不能为空噢！", 0);
                return;
            }
            // The contact must pass the mail-format check, so a value that is not an email address
            // is rejected even though any non-empty text enables submit.
            if (!Utils.IsMailFormat(contactContent))
            {
                ShowMessage("邮箱格式错误，请重新输入噢！", 0);
                return;
            }

            try
            {
                string editionName = Utils.GetApplicationName();
                string edition = Utils.GetEdition();

                // The send runs synchronously on the UI thread, so the window does not respond
                // until the server replies or the call throws.
                string result = ServerSessionUtil.SendFeedBack2Server(content, contactContent, editionName, edition);
                // Only the exact string "200" is success; null, empty or any other text takes the
                // failure branch.
                if (!string.IsNullOrEmpty(result) && result.Equals("200"))
                {
                    TrackManager.Instance.PageButton(TAG, "提交成功");
                    MMMessageBox.Show(LanguageHelper.GetValue("FeedbackSubmittedSuccess"), 1500);
                    Close();
                    return;
                }
                else
                {
                    TrackManager.Instance.PageButton(TAG, "提交失败1");
                    MMMessageBox.Show(LanguageHelper.GetValue("FeedbackSubmittedFail"), 1500);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the name or edition lookup or from the send show the same
                // failure message as a non-200 reply and are logged; a separate tracking label
                // tells the two apart.
                TrackManager.Instance.PageButton(TAG, "提交失败2");
                MMMessageBox.Show(LanguageHelper.GetValue("FeedbackSubmittedFail"), 1500);
                Logger.LogException("提交意见反馈时出错！", ex);
                return;
            }


        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <returns></returns>
        private string GetEdition()
        {
            // Reads the version of the executing assembly and formats it as its dot-separated
            // component string.
            Assembly asm = Assembly.GetExecutingAssembly();
            return asm.GetName().Version.ToString();
        }

        private void OfficialWebsiteLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the product site with the system's default handler for the link.
            Process.Start("https://product.vendor.example/index.html");
        }


        /// <summary>
        /// 更新提交按钮状态
        /// </summary>
        private void UpdateCommitBtnState()
        {
            // Any edit clears a previous validation tip, since that tip may no longer apply.
            tipsTextBlock.Visibility = Visibility.Collapsed;
            string content = feedbackBox.Text, contactContent = contactBox.Text;
            // Only emptiness is checked here; whitespace and email format are checked only when
            // the button is clicked.
            if (!string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(contactContent))
            {
                commitBtn.IsEnabled = true;
            }
            else
            {
                commitBtn.IsEnabled = false;
            }
        }

        private void ContactBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCommitBtnState();
        }

        private void FeedbackBox_TextChanged(object sender, RoutedEventArgs e)
        {
            UpdateCommitBtnState();
        }

        /// <summary>
        /// 新消息提示
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageType">0为错误提示，1位正确提示</param>
        private void ShowMessage(string message, int messageType)
        {
            tipsTextBlock.Visibility = Visibility.Visible;
            tipsTextBlock.Text = message;
            // Type 0 paints the tip red; every other value, including 1, paints it green.
            if (messageType == 0)
            {
                tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                tipsTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);
            }
        }
    }
}
