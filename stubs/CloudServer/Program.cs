// Stands in for the maker's cloud server, which can't be had. It answers the program's client
// (ELLEDEX.Business.Model.Adapter.Server.ServerHelp) and the Lenovo-ID sign-in calls of
// RensaTro.UserAccount on 127.0.0.1, and keeps the accounts and each account's maps, nodes, images
// and recycle bin as JSON files in a data folder. Sign-in is a plain stand-in: any verification code
// passes. Payment, VIP and the store always answer unpaid. Prices, A/B tests, update information and
// web texts are read from files in the data folder (goods.json, abTestInfos.json, abTestType.json,
// update.json, specialWebUrl.json, html/<name>); prices for one A/B test and group come from
// goods_<test name>_<group>.json where there is one. Without them there is nothing to offer.
// Usage: CloudServer <port> [data folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public class Program : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly Dictionary<string, string> tempTokens = new Dictionary<string, string>();
        private readonly object gate = new object();

        public static void Main(string[] args)
        {
            var folder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "RensaTroCloud");
            using (new Program(int.Parse(args[0]), folder))
            {
                Console.WriteLine("CloudServer on http://127.0.0.1:" + args[0] + "/, data in " + folder);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public Program(int port, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/');
                var parts = path.Split('/').Select(Path.GetFileName).ToArray();
                if (parts[0] == "image")
                {
                    var file = Path.Combine(folder, parts[1], "images", parts[2]);
                    Write(context.Response, File.Exists(file) ? 200 : 404, File.Exists(file) ? File.ReadAllBytes(file) : new byte[0], "application/octet-stream");
                    return;
                }
                if (parts[0] == "html")
                {
                    var file = Path.Combine(folder, "html", parts[1]);
                    Write(context.Response, 200, File.Exists(file) ? File.ReadAllBytes(file) : new byte[0], "text/html; charset=utf-8");
                    return;
                }
                var text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var body = string.IsNullOrEmpty(text) ? new JObject() : JToken.Parse(text);
                // RestSharp sends a JSON text given to AddJsonBody as a JSON string
                if (body.Type == JTokenType.String)
                {
                    body = JToken.Parse((string)body);
                }
                JObject reply;
                lock (gate)
                {
                    reply = Answer(path, (JObject)body, context.Request.Headers["token"] ?? "", context.Request.Url.GetLeftPart(UriPartial.Authority) + "/");
                }
                Write(context.Response, reply == null ? 404 : 200, Encoding.UTF8.GetBytes(reply?.ToString(Formatting.None) ?? ""), "application/json");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Write(context.Response, 500, new byte[0], "text/plain");
            }
        }

        private static void Write(HttpListenerResponse response, int status, byte[] data, string contentType)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        private JObject Answer(string path, JObject body, string token, string baseUrl)
        {
            var accounts = Load("accounts.json");
            var email = (string)body["email"];
            var account = email == null ? null : accounts[email] as JObject;
            var owner = accounts.Properties().FirstOrDefault(p => token != "" && (string)p.Value["token"] == token);
            switch (path)
            {
                case "api/user/login":
                    if (account == null)
                    {
                        return State("201");
                    }
                    return (string)account["password"] != (string)body["password"] ? State("202") : UserInfo(email, account);
                case "api/user/tokenLogin":
                    return owner == null ? State("204") : UserInfo(owner.Name, (JObject)owner.Value);
                case "api/user/verifyCode":
                    return State((int)body["type"] == 1 && account != null ? "202" : "200");
                case "api/user/checkVerifyCode":
                    if (email == null || !email.Contains("@"))
                    {
                        return State("201");
                    }
                    var tempToken = Guid.NewGuid().ToString("N");
                    tempTokens[tempToken] = email;
                    return State("200", new JObject { ["token"] = tempToken });
                case "api/user/register":
                case "api/user/resetPassword":
                    var register = path == "api/user/register";
                    if (!tempTokens.TryGetValue((string)body["tempToken"] ?? "", out var checkedEmail) || checkedEmail != email)
                    {
                        return State("301");
                    }
                    if (register == (account != null))
                    {
                        return State(register ? "204" : "201");
                    }
                    tempTokens.Remove((string)body["tempToken"]);
                    if (register)
                    {
                        accounts[email] = account = new JObject { ["token"] = Guid.NewGuid().ToString("N"), ["userId"] = Guid.NewGuid().ToString("N") };
                    }
                    account["password"] = body["password"];
                    Save("accounts.json", accounts);
                    return UserInfo(email, account);
                case "api/user/changePassword":
                    if (account == null)
                    {
                        return State("203");
                    }
                    if ((string)account["password"] != (string)body["oldPassword"])
                    {
                        return State("202");
                    }
                    account["password"] = body["password"];
                    Save("accounts.json", accounts);
                    return State("200");
                // no points are ever earned, no order is ever paid, a store purchase makes no one VIP
                case "api/user/integral":
                case "api/pay/qrCode":
                case "api/vip/microsoft":
                    return State("201");
                case "api/feedback":
                    File.AppendAllText(Path.Combine(folder, "feedback.txt"), body.ToString(Formatting.None) + Environment.NewLine);
                    return State("200");
                // Lenovo-ID sign-in (LyHelper.GetLenovoIDUrl, LYUserAccount.Longin_Url)
                case "cloud-intermodal-core/api/v1/oauth/token":
                    return owner == null ? null : new JObject { ["code"] = "200", ["data"] = owner.Value["userId"] };
                case "rensaTro/user/userLogin":
                    var user = accounts.Properties().FirstOrDefault(p => (string)p.Value["userId"] == (string)body["userId"]);
                    return user == null ? null : new JObject
                    {
                        ["name"] = user.Name.Split('@')[0], ["state"] = "200", ["userId"] = user.Value["userId"], ["email"] = user.Name,
                        ["token"] = user.Value["token"], ["timeExpire"] = "", ["timeStart"] = "", ["isVip"] = false
                    };
            }
            if (path.StartsWith("api/static/"))
            {
                var file = Path.Combine(folder, Path.GetFileName(path) + ".json");
                var testFile = Path.Combine(folder, Path.GetFileName(path + "_" + body["testName"] + "_" + body["value"]) + ".json");
                if (body["testName"] != null && File.Exists(testFile))
                {
                    file = testFile;
                }
                return State("200", new JObject { ["data"] = File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : null });
            }
            if (!path.StartsWith("api/"))
            {
                return null;
            }
            return owner == null ? State("204") : Cloud(path.Substring(4), body, owner.Name, baseUrl);
        }

        private static JObject UserInfo(string email, JObject account)
        {
            return State("200", new JObject
            {
                ["email"] = email, ["token"] = account["token"], ["userId"] = account["userId"], ["points"] = "0",
                ["vipInfo"] = new JObject { ["isVIP"] = false, ["vipExpireTime"] = "" }
            });
        }

        /// <summary>
        /// Calls on the signed-in account's cloud: files and nodes by identifier, recycle bin,
        /// records of recycled top files, images.
        /// </summary>
        private JObject Cloud(string action, JObject body, string email, string baseUrl)
        {
            var cloudFile = Path.Combine(email, "cloud.json");
            var cloud = Load(cloudFile);
            var files = Part<JObject>(cloud, "files");
            var nodes = Part<JObject>(cloud, "nodes");
            var images = Part<JObject>(cloud, "images");
            var recycle = Part<JArray>(cloud, "recycle");
            var deleted = Part<JArray>(cloud, "deleted");
            var ids = body["ids"]?.Select(p => (string)p).ToList() ?? new List<string>();
            var items = recycle.Where(p => ids.Contains((string)p["identifier"])).ToList();
            var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var reply = State("200");
            switch (action)
            {
                case "cloud/list":
                    reply["tfiles"] = new JArray(files.PropertyValues());
                    reply["modifyPriority"] = cloud["version"];
                    break;
                case "cloud/upload":
                    foreach (var map in body["ServerMapModels"])
                    {
                        map["uploadTime"] = time;
                        files[(string)map["identifier"]] = map;
                    }
                    var mapIds = body["ServerNodeModels"].Select(p => (string)p["mapId"]).ToList();
                    nodes.Properties().Where(p => mapIds.Contains((string)p.Value["mapId"])).ToList().ForEach(p => p.Remove());
                    foreach (var node in body["ServerNodeModels"])
                    {
                        nodes[(string)node["identifier"]] = node;
                    }
                    cloud["version"] = time;
                    reply["uploadTime"] = time;
                    reply["email"] = email;
                    break;
                case "cloud/download":
                    reply["tfiles"] = new JArray(ids.Where(p => files[p] != null).Select(p => files[p]));
                    reply["tnodes"] = new JArray(nodes.PropertyValues().Where(p => ids.Contains((string)p["mapId"])));
                    break;
                case "cloud/deleted":
                    reply["list"] = deleted;
                    break;
                case "recycle/add":
                    var found = ids.Where(p => files[p] != null).ToList();
                    foreach (var id in found)
                    {
                        var tree = Tree(files, id).ToList();
                        var treeIds = tree.Select(p => (string)p["identifier"]).ToList();
                        var parent = files[(string)files[id]["parentId"] ?? ""];
                        if (parent != null)
                        {
                            SetChild(parent, id, false, time);
                        }
                        recycle.Add(new JObject
                        {
                            ["identifier"] = id, ["recycleTime"] = time, ["type"] = 2, ["tfiles"] = new JArray(tree),
                            ["tnodes"] = new JArray(nodes.PropertyValues().Where(p => treeIds.Contains((string)p["mapId"])))
                        });
                        files.Properties().Where(p => treeIds.Contains(p.Name)).ToList().ForEach(p => p.Remove());
                        nodes.Properties().Where(p => treeIds.Contains((string)p.Value["mapId"])).ToList().ForEach(p => p.Remove());
                        deleted.Add(new JObject { ["identifier"] = id, ["uploadTime"] = time });
                    }
                    cloud["version"] = time;
                    reply = State(found.Count > 0 ? "200" : "201");
                    break;
                case "recycle/list":
                    reply["list"] = new JArray(recycle.Select(p => new JObject { ["identifier"] = p["identifier"], ["recycleTime"] = p["recycleTime"], ["type"] = p["type"], ["tfiles"] = p["tfiles"] }));
                    break;
                case "recycle/download":
                    reply["tfiles"] = new JArray(items.SelectMany(p => p["tfiles"]));
                    reply["tnodes"] = new JArray(items.SelectMany(p => p["tnodes"]));
                    break;
                case "recycle/restore":
                    foreach (var item in items)
                    {
                        var id = (string)item["identifier"];
                        foreach (var map in item["tfiles"])
                        {
                            map["uploadTime"] = time;
                            files[(string)map["identifier"]] = map;
                        }
                        foreach (var node in item["tnodes"])
                        {
                            nodes[(string)node["identifier"]] = node;
                        }
                        var parent = files[(string)files[id]["parentId"] ?? ""] ?? files.PropertyValues().FirstOrDefault(p => (bool?)p["isRootFolder"] == true);
                        if (parent != null)
                        {
                            files[id]["parentId"] = parent["identifier"];
                            SetChild(parent, id, true, time);
                        }
                        deleted.Where(p => (string)p["identifier"] == id).ToList().ForEach(p => p.Remove());
                        item.Remove();
                    }
                    cloud["version"] = time;
                    reply = State(items.Count > 0 ? "200" : "201");
                    break;
                case "recycle/delete":
                    items.ForEach(p => p.Remove());
                    reply = State(items.Count > 0 ? "200" : "201");
                    break;
                case "image/upload":
                    var names = new JObject();
                    foreach (var image in body["images"])
                    {
                        var id = (string)image["identifier"];
                        var url = SaveImage(email, id + Path.GetExtension((string)image["name"]), Convert.FromBase64String((string)image["data"]), baseUrl);
                        images[id] = new JObject { ["srcImageUrl"] = url, ["ImageSize"] = image["ImageSize"], ["ImgRotateAngle"] = image["ImgRotateAngle"], ["ImgStorageSize"] = image["ImgStorageSize"] };
                        names[(string)image["name"]] = url;
                    }
                    reply["imageNameMap"] = names;
                    break;
                case "image/clone":
                    var copies = new JObject();
                    foreach (var image in body["images"])
                    {
                        var source = new Uri((string)image["srcImageUrl"]).AbsolutePath.Split('/').Select(p => Path.GetFileName(Uri.UnescapeDataString(p))).ToArray();
                        var sourceFile = Path.Combine(folder, source[2], "images", source[3]);
                        if (!File.Exists(sourceFile))
                        {
                            continue;
                        }
                        var id = (string)image["identifier"];
                        var url = SaveImage(email, id + Path.GetExtension(sourceFile), File.ReadAllBytes(sourceFile), baseUrl);
                        var info = (JObject)(images[Path.GetFileNameWithoutExtension(sourceFile)]?.DeepClone() ?? new JObject());
                        info["srcImageUrl"] = url;
                        info["ImgRotateAngle"] = image["imgRotateAngle"];
                        images[id] = info;
                        copies[id] = new JObject { ["identifier"] = id, ["srcImageUrl"] = url, ["imgRotateAngle"] = image["imgRotateAngle"] };
                    }
                    reply["imageMap"] = copies;
                    break;
                case "image/urls":
                    reply["imageMap"] = new JObject(ids.Where(p => images[p] != null).Select(p => new JProperty(p, images[p])));
                    break;
                case "image/uris":
                    reply["uris"] = new JObject(ids.Select(mapId => new JProperty(mapId, new JArray(nodes.PropertyValues()
                        .Where(p => (string)p["mapId"] == mapId)
                        .Select(p => new JObject { ["identifier"] = p["identifier"], ["imageUrl"] = images[(string)p["identifier"]]?["srcImageUrl"] ?? p["imageUrl"] })
                        .Where(p => !string.IsNullOrEmpty((string)p["imageUrl"]))))));
                    break;
                default:
                    return null;
            }
            Save(cloudFile, cloud);
            return reply;
        }

        private static IEnumerable<JToken> Tree(JObject files, string id)
        {
            var map = files[id];
            if (map == null)
            {
                return Enumerable.Empty<JToken>();
            }
            return new[] { map }.Concat(ChildIds(map).SelectMany(p => Tree(files, p)));
        }

        private static List<string> ChildIds(JToken map)
        {
            return ((string)map["childIds"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static void SetChild(JToken parent, string id, bool add, string time)
        {
            var childIds = ChildIds(parent).Where(p => p != id).ToList();
            if (add)
            {
                childIds.Add(id);
            }
            parent["childIds"] = childIds.Count > 0 ? string.Join(",", childIds) : null;
            parent["uploadTime"] = time;
        }

        private string SaveImage(string email, string name, byte[] data, string baseUrl)
        {
            var dir = Path.Combine(folder, email, "images");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), data);
            return baseUrl + "image/" + email + "/" + name;
        }

        private static JObject State(string state, JObject reply = null)
        {
            reply = reply ?? new JObject();
            reply["state"] = state;
            return reply;
        }

        private static T Part<T>(JObject parent, string name) where T : JContainer, new()
        {
            if (!(parent[name] is T part))
            {
                parent[name] = part = new T();
            }
            return part;
        }

        private JObject Load(string file)
        {
            var path = Path.Combine(folder, file);
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private void Save(string file, JObject data)
        {
            var path = Path.Combine(folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data.ToString());
        }
    }
}
