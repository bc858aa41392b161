/*
 * Launch event payload under category wm_launch_event with the log flag set. ToString prints the
 * three times, e.g. LaunchTrackModel(launch:0,install:0,update:0) when unset.
 */
using System;

namespace ELLEDEX.Tracker.Model
{
    public class LaunchTrackModel : TrackModel
    {
        public long first_launch;
        public long first_install;
        public long first_update;

        public LaunchTrackModel() : base("wm_launch_event")
        {
            log = true;
        }

        public override string ToString()
        {
            return String.Format("LaunchTrackModel(launch:{0},install:{1},update:{2})", first_launch, first_install, first_update);
        }
    }
}
