/*
 * Sends HTTP requests through HttpWebRequest and hands back the reply as a string, a byte array or
 * a series of progress callbacks. Most request methods stamp the same three custom headers through
 * SetHeaderValue, with values from GetUserAgent, GetCpuID and GetVersion. Most JSON bodies are
 * built from the caller's dictionary after an "edition" entry is added to it. The progress
 * downloads share one loop: GetBodyStream supplies the body and its length, a buffer of that
 * length is filled in 4096-byte chunks, and a callback receives a percentage and a "200" or "500"
 * state. GZip and GZipDecompressString wrap request bodies as base64 gzip text and unwrap gzip
 * replies, while several methods change process-wide TLS and proxy settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using ELLEDEX.Infrastructure.Log;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Collections.Specialized;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// Holds no state except the cached device identifier in cpuID, so one instance can be reused.
    /// Every public method builds a fresh HttpWebRequest per call, and none of them retry.
    /// </summary>
    public class NetworkHelp
    {
        /// <summary>
        /// This is also the default for the optional timeout parameters: 240000 ms is four minutes.
        /// PostImage uses its own 300000 ms, and several methods never set a timeout at all.
        /// </summary>
        private const int Timeout = 240000;///请求服务下载数据超时时间，单位为毫秒
        /// <summary>
        /// Returns the UTF-8 body only on 200. Another success code such as 204 gives "", and error
        /// statuses make GetResponse throw. Any failure, whatever its cause, becomes a new
        /// Exception whose message is "500", with no inner exception and no log entry.
        /// </summary>
        public string Get(string url)
        {
            try
            {
                string result = "";
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // These headers go through SetHeaderValue rather than Headers.Add because
                // User-Agent is a restricted header on HttpWebRequest, and Headers.Add throws for
                // it.
                SetHeaderValue(httpWebRequest.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(httpWebRequest.Headers, "device-code", GetCpuID());
                SetHeaderValue(httpWebRequest.Headers, "edition", GetVersion());
                httpWebRequest.Timeout =Timeout;
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/json";
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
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
            catch 
            {
                throw new Exception("500");
            }
        }
        /// <summary>
        /// http通用Post请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <returns></returns>
        public string Post(string url)
        {
            try
            {
                string result = "";
                // Follows the same flow as Get but with the verb "Post" and no request body, so
                // ContentLength is never set. The result and the "500" failure rule match Get.
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                SetHeaderValue(httpWebRequest.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(httpWebRequest.Headers, "device-code", GetCpuID());
                SetHeaderValue(httpWebRequest.Headers, "edition", GetVersion());
                httpWebRequest.Timeout = Timeout;
                httpWebRequest.Method = "Post";
                httpWebRequest.ContentType = "application/json";
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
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
            catch (Exception ex)
            {
                throw new Exception("500");
            }
        }
        /// <summary>
        /// /从服务端获取图片数据
        /// </summary>
        /// <param name="url"></param>
        /// <param name="imageSave"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] GetImageToLocal(string url, ImageSave imageSave, string path)
        {
            try
            {
                // Hands the raw response stream to imageSave and returns whatever it returns. The
                // delegate must finish reading before it returns, because the finally block closes
                // the stream and the response right after. Error statuses make GetResponse throw,
                // and those failures, like any thrown by imageSave, are logged and give a null
                // result.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // Expect100Continue false sends the request without waiting for a 100-Continue
                // reply. It is set on the ServicePoint, which is shared by requests to the same
                // host, so it affects them too.
                request.ServicePoint.Expect100Continue = false;
                request.Method = "GET";
                request.KeepAlive = true;
                request.ContentType = "image/*";
                // GetResponse runs outside the inner try. If it throws, there is no response to
                // close and control goes straight to the outer catch.
                HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
                Stream st = null;
                try
                {
                    st = httpWebResponse.GetResponseStream();
                    return imageSave(st, path);
                }
                finally
                {
                    if (st != null)
                        st.Close();
                    httpWebResponse.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("加载服务器节点图片失败！", ex);
                return null;
            }
        }
        /// <summary>
        /// 从服务端获取图片数据
        /// </summary>
        /// <param name="url"></param>
        /// <param name="imageCallback"></param>
        public void GetImageFromRensaTroServer(string url, ref HttpWebRequest httpWebRequest, DownloadImageCallback imageCallback)
        {
            try
            {
                // Downloads an image into memory while reporting progress. The request goes back
                // to the caller through the ref parameter before GetResponse, so another thread
                // can call Abort on it. The abort then surfaces as an exception, and the callback
                // receives (0, null, "500"); failures here are not logged.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest = request;
                request.ServicePoint.Expect100Continue = false;
                request.Method = "GET";
                request.KeepAlive = true;
                request.ContentType = "image/*";
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = GetBodyStream(httpWebResponse, out long fileLength))
                        {
                            // buffer is sized once from fileLength, and the same array is passed
                            // to every progress call. Callers therefore see a full-length array
                            // whose tail stays zero until the download ends.
                            byte[] buffer = new byte[fileLength];
                            int byteRead = 0;
                            int byteDownloadTotal = 0;
                            byte[] chunk = new byte[4096];
                            do
                            {
                                byteRead = stream.Read(chunk, 0, 4096);
                                // A read of zero before fileLength bytes arrive means the server
                                // closed early; the throw lands in the catch, which reports "500".
                                // A zero-length body still runs the do-while once and then reports
                                // 100 with an empty buffer.
                                if (byteRead == 0 && byteDownloadTotal < fileLength)
                                    throw new IOException("Connection closed before the full content was received.");
                                Array.Copy(chunk, 0, buffer, byteDownloadTotal, byteRead);
                                byteDownloadTotal += byteRead;
                                // Example: with fileLength 10000 and full 4096-byte reads, the
                                // calls report 40.96, then 81.92, then 100 after the last 1808
                                // bytes. That last value is held at 99.99, so only the call after
                                // the loop reports exactly 100.
                                double progress = ((double)byteDownloadTotal / (double)fileLength) * 100;
                                progress = progress >= 100 ? 99.99 : progress;
                                if (imageCallback != null)
                                    imageCallback(progress, buffer, "200");

                            } while (byteDownloadTotal < fileLength);

                            if (imageCallback != null)
                                imageCallback((double)100, buffer, "200");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The catch also traps exceptions thrown by imageCallback itself. A callback that
                // throws during a "200" call is therefore called again with state "500".
                if (imageCallback != null)
                    imageCallback((double)0, null, "500");
            }
        }
        /// <summary>
        /// 从阿里云下载图片到内存
        /// </summary>
        /// <param name="url"></param>
        /// <param name="httpWebRequest"></param>
        /// <param name="imageCallback"></param>
        public void GetImageFromAliOSS(string url, ref HttpWebRequest httpWebRequest, DownloadImageCallback imageCallback)
        {
            try
            {
                // Uses the same download and progress loop as GetImageFromRensaTroServer, but sets
                // no Expect100Continue, KeepAlive or content type, so the platform defaults apply.
                // On failure the exception is also logged before the (0, null, "500") callback.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // The request is exposed before GetResponse so it can be aborted. Failures here
                // are logged and reported through a "500" callback.
                httpWebRequest = request;
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = GetBodyStream(httpWebResponse, out long fileLength))
                        {
                            byte[] buffer = new byte[fileLength];
                            int byteRead = 0;
                            int byteDownloadTotal = 0;
                            byte[] chunk = new byte[4096];
                            do
                            {
                                byteRead = stream.Read(chunk, 0, 4096);
                                if (byteRead == 0 && byteDownloadTotal < fileLength)
                                    throw new IOException("Connection closed before the full content was received.");
                                Array.Copy(chunk, 0, buffer, byteDownloadTotal, byteRead);
                                byteDownloadTotal += byteRead;
                                double progress = ((double)byteDownloadTotal / (double)fileLength) * 100;
                                progress = progress >= 100 ? 99.99 : progress;
                                if (imageCallback != null)
                                    imageCallback(progress, buffer, "200");

                            } while (byteDownloadTotal < fileLength);

                            if (imageCallback != null)
                                imageCallback((double)100, buffer, "200");
                        }

                    }
                }

             }
             catch (Exception ex)
             {
                Logger.LogException("从阿里云下载图片时出错！", ex);
                if (imageCallback != null)
                    imageCallback((double)0, null, "500");
            }

        }
        /// <summary>
        /// 从服务端获取图片数据
        /// </summary>
        /// <param name="url"></param>
        /// <param name="imageSave"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public byte[] GetImageToLocal(string url, ImageSave imageSave, string path, ref HttpWebRequest httpWebRequest)
        {
            try
            {
                // Works like the other GetImageToLocal overload, except that the request is
                // published through the ref parameter before GetResponse so the caller can abort a
                // slow download. An abort ends in the logged catch and a null return.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest = request;
                request.ServicePoint.Expect100Continue = false;
                request.Method = "GET";
                request.KeepAlive = true;
                request.ContentType = "image/*";
                HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
                Stream st = null;
                try
                {
                    st = httpWebResponse.GetResponseStream();
                    return imageSave(st, path);
                }
                finally
                {
                    if (st != null)
                        st.Close();
                    httpWebResponse.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("加载服务器节点图片失败！", ex);
                return null;
            }
        }
        /// <summary>
        /// Reads the whole response into memory and returns it. This method has no catch, so
        /// network and HTTP errors reach the caller as the original WebException. GetResponse runs
        /// before the try, so the finally only cleans up once a response exists.
        /// </summary>
        public byte[] DownLoadImage(string url)
        {
            Stream responseStream = null;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.Method = "GET";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.ContentType = "image/*";
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            try
            {
                responseStream = httpWebResponse.GetResponseStream();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // CopyTo reads until the stream ends, so this works whether or not the server
                    // sent a Content-Length.
                    responseStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
                httpWebResponse.Close();
            }
        }
        /// <summary>
        /// 将set有回调
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dic"></param>
        /// <returns></returns>
        public string Post(string url, Dictionary<string, object> dic, Action<double> action)
        {
            // Sends the dictionary as JSON inside one multipart/form-data part and returns the
            // UTF-8 reply body. The part carries only the bare "form-data" disposition, with no
            // field name. action receives a fraction from 0 to 1, not a percentage. Failures are
            // logged under the class name and rethrown as Exception("500").
            try
            {
                // ServicePointManager.SecurityProtocol is static, so this turns on TLS 1.2 for
                // every later request in the process, not just this one. Many methods here repeat
                // the same assignment.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The boundary must match the one named in ContentType and must not occur inside
                // the JSON. The part opens with "--AaB03x" and the body closes with "--AaB03x--".
                string boundary = "AaB03x";  //分割符
                string startBoundary = "--";         //开始符
                string enterBoundary = "\r\n";           //换行符
                // No Timeout is assigned, so this request keeps the WebRequest default of 100
                // seconds.
                WebRequest wr = WebRequest.Create(url);   //创建Web访问对象

                //设置请求头部HTTP信息
                SetHeaderValue(wr.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(wr.Headers, "device-code", GetCpuID());
                SetHeaderValue(wr.Headers, "edition", GetVersion());

                //设置请求数据内容
                wr.Method = "POST";
                wr.ContentType = "multipart/form-data;boundary=" + boundary + "";     //注意格式，是“ multipart/form-data;boundary=”+任意字符串

                //拼接要发送字符串
                StringBuilder sb = new StringBuilder();
                string postText = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                string returnText = "";

                sb.Append(startBoundary);
                sb.Append(boundary);  //分隔符
                sb.Append(enterBoundary);
                sb.Append("Content-Disposition: form-data" + enterBoundary);          //固定的，“form-data”表示表单数据包含文件  
                sb.Append("Content-Type: application/octet-stream; charset=utf-8" + enterBoundary);       //固定的
                sb.Append(enterBoundary);//固定的
                byte[] data = System.Text.Encoding.UTF8.GetBytes(postText);  //提交的实体格式数据

                int bufferLength = 1024 * 4;
                int fileByteReaded = 0;
                byte[] buffer = new byte[bufferLength];
                //读数据流写入缓冲区
                using (Stream stream = wr.GetRequestStream())
                {
                    byte[] bodyHeadData = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                    stream.Write(bodyHeadData, 0, bodyHeadData.Length);
                    using (MemoryStream ms = new MemoryStream(data))
                    {
                        using (BinaryReader br = new BinaryReader(ms))
                        {
                            int byteRead = br.Read(buffer, 0, bufferLength);
                            while (byteRead > 0)
                            {
                                stream.Write(buffer, 0, byteRead);
                                fileByteReaded += byteRead;
                                byteRead = br.Read(buffer, 0, bufferLength);

                                // Progress counts bytes written to the request stream, one call
                                // per chunk. Example: a 10000-byte payload reports 0.4096, then
                                // 0.8192, then 1.0.
                                if (action!=null)
                                {
                                    action(fileByteReaded / (double)data.Length);
                                }
                            }
                        }
                    }
                    // A CRLF follows the JSON part, then the closing "--AaB03x--" line.
                    byte[] tailData = System.Text.Encoding.UTF8.GetBytes(enterBoundary + startBoundary + boundary + startBoundary + enterBoundary);
                    stream.Write(tailData, 0, tailData.Length);
                }

                //请求返回数据
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)wr.GetResponse())
                {
                    // Error statuses make GetResponse throw into the catch, and any other success
                    // code leaves returnText as "".
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                                {
                                    returnText = streamReader.ReadToEnd();
                                }
                            }
                        }
                    }
                }
                return returnText;
            }
            catch (Exception exception)
            {
                Log.Logger.LogException(this.GetType().FullName, exception);
                throw new Exception("500");
            }
        }
        /// <summary>
        /// 设置图片
        /// </summary>
        /// <param name="userToken"></param>
        /// <param name="requestHeads"></param>
        /// <param name="imageRecords"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public string PostImage(string userToken, System.Collections.Generic.Dictionary<string, string> requestHeads, List<Dictionary<string, object>> imageRecords, string url)
        {
            // Uploads the files named in imageRecords as parts called "nodeImage". A "body" part
            // follows, holding JSON with userToken and the identifiers, rotation angles, storage
            // sizes and sizes of the files sent. The method then returns the reply text.
            // SecurityProtocol is set process-wide before anything else.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // A null or empty list returns "" without making any request. A list whose files are
            // all missing still sends a request containing only the "body" part.
            if (imageRecords == null || imageRecords.Count == 0)
            {
                return "";
            }

            string boundary = "AaB03x";      //分割符
            string startBoundary = "--";     //开始符  
            string enterBoundary = "\r\n";   //换行符
            WebRequest wr = WebRequest.Create(url);//创建Web访问对象

            #region 设置请求头部HTTP信息
            // This loop runs before the try, so a null requestHeads throws NullReferenceException
            // straight to the caller instead of the "500" exception. Caller headers are written
            // first, so a caller-supplied User-Agent, device-code or edition is replaced by the
            // three lines below.
            foreach (var item in requestHeads)
            {
                SetHeaderValue(wr.Headers, item.Key, item.Value);
            }
            SetHeaderValue(wr.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
            SetHeaderValue(wr.Headers, "device-code", GetCpuID());
            SetHeaderValue(wr.Headers, "edition", GetVersion());
            wr.Method = "POST";
            // 300000 ms is five minutes, one minute more than Timeout.
            wr.Timeout = 300000;
            wr.ContentType = "multipart/form-data; boundary=" + boundary + "";//注意格式，是“ multipart/form-data;boundary=”+任意字符串
            #endregion

            try
            {
                #region 单独发送每页中的每个图片
                StringBuilder tempDesc = new StringBuilder();
                // The request stream is opened once, and every part is written to it in order: one
                // part per existing file, then the JSON part, then the closing boundary.
                Stream postStream = wr.GetRequestStream();
                string formDataName = "nodeImage";    //发送的变量名
                List<string> imageIds = new List<string>();//保存发送的图片文件标识符
                List<string> imageSizes = new List<string>();//保存发送的图片文件尺寸
                List<int> imgRotateAngles = new List<int>();//保存发送的图片旋转角度
                List<int> imgStorageSizes = new List<int>();//保存发送的图片存储大小
                foreach (Dictionary<string, object> imageModel in imageRecords)
                {
                    //获取图片绝对地址
                    imageModel.TryGetValue("imagePath", out object oobjImagePath);
                    string imagePath = oobjImagePath as string;

                    //判断对应的图片不存在
                    if (!File.Exists(imagePath))
                    {
                        continue;
                    }

                    //保存图片标识符
                    imageModel.TryGetValue("identifier", out object oobjImageId);
                    string imageId = oobjImageId as string;
                    imageIds.Add(imageId);

                    //保存图片文件尺寸
                    imageModel.TryGetValue("imageSize", out object oobjImageSize);
                    string imageSize = oobjImageSize as string;
                    imageSizes.Add(imageSize);

                    //保存图片旋转角度
                    imageModel.TryGetValue("imgRotateAngle", out object oobjImgRotateAngle);
                    // These unboxing casts need values stored as int. A missing key gives null and
                    // throws NullReferenceException, and a boxed long or string throws
                    // InvalidCastException; either ends in the "500" exception. identifier and
                    // imageSize use as instead, so a non-string value just becomes null in the
                    // JSON.
                    int imgRotateAngle = (int)oobjImgRotateAngle;
                    imgRotateAngles.Add(imgRotateAngle);

                    //保存图片存储尺寸大小
                    imageModel.TryGetValue("imgStorageSize", out object oobjImgStorageSize);
                    int imgStorageSize = (int)oobjImgStorageSize;
                    imgStorageSizes.Add(imgStorageSize);

                    FileInfo fi = new FileInfo(imagePath);//获取文件信息
                    #region 设置每张图片发送字符
                    tempDesc.Clear();
                    tempDesc.Append(startBoundary);
                    tempDesc.Append(boundary);//分隔符
                    tempDesc.Append(enterBoundary);//换行
                    // The filename in the disposition is the bare file name from FileInfo, not the
                    // full path.
                    tempDesc.Append("Content-Disposition: form-data; name=\"" + formDataName + "\"; filename=\"" + fi.Name + "\"" + enterBoundary);
                    tempDesc.Append("Content-Type: application/octet-stream; charset=utf-8" + enterBoundary);//固定类型
                    tempDesc.Append(enterBoundary);//留空

                    byte[] tempBheadData = System.Text.Encoding.UTF8.GetBytes(tempDesc.ToString());//静态数据解码
                    postStream.Write(tempBheadData, 0, tempBheadData.Length);
                    #endregion

                    #region 写入图片流数据
                    FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(fs);
                    // 设置每次读取的字节数
                    int bufferLength = 1024 * 8;
                    byte[] byteArray = new byte[bufferLength];
                    long fileByteReaded = 0;
                    int fileByteReadedTemp = br.Read(byteArray, 0, bufferLength);

                    while (fileByteReadedTemp > 0)
                    {
                        postStream.Write(byteArray, 0, fileByteReadedTemp);
                        fileByteReaded += fileByteReadedTemp;
                        fileByteReadedTemp = br.Read(byteArray, 0, bufferLength);
                    }

                    // The CRLF after the file bytes ends this part, and the next part's boundary
                    // line follows it directly.
                    byte[] tempBTailData = System.Text.Encoding.UTF8.GetBytes(enterBoundary);//结束数据发送
                    postStream.Write(tempBTailData, 0, tempBTailData.Length);
                    fs.Close();
                    br.Close();
                    #endregion
                }
                #endregion

                #region 发送自定义json类型的数据
                tempDesc.Clear();
                tempDesc.Append(startBoundary);
                tempDesc.Append(boundary);//分隔符
                tempDesc.Append(enterBoundary);//换行
                formDataName = "body";
                // Example: two existing images give identifiers ["a","b"], imgRotateAngles [0,90]
                // and matching imgStorageSizes and imgSizes arrays. Each array is in the same
                // order as the nodeImage parts written above.
                string jsonTextBody = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object>()
                {
                    { "token" ,userToken},
                    { "identifiers" ,imageIds},
                    { "imgRotateAngles" ,imgRotateAngles},
                    { "imgStorageSizes" ,imgStorageSizes},
                    { "imgSizes" ,imageSizes}
                });
                tempDesc.Append("Content-Disposition: form-data; name=\"" + formDataName + "\"" + enterBoundary);
                tempDesc.Append(enterBoundary);//留空
                tempDesc.Append(jsonTextBody);
                tempDesc.Append(enterBoundary);//换行
                byte[] bTempData = System.Text.Encoding.UTF8.GetBytes(tempDesc.ToString());//静态数据解码
                postStream.Write(bTempData, 0, bTempData.Length);
                #endregion

                #region 设置发送中的结束符
                // The trailing "--" after the boundary marks this as the last part of the body.
                byte[] bEnd = System.Text.Encoding.UTF8.GetBytes(startBoundary + boundary + startBoundary + enterBoundary);
                postStream.Write(bEnd, 0, bEnd.Length);
                postStream.Close();
                #endregion

                //请求返回数据
                System.Net.WebResponse wrResoinse = wr.GetResponse();
                postStream = wrResoinse.GetResponseStream();
                System.IO.StreamReader srRreader = new StreamReader(postStream);
                string returnText = srRreader.ReadToEnd();
                srRreader.Close();
                postStream.Close();
                wrResoinse.Close();

                return returnText;
            }
            catch (Exception exception)
            {
                Log.Logger.LogException(this.GetType().FullName, exception);
                throw new Exception("500");
            }
        }
        /// <summary>
        /// 字符串gzip解压
        /// </summary>
        /// <param name="zippedString"></param>
        /// <returns></returns>
        public static string GZipDecompressString(string zippedString)
        {
            // Null or empty input returns "" without decompressing. Input that is not gzip data
            // makes GZipStream throw.
            if (string.IsNullOrEmpty(zippedString) || zippedString.Length == 0)
            {
                return "";
            }
            else
            {
                // Code page 28591 (ISO-8859-1) turns each character from U+0000 to U+00FF into the
                // byte of the same value. The string must therefore carry one byte value per
                // character for the gzip data to come back intact.
                return (DecompressWithGZip(Encoding.GetEncoding(28591).GetBytes(zippedString)));
            }
        }
        /// <summary>
        /// Decompresses a complete gzip byte array and decodes the output as UTF-8. Example:
        /// Convert.FromBase64String(GZip("abc")) passed here returns "abc".
        /// </summary>
        public static string DecompressWithGZip(byte[] zippedData)
        {
            byte[] byteData;
            using (var outputStream = new MemoryStream())
            using (var inputStream = new MemoryStream(zippedData))
            using (var gs = new GZipStream(inputStream, CompressionMode.Decompress))
            {
                gs.CopyTo(outputStream);
                byteData = outputStream.ToArray();
            }
            return Encoding.UTF8.GetString(byteData);
        }
        /// <summary>
        /// Compresses the UTF-8 bytes of value and returns them as base64 text, the form
        /// Post4GZipStream sends. A null value makes Encoding.GetBytes throw ArgumentNullException.
        /// </summary>
        public static string GZip(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);

            byte[] compress;
            using (var stream = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(stream, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                    gzip.Flush();
                }

                // ToArray runs only after the inner using has disposed the GZipStream. Disposal
                // writes the final compressed block and the gzip footer, and reading the
                // MemoryStream earlier would give incomplete data.
                compress = stream.ToArray();
            }
            return Convert.ToBase64String(compress);
        }
        /// <summary>
        /// Posts the dictionary as JSON and returns the reply after GZipDecompressString. The
        /// request goes out through the ref parameter before the body is written, so a caller can
        /// abort it. Any failure, an abort included, is logged and rethrown as Exception("500").
        /// </summary>
        public string Request4GZipStream(string url, ref HttpWebRequest httpWebRequest, Dictionary<string, object> dic,int timeout=Timeout)
        {
            try
            {
                // Setting WebRequest.DefaultWebProxy to null affects the whole process: every
                // request created afterwards that sets no Proxy of its own goes direct.
                WebRequest.DefaultWebProxy = null;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.Timeout = timeout;

                //设置请求头部HTTP信息
                SetHeaderValue(request.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(request.Headers, "device-code", GetCpuID());
                SetHeaderValue(request.Headers, "edition", GetVersion());

                request.Method = "POST";
                httpWebRequest = request;
                // Adding "edition" changes the caller's dictionary. Add throws ArgumentException
                // if the key already exists, so passing the same dictionary twice ends in the
                // "500" exception; the other JSON overloads follow the same rule.
                dic.Add("edition", GetVersion());
                string content = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                // ASCII is enough here because EscapeNonAscii has already escaped every non-ASCII
                // character. ContentLength therefore equals the character count of content.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
                        {
                            using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                            {
                                // GZipDecompressString maps each character of the reply back to
                                // one byte before gunzipping. The reply text must therefore
                                // consist only of characters from U+0000 to U+00FF.
                                result = GZipDecompressString(streamReader.ReadToEnd());
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception exception)
            {
                Log.Logger.LogException(this.GetType().FullName, exception);
                throw new Exception("500");
            }
        }
        /// <summary>
        /// Callback form of Request4GZipStream. The body is downloaded with progress, decompressed,
        /// and passed to requestCallBack with progress 100 and state "200"; the progress calls
        /// carry a null result. On failure the callback is not called: the exception is logged and
        /// rethrown as Exception("500").
        /// </summary>
        public void Request4GZipStream(string url, ref HttpWebRequest httpWebRequest, Dictionary<string, object> dic, RequestCallBack requestCallBack,int timeout=Timeout)
        {
            try
            {
                WebRequest.DefaultWebProxy = null;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.Timeout = timeout;

                //设置请求头部HTTP信息
                SetHeaderValue(request.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(request.Headers, "device-code", GetCpuID());
                SetHeaderValue(request.Headers, "edition", GetVersion());

                request.Method = "POST";
                httpWebRequest = request;
                dic.Add("edition", GetVersion());
                string content = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = GetBodyStream(httpWebResponse, out long fileLength))
                        {
                            using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                            {
                                byte[] buffer = new byte[fileLength];
                                int byteRead = 0;
                                int byteDownloadTotal = 0;
                                byte[] chunk = new byte[4096];
                                do
                                {
                                    byteRead = stream.Read(chunk, 0, 4096);
                                    if (byteRead == 0 && byteDownloadTotal < fileLength)
                                        throw new IOException("Connection closed before the full content was received.");
                                    Array.Copy(chunk, 0, buffer, byteDownloadTotal, byteRead);
                                    byteDownloadTotal += byteRead;
                                    double progress = ((double)byteDownloadTotal / (double)fileLength) * 100;
                                    // Progress is capped at 100 rather than 99.99 here, and calls
                                    // at 100 are skipped, so the only report at 100 is the one
                                    // after decompression. Example: fileLength 5000 gives one call
                                    // at 81.92, then the final 100.
                                    progress = progress >= 100 ? 100 : progress;
                                    if (progress < 100 && requestCallBack!=null)
                                        requestCallBack(progress, null, "200");

                                } while (byteDownloadTotal < fileLength);
                                // The whole buffer is decoded and then decompressed. Data that is
                                // not gzip throws here and goes to the catch.
                                result = GZipDecompressString(Encoding.UTF8.GetString(buffer));

                                if (requestCallBack != null)
                                    requestCallBack((double)100, result, "200");
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Logger.LogException(this.GetType().FullName, exception);
                throw new Exception("500");
            }
        }
        /// <summary>
        /// Sends the dictionary as base64 text of gzip-compressed JSON, marked with a "gzip: 1"
        /// header. The reply is returned unchanged as UTF-8 text, because only the request is
        /// compressed.
        /// </summary>
        public string Post4GZipStream(string url, Dictionary<string, object> dic,int timeOut=Timeout)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                httpWebRequest.Timeout = timeOut;

                //设置请求头部HTTP信息
                SetHeaderValue(httpWebRequest.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(httpWebRequest.Headers, "device-code", GetCpuID());
                SetHeaderValue(httpWebRequest.Headers, "edition", GetVersion());
                SetHeaderValue(httpWebRequest.Headers, "gzip", "1");

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                dic.Add("edition", GetVersion());
                string content = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                // Base64 output is ASCII, so the UTF-8 bytes below are one per character. Example:
                // JSON that compresses to 300 bytes is sent as 400 base64 characters.
                content = GZip(content);
                byte[] data = System.Text.Encoding.UTF8.GetBytes(content);
                httpWebRequest.ContentLength = data.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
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
            catch (Exception exception)
            {
                Log.Logger.LogException(this.GetType().FullName, exception);
                throw new Exception("500");
            }
        }
        public string Post(string url, Dictionary<string, object> dic, ref HttpWebRequest httpWebRequest,int timeOut=Timeout)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                // JSON POST that publishes the request through the ref parameter before writing,
                // so it can be aborted. Failures are logged and return "" rather than throwing. An
                // empty string therefore comes back both on failure and on a success status other
                // than 200.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.Timeout = timeOut;

                //设置请求头部HTTP信息
                SetHeaderValue(request.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(request.Headers, "device-code", GetCpuID());
                SetHeaderValue(request.Headers, "edition", GetVersion());

                request.Method = "POST";
                httpWebRequest = request;
                request.ContentType = "application/json";
                dic.Add("edition", GetVersion());
                string content = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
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
            catch (Exception exception)
            {
                Log.Logger.LogException(this.GetType().FullName, exception);
                return "";
            }
        }
        public string Post(string url, Dictionary<string, object> dic, int timeOut = Timeout)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                // JSON POST with the three custom headers and an added "edition" entry. It returns
                // the reply on 200 and "" on other success codes, and after logging it throws
                // Exception("500") on any failure.
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                httpWebRequest.Timeout = timeOut;

                //设置请求头部HTTP信息
                SetHeaderValue(httpWebRequest.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(httpWebRequest.Headers, "device-code", GetCpuID());
                SetHeaderValue(httpWebRequest.Headers, "edition", GetVersion());
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                dic.Add("edition", GetVersion());
                string content = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
                httpWebRequest.ContentLength = data.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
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
            catch (Exception exception)
            {
                Log.Logger.LogException(this.GetType().FullName, exception);
                throw new Exception("500");
            }
        }
        public string Post(string url, Dictionary<string, string> dic, int timeOut = Timeout)
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                // Works like the object-dictionary overload, with three differences: Proxy is
                // cleared for this request only, there is no status check, and failure returns
                // null after logging instead of throwing.
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                httpWebRequest.Timeout = timeOut;

                //设置请求头部HTTP信息
                SetHeaderValue(httpWebRequest.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(httpWebRequest.Headers, "device-code", GetCpuID());
                SetHeaderValue(httpWebRequest.Headers, "edition", GetVersion());

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                dic.Add("edition", GetVersion());
                // Clearing Proxy here affects only this request, unlike the DefaultWebProxy
                // assignment in Request4GZipStream.
                httpWebRequest.Proxy = null;
                string content = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
                httpWebRequest.ContentLength = data.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    if (stream == null)
                    {
                        return result;
                    }
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                // Without a status check, any reply that GetResponse does not throw for is read
                // and returned, whatever its success code.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (Stream stream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            result = streamReader.ReadToEnd();
                        }
                    }
                }
                return result;
            }
            catch (Exception exception)
            {
                Log.Logger.LogException("向服务端发送请求时出错！", exception);
                return null;
            }
        }
        /// <summary>
        /// 充值Post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dic"></param>
        /// <returns></returns>
        public string PayPost(string url, Dictionary<string, object> dic)
        {
            // Posts the dictionary with an added "head" entry in the body instead of custom
            // headers. No User-Agent, device-code or edition header is set, and no "edition" key
            // is added. The head entry is filled from the user-agent text, Utils.GetPackageName
            // and GetVersionCode. If dic already has "head", Add throws; every failure is logged
            // and returns null.
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                httpWebRequest.Timeout = Timeout;

                //请求参数中包含Head信息
                dic.Add("head", new Head()
                {
                    flavorName = "RensaTro PC(" + GetUserAgent() + ")",
                    packagename = Utils.GetPackageName(),
                    versioncode = GetVersionCode()
                });

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Proxy = null;
                string content = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
                httpWebRequest.ContentLength = data.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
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
            catch (Exception exception)
            {
                Log.Logger.LogException("向服务端发送请求时出错！", exception);
                return null;
            }
        }
        /// <summary>
        /// 将set有回调
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dic"></param>
        /// <returns></returns>
        public void Post(string url, Dictionary<string, string> dic, RequestCallBack requestCallBack)
        {
            // Callback form of the string-dictionary POST. Progress calls carry a null result, and
            // a final call carries the UTF-8 reply with progress 100 and state "200". Any failure
            // is logged and reported as (100, null, "500"). The image downloads report 0 on
            // failure, so callers should test the state rather than the progress.
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                httpWebRequest.Timeout = Timeout;

                //设置请求头部HTTP信息
                SetHeaderValue(httpWebRequest.Headers, "User-Agent", "RensaTro PC(" + GetUserAgent() + ")");
                SetHeaderValue(httpWebRequest.Headers, "device-code", GetCpuID());
                SetHeaderValue(httpWebRequest.Headers, "edition", GetVersion());

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                dic.Add("edition", GetVersion());
                httpWebRequest.Proxy = null;
                string content = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
                httpWebRequest.ContentLength = data.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = GetBodyStream(httpWebResponse, out long fileLength))
                        {
                            // fileLength (ContentLength, or for a chunked reply the length of the
                            // body read into memory) sets the size of the buffer, and the loop reads until
                            // that many bytes have arrived.
                            byte[] buffer = new byte[fileLength];
                            int byteRead = 0;
                            int byteDownloadTotal = 0;
                            byte[] chunk = new byte[4096];
                            do
                            {
                                byteRead = stream.Read(chunk, 0, 4096);
                                if (byteRead == 0 && byteDownloadTotal < fileLength)
                                    throw new IOException("Connection closed before the full content was received.");
                                Array.Copy(chunk, 0, buffer, byteDownloadTotal, byteRead);
                                byteDownloadTotal += byteRead;
                                double progress = ((double)byteDownloadTotal / (double)fileLength) * 100;
                                progress = progress >= 100 ? 99.99 : progress;
                                if (requestCallBack != null)
                                    requestCallBack(progress, null, "200");

                            } while (byteDownloadTotal < fileLength);
                            // The buffer is decoded only after the loop. A multi-byte UTF-8
                            // character split across two reads is therefore still decoded whole.
                            result = Encoding.UTF8.GetString(buffer);

                            if (requestCallBack != null)
                                requestCallBack((double)100, result, "200");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Logger.LogException("向服务端发送请求时出错！", exception);

                // The catch also traps exceptions thrown by requestCallBack. A callback that
                // throws on a "200" call is called once more with "500".
                if (requestCallBack != null)
                    requestCallBack((double)100, null, "500");
            }
        }
        /// <summary>  
        /// 发送HTTP请求  
        /// </summary>  
        /// <param name="url">请求地址</param>  
        /// <param name="postText">请求参数</param>  
        /// <returns></returns>  
        public string Post(string url, string postText,string authorization)
        {
            // Posts caller-built text with an Authorization header and returns the reply body even
            // for error statuses: a WebException that carries a response is read like a success. A
            // 401 reply's body, for example, comes back as text. None of the three custom headers
            // is set, and the timeout stays at the platform default.
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string result = "";
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                // Authorization is not a restricted header, so Headers.Add accepts it without
                // SetHeaderValue.
                httpWebRequest.Headers.Add("Authorization", authorization);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                // ASCII.GetBytes replaces each non-ASCII character with "?". postText must
                // therefore already be ASCII, such as JSON serialized with EscapeNonAscii.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(postText);
                httpWebRequest.ContentLength = data.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
                HttpWebResponse httpWebResponse;
                try
                {
                    httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                }
                catch (WebException webEx)
                {
                    // When the exception has no response, as in a DNS or connection failure,
                    // httpWebResponse is null. The next line then throws into the outer catch,
                    // which returns null.
                    httpWebResponse = (HttpWebResponse)webEx.Response;
                }
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    result = streamReader.ReadToEnd();
                }

                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Writes the header by reflecting into WebHeaderCollection's non-public InnerCollection,
        /// which skips the check that rejects restricted headers such as User-Agent. The indexer
        /// replaces any existing value for the name. If the runtime has no such property, the
        /// header is silently not set.
        /// </summary>
        private void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as NameValueCollection;
                collection[name] = value;
            }
        }
        /// <summary>
        /// A chunked reply has no Content-Length (ContentLength is -1), so its body is read into
        /// memory first and the download loops take its length from there.
        /// </summary>
        private static Stream GetBodyStream(HttpWebResponse httpWebResponse, out long length)
        {
            // The caller owns the returned stream either way; in the chunked case the network
            // stream is disposed here once copied. Example: a chunked 12000-byte reply yields a
            // MemoryStream at position 0 with length 12000.
            Stream stream = httpWebResponse.GetResponseStream();
            length = httpWebResponse.ContentLength;
            if (length >= 0)
                return stream;
            MemoryStream body = new MemoryStream();
            using (stream)
                stream.CopyTo(body);
            body.Position = 0;
            length = body.Length;
            return body;
        }
        #region 获取当前软件设备信息
        private string GetUserAgent()
        {
            // Produces text such as "Windows Win32NT", which ends up in "RensaTro PC(Windows
            // Win32NT)".
            return "Windows " + Environment.OSVersion.Platform.ToString();
        }
        private string AppVersion()
        {
            // 当前程序集
            System.Reflection.Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.EntryPoint != null);
            // 获取当前程序集的版本号
            Version version = assembly.GetName().Version;
            return version.ToString(3);
        }
        /// <summary>
        /// Per-instance cache for GetCpuID, empty until the first lookup that yields a non-empty
        /// value.
        /// </summary>
        string cpuID = string.Empty;
        private string GetCpuID()
        {
            try
            {
                // The value is the physical address of the first network interface, written as hex
                // digits without separators. An empty address is stored as empty, so it is looked
                // up again on the next call. With no interfaces, FirstOrDefault gives null and the
                // call throws. The fresh GUID returned then is not cached, so each failing call
                // sends a different device-code.
                if (string.IsNullOrEmpty(cpuID))
                {
                    NetworkInterface[] nInfo = NetworkInterface.GetAllNetworkInterfaces();
                    cpuID = nInfo.FirstOrDefault().GetPhysicalAddress().ToString();
                }
                return cpuID;
            }
            catch(Exception ex)
            {
                Log.Logger.LogException("获取设备网卡物理地址时出错！", ex);
                return Guid.NewGuid().ToString();
            }
        }
        /// <summary>
        /// Used both as the "edition" header and as the "edition" JSON value, for example "Windows
        /// 2.5.1".
        /// </summary>
        private string GetVersion()
        {
            return "Windows " + AppVersion();
        }
        /// <summary>
        /// The bare three-part version, used only in PayPost's head entry.
        /// </summary>
        private string GetVersionCode()
        {
            return AppVersion();
        }
        #endregion



        /// <summary>
        /// Consumes the response body and returns the bytes that GetImageToLocal returns. The
        /// stream is closed right after the delegate returns, so the delegate must not keep it.
        /// path is passed through unchanged.
        /// </summary>
        public delegate byte[] ImageSave(Stream stream, string path);

        /// <summary>
        /// progress runs from 0 to 100, held at 99.99 until the final call. buffer is the shared,
        /// partly filled download array, or null on failure. state is "200" or "500".
        /// </summary>
        public delegate void DownloadImageCallback(double progress, byte[] buffer, string state);

        /// <summary>
        /// progress runs from 0 to 100, and result is null except on the final successful call.
        /// state is "200", or "500" on failure in the Post overload with a callback.
        /// </summary>
        public delegate void RequestCallBack(double progress, string result, string state);
    }
}
