/*
 * Talks to the cloud server over one synchronous path. CreateRequest builds a POST to ServerUrl
 * plus "api/" and the action, with a JSON content type and a token header. Send writes the body as
 * JSON and parses the whole reply into a JObject, and Post joins the two. Public methods read
 * "state" and other fields from that object, and login and payment calls write results into
 * User.Instance or the given GoodsInfo. Download and image-address calls hand their HttpWebRequest
 * back through a ref parameter before sending it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ELLEDEX.Business.Model.Adapter.Server
{
    /// <summary>
    /// 云端服务器的客户端：账户、云端文件与回收站、图片、A/B 测试、更新、会员与支付。
    /// 地址取自配置 ServerUrl；请求为 JSON，令牌放在 token 头中，结果的 state 为状态码。
    /// 网络或服务器错误抛出消息为 "500" 的异常。
    /// </summary>
    public class ServerHelp
    {
        /// <summary>
        /// Invoked once by Download after the reply arrives, with progress 100; the model is null
        /// unless the state is "200".
        /// </summary>
        public delegate void DataDownloadCallBack(double progress, DownloadModel downloadModel, DataRequestResult dataRequestResult);

        /// <summary>
        /// DownloadImage calls it with 0, null and "500" on failure, or with 100, the bytes and
        /// "200" on success.
        /// </summary>
        public delegate void ImageDownloadCallBack(double progress, byte[] buffer, string state);

        /// <summary>
        /// Read from AppSettings on every access and joined directly to "api/" or "html/", so the
        /// configured value needs its trailing slash.
        /// </summary>
        private static string ServerUrl => ConfigurationManager.AppSettings["ServerUrl"];

        #region 账户

        /// <summary>
        /// 以 User.Instance 的邮箱和密码登录，返回令牌；state 201 用户不存在，202 密码错误
        /// </summary>
        public string UserLogIn(ref string state)
        {
            // The header still carries whatever token User.Instance holds, since CreateRequest
            // adds it to every request.
            var result = Post("user/login", new { email = User.Instance.Email, password = User.Instance.Password });
            state = (string)result["state"];
            if (state != "200")
            {
                // On failure User.Instance is left unchanged.
                return null;
            }
            ReadUserInfo(result);
            // The token is returned, not stored; the caller decides where it goes.
            return (string)result["token"];
        }

        /// <summary>
        /// 以缓存的令牌登录，同时取回用户与会员信息；state 204 令牌失效
        /// </summary>
        public void UserTokenLogin(ref string state)
        {
            // The body is null, so "{}" is sent; the user is known only from the token header.
            var result = Post("user/tokenLogin", null);
            state = (string)result["state"];
            if (state == "200")
            {
                // Overwrites the email with the server's copy before the rest of the user data is
                // read.
                User.Instance.Email = (string)result["email"];
                ReadUserInfo(result);
            }
        }

        private static void ReadUserInfo(JObject result)
        {
            User.Instance.UserID = (string)result["userId"];
            User.Instance.points = (string)result["points"];
            // A reply without vipInfo passes null to UpdateVIPInfo.
            User.Instance.UpdateVIPInfo(result["vipInfo"]?.ToObject<VIPInfo>());
        }

        /// <summary>
        /// type 1 注册，2 找回密码；返回状态码（202 邮箱已注册）
        /// </summary>
        public string GetVerifyCode(string email, int type)
        {
            return (string)Post("user/verifyCode", new { email, type })["state"];
        }

        /// <summary>
        /// 校验验证码，成功时返回设置密码用的临时令牌
        /// </summary>
        public string CheckVerifyCode(string email, string verifyCode, ref string state)
        {
            var result = Post("user/checkVerifyCode", new { email, code = verifyCode });
            state = (string)result["state"];
            // Returned whatever the state is; null when the reply has no token field.
            return (string)result["token"];
        }

        public string UserRegister(ref string state)
        {
            return SetPassword("user/register", ref state);
        }

        public string ResetPassword(ref string state)
        {
            return SetPassword("user/resetPassword", ref state);
        }

        /// <summary>
        /// Shared by register and reset, which differ only in the action; Email, Password and
        /// tempToken must be set on User.Instance before the call.
        /// </summary>
        private string SetPassword(string action, ref string state)
        {
            var result = Post(action, new { email = User.Instance.Email, password = User.Instance.Password, tempToken = User.Instance.tempToken });
            state = (string)result["state"];
            return (string)result["token"];
        }

        public void ChangePassword(ref string state)
        {
            // Sends oldPassword and the new Password from User.Instance; only the state comes
            // back.
            state = (string)Post("user/changePassword", new { email = User.Instance.Email, oldPassword = User.Instance.oldPassword, password = User.Instance.Password })["state"];
        }

        public string UpdateIntegral(string points)
        {
            return (string)Post("user/integral", new { points })["state"];
        }

        #endregion

        #region 会员与支付

        public List<GoodsInfo> GetABTestPrice(string testName, int value)
        {
            // Static gives null when data is missing or JSON null, and that becomes an empty list.
            return Static("goods", new { testName, value })?.ToObject<List<GoodsInfo>>() ?? new List<GoodsInfo>();
        }

        public string GetLYPayQrCode(GoodsInfo goodsInfo)
        {
            // Unlike the other two pay calls, no order number is stored on goodsInfo; a missing
            // url becomes "".
            return (string)PayQrCode("ly", goodsInfo)["url"] ?? "";
        }

        public string GetAliPayQrCode(GoodsInfo goodsInfo)
        {
            var result = PayQrCode("alipay", goodsInfo);
            // Overwritten on each call, and set to null when the reply has no orderNumber.
            goodsInfo.AliPayOrderNumber = (string)result["orderNumber"];
            return (string)result["url"] ?? "";
        }

        public string GetWeChatPayQrCode(GoodsInfo goodsInfo)
        {
            var result = PayQrCode("wechat", goodsInfo);
            goodsInfo.WeChatOrderNumber = (string)result["orderNumber"];
            return (string)result["url"] ?? "";
        }

        /// <summary>
        /// 支付二维码链接与订单号；没有可支付的订单时两者都没有
        /// </summary>
        private JObject PayQrCode(string payType, GoodsInfo goodsInfo)
        {
            // The whole GoodsInfo is serialized, including the read-only RealPrice and Recommended
            // and any order numbers already set on it.
            return Post("pay/qrCode", new { payType, goods = goodsInfo });
        }

        public string PushVipByMicrosoft(string expireTime, string microsoftAccount)
        {
            return (string)Post("vip/microsoft", new { expireTime, microsoftAccount })["state"];
        }

        #endregion

        #region 云端文件

        public CloudDataInfo RequestDataInfoList(User user, out DataRequestResult dataRequestResult, bool DebugLog = false)
        {
            // The given user's token is sent instead of User.Instance's.
            var result = Post("cloud/list", null, user);
            if (DebugLog)
            {
                Logger.LogDebug(result.ToString(Formatting.None));
            }
            dataRequestResult = new DataRequestResult { State = (string)result["state"] };
            // The whole reply is mapped onto CloudDataInfo, so tfiles and modifyPriority come from
            // its top level.
            return dataRequestResult.State == "200" ? result.ToObject<CloudDataInfo>() : null;
        }

        public void DownloadCloudFile(List<FileList> fileLists, ref HttpWebRequest httpWebRequest, DataDownloadCallBack callback)
        {
            // Stored in the ref argument before the request is sent, so the caller holds it during
            // the blocking send.
            httpWebRequest = CreateRequest("cloud/download");
            // Only identifiers are sent; Download runs on this thread, and a network failure
            // throws before the callback runs.
            Download(httpWebRequest, new { ids = fileLists.Select(p => p.identifier) }, callback);
        }

        public void UploadFileData(User user, UploadDataInfo uploadDataInfo, out DataUploadResult dataUploadResult)
        {
            // MapModels and NodeModels are JsonIgnore, so only the Server lists and modifyPriority
            // go out and must be filled first.
            var result = Post("cloud/upload", uploadDataInfo, user);
            // Email and upload time are read even on failure, and are null when absent.
            dataUploadResult = new DataUploadResult
            {
                Success = (string)result["state"] == "200",
                UserEmail = (string)result["email"],
                UploadTime = (string)result["uploadTime"]
            };
        }

        /// <summary>
        /// 其他设备删除的顶层文件
        /// </summary>
        public List<TopFileDeleteRecord> RequestTopFileDelRecords(User user, ref string state)
        {
            var result = Post("cloud/deleted", null, user);
            state = (string)result["state"];
            // Null, not empty, when the reply has no list.
            return result["list"]?.ToObject<List<TopFileDeleteRecord>>();
        }

        #endregion

        #region 回收站

        public bool RecycleCloudData(List<string> fileIds)
        {
            // Each recycle-bin call returns true only for state "200"; a network failure throws
            // instead.
            return (string)Post("recycle/add", new { ids = fileIds })["state"] == "200";
        }

        public bool RestoreDataRecycle(List<string> fileIds)
        {
            return (string)Post("recycle/restore", new { ids = fileIds })["state"] == "200";
        }

        public bool DeleteRecycle(List<string> fileIds)
        {
            return (string)Post("recycle/delete", new { ids = fileIds })["state"] == "200";
        }

        public List<CloudRecycleItem> RequestCloudRecycleList(ref string state)
        {
            // Same action as RequestDataRecycleList, read into a different item shape; this one
            // passes back the state and may return null.
            var result = Post("recycle/list", null);
            state = (string)result["state"];
            return result["list"]?.ToObject<List<CloudRecycleItem>>();
        }

        public List<DataRecycleListItemInfo> RequestDataRecycleList()
        {
            // The state is dropped, and a missing list becomes an empty one.
            return Post("recycle/list", null)["list"]?.ToObject<List<DataRecycleListItemInfo>>() ?? new List<DataRecycleListItemInfo>();
        }

        public void DownloadCloudRecycleFile(List<string> fileIds, ref HttpWebRequest httpWebRequest, DataDownloadCallBack callback)
        {
            httpWebRequest = CreateRequest("recycle/download");
            Download(httpWebRequest, new { ids = fileIds }, callback);
        }

        public bool RequestDataRecycleDownload(List<string> fileIds, out List<ServerMapModel> mapModels, out List<ServerNodeModel> nodeModels)
        {
            var result = Post("recycle/download", new { ids = fileIds });
            // Mapped before the state is checked, so on failure the outputs hold whatever the
            // reply has, or the empty starting lists when tfiles and tnodes are absent.
            var model = result.ToObject<DownloadModel>();
            mapModels = model.tfiles;
            nodeModels = model.tnodes;
            return (string)result["state"] == "200";
        }

        #endregion

        #region 图片

        /// <summary>
        /// 上传本地图片，返回结果 JSON（imageNameMap：文件名 -> 云端地址）
        /// </summary>
        public string UploadImageData(User user, List<ImageRecord> imageRecords)
        {
            // Select is lazy: each file is read and Base64-encoded while Send serializes the body,
            // so all images sit in memory at once, and a missing file makes the call throw with
            // something other than "500".
            var images = imageRecords.Select(p => new
            {
                p.identifier,
                name = Path.GetFileName(p.imagePath),
                data = Convert.ToBase64String(File.ReadAllBytes(p.imagePath)),
                ImageSize = MMNodeBaseUtils.SizeToKeyValuePair(p.imageSize),
                ImgRotateAngle = p.imgRotateAngle,
                ImgStorageSize = p.imgStorageSize
            });
            return Post("image/upload", new { images }, user).ToString(Formatting.None);
        }

        /// <summary>
        /// 在云端拷贝已有图片，返回结果 JSON（imageMap：节点 identifier -> 新图片）
        /// </summary>
        public string UploadImageDataWithoutBinary(User user, List<ImageRecord> imageRecords)
        {
            // The records are posted as they are; imagePath is JsonIgnore, so only identifier,
            // srcImageUrl, size, angle and storage size go out.
            return Post("image/clone", new { images = imageRecords }, user).ToString(Formatting.None);
        }

        /// <summary>
        /// 各导图图片节点的云端地址：导图 identifier -> 地址列表
        /// </summary>
        public Dictionary<string, List<CloudImageURI>> RequestImageURIs(List<MapModel> mapModels, ref HttpWebRequest httpWebRequest, out DataRequestResult dataRequestResult)
        {
            // Sent through Send directly so the caller gets the request through the ref argument
            // first.
            httpWebRequest = CreateRequest("image/uris");
            var result = Send(httpWebRequest, new { ids = mapModels.Select(p => p.Identifier) });
            dataRequestResult = new DataRequestResult { State = (string)result["state"] };
            // A reply without uris gives an empty dictionary.
            return result["uris"]?.ToObject<Dictionary<string, List<CloudImageURI>>>() ?? new Dictionary<string, List<CloudImageURI>>();
        }

        public ImageURIResult RequestImageURIs(List<ImageRecord> imageRecords, ref HttpWebRequest httpWebRequest)
        {
            // This overload uses "image/urls", not "image/uris", and maps the whole reply onto
            // ImageURIResult.
            httpWebRequest = CreateRequest("image/urls");
            return Send(httpWebRequest, new { ids = imageRecords.Select(p => p.identifier) }).ToObject<ImageURIResult>();
        }

        public void DownloadImage(string imageUrl, ref HttpWebRequest httpWebRequest, ImageDownloadCallBack callback, bool loadFromAliOSS = false)
        {
            byte[] buffer;
            try
            {
                // A plain request to the image address, without the POST, JSON or token settings
                // of CreateRequest.
                httpWebRequest = (HttpWebRequest)WebRequest.Create(imageUrl);
                using (var response = httpWebRequest.GetResponse())
                {
                    buffer = ReadAll(response);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("下载图片出错！", ex);
                // Any failure, including a bad address, is reported through the callback with
                // "500" instead of being thrown.
                callback?.Invoke(0, null, "500");
                return;
            }
            // Outside the try, so an exception thrown by the callback itself reaches the caller.
            callback?.Invoke(100, buffer, "200");
        }

        /// <summary>
        /// 下载图片并存到 savePath，失败返回 null
        /// </summary>
        public byte[] DownloadImage(string imageUrl, string savePath)
        {
            try
            {
                // A failure in either the download or the file write returns null.
                byte[] data = new WebClient().DownloadData(imageUrl);
                File.WriteAllBytes(savePath, data);
                return data;
            }
            catch (Exception ex)
            {
                Logger.LogException("下载图片出错！", ex);
                return null;
            }
        }

        #endregion

        #region 配置与其他

        public List<ABTestInfo> GetABTestInfos()
        {
            return Static("abTestInfos")?.ToObject<List<ABTestInfo>>() ?? new List<ABTestInfo>();
        }

        public string GetABTestType()
        {
            return (string)Static("abTestType");
        }

        public string GetSpecialWebUrl(ref string state)
        {
            // Posted directly rather than through Static so the state can be passed back.
            var result = Post("static/specialWebUrl", null);
            state = (string)result["state"];
            return (string)result["data"];
        }

        /// <summary>
        /// 更新信息；没有新版本时 edition 与 url 为空
        /// </summary>
        public UpdateInformation GetUpdateInformation(DownloadChannel downloadChannel)
        {
            // A missing update entry gives an empty UpdateInformation with null fields and cycle
            // 0.
            return Static("update")?.ToObject<UpdateInformation>() ?? new UpdateInformation();
        }

        /// <summary>
        /// 网页文本（协议、隐私政策、A/B 测试配置），由服务器按文件名提供
        /// </summary>
        public string GetHtmlStr(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // Only the last segment of the address's path is kept: a path ending in
                // /docs/terms.html fetches "html/terms.html" under ServerUrl as a GET without a
                // token, and a relative address makes new Uri throw.
                return client.DownloadString(ServerUrl + "html/" + Path.GetFileName(new Uri(url).AbsolutePath));
            }
        }

        public string SendFeedBack2Server(string feedBack, string contactInfo, string applicationName, string packageName, string platform, string deviceId, string version, string country, string region)
        {
            return (string)Post("feedback", new { feedBack, contactInfo, applicationName, packageName, platform, deviceId, version, country, region })["state"];
        }

        #endregion

        #region 请求

        private JToken Static(string name, object body = null)
        {
            var data = Post("static/" + name, body)["data"];
            // A missing field and a JSON null both come back as null, so callers need only one
            // check.
            return data == null || data.Type == JTokenType.Null ? null : data;
        }

        private static HttpWebRequest CreateRequest(string action, User user = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(ServerUrl + "api/" + action);
            request.Method = "POST";
            request.ContentType = "application/json";
            // With no user given, the shared User.Instance token is used; a null token becomes an
            // empty header.
            request.Headers["token"] = (user ?? User.Instance).token ?? "";
            return request;
        }

        private static JObject Post(string action, object body, User user = null)
        {
            return Send(CreateRequest(action, user), body);
        }

        private static JObject Send(HttpWebRequest request, object body)
        {
            try
            {
                // A null body is sent as "{}".
                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body ?? new object()));
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (var response = request.GetResponse())
                {
                    // The whole reply is buffered and must be a JSON object; a parse failure is
                    // not converted to "500".
                    return JObject.Parse(Encoding.UTF8.GetString(ReadAll(response)));
                }
            }
            catch (WebException ex)
            {
                // Only WebException becomes "500"; this also covers error HTTP statuses, because
                // GetResponse throws for them.
                throw new Exception("500", ex);
            }
        }

        private static void Download(HttpWebRequest request, object body, DataDownloadCallBack callback)
        {
            var result = Send(request, body);
            var requestResult = new DataRequestResult { State = (string)result["state"] };
            // Runs synchronously, so progress is only ever reported as 100.
            callback?.Invoke(100, requestResult.State == "200" ? result.ToObject<DownloadModel>() : null, requestResult);
        }

        private static byte[] ReadAll(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        #endregion
    }
}
