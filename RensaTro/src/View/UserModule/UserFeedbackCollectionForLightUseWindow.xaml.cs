/*
 * Runs a feedback dialog. On submit, the first checked reason is uploaded with the text from its
 * box and the window closes. With "other" checked and its box blank, the window closes without
 * uploading. With nothing checked, a prompt appears and the window stays open.
 */
using ELLEDEX.IncidentReporting;
using MM.UI.Commons.Tip;
using System.Windows;
using System.Windows.Input;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// UserFeedbackCollectionForLightUseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserFeedbackCollectionForLightUseWindow : Window
    {
        /// <summary>
        /// WPF does not accept an owner window that has not been shown, so the dialog is attached
        /// to the main window only when it is loaded. Otherwise it centres on the screen.
        /// </summary>
        public UserFeedbackCollectionForLightUseWindow()
        {
            InitializeComponent();
            if (Application.Current.MainWindow.IsLoaded)
            {
                this.Owner = Application.Current.MainWindow;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        #region 无标题拖动

        /// <summary>
        /// Lets the user move the untitled window by dragging this border. DragMove must be called
        /// while the left button is pressed.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion

        /// <summary>
        /// Reasons are checked in order and the first checked one wins. The "other" branch sends
        /// trimmed text under a fixed label. The other branches send the radio button's caption
        /// with the untrimmed box text, and the last reason sends fixed detail text.
        /// </summary>
        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            if (RB_OtherFeedback.IsChecked == true)
            {
                if (TB_OtherReasons.Text.Trim().Length > 0)
                {
                    SelfBuiltWarehouseDataUpload.UserFeedbackCollectionForLightUseDataUpload("其他", TB_OtherReasons.Text.Trim());
                    this.Close();
                }
                else
                {
                    this.Close();
                }
                return;
            }
            else if (RB_ExistingProblems.IsChecked == true)
            {
                SelfBuiltWarehouseDataUpload.UserFeedbackCollectionForLightUseDataUpload(RB_ExistingProblems.Content.ToString(), TB_ExistingProblems.Text.ToString());
            }
            else if (RB_Unwanted.IsChecked == true)
            {
                SelfBuiltWarehouseDataUpload.UserFeedbackCollectionForLightUseDataUpload(RB_Unwanted.Content.ToString(), TB_Unwanted.Text.ToString());
            }
            else if (RB_NoOperation.IsChecked == true)
            {
                SelfBuiltWarehouseDataUpload.UserFeedbackCollectionForLightUseDataUpload(RB_NoOperation.Content.ToString(), TB_NoOperation.Text.ToString());
            }
            else if (RB_NotEffective.IsChecked == true)
            {
                SelfBuiltWarehouseDataUpload.UserFeedbackCollectionForLightUseDataUpload(RB_NotEffective.Content.ToString(), TB_NotEffective.Text.ToString());
            }
            else if (RB_CompleteProduction.IsChecked == true)
            {
                SelfBuiltWarehouseDataUpload.UserFeedbackCollectionForLightUseDataUpload(RB_CompleteProduction.Content.ToString(), "无");
            }
            else
            {
                // The window stays open so the user can pick a reason.
                MindMessageBox.ShowQuestion("提示", "请勾选一项", "确定", null, null);
                return;
            }
            this.Close();
        }
    }
}
