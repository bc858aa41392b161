/*
 * Sends the desktop app's usage and error events to a Universal Analytics property through one
 * shared TrackManager. InitWithTrackModel must run first. It builds the tracker and a client from
 * the given GoogleTrackModel. Only when the isTrack app setting is "true" does it mark the manager
 * initialized and set a user agent. Each public Record method passes a fixed category and action
 * pair to a private RecordEvent, which drops the event while the manager is uninitialized;
 * categories group actions into creation, viewing, content operations, sync conflict handling and
 * exceptions.
 */
using Echovoice.UniversalAnalytics;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Tracker.Model;
using System;
using System.Configuration;
using System.Reflection;

namespace ELLEDEX.Tracker.Manager
{
    public class TrackManager
    {
        /// <summary>
        /// Built in InitWithTrackModel and used by every send; it stays null until then, and the
        /// sends do not reach it before that because each one checks Initialized first.
        /// </summary>
        private UATracker tracker;
        /// <summary>
        /// Identifies the sender by TrackModel's clientID and Id, and carries the user agent set
        /// during initialization.
        /// </summary>
        private UAClient client;
        /// <summary>
        /// Replaced by a new default GoogleTrackModel when InitWithTrackModel receives null, so it
        /// is not null once that method has run.
        /// </summary>
        public GoogleTrackModel TrackModel;
        private bool InnerVersion;
        // 思维导图创作
        private String Track_Event_Category_Create = "创作";
        // 浏览
        private String Track_Event_Category_View = "浏览";
        // 内容操作
        private String Track_Event_Category_Operate = "内容操作";
        // 冲突处理
        private String Track_Event_Category_ConflictHandle = "冲突处理";
        //   异常统计
        private String Track_Event_Category_Exception = "Exception";
        // 新建思维导图
        private String Track_Event_Action_Create_Map = "新建思维导图";
        // 新建流程图
        private String Track_Event_Action_Create_FlowChart = "新建流程图";
        // 新建节点
        private String Track_Event_Action_Create_Node = "新建节点";
        // 插入图片
        private String Track_Event_Action_InsertImage = "插入图片";
        // 插入表格
        private String Track_Event_Action_InsertTable = "插入表格";
        // 插入公式内容
        private String Track_Event_Action_InsertFormula = "插入公式内容";
        // 插入链接
        private String Track_Event_Action_InsertLink = "插入链接";
        // 换行导致退出编辑
        private String Track_Event_Action_EnterToExit = "换行导致退出编辑";
        // 开始编辑
        private String Track_Event_Action_BeginEdit = "开始编辑";
        // 换行
        private String Track_Event_Action_EnterBreakLine = "换行";
        // 切换皮肤
        private String Track_Event_Action_ChangeSkin = "切换皮肤";
        // 修改字体
        private String Track_Event_Action_ChangeFontName = "改变节点字体";
        // 修改字体大小
        private String Track_Event_Action_ChangeFontSize = "改变节点字号";
        // 修改段落对齐
        private String Track_Event_Action_ChangeAlignment = "改变节点对齐方式";
        // 修改背景色
        private String Track_Event_Action_ChangeBGColor = "改变节点背景颜色";
        // 修改边框色
        private String Track_Event_Action_ChangeBDColor = "改变节点边框颜色";
        // 修改字体颜色
        private String Track_Event_Action_ChangeTextColor = "改变节点文字颜色";
        // 修改节点形状
        private String Track_Event_Action_ChangeShape = "改变节点边框";
        // 使用子图
        private String Track_Event_Action_ContentMap = "使用子图";
        // 帮助
        private String Track_Event_Action_ViewHelp = "查看帮助";
        //登录
        private String Track_Event_Action_View_Login = "登录";
        //注册
        private String Track_Event_Action_View_Register = "注册";

