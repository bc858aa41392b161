/*
 * Builds a flat record from both models' public properties and the event object, posts it to the
 * log endpoint, and checks the reply's state field. Every failure is swallowed, so callers never
 * see an error or a result.
 */
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Tracker.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Tracker.Manager
{
    public class GeneralTrackerServerHelp
    {
        private const string recordUrl = "https://warehouse.example/api/log/receive";

        public void SendTrackMessage(TrackBaseModel trackModel, EventInfo eventInfo, object eventParam)
        {
            try
            {
                string url = recordUrl;

                string code = "";
                Dictionary<string, Object> dic = new Dictionary<string, Object>();
                // A null model, as before GeneralTracker is initialised, ends the call with
                // nothing sent.
                if (trackModel == null || eventInfo == null)
                    return;

                foreach (var item in trackModel.GetType().GetProperties())
                {
                    dic.Add(item.Name, item.GetValue(trackModel));
                }
                // Add throws when a property name repeats across the two models or equals
                // eventParam; the catch then drops the whole event.
                foreach (var item in eventInfo.GetType().GetProperties())
                {
                    dic.Add(item.Name, item.GetValue(eventInfo));
                }
                dic.Add("eventParam", eventParam);

                // Reorders the entries by key with the default string comparer before Json.NET
                // writes them.
                dic = dic.OrderBy(p => p.Key).ToDictionary(k => k.Key, v => v.Value);
                var networkHelp = new GeneralTrackerNetworkHelp();
                string strResult = networkHelp.Post(url, dic, 240000);
                if (string.IsNullOrEmpty(strResult))
                {
                    return;
                }

                // The reply must be a flat JSON object; a missing state key throws, and any state
                // other than "200" also just returns.
                Dictionary<string, string> jsonResult = JsonConvert.DeserializeObject<Dictionary<string, string>>(strResult);
                if (jsonResult.ContainsKey("state"))
                {
                    code = jsonResult["state"];
                }
                else
                {
                    throw new Exception("上传服务器数据异常");
                }

                if (code.Equals("200"))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
