// Stand-in for the Fleck WebSocket server library, which NuGet does not serve here: only the members
// WebSocketServerFactory and the request handlers call. The protocol itself is handed to
// WebSocketSharp-netstandard.
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    /// <summary>
    /// One open client connection.
    /// </summary>
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }

        Action OnClose { get; set; }

        Action<string> OnMessage { get; set; }

        bool IsAvailable { get; }

        void Send(string message);
    }

    /// <summary>
    /// A server at a location such as ws://127.0.0.1:8181/path (wss with a Certificate).
    /// </summary>
    public class WebSocketServer
    {
        private readonly Uri location;
        private WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            this.location = new Uri(location);
        }

        public X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// config runs for each new connection, before its OnOpen.
        /// </summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            var secure = location.Scheme == "wss";
            server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(location.Host), location.Port, secure);
            if (secure)
            {
                server.SslConfiguration.ServerCertificate = Certificate;
            }
            server.AddWebSocketService(location.AbsolutePath, () => new Session(config));
            server.Start();
        }

        private class Session : WebSocketBehavior, IWebSocketConnection
        {
            private readonly Action<IWebSocketConnection> config;

            public Session(Action<IWebSocketConnection> config)
            {
                this.config = config;
            }

            Action IWebSocketConnection.OnOpen { get; set; }

            Action IWebSocketConnection.OnClose { get; set; }

            Action<string> IWebSocketConnection.OnMessage { get; set; }

            public bool IsAvailable
            {
                get { return State == WebSocketState.Open; }
            }

            void IWebSocketConnection.Send(string message)
            {
                Send(message);
            }

            protected override void OnOpen()
            {
                IWebSocketConnection connection = this;
                config(connection);
                connection.OnOpen?.Invoke();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                ((IWebSocketConnection)this).OnMessage?.Invoke(e.Data);
            }

            protected override void OnClose(CloseEventArgs e)
            {
                ((IWebSocketConnection)this).OnClose?.Invoke();
            }
        }
    }
}
