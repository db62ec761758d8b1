/*
 * Runs a local WebSocket server on the first free loopback port from a list. It routes each
 * incoming JSON request to the handler whose action matches and sends back one serialized
 * ReturnResult per message; eachMessage pushes a result to every open connection. InitKeyStore has
 * to succeed before StartWebSocketServer for the server to use wss, since the certificate field is
 * read when the address is built. The connection list is touched by connection callbacks and by
 * pushes, so every access to it is locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Fleck;
using Newtonsoft.Json;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerWebSocket
{
    /// <summary>
    /// The local WebSocket service the browser drives the client through. Each text message is
    /// handed to the handler of its action and the filled result is sent back.
    /// </summary>
    public class WebSocketServerFactory
    {
        /// <summary>
        /// 证书文件名, in the program folder.
        /// </summary>
        public static string keyStoreFileName = "keystore.pfx";

        private static readonly WebSocketServerFactory instance = new WebSocketServerFactory();
        private readonly List<IWebSocketConnection> connections = new List<IWebSocketConnection>();
        /// <summary>
        /// Replaced by StartWebSocketServer. Dispatch searches it in order, so when two handlers
        /// share an action the earlier one answers.
        /// </summary>
        private List<RequestServlateInterface> handlers = new List<RequestServlateInterface>();
        private WebSocketServer server;
        private X509Certificate2 certificate;

        public static WebSocketServerFactory GetInstances()
        {
            return instance;
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the first free port of the pool; wss when a certificate is loaded.
        /// </summary>
        public bool StartWebSocketServer(string virtualDirectory, List<string> ports, List<RequestServlateInterface> requestServlates)
        {
            handlers = requestServlates;
            foreach (var text in ports)
            {
                int port;
                // Entries that are not numbers, and ports another program already holds, are
                // skipped: with "8181", "8182" and 8181 busy, the server starts on 8182.
                if (!int.TryParse(text.Trim(), out port) || !IsFree(port))
                {
                    continue;
                }
                try
                {
                    var location = string.Format("{0}://127.0.0.1:{1}/{2}", certificate == null ? "ws" : "wss", port, virtualDirectory);
                    server = new WebSocketServer(location) { Certificate = certificate };
                    server.Start(OnConnection);
                    Log.Info("WebSocket服务已启动:" + location);
                    return true;
                }
                catch (Exception ex)
                {
                    // A start failure on one port is logged and the next port is tried; false is
                    // returned when no port works.
                    Log.Error("WebSocket服务启动失败:" + port, ex);
                }
            }
            return false;
        }

        private static bool IsFree(int port)
        {
            try
            {
                // Binding a loopback listener and releasing it at once tests whether the port is
                // taken; a SocketException means it is.
                var probe = new TcpListener(IPAddress.Loopback, port);
                probe.Start();
                probe.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private void OnConnection(IWebSocketConnection connection)
        {
            // Connections join the push list once their handshake completes and leave on close.
            // The lock is needed because these callbacks and eachMessage can run on different
            // threads.
            connection.OnOpen = () => { lock (connections) { connections.Add(connection); } };
            connection.OnClose = () => { lock (connections) { connections.Remove(connection); } };
            // Every text message gets exactly one reply on the same connection, errors included,
            // because Dispatch always returns a result.
            connection.OnMessage = message => connection.Send(JsonConvert.SerializeObject(Dispatch(message, connection)));
        }

        private ReturnResult Dispatch(string message, IWebSocketConnection connection)
        {
            var result = new ReturnResult();
            try
            {
                var param = JsonConvert.DeserializeObject<RequestServlateParam>(message);
                // The actionId is copied back first so the page can match even an error reply to
                // its request.
                result.actionId = param.actionId;
                var handler = handlers.FirstOrDefault(h => h.action == param.action);
                // An unknown or missing action gives 604, with the action name in the message.
                if (handler == null)
                {
                    result.errorCode = ((int)HttpState.RequestError).ToString();
                    result.message = "未知的请求:" + param.action;
                    return result;
                }
                handler.DoDispatch(param, connection, result);
            }
            catch (Exception ex)
            {
                // Unparsable JSON, a message that is the literal null, or an exception that a
                // handler lets escape all end here as 604. actionId stays unset when parsing
                // itself failed.
                Log.Error("WebSocket请求处理失败:" + message, ex);
                result.errorCode = ((int)HttpState.RequestError).ToString();
                result.message = "请求格式错误!";
            }
            return result;
        }

        /// <summary>
        /// 推送消息：sends the result to every open connection.
        /// </summary>
        public void eachMessage(ReturnResult result)
        {
            var text = JsonConvert.SerializeObject(result);
            List<IWebSocketConnection> open;
            lock (connections)
            {
                // Takes a snapshot under the lock and sends outside it, so a slow send does not
                // hold up connections opening or closing. IsAvailable drops sockets that are
                // already closing.
                open = connections.Where(c => c.IsAvailable).ToList();
            }
            foreach (var connection in open)
            {
                try
                {
                    // A failed send is logged and the remaining connections still get the message.
                    connection.Send(text);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "", "1");
                }
            }
        }

        /// <summary>
        /// Writes the certificate when pkg is given, checks the file's MD5 against md5 and loads it
        /// for wss. False when the file is missing, differs or does not load.
        /// </summary>
        public bool InitKeyStore(KeystoreInfo ks)
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, keyStoreFileName);
                // A non-empty pkg overwrites the file on disk before the check; with pkg empty,
                // the file already there is checked.
                if (!string.IsNullOrEmpty(ks.pkg))
                {
                    File.WriteAllBytes(path, Convert.FromBase64String(ks.pkg));
                }
                if (!File.Exists(path))
                {
                    return false;
                }
                var bytes = File.ReadAllBytes(path);
                // The file's MD5 text is compared with md5 ignoring case, so upper- and lower-case
                // hex digits both match.
                if (!string.Equals(bytes.ToMD5Bytes().ToHexString(), ks.md5, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Error("证书校验失败:" + keyStoreFileName, "", "1");
                    return false;
                }
                // certificate is replaced only after the check passes, so a failed call keeps any
                // certificate loaded earlier. The PFX is read without a password.
                certificate = new X509Certificate2(bytes);
                return true;
            }
            catch (Exception ex)
            {
                // Invalid Base64 in pkg, an unwritable folder or a PFX that will not load all end
                // here, and the call returns false.
                Log.Error(ex, "", "1");
                return false;
            }
        }
    }
}
