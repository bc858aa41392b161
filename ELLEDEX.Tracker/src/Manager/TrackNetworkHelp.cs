/*
 * Sends a dictionary as a JSON POST body and returns the response text. Post switches the process
 * to TLS 1.2, serializes the data, writes it as the request body, and reads a UTF-8 body only when
 * the status is 200 OK; otherwise it returns an empty string. Any failure surfaces as an exception
 * whose message is "500". SetHeaderValue writes a header into a WebHeaderCollection's internal
 * name-value collection, found through reflection.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace ELLEDEX.Tracker.Manager
{
    public class TrackNetworkHelp
    {
        /// <summary>
        /// Default timeout of 4 minutes in milliseconds (240000).
        /// </summary>
        private const int Timeout = 4 * 60 * 1000;
        /// <summary>
        /// POST请求
        /// </summary>
        /// <param name="url">远程请求URL</param>
        /// <param name="dic">填充数据内容</param>
        /// <param name="timeOut">请求响应的时间</param>
        /// <returns>请求响应的内容</returns>
        public string Post(string url, Dictionary<string, object> dic, int timeOut = Timeout)
        {
            try
            {
                // This sets a process-wide static value, so it affects every later request in the
                // application, not just this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = timeOut;
                req.Method = "POST";
                req.ContentType = "application/json";
                //填充POST数据
                string postData = JsonConvert.SerializeObject(dic,
                    new JsonSerializerSettings()
                    {
                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                    });
                byte[] byteData = Encoding.ASCII.GetBytes(postData); // ASCII编码
                // Length is the byte count, which matches the character count here because every
                // character is ASCII.
                req.ContentLength = byteData.Length;
                using (Stream postStream = req.GetRequestStream())
                {
                    postStream.Write(byteData, 0, byteData.Length);
                    postStream.Close();
                }
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    // GetResponse throws for error statuses such as 404 or 500, so those reach the
                    // catch block; other non-OK statuses leave result empty.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                            {
                                result = streamReader.ReadToEnd();
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // The original exception and its details are discarded, so callers only see the
                // message "500".
                throw new Exception("500");
            }
        }

        private void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            // Does nothing when the non-public InnerCollection property can't be found.
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as System.Collections.Specialized.NameValueCollection;
                collection[name] = value;
            }
        }
    }
}
