/*
 * Extension wrappers over Utils, so a color string or a brush converts in call syntax, as in
 * colorStr.BrushFromArgbStr(); Utils does the conversion.
 */
using System.Windows.Media;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 颜色字符串与画刷的互转（Utils 的扩展方法写法）
    /// </summary>
    public static class BrushExtension
    {
        public static SolidColorBrush BrushFromArgbStr(this string colorStr)
        {
            return Utils.BrushFromArgbStr(colorStr);
        }

        public static string BrushToRgbaStr(this Brush brush)
        {
            return Utils.BrushToRgbaStr(brush);
        }
    }
}
