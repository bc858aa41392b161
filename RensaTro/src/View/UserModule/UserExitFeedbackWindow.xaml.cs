/*
 * Exit-feedback dialog that asks for a good or poor rating and an optional contact. Submitting
 * with no rating closes with DialogResult true and sends nothing. With a rating, it builds a
 * report from the user category (new or existing, VIP or not), days since install, the rating and
 * the contact, and sends it to two analytics services. Only when a contact is given does it also
 * record the feedback flag and upload satisfaction data. Submit returns true and Cancel false, and
 * any close stores the no-more-reminders choice.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using GoogleAnalysis.Shared;
using RensaTro.View.UserModule;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure;
using MM.UI.Commons.Tip;
using NetPowAnalysisUnite;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// UserExitFeedbackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserExitFeedbackWindow : Window
    {
        private string _userType = "";
        /// <summary>
        /// The "0" default is always replaced in Submit_Click before the report is built.
        /// </summary>
        private string _usageTime = "0";
        private UserExperienceEnum _useExperience;
        /// <summary>
        /// Set once by the caller; it adds the "新用户" prefix to the user-type label.
        /// </summary>
        private bool _isNewUser;

        public UserExitFeedbackWindow(bool isNewUser)
        {
            this.InitializeComponent();
            try
            {
                Owner = App.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            catch (Exception e)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            this._isNewUser = isNewUser;
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            var contact = tb_ContactInformation.Text.Trim();
            // With neither option checked, the window closes as a submit without any report or
            // upload.
            if (Rb_GoodExperience.IsChecked != true && Rb_PoorExperience.IsChecked != true)
            {
                this.DialogResult = true;
                this.Close();
                return;
            }
            // The guard above ensures one option is checked, so Bad here means Poor was chosen.
            if (Rb_GoodExperience.IsChecked == true)
            {
                _useExperience = UserExperienceEnum.Good;
            }
            else
            {
                _useExperience = UserExperienceEnum.Bad;
            }
            // Four labels are possible; a new VIP gives "新用户-会员" and an existing non-VIP gives
            // "非会员".
            if (this._isNewUser)
            {
                if (User.Instance.IsVIP)
                {
                    _userType = "新用户-会员";
                }
                else
                {
                    _userType = "新用户-非会员";
                }
            }
            else
            {
                if (User.Instance.IsVIP)
                {
                    _userType = "会员";
                }
                else
                {
                    _userType = "非会员";
                }
            }
            var retentionTime = ConfigHelper.GetInstallTime();
            if (!string.IsNullOrEmpty(retentionTime))
            {
                retentionTime = Utils.GetTimeGap(retentionTime);
            }
            _usageTime = retentionTime;
            // If the gap is 12 and the contact is "abc", a non-VIP existing user gets "非会员 (12天)
            // 用户体验:" followed by the rating text, then " 联系方式:abc".
            var content = _userType + " (" + _usageTime + "天) " +
                          "用户体验:" + UserExperienceEnumString.ToString(this._useExperience) +
                          " 联系方式:" + contact;
            AnalysisServices.SendDataBuriedPoint(content);
            NetPowAnalysisManager.ReportPageLoad(content);
            var isGoodExperience = Rb_GoodExperience.IsChecked == true;
            // The report is sent even with an empty contact; only the feedback flag and
            // satisfaction upload require one.
            if (!string.IsNullOrWhiteSpace(contact))
            {
                ConfigHelper.RecordFeedbackHasBeenGiven();
                SelfBuiltWarehouseDataUpload.SatisfyDataUpload("思维导图", isGoodExperience, contact);

            }

            // True tells the ShowDialog caller this was a submit, whether or not a rating was
            // given.
            this.DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (CB_NoMoreReminders.IsChecked == true)
            {
                ConfigHelper.RecordNoMoreFeedback();
            }
        }

        /// <summary>
        /// Checking either rating relabels the exit button to the submit-and-exit text.
        /// </summary>
        private void Rb_Checked(object sender, RoutedEventArgs e)
        {
            if (Rb_PoorExperience.IsChecked != null || Rb_GoodExperience != null)
            {
                Btn_SignOut.Content = "提交并退出";
            }
        }
    }
}
