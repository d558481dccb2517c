// Stand-in for the remote hosts that can't be had here: the shop platforms' open interfaces
// (Taobao, Paipai, Amazon, QQ buy, Pinju, Tmall, ...), the picture hosts and the product's own
// sign-in and billing services. It keeps what it is sent in a data folder and answers every read
// from what it holds.
//
//   POST /account/login              {userName, password}: any non-empty pair signs in
//   GET  /account/pay?userName=      {paid}: false unless a test set it
//   POST /account/pay                {userName, paid}: for tests only
//   GET|POST /{site}/store/{collection}        list (fields as query filters) | add a record
//   GET|PUT|DELETE /{site}/store/{collection}/{id}
//                                    an order (store "orders") added or changed without modified
//                                    takes the time of that change as modified
//   GET|POST|DELETE /{site}/files/{path}       a file's bytes; GET /{site}/files/?prefix= lists
//   GET  /{site}/sortpage?sortId=&pageType=    a category's property page, from the properties held
//   POST /{site}/deletepic                      deletes the files named in picRealName (a|b), XML answer
//   POST /{site}/app/register        {account, ...}: the account's application (store "apps"),
//                                    given keys when it is new; an empty account is refused
//   POST|PUT of an item (store "items") whose name (or title) holds a word of the site's store
//                                    "forbiddenWords" ({word}) is refused: 400 naming the word
//   GET  /{site}/space               {maxSize, usedSize, remainSize} of the site's files (bytes): the
//                                    capacity is maxSize of the site's store "capacity", else 50 MB;
//                                    a file that would pass it is refused (400 "图片空间容量不足")
//   POST /{site}/picupload           {desc, picCategoryId, autoClearFailPic}: a picture-move job that
//                                    copies the pictures this server holds into the Taobao picture
//                                    space (site taobao) and keeps its result in store "uploads"
// It answers on 127.0.0.1 and on localhost (the picture space's host name in the settings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private Thread thread;

        public Server(string dataDir, int port)
        {
            DataDir = Path.GetFullPath(dataDir);
            Port = port;
            Directory.CreateDirectory(DataDir);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public string DataDir { get; private set; }
        public int Port { get; private set; }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); }
            catch (ObjectDisposedException) { }
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string[] parts = ctx.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                byte[] body;
                using (MemoryStream ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                lock (sync)
                {
                    Route(ctx, parts, body);
                }
            }
            catch (Exception ex)
            {
                Reply(ctx, 500, new JObject { { "message", ex.Message } });
            }
        }

        private void Route(HttpListenerContext ctx, string[] parts, byte[] body)
        {
            string method = ctx.Request.HttpMethod;
            if (parts.Length == 2 && parts[0] == "account")
            {
                Account(ctx, parts[1], method, body);
                return;
            }
            if (parts.Length >= 3 && parts[1] == "store")
            {
                Store(ctx, parts[0], parts[2], parts.Length > 3 ? parts[3] : null, method, body);
                return;
            }
            if (parts.Length == 3 && parts[1] == "app" && parts[2] == "register" && method == "POST")
            {
                RegisterApp(ctx, parts[0], body);
                return;
            }
            if (parts.Length >= 2 && parts[1] == "files")
            {
                Files(ctx, parts[0], string.Join("/", parts.Skip(2)), method, body);
                return;
            }
            if (parts.Length == 2 && parts[1] == "sortpage" && method == "GET")
            {
                SortPage(ctx);
                return;
            }
            if (parts.Length == 2 && parts[1] == "deletepic" && method == "POST")
            {
                DeletePictures(ctx, parts[0], body);
                return;
            }
            if (parts.Length == 2 && parts[1] == "space" && method == "GET")
            {
                long max = MaxSize(parts[0]), used = UsedSize(parts[0]);
                Reply(ctx, 200, new JObject { { "maxSize", max }, { "usedSize", used }, { "remainSize", max - used } });
                return;
            }
            if (parts.Length == 2 && parts[1] == "picupload" && method == "POST")
            {
                PicUpload(ctx, parts[0], body);
                return;
            }
            Reply(ctx, 404, new JObject { { "message", "no such route" } });
        }

        private static JObject Json(byte[] body)
        {
            return body.Length == 0 ? new JObject() : JObject.Parse(Encoding.UTF8.GetString(body));
        }

        private void Account(HttpListenerContext ctx, string action, string method, byte[] body)
        {
            if (action == "login" && method == "POST")
            {
                JObject o = Json(body);
                string user = (string)o["userName"], pwd = (string)o["password"];
                if (string.IsNullOrWhiteSpace(user) || string.IsNullOrEmpty(pwd))
                {
                    Reply(ctx, 200, new JObject { { "success", false }, { "message", "用户名和密码不能为空" } });
                    return;
                }
                Reply(ctx, 200, new JObject { { "success", true }, { "userName", user }, { "sequence", Guid.NewGuid().ToString("N") } });
                return;
            }
            if (action == "pay")
            {
                List<JObject> paid = Load("account", "pay");
                if (method == "POST")
                {
                    JObject o = Json(body);
                    paid.RemoveAll(r => (string)r["userName"] == (string)o["userName"]);
                    paid.Add(o);
                    Save("account", "pay", paid);
                    Reply(ctx, 200, o);
                    return;
                }
                string userName = ctx.Request.QueryString["userName"];
                JObject rec = paid.FirstOrDefault(r => (string)r["userName"] == userName);
                Reply(ctx, 200, new JObject { { "userName", userName }, { "paid", rec != null && (bool)rec["paid"] } });
                return;
            }
            Reply(ctx, 404, new JObject { { "message", "no such route" } });
        }

        private void RegisterApp(HttpListenerContext ctx, string site, byte[] body)
        {
            JObject o = Json(body);
            string account = (string)o["account"];
            if (string.IsNullOrWhiteSpace(account))
            {
                Reply(ctx, 400, new JObject { { "message", "网店账号不能为空" } });
                return;
            }
            List<JObject> apps = Load(site, "apps");
            JObject app = apps.FirstOrDefault(r => (string)r["account"] == account);
            if (app == null)
            {
                app = o;
                app["id"] = apps.Count + 1;
                app["appKey"] = new Random().Next(10000000, 99999999).ToString();
                app["appSecret"] = Guid.NewGuid().ToString("N");
                app["awsSecret"] = Guid.NewGuid().ToString("N");
                apps.Add(app);
                Save(site, "apps", apps);
            }
            Reply(ctx, 200, app);
        }

        private string CollectionFile(string site, string collection)
        {
            return Path.Combine(DataDir, Safe(site), Safe(collection) + ".json");
        }

        private static string Safe(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Replace("..", "_");
        }

        public List<JObject> Load(string site, string collection)
        {
            string file = CollectionFile(site, collection);
            if (!File.Exists(file)) return new List<JObject>();
            return JArray.Parse(File.ReadAllText(file, Encoding.UTF8)).Cast<JObject>().ToList();
        }

        private void Save(string site, string collection, List<JObject> records)
        {
            string file = CollectionFile(site, collection);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, new JArray(records).ToString(Formatting.Indented), Encoding.UTF8);
        }

        private static bool SameId(JObject record, string id)
        {
            return record["id"] != null && (string)record["id"] == id;
        }

        private void Store(HttpListenerContext ctx, string site, string collection, string id, string method, byte[] body)
        {
            List<JObject> records = Load(site, collection);
            if (id == null && method == "GET")
            {
                var filter = ctx.Request.QueryString;
                IEnumerable<JObject> found = records.Where(r => filter.AllKeys.Where(k => k != null).All(k => r[k] != null && (string)r[k] == filter[k]));
                Reply(ctx, 200, new JArray(found));
                return;
            }
            if (id == null && method == "POST")
            {
                JObject o = Json(body);
                if (Refused(ctx, site, collection, o)) return;
                Stamp(collection, o);
                if (o["id"] == null || o["id"].Type == JTokenType.Null)
                {
                    long next = records.Select(r => { long n; return long.TryParse((string)r["id"], out n) ? n : 0; }).DefaultIfEmpty(0).Max() + 1;
                    o["id"] = next;
                }
                records.RemoveAll(r => SameId(r, (string)o["id"]));
                records.Add(o);
                Save(site, collection, records);
                Reply(ctx, 200, o);
                return;
            }
            JObject rec = id == null ? null : records.FirstOrDefault(r => SameId(r, id));
            if (rec == null)
            {
                Reply(ctx, 404, new JObject { { "message", collection + " " + id + " not found" } });
                return;
            }
            if (method == "GET")
            {
                Reply(ctx, 200, rec);
            }
            else if (method == "PUT")
            {
                JObject changes = Json(body), merged = (JObject)rec.DeepClone();
                foreach (JProperty p in changes.Properties()) merged[p.Name] = p.Value;
                if (Refused(ctx, site, collection, merged)) return;
                Stamp(collection, changes);
                foreach (JProperty p in changes.Properties()) rec[p.Name] = p.Value;
                Save(site, collection, records);
                Reply(ctx, 200, rec);
            }
            else if (method == "DELETE")
            {
                records.Remove(rec);
                Save(site, collection, records);
                Reply(ctx, 200, rec);
            }
            else
            {
                Reply(ctx, 405, new JObject { { "message", "method not allowed" } });
            }
        }

        /// <summary>
        /// A platform stamps an order it is sent or changes with the time (modified), unless the
        /// record gives one.
        /// </summary>
        private static void Stamp(string collection, JObject record)
        {
            if (collection == "orders" && record["modified"] == null) record["modified"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// A platform refuses an item whose name (a Tmall item's: title) holds a word of its "forbiddenWords" (records
        /// {word}): 400 with a message naming the word.
        /// </summary>
        private bool Refused(HttpListenerContext ctx, string site, string collection, JObject record)
        {
            if (collection != "items") return false;
            string title = (string)record["name"] ?? (string)record["title"] ?? "";
            string word = Load(site, "forbiddenWords").Select(w => (string)w["word"]).FirstOrDefault(w => !string.IsNullOrEmpty(w) && title.Contains(w));
            if (word == null) return false;
            Reply(ctx, 400, new JObject { { "message", "商品标题含有违禁词: " + word } });
            return true;
        }

        private void Files(HttpListenerContext ctx, string site, string path, string method, byte[] body)
        {
            string root = Path.Combine(DataDir, Safe(site), "files");
            if (path.Length == 0 && method == "GET")
            {
                string prefix = ctx.Request.QueryString["prefix"] ?? "";
                JArray list = new JArray();
                if (Directory.Exists(root))
                {
                    foreach (string f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                    {
                        string rel = f.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                        if (rel.StartsWith(prefix)) list.Add(new JObject { { "path", rel }, { "size", new FileInfo(f).Length } });
                    }
                }
                Reply(ctx, 200, list);
                return;
            }
            string file = Path.Combine(root, string.Join(Path.DirectorySeparatorChar.ToString(), path.Split('/').Select(Safe)));
            if (method == "POST" || method == "PUT")
            {
                if (UsedSize(site) - (File.Exists(file) ? new FileInfo(file).Length : 0) + body.Length > MaxSize(site))
                {
                    Reply(ctx, 400, new JObject { { "message", "图片空间容量不足" } });
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, body);
                Reply(ctx, 200, new JObject { { "path", path }, { "size", body.Length }, { "url", ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/" + site + "/files/" + path } });
                return;
            }
            if (!File.Exists(file))
            {
                Reply(ctx, 404, new JObject { { "message", path + " not found" } });
                return;
            }
            if (method == "DELETE")
            {
                File.Delete(file);
                Reply(ctx, 200, new JObject { { "path", path } });
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// The property page of a category (?sortId=&amp;pageType=, 1 for the sell properties only),
        /// made from the properties any site holds for it; 404 when none holds any.
        /// </summary>
        private void SortPage(HttpListenerContext ctx)
        {
            string sortId = ctx.Request.QueryString["sortId"];
            bool sellOnly = ctx.Request.QueryString["pageType"] == "1";
            List<JObject> found = Directory.GetDirectories(DataDir)
                .SelectMany(d => Load(Path.GetFileName(d), "properties"))
                .Where(r => (string)r["sortId"] == sortId && (!sellOnly || (r["isSellPro"] != null && (bool)r["isSellPro"])))
                .ToList();
            if (found.Count == 0)
            {
                Reply(ctx, 404, new JObject { { "message", "no properties of category " + sortId } });
                return;
            }
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table>");
            foreach (JObject p in found)
            {
                html.Append("<tr><td>" + Html((string)p["name"]) + "</td><td>" + Html((string)p["value"]) + "</td></tr>");
            }
            html.Append("</table></body></html>");
            ReplyText(ctx, "text/html; charset=utf-8", html.ToString());
        }

        private static string Html(string text)
        {
            return (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Deletes the site's files named in the form field picRealName (joined by '|'); the
        /// answer is XML with errorCode 0.
        /// </summary>
        private void DeletePictures(HttpListenerContext ctx, string site, byte[] body)
        {
            string names = Encoding.ASCII.GetString(body).Split('&')
                .Select(f => f.Split(new[] { '=' }, 2)).Where(f => f[0] == "picRealName" && f.Length == 2)
                .Select(f => f[1]).FirstOrDefault() ?? "";
            string root = Path.Combine(DataDir, Safe(site), "files");
            int count = 0;
            foreach (string name in names.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(root)) break;
                foreach (string f in Directory.GetFiles(root, "*", SearchOption.AllDirectories).Where(f => Path.GetFileName(f) == name))
                {
                    File.Delete(f);
                    count++;
                }
            }
            ReplyText(ctx, "text/xml; charset=utf-8", "<result><errorCode>0</errorCode><errorMsg></errorMsg><deleted>" + count + "</deleted></result>");
        }

        /// <summary>
        /// The capacity of the site's files: maxSize of its store "capacity", else 50 MB.
        /// </summary>
        private long MaxSize(string site)
        {
            JObject capacity = Load(site, "capacity").FirstOrDefault();
            return capacity != null && capacity["maxSize"] != null ? (long)capacity["maxSize"] : 50L * 1024 * 1024;
        }

        private long UsedSize(string site)
        {
            string root = Path.Combine(DataDir, Safe(site), "files");
            return Directory.Exists(root) ? Directory.GetFiles(root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;
        }

        /// <summary>
        /// The file this server holds at a picture address (http://127.0.0.1 or localhost, this
        /// port, /{site}/files/{path}), null for any other address or a missing file.
        /// </summary>
        private string HeldFile(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Port != Port || (uri.Host != "127.0.0.1" && uri.Host != "localhost")) return null;
            string[] p = uri.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (p.Length < 3 || p[1] != "files") return null;
            string file = Path.Combine(DataDir, Safe(p[0]), "files", string.Join(Path.DirectorySeparatorChar.ToString(), p.Skip(2).Select(Safe)));
            return File.Exists(file) ? file : null;
        }

        /// <summary>
        /// A picture-move job: each picture of the description that this server holds is copied
        /// into the Taobao picture space (category picCategoryId, 0 the root) and its address
        /// replaced; one it doesn't hold is not found (its address emptied with autoClearFailPic);
        /// a full space stops the job with an urgent error. The result is kept in store "uploads".
        /// </summary>
        private void PicUpload(HttpListenerContext ctx, string site, byte[] body)
        {
            JObject o = Json(body);
            string desc = (string)o["desc"] ?? "";
            long category = o["picCategoryId"] == null ? 0 : (long)o["picCategoryId"];
            bool clear = o["autoClearFailPic"] != null && (bool)o["autoClearFailPic"];
            string taobaoFiles = BaseUrl + "taobao/files/";
            int notFind = 0;
            string urgentInfo = "";
            foreach (string src in Regex.Matches(desc, "<img\\b[^<>]*?\\bsrc\\s*=\\s*[\"']?([^\"'\\s<>]+)", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList())
            {
                if (src.StartsWith(taobaoFiles)) continue;
                string file = HeldFile(src);
                if (file == null)
                {
                    notFind++;
                    if (clear) desc = desc.Replace(src, "");
                    continue;
                }
                byte[] data = File.ReadAllBytes(file);
                if (UsedSize("taobao") + data.Length > MaxSize("taobao"))
                {
                    urgentInfo = "淘宝图片空间已满，请扩容图片空间";
                    break;
                }
                string path = (category > 0 ? category + "/" : "") + Guid.NewGuid().ToString("N") + Path.GetExtension(file).ToLowerInvariant();
                string target = Path.Combine(DataDir, "taobao", "files", path.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, data);
                desc = desc.Replace(src, taobaoFiles + path);
            }
            List<JObject> uploads = Load(site, "uploads");
            JObject job = new JObject { { "id", uploads.Count + 1 }, { "newDes", desc }, { "timeOut", 0 }, { "notfind", notFind },
                { "urgentErrOccor", urgentInfo.Length > 0 }, { "urgentErrInfo", urgentInfo } };
            uploads.Add(job);
            Save(site, "uploads", uploads);
            Reply(ctx, 200, new JObject { { "isOk", true }, { "picUploadId", job["id"] } });
        }

        private static void ReplyText(HttpListenerContext ctx, string contentType, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        private static void Reply(HttpListenerContext ctx, int status, JToken json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }
    }
}
