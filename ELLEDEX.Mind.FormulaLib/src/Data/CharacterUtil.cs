namespace ELLEDEX.Mind.FormulaLib.Data
{
    /// <summary>
    /// 判断键入字符是否属于数学式（字母、数字、希腊字母、括号），以及全角运算符转半角
    /// </summary>
    public static class CharacterUtil
    {
        /// <summary>
        /// The two brace strings must keep matching positions, because FindLeftBraceByRight pairs a
        /// right brace with the left one at the same index.
        /// </summary>
        private const string LeftBraces = "([{";
        private const string RightBraces = ")]}";

        public static bool IsLetter(this char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        public static bool IsNum(this char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// 希腊字母
        /// </summary>
        public static bool IsGraceChar(this char c)
        {
            // The range runs from capital Alpha through small omega, so both cases count.
            return c >= '\u0391' && c <= '\u03C9';
        }

        public static bool IsLeftBrace(this char c)
        {
            return LeftBraces.IndexOf(c) >= 0;
        }

        public static bool IsRightBrace(this char c)
        {
            return RightBraces.IndexOf(c) >= 0;
        }

        public static bool IsBrace(this char c)
        {
            return c.IsLeftBrace() || c.IsRightBrace();
        }

        /// <summary>
        /// 与右括号配对的左括号；不是右括号时原样返回
        /// </summary>
        public static char FindLeftBraceByRight(this char c)
        {
            int index = RightBraces.IndexOf(c);
            return index >= 0 ? LeftBraces[index] : c;
        }

        /// <summary>
        /// 全角的运算符和标点（如 ＋ － ＝ （ ））转为半角，全角字母数字不变
        /// </summary>
        public static string ToDBCOperator(string text)
        {
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // The shift is computed for every character but used only when the range check
                // passes. For example, U+FF0B minus 0xFEE0 gives '+'.
                char half = (char)(chars[i] - 0xFEE0);
                // Full-width letters and digits are excluded here, so only operators and
                // punctuation are narrowed.
                if (chars[i] >= '\uFF01' && chars[i] <= '\uFF5E' && !half.IsLetter() && !half.IsNum())
                {
                    chars[i] = half;
                }
            }
            return new string(chars);
        }
    }
}
