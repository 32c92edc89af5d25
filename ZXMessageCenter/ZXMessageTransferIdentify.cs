/*
 * Holds string constants naming message channels and notification kinds. Because they are const,
 * their values are compiled into calling assemblies, so changing a value needs those callers
 * rebuilt to agree.
 */
namespace ZXMessageCenterNS
{
    /// <summary>
    /// 通道标识
    /// </summary>
    public static class ZXMessageTransferIdentify
    {
        public const string CORE = "core";
        public const string CORE_AS_SERVER = "coreAsServer";//作为服务端开启
        public const string CORE_AS_CLIENT = "coreAsClient";//作为客户端开启
        public const string PLUGIN = "plugin";//插件标识
        public const string SELF_CLIENT = "selfClient";//自连接的临时标识
        public const string UPGRADE_CLIENT = "upgradeClient";//升级daemon发送的client标识
        public const string INSTALL_CLIENT = "installClient";
        public const string PUSH_SERVER = "pushServer";
    }

    /// <summary>
    /// Notification names are kept apart from the channel identifiers above, and each value is
    /// spelled exactly like its constant name.
    /// </summary>
    public static class ZXNotifyIdentify
    {
        /// <summary>
        /// 收到客户端的连接报文（准备进行注册插件操作
        /// </summary>
        public const string CLIENT_CONNECTED = "CLIENT_CONNECTED";

        /// <summary>
        /// 收到客户端的断开
        /// </summary>
        public const string CLIENT_DISCONNECTED = "CLIENT_DISCONNECTED";

        /// <summary>
        /// 数据服务端启动成功
        /// </summary>
        public const string RECEIVE_START_SUCCESS = "RECEIVE_START_SUCCESS";
    }
}
