/*
 * Base for a message channel: outgoing messages are queued on a looper and sent one at a time
 * through a subclass's SendMessageImpl, while incoming text is wrapped as a ZXMessage and handed
 * to ZXMessageCenter. A subclass implements Connect, Close and SendMessageImpl, and reports its
 * events through OnConnect, OnDisConnect and OnReceiveMessage, which post notifications or forward
 * messages. The send loop compares each message's To with TransferID at send time, so only
 * messages addressed to this channel's id are sent. WhileRead is a static helper that turns a byte
 * stream into NUL-separated text messages.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZXCommonUtils.Log;
using ZXCommonUtils.Normal;

namespace ZXMessageCenterNS
{
    public abstract class ZXMessageTransfer
    {
        /// <summary>
        /// Backing count of open connections; write it through CurrentNumberOfConnections so
        /// IsConnected is recomputed, e.g. 2 gives true and 0 gives false.
        /// </summary>
        protected int currentNumberOfConnections;

        public string TransferID { get; private set; }
        public bool IsConnected { get; protected set; }
        protected int CurrentNumberOfConnections
        {
            get => currentNumberOfConnections;
            set
            {
                currentNumberOfConnections = value;
                IsConnected = currentNumberOfConnections > 0;
            }
        }

        /// <summary>
        /// Outgoing queue shared by SendMessage, which fills it, and the callback installed in
        /// StartMessageLoop, which drains it.
        /// </summary>
        private ZXLooper<ZXMessage> looper = new ZXLooper<ZXMessage>(256);

        public abstract void Connect();
        public abstract void Close();
        /// <summary>
        /// Does the actual transport write; returning false makes the loop log a warning and pass
        /// false back to the looper.
        /// </summary>
        public abstract bool SendMessageImpl(ZXMessage message);

        public virtual void SetTransferID(string id)
        {
            TransferID = id;
        }

        /// <summary>
        /// Only queues the message; nothing is sent until StartMessageLoop has installed the
        /// consumer.
        /// </summary>
        public virtual void SendMessage(ZXMessage message)
        {
            looper.AppendMessage(message);
        }

        /// <summary>
        /// 启动发送循环
        /// </summary>
        public virtual void StartMessageLoop()
        {
            // Callback run by the looper for each queued message; its bool result is what the
            // looper receives for that message.
            looper.StartLoop((msg) =>
            {
                var body = msg.Body;
                // An empty body is only warned about and is still sent.
                if (string.IsNullOrEmpty(body))
                {
                    ZXConsole.Warn($"Message body is empty");
                }
                // Messages addressed to any other id are not sent and yield false.
                if (msg.To.Equals(TransferID))
                {
                    // Serialization happens only when the LOG bit is set in LogLevel, so nothing
                    // is formatted otherwise.
                    if ((ZXConsole.LogLevel & ZXLogLevel.LOG) > 0)
                    {
                        var str = JsonConvert.SerializeObject(msg.ToString(), Formatting.Indented);
                        ZXConsole.Log($"→ [{this.GetType().Name}] Send: {str}");
                    }
                    var ret = SendMessageImpl(msg);
                    if (ret == false)
                    {
                        ZXConsole.Warn($"Send message fail: " + msg.ToString());
                    }
                    return ret;
                }
                return false;
            });
        }

        /// <summary>
        /// 客户端连接事件
        /// </summary>
        public virtual void OnConnect(string endpointid)
        {
            ZXNotifyCenter.DefaultCenter.Notify(ZXNotifyIdentify.CLIENT_CONNECTED, new JObject { { "endpointid", endpointid }, { "transferid", TransferID } });
            // The looper is flushed only after listeners have been notified of the connection.
            looper.Flush();
        }

        public virtual void OnDisConnect()
        {
            ZXNotifyCenter.DefaultCenter.Notify(ZXNotifyIdentify.CLIENT_DISCONNECTED, new JObject { { "transferid", TransferID } });
        }

        public virtual void OnReceiveMessage(string messageBody)
        {
            // For transports without per-client ids; the endpoint id becomes the empty string.
            OnReceiveMessage("", messageBody);
        }

        /// <summary>
        /// 通知消息中枢接收消息
        /// </summary>
        public virtual void OnReceiveMessage(string endpointid, string messageBody)
        {
            // Incoming message with this channel's id as selfid and SELF_CLIENT as remoteid,
            // tagged with the endpoint it came from.
            var message = new ZXMessage(selfid: TransferID, remoteid: ZXMessageTransferIdentify.SELF_CLIENT, body: messageBody) { Endpointid = endpointid };
            if ((ZXConsole.LogLevel & ZXLogLevel.LOG) > 0)
            {
                ZXConsole.Log(message.ToString());
            }
            ZXMessageCenter.Instance.ReceiveMessage(message);
        }

        #region 静态方法
        static Random rd = new Random();
        /// <summary>
        /// 生成endpointid
        /// </summary>
        public static string CreateAnEndpointid()
        {
            // Current time formatted by the pattern, followed by a random number from 11 to 98,
            // since Next excludes its upper bound.
            return DateTime.Now.ToString("HHmmss00FF") + rd.Next(11, 99);
        }

        /// <summary>
        /// 循环读取数据
        /// </summary>
        public static async void WhileRead(Func<byte[], Task<int>> receive, Action<string> onMessage)
        {
            // Runs until receive returns 0 or less or throws; as an async void method, the caller
            // cannot await it and does not see its exceptions.
            int BUFFERSIZE = 4096;
            byte[] recvByte = new byte[BUFFERSIZE];
            char[] recvChars = new char[Encoding.UTF8.GetMaxCharCount(BUFFERSIZE)];
            Decoder decoder = Encoding.UTF8.GetDecoder(); //块尾被截断的多字节字符留到下一块再转换
            StringBuilder combinedSb = new StringBuilder();

            while (true)
            {
                try
                {
                    // Zeroing lets the last-byte test below tell a filled buffer from bytes left
                    // over by an earlier read.
                    Array.Clear(recvByte, 0, BUFFERSIZE);
                    int rcvLength = await receive(recvByte); //接收消息
                    if (rcvLength > 0)
                    {
                        var charCount = decoder.GetChars(recvByte, 0, rcvLength, recvChars, 0); //转换为字符串
                        combinedSb.Append(recvChars, 0, charCount);
                        // A full 4096-byte read that ends in a nonzero byte is taken as a message
                        // cut midway, so text keeps accumulating; a shorter read, or one ending in
                        // NUL, ends the batch.
                        if (rcvLength == BUFFERSIZE && recvByte[BUFFERSIZE - 1] != 0) continue; //如果未接收完成，继续接收

                        // NUL separates messages: "a\0b\0" trims to "a\0b" and yields "a" and "b";
                        // empty pieces from consecutive NULs are skipped.
                        var stringSplit = combinedSb.ToString().TrimEnd('\0').Split('\0');
                        combinedSb.Clear();
                        foreach (var item in stringSplit)
                        {
                            if (!string.IsNullOrEmpty(item)) onMessage(item);
                        }
                        continue;
                    }
                    break;
                }
                catch (Exception e)
                {
                    // On any exception, partial text is dropped and reading stops for good.
                    combinedSb.Clear();
                    ZXConsole.Error("WhileRead Exception：" + e.Message);
                    break;
                }
            }
        }
        #endregion
    }
}
