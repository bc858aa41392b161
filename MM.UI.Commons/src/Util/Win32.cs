/*
 * Declares native entry points as P/Invoke externs that callers invoke directly, plus one managed
 * wrapper, ClearMemory, which pairs a full garbage collection with a working-set trim.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MM.UI.Commons.Util
{
    /// <summary>
    /// The Windows calls the app makes for hot keys, the clipboard chain, the cursor and memory.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Flags lets the values be combined with |; for example, MOD_CONTROL | MOD_SHIFT gives 6,
        /// which RegisterHotKey receives as its modifiers argument.
        /// </summary>
        [Flags]
        public enum KeyModifiers
        {
            None = 0,
            MOD_ALT = 1,
            MOD_CONTROL = 2,
            MOD_SHIFT = 4,
            MOD_WIN = 8,
        }

        /// <summary>
        /// Sequential layout keeps X before Y as two 32-bit ints, matching the native POINT that
        /// GetCursorPos fills in by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref POINT point);

        /// <summary>
        /// SetLastError lets a caller read the Win32 error through Marshal.GetLastWin32Error after
        /// a false return, such as when the key combination is already registered.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers modifiers, int vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern short GlobalAddAtom(string name);

        /// <summary>
        /// Returns the next window in the viewer chain, which the caller has to keep in order to
        /// pass clipboard messages on with SendMessage.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Passing -1 for both sizes asks Windows to remove as many pages as it can from the
        /// process's working set.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, int minimumSize, int maximumSize);

        /// <summary>
        /// Collects garbage, then lets Windows trim the process's working set.
        /// </summary>
        public static void ClearMemory()
        {
            GC.Collect();
            // Waiting for finalizers lets the objects they release be freed before the trim.
            GC.WaitForPendingFinalizers();
            // The trim is only attempted on NT-based Windows.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
        }
    }
}
