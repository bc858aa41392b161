using System;
using System.Configuration;
using ELLEDEX.Tracker.Model;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Constant.Enums;
using Echovoice.UniversalAnalytics;
using ELLEDEX.Infrastructure;
using System.Reflection;

namespace ELLEDEX.Tracker.Manager
{
    /// <summary>
    /// Sends events to Universal Analytics and also reports the app's logged errors through the
    /// Logger event.
    /// </summary>
    public class GoogleTracker: BaseTrack
    {
        /// <summary>
        /// Google Track实例
        /// </summary>
        UATracker tracker;

        /// <summary>
        /// Google client信息
        /// </summary>
        UAClient client;

        /// <summary>
        /// google track data
        /// </summary>
        GoogleTrackModel TrackModel;

        /// <summary>
        /// Google是否已初始化标志
        /// </summary>
        bool Initialized;

        public GoogleTracker()
        {
        }

        /// <summary>
        /// Only sets Initialized when isTrack is "true". While it stays false, each call returns
        /// without creating a tracker or adding a Logger handler.
        /// </summary>
        public override void InitWithTrackModel(GoogleTrackModel trackData, long firstInstall)
        {
            if (Initialized) return;
            if (ConfigurationManager.AppSettings["isTrack"] != "true") return;
            tracker = new UATracker("UA-000000000-0");
            TrackModel = trackData;

            // A null trackData becomes a default model, so client creation below always gets a
            // non-null model.
            if (TrackModel == null)
            {
                TrackModel = new GoogleTrackModel();
            }

            //清空client信息
            client = new UAClient(TrackModel.clientID, TrackModel.Id);

            // Exact, case-sensitive match. "True" or a missing key leaves tracking uninitialized.
            if (ConfigurationManager.AppSettings["isTrack"] == "true")
            {
                Initialized = true;
                // A missing VersionName key makes ToString throw NullReferenceException here,
                // after Initialized is already true.
                var versionName = ConfigurationManager.AppSettings["VersionName"].ToString();
                string version = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
                // Example: VersionName "App" and version 1.5.0 give "App/App (Windows Win32NT)
                // Version/1.5.0".
                string userAgent = versionName + "/" + versionName + " (Windows " + Environment.OSVersion.Platform.ToString() + ") Version/" + version;
                client.UserAgentOverride(userAgent);
            }

            // Subscribed only when tracking is on. Events go through the tracker created above.
            Logger.TrackDetailEvent += Logger_TrackDetailEvent;
            

        }

        private void Logger_TrackDetailEvent(MessageType logCategory, string message, string details = null)
        {
            // Only MessageType.Error goes to RecordError. Every other category is sent as an
            // exception.
            if (logCategory == MessageType.Error)
            {
                RecordError(message, details);
            }
            else
            {
                RecordException(message, details);
            }
        }

        public override void RecordEvent(Model.TrackModel obj) 
        {
            try
            {
                // tracker is null until InitWithTrackModel runs with tracking on.
                if (tracker != null)
                {
                    // Not awaited. The catch sees only exceptions thrown synchronously; failures
                    // of the async send go unobserved.
                    tracker.TrackEventAsync(obj.category, obj.action, obj.label, client);
                }
               

            }
            catch (Exception)
            {

            }
        }

        #region 
        /// <summary>
        /// Example: "Exception" becomes "Exception_" followed by the current edition.
        /// </summary>
        public static string AddVersion(string category)
        {
            category = category + "_";
            category += Infrastructure.Utils.GetEdition();
            return category;
        }

        /// <summary>
        /// 发送异常信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        private void RecordException(string message, string exception)
        {
            // Here the edition goes into the action, and message plus details into the label.
            string action = Infrastructure.Utils.GetEdition();
            string label = message;

            if (exception != null)
            {
                // Details are appended directly to the message with no separator.
                label += exception.ToString();
            }

            string category = TrackConstants.Track_Event_Category_Exception; ;
            RecordEvent(new Model.TrackModel(AddVersion(category), action, label));
        }

        /// <summary>
        /// 发送错误信息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        private void RecordError(string message, string exception)
        {
            // Unlike RecordException, the message is the action and the details are the label,
            // which may be null.
            string action = TrackConstants.Track_Event_Category_Exception;
            RecordEvent(new Model.TrackModel(AddVersion(action), message, exception));
        }
        #endregion
    }
}
