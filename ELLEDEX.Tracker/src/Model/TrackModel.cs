/*
 * Base class for tracking payloads. category, action, label, page and log are JsonIgnore, so they
 * never appear in the serialized JSON. ToString shows the first four, e.g. TrackModel(purchase,,,)
 * for a new purchase model.
 */
using System;
using Newtonsoft.Json;

namespace ELLEDEX.Tracker.Model
{
    public class TrackModel
    {
        public TrackModel(string category = "",string action="",string label="")
        {
            this.category = category;
            this.action = action;
            this.label = label;
        }
        [JsonIgnoreAttribute]
        public bool log;
        [JsonIgnoreAttribute]
        public string category = "";
        [JsonIgnoreAttribute]
        public string action = "";
        [JsonIgnoreAttribute]
        public string label = "";
        [JsonIgnoreAttribute]
        public string page = "";


        public override string ToString()
        {
            return String.Format("TrackModel({0},{1},{2},{3})", category, action, label, page);
        }
    }
}
