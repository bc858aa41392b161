/*
 * Sends each event to the log server, pairing the shared base model with an event info named after
 * the category, plus the event itself.
 */
using ELLEDEX.Infrastructure;
using ELLEDEX.Tracker.Model;

namespace ELLEDEX.Tracker.Manager
{
    public class GeneralTracker : BaseTrack
    {
        /// <summary>
        /// 跟踪基本数据，", " BaseModel  , record model a user  info base
        /// </summary>
        private static TrackBaseModel trackBaseModel;

        public GeneralTracker()
        {

        }

        public override void InitWithTrackModel(GoogleTrackModel trackData, long firstInstall)
        {
            // Static: the last call serves every instance, and trackData is ignored; before any
            // call it is null and events are dropped.
            trackBaseModel = new TrackBaseModel(firstInstall);
        }

        public override void RecordEvent(Model.TrackModel obj)
        {
            var helper = new GeneralTrackerServerHelp();

            EventInfo eventInfo = new EventInfo();
            eventInfo.eventName = obj.category;


            helper.SendTrackMessage(trackBaseModel, eventInfo, obj);


        }
    }
}
