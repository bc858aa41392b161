/*
 * Records analytics events by pairing an event name from GeneralTrackConstants with a payload
 * object and passing both, together with the shared static TrackBaseModel, to
 * TrackServerHelp.SendTrackMessage. Each typed Record method is a thin wrapper that picks one
 * event name and forwards to RecordEvent. The constructor creates trackBaseModel from the install
 * ticks and the client ID held by GoogleTrackManager. Whenever Instance is read and trackBaseModel
 * exists, its user info is refreshed first.
 */
using ELLEDEX.Tracker.Model;

namespace ELLEDEX.Tracker.Manager
{
    public class GeneralTrackerManager
    {
        /// <summary>
        /// Static and shared by every instance; because the constructor is public and assigns this
        /// field, each new GeneralTrackerManager replaces the model that all recordings use.
        /// </summary>
        public static TrackBaseModel trackBaseModel;

        private static GeneralTrackerManager _Instance;

        public static GeneralTrackerManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new GeneralTrackerManager();
                }
                // This runs on every read of Instance, not only the first. User info is therefore
                // refreshed before each recording made through Instance.
                if(trackBaseModel != null)
                {
                    trackBaseModel.InitUserInfo();
                }

                return _Instance;
            }
        }
        public GeneralTrackerManager()
        {
            trackBaseModel = new TrackBaseModel(ELLEDEX.Infrastructure.ConfigHelper.GetInstallTicks());
            // Because of the ?. operator, userId stays null when GoogleTrackManager has no
            // TrackModel yet.
            trackBaseModel.userId = GoogleTrackManager.Instance.TrackModel?.clientID;
        }

        #region Purchase
        /// <summary>
        /// 记录购买
        /// </summary>
        /// <param name="purchaseModel"></param>
        public void RecordPurchase(PurchaseTrackModel purchaseModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_Purchase, purchaseModel);
        }


        #endregion

        #region Ad

        public void RecordAdRequest(AdTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_Ad_Request, trackModel);

        }

        public void RecordAdShow(AdTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_Ad_Show, trackModel);

        }

        public void RecordAdClicked(AdTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_Ad_Clicked, trackModel);

        }

        public void RecordAdClose(AdTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_Ad_Close, trackModel);

        }
        #endregion

        #region Page
        public void RecordPageEvent(PageTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_Page, trackModel);
        }
        #endregion

        #region WM_Survey

        public void RecordSurveyEvent(SurveyTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_WM_Survey, trackModel);

        }
        #endregion

        #region WM_Launch

        public void RecordLaunchEvent(LaunchTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_WM_Launch, trackModel);

        }
        #endregion

        #region PayBug

        public void RecordPayBugEvent(PayBugTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_PayBug, trackModel);

        }
        #endregion

        #region LoginBug

        public void RecordLoginEvent(LogBugTrackModel trackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_LoginBug, trackModel);

        }
        #endregion


        /// <summary>
        /// Each call builds a fresh TrackServerHelp and EventInfo, and sets only eventName on the
        /// info. The payload is passed untyped as object, so any model, or null, reaches
        /// SendTrackMessage unchanged.
        /// </summary>
        public void RecordEvent(string eventName,object eventParam)
        {
            TrackServerHelp help = new TrackServerHelp();
            var info = new EventInfo();
            info.eventName = eventName;

            help.SendTrackMessage(trackBaseModel, info, eventParam);
        }

       

        #region Button
        /// <summary>
        /// Wraps the two names in a BtnClickTrackModel and goes through RecordClick, so both entry
        /// points send the button_click event.
        /// </summary>
        public void RecordClickEvent(string pageName,string btnName)
        {
            BtnClickTrackModel trackModel = new BtnClickTrackModel() { page_name = pageName, button_name = btnName };
            RecordClick(trackModel);
        }

        public void RecordClick(BtnClickTrackModel clickTrackModel)
        {
            RecordEvent(GeneralTrackConstants.Track_Event_ButtonClick, clickTrackModel);

        }
        #endregion
    }
}
