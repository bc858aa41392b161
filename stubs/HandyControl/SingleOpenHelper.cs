// Stand-in for HandyControl.Tools.SingleOpenHelper: keeps one open control per type; asking for a
// new one closes the popup window still showing the previous one.
using System;
using System.Collections.Generic;
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools
{
    public static class SingleOpenHelper
    {
        private static readonly Dictionary<Type, WeakReference<FrameworkElement>> Opened = new Dictionary<Type, WeakReference<FrameworkElement>>();

        public static T CreateControl<T>() where T : FrameworkElement, new()
        {
            if (Opened.TryGetValue(typeof(T), out var reference) && reference.TryGetTarget(out var previous))
                (System.Windows.Window.GetWindow(previous) as PopupWindow)?.Close();
            var created = new T();
            Opened[typeof(T)] = new WeakReference<FrameworkElement>(created);
            return created;
        }
    }
}
