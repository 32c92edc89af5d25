/*
 * WebSocket server transfer built on Fleck. The constructor creates the server for the location
 * and lets it restart its listener after a listen error; Connect starts it and configures each
 * incoming connection. Every connection is keyed by client IP and port, added to
 * websocketClientDict on open and removed on close, with CurrentNumberOfConnections following;
 * received text goes to OnReceiveMessage with that key as endpoint id. SendMessageImpl sends the
 * body to all stored connections.
 */
using Fleck;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
    public class ZXMessageTransWithWebSocketServer : ZXMessageTransfer
    {
        string location = "";
        WebSocketServer websocketServer = null;
        ConcurrentDictionary<string, IWebSocketConnection> websocketClientDict = new ConcurrentDictionary<string, IWebSocketConnection>();

        public ZXMessageTransWithWebSocketServer(string location)
        {
            this.location = location;
            websocketServer = new WebSocketServer(this.location);
            websocketServer.RestartAfterListenError = true;
        }
        public override void Close()
        {
            websocketServer?.Dispose();
        }

        public override void Connect()
        {
            websocketServer.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    // The key is the client IP and port joined by a colon, rebuilt the same way in
                    // the close and message handlers so all three refer to the same dictionary
                    // entry.
                    string key = string.Concat(socket.ConnectionInfo.ClientIpAddress, ":", socket.ConnectionInfo.ClientPort.ToString());
                    ZXConsole.Info(System.DateTime.Now.ToString()  + "|服务器:和客户端:" + key + " 建立WebSock连接！");
                    CurrentNumberOfConnections++;
                    websocketClientDict.TryAdd(key, socket);
                    OnConnect(key);

                };
                socket.OnClose = () =>
                {
                    string key = string.Concat(socket.ConnectionInfo.ClientIpAddress, ":", socket.ConnectionInfo.ClientPort.ToString());
                    ZXConsole.Info(System.DateTime.Now.ToString()  + "|服务器:和客户端:" + key + " 断开WebSock连接！");
                    CurrentNumberOfConnections--;
                    if (websocketClientDict.ContainsKey(key))
                    {
                        websocketClientDict.TryRemove(key, out _);
                    }

                };
                socket.OnMessage = message =>
                {
                    string key = string.Concat(socket.ConnectionInfo.ClientIpAddress, ":", socket.ConnectionInfo.ClientPort.ToString());
                    OnReceiveMessage(key, message);
                };

            }
            );
        }

        public override bool SendMessageImpl(ZXMessage message)
        {
            try
            {
                // Endpointid is ignored; with no clients the loop does nothing and true is still
                // returned.
                foreach (var item in websocketClientDict)
                {
                    item.Value?.Send(message.Body);
                }
                return true;
            }
            catch (Exception e)
            {
                ZXConsole.Error("SendMessageImpl Exception：" + e.Message);
                return false;
            }
        }
    }
}
