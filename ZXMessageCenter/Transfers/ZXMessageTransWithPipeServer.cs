/*
 * Serves any number of clients under one pipe name, each on its own server stream instance.
 * listenForConnection creates an instance and stores it under a fresh endpoint id before waiting;
 * once a client connects it starts the next waiting instance and then reads from the connected
 * one, forwarding messages to OnReceiveMessage. serverStreamDict is shared by the read tasks,
 * SendMessageImpl and Close, and holds waiting and connected instances alike. A zero-byte read
 * removes and disposes that client's instance.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
    public class ZXMessageTransWithPipeServer : ZXMessageTransfer
    {
        const int BUFFERSIZE = 4096;
        string serverPipeName = "";

        ConcurrentDictionary<string, NamedPipeServerStream> serverStreamDict = new ConcurrentDictionary<string, NamedPipeServerStream>();

        public ZXMessageTransWithPipeServer(string serverPipeName)
        {
            this.serverPipeName = serverPipeName;
        }


        public override void Connect()
        {
            try
            {
                listenForConnection();
            }
            catch (Exception e)
            {
                ZXConsole.WriteLine("Connect Exception:" + e.Message);
                throw;
            }
        }

       

        void listenForConnection()
        {
            // -1 is the unlimited instance count, so each new client can get its own instance. The
            // stream is built before Task.Run, so on the first call a failure here reaches
            // Connect, which logs and rethrows; later calls run inside a task and are only logged.
            var serverStream = new NamedPipeServerStream(serverPipeName, PipeDirection.InOut, -1, System.IO.Pipes.PipeTransmissionMode.Message, PipeOptions.Asynchronous);
            Task.Run(() =>
            {
                var endpoint = CreateAnEndpointid();
                try
                {
                    ZXConsole.WriteLine("Waiting for connect.");
                    serverStreamDict.TryAdd(endpoint, serverStream);
                    serverStream.WaitForConnection();
                    CurrentNumberOfConnections++;
                    ZXConsole.WriteLine("Client connected.");
                    OnConnect(endpoint);
                    // Opening the next waiting instance before reading keeps a pipe ready for the
                    // next client while this one is served; each connection thus chains one
                    // further listener.
                    listenForConnection();

                    ZXMessageTransfer.WhileRead(async (recvByte) =>
                    {
                        int receiveNumber = await serverStream.ReadAsync(recvByte, 0, recvByte.Length);
                        // TryRemove succeeds only once per endpoint, so the instance is disposed a
                        // single time even if another zero-byte read follows.
                        if (receiveNumber == 0 && serverStreamDict.TryRemove(endpoint, out _)) serverStream.Dispose(); //客户端断开
                        return receiveNumber;
                    }, OnReceiveMessage);

                }
                catch (Exception e)
                {
                    ZXConsole.Error("ZXMessageTransWithPipeServer listenForConnection:" + e.Message);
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
                if (serverStreamDict.Count <= 0)
                {
                    return false;
                }
                var dataBytes = Encoding.UTF8.GetBytes(message.Body);
                var written = false; //等待连接的管道也在字典里，只有真的写出去才算成功
                foreach (var item in serverStreamDict)
                {
                    var tmpStream = item.Value;
                    // A non-empty Endpointid targets just the instance with that key; an empty one
                    // broadcasts. Example: with two connected clients and Endpointid "", both are
                    // written and true is returned, while an id naming only the waiting instance
                    // writes nothing and returns false.
                    if (!string.IsNullOrEmpty(message.Endpointid))
                    {
                        if (!message.Endpointid.Equals(item.Key))
                        {
                            tmpStream = null;
                        }
                    }
                    if (tmpStream?.IsConnected == true)
                    {
                        tmpStream?.Write(dataBytes, 0, dataBytes.Length);
                        written = true;
                    }
                }

                return written;
            }
            catch (Exception e)
            {
                // A write failure on one stream stops the loop, so later clients are skipped and
                // false is returned even if earlier writes went through.
                ZXConsole.Error("ZXMessageTransWithPipeServer SendMessageImpl:" + e.Message);
                return false;
            }
        }

        public override void Close()
        {
            ZXConsole.WriteLine("ZXMessageTransWithPipeServer Close");
            foreach (var item in serverStreamDict)
            {
                // Only connected instances are disconnected first; the waiting instance is just
                // disposed.
                if (item.Value.IsConnected)
                {
                    item.Value.Disconnect();
                }
                item.Value.Dispose();
            }
        }
    }
}
