/*
 * Converts between WPF Color values and "#"-prefixed hex strings in two byte orders,
 * red-green-blue-alpha and alpha-red-green-blue. The two parsers choose a branch by string length
 * and read each channel with HexToByte. Anything else goes to WPF's ColorConverter. They return
 * Colors.Black on empty input or on any failure they catch. The two formatters build the string
 * from IntToHex, so each channel comes out as two lowercase hex digits. Failures are logged
 * through Logger, not thrown to the caller.
 */
using ELLEDEX.Infrastructure.Log;
using System;
using System.Windows.Media;

namespace ELLEDEX.Infrastructure
{
    public class ColorUtil
    {
        /// <summary>
        /// ｒｇｂａ十六进制转换颜色
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static Color RGBAHexToColor(string hexString)
        {
            // Null and empty both go straight to opaque black, without logging.
            if (string.IsNullOrEmpty(hexString))
            {
                return Colors.Black;
            }
            Color color;
            byte red = 0;
            byte green = 0;
            byte blue = 0;
            // Nine characters means "#RRGGBBAA", with alpha in the last pair, so "#FF000080" gives
            // red 255 at alpha 128.
            if (hexString.StartsWith("#") && hexString.Length == 9)
            {
                try
                {
                    // HexToByte catches its own parse errors and returns 0, so a bad pair such as
                    // "ZZ" gives a 0 channel and never reaches the catch below.
                    red = HexToByte(hexString.Substring(1, 2));
                    green = HexToByte(hexString.Substring(3, 2));
                    blue = HexToByte(hexString.Substring(5, 2));
                    byte alpha = HexToByte(hexString.Substring(7, 2));
                    color = Color.FromArgb(alpha, red, green, blue);
                }
                catch (Exception ex)
                {
                    Logger.LogException("convert color info error 1！", ex);
                    return Colors.Black;
                }
            }
            else if (hexString.StartsWith("#") && hexString.Length == 7)
            {
                try
                {
                    red = HexToByte(hexString.Substring(1, 2));
                    green = HexToByte(hexString.Substring(3, 2));
                    blue = HexToByte(hexString.Substring(5, 2));
                    color = Color.FromRgb(red, green, blue);
                }
                catch (Exception ex)
                {
                    Logger.LogException("convert color info error 2！", ex);
                    return Colors.Black;
                }
            }
            else if (hexString.StartsWith("#") && hexString.Length == 5)
            {
                try
                {
                    // Each digit d becomes d / 16 * 255, truncated to a byte: "F" (15) gives 239,
                    // "8" gives 127 and "0" gives 0.
                    red = (byte)((double)HexToByte(hexString.Substring(1, 1)) / 16d * 255d);
                    green = (byte)((double)HexToByte(hexString.Substring(2, 1)) / 16d * 255d);
                    blue = (byte)((double)HexToByte(hexString.Substring(3, 1)) / 16d * 255d);
                    color = Color.FromRgb(red, green, blue);
                }
                catch (Exception ex)
                {
                    Logger.LogException("convert color info error 3！", ex);
                    return Colors.Black;
                }
            }
            else
            {
                // Any other shape, including color names or text without "#", goes to
                // ColorConverter. Text it cannot parse throws, is logged and yields black.
                try
                {
                    color = (Color)ColorConverter.ConvertFromString(hexString);
                }
                catch (Exception ex)
                {
                    Logger.LogException("convert color info error4！", ex);
                    return Colors.Black;
                }
            }
            return color;
        }
        /// <summary>
        /// argb十六进制转换颜色
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static Color ARGBHexToColor(string hexString)
        {
            if (string.IsNullOrEmpty(hexString))
            {
                return Colors.Black;
            }
            Color color;
            byte alpha = 0;
            byte red = 0;
            byte green = 0;
            byte blue = 0;
            if (hexString.StartsWith("#") && hexString.Length == 9)
            {
                try
                {
                    alpha = HexToByte(hexString.Substring(1, 2));
                    red = HexToByte(hexString.Substring(3, 2));
                    green = HexToByte(hexString.Substring(5, 2));
                    blue = HexToByte(hexString.Substring(7, 2));
                    color = Color.FromArgb(alpha, red, green, blue);
                }
                catch (Exception ex)
                {
                    Logger.LogException("convert color info error 5！", ex);
                    return Colors.Black;
                }
            }
            else if (hexString.StartsWith("#") && hexString.Length == 7)
            {
                try
                {
                    red = HexToByte(hexString.Substring(1, 2));
                    green = HexToByte(hexString.Substring(3, 2));
                    blue = HexToByte(hexString.Substring(5, 2));
                    color = Color.FromRgb(red, green, blue);
                }
                catch (Exception ex)
                {
                    Logger.LogException("convert color info error 6！", ex);
                    return Colors.Black;
                }
            }
            else if (hexString.StartsWith("#") && hexString.Length == 5)
            {
                try
                {
                    alpha = (byte)((double)HexToByte(hexString.Substring(1, 1)) / 16d * 255d);
                    red = (byte)((double)HexToByte(hexString.Substring(2, 1)) / 16d * 255d);
                    green = (byte)((double)HexToByte(hexString.Substring(3, 1)) / 16d * 255d);
                    blue = (byte)((double)HexToByte(hexString.Substring(4, 1)) / 16d * 255d);
                    color = Color.FromArgb(alpha, red, green, blue);
                }
                catch (Exception ex)
                {
                    Logger.LogException("convert color info error 7！", ex);
                    return Colors.Black;
                }
            }
            else
            {
                try
                {
                    color = (Color)ColorConverter.ConvertFromString(hexString);
                }
                catch (Exception ex)
                {
                    Logger.LogException("convert color info error 13！", ex);
                    return Colors.Black;
                }
            }
            return color;
        }

