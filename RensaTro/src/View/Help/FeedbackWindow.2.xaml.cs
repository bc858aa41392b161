/*
 * A feedback dialog, owned by the main window, that collects a message and a contact email and
 * sends them to the server. The commit button is enabled only while both boxes hold text, and it
 * is rechecked on each edit, which also hides any earlier tip. On commit, blank fields and a
 * contact that is not an email are rejected with a red tip. Otherwise the message is sent with the
 * application name and version. A "200" reply closes the window, and any other reply or an
 * exception shows a failure message.
 */
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons;
using System;
using System.Windows;

using System.Windows.Controls;

using System.Windows.Media;

namespace RensaTro.View.Help
{
    /// <summary>
    ///  意见反馈
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        public FeedbackWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);

            // Stays disabled until a text change runs UpdateCommitBtnState.
            commitBtn.IsEnabled = false;
            tipsTextBlock.Visibility = Visibility.Hidden;

            // Prefills the contact box with the signed-in user's email when one exists.
            string _email = User.Instance.Email;
            if (!string.IsNullOrEmpty(_email))
            {
                contactBox.Text = _email;
            }
        }

        private void CommitBtn_Click(object sender, RoutedEventArgs e)
        {
            string _feedback = feedbackBox.Text;
            string _contact= contactBox.Text;

            // Whitespace-only text still enables the button, because the enable check tests only
            // for empty, so it is rejected here.
            if (string.IsNullOrEmpty(_feedback) || string.IsNullOrWhiteSpace(_feedback))
            {
                ShowMessage("反馈信息不能为空噢！", 0);
                return;
            }

            if (string.IsNullOrEmpty(_contact) || string.IsNullOrWhiteSpace(_contact))
            {
                ShowMessage("联系方式不能为空噢！", 0);
                return;
            }

            //检查联系方式的格式
            if (!Utils.IsMailFormat(_contact))
            {
                // The contact must pass Utils.IsMailFormat, so only an email address is accepted.
                ShowMessage("邮箱格式错误，请重新输入噢！", 0);
                return;
            }

            try
            {
                string _app = Utils.GetApplicationName();
                string _version = Utils.GetEdition();
                string _response = ServerSessionUtil.SendFeedBack2Server(_feedback, _contact,_app,_version);
                // Only the exact reply "200" counts as success; null, empty or any other reply
                // leaves the window open so the user can retry.
                if (!string.IsNullOrEmpty(_response) && _response.Equals("200"))
                {
                    MMMessageBox.Show("反馈提交成功!");
                    this.Close();
                }
                else
                {
                    MMMessageBox.Show("提交失败，请稍后重试！");
                }
            }
            catch (Exception ex)
            {
                // An exception shows the same message as a failed reply and is also logged.
                MMMessageBox.Show("提交失败，请稍后重试！");

                Logger.LogException("提交意见反馈时出错！", ex);
            }
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <returns></returns>
        private string GetEdition() {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void OfficialWebsiteLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.rensatro.example/index.html");
        }

        private void UpdateCommitBtnState()
        {
            // Any edit clears an error shown by an earlier commit.
            tipsTextBlock.Visibility = Visibility.Hidden;

            string _feedback = feedbackBox.Text;
            string _contact = contactBox.Text;
            if (!string.IsNullOrEmpty(_feedback) &&
                !string.IsNullOrEmpty(_contact))
            {
                commitBtn.IsEnabled = true;
            }
            else {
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

        private void ShowMessage(string message, int messageType)
        {
            tipsTextBlock.Visibility = Visibility.Visible;
            tipsTextBlock.Text = message;
            // 0 shows the message in red as an error; any other value shows it in green.
            if (messageType == 0) {
                tipsTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
            else {
                tipsTextBlock.Foreground = new SolidColorBrush(Colors.Green);
            }
        }
    }
}
