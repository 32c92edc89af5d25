// Stand-in for Microsoft's RDP ActiveX control (MSTSCLib / AxMSTSCLib), with only the members CalneVan uses.
// 控件本身：普通 WinForms 控件（Mono 没有 COM，不能用 AxHost）。
// Connect() 在后台开到 Server:RDPPort 的 TCP 连接（不讲 RDP 协议），结果用 BeginInvoke 回到控件的 UI 线程再发事件。

using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    /// <summary>
    /// 两个版本的控件共用的部分
    /// </summary>
    public abstract class AxMsRdpClientBase : Control, ISupportInitialize
    {
        // RDP 断开原因码
        private const int DNSLookupFailed = 260;
        private const int ConnectionTimedOut = 264;
        private const int SocketConnectFailed = 516;
        private const int SocketClosed = 2308;

        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        private readonly MsRdpClientAdvancedSettings advancedSettings = new MsRdpClientAdvancedSettings();
        private readonly MsRdpClientSecuredSettings securedSettings = new MsRdpClientSecuredSettings();
        private TcpClient client;   // 正在连或已连上的连接
        private IntPtr inputWindow;
        private IntPtr outputWindow;
        private bool fullScreen;

        private protected AxMsRdpClientBase()
        {
            BackColor = Color.Black;
        }

        public string Server { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public int ColorDepth { get; set; } = 32;
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }

        /// <summary>
        /// 0 未连接，1 已连接，2 正在连接
        /// </summary>
        public short Connected { get; private set; }

        /// <summary>
        /// Never assigned in this stub, so it always reads exDiscReasonNoInfo, while the real
        /// control reports the extended reason for the last disconnect.
        /// </summary>
        public ExtendedDisconnectReasonCode ExtendedDisconnectReason { get; private set; }

        // 各版本的设置都是同一个对象
        public MsRdpClientAdvancedSettings AdvancedSettings2 => advancedSettings;
        public MsRdpClientAdvancedSettings AdvancedSettings5 => advancedSettings;
        public MsRdpClientAdvancedSettings AdvancedSettings6 => advancedSettings;
        public MsRdpClientAdvancedSettings AdvancedSettings7 => advancedSettings;
        public MsRdpClientAdvancedSettings AdvancedSettings8 => advancedSettings;
        public MsRdpClientAdvancedSettings AdvancedSettings9 => advancedSettings;
        public MsRdpClientSecuredSettings SecuredSettings3 => securedSettings;

        /// <summary>
        /// 值变化时发 OnRequestGoFullScreen / OnRequestLeaveFullScreen
        /// </summary>
        public bool FullScreen
        {
            get => fullScreen;
            set
            {
                if (fullScreen == value || IsDisposed)
                {
                    return;
                }
                fullScreen = value;
                (value ? OnRequestGoFullScreen : OnRequestLeaveFullScreen)?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler OnConnected;
        public event EventHandler OnRequestGoFullScreen;
        public event EventHandler OnRequestLeaveFullScreen;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;

#pragma warning disable CS0067 // 替身从不发这几个事件
        public event IMsTscAxEvents_OnConfirmCloseEventHandler OnConfirmClose;
        public event IMsTscAxEvents_OnLogonErrorEventHandler OnLogonError;
        public event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError;
#pragma warning restore CS0067

        /// <summary>
        /// 替身没有单独的 COM 对象，返回控件自己
        /// </summary>
        public object GetOcx()
        {
            return this;
        }

        /// <summary>
        /// 连接 Server:AdvancedSettings7.RDPPort，不阻塞；已在连接或已连上时什么也不做
        /// </summary>
        public void Connect()
        {
            if (client != null)
            {
                return;
            }
            // 结果要 BeginInvoke 回来，先确保有句柄
            IntPtr unused = Handle;
            var tcp = new TcpClient();
            client = tcp;
            Connected = 2;
            Task.Run(() => RunAsync(tcp));
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // 静默断开，之后不再发事件
            client?.Close();
            client = null;
            Connected = 0;
            DestroyInnerWindows();
            base.Dispose(disposing);
        }

        private async Task RunAsync(TcpClient tcp)
        {
            int reason = await OpenAsync(tcp);
            if (reason == 0)
            {
                Post(tcp, () =>
                {
                    Connected = 1;
                    // 真控件连上后在自己下面建输入窗口和输出窗口
                    inputWindow = CreateWindowEx(0, "IHWindowClass", null, WS_CHILD | WS_VISIBLE, 0, 0, Width, Height, Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    outputWindow = CreateWindowEx(0, "OPContainerClass", null, WS_CHILD | WS_VISIBLE, 0, 0, Width, Height, Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    OnConnected?.Invoke(this, EventArgs.Empty);
                });
                try
                {
                    // 读到对端关闭为止
                    var buffer = new byte[4096];
                    var stream = tcp.GetStream();
                    while (await stream.ReadAsync(buffer, 0, buffer.Length) > 0)
                    {
                    }
                }
                catch (Exception)
                {
                }
                // Every end of an established connection is reported as 2308 here, whether the
                // peer closed it or a read failed. The real control reports distinct codes for the
                // many ways an RDP session ends.
                reason = SocketClosed;
            }
            Post(tcp, () =>
            {
                client = null;
                Connected = 0;
                DestroyInnerWindows();
                OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(reason));
            });
        }

        /// <summary>
        /// 0 表示连上了，否则是断开原因码
        /// </summary>
        private async Task<int> OpenAsync(TcpClient tcp)
        {
            IPAddress[] addresses;
            try
            {
                addresses = await Dns.GetHostAddressesAsync(Server);
            }
            catch (Exception)
            {
                return DNSLookupFailed;
            }
            int timeout = advancedSettings.overallConnectionTimeout > 0 ? advancedSettings.overallConnectionTimeout : 120;
            var connect = tcp.ConnectAsync(addresses, advancedSettings.RDPPort);
            if (await Task.WhenAny(connect, Task.Delay(timeout * 1000)) != connect)
            {
                tcp.Close();
                return ConnectionTimedOut;
            }
            return connect.IsFaulted ? SocketConnectFailed : 0;
        }

        /// <summary>
        /// 排到 UI 线程上执行，这期间连接被换掉或控件被释放就不执行
        /// </summary>
        private void Post(TcpClient tcp, Action action)
        {
            try
            {
                BeginInvoke(new Action(() =>
                {
                    if (client == tcp && !IsDisposed)
                    {
                        action();
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                // 句柄已经没了
            }
        }

        private void DestroyInnerWindows()
        {
            if (inputWindow != IntPtr.Zero)
            {
                DestroyWindow(inputWindow);
                DestroyWindow(outputWindow);
                inputWindow = outputWindow = IntPtr.Zero;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);
    }

    public class AxMsRdpClient7NotSafeForScripting : AxMsRdpClientBase
    {
    }

    public class AxMsRdpClient9NotSafeForScripting : AxMsRdpClientBase, IMsRdpClient9
    {
        /// <summary>
        /// 替身只记下桌面宽高
        /// </summary>
        public void UpdateSessionDisplaySettings(uint desktopWidth, uint desktopHeight, uint physicalWidth, uint physicalHeight,
            uint orientation, uint desktopScaleFactor, uint deviceScaleFactor)
        {
            DesktopWidth = (int)desktopWidth;
            DesktopHeight = (int)desktopHeight;
        }
    }
}
