/*
 * Process-wide entry point for messaging. A single instance owns a ZXMessageTransfersCluster and
 * forwards most operations to it: registering and closing transfers, sending to a message's
 * target, to a named transfer, to an endpoint or to all, and adding responsers for received
 * messages. The Start methods create a transfer of a given type through reflection and register it
 * under an id built from the type name and its first constructor argument, which callers then use
 * with Send or UnRegist.
 */
using System;
using System.IO.Pipes;
using ZXCommonUtils.Log;

namespace ZXMessageCenterNS
{
    public class ZXMessageCenter
    {
        /// <summary>
        /// Built by the static initializer, so the private constructor and its transfer cluster
        /// exist before any caller reads Instance.
        /// </summary>
        private static ZXMessageCenter _instance = new ZXMessageCenter();
        public static ZXMessageCenter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ZXMessageCenter();
                }
                return _instance;
            }
        }

        ZXMessageTransfersCluster transfersCluster = new ZXMessageTransfersCluster();

        private ZXMessageCenter()
        {
            registTransfers();
        }

        void registTransfers()
        {
        }
  

        internal void ReceiveMessage(ZXMessage message)
        {
            transfersCluster.ReceiveMessage(message);
        }


        public void Send(ZXMessage msg)
        {
            transfersCluster.SendMessage(msg);
        }

        public void SendToAll(string messageBody)
        {
            transfersCluster.SendMessageToAll(messageBody);
        }
        /// <summary>
        /// 根据名称发送消息
        /// </summary>
        /// <param name="transferid"></param>
        /// <param name="messageBody"></param>
        public void Send(string transferid, string messageBody)
        {
            transfersCluster.SendMessage(transferid, messageBody);
        }
        /// <summary>
        /// 专门使用终端来发送
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="messageBody"></param>
        public void SendToEndPoint(string endpoint,string messageBody)
        {
            transfersCluster.SendToEndPoint(endpoint, messageBody);
        }

        /// <summary>
        /// Sets the shared ZXConsole level, so it affects all logging, not just this instance;
        /// defaults to ZXLogLevel.ALL.
        /// </summary>
        public static void EnableConsoleLog(int logLevel = ZXLogLevel.ALL)
        {
            ZXConsole.LogLevel = logLevel;
        }

        public void Regist(string transferID,ZXMessageTransfer transfer)
        {
            transfersCluster.Regist(transferID, transfer);
        }

        /// <summary>
        /// Each Start method passes its single string to the transfer's one-string constructor and
        /// returns the resulting id.
        /// </summary>
        public string StartPipeServer(string pipeServerName)
        {
            return this.RegistTransfer<ZXMessageTransWithPipeServer>(pipeServerName);
        }

        public string StartPipeClient(string pipeName)
        {
            return this.RegistTransfer<ZXMessageTransWithPipeClient>(pipeName);
        }

        public string StartWebSocketServer(string websocketLocation)
        {
            return this.RegistTransfer<ZXMessageTransWithWebSocketServer>(websocketLocation);
        }

        public string StartWebSocketClient(string websocketLocation)
        {
            return this.RegistTransfer<ZXMessageTransWithWebSocketClient>(websocketLocation);
        }


        public string StartUnixSocksServer(string serverLocation)
        {
            return this.RegistTransfer<ZXMessageTransWithUnixSocksServer>(serverLocation);
        }

        public string StartUnixSocksClient(string serverLocation)
        {
            return this.RegistTransfer<ZXMessageTransWithUnixSocksClient>(serverLocation);
        }

        public string RegistTransfer<T>(params object[] args) where T: ZXMessageTransfer
        {
            try
            {
                // Activator picks the public constructor whose parameters match args, so their
                // count and types must fit T. Example:
                // RegistTransfer<ZXMessageTransWithPipeServerAndClient>("a", "b") calls the
                // two-string constructor and yields the id
                // "ZXMessageTransWithPipeServerAndClient-a".
                T transfer = (T)Activator.CreateInstance(typeof(T), args);
                // Only the first argument enters the id, so two transfers of the same type and
                // first argument get the same id. Example: StartPipeServer("demo") returns
                // "ZXMessageTransWithPipeServer-demo"; with no arguments at all, args[0] throws
                // and the exception is logged and rethrown.
                var transferid = transfer.GetType().Name + "-" + args[0]?.ToString();
                transfersCluster.Regist(transferid, transfer);
                return transferid;
            }
            catch (Exception e)
            {
                ZXConsole.Error("StartTransfer<T> Exceptionx:" + e.Message);
                throw e;
            }
        }

        public void AddListener(Action<ZXMessage> action)
        {
            var responser = new ZXMessageNoremalResponser();
            responser.ReceiveMessageAction = action;
            transfersCluster.AddResponser(responser);
        }

        public void AddListener(string from, Action<ZXMessage> action)
        {
            var responser = new ZXMessageNoremalResponser();
            responser.Filter = (msg) => {
                // Matches only when From equals the given string exactly, with ordinal comparison.
                return msg.From.Equals(from);
            };
            responser.ReceiveMessageAction = action;
            transfersCluster.AddResponser(responser);
        }

        public void AddListener(Func<ZXMessage,bool> filterCondition, Action<ZXMessage> action)
        {
            var responser = new ZXMessageNoremalResponser();
            responser.Filter = filterCondition;
            responser.ReceiveMessageAction = action;
            transfersCluster.AddResponser(responser);
        }

        public void AddResponser(ZXMessageResponser responser)
        {
            transfersCluster.AddResponser(responser);
        }

        public  void UnRegist(string transferID,ZXMessageTransfer transfer)
        {
            transfersCluster.CloseTransfer(transferID);

        }

        /// <summary>
        /// 应该是程序结束退出前调用
        /// </summary>
        public void CloseAllTransfer()
        {
            transfersCluster.CloseAll();
        }
    }
}
