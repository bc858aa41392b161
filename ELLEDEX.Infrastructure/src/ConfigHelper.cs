/*
 * Stores client settings and flags as key/value pairs in INI files under the roaming
 * application-data folder, using the Win32 profile-string functions from kernel32. Three files are
 * involved: a per-account file, or the guest file when no real email is set; a shared root file
 * named by the UserIni setting; and a version file named by the Version setting. Each Check helper
 * builds its path, creates the folder and an empty file when missing, and returns the path, and
 * each INI access in the class passes its file through one of them. Many Update methods write to
 * the per-account file and, for a signed-in non-guest user, also to the root file while setting
 * UserAccount.Account. Most boolean flags are stored as text and read back by a lowercase
 * comparison with "true", with a per-key default when the value is empty.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 写ini文件
    /// </summary>
    public class ConfigHelper
    {
        #region 调用win32 api实现Ini类

        //读ini文件
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,      //页面名称
            string key,       //键
            string def,       //默认值
            StringBuilder retVal, //读取值
            int size,             //字节大小
            string filePath);     //路径名称

        //写ini文件
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,    //页面名称
            string key,     //键
            string val,     //值
            string filePath); //路径  

        /// <summary>
        /// Reads one key through GetPrivateProfileString into a StringBuilder whose capacity is
        /// also passed as the buffer size, so a value longer than stringSize minus one characters
        /// (49999 by default) comes back cut short. The empty default makes a missing section or
        /// key read as "", which is what callers test with IsNullOrEmpty before applying their own
        /// defaults. The API's returned character count is not used.
        /// </summary>
        private static string IniReadValue(string Section, string Key, string InIpath,
            int stringSize = 50000)
        {
            var temp = new StringBuilder(stringSize);
            GetPrivateProfileString(Section, Key, "", temp, stringSize, InIpath);
            if (temp != null)
            {
                return temp.ToString();
            }
            return "";
        }

        /// <summary>
        /// Writes or replaces one key, creating the section when needed. The Win32 result is
        /// discarded, so a failed write goes unnoticed by callers. A null value passed through
        /// makes WritePrivateProfileString delete the key instead of writing it.
        /// </summary>
        public static void IniWriteValue(string Section, string Key, string Value, string InIpath)
        {
            WritePrivateProfileString(Section, Key, Value, InIpath);
        }

        #endregion

        private static string CheckUserFile()
        {
            string fullName = "";

            // Email is compared to "guest" case-sensitively. An empty or guest email uses the file
            // named by the UserIni setting, which is the same path CheckRootUserFile returns, so
            // for a guest the per-account and root writes land in one file.
            if (String.IsNullOrEmpty(User.Instance.Email) || User.Instance.Email == "guest")
            {
                fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                           ConfigurationManager.AppSettings["UserIni"];
            }
            else
            {
                fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                           ConfigurationManager.AppSettings["RootPath"] + User.Instance.Email + "\\user.ini";
            }

            // Directory.CreateDirectory also creates any missing parent folders, so a first run on
            // a clean profile builds the whole chain.
            string strTemp = System.IO.Directory.GetParent(fullName).FullName;

            if (!Directory.Exists(strTemp))
            {
                Directory.CreateDirectory(strTemp);
            }
            if (!File.Exists(fullName))
            {
                // File.Create opens a stream. Disposing it at once releases the handle and leaves
                // a zero-length file that the profile API can read, as all empty, and write to.
                File.Create(fullName).Dispose();
            }
            return fullName;
        }

        /// <summary>
        /// Returns only a folder and creates nothing. Guests get the fixed RensaTro folder under
        /// AppData, and other users get the RootPath setting without the email appended, so the
        /// result is the parent of their account folder rather than the folder itself.
        /// </summary>
        public static string UserPath()
        {
            string fullName = "";

            if (String.IsNullOrEmpty(User.Instance.Email) || User.Instance.Email == "guest")
            {
                fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                           "\\RensaTro\\";
            }
            else
            {
                fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                           ConfigurationManager.AppSettings["RootPath"];
            }

            return fullName;
        }

        public static string GetUserAgreementStoragePath()
        {
            string strTemp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RensaTro\\1.0.0.0\\Agreement\\");
            Directory.CreateDirectory(strTemp);
            strTemp = Path.Combine(strTemp, "UserAgreement.txt");
            if (!File.Exists(strTemp))
            {
                File.Create(strTemp).Dispose();
            }

            return strTemp;
        }

        /// <summary>
        /// Same steps as GetUserAgreementStoragePath, in the same folder, for PrivacyPolicy.txt.
        /// </summary>
        public static string GetPrivacyPolicyStoragePath()
        {
            string strTemp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RensaTro\\1.0.0.0\\Agreement\\");
            Directory.CreateDirectory(strTemp);
            strTemp = Path.Combine(strTemp, "PrivacyPolicy.txt");
            if (!File.Exists(strTemp))
            {
                File.Create(strTemp).Dispose();
            }

            return strTemp;
        }


        /// <summary>
        /// Opens Windows Explorer on a folder. File.GetAttributes throws when the path does not
        /// exist, so callers must pass an existing file or directory.
        /// </summary>
        public static void openFolder(string logPath)
        {
            FileAttributes attr = File.GetAttributes(logPath);
            //是文件的话
            if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
            {
                // A file path is reduced to its containing directory, so passing a log file opens
                // the folder that holds it.
                logPath = Path.GetDirectoryName(logPath);
            }

            var process = new System.Diagnostics.ProcessStartInfo("Explorer.exe");
            // Explorer's /open, switch takes the folder as the text after the comma. Process.Start
            // returns without waiting for the window.
            process.Arguments = "/open," + logPath;
            System.Diagnostics.Process.Start(process);
        }

        /// <summary>
        /// Resolves the shared file named by the UserIni setting no matter who is signed in,
        /// creating its folder and file the same way CheckUserFile does. Keys written here are seen
        /// by every account and by guests.
        /// </summary>
        private static string CheckRootUserFile()
        {
            string fullName = "";
            fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                       ConfigurationManager.AppSettings["UserIni"];
            string strTemp = System.IO.Directory.GetParent(fullName).FullName;
            if (!Directory.Exists(strTemp))
            {
                Directory.CreateDirectory(strTemp);
            }
            if (!File.Exists(fullName))
            {
                File.Create(fullName).Dispose();
            }

            return fullName;
        }

        public static void SetUserMark(string mark)
        {
            // Null or empty marks are ignored, so this method can replace a stored label but never
            // clear it.
            if (!string.IsNullOrEmpty(mark))
            {
                IniWriteValue("UserInfo", "UserLabel", mark, CheckRootUserFile());
            }
        }

        public static string GetUserMark()
        {
            return IniReadValue("UserInfo", "UserLabel", CheckRootUserFile());
        }

        public static void SetABTestMark(string testName, string mark)
        {
            // Both the test name, which is used as the key, and the mark must be non-empty;
            // otherwise nothing is written.
            if (!string.IsNullOrEmpty(mark) && !string.IsNullOrEmpty(testName))
            {
                IniWriteValue("UserInfo", testName, mark, CheckRootUserFile());
            }
        }

        public static string GetABTestMark(string testName)
        {
            // An empty or null test name returns "" without touching the file.
            if (string.IsNullOrEmpty(testName))
            {
                return "";
            }
            return IniReadValue("UserInfo", testName, CheckRootUserFile());
        }

        public static void SetABTestRecords(List<string> records)
        {
            // Records are joined with commas, so [a, b] becomes "a,b". A null or empty list leaves
            // the previous value untouched, and an item that itself contains a comma is split into
            // two items on reading.
            if (records != null && records.Count > 0)
            {
                string str = string.Join(",", records.ToArray());
                IniWriteValue("UserInfo", "ABTRecords", str.ToString(),
                    CheckRootUserFile());
            }
        }

        public static List<string> GetABTestRecords()
        {
            var list = new List<string>();
            const string key = "ABTRecords";
            // Split with RemoveEmptyEntries drops gaps and turns a missing key ("") into no items,
            // and each item is trimmed. For example, "a, b,,c" yields a, b and c.
            string[] ids = IniReadValue("UserInfo", key, CheckRootUserFile())
                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (ids == null)
            {
                return list;
            }
            foreach (string id in ids)
            {
                list.Add(id.Trim());
            }

            return list;
        }

        #region CheckVersionFile

        /// <summary>
        /// Same create-if-missing pattern for the file named by the Version setting, which holds
        /// the version section used by the update members near the end of the class.
        /// </summary>
        private static string CheckVersionFile()
        {
            string fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                              ConfigurationManager.AppSettings["Version"];
            string strTemp = System.IO.Directory.GetParent(fullName).FullName;
            if (!Directory.Exists(strTemp))
            {
                Directory.CreateDirectory(strTemp);
            }
            if (!File.Exists(fullName))
            {
                File.Create(fullName).Dispose();
            }

            return fullName;
        }

        #endregion

        /// <summary>
        /// 检查Teacher文件是否存在
        /// </summary>
        /// <returns></returns>
        private static string CheckTeacherFile()
        {
            string fullName = "";

            // Chooses the file the way CheckUserFile does, but with the TeacherIni setting for
            // guests and school_student.ini inside the account folder for signed-in users, then
            // creates the folder and file when missing.
            if (String.IsNullOrEmpty(User.Instance.Email) || User.Instance.Email == "guest")
            {
                fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                           ConfigurationManager.AppSettings["TeacherIni"];
            }
            else
            {
                fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                           ConfigurationManager.AppSettings["RootPath"] + User.Instance.Email + "\\school_student.ini";
            }

            string strTemp = System.IO.Directory.GetParent(fullName).FullName;

            if (!Directory.Exists(strTemp))
            {
                Directory.CreateDirectory(strTemp);
            }
            if (!File.Exists(fullName))
            {
                File.Create(fullName).Dispose();
            }
            return fullName;
        }

        /// <summary>
        /// 检查Teacher文件是否存在
        /// </summary>
        /// <returns></returns>
        private static string CheckTeacherRootFile()
        {
            string fullName = "";
            // Always resolves the TeacherIni file regardless of sign-in state.
            fullName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                       ConfigurationManager.AppSettings["TeacherIni"];
            string strTemp = System.IO.Directory.GetParent(fullName).FullName;

            if (!Directory.Exists(strTemp))
            {
                Directory.CreateDirectory(strTemp);
            }
            if (!File.Exists(fullName))
            {
                File.Create(fullName).Dispose();
            }
            return fullName;
        }

        /// <summary>
        /// 获取当前版本对应的渠道信息
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentChannelInfo(string versionString)
        {
            // The version string itself is the key in the ChannelInfo section of the root file, so
            // each version keeps its own channel entry, and an unknown version reads as "".
            return IniReadValue("ChannelInfo", versionString, CheckRootUserFile());
        }

        /// <summary>
        /// 设置渠道信息
        /// </summary>
        public static void SetChannelInfo(string versionString, string channelInfo)
        {
            // Overwrites only the entry for this version key; entries stored for other versions
            // are kept.
            IniWriteValue("ChannelInfo", versionString, channelInfo, CheckRootUserFile());
        }

        #region 安装时间

        /// <summary>
        /// 获取安装时间
        /// </summary>
        /// <returns>时间字符串</returns>
        public static string GetInstallTime()
        {
            // Returns the text exactly as SetInstallTime stored it, or "" before the first write;
            // no parsing is done.
            return IniReadValue("ChannelInfo", "InstallTime", CheckRootUserFile());
        }

        /// <summary>
        /// 设置安装时间
        /// </summary>
        public static void SetInstallTime(string installTime)
        {
            IniWriteValue("ChannelInfo", "InstallTime", installTime, CheckRootUserFile());
        }

        #endregion

        #region CutDownFirstTime 首次使用截图快捷键时间

        /// <summary>
        /// 记录首次使用截图快捷键时间
        /// </summary>
        /// <param name="firstTime"></param>
        public static void SetCutDownFirstTime(string firstTime)
        {
            // Overwrites any earlier value, so only the empty check in GetCutDownFirstTime keeps
            // the first recorded time from changing.
            IniWriteValue("ChannelInfo", "CutDownFirstTime", firstTime, CheckRootUserFile());
        }

        public static string GetCutDownFirstTime()
        {
            // On the first call the key is empty, so the current time stamp is written and then
            // read back. Later calls find a value and return it unchanged, which makes the first
            // call's time permanent.
            if (String.IsNullOrEmpty(IniReadValue("ChannelInfo", "CutDownFirstTime", CheckRootUserFile())))
            {
                SetCutDownFirstTime(Utils.GetCurrentTimeStamp());
            }

            // Reads the file again rather than returning the new stamp directly, so the result is
            // always what the file holds.
            return IniReadValue("ChannelInfo", "CutDownFirstTime", CheckRootUserFile());
        }

        #endregion

        #region 上次问卷时间

        /// <summary>
        /// 获取上次问卷时间
        /// </summary>
        /// <returns>时间戳字符串</returns>
        public static string GetLastQuestionTime()
        {
            return IniReadValue("ChannelInfo", "LastQuestion", CheckRootUserFile());
        }

        /// <summary>
        /// 更新上次问卷时间，
        /// </summary>
        public static void SetLastQuestionTime(string installTime)
        {
            IniWriteValue("ChannelInfo", "LastQuestion", installTime, CheckRootUserFile());
        }

        #endregion

        #region VIP界面是否第一次弹出

        /// <summary>
        /// 用户进入VIp界面弹出的次数，用于控制VIP界面弹出的次数
        /// </summary>
        /// <returns>vip界面进入的次数</returns>
        public static int GetTimesOfEnteringVIPInterface()
        {
            var temp = IniReadValue("ChannelInfo", "TimesOfEnteringVIPWindow", CheckRootUserFile());
            // Missing or blank text counts as zero visits.
            if (String.IsNullOrWhiteSpace(temp))
            {
                return 0;
            }
            else
            {
                // int.Parse throws FormatException for non-numeric text and OverflowException past
                // int.MaxValue, and nothing here catches either, so a hand-edited value reaches
                // the caller as an exception.
                return int.Parse(temp);
            }
        }

        /// <summary>
        /// 记录用户进入VIP界面的次数
        /// </summary>
        /// <param name="Counts"></param>
        public static void SetTimesOfEnteringVIPInterface(int Counts)
        {
            // Stores the count as decimal text. The caller supplies the new total, because nothing
            // here increments it.
            IniWriteValue("ChannelInfo", "TimesOfEnteringVIPWindow", Counts.ToString(), CheckRootUserFile());
        }

        #endregion

        #region 是否首次使用

        public static bool IsNewUser()
        {
            var temp = IniReadValue("ChannelInfo", "IsNewUser", CheckRootUserFile());
            // A missing key means the user is new until RecordUser writes "false".
            if (string.IsNullOrEmpty(temp))
            {
                return true;
            }

            // The stored text is lowercased before comparing, so "True" and "TRUE" count as true,
            // and anything else, such as "yes", counts as false.
            return temp.ToLower().Equals("true");
        }

        public static bool IsFirstUseTagging()
        {
            // Same pattern as IsNewUser: true until RecordUseTagging writes "false".
            var temp = IniReadValue("ChannelInfo", "IsFirstUseTagging", CheckRootUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                return true;
            }

            return temp.ToLower().Equals("true");
        }

        public static bool IsFirstUseNotes()
        {
            // True until RecordUseNotes writes "false".
            var temp = IniReadValue("ChannelInfo", "IsFirstUseNotes", CheckRootUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                return true;
            }

            return temp.ToLower().Equals("true");
        }

        public static bool IsFirstUseHyperbola()
        {
            // True until RecordUseHyperbola writes "false".
            var temp = IniReadValue("ChannelInfo", "IsFirstUseHyperbola", CheckRootUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                return true;
            }

            return temp.ToLower().Equals("true");
        }

        public static bool IsFirstOpenShortcutGuide()
        {
            // True until RecordUseShortcutGuide writes "false".
            var temp = IniReadValue("ChannelInfo", "IsFirstOpenShortcutGuide", CheckRootUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                return true;
            }

            return temp.ToLower().Equals("true");
        }

        #endregion

        #region 是否反馈过

        public static bool GetFeedbackHasBeenGiven()
        {
            var temp = IniReadValue("ChannelInfo", "IsFeedback", CheckRootUserFile());
            // Unlike the first-use flags, a missing key here means false;
            // RecordFeedbackHasBeenGiven flips it by writing "true".
            if (string.IsNullOrEmpty(temp))
            {
                return false;
            }

            return temp.ToLower().Equals("true");
        }

        public static bool GetNoMoreFeedback()
        {
            var temp = IniReadValue("ChannelInfo", "IsNoMoreFeedback", CheckRootUserFile());
            // False until RecordNoMoreFeedback writes "true".
            if (string.IsNullOrEmpty(temp))
            {
                return false;
            }

            return temp.ToLower().Equals("true");
        }

        #endregion

        #region 是否更新过

        public static string GetVersion()
        {
            // Returns the version last stored by WriteInVersion in the root file, or "" when none
            // was stored.
            var temp = IniReadValue("ChannelInfo", "Version", CheckRootUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                return "";
            }

            return temp;
        }

        public static bool IsConsentAgreement()
        {
            // WriteConsentAgreement stores the output of bool.ToString ("True" or "False"), which
            // the lowercase comparison reads back correctly. A missing key means no consent.
            var temp = IniReadValue("ChannelInfo", "IsConsentAgreement", CheckRootUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                return false;
            }

            return temp.ToLower().Equals("true");
        }

        #endregion

        #region 是否已经打开过直接返回窗口

        public static bool IsAlreadyOpenRetainWindow()
        {
            // False until WriteIsAlreadyOpenRetainWindow stores a true value.
            var temp = IniReadValue("ChannelInfo", "IsAlreadyOpenRetainWindow", CheckRootUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                return false;
            }

            return temp.ToLower().Equals("true");
        }

        #endregion

        #region ABTestRole

        public static Dictionary<string, string> GetABTestRoles()
        {
            // The stored value is a JSON object of string pairs written by WriteABTestRoles. A
            // null result from Json.NET and any parse exception both fall back to an empty
            // dictionary, so callers never get null, and a corrupt entry behaves like no roles at
            // all.
            var roles = IniReadValue("ChannelInfo", "ABTestRole", CheckRootUserFile());
            try
            {
                var researchInfo =
                    JsonConvert.DeserializeObject<Dictionary<string, string>>(roles);
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(roles)
                       ?? new Dictionary<string, string>();
            }
            catch (Exception)
            {
                return new Dictionary<string, string>();
            }
        }

        public static bool GetABTestInviteShow()
        {
            var roles = GetABTestRoles();
            // Hides the invite only when the test2 role is exactly "groupA", compared
            // case-sensitively. A missing role or any other group shows it.
            if (roles.ContainsKey("test2") && roles["test2"].Equals("groupA"))
            {
                return false;
            }

            return true;
        }

        public static string GetCurrentABTest(string testName)
        {
            var roles = GetABTestRoles();
            // A null testName makes ContainsKey throw ArgumentNullException. A test with no stored
            // role defaults to "groupA".
            if (roles.ContainsKey(testName))
            {
                return roles[testName];
            }

            return "groupA";
        }

        public static void RecordUser()
        {
            // Writes the literal "false" that IsNewUser reads. Nothing in this class writes the
            // key back to true.
            IniWriteValue("ChannelInfo", "IsNewUser", "false", CheckRootUserFile());
        }

        public static void RecordUseTagging()
        {
            // Ends the first-use state read by IsFirstUseTagging.
            IniWriteValue("ChannelInfo", "IsFirstUseTagging", "false", CheckRootUserFile());
        }

        public static void RecordUseNotes()
        {
            // Ends the first-use state read by IsFirstUseNotes.
            IniWriteValue("ChannelInfo", "IsFirstUseNotes", "false", CheckRootUserFile());
        }

        public static void RecordUseHyperbola()
        {
            // Ends the first-use state read by IsFirstUseHyperbola.
            IniWriteValue("ChannelInfo", "IsFirstUseHyperbola", "false", CheckRootUserFile());
        }

        public static void RecordUseShortcutGuide()
        {
            // Ends the first-use state read by IsFirstOpenShortcutGuide.
            IniWriteValue("ChannelInfo", "IsFirstOpenShortcutGuide", "false", CheckRootUserFile());
        }

        public static void RecordFeedbackHasBeenGiven()
        {
            // Sets the flag read by GetFeedbackHasBeenGiven.
            IniWriteValue("ChannelInfo", "IsFeedback", "true", CheckRootUserFile());
        }

        public static void RecordNoMoreFeedback()
        {
            // Sets the flag read by GetNoMoreFeedback.
            IniWriteValue("ChannelInfo", "IsNoMoreFeedback", "true", CheckRootUserFile());
        }

        public static void WriteInVersion(string Version)
        {
            // Stores the caller's string as given, with no format check.
            IniWriteValue("ChannelInfo", "Version", Version, CheckRootUserFile());
        }

        public static void WriteConsentAgreement(bool IsConsentAgreement)
        {
            // bool.ToString gives "True" or "False", which matches the lowercase check in
            // IsConsentAgreement.
            IniWriteValue("ChannelInfo", "IsConsentAgreement", IsConsentAgreement.ToString(), CheckRootUserFile());
        }

        public static void WriteABTestRoles(Dictionary<string, string> ABTestRole)
        {
            // Json.NET's default formatting keeps the object on one line, which an INI value
            // requires. A null dictionary serializes to "null", which GetABTestRoles reads back as
            // an empty dictionary.
            string researchInfo = JsonConvert.SerializeObject(ABTestRole);
            IniWriteValue("ChannelInfo", "ABTestRole", researchInfo, CheckRootUserFile());
        }

        public static void WriteIsAlreadyOpenRetainWindow(bool IsAlreadyOpenRetainWindow)
        {
            // Stored as "True" or "False" and read by IsAlreadyOpenRetainWindow.
            IniWriteValue("ChannelInfo", "IsAlreadyOpenRetainWindow", IsAlreadyOpenRetainWindow.ToString(),
                CheckRootUserFile());
        }

        #endregion

        #region WMID

        public static string GetWMID()
        {
            // Reads from the per-account file, or the guest file when not signed in, so each
            // account keeps its own value.
            return IniReadValue("GeneralData", "WMID", CheckUserFile());
        }

        /// <summary>
        /// 设置设备号
        /// </summary>
        /// <param name="id"></param>
        public static void SetWMID(string id)
        {
            // Written only to the per-account file; the value is not mirrored to the root file.
            IniWriteValue("GeneralData", "WMID", id, CheckUserFile());
        }

        #endregion

        #region InstallTicks

        /// <summary>
        /// 获取客户端安装时间
        /// </summary>
        /// <returns></returns>
        public static long GetInstallTicks()
        {
            //默认返回当前时间
            long inssatllticks = Utils.GetCurrentTicks();
            // The current ticks serve as a fallback. A missing entry is filled with that value, so
            // the first call fixes the install moment for every later call.
            string ticks = IniReadValue("GeneralData", "InstallTicks", CheckRootUserFile());
            if (string.IsNullOrEmpty(ticks))
            {
                SetInstallTicks(inssatllticks.ToString());
            }
            else
            {
                // TryParse sets the out value to 0 when the text is not a valid long. A corrupt
                // entry therefore yields 0 rather than the current time, and it is not rewritten.
                long.TryParse(ticks, out inssatllticks);
            }

            return inssatllticks;
        }

        private static void SetInstallTicks(string tickes)
        {
            // Private, so the install ticks are only set through the first-call path of
            // GetInstallTicks.
            IniWriteValue("GeneralData", "InstallTicks", tickes, CheckRootUserFile());
        }

        /// <summary>   
        /// 将Long类型转换为DateTime  
        /// </summary>   
        /// <param name="date"></param>   
        /// <returns></returns>   
        public static string ConvertLongToDateTime(long date)
        {
            // The 1970-01-01 epoch is shifted by the current time zone, so the result is expressed
            // in local time.
            DateTime dateStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // Appending four zeros multiplies by 10,000, turning milliseconds into 100-nanosecond
            // ticks. For example, 86400000 becomes 864000000000, which is one day after the local
            // epoch. Values above 922337203685477 overflow a long and make long.Parse throw.
            long longTemp = long.Parse(date.ToString() + "0000");
            TimeSpan toNow = new TimeSpan(longTemp);
            DateTime timeOfDay = dateStart.Add(toNow);
            // Formats the result as year-month-day with a 24-hour clock to the second.
            return timeOfDay.ToString("yyyy-MM-dd HH:mm:ss");
        }

        #endregion

        #region 问卷调查

        #region SetQuestionVersion

        public static void SetQuestionVersion(string versionString)
        {
            // Marks the questionnaire for that version by storing "true" under the version key in
            // the Questionaire section of the root file.
            IniWriteValue("Questionaire", versionString, "true", CheckRootUserFile());
        }

        #endregion

        #region IsWriteQuestionVersion

        public static bool IsWriteQuestionVersion(string versionString)
        {
            // Any non-empty value counts as written, not only "true".
            if (string.IsNullOrEmpty(IniReadValue("Questionaire", versionString, CheckRootUserFile())))
            {
                return false;
            }

            return true;
        }

        #endregion

        #endregion

        #region UserInfo

        #region GetZGIOModel

        /// <summary>
        /// 根据USER设置get用户的userId
        /// </summary>
        /// <returns></returns>
        public static string GetZGIOIdModel()
        {
            // Per-account read of the key that UpdateZGIOIdModel writes.
            return IniReadValue("UserInfo", "zhugeIdInfo", CheckUserFile());
        }

        #endregion

        #region Get


        /// <summary>
        /// 根据USER获取用户的track信息
        /// </summary>
        /// <returns></returns>
        public static string GetTrackModel()
        {
            // Per-account read of the trackInfo key, which both SetTrackModel and UpdateTrackModel
            // write.
            return IniReadValue("UserInfo", "trackInfo", CheckUserFile());
        }

        #endregion

        #region Set

        /// <summary>
        /// 根据USER设置用户的track信息
        /// </summary>
        public static void SetTrackModel(string strData)
        {
            IniWriteValue("UserInfo", "trackInfo", strData, CheckUserFile());
        }

        #endregion

        /// <summary>
        /// 根据USER获取学校+班级
        /// </summary>
        /// <returns></returns>
        public static string GetSchoolInfo()
        {
            // Returns "" when the key was never written to this account's file.
            return IniReadValue("UserInfo", "School", CheckUserFile());
        }

        /// <summary>
        /// 根据USER获取选中的学生
        /// </summary>
        /// <returns></returns>
        public static string GetSelectedStudentInfo()
        {
            // Per-account read; returns "" when nothing was stored.
            return IniReadValue("UserInfo", "SelectedStudents", CheckUserFile());
        }

        /// <summary>
        /// 根据USER设置获取用户信息
        /// </summary>
        /// <returns></returns>
        public static string GetUserLog()
        {
            // Tries the per-account file first and falls back to the root file when it is empty.
            // UpdateUserLog writes the same encrypted value to both files for signed-in users, so
            // the fallback covers a missing or cleared account file.
            string temp = IniReadValue("UserInfo", "UserLog", CheckUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                temp = IniReadValue("UserInfo", "UserLog", CheckRootUserFile());
            }

            // The stored text is encrypted JSON produced by UpdateUserLog, so it is passed to
            // Utils.Decrypt before returning.
            return Utils.Decrypt(temp);
        }

        /// <summary>
        /// 获取上次编辑的文档id，
        /// </summary>
        /// <returns></returns>
        public static string GetLastRensaTroId()
        {
            // Per-account only; UpdateLastRensaTroId writes this key.
            return IniReadValue("UserInfo", "lastSpaceModelId", CheckUserFile());
        }

        /// <summary>
        /// 获取上次列表视图的排序方式
        /// </summary>
        /// <returns></returns>
        public static FileSortType GetFileSortType()
        {
            string temp = IniReadValue("UserInfo", "filelistSortType", CheckUserFile());
            int type;
            // Non-numeric or missing text gives DateFromEarlyToOld. Any integer is cast without
            // checking that the enum defines it.
            if (int.TryParse(temp, out type))
            {
                return (FileSortType) type;
            }

            return FileSortType.DateFromEarlyToOld;
        }

        /// <summary>
        /// 获取是否需要提示删除的提示框
        /// </summary>
        /// <returns></returns>
        public static bool GetIsShowDeleteTipForm()
        {
            // Shows the tip by default until UpdateIsShowDeleteTipForm stores a false value.
            var temp = IniReadValue("UserInfo", "IsShowDeleteTipForm", CheckUserFile());
            if (string.IsNullOrEmpty(temp))
            {
                return true;
            }

            return temp.ToLower().Equals("true");
        }

        /// <summary>
        /// 更新文档页面滚动对应的位置
        /// </summary>
        public static void UpdatePageScrollPos(string mapId, int x, int y)
        {
            // The position is stored as "x,y" under the mapId key, so 120 and -40 become
            // "120,-40".
            var value = x + "," + y;
            IniWriteValue("UserInfo", mapId, value, CheckUserFile());
            // For a signed-in user, the value is mirrored to the shared root file and
            // UserAccount.Account is set to the email. Guests skip this step because their
            // per-account file already is the root file.
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", mapId, value, CheckRootUserFile());
            }
        }

        /// <summary>
        /// 获取文档页面滚动对应的位置
        /// </summary>
        public static Point GetPageScrollPos(string identifier)
        {
            try
            {
                // Reads only the per-account file. Empty text, a part count other than two, or a
                // non-integer part all give (0,0), and conversion errors are logged rather than
                // thrown. So "120,-40" gives (120,-40), while "5" or "a,b" gives the origin.
                var temp = IniReadValue("UserInfo", identifier, CheckUserFile());
                if (string.IsNullOrEmpty(temp))
                {
                    return new Point(0, 0);
                }

                // RemoveEmptyEntries means that ",5" has one part and is treated as malformed.
                var xy = temp.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
                //用户手动修改ini文件导致信息错误，重置
                if (xy.Length != 2)
                {
                    return new Point(0, 0);
                }

                var x = Convert.ToInt32(xy[0].Trim());
                var y = Convert.ToInt32(xy[1].Trim());
                return new Point(x, y);
            }
            catch (Exception e)
            {
                Logger.LogException("GetPageScrollPos error！", e);
            }

            return new Point(0, 0);
        }


        /// <summary>
        /// 更新是否需要提示删除的提示框
        /// </summary>
        public static void UpdateIsShowDeleteTipForm(bool show)
        {
            var key = "IsShowDeleteTipForm";
            // Stores "True" or "False", which GetIsShowDeleteTipForm reads back through its
            // lowercase comparison.
            IniWriteValue("UserInfo", key, show.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, show.ToString(), CheckRootUserFile());
            }
        }

        /// <summary>
        /// 更新上次编辑的RensaTro的id
        /// </summary>
        public static void UpdateLastRensaTroId(string spaceModelId)
        {
            var key = "lastSpaceModelId";
            // spaceModelId.ToString() throws on null before anything is written.
            IniWriteValue("UserInfo", key, spaceModelId.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, spaceModelId.ToString(), CheckRootUserFile());
            }
        }

        /// <summary>
        /// 更新列表视图的排序方式
        /// </summary>
        public static void UpdateFileListSortType(FileSortType fileSortType)
        {
            // The enum is stored as its integer text, which GetFileSortType parses back.
            var type = (int) fileSortType;
            var key = "filelistSortType";
            IniWriteValue("UserInfo", key, type.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, type.ToString(), CheckRootUserFile());
            }
        }

        public static void UpdateUserLog()
        {
            // Serializes the whole User.Instance to JSON and encrypts it, so every field the
            // serializer picks up ends up in the file.
            string userLog = Utils.Encrypt(JsonConvert.SerializeObject(User.Instance));
            var key = "UserLog";
            IniWriteValue("UserInfo", key, userLog, CheckUserFile());


            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, userLog, CheckRootUserFile());
            }
            else
            {
                // Guests only reset UserAccount.Account to "guest". Their value already went to
                // the UserIni file, which is their per-account file.
                UserAccount.Account = "guest";
            }
        }

        public static void UpdateTrackModel(string trackModel)
        {
            var key = "trackInfo";
            // Writes only the per-account file, unlike most Update methods, and uses the same key
            // as SetTrackModel.
            IniWriteValue("UserInfo", key, trackModel, CheckUserFile());
        }

        /// <summary>
        /// 根据USER设置set用户的userId
        /// </summary>
        /// <returns></returns>
        public static void UpdateZGIOIdModel(string model)
        {
            var key = "zhugeIdInfo";
            // model.ToString() throws on null before any write.
            IniWriteValue("UserInfo", key, model.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, model.ToString(), CheckRootUserFile());
            }
        }

        public static bool GetIsDebug()
        {
            var temp = IniReadValue("UserInfo", "IsDebug", CheckUserFile());
            // True when the text is exactly "Yes" or any casing of "true"; a missing key gives
            // false.
            return temp == "Yes" || temp.ToLower().Equals("true");
        }

        public static void UpdateIsDebug(bool value)
        {
            var key = "IsDebug";
            // Stores the output of bool.ToString, which GetIsDebug accepts through its lowercase
            // check.
            IniWriteValue("UserInfo", key, value.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, value.ToString(), CheckRootUserFile());
            }
        }

        /// <summary>
        /// 读取节点背景色
        /// </summary>
        /// <returns></returns>
        public static string GetNodeBackColorCache()
        {
            // The four colour caches live only in the root file, so they are shared by every
            // account and guest on the machine. Values are stored and returned verbatim.
            return IniReadValue("UserInfo", "NodeBgCache", CheckRootUserFile());
        }

        /// <summary>
        /// 写节点背景色
        /// </summary>
        public static void UpdateNodeBackColorCache(string value)
        {
            // Root file only, with no per-account copy.
            IniWriteValue("UserInfo", "NodeBgCache", value, CheckRootUserFile());
        }


        /// <summary>
        /// 读取节点边框色
        /// </summary>
        /// <returns></returns>
        public static string GetNodeBorderColorCache()
        {
            return IniReadValue("UserInfo", "NodeBdCache", CheckRootUserFile());
        }

        /// <summary>
        /// 写节点边框色
        /// </summary>
        public static void UpdateNodeBorderColorCache(string value)
        {
            // Root file only, paired with GetNodeBorderColorCache.
            IniWriteValue("UserInfo", "NodeBdCache", value, CheckRootUserFile());
        }


        /// <summary>
        /// 读取画布色
        /// </summary>
        /// <returns></returns>
        public static string GetMapBackColorCache()
        {
            return IniReadValue("UserInfo", "MapBgCache", CheckRootUserFile());
        }

        /// <summary>
        /// 写画布色
        /// </summary>
        public static void UpdateMapBackColorCache(string value)
        {
            // Root file only, paired with GetMapBackColorCache.
            IniWriteValue("UserInfo", "MapBgCache", value, CheckRootUserFile());
        }


        /// <summary>
        /// 读取线条颜色
        /// </summary>
        /// <returns></returns>
        public static string GetLineColorCache()
        {
            return IniReadValue("UserInfo", "LineCache", CheckRootUserFile());
        }

        /// <summary>
        /// 写线条颜色
        /// </summary>
        public static void UpdateLineColorCache(string value)
        {
            // Root file only, paired with GetLineColorCache.
            IniWriteValue("UserInfo", "LineCache", value, CheckRootUserFile());
        }

        /// <summary>
        /// 修改是否加载过引导文档
        /// </summary>
        public static void UpdateHasLoadGuideMap()
        {
            var key = "HasLoadGuideMap";
            //硬编码设置为是，不显示引导文档了
            bool hasLoaded = true;
            // The flag is fixed to true, so the stored value is always "Yes". This key uses Yes/No
            // rather than the true/false text of the other flags.
            var value = hasLoaded  ? "Yes" : "No";
            IniWriteValue("UserInfo", key, value.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, value.ToString(), CheckRootUserFile());
            }
        }

        #region VIP功能

        /// <summary>
        /// 保存弹出过打开后仍未VIP的VIP功能记录
        /// </summary>
        /// <param name="records"></param>
        public static void UpdateVIPFunctionRecordList(List<string> records)
        {
            // A null list is ignored, but an empty list writes "", which GetVIPFunctionRecordList
            // reads back as no records. This differs from SetABTestRecords, which skips empty
            // lists.
            if (records == null)
            {
                return;
            }

            var key = "FileRecordInfo";
            var str = string.Join(",", records.ToArray());
            IniWriteValue("UserInfo", key, str.ToString(), CheckUserFile());
        }

        /// <summary>
        /// 获取弹出过、打开后仍未VIP的VIP功能记录
        /// </summary>
        public static List<string> GetVIPFunctionRecordList()
        {
            var list = new List<string>();
            const string key = "FileRecordInfo";
            // Same comma parsing as GetABTestRecords, with trimming and dropped empty items, but
            // read from the per-account file.
            string[] functions = IniReadValue("UserInfo", key, CheckUserFile())
                .Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
            if (functions == null)
            {
                return list;
            }

            foreach (string id in functions)
            {
                list.Add(id.Trim());
            }

            return list;
        }

        /// <summary>
        /// 更新VIP功能列表、限免时间列表
        /// </summary>
        public static void UpdateVIPInfo(string vipInfo)
        {
            // Empty input is ignored, so the stored VIP info cannot be cleared here. Non-empty
            // text is encrypted before it is stored.
            if (string.IsNullOrEmpty(vipInfo))
            {
                return;
            }

            var key = "FileFormateInfo";
            vipInfo = Utils.Encrypt(vipInfo);
            IniWriteValue("UserInfo", key, vipInfo, CheckUserFile());
        }

        /// <summary>
        /// 获取VIP功能列表、限免期限时间列表
        /// </summary>
        /// <returns></returns>
        public static string GetVIPInfo()
        {
            var key = "FileFormateInfo";
            var vipInfoEncrypted = IniReadValue("UserInfo", key, CheckUserFile());
            // A missing entry returns "" without calling Decrypt.
            if (string.IsNullOrEmpty(vipInfoEncrypted))
            {
                return "";
            }

            var vipInfo = Utils.Decrypt(vipInfoEncrypted);
            return vipInfo;
        }

        #endregion

        /// <summary>
        /// 根据USER设置最近打开的文档id
        /// </summary>
        public static void UpdateSortedProjectIdList(List<string> workSpaceIdlist)
        {
            if (workSpaceIdlist == null)
            {
                return;
            }

            var key = "SortedProjectIdList";

            // The comma join keeps the caller's order, so GetSortedProjectIdList returns the ids
            // in the same sequence. Null is ignored, while an empty list clears the value.
            var str = string.Join(",", workSpaceIdlist.ToArray());

            IniWriteValue("UserInfo", key, str.ToString(), CheckUserFile());

            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, str.ToString(), CheckRootUserFile());
            }
        }

        public static List<string> GetSortedProjectIdList()
        {
            var list = new List<string>();
            const string key = "SortedProjectIdList";
            // Reads only the per-account file, trimming items and dropping empty ones.
            string[] ids = IniReadValue("UserInfo", key, CheckUserFile())
                .Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
            if (ids == null)
            {
                return list;
            }

            foreach (string id in ids)
            {
                list.Add(id.Trim());
            }

            return list;
        }

        /// <summary>
        /// 根据USER设置set左侧列表是否折叠
        /// </summary>
        /// <returns></returns>
        public static void UpdateLeftListFoldedState(bool folded)
        {
            // Written as lowercase "true" or "false" and mirrored to the root file for signed-in
            // users.
            var value = folded ? "true" : "false";
            var key = "LeftListFolded";
            IniWriteValue("UserInfo", key, value.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, value.ToString(), CheckRootUserFile());
            }
        }

        /// <summary>
        /// 根据USER设置set右侧视图是否折叠
        /// </summary>
        public static void UpdateRightViewFoldedState(bool folded)
        {
            // Same storage as the left-list flag, under the RightViewFolded key.
            var value = folded ? "true" : "false";
            var key = "RightViewFolded";
            IniWriteValue("UserInfo", key, value.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, value.ToString(), CheckRootUserFile());
            }
        }

        /// <summary>
        /// 是否折叠左侧列表
        /// </summary>
        /// <returns></returns>
        public static bool GetIsFoldedLeftView()
        {
            var state = IniReadValue("UserInfo", "LeftListFolded", CheckUserFile());
            // The view is unfolded by default when the key was never set.
            if (string.IsNullOrEmpty(state))
            {
                return false;
            }

            return state.ToLower().Equals("true");
        }

        /// <summary>
        /// 是否折叠右侧列表
        /// </summary>
        /// <returns></returns>
        public static bool GetIsFoldedRightView()
        {
            var state = IniReadValue("UserInfo", "RightViewFolded", CheckUserFile());
            // The view is unfolded by default when the key was never set.
            if (string.IsNullOrEmpty(state))
            {
                return false;
            }

            return state.ToLower().Equals("true");
        }

        /// <summary>
        /// 设置关联搜索框弹开状态
        /// </summary>
        public static void UpdateAssociateState(bool opened)
        {
            // Global open state under UserInfo. The overload that takes an id keeps separate
            // entries in the AssociateInfo section.
            var value = opened ? "true" : "false";
            var key = "AssociateOpen";
            IniWriteValue("UserInfo", key, value.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, value.ToString(), CheckRootUserFile());
            }
        }

        /// <summary>
        /// 设置关联搜索框弹开状态
        /// </summary>
        public static bool UpdateAssociateState(string id, bool opened)
        {
            try
            {
                var value = opened ? "true" : "false";
                // Returns false without writing for an empty id.
                if (string.IsNullOrEmpty(id))
                {
                    return false;
                }

                var key = id;
                IniWriteValue("AssociateInfo", key, value.ToString(), CheckUserFile());
                var email = User.Instance.Email;
                if (!string.IsNullOrEmpty(email) && email != "guest")
                {
                    UserAccount.Account = email;
                    IniWriteValue("AssociateInfo", key, value.ToString(), CheckRootUserFile());
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception, such as a file that cannot be created, is logged and reported as
                // false. A true result only means the writes were issued, because the Win32
                // results are not checked.
                Logger.LogException("UpdateAssociateInfo error！", e);
                return false;
            }
        }

        /// <summary>
        /// 获取关联搜索框弹开状态
        /// </summary>
        public static bool GetAssociateState(string id)
        {
            try
            {
                // Open by default for an id that was never stored. Exceptions are logged and also
                // give true.
                var state = IniReadValue("AssociateInfo", id, CheckUserFile());
                if (string.IsNullOrEmpty(state))
                {
                    return true;
                }

                return state.ToLower().Equals("true");
            }
            catch (Exception e)
            {
                Logger.LogException("GetAssociateInfo error！", e);
            }

            return true;
        }

        /// <summary>
        /// 获取关联搜索框弹开状态
        /// </summary>
        public static bool GetAssociateState()
        {
            // Reads the global key, not the per-id entries; open by default.
            var state = IniReadValue("UserInfo", "AssociateOpen", CheckUserFile());
            if (string.IsNullOrEmpty(state))
            {
                return true;
            }

            return state.ToLower().Equals("true");
        }

        /// <summary>
        /// 设置公式模式数值模式
        /// </summary>
        public static bool UpdateFormulaMode(bool opened)
        {
            // Returns true once the writes are issued, and false after logging an exception.
            try
            {
                var value = opened ? "true" : "false";
                var key = "FormulaState";
                IniWriteValue("UserInfo", key, value.ToString(), CheckUserFile());
                var email = User.Instance.Email;
                if (!string.IsNullOrEmpty(email) && email != "guest")
                {
                    UserAccount.Account = email;
                    IniWriteValue("UserInfo", key, value.ToString(), CheckRootUserFile());
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.LogException("UpdateFormulaMode error！", e);
                return false;
            }
        }

        /// <summary>
        /// 获取公式模式数值模式
        /// </summary>
        public static bool GetFormulaMode()
        {
            var state = IniReadValue("UserInfo", "FormulaState", CheckUserFile());
            // A missing value means true.
            if (string.IsNullOrEmpty(state))
            {
                return true;
            }

            return state.ToLower().Equals("true");
        }

        /// <summary>
        /// 设置用户隐私协议和用户服务协议勾选情况
        /// </summary>
        public static void UpdatePrivacyAndTermsState(bool agreed)
        {
            // Stored as lowercase text and mirrored for signed-in users.
            var value = agreed ? "true" : "false";
            var key = "PrivacyAndTermsAgreed";
            IniWriteValue("UserInfo", key, value.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, value.ToString(), CheckRootUserFile());
            }
        }

        /// <summary>
        /// 获取用户隐私协议和用户服务协议勾选情况
        /// </summary>
        public static bool GetPrivacyAndTermsState()
        {
            var state = IniReadValue("UserInfo", "PrivacyAndTermsAgreed", CheckUserFile());
            // Not agreed until a value is stored. Anything other than some casing of "true" counts
            // as not agreed.
            if (string.IsNullOrEmpty(state))
            {
                return false;
            }

            return state.ToLower().Equals("true");
        }

        /// <summary>
        /// 设置是否自动同步
        /// </summary>
        public static void UpdateAutoSyncInterval(int value)
        {
            var key = "AutoSyncInterval";
            // Stores the interval as decimal text.
            IniWriteValue("UserInfo", key, value.ToString(), CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("UserInfo", key, value.ToString(), CheckRootUserFile());
            }
        }

        /// <summary>
        /// 获取是否自动同步
        /// </summary>
        public static string GetAutoSyncInterval()
        {
            var state = IniReadValue("UserInfo", "AutoSyncInterval", CheckUserFile());
            // Returns the raw text, or "" when unset; parsing is left to the caller.
            if (string.IsNullOrEmpty(state))
            {
                return "";
            }

            return state;
        }

        #endregion

        #region 版本信息

        /// <summary>
        /// 获取当前版本信息
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentVersion()
        {
            // Reads from the file named by the Version setting, which does not depend on the
            // signed-in account.
            return IniReadValue("version", "currentversion", CheckVersionFile());
        }

        public static void SetCurrentVersion(string value)
        {
            IniWriteValue("version", "currentversion", value, CheckVersionFile());
        }


        /// <summary>
        /// 根据当前版本信息，获取对应的版本类型
        /// </summary>
        /// <returns></returns>
        public static string GetVersionLabel(string version)
        {
            // The version string is used as the key, so each version maps to its own label.
            return IniReadValue("version", version, CheckVersionFile());
        }

        public static void SetVersionLabel(string version, string label)
        {
            IniWriteValue("version", version, label, CheckVersionFile());
        }

        /// <summary>
        /// 获取新版本信息
        /// </summary>
        /// <returns></returns>
        public static string GetNewVersion()
        {
            return IniReadValue("version", "version_code", CheckVersionFile());
        }

        public static string GetIgnoreVersion()
        {
            return IniReadValue("version", "version_ignore", CheckVersionFile());
        }

        /// <summary>
        /// 设置新版本信息
        /// </summary>
        public static void SetNewVersion(string value)
        {
            IniWriteValue("version", "version_code", value, CheckVersionFile());
        }

        public static void SetIgnoreVersion(string value)
        {
            IniWriteValue("version", "version_ignore", value, CheckVersionFile());
        }

        /// <summary>
        /// 获取升级策略
        /// </summary>
        /// <returns></returns>
        public static string GetPolicy()
        {
            return IniReadValue("version", "update_policy", CheckVersionFile());
        }

        public static void SetPolicy(string value)
        {
            IniWriteValue("version", "update_policy", value, CheckVersionFile());
        }

        /// <summary>
        /// 获取新版本请求地址
        /// </summary>
        /// <returns></returns>
        public static string GetAddress()
        {
            return IniReadValue("version", "download_url", CheckVersionFile());
        }

        public static void SetAddress(string value)
        {
            IniWriteValue("version", "download_url", value, CheckVersionFile());
        }

        /// <summary>
        /// 获取版本更新内容
        /// </summary>
        /// <returns></returns>
        public static string GetContent()
        {
            return IniReadValue("version", "update_logs", CheckVersionFile());
        }

        public static void SetContent(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // CRLF is replaced before a lone LF, so each Windows line break becomes one caret
                // rather than two. For example, "a\r\nb\nc" becomes "a^b^c", and a lone CR is
                // kept. GetContent returns the caret form, so readers must turn carets back into
                // line breaks.
                value = value.Replace("\r\n", "^").Replace("\n", "^"); //保持在同一行显示
            }

            // A null value reaches the write unchanged.
            IniWriteValue("version", "update_logs", value, CheckVersionFile());
        }

        /// <summary>
        /// 获取下载的版本
        /// </summary>
        /// <returns></returns>
        public static string GetDownloadVersion()
        {
            return IniReadValue("version", "updateFileVersion", CheckVersionFile());
        }

        /// <summary>
        /// 设置下载的版本信息
        /// </summary>
        /// <returns></returns>
        public static void SetDownloadVersion(string value)
        {
            IniWriteValue("version", "updateFileVersion", value, CheckVersionFile());
        }


        /// <summary>
        /// 获取下载的文件名
        /// </summary>
        /// <returns></returns>
        public static string GetDownloadName()
        {
            return IniReadValue("version", "updateFileName", CheckVersionFile());
        }

        /// <summary>
        /// 设置下载的文件名称
        /// </summary>
        /// <returns></returns>
        public static void SetDownloadName(string value)
        {
            IniWriteValue("version", "updateFileName", value, CheckVersionFile());
        }

        /// <summary>
        /// 获取是否已更新过
        /// </summary>
        /// <returns></returns>
        public static string GetIsUpdate()
        {
            return IniReadValue("version", "isnotupdate", CheckVersionFile());
        }

        public static void SetIsUpdate(string value)
        {
            // The value is stored exactly as given; no format is enforced.
            IniWriteValue("version", "isnotupdate", value, CheckVersionFile());
        }

        #endregion

        #region QQInfo

        /// <summary>
        /// 根据USER保存用户的QQ
        /// </summary>
        public static void SaveQQ(string qq)
        {
            // Mirrored to the root file for signed-in users, but GetQQ reads only the per-account
            // file.
            IniWriteValue("QQInfo", "QQ", qq, CheckUserFile());
            var email = User.Instance.Email;
            if (!string.IsNullOrEmpty(email) && email != "guest")
            {
                UserAccount.Account = email;
                IniWriteValue("QQInfo", "QQ", qq, CheckRootUserFile());
            }
        }

        public static string GetQQ()
        {
            return IniReadValue("QQInfo", "QQ", CheckUserFile());
        }

        #endregion

        public static void SaveDelRecords(string delRecords)
        {
            // Per-account only, with no mirror to the root file.
            IniWriteValue("DelRecords", "DelMap", delRecords, CheckUserFile());
        }

        public static string GetDelRecords()
        {
            return IniReadValue("DelRecords", "DelMap", CheckUserFile());
        }

        /// <summary>
        /// 获取导图图片的大小
        /// </summary>
        public static string GetImageMaxSize()
        {
            // Reads the application's appSettings rather than an INI file; a missing key returns
            // null.
            return ConfigurationManager.AppSettings["ImageMaxSize"];
        }


        /// <summary>
        /// 获取方案类型
        /// </summary>
        public static string GetServerMode()
        {
            // Same appSettings lookup; null when the key is absent.
            return ConfigurationManager.AppSettings["ServerMode"];
        }

        public static string GetDefLeftMargin()
        {
            return ConfigurationManager.AppSettings["DefLeftMargin"];
        }

        /// <summary>
        /// 获取AutoConnect
        /// </summary>
        public static string GetAutoConnectMode()
        {
            return ConfigurationManager.AppSettings["AutoConnect"];
        }
    }
}
