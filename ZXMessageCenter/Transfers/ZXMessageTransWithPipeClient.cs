/*
 * Connects to a named pipe on the local machine and exchanges UTF-8 text over it as a
 * ZXMessageTransfer. Connect creates the stream at once but connects on a background task with a
 * 30-second timeout, then counts the connection, reports it through OnConnect and reads through
 * WhileRead, handing each message to OnReceiveMessage. SendMessageImpl writes the raw body bytes
 * to the same stream, and Close disposes it.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
    public class ZXMessageTransWithPipeClient : ZXMessageTransfer
    {
        const int BUFFERSIZE = 4096;
        string pipeName = "";
        NamedPipeClientStream clientStream = null;
        bool isClose = false;

        public ZXMessageTransWithPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public override void Close()
        {
            isClose = true;
            ZXConsole.WriteLine("ZXMessageTransWithPipeClient Close");
            clientStream.Dispose();
        }

        public override void Connect()
        {
            clientStream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            Task.Run(() =>
            {
                // A fresh endpoint id is made for this connection and passed to OnConnect.
                var endpoint = CreateAnEndpointid();
                try
                {
                    ZXConsole.WriteLine("Connecting to server.");
                    // Throws after 30000 ms without a server; the catch only logs, so no retry
                    // follows.
                    clientStream.Connect(30000);
                    ZXConsole.WriteLine("Connected to server.");
                    CurrentNumberOfConnections++;
                    OnConnect(endpoint);
                    ZXMessageTransfer.WhileRead(async (recvByte) =>
                    {
                        return await clientStream.ReadAsync(recvByte,0,recvByte.Length);
                    }, OnReceiveMessage);
                }
                catch (Exception e)
                {
                    ZXConsole.Error(e.Message);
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
                    ZXConsole.Error("ZXMessageTransWithPipeClient SendMessageImpl : IsConnected = false");
                    return false;
                }
                // The body goes out with no delimiter or length prefix.
                var dataBytes = Encoding.UTF8.GetBytes(message.Body);
                clientStream.Write(dataBytes, 0, dataBytes.Length);
                return true;
            }
            catch (Exception e)
            {
                ZXConsole.Error("ZXMessageTransWithPipeClient SendMessageImpl Exception:"+e.Message);
                return false;
            }
        }
    }
}
