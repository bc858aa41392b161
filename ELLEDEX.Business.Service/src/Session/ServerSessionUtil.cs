/*
 * Static pass-through layer over ServerHelp for login, logout, A/B-tested goods prices, payment QR
 * codes, cloud file and image sync, recycle-bin listing, uploads and feedback. Each call builds a
 * fresh ServerHelp and forwards its arguments, so this class keeps no state between calls; logout
 * instead goes to the User singleton. Many methods turn failure into the status "500": login-style
 * calls catch an exception whose message is exactly "500", set the ref state and return null,
 * rethrowing anything else, while download calls report "500" through the callback or out result.
 * Goods lookup reads the package channel from app settings to pick which price test to query.
 */
using System;
using ELLEDEX.Constant;
using System.Collections.Generic;
using System.Net;
using GoogleAnalysis.Shared;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Model.Adapter;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using ELLEDEX.Infrastructure.Log;
using System.Configuration;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Basic;
using Newtonsoft.Json.Linq;
using ELLEDEX.Business.Model.Node;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Service.Session
{
    public class ServerSessionUtil
    {
        /// <summary>
        /// Returns whatever ServerHelp.UserLogIn returns; state is passed by ref so the helper can
        /// write its status straight into the caller's variable.
        /// </summary>
        public static string UserLogIn(ref string state, bool shareSwitch = false)
        {
            
                try {
                    ServerHelp help = new ServerHelp();
                   return help.UserLogIn(ref state);
                }
                catch (Exception ex) {
                   
                    // The match is on the message text, not the exception type: an exception whose
                    // message is "500" becomes state "500" with a null result, while one with any
                    // other message, such as a timeout text, is rethrown.
                    if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                        state = "500";
                        return null;
                    }

                    throw ex;

                }
          
        }

        /// <summary>
        /// Same "500" handling as UserLogIn, but there is no result, so the caller learns the
        /// outcome only through state.
        /// </summary>
        public static void UserTokenLogin(ref string state) {


            try {
                ServerHelp help = new ServerHelp();
                help.UserTokenLogin(ref state);
            }
            catch (Exception ex) {
               
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500")) {
                    state = "500";
                    return;
                }

                if (ex != null) {
                    throw ex;
                }
               
            }



        }

        /// <summary>
        /// Logout is purely local: it clears the User singleton and reports "200" without any
        /// server round trip.
        /// </summary>
        public static string UserLogOut()
        {
            ELLEDEX.Constant.User user = ELLEDEX.Constant.User.Instance;
            user.LogOut();
            return "200";
        }

        /// <summary>
        /// Follows the login pattern: a "500" exception yields state "500" and a null URL, other
        /// exceptions propagate.
        /// </summary>
        public static String GetSpecialWebUrl(ref string state)
        {

            try
            {
                ServerHelp help = new ServerHelp();
                return help.GetSpecialWebUrl(ref state);
            }
            catch (Exception ex)
            {
              
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Equals("500"))
                {
                    state = "500";
                    return null;
                }

                throw ex;
            }
        }


        /// <summary>
        /// Result is the price list for the A/B test chosen by the package channel; the list stays
        /// empty when the channel has no case below.
        /// </summary>
        public static List<GoodsInfo> GetGoodsInfoById(string goodsID) {
            int i = ABTestManager.GetInstance().GetPolicyForTestName(ABTestName.Test_Pay2);
            i = 1;

            List<GoodsInfo> goodsInfo = new List<GoodsInfo>();

            ServerHelp help = new ServerHelp();


            // Clamps a negative policy value to 0 so the lookup below still runs with the lowest
            // value.
            if (i < 0) {
                i = 0;
            }
            if (i >= 0) {
                // Reading ToString on a missing key throws, and Enum.Parse throws if the setting
                // is not a DataServicesPlatform member name, so both failures reach the caller
                // uncaught.
                String packageChannel = System.Configuration.ConfigurationManager.AppSettings["PacakgeChannel"].ToString();
                switch ((DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform), packageChannel))
                {

                    // Several channels share Test_Pay3; only the listed channels map to their own
                    // test, e.g. English1 queries Test_Pay8.
                    case DataServicesPlatform.本地版:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay3, i);
                        break;
                    case DataServicesPlatform.Education2:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay4, i);
                        break;
                    case DataServicesPlatform.繁體中文_台版1:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay5, i);
                        break;
                    case DataServicesPlatform.繁體中文_台版2:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay6, i);
                        break;
                    case DataServicesPlatform.簡體中文_港版1:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay7, i);
                        break;
                    case DataServicesPlatform.English1:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay8, i);
                        break;
                    case DataServicesPlatform.English2:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay9, i);
                        break;
                    case DataServicesPlatform.Default_渠道12:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay3, i);
                        break;
                    case DataServicesPlatform.简体中文_广州微盟_渠道13:
                        goodsInfo = GetABTestGoodsInfo(ABTestName.Test_Pay3, i);
                        break;
                }
            }


			return goodsInfo;
		}

		/// <summary>
		/// The test name and policy value are passed unchanged to the server price query; no
		/// exception handling here.
		/// </summary>
		public static List<GoodsInfo> GetABTestGoodsInfo(String testName,int value) { 

			ServerHelp help = new ServerHelp();

			return help.GetABTestPrice(testName, value);

		}




        /// <summary>
        /// The three QR code methods differ only in which ServerHelp payment call receives the
        /// goods; none catches exceptions, so network errors reach the caller.
        /// </summary>
        public static string GetLYPayQrCodeUrl(GoodsInfo goodsInfo) {
            ServerHelp help = new ServerHelp();

            return help.GetLYPayQrCode(goodsInfo);
        }


        public static String GetAliPayQrCodeUrl(GoodsInfo goodsInfo) {


            ServerHelp help = new ServerHelp();

            return help.GetAliPayQrCode(goodsInfo);
        }

        public static string GetWeChatPayQrCodeUrl(GoodsInfo goodsInfo) {
            ServerHelp help = new ServerHelp();
            return help.GetWeChatPayQrCode(goodsInfo);
        }



        /// <summary>
        /// On an exception dataRequestResult is set to a new result with State "500"; a "500"
        /// message then returns null, any other message is rethrown.
        /// </summary>
        public static CloudDataInfo RequestDataInfoList(ELLEDEX.Constant.User user, out DataRequestResult dataRequestResult,bool DebugLog = false) {
            

            try
            {
                CloudDataInfo syncDataInfo = new CloudDataInfo();
                ServerHelp help = new ServerHelp();
                return help.RequestDataInfoList(user, out dataRequestResult, DebugLog);


            }
            catch (Exception e)
            {
               
                dataRequestResult = new DataRequestResult();
                dataRequestResult.State = "500";
                if (!string.IsNullOrEmpty(e.Message) && e.Message.Equals("500"))
                {
                    return null;
                }


                throw e;
            }


        }


		// 获取回收站数据
		public static List<CloudRecycleItem> RequestCloudRecycleFileList(ELLEDEX.Constant.User user,ref string state)
        {
            // Every failure is logged and yields null; state becomes "500" only when the message
            // is "500", otherwise it keeps whatever value it had before the failure.
            try
            {
                ServerHelp hep = new ServerHelp();
               return hep.RequestCloudRecycleList(ref state);

            }
            catch (Exception e)
            {
              
                Logger.LogException("加载云端回收站文件列表时出错！", e);
                if (!string.IsNullOrEmpty(e.Message) && e.Message.Equals("500"))
                {
                    state = "500";

                }
            }

			return null;
		}

        /// <summary>
        /// Results arrive through callback; on an exception the callback is invoked with 0, null
        /// and a result whose State is "500", and the exception is not rethrown.
        /// </summary>
        public static void RequestFileList(List<FileList> fileLists, ref HttpWebRequest httpWebRequest, ServerHelp.DataDownloadCallBack callback)
        {
            try
            {
                ServerHelp help = new ServerHelp();
                help.DownloadCloudFile(fileLists, ref httpWebRequest, callback);

            }
            catch (Exception e)
            {
                

                DataRequestResult dataRequestResult = new DataRequestResult();
                dataRequestResult.State = "500";
                // The null-conditional call lets a caller pass no callback, in which case the
                // failure is silently dropped.
                callback?.Invoke(0, null, dataRequestResult);


                return;
            }
        }


        /// <summary>
        /// On failure an empty dictionary rather than null is returned, so callers can iterate the
        /// result, but they must check dataRequestResult.State to tell failure from no images.
        /// </summary>
        public static Dictionary<string,List<CloudImageURI>> RequestImageURIs(List<MapModel> mapModels,ref HttpWebRequest httpWebRequest,out DataRequestResult dataRequestResult)
        {
            try
            {
                ServerHelp help = new ServerHelp();
                return help.RequestImageURIs(mapModels, ref httpWebRequest, out dataRequestResult);
            }
            catch (Exception e)
            {
                
                dataRequestResult = new DataRequestResult();
                dataRequestResult.State = "500";

                return new Dictionary<string, List<CloudImageURI>>();
            }

        }

        /// <summary>
        /// Same behaviour as RequestFileList: DownloadCloudFile with errors reported as state "500"
        /// through the callback.
        /// </summary>
        public static void RequestCloudFileList(List<FileList> fileLists, ref HttpWebRequest httpWebRequest, ServerHelp.DataDownloadCallBack callback) {
            try
            {
                ServerHelp help = new ServerHelp();
                help.DownloadCloudFile(fileLists, ref httpWebRequest, callback);

            }
            catch (Exception e)
            {
               

                DataRequestResult dataRequestResult = new DataRequestResult();
                dataRequestResult.State = "500";
                callback?.Invoke(0, null, dataRequestResult);


                return;
            }
        }

        /// <summary>
        /// Downloads recycle-bin files by ID; errors are reported through the callback with state
        /// "500" as in the other download methods.
        /// </summary>
        public static void RequestCloudRecycleFileList(List<string> fileIDs,ref HttpWebRequest httpWebRequest, ServerHelp.DataDownloadCallBack dataDownloadCallBack) {
            try
            {
                ServerHelp help = new ServerHelp();
                help.DownloadCloudRecycleFile(fileIDs, ref httpWebRequest, dataDownloadCallBack);

            }
            catch (Exception e)
            {
                

                DataRequestResult dataRequestResult = new DataRequestResult();
                dataRequestResult.State = "500";
                dataDownloadCallBack?.Invoke(0, null, dataRequestResult);


                return;
            }
        }







        /// <summary>
        /// Converts pending client map and node models into server entities before uploading, so
        /// ServerHelp sees only the server lists.
        /// </summary>
        public static void UploadFileData(ELLEDEX.Constant.User user, UploadDataInfo uploadDataInfo, out DataUploadResult dataUploadResult)
        {
                 
            try
            {
                //将类型转换成class类型   将新增的数据转换成Json字符窜  由于删除没有新建，所以不能一起转化
                if (uploadDataInfo.MapModels.Count > 0)
                {
                    // Clearing after moving means a repeated call on the same object will not add
                    // the same models twice; an exception after this point leaves them already
                    // moved.
                    uploadDataInfo.ServerMapModels.AddRange(uploadDataInfo.MapModels.ToEntityList());
                    uploadDataInfo.MapModels.Clear();
                }

                if (uploadDataInfo.NodeModels.Count > 0)
                {
                    uploadDataInfo.ServerNodeModels.AddRange(uploadDataInfo.NodeModels.ToEntityList());
                    uploadDataInfo.NodeModels.Clear();
                }

                ServerHelp help = new ServerHelp();
                 help.UploadFileData(user, uploadDataInfo, out dataUploadResult);
              
            }
            catch (Exception ex)
            {

                // Any failure is logged and replaced by a default DataUploadResult, so callers
                // never see the exception and must inspect the result.
                dataUploadResult = new DataUploadResult();
                Logger.LogException("文件上传时出错", ex);


            }

        }

        /// <summary>
        /// No exception handling here; errors from the image upload reach the caller.
        /// </summary>
        public static string UploadImageData(ELLEDEX.Constant.User user, List<ImageRecord> imageRecords)
        {
            ServerHelp help = new ServerHelp();
            return help.UploadImageData(user, imageRecords);
        }

        /// <summary>
        /// Same as UploadImageData but calls the server variant that skips image binaries.
        /// </summary>
        public static string UploadImageDataWithoutBinary(ELLEDEX.Constant.User user, List<ImageRecord> imageRecords)
        {
            ServerHelp help = new ServerHelp();
            return help.UploadImageDataWithoutBinary(user, imageRecords); 
        }

        private static bool IsEmail(string value)
        {
            return Regex.IsMatch(value, @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
        }



        /// <summary>
        /// Returns null when feedback, application name or version is empty, or when contact info
        /// is given but contains no address-like text; an empty contact info is allowed.
        /// </summary>
        public static String SendFeedBack2Server(string feedBack, string contactInfo, String applicationName, String version) {

            try {

                ServerHelp help = new ServerHelp();

                if (string.IsNullOrEmpty(feedBack)) return null;
                if (!string.IsNullOrEmpty(contactInfo) && !IsEmail(contactInfo)) return null;
                if (string.IsNullOrEmpty(applicationName)) return null;
                if (string.IsNullOrEmpty(version)) return null;
                String packageName = "com.torlavex.rensatro";


                // The device, platform and region arguments are fixed strings here, so only
                // feedback, contact, application name and version vary between calls.
                return help.SendFeedBack2Server(feedBack, contactInfo, applicationName, packageName, "window PC", "DeviceID", version, "CN", "CN");
                


            } catch (Exception ex) {

                
                Logger.LogException("发送反馈出错", ex);

            }
            // Reached after a logged exception, giving the same null result as a failed
            // validation.
            return null;
        }

    }
}
