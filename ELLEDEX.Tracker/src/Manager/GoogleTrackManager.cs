/*
 * Sends usage, payment, sync and error events from the application to Google Universal Analytics
 * through the UniversalAnalytics client. A single lazily created instance must first receive
 * InitWithTrackModel, which builds the client from the supplied user data, builds the tracker only
 * when the isTrack setting is "true", and subscribes to Logger's detail events. Every Record
 * method funnels into one of the two RecordEvent overloads, which send nothing while no tracker
 * exists. Logger events are split by MessageType into RecordError or RecordException, both of
 * which report under the "Exception" category.
 */
using Echovoice.UniversalAnalytics;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker.Manager;
using ELLEDEX.Tracker.Model;
using System;
using System.Configuration;
using System.Management;
using System.Reflection;

/*
 * 
 * 本类集成Google的Universal Analytics功能，是对UniversalAnalytics包的包装
 * 
 */

namespace ELLEDEX.Tracker.Manager
{

    /// <summary>
    /// Holds the shared client and tracker that all Record calls reuse; reach it through Instance.
    /// </summary>
    public class GoogleTrackManager
    {

        #region var
        /// <summary>
        /// 实际的跟踪展示对象
        /// </summary>
        private UATracker tracker;
        /// <summary>
        /// Carries the client and user IDs from TrackModel and, when tracking is on, the custom
        /// user agent; it is passed with every event.
        /// </summary>
        private UAClient client;

        /// <summary>
        /// 跟踪使用的用户，设备等基本信息
        /// </summary>
        public GoogleTrackModel TrackModel;

        /// <summary>
        /// Set once in the constructor from the AppType setting.
        /// </summary>
        private bool InnerVersion = false;
        #endregion

        /// <summary>
        /// Created on the first read of Instance and kept for the process lifetime.
        /// </summary>
        private static GoogleTrackManager _Instance;


