// Stand-in for HandyControl's Dialog, IDialogResultable<T> and GetResultAsync: the content is shown
// as a modeless box centred over the active window until its CloseAction runs.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using HandyControl.Tools.Extension;

namespace HandyControl.Controls
{
    public class Dialog : ContentControl
    {
        private System.Windows.Window _host;

        public bool IsClosed { get; private set; }

        /// <summary>
        /// token names the container to cover; this stand-in always covers the active window.
        /// </summary>
        public static Dialog Show<T>(string token = "") where T : new()
        {
            var dialog = new Dialog { Content = new T() };
            var owner = Application.Current?.Windows.OfType<System.Windows.Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            dialog._host = new System.Windows.Window
            {
                Content = dialog,
                Owner = owner,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Background = Brushes.White,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
            dialog._host.Closed += (s, e) => dialog.IsClosed = true;
            dialog._host.Show();
            return dialog;
        }

        public void Close()
        {
            _host?.Close();
        }
    }
}

namespace HandyControl.Tools.Extension
{
    using HandyControl.Controls;

    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }

    public static class DialogExtension
    {
        /// <summary>
        /// Hands the content its CloseAction and completes with its Result once the dialog closes.
        /// </summary>
        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var source = new TaskCompletionSource<TResult>();
            var content = (dialog.Content as FrameworkElement)?.DataContext as IDialogResultable<TResult> ?? dialog.Content as IDialogResultable<TResult>;
            if (content == null || dialog.IsClosed)
            {
                source.TrySetResult(content != null ? content.Result : default);
                return source.Task;
            }
            content.CloseAction = () =>
            {
                dialog.Close();
                source.TrySetResult(content.Result);
            };
            return source.Task;
        }
    }
}
