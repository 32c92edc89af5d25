// Stand-in for Microsoft's RDP ActiveX control (MSTSCLib / AxMSTSCLib), with only the members CalneVan uses.
// 控件事件的委托和参数类。

namespace AxMSTSCLib
{
    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);

    /// <summary>
    /// 返回 true 表示允许关闭
    /// </summary>
    public delegate bool IMsTscAxEvents_OnConfirmCloseEventHandler(object sender, IMsTscAxEvents_OnConfirmCloseEvent e);

    public delegate void IMsTscAxEvents_OnLogonErrorEventHandler(object sender, IMsTscAxEvents_OnLogonErrorEvent e);

    public delegate void IMsTscAxEvents_OnFatalErrorEventHandler(object sender, IMsTscAxEvents_OnFatalErrorEvent e);

    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        /// <summary>
        /// RDP 断开原因码，比如 516、260、264、2308
        /// </summary>
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }

    public class IMsTscAxEvents_OnConfirmCloseEvent
    {
    }

    public class IMsTscAxEvents_OnLogonErrorEvent
    {
        public int lError;

        public IMsTscAxEvents_OnLogonErrorEvent(int lError)
        {
            this.lError = lError;
        }
    }

    public class IMsTscAxEvents_OnFatalErrorEvent
    {
        public int errorCode;

        public IMsTscAxEvents_OnFatalErrorEvent(int errorCode)
        {
            this.errorCode = errorCode;
        }
    }
}
