/*
 * Base class for trackers whose two virtual members do nothing, so a subclass that overrides
 * neither records nothing.
 */
using ELLEDEX.Tracker.Model;

namespace ELLEDEX.Tracker.Manager
{
    public class BaseTrack
    {
        protected bool DebugLog = false;

        public virtual void InitWithTrackModel(GoogleTrackModel trackData, long firstInstall)
        {
        }

        public virtual void RecordEvent(Model.TrackModel obj) { }

    }
}
