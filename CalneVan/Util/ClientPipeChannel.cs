using CalneVan.Module.Base;
using CalneVan.Utils.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZXMessageCenterNS;

namespace CalneVan.Util
{
    /// <summary>
    /// 与控制端的管道通道：收命令交给模块，应答和事件发回控制端
    /// </summary>
    public static class ClientPipeChannel
    {
        private static readonly string TAG = "ClientPipeChannel";

        private static string transferId = string.Empty;

        /// <summary>
        /// 以客户端连接控制端给的管道
        /// </summary>
        public static void Start(string pipeName)
        {
            transferId = ZXMessageCenter.Instance.StartPipeClient(pipeName);
            ZXMessageCenter.Instance.AddListener(transferId, OnMessage);
        }

        /// <summary>
        /// 控制端的每条消息是一个 {"module","action","args","vpsId"}
        /// </summary>
        private static void OnMessage(ZXMessage message)
        {
            try
            {
                JObject msgInfo = JObject.Parse(message.Body);
                string module = msgInfo.Value<string>("module");
                string action = msgInfo.Value<string>("action");
                string vpsId = msgInfo.Value<string>("vpsId");
                bool handled = NativeModuleManager.GetInstance().OnWebIPCMessage(msgInfo, (code, data) =>
                {
                    BuildResponseMessage(action, module, data, vpsId, code).Send();
                });
                if (!handled)
                {
                    LogHelper.Warn(TAG, "OnMessage", "没有模块处理的消息:" + message.Body, vpsId);
                }
            }
            catch (Exception e)
            {
                LogHelper.Exception(TAG, "OnMessage", e.Message + ":" + message.Body);
            }
        }

        /// <summary>
        /// 发给控制端的消息：{"module","action","vpsId","code","data"}
        /// </summary>
        public static ZXMessage BuildResponseMessage(string action, string module, JToken data, string vpsId, int code = 0)
        {
            var body = new JObject
            {
                { "module", module },
                { "action", action },
                { "vpsId", vpsId },
                { "code", code },
                { "data", data }
            };
            return new ZXMessage(transferId, body.ToString(Formatting.None));
        }
    }
}
