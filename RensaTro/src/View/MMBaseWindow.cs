/*
 * Keeps at most one open instance per window type name in a static dictionary. ShowWindow either
 * reuses the registered instance or creates a new one through reflection, then Display brings it
 * forward or shows it for the first time and calls the OnShow hook. OnClosed removes the instance
 * from the registry so the next ShowWindow call creates a fresh window, and can then run
 * Win32.ClearMemory on a background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MM.UI.Commons.Util;

namespace RensaTro.View
{
    /// <summary>
    /// 提供窗口类基本的属性和方法
    /// </summary>
    public class MMBaseWindow : Window
    {
        /// <summary>
        /// 是否在关闭时清理内存
        /// </summary>
        public bool MemoryShouldClearWhenClosed { get; set; } = true;

        /// <summary>
        /// 是否关闭
        /// </summary>
        public bool IsClosed { get; private set; } = true;

        /// <summary>
        /// Registry key given by ShowWindow; stays null for windows constructed directly, which are
        /// never in the registry.
        /// </summary>
        private string WindowTypeString { get; set; }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            IsClosed = true;
            // Checks by instance, so a window that was never registered leaves any other window
            // stored under a matching key alone.
            if(windows.ContainsValue(this))
            {
                windows.Remove(WindowTypeString);
            }

            if(MemoryShouldClearWhenClosed)
            {
                MemoryClear();
            }
        }

        /// <summary>
        /// 全局的已显示窗口实例
        /// </summary>
        private static Dictionary<string,MMBaseWindow> windows = new Dictionary<string, MMBaseWindow>();

        /// <summary>
        /// 显示指定类型的窗口
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Window ShowWindow(Type type)
        {
            string key = type.Name;
            // A missing entry, a null entry or a closed entry all lead to a new instance; an open
            // entry is reused as it is.
            if (!windows.TryGetValue(key,out var window) || null == window || window.IsClosed)
            {
                // The type must derive from MMBaseWindow and have a public parameterless
                // constructor for the key assignment below to work.
                window = Activator.CreateInstance(type) as MMBaseWindow;

                window.WindowTypeString = key;
                windows.Add(key, window);
            }

            window.Display();
            return window;
        }

        /// <summary>
        /// 显示指定类型的窗口
        /// </summary>
        /// <param name="typeName"></param>
        public static void ShowWindow(string typeName)
        {
            // The name must be one Type.GetType can resolve.
            ShowWindow(Type.GetType(typeName));
        }

        /// <summary>
        /// 在显示时的回调
        /// </summary>
        protected virtual void OnShow()
        {

        }

        /// <summary>
        /// 显示
        /// </summary>
        private void Display()
        {
            // IsClosed starts true, so the first Display of a new instance takes the Show branch
            // and OnShow runs once per opening.
            if (!IsClosed)
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                Activate();
            }
            else 
            {
                IsClosed = false;
                Show();
                OnShow();
            }
        }

        private void MemoryClear()
        {
            Task.Run(() =>
            {
                Win32.ClearMemory();
            });
        }

        public bool IsMouseInElement(MouseEventArgs e, FrameworkElement fUI)
        {
            Point p = e.GetPosition(fUI);
            // Point is relative to the element's top-left corner; both edges count as inside, e.g.
            // (0, ActualHeight) returns true.
            if (p.X < 0) return false;
            if (p.Y < 0) return false;
            if (p.X > fUI.ActualWidth) return false;
            if (p.Y > fUI.ActualHeight) return false;
            return true;
        }
    }
}
