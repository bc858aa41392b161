/*
 * Flattens the public properties of a track model and an event info, plus an eventParam entry,
 * into one key-sorted dictionary and posts it to a fixed log endpoint. The reply is expected to be
 * a JSON object of strings that contains "state". Every failure is swallowed, so callers never
 * learn whether the upload worked.
 */
using ELLEDEX.Tracker.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Tracker.Manager
{
    public class TrackServerHelp
    {
        private const string recordUrl = "https://logs.example/api/log/receive";
        /// <summary>
        /// 发送跟踪信息
        /// </summary>
        public void SendTrackMessage(TrackBaseModel trackModel, EventInfo eventInfo, object eventParam)
        {
            try
            {
                string url = recordUrl;
                string state = "";
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Returns silently with nothing sent if either object is null.
                if (trackModel == null || eventInfo == null)
                {
                    return;
                }
                foreach (var p in trackModel.GetType().GetProperties())
                {
                    // If the two objects share a property name, or one is named "eventParam", Add
                    // throws and the record is dropped by the catch below.
                    dic.Add(p.Name, p.GetValue(trackModel));
                }
                foreach (var p in eventInfo.GetType().GetProperties())
                {
                    dic.Add(p.Name, p.GetValue(eventInfo));
                }
                dic.Add("eventParam", eventParam);
                // Rebuilds the dictionary, adding entries in key order.
                dic = dic.OrderBy(p => p.Key).ToDictionary(k => k.Key, v => v.Value);
                TrackNetworkHelp help = new TrackNetworkHelp();
                // A non-200 reply gives "", which deserializes to null, so the ContainsKey call
                // throws and the catch swallows it.
                var result = JsonConvert.DeserializeObject<Dictionary<string, string>>(help.Post(url, dic));
                if (result.ContainsKey("state"))
                {
                    state = result["state"];
                }
                else
                {
                    // This is caught by the empty catch just below.
                    throw new Exception("上传服务器数据异常");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
