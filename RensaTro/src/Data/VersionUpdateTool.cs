/*
 * Looks for a newer installer on the server in the background, downloads it into a fixed per-user
 * folder and prompts the user with an update dialog. CheckVersion stores its callback and flag in
 * static fields and starts a thread-pool check; updateVersionInfo writes the chosen release into
 * ConfigHelper settings, then either downloads or prompts. ShowUpdateInformationFromIni reads back
 * what this or an earlier run recorded. When the server gives nothing or fails, DelayCheckVersion
 * retries after CheckVersionTime until a recorded package has been handled.
 */
using RensaTro.View.Other;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RensaTro.Data {
    public class VersionUpdateTool {
        /// <summary>
        /// Target of the current download; DownloadFileCompleted reads it to check, record or
        /// delete the file.
        /// </summary>
        private static string savefile = string.Empty;
        private static WebClient client = null;
        private static int CheckVersionTime = 120 * 1000; //两分钟
        /// <summary>
        /// Set just before StartDownload so DownloadFileCompleted can record which version the file
        /// holds.
        /// </summary>
        private static Version downloadVersion;
        private static bool m_isStudentiVersion = false;

        private static readonly string _basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RensaTro\\1.0.0.0\\";

        /// <summary>
        /// Built in CheckVersion; until then File.Exists(null) is false, so StartDownload and
        /// ShowUpdateInformationFromIni do nothing.
        /// </summary>
        private static string iniPath;
        private static Action FinishAction;

        /// <summary>
        /// Returns at once while the check runs on the thread pool; a second call overwrites the
        /// stored callback and flag.
        /// </summary>
        public static void CheckVersion(Action finishAction,bool isStudentVersion) {
            FinishAction = finishAction;
            m_isStudentiVersion = isStudentVersion;
            var userFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var iniFile = ConfigurationManager.AppSettings["Version"];
            iniPath = userFolder + iniFile;
            Task.Run(() => CheckVersion());
        }

        /// <summary>
        /// Any exception from the server call or from updateVersionInfo, such as Version.Parse
        /// rejecting a malformed edition, lands in the catch and schedules a retry.
        /// </summary>
        private static void CheckVersion() {
            try {
                var versionInfo = new ServerHelp().GetUpdateInformation(DownloadChannel.OfficialWebsite);
                if (versionInfo != null) {
                    var localVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
                    if (!string.IsNullOrEmpty(versionInfo.grayReleasedUrl) && versionInfo.cycle > 0 && !string.IsNullOrEmpty(versionInfo.range) && versionInfo.range.Length <= versionInfo.cycle) {
                        // The label is stored per gray edition, so the client keeps the same
                        // label, and the same in-or-out result, on later checks.
                        string text = ConfigHelper.GetVersionLabel(versionInfo.grayReleasedEdition);
                        if (string.IsNullOrEmpty(text)) {
                            text = Utils.GetRandomCharacter(versionInfo.cycle);
                            if (!string.IsNullOrEmpty(text)) {
                                ConfigHelper.SetVersionLabel(versionInfo.grayReleasedEdition, text);
                            }
                        }
                        // Membership is a substring test: with range "ab" and label "b" the gray
                        // release is taken and the normal one skipped.
                        if (!string.IsNullOrEmpty(text) && versionInfo.range.Contains(text)) {
                            updateVersionInfo(versionInfo, localVersion, isGrayVersion: true);
                            return;
                        }
                    }

                    // If edition or URL is empty nothing happens and no retry is scheduled.
                    if (!string.IsNullOrEmpty(versionInfo.edition) && !string.IsNullOrEmpty(versionInfo.url)) {
                        updateVersionInfo(versionInfo, localVersion, isGrayVersion: false);
                    }
                } else {
                    DelayCheckVersion();
                }
            } catch (Exception ex) {
                DelayCheckVersion();
                ELLEDEX.Infrastructure.Log.Logger.LogException("获取安装信息失败！", ex);
            }
        }

        /// <summary>
        /// A handled package from an earlier download ends the retry loop; otherwise CheckVersion
        /// runs again after the delay on the thread pool.
        /// </summary>
        private static void DelayCheckVersion() {
            if (!ShowUpdateInformationFromIni()) {
                Task.Delay(CheckVersionTime).ContinueWith(_ => CheckVersion());
            }
        }

        /// <summary>
        /// Settings are written before any comparison, so StartDownload and the prompt read the
        /// same edition, address and notes.
        /// </summary>
        private static void updateVersionInfo(UpdateInformation versionInfo, string localVersion, bool isGrayVersion) {
            var edition = "";
            var url = "";
            var content = "";

            ConfigHelper.SetCurrentVersion(localVersion);
            ConfigHelper.SetPolicy(versionInfo.force);
            if (isGrayVersion) {
                edition = versionInfo.grayReleasedEdition;
                url = versionInfo.grayReleasedUrl;
                content = versionInfo.grayReleasedContent;
            } else {
                edition = versionInfo.edition;
                url = versionInfo.url;
                content = versionInfo.content;
            }
            ConfigHelper.SetNewVersion(edition);
            ConfigHelper.SetAddress(url);
            ConfigHelper.SetContent(content);
            Version newVersion = Version.Parse(edition);
            Version currentVersion = Version.Parse(localVersion);

            string downloadedVersion = ConfigHelper.GetDownloadVersion();
            string files = ConfigHelper.GetDownloadName();
            string downloadedFile = GetUpdateFilePath();
            
            if (!string.IsNullOrEmpty(downloadedVersion) && !string.IsNullOrEmpty(downloadedFile) && File.Exists(downloadedFile)) {
                Version downloadedNewVersion = Version.Parse(downloadedVersion);

                // A new download starts only when the server beats both the package on disk and
                // the running app, e.g. running 1.2.0, on disk 1.3.0, server 1.4.0.
                if (newVersion > downloadedNewVersion && newVersion > currentVersion) {
                    if (newVersion > downloadedNewVersion && newVersion > currentVersion) {
                        downloadVersion = newVersion;
                        Logger.LogInfo("安装包分发服务器上版本最新，需要下载更新包！");
                        StartDownload();
                    } else if (downloadedNewVersion > currentVersion) {
                        Logger.LogInfo("本地更新包版本最新，直接提示用户是否更新！");
                        ShowUpdateInformationFromIni();
                    }
                } else {
                    // Otherwise the package on disk is prompted for and then forgotten, e.g.
                    // running 1.2.0, on disk and server both 1.3.0; the clearing runs after the
                    // dialog closes because it is shown through Dispatcher.Invoke.
                    ShowUpdateInformationFromIni();
                    ConfigHelper.SetDownloadVersion("");
                    ConfigHelper.SetDownloadName("");
                }
            } else if (newVersion > currentVersion) {
                downloadVersion = newVersion;
                StartDownload();
            }
        }

        /// <summary>
        /// True means the recorded package was handled (ignored, flagged as updating, or shown);
        /// false, with no settings file, no package or no newer version, lets DelayCheckVersion
        /// retry.
        /// </summary>
        private static bool ShowUpdateInformationFromIni() {
            Version currentVersion = Version.Parse(Assembly.GetExecutingAssembly().GetName().Version.ToString(3));

            if (File.Exists(iniPath)) {
                string downloadedVersion = ConfigHelper.GetDownloadVersion();
                string files = ConfigHelper.GetDownloadName();

                string file = GetUpdateFilePath();
                if (!string.IsNullOrEmpty(downloadedVersion) && File.Exists(file)) {
                    Version downloadedNewVersion = Version.Parse(downloadedVersion);
                    Logger.LogInfo("正在比较更新包版本与当前版本...");
                    string ignoreVersion = ConfigHelper.GetIgnoreVersion();
                    if (!string.IsNullOrEmpty(ignoreVersion)) {
                        var igv = Version.Parse(ignoreVersion);
                        // An ignore version at or above the package suppresses the prompt:
                        // ignoring 1.3.0 hides a 1.3.0 package but not 1.3.1.
                        if (igv != null && igv >= downloadedNewVersion) {
                            return true;
                        }
                    }
                    // Notes stored by updateVersionInfo are split on '^' into separate log lines.
                    if (downloadedNewVersion > currentVersion) {
                        //show window
                        var updateContnent = new UpdateContent() {
                            version_code = ConfigHelper.GetNewVersion(),
                            download_url = ConfigHelper.GetAddress(),
                            filePath = file,
                            update_logs = ConfigHelper.GetContent().Split('^').ToList()
                        };
                        string policy = ConfigHelper.GetPolicy();
                        if (!string.IsNullOrEmpty(policy)) {
                            updateContnent.update_policy = Convert.ToInt16(policy);
                        }

                        // With the flag at "true" no dialog opens, yet true stops further retries.
                        var isUpdate = ConfigHelper.GetIsUpdate();
                        if (isUpdate == "true") {
                            return true;
                        }

                        Dictionary<string, UpdateContent> dics = new Dictionary<string, UpdateContent>();
                        dics.Add("windows", updateContnent);

                        // Invoke blocks this worker until the modal dialog closes; the main window
                        // is activated first so the dialog opens in front of it. With no
                        // Application.Current nothing is shown, yet true is returned.
                        Application.Current?.Dispatcher.Invoke(() => {
                            var windows = Application.Current.Windows;
                            if (windows != null && windows.Count > 0) {
                                foreach (var window in windows) {
                                    var mainWindow = window as MainWindow;
                                    if (mainWindow != null) {
                                        mainWindow.Activate();
                                        break;
                                    }
                                }
                            }

                            var updateWindow = new UpdateWindow(dics, FinishAction);
                            updateWindow.ShowDialog();
                        });

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs the address written by updateVersionInfo; an existing package's folder is emptied
        /// first.
        /// </summary>
        public static void StartDownload() {
            if (File.Exists(iniPath)) {
                var address = ConfigHelper.GetAddress();
                if (!string.IsNullOrEmpty(address)) {
                    string file = GetUpdateFilePath();
                    if (!string.IsNullOrEmpty(file)) {
                        if (File.Exists(file)) {
                            try {
                                CleanFolder(Path.GetDirectoryName(file));
                            } catch (Exception) {
                                // ignored
                            }
                        }
                        DownloadFile(address, file, DownloadFileCompleted);
                    }
                }
            }
        }

        /// <summary>
        /// A new WebClient per download, with a null proxy so it connects directly; the result
        /// arrives in the completion handler, not from this method.
        /// </summary>
        private static void DownloadFile(string url, string saveFile, AsyncCompletedEventHandler downloadFileCompleted) {
            client = new WebClient();
            client.Proxy = null;
            if (downloadFileCompleted != null) {
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(downloadFileCompleted);
            }
            client.DownloadFileAsync(new Uri(url), saveFile);
            savefile = saveFile;
        }

        private static void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            // A cancelled or failed transfer is deleted and nothing is recorded, so no prompt
            // points at a partial file.
            if (e.Cancelled || e.Error != null) {
                try {
                    File.Delete(savefile);
                } catch {
                    // ignored
                }
                return;
            }
            if (File.Exists(savefile)) {
                try {
                    // Files under 1000 bytes are discarded as not an installer; if opening throws,
                    // the check is skipped and the file is still recorded.
                    FileStream fs = File.Open(savefile, FileMode.Open);
                    long FileLength = fs.Length;
                    fs.Close();
                    if (FileLength < 1000) {//小于1000字节
                        File.Delete(savefile);
                        return;
                    }
                } catch {
                }
                // This record is what later makes ShowUpdateInformationFromIni and
                // updateVersionInfo treat the package as downloaded.
                ConfigHelper.SetDownloadVersion(downloadVersion.ToString());
                ConfigHelper.SetDownloadName(Path.GetFileName(savefile));
                
                //show window
                if (m_isStudentiVersion) {
                    // Without the student flag the prompt waits for a later check.
                    ShowUpdateInformationFromIni();
                }
            }

        }

        /// <summary>
        /// Creates missing folders and returns the fixed &lt;base&gt;\Update\RensaTro.msi, so each
        /// download replaces the same file.
        /// </summary>
        private static string GetUpdateFilePath() {
            string filename = "RensaTro.msi";

            if (!Directory.Exists(_basePath)) {
                Directory.CreateDirectory(_basePath);
            }
            var pathFolder = Path.Combine(_basePath, "Update");
            if (!Directory.Exists(pathFolder)) {
                Directory.CreateDirectory(pathFolder);
            }

            if (!string.IsNullOrEmpty(filename)) {
                string fileName = Path.GetFileName(filename);
                return Path.Combine(pathFolder, fileName);
            }
            return null;
        }

        //删除目录下的所有文件和文件夹，但保留目录
        private static void CleanFolder(string dir) {
            foreach (string entry in Directory.GetFileSystemEntries(dir)) {
                if (File.Exists(entry)) {
                    try {
                        FileInfo fi = new FileInfo(entry);
                        // File.Delete rejects read-only files, so the attribute is reset first;
                        // any failure skips just that entry.
                        if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            fi.Attributes = FileAttributes.Normal;

                        File.Delete(entry);
                    } catch {
                        // ignored
                    }
                } else {
                    try {
                        DirectoryInfo directoryInfo = new DirectoryInfo(entry);
                        // Only subfolders with files directly inside are recursed into; the
                        // non-recursive Directory.Delete throws on a folder still holding entries,
                        // which is then left in place.
                        if (directoryInfo.GetFiles().Length != 0) {
                            CleanFolder(directoryInfo.FullName);
                        }
                        Directory.Delete(entry);
                    } catch {
                        // ignored
                    }
                }
            }
        }
    }
}