        // 进入VIP购买页面
        private String Track_Event_Action_View_VIP = "进入VIP购买页面";
        // 取消VIP购买页面
        private String Track_Event_Action_View_CancelVIP = "取消购买";
        // 完成VIP购买
        private String Track_Event_Action_Pay_VIP = "完成VIP购买";
        // 退出公式模式
        private String Track_Event_Action_CloseFormula = "退出公式模式";
        // 导出PDF
        private String Track_Event_Action_ExportPDF = "导出PDF";
        // 导出本地mkr文件
        private String Track_Event_Action_ExportFile = "导出mkr文件";
        // 截图当前的思维导图
        private String Track_Event_Action_ExportPNG = "截图";
        // 打印
        private String Track_Event_Action_Print = "打印";
        // 同步文件
        private String Track_Event_Action_SyncFile = "文件同步";
        // 同步文件冲突选择
        private String Track_Event_Action_HandleConflict_Upload = "冲突上传";
        /// <summary>
        /// Conflict choices are sent under the conflict-handling category rather than the operate
        /// category used for plain file sync.
        /// </summary>
        private String Track_Event_Action_HandleConflict_Download = "冲突下载";

        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so all callers share
        /// one tracker, client and Initialized flag.
        /// </summary>
        private static TrackManager _Instance;
        public static TrackManager Instance { get { if (_Instance == null) { _Instance = new TrackManager(); } return _Instance; } }
        /// <summary>
        /// Set only by an initialization that found isTrack equal to "true"; it gates every send
        /// and makes later InitWithTrackModel calls return at once.
        /// </summary>
        private bool Initialized;
        private TrackManager()
        {
            // Convert.ToInt32 returns 0 for a null string, so a missing AppType setting also sets
            // InnerVersion; a non-numeric value throws FormatException on the first read of
            // Instance.
            if (Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]) == 0)
            {
                InnerVersion = true;
            }
        }
        /// <summary>
        /// After a successful initialization, further calls do nothing, so the first model passed
        /// in is the one kept. If isTrack is not "true", Initialized stays false: tracker and
        /// client are still created but every send is skipped, and a later call builds them again
        /// from its own model.
        /// </summary>
        public void InitWithTrackModel(GoogleTrackModel trackData)
        {
            if (Initialized)
                return;
            tracker = new UATracker("UA-XXXXXXXXX-X");
            TrackModel = trackData;
            if (TrackModel == null)
            {
                TrackModel = new GoogleTrackModel();
            }
            client = new UAClient(TrackModel.clientID, TrackModel.Id);

            var isTrack = ConfigurationManager.AppSettings["isTrack"];
            if (isTrack == "true")
            {
                // Set before the user agent is built, so a throw in the next lines leaves the
                // manager sending events without the custom user agent.
                Initialized = true;

                String versionName = ConfigurationManager.AppSettings["VersionName"].ToString();
                String version = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
                String userAgent = versionName + "/" + versionName + " (Windows " + Environment.OSVersion.Platform + ") Version/" + version;
                client.UserAgentOverride(userAgent);
            }
        }
        /// <summary>
        /// 新用户
        /// </summary>
        public void SendUserInfo(String channelData, string label)
        {
            // The fixed new-user string goes in the first slot, where RecordEvent puts its
            // category; channelData and label fill the action and label slots.
            String Track_Event_Acion_NewUser = "新用户";
            if (!Initialized)
                return;
            // Unlike the two-argument RecordEvent, nothing here catches a throw from the tracker.
            tracker.TrackEventAsync(Track_Event_Acion_NewUser, channelData, label, client);
        }
        public void TrackedMessage(string message)
        {
        }

        public void TrackException(string exception)
        {
        }
        /// <summary>
        /// Backs every two-argument Record method; these events carry no label.
        /// </summary>
        private void RecordEvent(string catogory, string action)
        {
            // Any exception thrown synchronously by TrackEventAsync is swallowed here, so the
            // Record methods built on this overload never raise into their callers.
            try
            {
                if (!Initialized)
                    return;
                tracker.TrackEventAsync(catogory, action, client);
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// The parameters are declared label before action, but the call passes action before
        /// label, matching the category, action, label order of the other calls. No catch here, so
        /// a throw reaches the caller.
        /// </summary>
        private void RecordEvent(string catogory, string label, string action)
        {
            if (!Initialized)
                return;
            tracker.TrackEventAsync(catogory, action, label, client);
        }
        public void RecordException(string message, Exception exception)
        {
            // The message goes in the label slot and the full exception text, stack trace
            // included, in the action slot; a null exception throws NullReferenceException before
            // anything is sent.
            this.RecordEvent(this.Track_Event_Category_Exception, message, exception.ToString());
        }
        // 新建思维导图
        public void RecordNewFile()
        {
            // The seven methods from here through RecordInsertLink all use the creation category.
            this.RecordEvent(this.Track_Event_Category_Create, this.Track_Event_Action_Create_Map);
        }
        // 新建流程图
        public void RecordNewFlowChart()
        {
            this.RecordEvent(this.Track_Event_Category_Create, this.Track_Event_Action_Create_FlowChart);
        }
        // 新建节点
        public void RecordNewNode()
        {
            this.RecordEvent(this.Track_Event_Category_Create, this.Track_Event_Action_Create_Node);
        }
        // 插入图片
        public void RecordNewImage()
        {
            this.RecordEvent(this.Track_Event_Category_Create, this.Track_Event_Action_InsertImage);
        }
        // 插入表格
        public void RecordInsertTable()
        {
            this.RecordEvent(this.Track_Event_Category_Create, this.Track_Event_Action_InsertTable);
        }
        // 插入公式内容
        public void RecordInsertFormula()
        {
            this.RecordEvent(this.Track_Event_Category_Create, this.Track_Event_Action_InsertFormula);
        }
        // 插入链接
        public void RecordInsertLink()
        {
            this.RecordEvent(this.Track_Event_Category_Create, this.Track_Event_Action_InsertLink);
        }
        // 换行导致退出编辑
        public void RecordEnterToExit()
        {
            // Edit, formatting, skin and sub-map actions from here on use the content-operation
            // category.
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_EnterToExit);
        }
        // 开始编辑
        public void RecordBeginEdit()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_BeginEdit);
        }
        // 换行
        public void RecordEnterBreakLine()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_EnterBreakLine);
        }
        // 切换皮肤
        public void RecordEnterChangeSkin()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ChangeSkin);
        }
        // 修改字体
        public void RecordChangeFontName()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ChangeFontName);
        }
        // 修改字体大小
        public void RecordChangeFontSize()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ChangeFontSize);
        }
        // 修改段落对齐
        public void RecordChangeAlignment()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ChangeAlignment);
        }
        // 修改节点背景色
        public void RecordChangeBGColor()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ChangeBGColor);
        }
        // 修改节点边框颜色
        public void RecordChangeBDColor()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ChangeBDColor);
        }
        // 修改节点文字颜色
        public void RecordChangeTextColor()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ChangeTextColor);
        }
        // 修改节点形状
        public void RecordChangeShape()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ChangeShape);
        }
        // 使用子图
        public void RecordContentMap()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ContentMap);
        }
        // 帮助
        public void RecordViewHelp()
        {
            // Help, login, register and the three VIP purchase steps all use the view category.
            this.RecordEvent(this.Track_Event_Category_View, this.Track_Event_Action_ViewHelp);
        }
        // 登录
        public void RecordLogin()
        {
            this.RecordEvent(this.Track_Event_Category_View, this.Track_Event_Action_View_Login);
        }
        // 注册
        public void RecordRegister()
        {
            this.RecordEvent(this.Track_Event_Category_View, this.Track_Event_Action_View_Register);
        }
        // 进入VIP购买页面
        public void RecordViewVIP()
        {
            this.RecordEvent(this.Track_Event_Category_View, this.Track_Event_Action_View_VIP);
        }
        // 取消VIP购买页面
        public void RecordCancelVIP()
        {
            this.RecordEvent(this.Track_Event_Category_View, this.Track_Event_Action_View_CancelVIP);
        }
        // 完成VIP购买
        public void RecordPayVIP()
        {
            this.RecordEvent(this.Track_Event_Category_View, this.Track_Event_Action_Pay_VIP);
        }
        // 退出公式模式
        public void RecordCloseFormula()
        {
            // Leaving formula mode, the three exports, printing and sync return to the
            // content-operation category.
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_CloseFormula);
        }
        // 导出PDF
        public void RecordExportPDF()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ExportPDF);
        }
        // 导出mkr文件
        public void RecordExportFile()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ExportFile);
        }
        // 截图
        public void RecordExportPNG()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_ExportPNG);
        }
        // 打印
        public void RecordPrint()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_Print);
        }
        // 文件同步
        public void RecordSync()
        {
            this.RecordEvent(this.Track_Event_Category_Operate, this.Track_Event_Action_SyncFile);
        }
        /// <summary>
        /// The upload and download choices are separate actions, so each resolution is counted on
        /// its own.
        /// </summary>
        public void RecordConflictUpload()
        {
            this.RecordEvent(this.Track_Event_Category_ConflictHandle, this.Track_Event_Action_HandleConflict_Upload);
        }
        public void RecordConflictDownload()
        {
            this.RecordEvent(this.Track_Event_Category_ConflictHandle, this.Track_Event_Action_HandleConflict_Download);
        }


    }
}
