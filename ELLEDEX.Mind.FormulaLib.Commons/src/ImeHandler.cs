using System;
using System.Collections.Generic;
using System.Text;
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 从输入法上下文读取合成中的文本、已确认的文本和候选列表
    /// </summary>
    public static class ImeHandler
    {
        /// <summary>
        /// Standard Win32 IMM flags. The lParam of a composition message says which parts are
        /// present.
        /// </summary>
        private const uint GCS_COMPSTR = 0x0008;
        private const uint GCS_COMPATTR = 0x0010;
        private const uint GCS_COMPCLAUSE = 0x0020;
        private const uint GCS_CURSORPOS = 0x0080;
        private const uint GCS_RESULTSTR = 0x0800;
        /// <summary>
        /// Attribute bytes for a clause under conversion. Either one marks the target clause.
        /// </summary>
        private const byte ATTR_TARGET_CONVERTED = 1;
        private const byte ATTR_TARGET_NOTCONVERTED = 3;

        public static int GetCandidateListCount(IntPtr hwnd)
        {
            // Every ImmGetContext in this class is paired with ImmReleaseContext before returning.
            IntPtr himc = APINative.ImmGetContext(hwnd);
            int count = 0;
            APINative.ImmGetCandidateListCount(himc, out count);
            APINative.ImmReleaseContext(hwnd, himc);
            return count;
        }

        public static bool GetResult(IntPtr hwnd, uint lParam, out string text)
        {
            text = string.Empty;
            // With no result flagged, the IME is not queried at all, and text stays empty.
            if ((lParam & GCS_RESULTSTR) == 0)
            {
                return false;
            }
            IntPtr himc = APINative.ImmGetContext(hwnd);
            text = GetString(himc, GCS_RESULTSTR);
            APINative.ImmReleaseContext(hwnd, himc);
            return true;
        }

        /// <summary>
        /// 合成中的文本；每个分句一条下划线，正在转换的分句加粗
        /// </summary>
        public static bool GetComposition(IntPtr hwnd, uint lParam, List<CompositionUnderline> underlines, ref int cursorPosition, out string text)
        {
            text = string.Empty;
            if ((lParam & GCS_COMPSTR) == 0)
            {
                return false;
            }
            IntPtr himc = APINative.ImmGetContext(hwnd);
            text = GetString(himc, GCS_COMPSTR);
            if ((lParam & GCS_CURSORPOS) != 0)
            {
                // With a null buffer, this index returns the caret offset in the composition
                // rather than a size.
                cursorPosition = APINative.ImmGetCompositionString(himc, GCS_CURSORPOS, null, 0);
            }
            if ((lParam & GCS_COMPCLAUSE) != 0 && underlines != null)
            {
                byte[] clauses = GetBytes(himc, GCS_COMPCLAUSE);
                // Without attribute data, no clause is drawn thick.
                byte[] attributes = (lParam & GCS_COMPATTR) != 0 ? GetBytes(himc, GCS_COMPATTR) : new byte[0];
                // Clause data is an array of 32-bit offsets, where each neighbouring pair bounds
                // one clause. Example: offsets 0, 3, 5 give ranges (0, 3) and (3, 2). The i + 8
                // bound stops before a lone last offset.
                for (int i = 0; i + 8 <= clauses.Length; i += 4)
                {
                    int start = BitConverter.ToInt32(clauses, i);
                    int end = BitConverter.ToInt32(clauses, i + 4);
                    // The length check keeps a short attribute array from being indexed past its
                    // end.
                    bool thick = start < attributes.Length &&
                        (attributes[start] == ATTR_TARGET_CONVERTED || attributes[start] == ATTR_TARGET_NOTCONVERTED);
                    underlines.Add(new CompositionUnderline(new Range(start, end - start), 0xFF000000, 0, thick));
                }
            }
            APINative.ImmReleaseContext(hwnd, himc);
            // An empty composition returns false even when underlines were added.
            return !string.IsNullOrEmpty(text);
        }

        private static byte[] GetBytes(IntPtr himc, uint index)
        {
            // A null buffer asks for the size in bytes. A negative result gives an empty array.
            int size = APINative.ImmGetCompositionString(himc, index, null, 0);
            byte[] buffer = new byte[Math.Max(size, 0)];
            if (size > 0)
            {
                APINative.ImmGetCompositionString(himc, index, buffer, size);
            }
            return buffer;
        }

        private static string GetString(IntPtr himc, uint index)
        {
            // IMM strings are UTF-16, so the byte count is twice the character count.
            return Encoding.Unicode.GetString(GetBytes(himc, index));
        }
    }
}
