// Fleck 的替身（NuGet 上没有 Fleck）：只实现 ZXMessageTransWithWebSocketServer 用到的成员，
// 监听、握手、收发都交给 WebSocketSharp-netstandard 的 WebSocketSharp.Server.WebSocketServer。
using System;
using System.Net;

namespace Fleck
{
    public class WebSocketServer : IDisposable
    {
        private readonly Uri location;
        private WebSocketSharp.Server.WebSocketServer server;

        /// <summary>
        /// Stored but never read here; in Fleck it makes the server resume listening after a listen
        /// error.
        /// </summary>
        public bool RestartAfterListenError { get; set; }

        public WebSocketServer(string location)
        {
            this.location = new Uri(location);
        }

        /// <summary>
        /// 开始监听，每个新连接先交给 config 绑定 OnOpen/OnClose/OnMessage
        /// </summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            var address = location.Host == "0.0.0.0" ? IPAddress.Any : IPAddress.Parse(location.Host);
            server = new WebSocketSharp.Server.WebSocketServer(address, location.Port);
            server.AddWebSocketService(location.AbsolutePath, () =>
            {
                var connection = new WebSocketConnection();
                config(connection);
                return connection.Session;
            });
            server.Start();
        }

        public void Dispose()
        {
            server?.Stop();
            server = null;
        }
    }
}
