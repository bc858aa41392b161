/*
 * Collects a contact detail from a VIP user and sends it, with the number of days since install,
 * to two analytics services. It also records in config that feedback was given or should not be
 * asked for again.
 */
using NetPowAnalysisUnite;
using System;
using System.Windows;
using System.Windows.Controls;
using GoogleAnalysis.Shared;
using ELLEDEX.Infrastructure;
using MM.UI.Commons.Tip;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// Interaction logic for VipUserFeedbackWindow.xaml
    /// </summary>
    public partial class VipUserFeedbackWindow : Window
    {
        private string _submitContent = string.Empty;
        private string _usageTime = string.Empty;
        public VipUserFeedbackWindow()
        {
            InitializeComponent();

            // If assigning the main window as owner throws, the window is centered on screen
            // instead of on its owner.
            try
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            catch (Exception)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            // Submission stops here with a message box if the contact field is blank or only
            // whitespace.
            if (string.IsNullOrWhiteSpace(tb_ContactInformation.Text.Trim()))
            {
                MindMessageBox.ShowQuestion("提示", "请输入联系方式", "确认", null, null); 
                return;
            }

            string vipUseTime = ConfigHelper.GetInstallTime();
            if (!string.IsNullOrEmpty(vipUseTime))
            {
                // The install time is only converted when present. When it is empty, the text
                // becomes "会员(天)" with no number.
                vipUseTime = Utils.GetTimeGap(vipUseTime);
            }
            _usageTime = vipUseTime;
            _submitContent = "会员(" + _usageTime + "天) 联系方式: " + tb_ContactInformation.Text.Trim();
            AnalysisServices.SendDataBuriedPoint(_submitContent);
            NetPowAnalysisManager.ReportPageLoad(_submitContent);
            ConfigHelper.RecordFeedbackHasBeenGiven();
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on every close, including after Submit, so a checked box is recorded on both paths.
        /// IsChecked is nullable, and null counts as unchecked.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CB_NoMoreReminders.IsChecked == true)
            {
                ConfigHelper.RecordNoMoreFeedback();
            }
        }
    }
}
