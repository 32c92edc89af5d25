using CalneVan.Enums;
using MSTSCLib;

namespace CalneVan.Config
{
    public static class AppConfig
    {
        /// <summary>
        /// 远程剪切板重定向窗口 → 它所在的远程窗体
        /// </summary>
        public static Dictionary<IntPtr, IntPtr> rdpClipDic = new Dictionary<IntPtr, IntPtr>();

        /// <summary>
        /// 连不上服务器（连接失败、超时、域名解析失败）上报的错误码
        /// </summary>
        public const int UNREACHABLE_CODE = 50028;

        /// <summary>
        /// 断开原因的提示和上报的错误码；没有对应提示时返回空串，再看扩展原因
        /// </summary>
        public static string GetErrorMessage(DisconnectReason reason, out int code)
        {
            code = (int)reason;
            switch (reason)
            {
                case DisconnectReason.DNSLookupFailed:
                case DisconnectReason.DNSLookupFailed2:
                case DisconnectReason.GetHostByNameFailed:
                case DisconnectReason.HostNotFound:
                case DisconnectReason.SocketConnectFailed:
                case DisconnectReason.ConnectionTimedOut:
                case DisconnectReason.TimeoutOccurred:
                    code = UNREACHABLE_CODE;
                    return "无法连接到远程服务器，请检查网络";
                case DisconnectReason.AtClientWinsockFDCLOSE:
                case DisconnectReason.SocketRecvFailed:
                case DisconnectReason.WinsockSendFailed:
                    return "与远程服务器的连接已断开";
                case DisconnectReason.RemoteByUser:
                    return "远程会话已被注销或断开";
                case DisconnectReason.ByServer:
                    return "远程会话已被服务器断开";
                case DisconnectReason.SslErrLogonFailure:
                    return "登录失败，请检查用户名和密码";
                case DisconnectReason.InvalidIP:
                case DisconnectReason.InvalidIPAddr:
                    return "服务器地址无效";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 扩展断开原因的提示和上报的错误码
        /// </summary>
        public static string GetExtendedErrorMessage(ExtendedDisconnectReasonCode reason, out int code)
        {
            code = (int)reason;
            switch (reason)
            {
                case ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedDisconnect:
                case ExtendedDisconnectReasonCode.exDiscReasonRpcInitiatedDisconnectByUser:
                    return "远程会话已被断开";
                case ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedLogoff:
                case ExtendedDisconnectReasonCode.exDiscReasonLogoffByUser:
                    return "远程会话已被注销";
                case ExtendedDisconnectReasonCode.exDiscReasonServerIdleTimeout:
                    return "远程会话空闲超时";
                case ExtendedDisconnectReasonCode.exDiscReasonServerLogonTimeout:
                    return "登录超时";
                case ExtendedDisconnectReasonCode.exDiscReasonReplacedByOtherConnection:
                    return "该账户已在其他地方登录";
                case ExtendedDisconnectReasonCode.exDiscReasonServerDeniedConnection:
                case ExtendedDisconnectReasonCode.exDiscReasonServerInsufficientPrivileges:
                    return "服务器拒绝了连接";
                default:
                    return "远程连接失败";
            }
        }
    }
}
