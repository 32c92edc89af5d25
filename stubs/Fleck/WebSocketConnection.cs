// Fleck 的替身（NuGet 上没有 Fleck）：一个客户端连接，事件和发送交给 WebSocketSharp 的 WebSocketBehavior。
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        /// <summary>
        /// Send returns nothing in this stub, while Fleck's Send returns a Task. The interface also
        /// lacks Fleck's binary, error and ping members.
        /// </summary>
        void Send(string message);
    }

    public interface IWebSocketConnectionInfo
    {
        string ClientIpAddress { get; }
        int ClientPort { get; }
    }

    class WebSocketConnection : IWebSocketConnection, IWebSocketConnectionInfo
    {
        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = message => { };

        public IWebSocketConnectionInfo ConnectionInfo => this;
        public string ClientIpAddress { get; private set; }
        public int ClientPort { get; private set; }

        internal readonly Behavior Session;

        public WebSocketConnection()
        {
            Session = new Behavior(this);
        }

        public void Send(string message)
        {
            Session.SendText(message);
        }

        /// <summary>
        /// WebSocketSharp 每个连接一个 Behavior，事件转给连接
        /// </summary>
        internal class Behavior : WebSocketBehavior
        {
            private readonly WebSocketConnection connection;

            public Behavior(WebSocketConnection connection)
            {
                this.connection = connection;
            }

            protected override void OnOpen()
            {
                // 断开后 Context 不再可用，连接建立时记下对端地址
                connection.ClientIpAddress = Context.UserEndPoint.Address.ToString();
                connection.ClientPort = Context.UserEndPoint.Port;
                connection.OnOpen();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                connection.OnMessage(e.Data);
            }

            protected override void OnClose(CloseEventArgs e)
            {
                connection.OnClose();
            }

            public void SendText(string message)
            {
                Send(message);
            }
        }
    }
}
