/*
 * Shows the user agreement dialog, whose agree state is driven by a countdown. On load, a
 * one-second timer decrements WaitSecond from 3 and sets IsReady at zero, and both properties
 * raise PropertyChanged for the XAML bindings. Agree and refuse set DialogResult. The protocol and
 * policy links open in the default browser, in English only for the Official channel with a
 * non-"zh" language.
 */
using GoogleAnalysis.Shared;
using MM.UI.Commons;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace RensaTro.View.UserModule
{
    public partial class UserAgreementWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// This is the countdown start, so IsReady turns true about this many seconds after load.
        /// </summary>
        private int waitSecond = 3;
        private bool isReady;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public UserAgreementWindow()
        {
            InitializeComponent();
            // The PacakgeChannel setting must name a DataServicesPlatform member, or Enum.Parse
            // throws. A missing key fails at ToString. The result goes into a static property
            // shared by every instance.
            string platform = ConfigurationManager.AppSettings["PacakgeChannel"].ToString();
            CurrentPlatform = (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform), platform);
        }

        public static DataServicesPlatform CurrentPlatform { get;  set; }
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the property changes are raised off the UI
            // thread. The value traces 3, 2, 1, 0, and at 0 IsReady is set and the timer is
            // stopped and disposed.
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = 1000;
            timer.Elapsed += delegate
            {
                WaitSecond--;
                // The timer stops only at exactly zero, so setting WaitSecond externally below 1
                // before a tick would let it keep counting down.
                if (WaitSecond == 0) {
                    IsReady = true;
                    timer.Stop();
                    timer.Dispose();
                }
            };
            timer.Start();
        }

        public int WaitSecond
        {
            get
            {
                return waitSecond;
            }
            set
            {
                waitSecond = value;
                this.OnPropertyChanged("WaitSecond");
            }
        }

        public bool IsReady
        {
            get
            {
                return isReady;
            }
            set
            {
                isReady = value;
                this.OnPropertyChanged("IsReady");
            }
        }

        private void ClickAgree(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ClickRefuse(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// 服务协议
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowProtocol(object sender, MouseButtonEventArgs e)
        {
            // Channels other than Official always get the Chinese page, whatever the language.
            if(CurrentPlatform == DataServicesPlatform.Official)
            {
                if (LanguageHelper.GetCurrentLanguageType() != "zh")
                {
                    Process.Start("https://www.apps.example/protocol/audioEditor/protocol_en.html");
                    return;
                }
             }
            Process.Start("https://www.apps.example/protocol/audioEditor/protocol_cn.html");
        }

        /// <summary>
        /// 隐私政策
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowPolicy(object sender, MouseButtonEventArgs e)
        {
            // This follows the same channel and language rule as ShowProtocol.
            if (CurrentPlatform == DataServicesPlatform.Official)
            {
                if (LanguageHelper.GetCurrentLanguageType() != "zh")
                {
                    Process.Start("https://www.apps.example/moreapps/privacy_policy/mindmap/policy_mind_en.html");
                    return;
                }
            }
            Process.Start("https://www.apps.example/moreapps/privacy_policy/mindmap/policy_mind_cn.html");
        }
    }
}
