/*
 * Hosts five account panels (login, register, set password, forgot password, modify password) in
 * one draggable dialog and switches between them as a z-index stack. Push raises a panel above the
 * current top, and Pop sends the top one below the bottom. Panel events wired in
 * InitCallbackEvents drive these switches or close the window. A caller opens the window through
 * one of the Show methods, which push a starting panel and then block in ShowDialog. The Source
 * string given at construction is handed to the login and register panels whenever they are shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MM;
using MM.UI.Commons;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// Interaction logic for UserLoginWindow.xaml
    /// </summary>
    public partial class UserLoginWindow : Window
    {
        public delegate void UserLoginWindowDismissed();
        /// <summary>
        /// Raised only by OnLoginComplete and CloseBtn_Click, just before the window closes. The
        /// other close paths skip it.
        /// </summary>
        public UserLoginWindowDismissed OnUserPanelDismissed;

        /// <summary>
        /// Holds the five panels in a fixed order. The z-index searches scan this list, so on equal
        /// z-indices the earlier panel wins.
        /// </summary>
        private List<UserControl> userControls = new List<UserControl>();
        private string source = string.Empty;

        public UserLoginWindow(string Source)
        {
            InitializeComponent();

            UIUtil.SetOwnerToMainWindow(this);
            // DragMove throws unless the left button is down, hence the state check in the
            // handler.
            MouseLeftButtonDown += new MouseButtonEventHandler(UserLoginWindow_MouseLeftButtonDown);

            InitCallbackEvents();

            this.userControls.Add(this.loginPanel);
            this.userControls.Add(this.registerPanel);
            this.userControls.Add(this.setPwdPanel);
            this.userControls.Add(this.forgetPwdPanel);
            this.userControls.Add(this.modifyPwdPanel);
            this.source = Source;
        }

        void UserLoginWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void InitCallbackEvents()
        {
            loginPanel.OnLoginComplete += OnLoginComplete;
            loginPanel.OnForgetPwdHandler += OnForgetPwdHandler;
            loginPanel.OnRegisterEvent += LoginPanel_OnRegisterEvent;
            
            registerPanel.OnSetPwdHandler += OnSetPwdHandler;
            registerPanel.OnLoginEvent += RegisterPanel_OnLoginEvent;

            setPwdPanel.OnSetPwdComplete += OnSetPwdComplete;
            // The two OnReturnLogHandler overloads are bound by method group conversion, which
            // picks whichever one matches each event's delegate type.
            setPwdPanel.OnReturnLogin += OnReturnLogHandler;

            modifyPwdPanel.OnModifyPwdHandler += OnModifyPwdHandler;
            modifyPwdPanel.OnReturnLogHandler += OnReturnLogHandler;

            forgetPwdPanel.OnSetPwdHandler += OnSetPwdHandler;
            forgetPwdPanel.OnReturnLogHandler += OnReturnLogHandler;
        }

        #region Callback Events

        private void RegisterPanel_OnLoginEvent(string email)
        {
            this.Push(loginPanel);
            // The email is written in a queued dispatcher call, so it runs after Push has returned
            // and the panel is already visible.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.loginPanel.emailBox.Text = email;
            }));
        }

        private void LoginPanel_OnRegisterEvent(string email)
        {
            this.Push(registerPanel);
            // Source is set after Push, so register-panel code that runs inside Push would not see
            // it.
            this.registerPanel.Source = source;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.registerPanel.emailBox.Text = email;
            }));
        }

        private void OnLoginComplete()
        {
            if (null != OnUserPanelDismissed)
            {
                OnUserPanelDismissed();
            }

            this.Close();
        }

        private void OnSetPwdHandler()
        {
            Push(setPwdPanel);
        }

        private void OnSetPwdComplete()
        {
            this.Close();
        }

        private void OnModifyPwdHandler()
        {
            this.Close();
        }

        private void OnForgetPwdHandler(string email)
        {
            Push(forgetPwdPanel);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.forgetPwdPanel.emailBox.Text = email;
            }));
        }

        private void OnReturnLogHandler()
        {
            Push(loginPanel);
        }

        private void OnReturnLogHandler(string email)
        {
            Push(loginPanel);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.loginPanel.emailBox.Text = email;
            }));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ShowDialog blocks until the window closes. completeAction then runs on every close path,
        /// whether login succeeded or not.
        /// </summary>
        public void ShowLoginPanel(Action completeAction)
        {
            Push(loginPanel);
            this.ShowDialog();
            if(null != completeAction)
            {
                completeAction();
            }
        }

        public void ShowRegisterPanel()
        {
            Push(registerPanel);
            this.ShowDialog();
        }

        public void ShowModifyPwdPanel()
        {
            Push(modifyPwdPanel);
            this.ShowDialog();
        }

        #endregion

        #region UI Events

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            if(null != OnUserPanelDismissed)
            {
                OnUserPanelDismissed();
            }

            this.Close();
        }

        private void RegisterBtn_Click(object sender, RoutedEventArgs e)
        {
            Push(registerPanel);
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            Push(loginPanel);
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            Pop();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the panel with the highest z-index. The strict comparison keeps the first of
        /// equal panels, e.g. with z-indices 0,2,2,1,0 it returns the second panel (register).
        /// Returns null only if the list is empty.
        /// </summary>
        private UserControl FindMostTopControl()
        {
            UserControl topUserControl = null;
            foreach (UserControl userControl in userControls)
            {
                if (null == topUserControl)
                {
                    topUserControl = userControl;
                }
                else
                {
                    int topZIndex = Panel.GetZIndex(topUserControl);
                    int zIndex = Panel.GetZIndex(userControl);
                    if (topZIndex < zIndex)
                    {
                        topUserControl = userControl;
                    }
                }
            }
            return topUserControl;
        }

        /// <summary>
        /// The mirror of FindMostTopControl: it returns the lowest z-index and keeps the first of
        /// any ties.
        /// </summary>
        private UserControl FindMostBottomControl()
        {
            UserControl mostBottomUserControl = null;
            foreach (var userControl in userControls)
            {
                if (null == mostBottomUserControl)
                {
                    mostBottomUserControl = userControl;
                }
                else
                {
                    int mostBottomZIndex = Panel.GetZIndex(mostBottomUserControl);
                    int zIndex = Panel.GetZIndex(userControl);
                    if (mostBottomZIndex > zIndex)
                    {
                        mostBottomUserControl = userControl;
                    }
                }
            }
            return mostBottomUserControl;
        }

        /// <summary>
        /// Sends the current top panel to the back. For example, if the bottom z-index is 3, the
        /// top gets 2. A bottom of 0 or 1 clamps to 0, so the old top can tie with the bottom, and
        /// the list order then decides which panel comes up next.
        /// </summary>
        private void Pop()
        {
            UserControl topControl = FindMostTopControl();
            int nextIndex = Panel.GetZIndex(FindMostBottomControl());
            nextIndex = nextIndex - 1 > 0 ? nextIndex - 1 : 0;
            Panel.SetZIndex(topControl, nextIndex);
            topControl.Visibility = Visibility.Hidden;
            var target = FindMostTopControl();
            target.Visibility = Visibility.Visible;
            // Panels that become visible through Pop are refreshed the same way as in Push.
            if (target is LoginPanel)
            {
                loginPanel.UpdateUserInfo(source);
            }
            else if(target is ForgetPwdPanel)
            {
                forgetPwdPanel.UpdateUserInfo();
            }
            UpdateTitle();
        }

        private void Push(UserControl userControl)
        {
            // All five panels are hidden first, so only the pushed panel ends up visible, whatever
            // state earlier Pops left behind.
            forgetPwdPanel.Visibility = Visibility.Hidden;
            loginPanel.Visibility = Visibility.Hidden;
            modifyPwdPanel.Visibility = Visibility.Hidden;
            registerPanel.Visibility = Visibility.Hidden;
            setPwdPanel.Visibility = Visibility.Hidden;

            UserControl topControl = FindMostTopControl();
            int topIndex = Panel.GetZIndex(topControl);
            // For example, a top z-index of 4 gives the pushed panel 5, so the next
            // FindMostTopControl returns it, even if it is already the top.
            Panel.SetZIndex(userControl, topIndex + 1);
            topControl.Visibility = Visibility.Hidden;
            userControl.Visibility = Visibility.Visible;

            if (userControl is LoginPanel)
            {
                loginPanel.UpdateUserInfo(source);
            }
            else if (userControl is ForgetPwdPanel)
            {
                forgetPwdPanel.UpdateUserInfo();
            }

            // topControl is the panel that was on top before this push. The set-password panel
            // gets 0 when leaving register and 1 when leaving forgot-password, and nothing in
            // other cases.
            if(topControl is RegisterPanel)
            {
                setPwdPanel.UpdateUserInfo(0);
            }
            else if(topControl is ForgetPwdPanel)
            {
                setPwdPanel.UpdateUserInfo(1);
            }

            UpdateTitle();
        }
        #endregion

        private void UpdateTitle()
        {
             FindMostTopControl();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
