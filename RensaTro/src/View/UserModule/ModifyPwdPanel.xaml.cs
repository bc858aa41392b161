/*
 * Runs the change-password form. The confirm button is enabled only while the old password and
 * both new-password boxes are non-empty. A click checks that the two new entries match and fit a
 * 6–16 character pattern of letters, digits and underscore. The old and new passwords are then set
 * on User.Instance and ServerHelp.ChangePassword is called synchronously. Its status code is
 * turned into an inline tip, or into OnModifyPwdHandler on success. The return link invokes
 * OnReturnLogHandler so the host can switch back to the login view.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons;

namespace RensaTro.View.UserModule
{
    public partial class ModifyPwdPanel : UserControl
    {
        public ModifyPwdPanel()
        {
            InitializeComponent();
            InitConfiguration();
        }

        /// <summary>
        /// The confirm button starts disabled because all three boxes are empty.
        /// </summary>
        private void InitConfiguration()
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            confirmBtn.IsEnabled = false;
            oldPwdBox.PasswordChanged += OldPwdBox_PasswordChanged;
            newPwdBox1.PasswordChanged += NewPwdBox1_PasswordChanged;
            newPwdBox2.PasswordChanged += NewPwdBox2_PasswordChanged;
        }

        /// <summary>
        /// All three box handlers share this logic: any edit hides the tip and recomputes the
        /// enabled state, so change them together.
        /// </summary>
        private void OldPwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            string oldPwd = oldPwdBox.Password;
            string newPwd1 = newPwdBox1.Password;
            string newPwd2 = newPwdBox2.Password;

            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
            {
                confirmBtn.IsEnabled = true;
                confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                confirmBtn.IsEnabled = false;
                confirmBtn.BorderThickness = new Thickness(1);
            }
        }

        private void NewPwdBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            string oldPwd = oldPwdBox.Password;
            string newPwd1 = newPwdBox1.Password;
            string newPwd2 = newPwdBox2.Password;

            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
            {
                confirmBtn.IsEnabled = true;
                confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                confirmBtn.IsEnabled = false;
                confirmBtn.BorderThickness = new Thickness(1);
            }
        }

        private void NewPwdBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tipsTextBlock.Visibility = Visibility.Collapsed;
            string oldPwd = oldPwdBox.Password;
            string newPwd1 = newPwdBox1.Password;
            string newPwd2 = newPwdBox2.Password;

            if (!string.IsNullOrEmpty(oldPwd) && !string.IsNullOrEmpty(newPwd1) && !string.IsNullOrEmpty(newPwd2))
            {
                confirmBtn.IsEnabled = true;
                confirmBtn.BorderThickness = new Thickness(0);
            }
            else
            {
                confirmBtn.IsEnabled = false;
                confirmBtn.BorderThickness = new Thickness(1);
            }
        }
        /// <summary>
        /// The match check runs before the pattern check, so "abc" against "abd" shows the re-enter
        /// message, not the illegal-password one.
        /// </summary>
        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            string oldPwd = oldPwdBox.Password;
            string newPwd1 = newPwdBox1.Password;
            string newPwd2 = newPwdBox2.Password;

            if (!newPwd1.Equals(newPwd2))
            {
                ShowMessage(LanguageHelper.GetValue("PleaseReEnterPasswords"), 0);
                return;
            }
            else
            {
                // "pass_123" passes with 8 allowed characters. "pass-123" fails because of the
                // hyphen, and "abc12" fails because it has only 5 characters.
                if (!Regex.IsMatch(newPwd2, @"^[A-Za-z_0-9]{6,16}$"))
                {
                    ShowMessage(LanguageHelper.GetValue("IllegalPassword"), 0);
                }
                else
                {
                    // These values stay on User.Instance even when the server call fails; nothing
                    // reverts them.
                    User.Instance.oldPassword = oldPwd;
                    User.Instance.Password = newPwd1;

                    ServerHelp sh = new ServerHelp();
                    string state = string.Empty;
                    // Runs on the UI thread, so the window waits until the call returns. The
                    // status comes back through ref, and an empty result is treated as failure.
                    sh.ChangePassword(ref state);

                    // 200 means success, 201 asks to re-enter the email, 202 means the old
                    // password is wrong and 203 means the email is not registered. Any other code
                    // fails generically.
                    if (!string.IsNullOrEmpty(state))
                    {
                        if (state.Equals("200"))
                        {
                            MMMessageBox.Show(LanguageHelper.GetValue("PasswordModifySuccess"), 1500);
                            User.Instance.isOnline = true;
                            OnModifyPwdHandler?.Invoke();
                        }
                        else if (state.Equals("201"))
                        {
                            ShowMessage(LanguageHelper.GetValue("PleaseReEnterEmail"), 0);
                        }
                        else if (state.Equals("202"))
                        {
                            ShowMessage(LanguageHelper.GetValue("OldPasswordsWrong"), 0);
                        }
                        else if (state.Equals("203"))
                        {
                            ShowMessage(LanguageHelper.GetValue("EmailNotRegistered"), 0);
                        }
                        else
                        {
                            ShowMessage(LanguageHelper.GetValue("PasswordChangeFailed"), 0);
                        }
                    }
                    else
                    {
                        ShowMessage(LanguageHelper.GetValue("PasswordChangeFailed"), 0);
                    }
                }
            }
        }


        public delegate void ModifyPwdHandler();

        public ModifyPwdHandler OnModifyPwdHandler;

        /// <summary>
        /// Reuses the ModifyPwdHandler type for the return-to-login link.
        /// </summary>
        public ModifyPwdHandler OnReturnLogHandler;

        /// <summary>
        /// Type 0 shows red and any other value shows green. Every call here passes 0.
        /// </summary>
        private void ShowMessage(string message, int messageType)
        {
            tipsTextBlock.Visibility = Visibility.Visible;
            tipsTextBlock.Text = message;
            if (messageType == 0)
            {
                tipsTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                tipsTextBlock.Foreground = new SolidColorBrush(Colors.Green);
            }
        }

        private void ReturnLog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnReturnLogHandler?.Invoke();
        }
    }
}
