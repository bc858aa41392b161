/*
 * Posts a dictionary as a JSON body over HTTP and returns the response text. Post forces TLS 1.2,
 * serializes the dictionary with Json.NET and writes it as the body. It then reads the reply as
 * UTF-8, but only when the status is 200. SetHeaderValue uses reflection to write a header
 * straight into the collection's non-public store.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using ELLEDEX.Infrastructure.Log;
using System.Collections.Specialized;
using System.Reflection;

namespace ELLEDEX.Tracker.Manager
{
    public class GeneralTrackerNetworkHelp
    {
        private static bool DebugLog = false;

        /// <summary>
        /// 默认请求超时时间，可由调用者自己选择修改
        /// </summary>
        private const int Timeout = 240000;

        /// <summary>
        /// Post 表单
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dic"></param>      
        /// <returns></returns>
        public string Post(string url, Dictionary<string, object> dic, int timeOut = Timeout)
        {
            try
            {
                // Process-wide setting: it affects every later ServicePointManager connection and
                // drops any other protocol enabled earlier.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // Milliseconds; the default 240000 is four minutes, and the call blocks the
                // calling thread for up to that long.
                req.Timeout = timeOut;
                req.Method = "POST";
                req.ContentType = "application/json";

                string str = JsonConvert.SerializeObject(dic);

                using (StreamWriter sw = new StreamWriter(req.GetRequestStream()))
                {
                    sw.Write(str);
                    sw.Close();
                }

                // Error statuses such as 404 make GetResponse throw a WebException, which lands in
                // the catch; another success code, say 204, returns an empty string.
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                            {
                                result = reader.ReadToEnd();
                            }

                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // Any failure, from a timeout to a serialization error, reaches the caller as an
                // Exception whose message is "500", with the original not attached.
                throw new Exception("500");
            }

        }

        /// <summary>
        /// 设置header
        /// </summary>
        /// <param name="header"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            // Reads the collection's internal name/value store so the write skips the checks of
            // the public indexer; if the runtime has no such property, nothing changes and nothing
            // is reported.
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as NameValueCollection;
                collection[name] = value;
            }
        }
    }
}
