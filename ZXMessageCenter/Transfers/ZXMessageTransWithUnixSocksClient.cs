/*
 * Connects to a Unix domain socket server at a filesystem path and exchanges zero-terminated UTF-8
 * text. Connect works on a background task: an empty path skips connecting altogether, otherwise
 * the socket connects, the connection is counted, OnConnect receives the path as endpoint id, and
 * WhileRead feeds incoming data to OnReceiveMessage. SendMessageImpl appends the zero terminator
 * and sends over the same socket; Close disconnects and disposes it.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
    public class ZXMessageTransWithUnixSocksClient : ZXMessageTransfer
    {
        const int BUFFERSIZE = 4096;
        string serverLocation;
        Socket socket = null;
        public ZXMessageTransWithUnixSocksClient(string serverLocation)
        {
            this.serverLocation = serverLocation;
        }

        public override void Close()
        {
            ZXConsole.Info("ZXMessageTransWithUnixSocksClient Close socket.");
            if (socket?.Connected == true) socket.Disconnect(true); //没连上或已断开时 Disconnect 会抛异常
            socket?.Dispose();
        }

        public override void Connect()
        {
            Task.Factory.StartNew(() =>
            {
                if (string.IsNullOrEmpty(serverLocation))
                {
                    return;
                }
                try
                {
                    ZXConsole.Info("Connecting to server.");
                    socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                    var endPoint = new UnixEndPoint(serverLocation);
                    // If nothing listens at the path this throws and the catch only logs, so no
                    // retry follows.
                    socket.Connect(endPoint);
                    ZXConsole.Info("Connected to server.");
                    CurrentNumberOfConnections++;
                    OnConnect(serverLocation);
                    ZXMessageTransfer.WhileRead(async (recvByte) =>
                    {
                        return await socket.ReceiveAsync(new ArraySegment<byte>(recvByte), SocketFlags.None);
                    }, OnReceiveMessage);
                }
                catch (Exception e)
                {
                    ZXConsole.Error("ZXMessageTransWithUnixSocksClient Connect:" + e.Message);
                }
                finally
                {
                }
            });   
        }


        public override bool SendMessageImpl(ZXMessage message)
        {
            try
            {
                if (!IsConnected)
                {
                    return false;
                }
                // The trailing zero marks the end of each message, the same framing the Unix
                // socket server transfer uses when it sends. Example: body "hi" goes out as three
                // bytes.
                var deliver = Encoding.UTF8.GetBytes(message.Body+'\0');
                var sendStatus = socket.Send(deliver);
                // On a negative count the transfer reports a disconnect and blocks the caller for
                // one second before returning false.
                if (sendStatus < 0)
                {
                    OnDisConnect();
                    Task.Delay(1000).Wait();
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                ZXConsole.Error("ZXMessageTransWithUnixSocksClient SendMessageImpl Exception:" + e.Message);
                return false;
            }

        }

    }
}
