/*
 * Collects a contact from a non-member feedback dialog, builds a one-line report with the days
 * since install, and sends it to two analytics services. It then records in config that feedback
 * was given and closes. Window_Closing stores the no-more-reminders choice on every close, whether
 * from Submit or the Close button.
 */
using System;
using System.ComponentModel;
using System.Windows;

using GoogleAnalysis.Shared;
using RensaTro.View.UserModule;
using ELLEDEX.Infrastructure;
using MM.UI.Commons.Tip;
using NetPowAnalysisUnite;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// OrdinaryUserFeedbackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrdinaryUserFeedbackWindow : Window
    {
        public OrdinaryUserFeedbackWindow()
        {
            this.InitializeComponent();
            try
            {
                // If setting the owner throws, the catch falls back to centring the window on the
                // screen.
                Owner = App.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            catch (Exception e)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        private string _usageTime;
        private string _submitContent;
        private string _contactInformation;

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace-only contact shows a prompt and returns, leaving the window
            // open with nothing sent.
            var contact = tb_ContactInformation.Text.Trim();
            if (String.IsNullOrWhiteSpace(contact))
            {
                MindMessageBox.ShowQuestion("提示","请输入联系方式", "确认");
                return;
            }
    
            // GetTimeGap turns the stored install time into a day count. A null or empty install
            // time skips the conversion and shows up as an empty count, for example "非会员(天)".
            var retentionTime = ConfigHelper.GetInstallTime();
            if (!string.IsNullOrEmpty(retentionTime))
            {
                retentionTime = Utils.GetTimeGap(retentionTime);
            }
            _usageTime = retentionTime;
            _submitContent = "非会员" + "(" + _usageTime + "天)" +
                          " 联系方式:" + contact;
            // The same text goes to both services before the feedback flag is written and the
            // window closes.
            AnalysisServices.SendDataBuriedPoint(_submitContent);

            NetPowAnalysisManager.ReportPageLoad(_submitContent);
            ConfigHelper.RecordFeedbackHasBeenGiven();
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (CB_NoMoreReminders.IsChecked == true)
            {
                ConfigHelper.RecordNoMoreFeedback();
            }
        }
    }
}