        /// <summary>
        /// Private so that Instance is the only way to obtain the manager.
        /// </summary>
        private GoogleTrackManager()
        {
            // A missing AppType key converts to 0 as well, since Convert.ToInt32 of a null string
            // returns 0, so InnerVersion is also true then; a non-numeric value throws here.
            if (
                  Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]) == 0
                )
            {
                InnerVersion = true;
            }
        }

        /// <summary>
        /// Becomes true only when isTrack is "true"; otherwise a later InitWithTrackModel call runs
        /// again, replacing the client and adding another Logger subscription.
        /// </summary>
        private bool Initialized = false;
        public static GoogleTrackManager Instance
        {
            get
            {
                // Creation is a plain null check with no locking.
                if (_Instance == null)
                {

                    _Instance = new GoogleTrackManager();
                }
                return _Instance;
            }
        }

        public void InitWithTrackModel(GoogleTrackModel trackData)
        {
            if (Initialized == true)
            {
                return;
            }
            // The client is built before isTrack is checked; the tracker is only built when
            // isTrack is "true", so RecordEvent sends nothing otherwise.
            this.TrackModel = trackData;
            // A null argument is replaced by a default model so the client constructor below still
            // receives its IDs from an object.
            if (TrackModel == null)
            {
                TrackModel = new GoogleTrackModel();
            }

            // Built whether or not tracking is enabled, so the client always exists after this
            // call even when the tracker stays null.
            this.client = new UAClient(TrackModel.clientID, TrackModel.Id);
            if (ConfigurationManager.AppSettings["isTrack"] == "true")
            {
                Initialized = true;
            }
            if (Initialized)
            {
                tracker = new UATracker("UA-XXXXXXXXX-X");
                // Throws if the VersionName key is absent, because ToString is called on the raw
                // setting.
                String appName = ConfigurationManager.AppSettings["VersionName"].ToString();

                String appVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
                // For appName "App" and version "2.1.5" on Windows this yields "App/App (Windows
                // Win32NT) Version/2.1.5", where the platform text comes from the PlatformID enum
                // name.
                string userAgent = appName + "/" + appName + " (Windows " + System.Environment.OSVersion.Platform + ") Version/" + appVersion;
                this.client.UserAgentOverride(userAgent);

            }
            // Subscribed on every call that gets past the Initialized check, so from then on
            // Logger detail messages are forwarded to Analytics.
            Logger.TrackDetailEvent += new Logger.TrackDetailEventHandler(Logger_TrackDetailEvent);
        }

        /// <summary>
        /// Error messages keep the message as the event action, while every other category goes
        /// through RecordException, which uses the edition string as action and joins message and
        /// details into the label.
        /// </summary>
        private void Logger_TrackDetailEvent(MessageType logCategory, string message, string details)
        {
            if (logCategory == MessageType.Error)
            {
                RecordError(message, details);
            }
            else
            {
                RecordException(message, details);
            }
        }

        /// <summary>
        /// Unlike RecordEvent, this call has no try/catch, so an exception thrown when starting the
        /// send reaches the caller.
        /// </summary>
        public void SendUserInfo(string channelData, string label)
        {
            string Category = "新用户";
            // Nothing is sent before InitWithTrackModel or when tracking is disabled.
            this.tracker?.TrackEventAsync(Category, channelData, label, client);
        }


        #region Track

        /// <summary>
        /// 根据类型和消息进行跟踪
        /// </summary>
        /// <param name="message">消息内容</param>
        public void TrackedMessage(string message)
        {
        }

        /// <summary>
        /// 记录异常
        /// </summary>
        /// <param name="exception"></param>
        public void TrackException(string exception)
        {
        }
        #endregion


        #region RecordEvent

        /// <summary>
        /// 记录事件
        /// </summary>
        /// <param name="catogory"></param>
        /// <param name="action"></param>
        public void RecordEvent(string catogory, string action)
        {
            // The returned task is not awaited, so only exceptions raised while starting the call
            // are swallowed here.
            try
            {
                // A null tracker makes this a no-op, which covers both calls before initialization
                // and disabled tracking.
                this.tracker?.TrackEventAsync(catogory, action, this.client);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 记录一个事件
        /// </summary>
        /// <param name="catogory">事件分类</param>
        /// <param name="action">事件动作</param>
        /// <param name="label">事件标签</param>
        public void RecordEvent(string catogory, string action, string label)
        {
            try
            {
                this.tracker?.TrackEventAsync(catogory, action, label, this.client);
            }
            catch (Exception) { }
        }
        #endregion

        #region Record Exception


        /// <summary>
        /// 记录会出现异常的事件
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void RecordException(string message, Exception exception)
        {
            // A null exception gives an empty detail, so the label is just the message.
            string detail = "";
            if (exception != null)
            {
                detail = exception.ToString();
            }
            this.RecordException(message, detail);
        }

        /// <summary>
        /// 记录异常
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void RecordException(string message, string exception)
        {
            // Grouping by edition lets exception reports be filtered per product edition.
            string action = Utils.GetEdition();
            string label = message;
            // The two strings are joined with no separator, so "Save failed" and "IOException:
            // disk full" give the label "Save failedIOException: disk full"; a null detail leaves
            // the label as the message.
            if (exception != null)
            {
                label += exception.ToString();
            }

            // Shares the "Exception" category with RecordError, which instead puts the message in
            // the action.
            this.RecordEvent("Exception", action, label);
        }

        /// <summary>
        /// 记录错误
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void RecordError(string message, string exception)
        {
            // The message becomes the action and the detail the label, with no edition attached.
            this.RecordEvent("Exception", message, exception);
        }
        #endregion


        #region BasicOperation

        //新建文档
        public void RecordNewFile()
        {
            this.RecordEvent("基本操作", "新建文件");
        }

        //流程图
        public void RecordNewFlowChart()
        {
            this.RecordEvent("基本操作", "新建流程图");
        }

        //新建图片
        public void RecordNewImage()
        {
            this.RecordEvent("基本操作", "插入图片");

        }

        //插入表格
        public void RecordInsertTable()
        {
            this.RecordEvent("基本操作", "插入表格");
        }

        public void RecordInsertFormula()
        {
            // Reported under its own category rather than the basic operations category used by
            // the neighbouring methods.
            this.RecordEvent("公式", "插入公式内容");
        }

        //插入链接
        public void RecordInsertLink()
        {
            this.RecordEvent("基本操作", "插入链接");

        }

        //换行结束编辑
        public void RecordEnterToExit()
        {
            this.RecordEvent("基本操作", "换行导致结束编辑");
        }



        /// <summary>
        /// The event is the same for every skin because the skin argument is not included.
        /// </summary>
        public void RecordEnterChangeSkin(string skin)
        {
            this.RecordEvent("基本操作", "切换皮肤");
        }

        //子图
        public void RecordContentMap()
        {
            this.RecordEvent("基本操作", "使用子图");
        }

        //View Help
        public void RecordViewHelp()
        {
            this.RecordEvent("基本操作", "使用帮助");
        }

        //Login
        public void RecordLogin()
        {
            this.RecordEvent("基本操作", "登录");
        }

        //Register
        public void RecordRegister()
        {
            this.RecordEvent("基本操作", "注册");
        }

        #endregion

        #region VIP
        /// <summary>
        /// The event is the same for every function because functionID is not included.
        /// </summary>
        public void RecordViewVIP(string functionID)
        {
            this.RecordEvent("VIP浏览", "进入VIP页面");
        }

        public void RecordViewVIPAds()
        {
            this.RecordEvent("VIP浏览", "查看了VIP推荐页");
        }

        public void RecordCloseVIPAds()
        {
            this.RecordEvent("VIP浏览", "关闭了VIP推荐页");
        }

        public void RecordCancelVIP(string functionID)
        {
            // Unlike RecordViewVIP, the function ID is sent as the label so reports can tell
            // functions apart.
            this.RecordEvent("VIP浏览", "切换支付方式", functionID);
        }

        public void RecordPayVIP(string functionID)
        {
            this.RecordEvent("VIP浏览", "完成支付", functionID);
        }

        public void RecordPayment(String payment, String time)
        {
            // The caller's payment text becomes the event action and the time text its label, so
            // each distinct payment string shows up as a separate action.
            this.RecordEvent("VIP浏览", payment, time);
        }
        #endregion

        //关闭公式模式
        public void RecordCloseFormula()
        {
            this.RecordEvent("基本操作", "关闭公式模式");
        }

        //打开公式模式
        public void RecordOpenFormula()
        {
            this.RecordEvent("基本操作", "打开公式模式");
        }

        // 键盘输入公式
        public void RecordUseFormulaKeyboard()
        {
            this.RecordEvent("基本操作", "键盘输入公式");
        }

        // 导出PDF
        public void RecordExportPDF()
        {
            this.RecordEvent("导出", "导出为PDF");
        }

        // 导出文件
        public void RecordExportFile()
        {
            this.RecordEvent("导出", "导出为MKR文件");

        }

        //  导出图片
        public void RecordExportPNG()
        {
            this.RecordEvent("导出", "截图");

        }

        // 文本模式打印
        public void RecordPrintText()
        {
            // Both print methods share the action and differ in the label, one for each print
            // mode.
            this.RecordEvent("基本操作", "打印", "文本模式");
        }

        // 图片模式打印
        public void RecordPrintPng()
        {
            this.RecordEvent("基本操作", "打印", "图形模式");
        }

        public void RecordRecycle()
        {
            this.RecordEvent("基本操作", "使用回收站");
        }

        #region 同步

        /// <summary>
        /// Sends exactly the same category and action as RecordSyncSuccess, so the two calls cannot
        /// be told apart in reports.
        /// </summary>
        public void RecordSync()
        {
            this.RecordEvent("同步功能", "同步成功");
        }

        public void RecordSyncSuccess()
        {
            this.RecordEvent("同步功能", "同步成功");
        }
        public void RecordSyncFailed(string reason)
        {
            // The failure reason is sent as the label, grouping all failures under one action.
            this.RecordEvent("同步功能", "同步失败", reason);
        }

        public void RecordConflictUpload()
        {
            // Upload and download conflict choices share one action and differ only in the label.
            this.RecordEvent("同步功能", "冲突处理", "上传");
        }

        public void RecordConflictDownload()
        {
            this.RecordEvent("同步功能", "冲突处理", "下载");
        }
        #endregion

    }

}
