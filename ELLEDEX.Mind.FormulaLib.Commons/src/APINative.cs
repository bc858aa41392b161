/*
 * Declares the Win32 calls and structs used to place the input method's candidate and composition
 * windows, drive the system caret and query a device context. Also lists the window messages and
 * candidate styles the editor handles. The structs use sequential layout so their fields marshal
 * to the native layouts in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 输入法（imm32）、系统光标与设备描述表（user32/gdi32）的 Win32 调用
    /// </summary>
    public static class APINative
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Same layout as POINT; it receives the status window position from ImmGetStatusWindowPos.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LPPOINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
        }

        /// <summary>
        /// dwStyle takes a CFS value, and dwIndex picks which candidate list the form applies to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CANDIDATEFORM
        {
            public int dwIndex;
            public uint dwStyle;
            public POINT ptCurrentPos;
            public RECT rcArea;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct COMPOSITIONFORM
        {
            public uint dwStyle;
            public POINT ptCurrentPos;
            public RECT rcArea;
        }

        /// <summary>
        /// A device context taken with GetDC must be handed back with ReleaseDC for the same window
        /// handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The caret belongs to the window passed here; SetCaretPos moves it in that window's
        /// client coordinates and DestroyCaret removes it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool CreateCaret(IntPtr hWnd, IntPtr hBitmap, int nWidth, int nHeight);

        [DllImport("user32.dll")]
        public static extern bool SetCaretPos(int x, int y);

        [DllImport("user32.dll")]
        public static extern bool DestroyCaret();

        /// <summary>
        /// Each context taken with ImmGetContext is paired with ImmReleaseContext for the same
        /// window.
        /// </summary>
        [DllImport("imm32.dll")]
        public static extern IntPtr ImmGetContext(IntPtr hWnd);

        [DllImport("imm32.dll")]
        public static extern bool ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);

        [DllImport("imm32.dll")]
        public static extern bool ImmGetOpenStatus(IntPtr hIMC);

        [DllImport("imm32.dll")]
        public static extern bool ImmSetCandidateWindow(IntPtr hIMC, ref CANDIDATEFORM lpCandidate);

        [DllImport("imm32.dll")]
        public static extern bool ImmSetCompositionWindow(IntPtr hIMC, ref COMPOSITIONFORM lpCompForm);

        [DllImport("imm32.dll")]
        public static extern bool ImmGetStatusWindowPos(IntPtr hIMC, out LPPOINT lpptPos);

        /// <summary>
        /// With the Unicode character set this binds to the wide variant, so the buffer receives
        /// UTF-16 bytes and the return value counts bytes. A zero buffer length asks for the size
        /// needed.
        /// </summary>
        [DllImport("imm32.dll", CharSet = CharSet.Unicode)]
        public static extern int ImmGetCompositionString(IntPtr hIMC, uint dwIndex, byte[] lpBuf, int dwBufLen);

        /// <summary>
        /// Returns the byte size needed for all candidate lists and writes the number of lists to
        /// lpdwListCount.
        /// </summary>
        [DllImport("imm32.dll", CharSet = CharSet.Unicode)]
        public static extern int ImmGetCandidateListCount(IntPtr hIMC, out int lpdwListCount);
    }

    /// <summary>
    /// 编辑器处理的窗口消息
    /// </summary>
    public enum WM
    {
        WM_KEYDOWN = 0x0100,
        WM_IME_STARTCOMPOSITION = 0x010D,
        WM_IME_ENDCOMPOSITION = 0x010E,
        WM_IME_COMPOSITION = 0x010F,
        WM_IME_SETCONTEXT = 0x0281
    }

    /// <summary>
    /// 候选窗口定位方式
    /// </summary>
    public enum CFS
    {
        CFS_CANDIDATEPOS = 0x0040,
        CFS_EXCLUDE = 0x0080
    }
}
