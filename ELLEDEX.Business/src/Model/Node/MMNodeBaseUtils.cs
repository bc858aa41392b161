/*
 * Converts node sizes and points to and from the "{x, y}" text form and to a "w × h" display form.
 * Both parsers share ParseNumbers, which strips braces and spaces, splits on the comma and reads
 * each part as a double in invariant culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace ELLEDEX.Business.Model.Node
{
    /// <summary>
    /// 节点存储字段的格式转换：点、尺寸按 "{x, y}" 形式存为字符串
    /// </summary>
    public static class MMNodeBaseUtils
    {
        /// <summary>
        /// 存储/上传用的尺寸字符串 "{宽, 高}"
        /// </summary>
        public static string KeyValuePairToSize(KeyValuePair<int, int> size)
        {
            return "{" + size.Key + ", " + size.Value + "}";
        }

        /// <summary>
        /// 显示用的尺寸 "宽 × 高"
        /// </summary>
        public static string SizeToString(KeyValuePair<int, int> size)
        {
            return size.Key + " × " + size.Value;
        }

        /// <summary>
        /// Text that does not parse gives default, a pair of zeros. Fractions are truncated by the
        /// cast, so "{12.7, 3}" gives 12 and 3.
        /// </summary>
        internal static KeyValuePair<int, int> SizeToKeyValuePair(string size)
        {
            var values = ParseNumbers(size);
            return values == null ? default(KeyValuePair<int, int>) : new KeyValuePair<int, int>((int)values[0], (int)values[1]);
        }

        internal static string PointToString(Point? point)
        {
            // Invariant culture keeps the decimal separator a dot, so the comma stays the only
            // separator ParseNumbers splits on. The doubled braces write literal braces, and a
            // null point gives null text.
            return point.HasValue ? string.Format(CultureInfo.InvariantCulture, "{{{0}, {1}}}", point.Value.X, point.Value.Y) : null;
        }

        internal static Point? StringToPoint(string point)
        {
            var values = ParseNumbers(point);
            return values == null ? (Point?)null : new Point(values[0], values[1]);
        }

        private static double[] ParseNumbers(string text)
        {
            // Null becomes empty and then fails the two-part check. Trim removes only outer braces
            // and spaces, so "{3, 4}" splits into "3" and " 4"; NumberStyles.Float accepts the
            // leading space.
            var parts = (text ?? "").Trim('{', '}', ' ').Split(',');
            if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
            {
                return new[] { x, y };
            }
            return null;
        }
    }
}
