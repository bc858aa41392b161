/*
 * Models the signed-in user as one shared instance reached through User.Instance, with change
 * notification for the VIP flag. A User read from a file is passed to GetUserFromFile, which
 * copies its fields into the shared instance and can replace the static share credentials, and
 * LogOut clears the login fields. VIP state arrives through UpdateVIPInfo, which checks the expiry
 * time, and GetUserLevel turns the flag and expiry year into a UserLevel. Members marked
 * JsonIgnore, such as IsVIP and VIPExpireTime, are left out of the serialized user and so are not
 * restored from a file.
 */
using System;
using System.ComponentModel;
using ELLEDEX.Infrastructure.Log;
using System.Windows;
using GoogleAnalysis.Shared;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace ELLEDEX.Constant
{
    public class User : INotifyPropertyChanged
    {
        [JsonIgnore]
        private bool _IsVIP = false;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty name, the default, tells INotifyPropertyChanged listeners that all properties
        /// changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName = "")
        {
            if(PropertyChanged!=null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public string Name { get; set; }



        public string PhoneNum { get; set; }



        public string Email { get; set; }



        public string UserID { get; set; }

        public string LenovoID { get; set; }

        /// <summary>
        /// The account's ID as the official edition shows it: the user's own ID.
        /// </summary>
        public string EvritraID => UserID;



        public GoogleAnalysis.Shared.DataServicesPlatform Platform { get; set; }

        /// <summary>
        /// ShareEmail and SharePassWord are static, so every User shares them; GetUserFromFile
        /// replaces each one only with a non-empty DefaultShareEmail or DefaultSharePassword.
        /// </summary>
        public static string ShareEmail { get; set; } = "shared@account.example";

        public static string SharePassWord { get; set; } = "<SHARE_PASSWORD>";

        /// <summary>
        /// 保存的用户的邮箱，便于下次来下自动填充 
        /// </summary>
        public string DefaultShareEmail;//登录分享账户的默认邮箱


        /// <summary>
        ///保存的用户的密码，便于下次来下自动填充 
        /// </summary>
        public string DefaultSharePassword;


        public delegate void UserInfoChanged(bool state);
        public event UserInfoChanged VipInfoChanged;

        [JsonIgnore]
        public bool IsVIP
        {
            get
            {
                return _IsVIP;
            }

            set
            {
                // Setting the same value does nothing and raises no event. On a change,
                // PropertyChanged is raised first, then VipInfoChanged with the new flag.
                if (_IsVIP != value)
                {
                    _IsVIP = value;
                    OnPropertyChanged("IsVIP");

                    if (VipInfoChanged != null)
                    {
                        VipInfoChanged(_IsVIP);
                    }
                }
            }
        }
        [JsonIgnore]
        public string VIPExpireTime { get; set; }

        /// <summary>
        /// 获取用户级别
        /// </summary>
        /// <returns></returns>
        public UserLevel GetUserLevel()
        {
            if (!_IsVIP)
            {
                return UserLevel.Try;
            }
            else
            {
                int currentYear;
                // Only the first four characters of VIPExpireTime are read as a year. An expiry
                // starting with 2099 or later gives LifeLong, and one starting with 2030 gives
                // VIP. An empty or non-numeric start also falls back to VIP.
                if (!string.IsNullOrEmpty(VIPExpireTime) && int.TryParse(VIPExpireTime.Substring(0, 4), out currentYear))
                {
                    if (currentYear >= 2099)
                    {
                        return UserLevel.LifeLong;
                    }
                }

                return UserLevel.VIP; 
            }
        }

        private string _Password;

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public string oldPassword { get; set; }


        private string _LastEmail;

        public string LastEmail
        {
            get { return _LastEmail; }
            set
            {
                if (_LastEmail != value)
                {
                    _LastEmail = value;
                }


            }
        }

        public string LastPassword { get; set; }

        [JsonIgnore]
        public bool IsActive { get; set; }

        public string token { get; set; }

        public string LenovoToken { get; set; }

        public string points { get; set; }


        [JsonIgnore]
        public string tempToken { get; set; }

        public string inviteCode { get; set; }
        /// <summary>
        /// 用户是否在线
        /// </summary>
        public bool isOnline { get; set; }

        /// <summary>
        /// 最后一次请求日志，0为操作日志、1为安装卸载日志、为2其他类型事件
        /// </summary>
        public int LastLogVersion { get; set; }

        //是否微软地区支付
        public bool IsMicrosoftPay { get; set; }
        //微软账户
        public string MicrosoftEmail { get; set; }
        public string MicrosoftUserName { get; set; }

        public User()
        {

        }

        /// <summary>
        /// 文件读取完成后重新设置实例
        /// </summary>
        public void GetUserFromFile(User _user)
        {
            // Copies into the shared Instance, not into the object this method is called on, and
            // does nothing for a null _user. Null identity and login strings become empty.
            // LastEmail, LastPassword, the Microsoft fields and points are copied as they are,
            // nulls included. IsVIP and VIPExpireTime are not copied here.
            if (Instance != null && _user != null)
            {
                Instance.Name = _user.Name ?? "";
                Instance.UserID = _user.UserID ?? "";
                Instance.Platform = _user.Platform;
                Instance.LenovoID = _user.LenovoID ?? "";
                Instance.LenovoToken = _user.LenovoToken ?? "";
                Instance.token = _user.token ?? "";
                Instance.Email = _user.Email ?? "";
                Instance.Password = _user.Password ?? "";
                Instance.PhoneNum = _user.PhoneNum ?? "";
                Instance.oldPassword = _user.oldPassword ?? "";
                Instance.isOnline = _user.isOnline ? true : false;
                Instance.LastLogVersion = _user.LastLogVersion;
                Instance.LastEmail = _user.LastEmail;
                Instance.LastPassword = _user.LastPassword;
                Instance.IsMicrosoftPay = _user.IsMicrosoftPay;
                Instance.MicrosoftEmail = _user.MicrosoftEmail;
                Instance.MicrosoftUserName = _user.MicrosoftUserName;
                Instance.points = _user.points;
                if (!string.IsNullOrEmpty(_user.DefaultShareEmail))
                {
                    ShareEmail = _user.DefaultShareEmail;
                }
                if (!string.IsNullOrEmpty(_user.DefaultSharePassword))
                {
                    SharePassWord = _user.DefaultSharePassword;
                }
            }
        }

        /// <summary>
        /// 退出账户
        /// </summary>
        public void LogOut()
        {
            // Works on the shared Instance. Name, PhoneNum, oldPassword, the Last and Microsoft
            // fields and points are kept. Setting IsVIP to false raises both change events if the
            // user was VIP.
            Instance.Email = "";
            Instance.UserID = "";
            Instance.LenovoID = "";
            Instance.LenovoToken = "";
            Instance.token = "";
            Instance.Password = "";
            Instance.isOnline = false;
            Instance.IsVIP = false;
        }

        /// <summary>
        /// 更新会员信息
        /// </summary>
        /// <param name="vipInfo"></param>
        public void UpdateVIPInfo(VIPInfo vipInfo)
        {
            if (vipInfo == null)
                return;

            //保证用户不会变成免费用户
            if (!IsVIP)
            {
                // The passed VIPInfo is changed in place: an expiry already past sets its isVIP to
                // false. The flag and the expiry time are then both copied, even when the flag is
                // false.
                if (VIPTimeout(vipInfo.vipExpireTime))
                    vipInfo.isVIP = false;

                IsVIP = vipInfo.isVIP;
                VIPExpireTime = vipInfo.vipExpireTime;
            }
        }

        /// <summary>
        /// 是否超过会员时间
        /// </summary>
        private bool VIPTimeout(string time)
        {
            // An empty time, or one that Convert.ToDateTime cannot parse, counts as not expired; a
            // parse failure is also logged. The comparison uses the local clock.
            if (!string.IsNullOrEmpty(time))
            {
                try
                {
                    DateTime dt = Convert.ToDateTime(DateTime.Now);
                    if (Convert.ToDateTime(time).CompareTo(dt) < 0)
                        return true;
                }
                catch (Exception ex)
                {
                    Logger.LogException("校验会员时间失败！", ex);
                }
            }
            return false;
        }


        private static User _instance;

        /// <summary>
        /// Created on first access and then reused, so every caller shares one User.
        /// </summary>
        public static User Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new User();
                return _instance;
            }
        }
    }

    /// <summary>
    /// 用户身份
    /// </summary>
    public enum UserLevel
    {
        Try,
        /// <summary>
        /// Free has the same value as Try, and Member and Pro have the same value as VIP. They
        /// compare equal and cannot be told apart at run time.
        /// </summary>
        Free = Try,
        /// <summary>
        /// 普通会员
        /// </summary>
        VIP,
        Member = VIP,
        Pro = VIP,
        /// <summary>
        /// 永久会员
        /// </summary>
        LifeLong
    }
}
