/*
 * Routes messages between the application and every registered channel. SendMessage queues a
 * message on the cluster's own looper, whose callback looks up the ZXMessageTransfer keyed by the
 * message's To and queues the message on that channel. Broadcast and endpoint sends skip the
 * cluster queue and queue directly on each channel. Regist configures, connects and starts a
 * channel before adding it to the shared dictionary, and a CLIENT_DISCONNECTED notification closes
 * and removes it. Incoming messages are fanned out to every registered responser on separate
 * tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ZXCommonUtils.Log;
using ZXCommonUtils.Normal;

namespace ZXMessageCenterNS
{
    /// <summary>
    /// 通道集中器
    /// </summary>
    class ZXMessageTransfersCluster : IZXMessageSender, IZXMessageReceiver
    {
        /// <summary>
        /// Queue with default capacity whose consumer is set in the constructor, so routing starts
        /// as soon as the cluster exists.
        /// </summary>
        private ZXLooper<ZXMessage> looper = new ZXLooper<ZXMessage>();
        /// <summary>
        /// Channels keyed by transfer id; the key and the channel's TransferID are the same string,
        /// set in Regist.
        /// </summary>
        private ConcurrentDictionary<string, ZXMessageTransfer> transferDict = new ConcurrentDictionary<string, ZXMessageTransfer>();
        /// <summary>
        /// Responsers in registration order; nothing removes them.
        /// </summary>
        private ConcurrentQueue<ZXMessageResponser> responserList = new ConcurrentQueue<ZXMessageResponser>();

        public ZXMessageTransfersCluster()
        {
            // Both handlers receive the JObject built by a channel's OnConnect or OnDisConnect.
            ZXNotifyCenter.DefaultCenter.AddObserver(ZXNotifyIdentify.CLIENT_CONNECTED, ClientConnected);
            ZXNotifyCenter.DefaultCenter.AddObserver(ZXNotifyIdentify.CLIENT_DISCONNECTED, ClientDisconnected);

            looper.StartLoop((msg) =>
            {
                // An unknown To finds no channel, so the message is reported as undeliverable with
                // false.
                var sender = dispatchSender(msg.To);
                if (sender != null)
                {
                    sender.SendMessage(msg);
                    return true;
                }
                return false; //消息发不出去
            });
        }

        private void ClientDisconnected(object obj)
        {
            var param = obj as JObject;
            string transferid = param.Value<string>("transferid");
            string endpointid = param.Value<string>("endpointid");
            ZXConsole.Info("ClientDisconnected , connection params: " + param);
            // The id comes from the notification payload, so a channel that reports a disconnect
            // is closed and dropped from the dictionary.
            CloseTransfer(transferid);
        }

        private void ClientConnected(object obj)
        {
            var param = obj as JObject;
            string transferid = param.Value<string>("transferid");
            string endpointid = param.Value<string>("endpointid");
            // Only logs; nothing is registered here because channels are added through Regist.
            ZXConsole.Info("ClientConnected , connection params: " + param);
        }

        ZXMessageTransfer dispatchSender(string key)
        {
            if (transferDict.TryGetValue(key, out var sender)) //查键和取值之间，通道可能已被断开移除
            {
                return sender;
            }
            return null;
        }

        public void SendMessage(ZXMessage message)
        {
            looper.AppendMessage(message);
        }

        public void SendMessageToAll(string messageBody)
        {
            // Each channel gets its own message built from its key, queued directly on that
            // channel.
            var enumerator = transferDict.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var message = new ZXMessage(enumerator.Current.Key, messageBody);
                enumerator.Current.Value.SendMessage(message);
            }
        }

        public void SendMessage(string transferid, string messageBody)
        {
            var message = new ZXMessage(remoteid: transferid, body: messageBody);
            // Addressed by transfer id; the cluster looper resolves it to a channel.
            SendMessage(message);
        }

        /// <summary>
        /// 将消息发送到指定的Endpoint
        /// </summary>
        public void SendToEndPoint(string endpoint, string messageBody)
        {
            var enumerator = transferDict.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Every channel receives the message with Endpointid set; each channel handles it
                // according to its own send logic.
                var message = new ZXMessage(remoteid: enumerator.Current.Key, body: messageBody);
                message.Endpointid = endpoint;
                enumerator.Current.Value.SendMessage(message);
            }
        }

        /// <summary>
        /// 添加通讯通道
        /// </summary>
        public void Regist(string transferID, ZXMessageTransfer transfer)
        {
            // A duplicate id is only warned about; the existing channel stays, and the new one is
            // neither connected nor started.
            if (!transferDict.ContainsKey(transferID))
            {
                transfer?.SetTransferID(transferID);
                transfer?.Connect();
                // Connect and the send loop start before the channel is visible in the dictionary,
                // so routed messages find it already running.
                transfer?.StartMessageLoop();
                transferDict.TryAdd(transferID, transfer);
            }
            else
            {
                ZXConsole.Warn($"Already have a same transferid in transferDict");
            }
        }

        public void AddResponser(ZXMessageResponser responser)
        {
            responserList.Enqueue(responser);
        }

        public void ReceiveMessage(ZXMessage message)
        {
            try
            {
                var enumerator = responserList.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var responser = enumerator.Current;
                    // Each responser gets the same message on a thread-pool task that is not
                    // awaited; the catch covers enumeration and scheduling, while errors from
                    // ProcessMessage stay on their task.
                    Task.Run(() => responser.ProcessMessage(message));
                }
            }
            catch (Exception e)
            {
                ZXConsole.Error("ReceiveMessage Error : " + e.Message);
            }
        }

        /// <summary>
        /// 关闭所有的通讯通道
        /// </summary>
        public void CloseAll()
        {
            var enumerator = transferDict.GetEnumerator();
            while (enumerator.MoveNext())
            {
                enumerator.Current.Value.Close();
                // ConcurrentDictionary allows removal during enumeration; each channel is closed
                // before it is removed.
                transferDict.TryRemove(enumerator.Current.Key, out _);
            }
        }

        /// <summary>
        /// 关闭单个通道
        /// </summary>
        public void CloseTransfer(string transferid)
        {
            // An unknown id does nothing.
            if (transferDict.TryGetValue(transferid, out var transfer))
            {
                transfer.Close();
                transferDict.TryRemove(transferid, out _);
            }
        }
    }

    /// <summary>
    /// Implemented by the cluster for outgoing messages.
    /// </summary>
    interface IZXMessageSender
    {
        void SendMessage(ZXMessage message);
    }

    /// <summary>
    /// Implemented by the cluster for incoming messages.
    /// </summary>
    interface IZXMessageReceiver
    {
        void ReceiveMessage(ZXMessage message);
    }
}