        /// <summary>
        /// 颜色转换为十六进制rgba字符串.
        /// </summary>
        /// <param name="actColor"></param> 
        /// <returns></returns>
        public static string ColorToRGBAHex(Color actColor)
        {
            try
            {
                // Writes red, green, blue, then alpha, the order RGBAHexToColor reads, so R 18, G
                // 52, B 171, A 255 becomes "#1234abff".
                return "#" + IntToHex(actColor.R) + IntToHex(actColor.G) + IntToHex(actColor.B) + IntToHex(actColor.A);
            }
            catch (Exception ex)
            {
                Logger.LogException("convert color info error 9！", ex);
                // An empty result parses back to black in either parser.
                return "";
            }

        }
        /// <summary>
        /// 颜色转换为十六进制argb字符串.
        /// </summary>
        /// <param name="actColor"></param> 
        /// <returns></returns>
        public static string ColorToARGBHex(Color actColor)
        {
            try
            {
                // Alpha goes first, matching ARGBHexToColor, so the same color becomes
                // "#ff1234ab".
                return "#" + IntToHex(actColor.A) + IntToHex(actColor.R) + IntToHex(actColor.G) + IntToHex(actColor.B);
            }
            catch (Exception ex)
            {
                Logger.LogException("convert color info error 10！", ex);
                return "";
            }

        }
        /// <summary>
        /// 10进制转16
        /// </summary>
        /// <param name="int_value"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        public static string IntToHex(int int_value, int mod = 16)
        {
            string cValue = string.Empty;
            try
            {
                // The mod parameter is not used, and the base is always 16. Digits are lowercase
                // and left-padded to two, so 10 gives "0a". Values above 255 produce more than two
                // digits and are not cut.
                cValue = Convert.ToString(int_value, 16);
                while (cValue.Length < 2)
                {
                    cValue = "0" + cValue;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("convert color info error 11！", ex);
                return "00";
            }
            return cValue;
        }
        /// <summary>
        /// 十六进制转换字节
        /// </summary>
        /// <param name="hex_value"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        public static byte HexToByte(string hex_value, int mod = 16)
        {
            byte iValue = 0;
            try
            {
                // The mod parameter is ignored, and the text is always read as base 16 and must
                // fit in a byte. "ff" gives 255, while "100" or "g" throws, is logged, and leaves
                // the result 0.
                iValue = Convert.ToByte(hex_value, 16);
            }
            catch (Exception ex)
            {
                Logger.LogException("convert color info error 12！", ex);
            }
            return iValue;
        }
    }
}
