/*
 * Uses two named pipes, each in one direction: a client pipe named clientPipeName for sending and
 * a server pipe named serverPipeName for receiving. Connect starts two independent background
 * tasks, one that connects the client pipe with a 30-second timeout and sets IsConnected, and one
 * that loops forever creating a server instance, waiting for a peer and reading its messages into
 * OnReceiveMessage. The receiving loop serves one peer at a time and creates the next instance
 * only after WhileRead returns. SendMessageImpl writes only to the client pipe.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
    public class ZXMessageTransWithPipeServerAndClient : ZXMessageTransfer
    {
        string clientPipeName = "";
        string serverPipeName = "";
        NamedPipeClientStream pipeClient = null;
        NamedPipeServerStream pipeServer = null;
        public ZXMessageTransWithPipeServerAndClient(string clientPipeName, string serverPipeName)
        {
            this.clientPipeName = clientPipeName;
            this.serverPipeName = serverPipeName;
        }

        public override void Close()
        {
            pipeClient?.Dispose();
            if (pipeServer?.IsConnected == true) pipeServer.Disconnect(); //还在等客户端时 Disconnect 会抛异常
            pipeServer?.Dispose();
        }

        public override void Connect()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    pipeClient = new NamedPipeClientStream(".", clientPipeName, PipeDirection.InOut, PipeOptions.None);
                    ZXConsole.Info("Connecting to server...");
                    pipeClient.Connect(30000);
                    // IsConnected is set here and nowhere else in this class; the receiving side
                    // leaves it unchanged.
                    IsConnected = true;
                    ZXConsole.Info("Connected.");
                }
                catch (Exception e)
                {
                    ZXConsole.Error("Connecting ex:" + e.Message);
                }
            });

            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // At most three server instances of this name may exist at once, while this
                    // loop keeps only one of them waiting.
                    pipeServer = new NamedPipeServerStream(serverPipeName, PipeDirection.InOut, 3, System.IO.Pipes.PipeTransmissionMode.Message, PipeOptions.None);
                    var server = pipeServer; //下一轮 pipeServer 换成新的等待实例，这个连接读自己的管道
                    pipeServer.WaitForConnection();
                    try
                    {
                        ZXMessageTransfer.WhileRead(async (recvByte) =>
                        {
                            int receiveNumber = await server.ReadAsync(recvByte,0,recvByte.Length);
                            if (receiveNumber == 0) server.Dispose(); //客户端断开，释放这个管道实例
                            return receiveNumber;
                        }, OnReceiveMessage);
                        ZXConsole.Info("DisConnected.");
                    }
                    catch (Exception e)
                    {
                        ZXConsole.Error("ReceiveMessage ex:" + e.Message);
                        ZXConsole.Error("DisConnected.");
                    }
                }
            });
        }

        public override bool SendMessageImpl(ZXMessage message)
        {
            try
            {
                var dataBytes = Encoding.UTF8.GetBytes(message.Body);
                // Outgoing data never uses the server pipe, only the client connection made in
                // Connect.
                pipeClient?.Write(dataBytes, 0 , dataBytes.Length);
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
