/*
 * Sends GET and POST requests with a 20-second timeout and returns the reply body as text,
 * whatever the HTTP status. HttpHelper.HttpPostEx posts JSON without a proxy and parses the body
 * into the JObject that JsonResultAgent carries. HttpResult and JsonResultAgent give their text to
 * logging through ToString.
 */
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace AnswerCardScannerPro.Utils
{
    /// <summary>
    /// 接口返回结果：the reply body, which is also its text in the logs.
    /// </summary>
    public class HttpResult
    {
        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Plain HTTP calls to the scan service. A reply with an error status still gives its body.
    /// </summary>
    public class HttpManager
    {
        private readonly bool useProxy;

        public HttpManager(bool useProxy)
        {
            this.useProxy = useProxy;
        }

        public HttpResult Get(string url)
        {
            return Send(Create(url, "GET"));
        }

        public HttpResult Post(string url, string body, string contentType)
        {
            var request = Create(url, "POST");
            request.ContentType = contentType;
            // A null body is sent as an empty one. ContentLength is the UTF-8 byte count rather
            // than the character count, so Chinese text, at three bytes per character, is sized
            // correctly.
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            return Send(request);
        }

        private HttpWebRequest Create(string url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // The timeout is in milliseconds, so a request waits 20 seconds; running past it
            // throws a WebException that has no response.
            request.Timeout = 20000;
            if (!useProxy)
            {
                // A null proxy bypasses the system proxy settings, so requests go directly to the
                // server.
                request.Proxy = null;
            }
            return request;
        }

        private static HttpResult Send(HttpWebRequest request)
        {
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new HttpResult { Text = reader.ReadToEnd() };
            }
        }
    }

    /// <summary>
    /// A JSON reply; its text is the JSON.
    /// </summary>
    public class JsonResultAgent
    {
        public JObject JObject { get; set; }

        public override string ToString()
        {
            return JObject == null ? "" : JObject.ToString();
        }
    }

    public static class HttpHelper
    {
        public static JsonResultAgent HttpPostEx(string url, string json)
        {
            var result = new HttpManager(false).Post(url, json, "application/json; charset=UTF-8");
            // Throws when the body is not a JSON object, for example an empty body or an HTML
            // error page.
            return new JsonResultAgent { JObject = JObject.Parse(result.Text) };
        }
    }
}
