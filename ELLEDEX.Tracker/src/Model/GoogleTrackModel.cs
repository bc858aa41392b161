/*
 * Tracking payload with a random Id and clientID and four counters that start at zero. InitData
 * puts an existing instance back into that same starting state with fresh GUIDs, so a reused
 * instance never carries over old ids or counts.
 */
using System;

namespace ELLEDEX.Tracker.Model
{
    public class GoogleTrackModel : TrackModel
    {
        public string Id {
            get;set;
        }
        public string clientID
        {
            get; set;
        }
        public int normalNodeCount { get; set; }
        public int labelNodeCount { get; set; }
        public int fileCount { get; set; }
        public int projectCount { get; set; }

        public GoogleTrackModel() : base("")
        {
            Id = Guid.NewGuid().ToString();
            clientID = Guid.NewGuid().ToString();
            normalNodeCount = 0;
            labelNodeCount = 0;
            fileCount = 0;
            projectCount = 0;
        }

        public void InitData()
        {
            Id = Guid.NewGuid().ToString();
            clientID = Guid.NewGuid().ToString();
            normalNodeCount = 0;
            labelNodeCount = 0;
            fileCount = 0;
            projectCount = 0;
        }
    }
}
