/*
 * Shows an error message with a retry button and forwards each click to RetryHandler subscribers;
 * with no subscriber, the click does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Cloud
{
    /// <summary>
    /// ErrorRetryPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorRetryPanel : UserControl
    {
        public delegate void RetryEvent();
        public event RetryEvent RetryHandler;
        public ErrorRetryPanel()
        {
            InitializeComponent();
        }
        public string ErrorMessage
        {
            // Write-only; the update is dispatched to the panel's thread so it can be set from any
            // thread, and a null or empty value clears the label.
            set
            {
                this.Dispatcher.Invoke(() => 
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        titleLabel.Content = value;
                    }
                    else
                    {
                        titleLabel.Content =  "";
                    }
                });
            }
        }

        private void RetryBtn_Click(object sender, RoutedEventArgs e)
        {
            RetryHandler?.Invoke();
        }
    }
}
