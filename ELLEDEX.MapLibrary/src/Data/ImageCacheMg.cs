/*
 * Keeps, for the logged-in account, a map from the file name (without extension) of each locally
 * stored image to the file name of its remote source, and saves it as JSON in a file for that
 * account. A separate JSON list, shared by all accounts, records which accounts have already had
 * the map seeded from their image nodes, so InitImageCachesForCurrentAccount seeds each account
 * once. The single instance comes from GetInstance. Its constructor loads that account list and
 * subscribes to the login event, and after a login GetUserInformation reloads the map from the
 * account's file. ImageCacheExsit answers lookups against the map's values, while
 * InsertOrUpdateImageCache and SaveAllImageCaches2Local write each change back to the file.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ELLEDEX.MapLibrary.Data
{
    /// <summary>
    /// 图片缓存管理
    /// </summary>
    public class ImageCacheMg
    {
        //二次持久化目录
        private static readonly string _basePath = Utils.GetRootFolder();

        /// <summary>
        /// Created on the first GetInstance call and reused afterwards; the constructor is
        /// internal, so code in the same assembly can also build separate instances.
        /// </summary>
        private static ImageCacheMg instance = null;

        /// <summary>
        /// Key is a local image file name without extension, value the remote image file name
        /// without extension; it holds the entries of the account whose file was last loaded or
        /// whose nodes were last seeded.
        /// </summary>
        private Dictionary<string, string> ImageCaches;

        /// <summary>
        /// Accounts whose image map has already been seeded; read from and written to the shared
        /// init-info file, and matched exactly and case-sensitively by AccountExist.
        /// </summary>
        private List<string> infoAccounts;
        internal ImageCacheMg()
        {
            ImageCaches = new Dictionary<string, string>();
            infoAccounts = new List<string>();
            // The account list is read from disk only here; later additions are kept in memory and
            // written back by SaveImageCacheInitInfo.
            GetImageCacheInitInfo();

            //登录事件的订阅
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<LoginNotify>().Subscribe(GetUserInformation);
        }
        /// <summary>
        /// Lazily creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static ImageCacheMg GetInstance()
        {
            if (instance == null)
            {
                instance = new ImageCacheMg();
            }
            return instance;
        }

        #region 对账户图片缓存信息的初始化
        /// <summary>
        /// 根据本地图片缓存初始化信息判断需要需要账户是否需要初始化本地图片缓存信息
        /// </summary>
        public void InitImageCachesForCurrentAccount(MapModel rootMap)
        {
            // Seeding runs once per account: with no logged-in account, or one already in
            // infoAccounts, the method returns without reading any maps.
            string account = UserAccount.Account; //登录的账户
            if (string.IsNullOrEmpty(account))
            {
                return;
            }
            if (AccountExist(account))
            {
                return;
            }
            try
            {
                //根视图包含的所有子视图数据
                var rootMaps = new List<MapModel>();
                // GetAllMapModel supplies every map reachable from the root view; a null root
                // leaves the list empty, and the account is still recorded as seeded below.
                if (rootMap != null)
                {
                    var tlocls = rootMap.GetAllMapModel();
                    rootMaps.AddRange(tlocls);
                }

                if (rootMaps.Count > 0)
                {
                    //所有的图片节点
                    var imgsNodes = new List<NodeModel>();
                    foreach (var map in rootMaps)
                    {
                        var rootNode = map.RootNodeModel;
                        if (rootNode != null)
                        {
                            var allNodes = rootNode.GetAllNodes().ToList();
                            // Only image nodes are kept; the nodes of each map come from its root
                            // node's GetAllNodes.
                            allNodes = allNodes.FindAll(p => p.NodeType == MMNodeType.ImgNode);
                            imgsNodes.AddRange(allNodes);
                        }
                    }

                    // 初始化图片缓存
                    if (imgsNodes.Count > 0)
                    {
                        InitImageCachesForCurrentAccount(imgsNodes);
                    }
                }
                // 记录已经初始化过的账户信息
                infoAccounts.Add(account);
                // Together with the Add above, this marks the account as seeded even when no image
                // nodes were found; if anything earlier throws, the catch skips both, so the next
                // call tries again.
                SaveImageCacheInitInfo();
            }
            catch (Exception ex)
            {
                Logger.LogException("初始化图片缓存信息时出错!", ex);
            }
        }
        /// <summary>
        ///  根据图片节点初始化图片缓存信息
        /// </summary>
        private void InitImageCachesForCurrentAccount(List<NodeModel> imageNodes)
        {
            try
            {
                // A node gets an entry only when it has a remote URL and its local file exists.
                // Example: if the local path ends in abc.png and the URL ends in x9.jpg, the entry
                // is "abc" → "x9".
                foreach (var node in imageNodes)
                {
                    //本地图片路径
                    string localImageUrl = ImageUtil.CreateImageResPath(node.identifier);
                    //远程图片路径
                    string remoteImgUrl = node.ImageUrl;
                    if (!string.IsNullOrEmpty(remoteImgUrl) && File.Exists(localImageUrl))
                    {
                        string localImgName = Path.GetFileNameWithoutExtension(localImageUrl);
                        string remoteImgName = null;
                        // An existing key keeps its first value here, whereas
                        // InsertOrUpdateImageCache replaces it.
                        if (!ImageCaches.TryGetValue(localImgName, out remoteImgName))
                        {
                            remoteImgName = Path.GetFileNameWithoutExtension(remoteImgUrl);
                            ImageCaches.Add(localImgName, remoteImgName);
                        }
                    }
                }
                //将所有的图片缓存存在本地
                SaveAllImageCaches2Local();
            }
            catch (Exception ex)
            {
                Logger.LogException("初始化图片缓存信息时出错！", ex);
            }
        }
        /// <summary>
        /// 判断某账户是否缓存了图片缓存信息
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        private bool AccountExist(string account)
        {
            if (!string.IsNullOrEmpty(account))
            {
                // Exact, case-sensitive comparison; a null or empty account is never found.
                string tdata = infoAccounts.FirstOrDefault((string s) => { return s.Equals(account); });
                if (!string.IsNullOrEmpty(tdata))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 用户登录加载图片缓存信息
        /// <summary>
        /// 用户在线登录后加载该账户的图片缓存信息
        /// </summary>
        /// <param name="state"></param>
        private void GetUserInformation(bool state)
        {
            // The bool from the login event is not read; the map is reloaded only when the user
            // has a token and is online, so an offline login keeps whatever map is already in
            // memory.
            if (!string.IsNullOrEmpty(User.Instance.token) && User.Instance.isOnline)
            {
                //用户登录账户本地图片缓存信息已经初始化
                LoadImageCaches();
            }
        }
        #endregion
        #region 对初始化账户的信息进行处理

        /// <summary>
        ///  读取已初始化图片缓存的账户信息
        /// </summary>
        private void GetImageCacheInitInfo()
        {
            string filePath = GetImageCacheInitInfoFilePath();
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                string content = string.Empty;

                // A missing or empty file leaves the list as it is, which is empty when this is
                // called from the constructor.
                if (!File.Exists(filePath))
                {
                    return;
                }
                using (StreamReader reader = new StreamReader(filePath))
                {
                    content = reader.ReadToEnd();
                }
                if (!string.IsNullOrEmpty(content))
                {
                    List<string> accounts = JsonConvert.DeserializeObject<List<string>>(content);
                    infoAccounts.Clear();
                    // Replaces the in-memory list rather than merging into it.
                    infoAccounts.AddRange(accounts);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("读取本地图片缓存账户初始化信息时出错！", ex);
            }
        }
        /// <summary>
        /// 将账户初始化信息保存到本地
        /// </summary>
        private void SaveImageCacheInitInfo()
        {
            try
            {
                // Nothing is written while the list is empty, so the file on disk stays unchanged
                // in that case.
                if (infoAccounts.Count > 0)
                {
                    var json = JsonConvert.SerializeObject(infoAccounts);
                    File.WriteAllText(GetImageCacheInitInfoFilePath(), json);
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.LogException("保存本地图片缓存账户初始化信息时出错！", ex);
            }

        }

        private string GetImageCacheInitInfoFilePath()
        {
            var userAccount = string.Empty;
            string fileName = "imageCachesInitInfo.txt";  //文件名：本地缓存账户信息
            // Plain concatenation of the root folder and the file name with no separator added;
            // the path is the same for every account.
            var dirPath = _basePath + fileName;   //将文件存在本地
            return dirPath;
        }
        # endregion
        /// <summary>
        /// 判断当前账户是否缓存了该远程图片
        /// </summary>
        /// <param name="imageUrl"></param>
        /// <returns></returns>
        public bool ImageCacheExsit(string imageUrl)
        {
            if (!string.IsNullOrEmpty(imageUrl))
            {
                // Only the remote name is compared: a URL ending in x9.jpg matches any entry whose
                // value is "x9", whatever its local key, found by a linear scan of the values.
                string remoteImgName = Path.GetFileNameWithoutExtension(imageUrl);
                //字典的值里面，遍历账户资源库中图片节点的保存图片的唯一标识
                if (ImageCaches.Values.Contains(remoteImgName))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 图片节点下载成功后，对本账户缓存列表中添加该任务
        /// </summary>
        /// <param name="nodeModel"></param>
        public void InsertOrUpdateImageCache(NodeModel nodeModel)
        {
            // Empty URLs are ignored, so a node without a remote image never gets an entry.
            string imgUrl = nodeModel.ImageUrl;
            if (!string.IsNullOrEmpty(imgUrl))
            {
                string localImageName = Path.GetFileNameWithoutExtension(ImageUtil.CreateImageResPath(nodeModel.identifier));
                string cacheImageName = Path.GetFileNameWithoutExtension(imgUrl);

                string tdata = null;
                // An existing entry for the same local name is removed first so that Add cannot
                // throw; the net effect is an overwrite, and the whole map is saved right after.
                if (ImageCaches.TryGetValue(localImageName, out tdata))
                {
                    ImageCaches.Remove(localImageName);
                }
                ImageCaches.Add(localImageName, cacheImageName);
                SaveAllImageCaches2Local();
            }
        }

        #region 对图片缓存信息的处理
        /// <summary>
        ///  从当前账户目录下读取所有图片缓存信息
        /// </summary>
        private void LoadImageCaches()
        {
            // This reads the file of the account logged in now. If there is no file or it is
            // empty, the map is cleared.
            string userAccount = UserAccount.Account;
            string filePath = GetImageCachesFilePath(userAccount);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                string content = string.Empty;

                if (!File.Exists(filePath))
                {
                    ImageCaches.Clear();
                    return;
                }
                using (StreamReader reader = new StreamReader(filePath))
                {
                    content = reader.ReadToEnd();
                }
                if (!string.IsNullOrEmpty(content))
                {
                    // The parsed dictionary replaces the map entry by entry; its keys are already
                    // unique, so each one is added once.
                    Dictionary<string, string> dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                    ImageCaches.Clear();
                    foreach (string key in dic.Keys)
                    {
                        string tdata = null;
                        if (dic.TryGetValue(key, out tdata))
                        {
                            if (ImageCaches.Keys.Contains(key))
                            {
                                ImageCaches.Remove(key);
                            }
                            ImageCaches.Add(key, tdata);
                        }

                    }
                }
                else
                {
                    ImageCaches.Clear();
                }
            }
            catch (IOException ex)
            {
                Logger.LogException("读取本地保存的缓存记录信息出错！", ex);
            }
            catch (JsonException ex)
            {
                // A file that fails to parse as JSON is deleted, so the next load finds no file
                // and starts from an empty map; an IO error leaves both the file and the in-memory
                // map as they were.
                File.Delete(filePath);//把json错误的文件删除
                Logger.LogException("json转换出错！", ex);
            }
            catch (Exception ex)
            {
                Logger.LogException("未处理异常", ex);
            }
        }
        /// <summary>
        /// 将所有的缓存信息写到json文件中
        /// </summary>
        public void SaveAllImageCaches2Local()
        {
            try
            {
                string user = UserAccount.Account;
                // An empty map writes nothing, so clearing the map does not clear the file; the
                // target file follows the account logged in at the time of the call.
                if (ImageCaches.Count > 0)
                {
                    var json = JsonConvert.SerializeObject(ImageCaches);
                    File.WriteAllText(GetImageCachesFilePath(user), json);
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.LogException("保存本地保存的缓存记录信息出错！", ex);
            }

        }
        /// <summary>
        ///  获取图片缓存信息文件路径
        /// </summary>
        /// <param name="userAccount"></param>
        private string GetImageCachesFilePath(string userAccount = null)
        {
            //文件路径
            var fild = string.Empty;
            //文件名
            string fileName = "imageCaches.txt";
            // Example: " u1 " is trimmed to "u1" and gives _basePath + "u1\imageCaches.txt";
            // "guest", or no account at all, gives _basePath + "imageCaches.txt" directly under
            // the root folder.
            if (string.IsNullOrEmpty(userAccount))
            {
                userAccount = UserAccount.Account;
            }
            userAccount = userAccount?.Trim();
            if (!string.IsNullOrEmpty(userAccount))
            {
                if (userAccount == "guest")
                {
                    fild = _basePath + fileName;
                }
                else
                {
                    fild = _basePath + userAccount + @"\" + fileName;
                }
            }
            else
            {
                fild = _basePath + fileName;
            }
            return fild;
        }

        #endregion
    }

    /// <summary>
    /// 图片缓存对象
    /// </summary>
    public class ImageCache
    {
        public string LocalImageName
        {
            get; set;
        }
        public string RemoteImageName
        {
            get; set;
        }
        public ImageCache()
        {

        }
        /// <summary>
        /// Takes the local name first and the remote name second, the same order as the key and
        /// value in ImageCacheMg's map.
        /// </summary>
        public ImageCache(string imagePath, string imageUri)
        {
            this.LocalImageName = imagePath;
            this.RemoteImageName = imageUri;
        }
    }
}
