using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MM.UI.Commons.Tip
{
    /// <summary>
    /// Kinds of notice. Callers use two sets of names; each old name shares its value.
    /// </summary>
    public enum MessageNoticeType
    {
        Information,
        Loading,
        Success,
        Error,
        Fail = Error,
        MessageNoticeTypeOfLoading = Loading,
        MessageNoticeTypeOfSuccess = Success,
        MessageNoticeTypeOfFailed = Error,
    }

    /// <summary>
    /// Small notices over the main window that do not take the focus. One shared notice shows
    /// progress (ShowNotice) and its outcome (CloseNotice); ShowInfo opens separate ones.
    /// </summary>
    public class MindMessageNotice
    {
        public delegate Point GetWindowPosHandler(Window win);

        public static readonly MindMessageNotice shareInstance = new MindMessageNotice();

        /// <summary>
        /// Asked for the shared notice's top-left corner; without a handler it is centred on the
        /// main window.
        /// </summary>
        public event GetWindowPosHandler GetWindowPos;

        private Window _notice;

        /// <summary>
        /// Shows message in the shared notice, replacing what it showed; it stays until HideNotice
        /// or CloseNotice.
        /// </summary>
        public static void ShowNotice(string message, MessageNoticeType type)
        {
            UIUtil.OnUIThread(() => shareInstance.Open(message, type));
        }

        /// <summary>
        /// Closes the shared notice after the given milliseconds.
        /// </summary>
        public static void HideNotice(int milliseconds)
        {
            UIUtil.OnUIThread(() => CloseAfter(shareInstance._notice, milliseconds));
        }

        /// <summary>
        /// Shows the outcome in the shared notice, then closes it after 1.5 s.
        /// </summary>
        public static void CloseNotice(string message, MessageNoticeType type)
        {
            UIUtil.OnUIThread(() => CloseAfter(shareInstance.Open(message, type), 1500));
        }

        /// <summary>
        /// Opens a separate notice with a heading and a message; the caller places and closes it.
        /// </summary>
        public static Window ShowInfo(string info, string message)
        {
            return CreateWindow(info, message, MessageNoticeType.Information);
        }

        private Window Open(string message, MessageNoticeType type)
        {
            _notice?.Close();
            _notice = CreateWindow(null, message, type);
            var position = GetWindowPos?.Invoke(_notice);
            if (position != null)
            {
                _notice.Left = position.Value.X;
                _notice.Top = position.Value.Y;
            }
            return _notice;
        }

        internal static void CloseAfter(Window window, int milliseconds)
        {
            if (window == null)
                return;
            bool closed = false;
            window.Closed += (s, e) => closed = true;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(1, milliseconds)) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                if (!closed)
                    window.Close();
            };
            timer.Start();
        }

        /// <summary>
        /// A shown notice window: an optional heading, then the message marked by its type.
        /// </summary>
        internal static Window CreateWindow(string heading, string message, MessageNoticeType? type)
        {
            var owner = UIUtil.ActiveOwner();
            var panel = new StackPanel();
            if (!string.IsNullOrEmpty(heading))
                panel.Children.Add(new TextBlock { Text = heading, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 4) });
            string mark = type == MessageNoticeType.Loading ? "⟳ " : type == MessageNoticeType.Success ? "✔ " : type == MessageNoticeType.Error ? "✖ " : "";
            panel.Children.Add(new TextBlock { Text = mark + message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            var window = new Window
            {
                Owner = owner,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = owner == null,
                Content = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0xDD, 0x33, 0x33, 0x33)),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(16, 10, 16, 10),
                    Child = panel,
                },
            };
            window.Show();
            // A fixed size lets callers centre the notice from Width and Height.
            window.SizeToContent = SizeToContent.Manual;
            window.Width = window.ActualWidth;
            window.Height = window.ActualHeight;
            return window;
        }
    }
}
