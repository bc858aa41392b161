/*
 * Builds the shared context for tracking events. TrackBaseModel gathers app, device and identity
 * data once in its constructor, filling appInfo before deviceInfo. userInfo stays null until
 * InitUserInfo is called, and geoInfo is never assigned here. EventInfo stamps each event with a
 * time and the process-wide session id. The holder classes default their strings to empty, so
 * unset values serialize as "" rather than null.
 */
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Threading;

namespace ELLEDEX.Tracker.Model
{
    public class TrackBaseModel : TrackModel
    {
        /// <summary>
        /// Static readonly, so it is created once when the type is first used and shared by every
        /// instance and every EventInfo for the rest of the process.
        /// </summary>
        public readonly static string sessionId = Guid.NewGuid().ToString();
        public TrackBaseModel(long firstInstall) : base("")
        {
            InitAppInfo();
            InitDeviceInfo(firstInstall);
        }
        //用户ID
        public string userId { get; set; }

        //用户信息
        public UserInfo userInfo { get; set; }
        /// <summary>
        /// Call this separately after construction. It replaces any existing userInfo and leaves
        /// abLabel and userIp empty.
        /// </summary>
        public void InitUserInfo()
        {
            userInfo = new UserInfo();
            userInfo.loginId = ELLEDEX.Constant.User.Instance.UserID;
        }

        //App信息
        public AppInfo appInfo { get; set; }
        private void InitAppInfo()
        {
            appInfo = new AppInfo();
            appInfo.appBundle = Utils.GetPackageName();
            string edition = Utils.GetEdition();
            appInfo.appVersion = edition;
            // Read from the config key spelled PacakgeChannel. If the key is absent, the
            // AppSettings indexer yields null.
            channelName = System.Configuration.ConfigurationManager.AppSettings["PacakgeChannel"];
        }
        //设备信息
        public DeviceInfo deviceInfo { get; set; }
        private void InitDeviceInfo(long firstInstall)
        {
            deviceInfo = new DeviceInfo();
            deviceInfo.deviceId = TrackerHelper.GetCPU();
            var wmDeviceId = ConfigHelper.GetWMID();
            // A wm device id is created only when ConfigHelper returns null or empty; the new GUID
            // is then passed to SetWMID. Either way, the value also becomes userId.
            if (String.IsNullOrEmpty(wmDeviceId))
            {
                wmDeviceId = Guid.NewGuid().ToString();
                ConfigHelper.SetWMID(wmDeviceId);
            }
            deviceInfo.wmDeviceId = wmDeviceId;
            userId = wmDeviceId;
            deviceInfo.category = "desk";
            deviceInfo.os = "Windows";
            deviceInfo.osVersion = OSHelper.GetOSName();
            deviceInfo.language = Thread.CurrentThread.CurrentCulture.Name;
            deviceInfo.physicalMemory = TrackerHelper.GetPhisicalMemory();
            int phisicalWidth = (int)OSHelper.GetScreenWidth();
            deviceInfo.screenWidth = phisicalWidth;
            int phisicalHeight = (int)OSHelper.GetScreenHeight();
            deviceInfo.screenHeight = phisicalHeight;
            // Aspect ratio as width over height, formatted with the current culture. For example,
            // 1920 by 1200 gives 1.6, or 1,6 under a culture that uses a decimal comma.
            double proportion = (double)phisicalWidth / (double)phisicalHeight;
            deviceInfo.screen = string.Format("{0}", proportion);
            deviceInfo.first_install = firstInstall;
        }

        public string channelName { get; set; }

        //地理位置信息
        public GeoInfo geoInfo { get; set; }
    }

    public class EventInfo
    {
        public EventInfo()
        {
            eventTime = Utils.GetCurrentTicks() / 1000;
            // Every event in one process run carries the same session id. eventTime is fixed when
            // the object is constructed, not when it is sent.
            sessionId = TrackBaseModel.sessionId;
        }
        public string sessionId { get; set; }//应用会话标识(Session ID)，用以唯一标识本次会话
        public string eventName { get; set; }//事件名称;
        public long eventTime { get; set; }//事件发生时间 单位：秒
    }

    public class UserInfo
    {
        public string loginId = ""; //登录ID
        public string abLabel = ""; //用于 A/BTest 的实验标签Label，逗号分隔
        public string userIp = ""; //Client IP 地址  
    }
    public class AppInfo
    {
        public string appBundle = "";   //包名
        public string appVersion = "";     //应用程序的版本名称。例如：1.2 beta
        public string appVersionCode = "";
    }
    public class DeviceInfo
    {
        public string deviceId = ""; //硬件 ID
        public string oaid = ""; //android oaid 值集合 oaid
        public string wmDeviceId = ""; //WM的ID
        public int screenHeight; //屏幕物理高度
        public int screenWidth; //屏幕物理宽
        public string category = "";  //设备类型，如desk(PC)、mobile
        public string os = "";  //操作系统类型，如Android、iOS、unknown
        public string osVersion = ""; // 操作系统版本
        public string language = "";  //语言，如zh_CN
        public string deviceBrand = ""; //设备品牌，如小米、华为、苹果
        public string deviceModels = ""; //设备机型，如Redmi 6A、HUAWEI P20、iPhone 6s Plus
        public string physicalMemory = ""; //物理内存
        public string screen = ""; //屏幕比例
        public long first_install;//安装时间
    }
    public class GeoInfo
    {
        public string zone = ""; //时区，如Asia/Shanghai
        public string country = ""; //国家
        public string provice = ""; //省
        public string city = ""; //城市
        public string street = ""; //街道
        public string longitude = ""; //经度
        public string latitude = ""; //纬度
    }
}
