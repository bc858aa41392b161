/*
 * Keeps at most one window per concrete type name in a static registry, creating it by reflection
 * on first show or after it has closed, and bringing it forward otherwise. ShowWindow looks up or
 * creates the instance and records its key on it; Display then either activates an open window or
 * marks it open, shows it and calls the OnShow hook. When a window closes, OnClosed marks it
 * closed, removes its registry entry by the recorded key, and can start a background memory clear.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using MM.UI.Commons.Util;

namespace RensaTro.View
{
    /// <summary>
    /// MMBaseWindow  MM系统窗体基类
    /// </summary>
    public class MMBaseWindow : Window
    {
        /// <summary>
        /// Keys are Type.Name without the namespace, and each key holds at most one window.
        /// </summary>
        private static Dictionary<string, MMBaseWindow> windows = new Dictionary<string, MMBaseWindow>();

        public bool MemoryShouldClearWhenClosed { get; set; } = true;
        /// <summary>
        /// Starts true, so the first Display on a new instance takes the Show branch.
        /// </summary>
        public bool IsClosed { get; private set; } = true;

        private string WindowTypeString { get; set; }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            IsClosed = true;

            // Removal happens only while this instance is registered. A window constructed
            // directly, without ShowWindow, has no WindowTypeString and is skipped here.
            if (windows.ContainsValue(this))
            {
                windows.Remove(WindowTypeString);
            }

            if (MemoryShouldClearWhenClosed)
            {
                // 尝试进行内存释放
                MemoryClear();
            }
        }

        public static void ShowWindow(Type type)
        {
            var typeName = type.Name;

            MMBaseWindow wnd;
            // A missing entry, a null entry or a closed window all lead to a fresh instance.
            if (!windows.TryGetValue(typeName, out wnd)
                || wnd == null
                || wnd.IsClosed
                )
            {
                // Activator.CreateInstance needs a public parameterless constructor on the type.
                wnd = Activator.CreateInstance(type) as MMBaseWindow;
                wnd.WindowTypeString = typeName;

                windows.Add(typeName, wnd);
            }

            wnd.Display();
        }

        public static void ShowWindow(string typeName)
        {
            // Type.GetType resolves a bare name only within the calling assembly or mscorlib;
            // other types need an assembly-qualified name.
            ShowWindow(Type.GetType(typeName));
        }

        protected virtual void OnShow()
        {
        }

        private void Display()
        {
            if (!IsClosed)
            {
                // 避免Window缩小时直接Show无法对前台激活的解决。
                if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
                Activate();
            }
            else
            {
                // Cleared before Show, so a ShowWindow call made while the window is being shown
                // reuses it.
                IsClosed = false;
                Show();

                OnShow();
            }
        }

        private void MemoryClear()
        {
            // Runs on a thread-pool thread and is not awaited, so closing does not wait for the
            // clear.
            Task.Run(() =>
            {
                Win32.ClearMemory();
            });
        }
        /// <summary>
        /// 判断鼠标在不在指定元素上
        /// </summary>
        public bool IsMouseInElement(System.Windows.Input.MouseEventArgs e, FrameworkElement fUI)
        {
            // The position is relative to fUI's top-left corner. Points on the edges count as
            // inside: X equal to 0 or to ActualWidth returns true.
            Point point = e.GetPosition(fUI);
            if (point.X < 0) return false;
            if (point.Y < 0) return false;
            if (point.X > fUI.ActualWidth) return false;
            if (point.Y > fUI.ActualHeight) return false;
            return true;
        }
    }
}
