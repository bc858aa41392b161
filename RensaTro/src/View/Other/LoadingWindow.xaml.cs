/*
 * Modal loading window that can be opened from a background thread and retitled from any thread;
 * IsClosed is true until it is shown and again after it closes.
 */
using MM.UI.Commons;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Other
{
    /// <summary>
    /// LoadingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public bool IsClosed { get; private set; } = true;
        public LoadingWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsClosed = true;
        }

        public void SetTitle(string title)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                descTb.Text = title;
            }); 
        }

        /// <summary>
        /// The new thread marshals back to the UI dispatcher to open the dialog and stays blocked
        /// in Invoke until it closes, so the caller returns at once.
        /// </summary>
        public void ShowAsynchronously()
        {
            Thread workThread = new Thread(new ThreadStart(RunTask));
            workThread.IsBackground = true;
            workThread.Start();
        }
        private void RunTask()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                IsClosed = false;
                ShowDialog();
            });
        }
    }
}
