/*
 * Static helpers used across the program: fixed app names and data-folder paths, time stamps and
 * day gaps, id prefixes, color and brush parsing, MD5 and DES text encryption, and Win32 clipboard
 * and keyboard calls. GetCurrentTimeStamp text is what other code stores and later parses back.
 * Encrypt and Decrypt share encryptKey, so stored values only round-trip while it stays the same.
 * WatchKeyboardLanguage polls the layout each second and clears isAlreadyPrompted on a language
 * change, while GetIsPrompted sets it after reporting an unsupported language once.
 */
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Point = System.Windows.Point;

namespace ELLEDEX.Infrastructure
{
    public class Utils
    {
        /// <summary>
        /// Letters GetRandomCharacter picks from; its length of 26 caps the usable range.
        /// </summary>
        private static string CharacterRange = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Ends every BuildIdPrefix result and is where RemoveIdPrefix splits.
        /// </summary>
        private static char prefixSeparator = '_';
        /// <summary>
        /// Its UTF-16 bytes are both the DES key and the IV in Encrypt and Decrypt; changing it
        /// makes previously stored encrypted values unreadable.
        /// </summary>
        private static string encryptKey = "XXXX";
        // 输入法标记
        private static bool isAlreadyPrompted = false;

        /// <summary>
        /// These three Win32 functions are chained in GetCurrentKeyboardLayout to read the layout
        /// of the thread that owns the foreground window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hwnd, IntPtr proccess);
        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint thread);

        // 主线程
        private static int MainThreadId;
        /// <summary>
        /// Must be called once from the main thread at start-up; until then MainThreadId is 0 and
        /// IsMainThread compares against that.
        /// </summary>
        public static void RecordMainThreadId()
        {
            MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Compares managed thread IDs, so the answer is only meaningful after RecordMainThreadId
        /// has run on the main thread.
        /// </summary>
        public static bool IsMainThread()
        {
            return System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadId;
        }

        public static string GetRootMapId()
        {
            return "RensaTro";
        }
        /// <summary>
        /// 应用包名
        /// </summary>
        public static string GetPackageName()
        {
            return "com.torlavex.rensatro";
        }

        /// <summary>
        /// 获取AliPayAppID
        /// </summary>
        /// <returns></returns>
        public static string GetAliPayAppID()
        {
            //生产环境app id
            return "<alipay-app-id>";
        }

        /// <summary>
        /// 获取WeChatPayAppID
        /// </summary>
        /// <returns></returns>
        public static string GetWeChatPayAppID()
        {
            return "<wechat-pay-app-id>";
        }

        /// <summary>
        /// 微信支付key
        /// </summary>
        /// <returns></returns>
        public static string GetServicePayKey()
        {
            return "<service-pay-key>";
        }

        /// <summary>
        /// 获取字符的MD5值
        /// </summary>
        /// <param name="strSource"></param>
        /// <returns></returns>
        public static string GetMD5(string strSource)
        {
            // Encoding.Default depends on the runtime and system settings, so the same text can
            // hash differently where the default encoding differs.
            byte[] bytData = System.Text.Encoding.Default.GetBytes(strSource);
            MD5CryptoServiceProvider objMD5 = new MD5CryptoServiceProvider();
            byte[] bytHash = objMD5.ComputeHash(bytData);
            // The hash becomes 32 uppercase hex digits once the hyphens BitConverter inserts are
            // removed.
            return BitConverter.ToString(bytHash).Replace("-", "");
        }
        /// <summary>
        /// 获取本地IP
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIp()
        {
            string localIp = string.Empty;
            IPAddress[] ips = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            foreach (IPAddress ip in ips)
            {
                // Keeps only IPv4 addresses; with several, the last one listed wins, and with none
                // the result stays empty.
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    localIp = ip.ToString();
                }
            }
            return localIp;
        }

        /// <summary>
        /// 获取当前时间毫秒数
        /// </summary>
        /// <returns></returns>
        public static long GetCurrentTicks()
        {
            // DateTime.Now is local time, so the result is milliseconds from the local reference
            // time built in GetChinaTicks.
            return GetChinaTicks(DateTime.Now);
        }

