// Stand-in for the scan service the client talks to: terminal registration, token check, storage
// settings per org, scan and upload reports, the version check with its package download, and error
// reports. It is not the real service: it answers from what it is sent and keeps in memory, on
// 127.0.0.1 only, and prints each request it handles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ScanServer
{
    public class ScanServer : IDisposable
    {
        public const string RegisterPath = "/api/register";
        public const string VerifyTokenPath = "/api/verifyToken";
        public const string OssInfoPath = "/api/queryOssInfoByOrgaId";
        public const string SaveScanPath = "/api/saveScan";
        public const string SaveUploadPath = "/api/saveUpload";
        public const string CheckNewPath = "/api/checkNewVersion";
        public const string DownloadPath = "/download/";
        public const string ErrorInfoPath = "/api/errorInfoUpload";

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> machines = new Dictionary<string, string>();
        private Thread thread;

        public int Port { get; private set; }
        /// <summary>The only user and token verifyToken accepts; none when null.</summary>
        public string User { get; set; }
        public string Token { get; set; }
        /// <summary>Platform of every org's storage: "6" is Tencent COS, anything else Aliyun OSS.</summary>
        public string Platform { get; set; } = "6";
        /// <summary>The folder the storage stand-ins keep objects under; the OssInfo EndPoint.</summary>
        public string StorageFolder { get; set; }
        /// <summary>The folder holding update packages named X.Y.Z.W.zip.</summary>
        public string UpdateFolder { get; set; }

        public List<JToken> ScanReports { get; } = new List<JToken>();
        public List<JToken> UploadReports { get; } = new List<JToken>();
        public List<JToken> ErrorReports { get; } = new List<JToken>();

        public ScanServer(int port)
        {
            Port = port;
            StorageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "storage");
            UpdateFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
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
                ThreadPool.QueueUserWorkItem(o => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var path = request.Url.AbsolutePath;
            Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.Url.PathAndQuery, body);
            try
            {
                if (path.StartsWith(DownloadPath))
                {
                    SendPackage(context, Path.GetFileName(path));
                    return;
                }
                JObject reply;
                switch (path)
                {
                    case RegisterPath: reply = Register(body); break;
                    case VerifyTokenPath: reply = VerifyToken(request.QueryString["userId"], request.QueryString["token"]); break;
                    case OssInfoPath: reply = OssInfo(request.QueryString["orgaId"]); break;
                    case SaveScanPath: reply = Keep(ScanReports, body, true); break;
                    case SaveUploadPath: reply = Keep(UploadReports, body, true); break;
                    case ErrorInfoPath: reply = Keep(ErrorReports, body, false); break;
                    case CheckNewPath: reply = CheckNew(request.QueryString["version"], request.QueryString["softType"]); break;
                    default:
                        context.Response.StatusCode = 404;
                        reply = Refuse("no such path");
                        break;
                }
                Send(context, reply.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                context.Response.StatusCode = 500;
                Send(context, Refuse(ex.Message).ToString());
            }
        }

        private static JObject Success(JToken result)
        {
            return new JObject(new JProperty("retCode", "000000"), new JProperty("message", "success"), new JProperty("result", result));
        }

        private static JObject Refuse(string message)
        {
            return new JObject(new JProperty("retCode", "100001"), new JProperty("message", message), new JProperty("result", null));
        }

        private JObject Register(string body)
        {
            var uniqueCode = (string)JObject.Parse(body)["uniqueCode"];
            if (string.IsNullOrEmpty(uniqueCode))
            {
                return Refuse("uniqueCode is required");
            }
            string machineNo;
            lock (machines)
            {
                if (!machines.TryGetValue(uniqueCode, out machineNo))
                {
                    machineNo = (machines.Count + 1).ToString();
                    machines.Add(uniqueCode, machineNo);
                }
            }
            return Success(new JObject(new JProperty("machineNo", machineNo)));
        }

        private JObject VerifyToken(string userId, string token)
        {
            var valid = User != null && Token != null && userId == User && token == Token;
            return Success(valid);
        }

        private JObject OssInfo(string orgaId)
        {
            if (string.IsNullOrEmpty(orgaId))
            {
                return Refuse("orgaId is required");
            }
            var key = Hash(orgaId + "|" + Port);
            return Success(new JObject(
                new JProperty("AccessKey", "AK" + key.Substring(0, 16)),
                new JProperty("Secret", key.Substring(16)),
                new JProperty("Bucket", "bucket-" + orgaId.ToLowerInvariant()),
                new JProperty("EndPoint", StorageFolder),
                new JProperty("FileRoot", ""),
                new JProperty("Platform", Platform)));
        }

        private static JObject Keep(List<JToken> list, string body, bool needsStudentKey)
        {
            var report = JToken.Parse(body);
            if (needsStudentKey && (report.Type != JTokenType.Object || string.IsNullOrEmpty((string)report["StudentKey"])))
            {
                return Refuse("StudentKey is required");
            }
            lock (list)
            {
                list.Add(report);
            }
            return Success(true);
        }

        private JObject CheckNew(string version, string softType)
        {
            Version asked;
            Version.TryParse(version ?? "", out asked);
            var newest = Directory.Exists(UpdateFolder)
                ? Directory.GetFiles(UpdateFolder, "*.zip")
                    .Select(f => new { File = f, Version = ParseVersion(Path.GetFileNameWithoutExtension(f)) })
                    .Where(x => x.Version != null && (asked == null || x.Version > asked))
                    .OrderByDescending(x => x.Version)
                    .FirstOrDefault()
                : null;
            if (newest == null)
            {
                return Success(null);
            }
            var code = newest.Version.ToString();
            var notes = Path.ChangeExtension(newest.File, ".txt");
            return Success(new JObject(
                new JProperty("id", code),
                new JProperty("versionCode", code),
                new JProperty("softName", softType ?? ""),
                new JProperty("updateContent", File.Exists(notes) ? File.ReadAllText(notes) : "Version " + code),
                new JProperty("fileSize", new FileInfo(newest.File).Length.ToString()),
                new JProperty("upgradePackage", "http://127.0.0.1:" + Port + DownloadPath + Path.GetFileName(newest.File))));
        }

        private static Version ParseVersion(string text)
        {
            Version v;
            return text.Count(c => c == '.') == 3 && Version.TryParse(text, out v) ? v : null;
        }

        private void SendPackage(HttpListenerContext context, string name)
        {
            var file = Path.Combine(UpdateFolder, name);
            var response = context.Response;
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            var bytes = File.ReadAllBytes(file);
            long start = 0;
            var range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=") && long.TryParse(range.Substring(6).TrimEnd('-'), out start) && start < bytes.Length)
            {
                response.StatusCode = 206;
                response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, bytes.Length - 1, bytes.Length));
            }
            else
            {
                start = 0;
            }
            response.ContentType = "application/zip";
            response.ContentLength64 = bytes.Length - start;
            response.OutputStream.Write(bytes, (int)start, (int)(bytes.Length - start));
            response.Close();
        }

        private static void Send(HttpListenerContext context, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }
    }
}
