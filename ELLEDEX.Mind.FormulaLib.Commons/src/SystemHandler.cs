/*
 * Reads the screen's horizontal or vertical DPI on every property access. Each read takes the
 * whole-screen device context, queries one device capability and releases the context again.
 */
using System;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    public static class SystemHandler
    {
        /// <summary>
        /// 获取分辨率
        /// </summary>
        public static int DpiX
        {
            get
            {
                var screenDc = APINative.GetDC(IntPtr.Zero);
                var dpiX = APINative.GetDeviceCaps(screenDc, 88);

                // The context is released before returning so that repeated reads do not keep
                // holding it.
                APINative.ReleaseDC(IntPtr.Zero, screenDc);
                return dpiX;
            }
        }

        public static int DpiY
        {
            get
            {
                var screenDc = APINative.GetDC(IntPtr.Zero);
                var dpiY = APINative.GetDeviceCaps(screenDc, 90);

                APINative.ReleaseDC(IntPtr.Zero, screenDc);
                return dpiY;
            }
        }
    }
}
