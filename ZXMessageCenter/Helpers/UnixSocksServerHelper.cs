/*
 * Provides Unix domain socket plumbing: UnixEndPoint converts a filesystem path to and from the
 * raw socket address form, and UnixSocksServerHelper binds a stream socket to that path and serves
 * clients. Start stores three callbacks, removes any existing socket file, binds, listens and
 * launches a background accept loop. Each accepted client gets onOpen on the accept thread and
 * then its own task, which reads through ZXMessageTransfer.WhileRead, passes message text to
 * onMessage and reports a zero-byte read through onClose. Stop disposes the listening socket,
 * which makes the blocked Accept fail and ends the accept loop.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
     /// <summary>
     /// Endpoint for Unix sockets identified only by a path; equality and hashing both use that
     /// path, so two endpoints with the same path are interchangeable.
     /// </summary>
     class UnixEndPoint : System.Net.EndPoint
    {
        string filename { get; set; }

        public UnixEndPoint(string filename)
        {
            if (filename == null) throw new ArgumentNullException("filename");
            this.filename = filename;
        }

        public override AddressFamily AddressFamily { get { return AddressFamily.Unix; } }

        public override System.Net.EndPoint Create(System.Net.SocketAddress socketAddress)
        {

            // A size of 2 means only the address-family field is present, as for an unnamed
            // socket, and this becomes an endpoint with an empty path.
            if (socketAddress.Size == 2)
            {
                var endPoint = new UnixEndPoint("a");
                endPoint.filename = "";
                return endPoint;
            }
            else
            {
                // Copies the bytes after the two-byte family field and stops at the first zero
                // byte. Example: Size 7 holding "abc", a zero and one more byte gives size 5, the
                // loop stops at i = 3, and the name is "abc".
                var size = socketAddress.Size - 2;
                var address = new byte[size];
                for (var i = 0; i < address.Length; i++)
                {
                    address[i] = socketAddress[i + 2];
                    if (address[i] == 0)
                    {
                        size = i;
                        break;
                    }
                }
                var name = Encoding.UTF8.GetString(address, 0, size);
                return new UnixEndPoint(name);
            }
        }
        public override System.Net.SocketAddress Serialize()
        {
            // Lays out the family field, the UTF-8 path bytes and one terminating zero; for "abc"
            // that is 2 + 3 + 1 = 6 bytes, which Create reads back as the same path.
            var bytes = Encoding.UTF8.GetBytes(filename);
            var result = new System.Net.SocketAddress(AddressFamily, 2 + bytes.Length + 1);
            for (var i = 0; i < bytes.Length; i++)
                result[2 + i] = bytes[i];
            result[2 + bytes.Length] = 0;
            return result;
        }

        public override string ToString()
        {
            return filename;
        }

        public override int GetHashCode()
        {
            return filename.GetHashCode();
        }

        public override bool Equals(object o)
        {
            var other = o as UnixEndPoint;
            if (other == null) return false;
            return other.filename == filename;
        }
    }

    internal class UnixSocksServerHelper
    {
        const int BUFFERSIZE = 4096;
        string location;
        Socket serverSocket = null;
        Action<Socket> onOpen = null;
        Action<Socket> onClose = null;
        Action<Socket, string> onMessage = null;

        public UnixSocksServerHelper(string location)
        {
            this.location = location;
        }

        public void Start(Action<Socket> onOpen, Action<Socket> onClose, Action<Socket, string> onMessage)
        {
            this.onOpen = onOpen;
            this.onClose = onClose;
            this.onMessage = onMessage;

            // An existing file at the path, such as one left by an earlier run, would make Bind
            // fail, so it is removed first.
            if (File.Exists(location))
            {
                File.Delete(location);
            }
            serverSocket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            var endPoint = new UnixEndPoint(location);
            serverSocket.Bind(endPoint);
            serverSocket.Listen(10);
            listenForClients();
        }

        public void Stop()
        {
            if (serverSocket?.Connected == true) serverSocket.Disconnect(true); //监听中的套接字没有连接，Disconnect 会抛异常
            serverSocket?.Dispose();
        }

        void listenForClients()
        {
            Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        // Blocks until a client connects; onOpen runs before the receive task
                        // starts, so the client is registered before any of its messages arrive.
                        Socket clientSocket = serverSocket.Accept();
                        if (onOpen != null)
                        {
                            onOpen(clientSocket);
                        }
                        Task.Factory.StartNew(() =>
                        {
                            RecieveMessage(clientSocket);
                        });
                    }
                    catch (Exception e)
                    {
                        // Any exception, including the one raised after Stop disposes the
                        // listening socket, ends this loop; accepting again needs a new Start.
                        ZXConsole.Error(e.Message);
                        return;
                    }
                }
            });
        }

        //监听消息线程
        void RecieveMessage(Socket clientSocket)
        {
            try
            {
                // The first delegate fills the buffer that WhileRead supplies and returns the byte
                // count; the second receives each message text that WhileRead produces.
                ZXMessageTransfer.WhileRead(async (recvByte) =>
                {
                    int receiveNumber = await clientSocket.ReceiveAsync(new ArraySegment<byte>(recvByte), SocketFlags.None);
                    // onClose fires inside the read delegate, before the zero count is returned to
                    // WhileRead.
                    if (receiveNumber == 0) onClose?.Invoke(clientSocket); //客户端断开
                    return receiveNumber;
                }, (message) =>
                {
                    onMessage(clientSocket, message);
                });
            }
            catch (Exception e)
            {
                ZXConsole.Error(e.Message);
            }
            finally
            {
            }
        }
    }
    
}
