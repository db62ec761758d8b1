/*
 * Holds the single LogManager that configures log4net from a config file, prunes old log files in
 * the background and hands named loggers to Log. Once AttachLoggingMessage has hooked the
 * RollingFileAppenderBase appenders, their events are relayed through LoggingMessageEvent, so a
 * viewer subscribes in one place. HttpPost sends a UTF-8 body and returns the response text,
 * logging failures and slow calls through Log. ErrorInfoUpload builds a JSON error report with
 * client and user details and posts it through HttpPost.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Quanevel.Common.Utility.Logger
{
    /// <summary>
    /// 日志
    /// </summary>
    public sealed class LogManager
    {
        /// <summary>
        /// 日志配置文件
        /// </summary>
        public static string LogPath { get; set; }

        private static LogManager _Instance;

        /// <summary>
        /// The instance is created on first access and its constructor loads the configuration, so
        /// LogPath must be set before then to take effect.
        /// </summary>
        public static LogManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new LogManager();
                }
                return _Instance;
            }
        }

        private LogManager()
        {
            LoadConfig();
        }

        private void LoadConfig()
        {
            try
            {
                // An empty LogPath falls back to Log.config in the application base directory, and
                // the resolved path is stored back in LogPath.
                if (string.IsNullOrEmpty(LogPath))
                {
                    var basePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                    LogPath = Path.Combine(basePath, "Log.config");
                }
                log4net.Config.XmlConfigurator.Configure(new FileInfo(LogPath));

                // Pruning runs on a background thread so it does not delay startup or keep the
                // process alive at exit; the lambda ignores its argument.
                new Thread(new ParameterizedThreadStart((x) =>
               {
                   deleteLogFile("\\Log\\LogDebug");
                   deleteLogFile("\\Log\\LogError");
                   deleteLogFile("\\Log\\LogInfo");
                   deleteLogFile("\\Log\\LogWarning");
               }))
                {
                    IsBackground = true
                }.Start();
            }
            catch
            {
                // Any failure in the try block, not only a missing file, surfaces as this
                // ApplicationException.
                throw new ApplicationException("未找到Log.config,请重新安装修复此问题.");
            }
        }

        private void deleteLogFile(string filename)
        {
            try
            {
                // The folder is the base directory with the relative name appended. Any error,
                // such as a missing folder or a locked file, silently ends pruning of that folder.
                DirectoryInfo root = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory + filename);
                var files = root.GetFiles().OrderBy(n => n.CreationTime);
                if (files.Count() > 5)
                {
                    var i = 1;
                    var count = files.Count();
                    foreach (var file in files)
                    {
                        // Files run oldest first, and deletion stops once the newest five remain.
                        // With 7 files, count - 4 is 3, so the files at i = 1 and 2 are deleted
                        // and the loop stops at i = 3. With 5 or fewer files nothing is deleted.
                        if (i == (count - 4))
                        {
                            break;
                        }
                        file.Delete();
                        i++;
                    }
                }
            }
            catch (Exception)
            {

            }
            
        }

        /// <summary>
        /// 获取指定日志对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public log4net.ILog GetLogger(string name)
        {
            return log4net.LogManager.GetLogger(name);
        }

        public void AttachLoggingMessage()
        {
            AttachLoggingMessage(Log.LogDebug.Logger.Repository.GetAppenders());
            AttachLoggingMessage(Log.LogInfo.Logger.Repository.GetAppenders());
            AttachLoggingMessage(Log.LogError.Logger.Repository.GetAppenders());
        }

        private void AttachLoggingMessage(log4net.Appender.IAppender[] appenders)
        {
            foreach (var item in appenders)
            {
                if (item is RollingFileAppenderBase appender)
                {
                    // Removing the handler first keeps it attached at most once per appender, even
                    // when an appender appears in several lists or the method runs again.
                    appender.LoggingMessageEvent -= LogManager_LoggingMessageEvent;
                    appender.LoggingMessageEvent += LogManager_LoggingMessageEvent;
                }
            }
        }

        private void LogManager_LoggingMessageEvent(log4net.Core.LoggingEvent obj)
        {
            if (LoggingMessageEvent != null)
            {
                LoggingMessageEvent(obj);
            }
        }

        public event Action<log4net.Core.LoggingEvent> LoggingMessageEvent;

        public static string HttpPost(string url, string postStr, int timeout = 0, string contentType = "application/json;charset=utf-8")
        {
            return HttpPost(url, postStr, timeout, contentType, true);
        }

        public static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public static string HttpPost(string url, string postStr, int timeout, string contentType, bool addpoststr)
        {
            bool canshow = true;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            string ret = string.Empty;
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            // The callback is set on ServicePointManager, so it applies process-wide to every
            // later HTTPS request, not only this one.
            ServicePointManager.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);//验证服务器证书回调自动验证

            webRequest.Method = "POST";
            webRequest.ContentType = contentType;
            webRequest.Proxy = null;
            webRequest.KeepAlive = false;
            // orgId is added only when addpoststr is true and NewUtils.UserOrgid is set. The body
            // must be non-empty, start with "{" and contain no "orgId" text. The last character is
            // dropped and the field appended, so {"a":1} becomes {"a":1,"orgId": "<id>"\r\n}.
            if (!string.IsNullOrEmpty(postStr) && postStr.Substring(0, 1) != "[" && postStr.Substring(0, 1) == "{" && addpoststr && !string.IsNullOrEmpty(NewUtils.UserOrgid) && !postStr.Contains("orgId"))
            {
                postStr = postStr.Substring(0, postStr.Length - 1) + ",\"orgId\": \"" + NewUtils.UserOrgid + "\"\r\n}";
            }
            // Measured after the orgId insertion so it matches the UTF-8 bytes written below;
            // postStr must be non-null here.
            webRequest.ContentLength = Encoding.UTF8.GetByteCount(postStr);
            // timeout is in milliseconds and also bounds reads, writes and the connection's lease
            // and idle time; 0 or less keeps the defaults.
            if (timeout > 0)
            {
                webRequest.Timeout = timeout;
                webRequest.ReadWriteTimeout = timeout;
                webRequest.ServicePoint.ConnectionLeaseTimeout = timeout;
                webRequest.ServicePoint.MaxIdleTime = timeout;
            }
            try
            {
                using (Stream stream = webRequest.GetRequestStream())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(postStr);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (var stream = webResponse.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.GetEncoding("UTF-8")))
                        {
                            ret = streamReader.ReadToEnd();
                            streamReader.Close();
                        }
                        stream.Close();
                    }
                    webResponse.Close();
                }
            }
            catch (Exception exp)
            {
                // Type "1" keeps this failure log from triggering an upload, which itself goes
                // through HttpPost. The body is logged as plain text and the exception is rethrown
                // to the caller.
                Log.Error("接口返回失败:" + url + "  开始" + (canshow ? postStr : NewUtils.EncodeBase64(Encoding.UTF8, postStr)), "", "1");
                throw exp;
            }
            finally
            {
                sw.Stop();
                // This runs on success and failure alike: any call over 1000 ms is logged as an
                // error with its URL and body. The request is then aborted to release the
                // connection.
                if (sw.ElapsedMilliseconds > 1000)
                {
                    Log.Error("接口返回时间过长，时间为：" + sw.ElapsedMilliseconds.ToString() + "  接口为：" + url + "  开始" + (canshow ? postStr : NewUtils.EncodeBase64(Encoding.UTF8, postStr)), "", "1");
                }
                webRequest.Abort();
            }
            return ret;
        }
        public static void ErrorInfoUpload(string exceptionDetail, string functionPoint = "", string requestUrl = "", string reqParams = "", string getParams = "", string responseCode = "", int exceptionType = 1, int responseCost = 0, int times = 0)
        {
            try
            {
                // The OS caption comes from a WMI query; if none comes back the report says
                // Unknown.
                object osType;
                using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                using (var results = searcher.Get())
                {
                    osType = results.Cast<ManagementObject>()
            .Select(x => x.GetPropertyValue("Caption"))
            .FirstOrDefault();
                }
                var osTypeStr = osType != null ? osType.ToString() : "Unknown";
                var currenttime = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
                Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject(
                    new Newtonsoft.Json.Linq.JProperty("appName", "教学助手"),
                    new Newtonsoft.Json.Linq.JProperty("clientVersion", NewUtils.Client_Version),
                    new Newtonsoft.Json.Linq.JProperty("clientType", 2),
                    new Newtonsoft.Json.Linq.JProperty("devModel", ""),
                     new Newtonsoft.Json.Linq.JProperty("devOs", osTypeStr),
		             new Newtonsoft.Json.Linq.JProperty("devMac", ""),
		             new Newtonsoft.Json.Linq.JProperty("exceptionType", exceptionType),
		             new Newtonsoft.Json.Linq.JProperty("exceptionLevel", "Error"),
		             new Newtonsoft.Json.Linq.JProperty("exceptionTime", currenttime),
                     new Newtonsoft.Json.Linq.JProperty("exceptionDetail", exceptionDetail),
                     new Newtonsoft.Json.Linq.JProperty("functionPoint", functionPoint),
		             new Newtonsoft.Json.Linq.JProperty("packageName", ""),
		             new Newtonsoft.Json.Linq.JProperty("times", times),
                     new Newtonsoft.Json.Linq.JProperty("requestUrl", requestUrl),
                     new Newtonsoft.Json.Linq.JProperty("requestTimestamp", ""),
                     new Newtonsoft.Json.Linq.JProperty("reqParams", reqParams),
                     new Newtonsoft.Json.Linq.JProperty("getParams", getParams),
                     new Newtonsoft.Json.Linq.JProperty("responseCode", responseCode),
                     new Newtonsoft.Json.Linq.JProperty("responseCost", responseCost),
		             new Newtonsoft.Json.Linq.JProperty("networkStatus", ""),
                     new Newtonsoft.Json.Linq.JProperty("userType", int.Parse(NewUtils.UserType)),
                     new Newtonsoft.Json.Linq.JProperty("personId", NewUtils.Personid),
                     new Newtonsoft.Json.Linq.JProperty("userName", NewUtils.Name),
                     new Newtonsoft.Json.Linq.JProperty("loginPlatformcode", NewUtils.LoginPlatformCode),
                       new Newtonsoft.Json.Linq.JProperty("platformCode", NewUtils.PlatformCode)
                     );
                // Posted with a 3000 ms timeout, with orgId added by HttpPost. It runs on the
                // caller's thread, so a slow server can hold up the logging call that triggered
                // it.
                HttpPost(NewUtils.ErrorInfoUpload, json.ToString(), 3000);
            }
            catch (Exception ex)
            {
                // Any failure, including a non-numeric NewUtils.UserType or a failed post, is only
                // logged locally. Error(Exception) defaults to type "1", so it never calls back
                // into this upload.
                Log.Error(ex);
            }
        }
    }
}
