/*
 * Holds process-wide cloud settings in one lazily created shared instance: a sync interval read
 * from configuration and a read-only flag that notifies bound views when it changes. Until
 * CloudSyncTimeInitial runs, the interval stays at DefaultTimeInterval.
 */
using ELLEDEX.Infrastructure;
using System.ComponentModel;

namespace RensaTro.Data
{
    public class CloudData : INotifyPropertyChanged
    {
        private static CloudData _instance;
        public const int DefaultTimeInterval = 1;

        /// <summary>
        /// Creates the instance on the first call and returns the same object afterwards.
        /// </summary>
        public static CloudData ShareInstance()
        {
            if (_instance == null)
            {
                _instance = new CloudData();
            }
            return _instance;
        }

        #region Property Change
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region CloudTimeInterval
        private int _CloudTimeInterval = DefaultTimeInterval;
        /// <summary>
        /// Out-of-range values are dropped silently, keeping the current interval, and no change
        /// notification is raised.
        /// </summary>
        public int CloudTimeInterval
        {
            get
            {
                return _CloudTimeInterval;
            }
            set
            {
                if (CheckTimeLegal(value))
                {
                    _CloudTimeInterval = value;
                }
            }
        }

        /// <summary>
        /// A numeric config value is used as is, so "5" gives 5, while "0" parses but is rejected
        /// by the setter, leaving the earlier value. A non-numeric value falls back to the default.
        /// With no config value, the interval is 3 when the user's Email equals User.ShareEmail and
        /// the default otherwise.
        /// </summary>
        public void CloudSyncTimeInitial()
        {
            string userIntervalStr = ConfigHelper.GetAutoSyncInterval();
            if (!string.IsNullOrEmpty(userIntervalStr))
            {
                int userIntervalNumber;
                if (int.TryParse(userIntervalStr, out userIntervalNumber))
                {
                    CloudTimeInterval = userIntervalNumber;
                }
                else
                {
                    CloudTimeInterval = DefaultTimeInterval;
                }
            }
            else
            {
                if (ELLEDEX.Constant.User.Instance.Email == ELLEDEX.Constant.User.ShareEmail)
                {
                    CloudTimeInterval = 3;
                }
                else
                {
                    CloudTimeInterval = DefaultTimeInterval;
                }

            }
        }

        /// <summary>
        /// Accepts 1 through 2147482 inclusive.
        /// </summary>
        private bool CheckTimeLegal(int time)
        {
            if (time > 0 && time < 2147483)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region IsReadOnly
        private bool _IsReadOnly;
        public bool IsReadOnly
        {
            get
            {
                return _IsReadOnly;
            }
            set
            {
                if (_IsReadOnly != value)
                {
                    _IsReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }
        #endregion
    }
}
