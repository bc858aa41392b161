/*
 * Integration tests of the cloud client against a stub server. The fixture starts the stub once
 * for the whole class and deletes its data afterwards. Every test first signs up a new account,
 * which leaves User.Instance signed in. The helpers upload maps with their nodes and list the maps
 * held in the cloud. The tests cover login, map upload and download, the sync list and conflict
 * detection, the recycle bin, image upload and fetch, and the purchase calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using Newtonsoft.Json;
using RensaTro.Data.Sync;
using Xunit;

namespace RensaTro.Tests.Server
{
    /// <summary>
    /// stubs/CloudServer on the port of the ServerUrl setting, with a fresh data folder.
    /// </summary>
    public sealed class CloudServerFixture : IDisposable
    {
        /// <summary>
        /// A unique temp folder keeps the data of each run apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rensatro-cloud-" + Guid.NewGuid().ToString("N"));
        private readonly CloudServer.Program server;

        public CloudServerFixture()
        {
            // The port comes from the ServerUrl setting, so the client's configured address
            // reaches this stub.
            server = new CloudServer.Program(new Uri(ConfigurationManager.AppSettings["ServerUrl"]).Port, folder);
        }

        public void Dispose()
        {
            server.Dispose();
            // The server is stopped before its data folder is deleted recursively.
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// IClassFixture shares one stub server across all tests in this class.
    /// </summary>
    public class ServerTests : IClassFixture<CloudServerFixture>
    {
        public ServerTests()
        {
            TestData.Init();
        }

        /// <summary>
        /// Registers a new account as the register panels do and leaves it signed in.
        /// </summary>
        private static string SignUp(string password = "secret1")
        {
            // A new address for each call keeps accounts from clashing on the shared server.
            var email = Guid.NewGuid().ToString("N") + "@mail.example";
            var help = new ServerHelp();
            Assert.Equal("200", help.GetVerifyCode(email, 1));
            string state = "";
            // The stub answers 200 for the code 123456 and returns a temp token for registration.
            User.Instance.tempToken = help.CheckVerifyCode(email, "123456", ref state);
            Assert.Equal("200", state);
            User.Instance.Email = email;
            User.Instance.Password = password;
            // UserRegister takes only the state, so it reads the token, email and password set on
            // User.Instance above.
            User.Instance.token = help.UserRegister(ref state);
            Assert.Equal("200", state);
            return email;
        }

        private static MapModel UploadMap(MapModel root, string name, params string[] texts)
        {
            // The map is added to root's ChildIds, and root is uploaded with it, so the cloud
            // folder lists the map.
            var map = new MapModel { Name = name, FileType = MMMapType.CHART, ParentId = root.identifier };
            root.ChildIds.Add(map.identifier);
            map.RootNodeModel = new NodeModel { Text = texts[0], MapId = map.identifier };
            map.RootNodeId = map.RootNodeModel.identifier;
            foreach (var text in texts.Skip(1))
            {
                // Each child is linked both ways: by ParentId and Parent, and in the root's
                // Children and ChildIds.
                var child = new NodeModel { Text = text, MapId = map.identifier, ParentId = map.RootNodeId, Parent = map.RootNodeModel };
                map.RootNodeModel.Children.Add(child);
                map.RootNodeModel.ChildIds.Add(child.identifier);
            }
            var info = new UploadDataInfo();
            info.MapModels.AddRange(new[] { root, map });
            info.NodeModels.AddRange(map.GetNodeModels());
            ServerSessionUtil.UploadFileData(User.Instance, info, out DataUploadResult result);
            Assert.True(result.Success);
            Assert.Equal(User.Instance.Email, result.UserEmail);
            return map;
        }

        private static List<MapModel> CloudMaps()
        {
            var info = ServerSessionUtil.RequestDataInfoList(User.Instance, out DataRequestResult result);
            Assert.Equal("200", result.State);
            return info.tfiles.ToModelList();
        }

        [Fact]
        public void RegisteredAccountLogsInWithItsPasswordOnly()
        {
            var email = SignUp("secret1");
            User.Instance.LogOut();
            User.Instance.Email = email;
            User.Instance.Password = "wrong";
            string state = "";
            // A wrong password gives no token and state 202.
            Assert.Null(ServerSessionUtil.UserLogIn(ref state));
            Assert.Equal("202", state);

            User.Instance.Password = "secret1";
            Assert.False(string.IsNullOrEmpty(ServerSessionUtil.UserLogIn(ref state)));
            Assert.Equal("200", state);
            Assert.False(string.IsNullOrEmpty(User.Instance.UserID));
        }

        [Fact]
        public void UploadedMapIsListedAndDownloadsBackEqual()
        {
            SignUp();
            var root = new MapModel { FileType = MMMapType.Folder };
            var map = UploadMap(root, "plan", "goal", "step one", "step two");

            var listed = CloudMaps().Single(p => p.Identifier == map.Identifier);
            Assert.Equal("plan", listed.Name);
            Assert.False(string.IsNullOrEmpty(listed.UploadTime));

            DownloadModel download = null;
            HttpWebRequest request = null;
            // The callback keeps the model only on state 200, and download is read right after the
            // call. If the request fails, download stays null and the next line throws.
            ServerSessionUtil.RequestCloudFileList(new List<FileList> { new FileList(map.Name, map.Identifier) }, ref request,
                (progress, model, result) => download = result.State == "200" ? model : null);
            var maps = download.tfiles.ToModelList();
            // RebuildRelationship attaches the downloaded nodes to their maps, which fills
            // RootNodeModel and its Children.
            download.RebuildRelationship(maps, download.tnodes.ToModelList());
            var back = maps.Single();
            Assert.Equal("goal", back.RootNodeModel.Text);
            Assert.Equal(new[] { "step one", "step two" }, back.RootNodeModel.Children.Select(p => p.Text));
        }

        [Fact]
        public void SyncListIsBuiltOnceTheRootFolderIsUploaded()
        {
            SignUp();
            // the root folder as MapRepository.CreateRootMap makes it, without a parent
            var root = new MapModel { identifier = MapModel.DefaultRootFileID, FileType = MMMapType.Folder };
            var first = UploadMap(root, "first", "one");
            var second = UploadMap(root, "second", "two");

            FileSyncManager.GetInstance().RequestCloudFileList(out MapModel cloudRoot, out _, out DataRequestResult result);
            Assert.Equal("200", result.State);
            // The cloud root lists its children in the order they were uploaded.
            Assert.Equal(new[] { first.identifier, second.identifier }, cloudRoot.ChildFileModels.Select(p => p.identifier));
        }

        [Fact]
        public void MapChangedHereAndOnAnotherDeviceIsAConflict()
        {
            SignUp();
            var root = new MapModel { identifier = MapModel.DefaultRootFileID, FileType = MMMapType.Folder };
            var map = UploadMap(root, "plan", "goal");
            // the local copy as the first sync saved it
            FileSyncManager.GetInstance().RequestCloudFileList(out MapModel localRoot, out _, out _);
            var localMap = localRoot.ChildFileModels.Single();

            // another device uploads its change of the map, this one changes its own copy
            map.RootNodeModel.Text = "other goal";
            var info = new UploadDataInfo();
            info.MapModels.Add(map);
            info.NodeModels.AddRange(map.GetNodeModels());
            ServerSessionUtil.UploadFileData(User.Instance, info, out DataUploadResult uploaded);
            Assert.True(uploaded.Success);
            // Raising the local priority to now marks the local copy as changed too, so both sides
            // have edits.
            localMap.SetHighModifyPriority(Utils.GetCurrentTimeStamp());

            FileSyncManager.GetInstance().RequestCloudFileList(out MapModel cloudRoot, out _, out _);
            var result = new SyncCompareResultModel();
            FileSyncComparator.CompareLocalAndCloudFile(localRoot, cloudRoot, result);
            // ConflictMaps is keyed by the cloud map and gives the local map; a conflict is not
            // also queued for upload.
            Assert.Same(localMap, result.ConflictMaps[cloudRoot.ChildFileModels.Single()]);
            Assert.Empty(result.NeedUploadMaps);
        }

        [Fact]
        public void RecycledMapLeavesTheCloudUntilRestored()
        {
            SignUp();
            var root = new MapModel { FileType = MMMapType.Folder };
            var map = UploadMap(root, "old", "idea");
            var help = new ServerHelp();

            Assert.True(help.RecycleCloudData(new List<string> { map.Identifier }));
            Assert.DoesNotContain(CloudMaps(), p => p.Identifier == map.Identifier);
            // Recycling also removes the map from the folder's ChildIds.
            Assert.DoesNotContain(map.Identifier, CloudMaps().Single(p => p.Identifier == root.Identifier).ChildIds);
            string state = "";
            // Each recycle entry carries its map rows in tfiles.
            Assert.Equal("old", ServerSessionUtil.RequestCloudRecycleFileList(User.Instance, ref state).Single(p => p.identifier == map.Identifier).tfiles.Single().name);
            Assert.Contains(help.RequestTopFileDelRecords(User.Instance, ref state), p => p.identifier == map.Identifier);

            // Restoring puts the map back in the folder and empties both the recycle list and the
            // delete records.
            Assert.True(help.RestoreDataRecycle(new List<string> { map.Identifier }));
            Assert.Contains(map.Identifier, CloudMaps().Single(p => p.Identifier == root.Identifier).ChildIds);
            Assert.Empty(ServerSessionUtil.RequestCloudRecycleFileList(User.Instance, ref state));
            Assert.Empty(help.RequestTopFileDelRecords(User.Instance, ref state));
        }

        [Fact]
        public void UploadedImageIsFetchedBack()
        {
            SignUp();
            var path = Path.Combine(TestData.Home, "photo.png");
            var bytes = new byte[] { 137, 80, 78, 71, 1, 2, 3 };
            File.WriteAllBytes(path, bytes);
            var nodeId = Guid.NewGuid().ToString();

            var uploaded = JsonConvert.DeserializeObject<ImageUploadResult>(ServerSessionUtil.UploadImageData(User.Instance,
                new List<ImageRecord> { new ImageRecord(nodeId, path, "{40, 30}", 90, 1) }));
            Assert.Equal("200", uploaded.state);
            // The result maps the uploaded file name to its URL, and the URL contains the
            // account's email.
            var url = uploaded.imageNameMap["photo.png"];
            Assert.Contains(User.Instance.Email, url);

            HttpWebRequest request = null;
            var urls = new ServerHelp().RequestImageURIs(new List<ImageRecord> { new ImageRecord(nodeId, null, 0) }, ref request);
            Assert.Equal(url, urls.imageMap[nodeId].srcImageUrl);
            Assert.Equal(90, urls.imageMap[nodeId].ImgRotateAngle);
            byte[] fetched = null;
            new ServerHelp().DownloadImage(url, ref request, (progress, buffer, state) => fetched = state == "200" ? buffer : null);
            Assert.Equal(bytes, fetched);
        }

        [Fact]
        public void PurchaseAnswersUnpaid()
        {
            SignUp();
            var goods = new GoodsInfo { functionId = "vip12", price = 99, buyCount = 12 };
            // Both payment QR calls give an empty string and set no order number.
            Assert.Equal("", ServerSessionUtil.GetWeChatPayQrCodeUrl(goods));
            Assert.Equal("", ServerSessionUtil.GetAliPayQrCodeUrl(goods));
            Assert.Null(goods.WeChatOrderNumber);

            // The push answers 201, and after a token login the account is still not VIP.
            Assert.Equal("201", new ServerHelp().PushVipByMicrosoft(DateTime.Now.AddYears(1).ToString("yyyy-MM-dd HH:mm:ss"), User.Instance.Email));
            string state = "";
            ServerSessionUtil.UserTokenLogin(ref state);
            Assert.Equal("200", state);
            Assert.False(User.Instance.IsVIP);
        }
    }
}
