/*
 * Fans each analytics event out to a fixed list of tracker objects through one shared instance.
 * The instance is created on first access of Instance, and its constructor fills trackList with a
 * GoogleTracker followed by a GeneralTracker. Each Record and Page helper builds a TrackModel from
 * a fixed category, action and label, sometimes sets its page, and hands it to
 * RecordEvent(TrackModel). That method passes the same model object to every tracker in list
 * order. InitWithTrackModel reaches the trackers the same way, in the same order.
 */
using ELLEDEX.Tracker.Manager;
using ELLEDEX.Tracker.Model;
using ELLEDEX.Constant.Enums;
using System;
using System.Collections.Generic;

namespace ELLEDEX.Tracker
{
    public class TrackManager
    {
        /// <summary>
        /// Backing field for Instance, null until Instance is first read.
        /// </summary>
        private static TrackManager _Instance;
        public static TrackManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new TrackManager();
                }
                return _Instance;
            }
        }


       

        /// <summary>
        /// Every tracker in this list gets each init call and event, in list order. The list is a
        /// public field, so trackers added elsewhere also receive later events.
        /// </summary>
        public List<BaseTrack> trackList = new List<BaseTrack>();

        /// <summary>
        /// Protected, so callers outside the type hierarchy reach the manager only through
        /// Instance. The add order fixes delivery order: GoogleTracker first, then GeneralTracker.
        /// </summary>
        protected TrackManager()
        {
            trackList.Add(new GoogleTracker());
            trackList.Add(new GeneralTracker());
        }

        /// <summary>
        /// Passes the same trackData and firstInstall value to each tracker, unchanged.
        /// </summary>
        public void InitWithTrackModel(GoogleTrackModel trackData, long firstInstall)
        {
            foreach (var track in trackList)
            {
                track.InitWithTrackModel(trackData, firstInstall);
            }

        }

        /// <summary>
        /// Every other Record and Page method ends here. If one tracker throws, the exception
        /// reaches the caller and trackers later in the list do not get the event.
        /// </summary>
        public void RecordEvent(TrackModel obj)
        {
            foreach (var track in trackList)
            {
                track.RecordEvent(obj);
            }
        }

        /// <summary>
        /// action and label default to null and go to the TrackModel constructor as given.
        /// </summary>
        public void RecordEvent(string category, string action = null, string label = null)
        {
            RecordEvent(new TrackModel(category, action, label));
        }

        /// <summary>
        /// Use of a function that members pay for.
        /// </summary>
        public void RecordChargeableEvent(string action, string label = null)
        {
            // Every chargeable event shares the "Chargeable" category and differs only by action
            // and label.
            RecordEvent("Chargeable", action, label);
        }

        /// <summary>
        /// The caller's eventName becomes the action, the label is empty, and pageName goes only
        /// into the model's page field.
        /// </summary>
        public void RecordClickEvent(string pageName, string eventName)
        {
            TrackModel m = new TrackModel("基本操作", eventName, "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordException(string message, Exception exception)
        {
            // A null exception leaves the label as an empty string, not null.
            string strException = "";
            if (exception != null)
            {
                strException = exception.ToString();
            }
            string category = "Exception";

            // The category goes through GoogleTracker.AddVersion, so all trackers, not just
            // GoogleTracker, receive that helper's result instead of the bare "Exception".
            category = GoogleTracker.AddVersion(category);


            // message is the action and the exception text is the label.
            RecordEvent( category,message, strException);
        }

        public void SendUserInfo(string channelData, string label)
        {
            TrackModel m = new TrackModel("新用户", channelData, label);

            RecordEvent(m);
        }

        public void RecordNewFile(string pageName)
        {

            TrackModel m = new TrackModel("基本操作", "新建文件", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordNewFlowChart(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "新建流程图", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordNewFolder(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "新建文件夹", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordNewImage(string pageName)
        {

            TrackModel m = new TrackModel("基本操作", "本地创建图片节点", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordInsertTable(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "新建表格节点", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordInsertFormula(string pageName)
        {
            TrackModel m = new TrackModel("公式", "插入公式内容", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordEnterToExit(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "换行导致结束编辑", "");
            m.page = pageName;
            RecordEvent(m);
        }

        /// <summary>
        /// Builds the same category, action and label as RecordChangeSkinModel, so trackers see the
        /// two calls as identical events.
        /// </summary>
        public void RecordSelectSkinModel(string skin)
        {
            TrackModel m = new TrackModel("基本操作", "设置皮肤样式", skin);
            RecordEvent(m);
        }

        public void RecordChangeSkinModel(string skin)
        {
            TrackModel m = new TrackModel("基本操作", "设置皮肤样式", skin);
            RecordEvent(m);
        }

        public void RecordSelectSkinColor(string skin)
        {
            TrackModel m = new TrackModel("基本操作", "选择皮肤颜色", skin);
            RecordEvent(m);
        }

        public void RecordChangeSkinColor(string skin)
        {
            TrackModel m = new TrackModel("基本操作", "切换皮肤颜色", skin);
            RecordEvent(m);
        }

        public void RecordContentMap()
        {
            TrackModel m = new TrackModel("基本操作", "使用子图", "");
            RecordEvent(m);
        }

        public void RecordLogin(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "登录", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordRegister(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "注册", "");
            m.page = pageName;
            RecordEvent(m);
        }

        /// <summary>
        /// functionID is not put on the model, so the event is the same for every function.
        /// </summary>
        public void RecordViewVIP(string functionID)
        {
            RecordEvent(new TrackModel("VIP浏览", "进入VIP页面", ""));
        }

        public void RecordCancelVIP(string functionID)
        {
            TrackModel m = new TrackModel("VIP浏览", "取消支付", functionID);
            RecordEvent(m);
        }

        public void RecordPayVIP(string functionID)
        {

            TrackModel m = new TrackModel("VIP浏览", "完成支付", functionID);
            RecordEvent(m);
        }

        /// <summary>
        /// payment is the action and time is the label, both passed through unchanged.
        /// </summary>
        public void RecordPayment(string payment, string time)
        {
            RecordEvent(new TrackModel("VIP浏览", payment, time));
        }

        public void RecordCloseFormula(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "关闭公式模式", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordOpenFormula(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "打开公式模式", "");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordUseFormulaKeyboard()
        {

            RecordEvent(new TrackModel("基本操作", "键盘输入公式", ""));
        }

        public void RecordExportPDF(string pageName)
        {
            // The export helpers put pageName in the action and leave page unset, unlike the
            // Record methods that assign m.page.
            TrackModel m = new TrackModel("导出", pageName, "");
            RecordEvent(m);
        }

        public void RecordExportFile(string pageName)
        {
            TrackModel m = new TrackModel("导出", pageName, "");
            RecordEvent(m);

        }

        public void RecordExportPNG(string pageName)
        {
            TrackModel m = new TrackModel("导出", pageName, "");
            RecordEvent(m);

        }

        public void RecordExportClipBoard(string pageName)
        {

            TrackModel m = new TrackModel("导出", pageName, "");
            RecordEvent(m);
        }

        public void RecordPrintText(string pageName)
        {
            // Both print helpers share one action, and only the label tells text mode from image
            // mode.
            TrackModel m = new TrackModel("基本操作", "打印", "文本模式");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordPrintPng(string pageName)
        {
            TrackModel m = new TrackModel("基本操作", "打印", "图形模式");
            m.page = pageName;
            RecordEvent(m);
        }

        public void RecordRecycle()
        {
            RecordEvent(new TrackModel("基本操作", "使用回收站", ""));
        }

        public void RecordSync()
        {
            RecordEvent(new TrackModel("同步功能", "同步成功", ""));
        }

        public void RecordConflictUpload()
        {
            // Upload and download conflict events share category and action and differ only in
            // label.
            RecordEvent(new TrackModel("同步功能", "冲突处理", "上传"));
        }

        public void RecordConflictDownload()
        {

            RecordEvent(new TrackModel("同步功能", "冲突处理", "下载"));
        }

        public void PageEnter(string clsName)
        {
            // Enter and leave events share the category and the class-name action, so only the
            // fixed label tells them apart.
            RecordEvent(new TrackModel("基本操作", clsName, "进入页面"));
        }

        public void PageExist(string clsName)
        {
            RecordEvent(new TrackModel("基本操作", clsName, "离开页面"));
        }

        public void PageButton(string clsName, string btnName, string strValue = null)
        {
            // strValue is appended with no separator. For example, btnName "Save" with strValue
            // "2" gives the label "Save2", while null or "" leaves btnName unchanged.
            if (!string.IsNullOrEmpty(strValue))
            {
                btnName += strValue;
            }
            RecordEvent(new TrackModel("基本操作", clsName, btnName));
        }


    }
}
