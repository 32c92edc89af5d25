/*
 * Client transfer over WebSocket built on websocket-sharp: the constructor creates the socket for
 * the given URL, and Connect attaches open, message and close handlers before opening the
 * connection. Open and close adjust CurrentNumberOfConnections and call OnConnect or OnDisConnect
 * with the URL as endpoint id, text frames go to OnReceiveMessage, and SendMessageImpl sends the
 * body as a text frame.
 */
using Newtonsoft.Json;
using System;
using WebSocketSharp;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
    public class ZXMessageTransWithWebSocketClient : ZXMessageTransfer
    {
        string location;
        WebSocket socketClient = null;
        public ZXMessageTransWithWebSocketClient(string location)
        {
            this.location = location;
            socketClient = new WebSocket(this.location);
        }
        public override void Close()
        {
            socketClient.Close();
        }

        public override void Connect()
        {
            // Handlers are attached before socketClient.Connect so the open event cannot be
            // missed.
            socketClient.OnOpen += (sender, e) =>
            {
                ZXConsole.Info(System.DateTime.Now.ToString() + "|客户端:和服务器:" + location + " 建立WebSock连接！");
                CurrentNumberOfConnections++;
                OnConnect(location);
            };

            socketClient.OnMessage += (sender, e) =>
            {
                string message = e.Data;
                // Uses the overload without an endpoint id, unlike the server transfers.
                OnReceiveMessage(message);
            };


            socketClient.OnClose += (sender, e) =>
            {
                ZXConsole.Info(System.DateTime.Now.ToString() + "|客户端:和服务器:" + location + " 断开WebSock连接！");
                CurrentNumberOfConnections--;
                OnDisConnect();

            };

            socketClient.Connect();
        }

        public override bool SendMessageImpl(ZXMessage message)
        {
            try
            {
                socketClient.Send(message.Body);
                return true;
            }
            catch (Exception e)
            {
                ZXConsole.Error(System.DateTime.Now.ToString()+"|SendMessageImpl exception:" + e.Message);
                return false;
            }
        }
    }
}
