/*
 * Wraps UnixSocksServerHelper as a ZXMessageTransfer. Connect creates and starts the helper on a
 * background task, with callbacks that track each client socket in clientsDict under a key built
 * from the socket's hash code, adjust CurrentNumberOfConnections and pass that key as endpoint id
 * with each received message. SendMessageImpl broadcasts the zero-terminated body to every tracked
 * client.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{

    public class ZXMessageTransWithUnixSocksServer : ZXMessageTransfer
    {
        string serverLocation;
        UnixSocksServerHelper socketServer = null;
        ConcurrentDictionary<string, Socket> clientsDict = new ConcurrentDictionary<string, Socket>();
        public ZXMessageTransWithUnixSocksServer(string serverLocation)
        {
            this.serverLocation = serverLocation;
        }

        public override void Close()
        {
            socketServer?.Stop();
        }

        public override void Connect()
        {
            Task.Factory.StartNew(() =>
            {
                // An empty location leaves this transfer without a server.
                if (string.IsNullOrEmpty(serverLocation))
                {
                    return;
                }
                socketServer = new UnixSocksServerHelper(serverLocation);
                socketServer.Start((socket) =>
                {
                    // The same socket object yields the same key in all three callbacks, which
                    // ties its open, close and messages together.
                    string key = socket.GetHashCode().ToString();
                    ZXConsole.Info(System.DateTime.Now.ToString()  + "|服务器:和客户端:" + key + " 建立连接！");
                    CurrentNumberOfConnections++;
                    clientsDict.TryAdd(key, socket);
                    OnConnect(key);
                }, (socket) =>
                {
                    string key = socket.GetHashCode().ToString();
                    ZXConsole.Info(System.DateTime.Now.ToString() + "|服务器:和客户端:" + key + " 断开连接！");
                    CurrentNumberOfConnections--;
                    if (clientsDict.ContainsKey(key))
                    {
                        clientsDict.TryRemove(key, out _);
                    }
                }, (socket,content) =>
                {
                    string key = socket.GetHashCode().ToString() ;
                    OnReceiveMessage(key, content);
                });
            });
        }


        public override bool SendMessageImpl(ZXMessage message)
        {
            try
            {
                if (clientsDict.IsEmpty)
                {
                    return false;
                }
                // Endpointid is not consulted, so every client gets the message; an exception on
                // one socket ends the loop and returns false.
                foreach (var item in clientsDict)
                {
                    // The body is encoded again for each client, with a trailing zero byte as
                    // message terminator.
                    item.Value?.Send(Encoding.UTF8.GetBytes(message.Body + '\0'));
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