        /// <summary>
        /// 获取当前时间毫秒数，北京时间
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static long GetChinaTicks(DateTime dateTime)
        {
            // Ticks count 100-nanosecond units, so dividing the tick difference from this
            // reference time by 10000 gives milliseconds.
            DateTime chinaDateTime = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1, 8, 0, 0, 0), TimeZoneInfo.Local);
            return (dateTime.Ticks - chinaDateTime.Ticks) / 10000;
        }


        /// <summary>
        /// 不同月份显示的购买文案
        /// </summary>
        /// <param name="buyCount"></param>
        /// <returns></returns>
        public static string GetPurchaseLength(int buyCount)
        {
            string purchaseLenth = "";
            // Only 1, 3, 12 and 13 map to a key, 13 standing for the permanent plan; any other
            // count yields an empty string.
            switch (buyCount)
            {
                case 1:
                    purchaseLenth = "one_month";
                    break;
                case 3:
                    purchaseLenth = "three_month";
                    break;
                case 12:
                    purchaseLenth = "one_year";
                    break;
                case 13:
                    purchaseLenth = "permanent";
                    break;
                default:
                    break;
            }
            return purchaseLenth;
        }

        public static string GetCurrentTimeStamp()
        {
            // This text is what VIPFunctionManager stores as LastTrialTime and later parses back.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); //精确到毫秒
        }

        public static string GetNonSepTimeStamp()
        {
            return System.DateTime.Now.ToString("yyyyMMddHHmmssfff"); //精确到毫秒
        }

        public static int GetTimeGapInt(string time)
        {
            DateTime dt;
            if (DateTime.TryParse(time, out dt))
            {
                // Days truncates, so a time 23 hours ago gives 0; an unparseable string also gives
                // 0, the same as a time from today.
                return (DateTime.Now - dt).Days;
            }
            return 0;
        }
        /// <summary>
        /// 指定时间距离现在的天数
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string GetTimeGap(string time)
        {
            DateTime dt;
            if (DateTime.TryParse(time, out dt))
            {
                // Unlike GetTimeGapInt, an unparseable time gives an empty string instead of "0",
                // so callers can tell the two apart.
                return (DateTime.Now - dt).Days.ToString();
            }
            return "";
        }

        /// <summary>
        /// 48位id的19-24位置前加6位计数
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static string BuildIdPrefix(int count)
        {
            // The 17-character stamp is cut to its 14 date and time digits, dropping milliseconds;
            // count is zero-padded to six digits and a longer number keeps only its first six, so
            // 42 gives 000042, 1234567 gives 123456, and the prefix is 21 characters with the
            // separator.
            var timetamp = GetNonSepTimeStamp().Substring(0, 14);
            var countStr = count.ToString("000000").Substring(0, 6);
            return timetamp + countStr + prefixSeparator;
        }

        /// <summary>
        /// 根据identifier的构建规则，切割计数前缀
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public static string RemoveIdPrefix(string identifier)
        {
            var removePrefixId = identifier;
            if (!string.IsNullOrEmpty(identifier) && identifier.Contains(prefixSeparator))
            {
                // Only the text after the last '_' remains, so an identifier whose own part
                // contains '_' loses that part too.
                removePrefixId = identifier.Split(prefixSeparator).Last();
            }

            return removePrefixId;
        }

        /// <summary>
        /// 获取规定长度[0-n]中的随机数
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GetRandomCharacter(int length)
        {
            // A length above 26 gives "A" instead of a random letter; a length of 0 makes Next
            // return 0, also giving "A", and a negative length throws.
            if (length > CharacterRange.Length)
            {
                return "A";
            }
            Random random = new Random();
            int randomIndedx = random.Next(0, length);
            return CharacterRange[randomIndedx].ToString();
        }


        /// <summary>
        /// 字符串转日期格式后, 比较两个日期是否相等,小于则返回-1, 大于则返回1.
        /// </summary>
        /// <param name="dateTime1"></param>
        /// <param name="dateTime2"></param>
        /// <returns></returns>
        public static int CompareDateTime(string dateTime1, string dateTime2)
        {
            // Empty strings rank below any non-empty one and unparseable strings below any
            // parseable one, so both sort before valid dates in ascending order.
            if (string.IsNullOrEmpty(dateTime1) && string.IsNullOrEmpty(dateTime2))
            {
                return 0;
            }
            else if (string.IsNullOrEmpty(dateTime1))
            {
                return -1;
            }
            else if (string.IsNullOrEmpty(dateTime2))
            {
                return 1;
            }
            bool valid1 = DateTime.TryParse(dateTime1, out var d1);
            bool valid2 = DateTime.TryParse(dateTime2, out var d2);
            if (!valid1 && !valid2)
            {
                return 0;
            }
            else if (!valid1)
            {
                return -1;
            }
            else if (!valid2)
            {
                return 1;
            }
            else
            {
                return d1.CompareTo(d2);
            }
        }

        /// <summary>
        /// 从Hex字符串解析返回颜色对象(debug: #FFFFFF)
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static Color ColorFromRgbStr(string hexStr)
        {
            // After removing '#', the first six hex digits are read as red, green and blue with
            // alpha fixed at 255, so "#FF8000" gives 255, 128, 0; extra characters are ignored,
            // and fewer than six digits make Substring throw.
            hexStr = hexStr.Replace("#", string.Empty);
            var r = (byte)(Convert.ToUInt32(hexStr.Substring(0, 2), 16));
            var g = (byte)(Convert.ToUInt32(hexStr.Substring(2, 2), 16));
            var b = (byte)(Convert.ToUInt32(hexStr.Substring(4, 2), 16));

            return Color.FromArgb(255, r, g, b);
        }

        public static Color ColorFromArgbStr(string colorStr)
        {
            if (string.IsNullOrEmpty(colorStr))
            {
                // Empty input gives opaque white, whereas BrushFromArgbStr returns null for the
                // same input.
                return Color.FromArgb(255, 255, 255, 255);
            }
            var temp = ColorUtil.ARGBHexToColor(colorStr);
            return Color.FromArgb(temp.A, temp.R, temp.G, temp.B);
        }

        /// <summary>
        /// 从Hex字符串解析返回Brush对象(7位)
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static SolidColorBrush BrushFromRgbStr(string hexStr)
        {
            // Throws for any input ColorFromRgbStr rejects, including null.
            return new SolidColorBrush(ColorFromRgbStr(hexStr));
        }

        public static SolidColorBrush BrushFromRgbaStr(string colorStr)
        {
            if (string.IsNullOrEmpty(colorStr))
            {
                // Null or empty input gives a null brush, so callers can treat it as no color set.
                return null;
            }

            var temp = ColorUtil.RGBAHexToColor(colorStr);
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(temp.A, temp.R, temp.G, temp.B));
        }

        public static SolidColorBrush BrushFromArgbStr(string colorStr)
        {
            if (string.IsNullOrEmpty(colorStr))
            {
                return null;
            }
            var temp = ColorUtil.ARGBHexToColor(colorStr);
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(temp.A, temp.R, temp.G, temp.B));
        }

        public static string BrushToRgbaStr(SolidColorBrush color)
        {
            if (color == null)
            {
                return null;
            }
            // The brush's channels are copied into a new Color that ColorUtil formats as RGBA
            // text; a null brush maps to null.
            return ColorUtil.ColorToRGBAHex(System.Windows.Media.Color.FromArgb(color.Color.A, color.Color.R, color.Color.G, color.Color.B));
        }

        public static string BrushToArgbStr(SolidColorBrush color)
        {
            if (color == null)
            {
                return null;
            }
            return ColorUtil.ColorToARGBHex(System.Windows.Media.Color.FromArgb(color.Color.A, color.Color.R, color.Color.G, color.Color.B));
        }

        /// <summary>
        /// brush转换color
        /// </summary>
        /// <param name="brush"></param>
        /// <returns></returns>
        public static Color BrushToColor(Brush brush)
        {
            if (brush == null)
            {
                // A null brush gives black, not null.
                return Colors.Black;
            }
            // The brush's text form is parsed back into a Color by ColorConverter.
            return (Color)ColorConverter.ConvertFromString(brush.ToString());
        }

        public static string BrushToRgbaStr(Brush brush)
        {
            // This Brush overload goes through BrushToColor, so a null brush yields black's RGBA
            // text, while the SolidColorBrush overload returns null for the same input.
            return ColorRgbaToString(BrushToColor(brush));
        }

        public static string ColorRgbaToString(Color color)
        {

            return ColorUtil.ColorToRGBAHex(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        public static void DumpStackTree(int maxFrame = 6)
        {
            var stack = new StackTrace(true);
            string stackString = "";
            //Deep 的 6 层应该够了, 再多就比较多余了
            for (int i = 1; i < Math.Min(stack.FrameCount, maxFrame); ++i)
            {
                var frame = stack.GetFrame(i);
                var invoker = frame.GetMethod();
                var hasInvoker = (invoker != null);
                var invokerFile = frame.GetFileName();
                stackString += "  ";
            }
        }

        //打开文件管理器并选中指定文件
        public static void OpenFile(string filePath)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo("Explorer.exe");
            // Quotes are stripped so the path stays one quoted argument, and null becomes an empty
            // path; Explorer then opens the containing folder with the file selected.
            processStartInfo.Arguments = "/select,\"" + (filePath ?? string.Empty).Replace("\"", string.Empty) + "\"";
            Process.Start(processStartInfo);
        }

        public static string FileName(string strName, string strExt)
        {
            if (string.IsNullOrEmpty(strName))
            {
                strName = "未命名文件";
            }

            // Only the base name is cut to 50 characters; the extension is appended afterwards and
            // never shortened.
            if (strName.Length > 50)
            {
                strName = strName.Substring(0, 50);
            }

            foreach (char t in Path.GetInvalidFileNameChars())
            {
                // Each invalid character is replaced one for one by '_', so the 50-character limit
                // still holds.
                strName = strName.Replace(t, '_');
            }
            return strName + strExt;
        }

        /// <summary>
        /// 获得指定文件完整路径
        /// </summary>
        /// <param name="fileName">文件名称</param>
        /// <returns></returns>
        public static string GetRootPath(string fileName)
        {
            // Same folder as GetRootFolder with fileName appended; the version segment is fixed
            // text and does not follow GetEdition.
            string refPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\RensaTro" + @"\" + "1.0.0.0" + @"\" + fileName;
            return refPath;
        }

        public static string GetRootFolder()
        {
            // The result ends in a backslash, so callers append names without adding their own
            // separator.
            string refPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\RensaTro" + @"\" + "1.0.0.0" + @"\";
            return refPath;
        }

        /// <summary>
        /// 获得该client的版本信息
        /// </summary>
        /// <returns></returns>
        public static string GetEdition()
        {
            // ToString(3) gives major.minor.build, dropping the revision number.
            string edition = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
            return edition;
        }

        /// <summary>
        /// 获取当前应用程序名
        /// </summary>
        /// <returns></returns>
        public static string GetApplicationName()
        {
            return "RensaTro";
        }
        public static bool IsMailFormat(string mailFormat)
        {
            // Any ';' fails at once, so a list of several addresses is refused.
            for (int i = 0; i < mailFormat.Length; ++i)
            {
                if (';' == mailFormat[i])
                {
                    return false;
                }
            }
            // The pattern has no ^ or $ anchors, so the text passes if any part of it looks like
            // an address.
            return Regex.IsMatch(mailFormat, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
        }

        #region 验证码加密解密
        /// <summary>
        /// 加密验证码
        /// </summary>
        public static string Encrypt(string str)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            // The key text's UTF-16 bytes are passed as both key and IV, so Decrypt must derive
            // them in exactly the same way.
            byte[] key = Encoding.Unicode.GetBytes(encryptKey);
            byte[] data = Encoding.Unicode.GetBytes(str);
            MemoryStream ms = new MemoryStream();

            CryptoStream cs = new CryptoStream(ms, provider.CreateEncryptor(key, key), CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            // FlushFinalBlock writes the padded last block; without it the output would be missing
            // its final bytes.
            cs.FlushFinalBlock();

            // The Base64 output is what IsBase64String later recognizes inside Decrypt.
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// 解密验证码
        /// </summary>
        public static string Decrypt(string str)
        {
            // Empty input and text that is not Base64 come back unchanged, so values that were
            // never encrypted still read through this method.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();

            if (!IsBase64String(str))
            {
                return str;
            }

            byte[] key = Encoding.Unicode.GetBytes(encryptKey);
            byte[] data = Convert.FromBase64String(str);
            MemoryStream ms = new MemoryStream();

            CryptoStream cs = new CryptoStream(ms, provider.CreateDecryptor(key, key), CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            cs.FlushFinalBlock();

            // Decoded as UTF-16 to mirror the encoding Encrypt used.
            return Encoding.Unicode.GetString(ms.ToArray());
        }

        public static bool IsBase64String(string str)
        {
            // 去除前后空格
            str = str.Trim();

            // Base64 text is always a multiple of four characters long; the pattern then allows
            // only the Base64 alphabet followed by up to three '='.
            if (str.Length % 4 != 0)
            {
                return false;
            }

            return Regex.IsMatch(str, @"^[a-zA-Z0-9\+/]*={0,3}$");
        }

        #endregion
        /// <summary>
        /// 查询当前输入法
        /// </summary>
        /// <returns></returns>
        private static CultureInfo GetCurrentKeyboardLayout()
        {
            try
            {
                // The low 16 bits of the layout handle are the language identifier, which
                // CultureInfo accepts as a culture ID; on any failure 1033, the en-US ID, is used
                // instead.
                IntPtr intPtr = GetKeyboardLayout(GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero));
                return new CultureInfo(intPtr.ToInt32() & 0xFFFF);
            }
            catch (Exception)
            {
                return new CultureInfo(1033);
            }
        }

        /// <summary>
        /// Last language seen by WatchKeyboardLanguage; starting empty makes its first poll always
        /// record a language and clear the prompt flag.
        /// </summary>
        static string RecordingLanguage = string.Empty;
        /// <summary>
        /// Compared with the two-letter ISO language name of the current keyboard layout.
        /// </summary>
        static List<string> CurrentlySupportedLanguages = new List<string> { "zh", "en", "es", "fr", "ja", "pt", "ru", "vi" };

        /// <summary>
        /// 检查当前输入法
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportCurrentLanguage()
        {
            try
            {
                var ISO = GetCurrentKeyboardLayout().TwoLetterISOLanguageName;
                // Any exception counts as unsupported.
                return CurrentlySupportedLanguages.Any(lang => lang.Equals(ISO));
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// 循环检查当前系统语言是否改变
        /// </summary>
        /// <returns></returns>
        public static async void WatchKeyboardLanguage()
        {
            // Once started this loop never ends; each pass waits a second, reads the layout
            // language and, only when it differs from the last one seen, records it and clears
            // isAlreadyPrompted so GetIsPrompted can report again.
            string currentLanguage = string.Empty;
            while (true)
            {
                await Task.Delay(1000);
                currentLanguage = GetCurrentKeyboardLayout().TwoLetterISOLanguageName;
                if (RecordingLanguage.Equals(currentLanguage))
                {
                    continue;
                }
                RecordingLanguage = currentLanguage;
                isAlreadyPrompted = false;
            }
        }

        /// <summary>
        /// 获取是否弹出过当前页面的提示类型
        /// </summary>
        /// <returns></returns>
        public static  bool GetIsPrompted()
        {
            // Reports at most once per language: after a switch to a "de" layout the next call
            // returns true and later calls return false until WatchKeyboardLanguage sees another
            // change; supported languages always give false.
            if (!isAlreadyPrompted)
            {
                if (!IsSupportCurrentLanguage())
                {
                    isAlreadyPrompted = true;
                    return true;

                }
            }
            return false;
        }
        [DllImport("User32", EntryPoint = "OpenClipboard")]
        public static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("User32", EntryPoint = "CloseClipboard")]
        public static extern bool CloseClipboard();

        [DllImport("User32", EntryPoint = "EmptyClipboard")]
        public static extern bool EmptyClipboard();

        [DllImport("User32", EntryPoint = "IsClipboardFormatAvailable")]
        public static extern bool IsClipboardFormatAvailable(int format);

        [DllImport("User32", EntryPoint = "GetClipboardData")]
        public static extern IntPtr GetClipboardData(int uFormat);

        [DllImport("User32", CharSet = CharSet.Unicode, EntryPoint = "SetClipboardData")]
        public static extern IntPtr SetClipboardData(int uFormat, IntPtr hMem);

        //封装文本写入
        public static void SetText(string text)
        {
            // IntPtr.Zero opens the clipboard without an owner window; if the clipboard cannot be
            // opened, the text is simply not written.
            var result = OpenClipboard(IntPtr.Zero);
            if (!result)
            {
                return;
            }
            EmptyClipboard();
            IntPtr hMem = Marshal.StringToHGlobalUni(text);
            // 13 is CF_UNICODETEXT, matching the UTF-16 string from StringToHGlobalUni; on success
            // the system owns hMem, so it is freed only when SetClipboardData fails.
            if (SetClipboardData(13, hMem) == IntPtr.Zero)
            {
                Marshal.FreeHGlobal(hMem);
            }
            // Closing releases the clipboard so other windows can open it again.
            CloseClipboard();
        }
    }
}
