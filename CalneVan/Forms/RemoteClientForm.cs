/*
 * Hosts one remote desktop session per VpsId inside a WinForms window: Init reads the session
 * JObject into VPSSettings, restores the saved line, builds the system-menu entries and creates
 * either the version-7 or version-9 ActiveX client through a BaseRdpClient wrapper, chosen by OS
 * major version. The client's events drive the window state. OnConnected claims an RDP clipboard
 * window, starts the input hook and the heartbeat timer, and removes the status overlay.
 * OnDisconnected either reconnects while retries remain, possibly on the next line, or shows the
 * failure dialog and reports to RDPControllerManagerModule. WndProc turns system-menu commands
 * into scale, line, audio, video and resize changes, and it filters clipboard updates against the
 * security policies before forwarding them to the claimed clipboard window. FormClosing cancels
 * the first close of a live session, shows a confirm, hang-up or exit control, and only tears the
 * session down on a later close.
 */
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using CalneVan.Config;
using AxMSTSCLib;
using CalneVan.Controls;
using CalneVan.Model;
using CalneVan.Module.Base;
using CalneVan.Module;
using CalneVan.RDPProtocol;
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using CalneVan.View;
using CalneVan.View.Controls;
using CalneVan.View.Forms;
using CalneVan.View.Tip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static MSTSCLib.ExtendedDisconnectReasonCode;
using DataFormats = System.Windows.Forms.DataFormats;
using CalneVan.Enums;
using System.Runtime.InteropServices;
using System.Threading;
using System;
using Button = System.Windows.Forms.Button;

namespace CalneVan.Forms
{
    /// <summary>
    /// Shares lockResize and the static AppConfig.rdpClipDic with every other instance, so two
    /// sessions never claim the same RDP clipboard window.
    /// </summary>
    public class RemoteClientForm : Form
    {
        /// <summary>
        /// Used as the category argument of every LogHelper call in this class.
        /// </summary>
        private static string Tag = "RemoteClientForm";
        /// <summary>
        /// Set once a close has been accepted so that the next FormClosing skips the confirm
        /// dialogs and runs the teardown branch; reset to false when the user keeps the window or
        /// asks to reconnect.
        /// </summary>
        public bool IsClosing;

        #region 定义系统菜单常量
        /// <summary>
        /// Delivered to WndProc because RemoteClientForm_Load registers this window with
        /// AddClipboardFormatListener; each one is routed to CheckAndModifyClipboard.
        /// </summary>
        private const int WM_CLIPBOARDUPDATE = 0x031D;
        /// <summary>
        /// Static, so resize handling is serialized across all session windows; the inner lock in
        /// RemoteClientForm_Resize re-enters it on the same thread, which Monitor allows.
        /// </summary>
        private static object lockResize = new object();
        #endregion
        #region 属性
        /// <summary>
        /// Filled by Init from session.tags.vpsName and shown in the window title.
        /// </summary>
        public string VpsName
        {
            get;
            private set;
        }
        /// <summary>
        /// "third" when the vpsDeviceInfo object is missing or empty, otherwise "own"; it decides
        /// which close dialog FormClosing shows and which failure text OnDisconnected uses for an
        /// unreachable host.
        /// </summary>
        public string VpsDeviceType
        {
            get;
            private set;
        }
        #endregion
        #region 成员变量

        public string VpsId = string.Empty;

        /// <summary>
        /// The whole session JObject passed to Init; OnDisconnected, OnConnected and
        /// IsRemoteToLocal read companyId, vpsIp and securityPolicyConfig from it later.
        /// </summary>
        public JObject config;

        /// <summary>
        /// Deserialized from the clientRdpConfig section in Init; AdvancedSettings reads port,
        /// password and the Admin flag from it, and OnDisconnected uses its lines list and
        /// Hostname/Port to find the current line.
        /// </summary>
        public ClientRdpConfig clientRdpConfig; //远程登录参数

        /// <summary>
        /// Line selection writes Hostname and Port into settings.clientRdpConfig, so the wrapper
        /// built from these settings connects to whichever line SeletedLine or CheckLineMenu chose
        /// last.
        /// </summary>
        public VPSSettings settings; //远程登录参数

        /// <summary>
        /// Passed with the config and log paths to OperateLog.InfoLog in WriteInfoFile.
        /// </summary>
        private PackageInfo packageInfo;

        /// <summary>
        /// Created in OnConnected and started on the thread of the remote input window; it is
        /// stopped before each new connection, on final disconnect and on close, and its
        /// keydownList is cleared whenever the form is activated or deactivated.
        /// </summary>
        private GlobalHook hook;

        /// <summary>
        /// Built in Init as WorkLogPath combined with "VpsId_sessionId_time"; DisposeRemote updates
        /// info.json inside it, and it is reported on login success, disconnect and close.
        /// </summary>
        public string EventLogPath = string.Empty;

        public string sessionId = string.Empty;

        /// <summary>
        /// Holds the code resolved in OnDisconnected, which is passed to RDPConnectionClosed.
        /// </summary>
        private int discReason;

        /// <summary>
        /// Its isUsingByOther flag is checked by SyncHangUpTime after the hang-up state changes.
        /// </summary>
        public DevicesInfos devicesInfos = new DevicesInfos();

        /// <summary>
        /// Created on the first PopWaringMsg and reused afterwards.
        /// </summary>
        public WaringForm waringForm = null;

        /// <summary>
        /// A GUID with its dashes removed plus ".csv", giving a 32-character name unique to each
        /// Init call.
        /// </summary>
        public string clientcsvpath = string.Empty;

        /// <summary>
        /// Wrapper over whichever ActiveX client was created last; DisposeRemote sets it to null,
        /// after which FullScreen, Connected, Created, GetOcx and ExtendedDisconnectReason fall
        /// back to axMsRdpc9.
        /// </summary>
        public BaseRdpClient? axMsRdpc;

        /// <summary>
        /// Only one of these is created per connection attempt: CreateConnect builds the version-7
        /// control and CreateRDP9Connect the version-9 one.
        /// </summary>
        public AxMsRdpClient7NotSafeForScripting axMsRdpc7 = null;
        public AxMsRdpClient9NotSafeForScripting axMsRdpc9 = null;//目前微软最大版本

        public string watermarkContent;

        /// <summary>
        /// The four clipboard and file policies default to NONE; Init parses two of them from
        /// securityPolicyConfig, and IsRemoteToLocal re-parses copyContentToLocal and downloadFile
        /// on every clipboard update.
        /// </summary>
        public SecurityPolicy copyContentToVps=SecurityPolicy.NONE;

        public SecurityPolicy uploadFile = SecurityPolicy.NONE;

        public SecurityPolicy copyContentToLocal = SecurityPolicy.NONE;

        public SecurityPolicy downloadFile = SecurityPolicy.NONE;

        /// <summary>
        /// Set only by the loading constructor.
        /// </summary>
        public bool isLoading;

        /// <summary>
        /// Full-size overlay added by LoadingConnect and removed again in Init once session data
        /// arrives.
        /// </summary>
        public Loading loading;

        /// <summary>
        /// Handle of the OPContainerClass child window found under the client in OnConnected.
        /// </summary>
        public IntPtr axmsRdpHandler;

        /// <summary>
        /// Stays IntPtr.Zero until AddLineMenu builds the line submenu; once non-zero, later calls
        /// do not insert a second "switch line" entry.
        /// </summary>
        public IntPtr hSubLine = IntPtr.Zero;

        /// <summary>
        /// Remaining automatic reconnect attempts: starting at 2, OnDisconnected reconnects at most
        /// twice before showing the failure dialog, and OnConfirmClose sets it to 0 so that a
        /// user-confirmed close never reconnects.
        /// </summary>
        public int retry = 2;

        /// <summary>
        /// RDP clipboard window claimed in OnConnected; it is the key this form owns in
        /// AppConfig.rdpClipDic and the target to which CheckAndModifyClipboard forwards permitted
        /// clipboard updates.
        /// </summary>
        private IntPtr hWndRdpClipRdr;

        /// <summary>
        /// Black fill panel and centered message label used by ConnectLoadPage as the status
        /// overlay; both are created on first use and reused.
        /// </summary>
        private System.Windows.Forms.Panel panelbg;

        private System.Windows.Forms.Label labeltxt;

        /// <summary>
        /// Filtered from securityPolicyConfig.events in OnConnected by behavior (CLICK or
        /// KEYBOARD_INPUT) and handed to hook.Start.
        /// </summary>
        private List<Event> mouseEvents;

        private List<Event> keyBoardEvents;

        /// <summary>
        /// Client size last pushed by the scale path of RemoteClientForm_Resize, so unchanged sizes
        /// are not sent again.
        /// </summary>
        private int lastWidth;

        private int lastHeight;

        private Rectangle lastScreenArea;

        /// <summary>
        /// Records the form size the first time SetSize finds MaximumSize unset.
        /// </summary>
        public Size Max = new Size(1920, 1080);

        /// <summary>
        /// Remote desktop size: initialised to 1920x1040, replaced by ScreenArea in SetSize and by
        /// a stored "resolution_ratio", then passed to VPSSettings in Init and reused when
        /// intelligent resizing is turned off.
        /// </summary>
        private int desktopWidth = 1920;

        private int desktopHeight = 1040;

        /// <summary>
        /// True after a non-100 scale is chosen in WndProc and cleared when 100 is chosen again;
        /// together with currentScaleFactor it decides whether a resize resends display settings.
        /// </summary>
        private bool IsScale;

        public bool IsConnected;

        /// <summary>
        /// Scale values in percent, matching the menu command ids 100 to 300.
        /// </summary>
        private int lastScaleFactor = 100;

        private int currentScaleFactor = 100;

        public bool IntelligentAdjustment = false; // false表示智能大小调整菜单项未被选中，true表示已被选中

        /// <summary>
        /// Command id of the currently checked scale item, kept so that the next choice can uncheck
        /// it before checking the new one.
        /// </summary>
        private int CurrentCommond = 100; // 为一个默认比例的标识符

        /// <summary>
        /// Thin strip at the top centre of the form; clicking or hovering over it brings back the
        /// pin connection bar.
        /// </summary>
        public PictureBox hideBox;

        /// <summary>
        /// Lazily cached: while _ScreenArea is empty it is recomputed from GetMaxScreenRect on each
        /// read, so a machine with no reported screens gets a fresh computation every time.
        /// </summary>
        private Rectangle ScreenArea
        {
            get
            {
                if (_ScreenArea.IsEmpty)
                {
                    _ScreenArea = GetMaxScreenRect();
                    return _ScreenArea;
                }
                return _ScreenArea;
            }
        }

        private Rectangle _ScreenArea;

        public int borderWidth = 0;//屏幕独占最大化空间多余出来的宽度

        public int borderHeight = 0;//屏幕独占最大化空间多余出来的高度

        private JObject vpshandup;

        public bool isOver10Hours;

        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_CLIENTEDGE = 0x200;//去掉边框
        public const int WS_EX_STATICEDGE = 0x20000;
        private const int WS_EX_COMPOSITED = 0x2000000;

        /// <summary>
        /// Created and reparented by InitPinBar; most layout methods bring it to the front so it
        /// stays above the remote session.
        /// </summary>
        public PinConnectionForm pinConnectionForm = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Heartbeat timer: Load sets a 10000 ms interval and the tick handler, and OnConnected
        /// starts it.
        /// </summary>
        private System.Windows.Forms.Timer timer1;

        private System.Windows.Forms.Timer timer2;

        #endregion

        #region 属性定义
        /// <summary>
        /// Reads and writes go through the wrapper when present and otherwise straight to the
        /// version-9 control.
        /// </summary>
        public bool FullScreen
        {
            get
            {
                if (axMsRdpc != null)
                {
                    return axMsRdpc.FullScreen;
                }
                else
                {
                    return axMsRdpc9.FullScreen;
                }
            }
            set
            {
                if (value)
                {
                    Console.WriteLine();
                }
                else
                {
                    Console.WriteLine();
                }
                if (axMsRdpc != null)
                {
                    axMsRdpc.FullScreen = value;
                }
                else
                {
                    axMsRdpc9.FullScreen = value;
                }
            }
        }

        /// <summary>
        /// Returns the control's Connected value; FormClosing treats 1 as a live session.
        /// </summary>
        public short Connected
        {
            get
            {
                if (axMsRdpc != null)
                {
                    return axMsRdpc.Connected;
                }
                else
                {
                    return axMsRdpc9.Connected;
                }
            }
        }

        public bool Created
        {
            get
            {
                if (axMsRdpc != null)
                {
                    return axMsRdpc.Created;
                }
                else
                {
                    return axMsRdpc9.Created;
                }

            }
        }
        /// <summary>
        /// Returns the underlying ActiveX object, which the display code casts to IMsRdpClient9 to
        /// call UpdateSessionDisplaySettings.
        /// </summary>
        public object GetOcx()
        {
            if (axMsRdpc != null)
            {
                return axMsRdpc.GetOcx();
            }
            else
            {
                return axMsRdpc9.GetOcx();
            }
        }

        /// <summary>
        /// Read by OnDisconnected only when GetErrorMessage yields no text for the basic disconnect
        /// reason.
        /// </summary>
        public MSTSCLib.ExtendedDisconnectReasonCode ExtendedDisconnectReason
        {
            get
            {
                if (axMsRdpc != null)
                {
                    return axMsRdpc.ExtendedDisconnectReason;
                }
                else
                {
                    return axMsRdpc9.ExtendedDisconnectReason;
                }


            }
        }

        #endregion

        #region 构造函数


        /// <summary>
        /// Constructor for the waiting state: InitializeComponent runs SetSize, then LoadingConnect
        /// covers the form with the loading overlay until Init is called with the session data.
        /// </summary>
        public RemoteClientForm(string vpsid)
        {

            VpsId = vpsid;
            isLoading = true;
            this.Controls.Clear();
            pinConnectionForm?.Dispose();
            InitializeComponent();



            LoadingConnect();
            this.FormBorderStyle = FormBorderStyle.Sizable;
        }

        /// <summary>
        /// Constructor used when the session data is already available: it sizes the form and
        /// starts connecting immediately through Init.
        /// </summary>
        public RemoteClientForm(JObject jo, string vpsid)
        {
            VpsId = vpsid;
            InitializeComponent();
            Init(jo);
        }
        #endregion

        #region 事件系列
        public int GetCurrentSysVersion()
        {
            // Only the major number is used; callers compare it with 7, so for example a major
            // version of 10 takes the version-9 client path and enables the display-settings
            // calls.
            return Environment.OSVersion.Version.Major;
        }


        /// <summary>
        /// Runs at the end of InitializeComponent, so the client size and
        /// desktopWidth/desktopHeight are set before Init builds VPSSettings from them.
        /// </summary>
        public void SetSize()
        {
            this.ClientSize = new Size(ScreenArea.Width, ScreenArea.Height);

            //移动窗体到原点（0，0）坐标
            Rectangle rectangle = this.RectangleToScreen(this.ClientRectangle);

            desktopWidth = ScreenArea.Width;
            desktopHeight = ScreenArea.Height;

            // MaximumSize is recorded only while it is still unset (0 by 0); later calls keep the
            // first recorded limit.
            Size max = this.MaximumSize;
            if (max.Width == 0 && max.Height == 0)
            {
                this.Max = this.MaximumSize = new Size(this.Width, this.Height);
            }

            // A stored value such as "1600,900" overrides the screen-derived size: the part before
            // the comma becomes desktopWidth and the part after it desktopHeight.
            var res = LocalStorageModel.GetLocalStorage("resolution_ratio", true);
            if (!string.IsNullOrEmpty(res))
            {
                var Resolution = res.Split(",");
                desktopWidth = Convert.ToInt32(Resolution[0]);
                desktopHeight = Convert.ToInt32(Resolution[1]);
            }
        }

        protected override void OnAutoSizeChanged(EventArgs e)
        {
            base.OnAutoSizeChanged(e);



        }
        protected override void OnMaximumSizeChanged(EventArgs e)
        {
            base.OnMaximumSizeChanged(e);


        }


        /// <summary>
        /// Keeps the pin bar and hide strip centred on every resize, and while connected fits the
        /// maximised window to the work area or switches to full screen. It then pushes the new
        /// size to the remote session when intelligent resizing or a non-100 scale is active.
        /// </summary>
        private void RemoteClientForm_Resize(object sender, EventArgs e)
        {
            lock (lockResize)
            {
                // When the client area starts above the screen edge, y takes the overhang so the
                // pin bar stays visible: a client Top of -8 gives y = 8.
                var rectangle = RectangleToScreen(ClientRectangle);
                int y = 0;
                if (rectangle.Top < 0)
                {
                    y = Math.Abs(rectangle.Top);
                }
                if (pinConnectionForm != null)
                {
                    pinConnectionForm.BringToFront();
                    hideBox.BringToFront();
                    // Centres the pin form horizontally: a 1600-pixel client and a 400-pixel form
                    // give x = 600.
                    pinConnectionForm.Location = new Point((ClientSize.Width - pinConnectionForm.Width) / 2, 0);
                    pinConnectionForm.FormBorderStyle = FormBorderStyle.None;//确保Form1也是无边框样式
                    pinConnectionForm.pinConnectionBar.Location = new Point(0, 0);
                    hideBox.Location = new Point((ClientSize.Width - hideBox.Width) / 2, 0);
                    hideBox.Visible = true;
                    hideBox.Enabled = true;
                }

                // Everything below needs a created client, so resizes before connecting only
                // reposition the bar.
                if (axMsRdpc != null && axMsRdpc.Created)
                {
                    if (this.WindowState == FormWindowState.Maximized)
                    {
                        Rectangle workAreaRectangle = GetWorkAreaRectangle();
                        lock (lockResize)
                        {

                            // The window state is checked again inside the lock because another
                            // resize may have changed it while this one waited.
                            if (this.WindowState == FormWindowState.Maximized && IsConnected)
                            {
                                if (pinConnectionForm != null)
                                {
                                    pinConnectionForm.Location = new Point((ClientSize.Width - pinConnectionForm.Width) / 2, y);
                                    hideBox.Location = new Point((ClientSize.Width - hideBox.Width) / 2, y);
                                }



                                //获取工作区域并与屏幕大小比较相等则重新赋值
                                if (workAreaRectangle.Width != ScreenArea.Width || workAreaRectangle.Height != ScreenArea.Height)
                                {
                                    // When the work area differs from the largest screen's working
                                    // area, for example on a smaller secondary monitor, the window
                                    // is sized to that work area instead of entering full screen.
                                    this.Width = workAreaRectangle.Width;
                                    this.Height = workAreaRectangle.Height;
                                }
                                else
                                {
                                    // When the sizes match, full screen is entered once, with
                                    // MaximumSize first set to the screen area.
                                    if (!FullScreen)
                                    {
                                        this.MaximumSize = new Size(ScreenArea.Width, ScreenArea.Height);
                                        FullScreen = true;
                                    }

                                }


                            }
                        }

                    }

                    // Runs on every resize of a created client; it does nothing unless intelligent
                    // resizing is on and the session is connected.
                    UpdateSessionDisplaySettings();
                    try
                    {
                        // At the default 100% scale with no scaling chosen, nothing more is sent.
                        if (!IsScale && currentScaleFactor == 100)
                        {
                            return;
                        }
                        else
                        {
                            // Settings are resent only when the client size or scale differs from
                            // the values last sent; the two size pairs are identical, so the
                            // desktop and physical sizes always match here.
                            if (ClientSize.Width != lastWidth
                            || ClientSize.Height != lastHeight
                            || currentScaleFactor != lastScaleFactor)
                            {
                                ((MSTSCLib.IMsRdpClient9)this.GetOcx()).UpdateSessionDisplaySettings(
                                    (uint)ClientSize.Width,
                                    (uint)ClientSize.Height,
                                    (uint)ClientSize.Width,
                                    (uint)ClientSize.Height,
                                    0, (uint)currentScaleFactor, 100);
                                // Recorded after a successful call so that the next resize can
                                // skip an unchanged push; if the call throws, the catch returns
                                // without recording, and the next resize retries.
                                lastScaleFactor = currentScaleFactor;
                                lastWidth = ClientSize.Width;
                                lastHeight = ClientSize.Height;
                            }

                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// 窗口大小发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoteClientForm_SizeChanged(object sender, EventArgs e)
        {

            // Forces a repaint, then recentres the status label if the overlay panel exists.
            this.Refresh();
            if (panelbg != null)
            {
                Panelbg_SizeChanged(sender, e);
            }
        }

        /// <summary>
        /// Makes the remote desktop follow the window, capped by MaximumSize: with MaximumSize
        /// 1920x1080 and a 1600x900 client, 1600x900 is sent at 100% scale; with a 2560x1440
        /// client, 1920x1080 is sent.
        /// </summary>
        private void UpdateSessionDisplaySettings()
        {
            try
            {
                // Needs intelligent resizing switched on in the menu, a live session, and an OS
                // major version above 7.
                if (IntelligentAdjustment && IsConnected && GetCurrentSysVersion() > 7)
                {
                    int w = this.MaximumSize.Width;
                    int h = this.MaximumSize.Height;
                    if (MaximumSize.Width > this.ClientSize.Width)
                    {
                        w = this.ClientSize.Width;
                    }
                    if (MaximumSize.Height > this.ClientSize.Height)
                    {
                        h = this.ClientSize.Height;
                    }
                    ((MSTSCLib.IMsRdpClient9)GetOcx()).UpdateSessionDisplaySettings((uint)w, (uint)h, (uint)w, (uint)h, 0, 100, 100);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "UpdateSessionDisplaySettings", ex.Message);
            }

        }
        #endregion

        #region 远程初始化系列

        #region 基础初始化
        /// <summary>
        /// Reads the session data into fields and settings, prepares the log files, attaches the
        /// size handlers, releases any earlier client, applies the saved line and menus, then
        /// starts the connection. Any exception is logged and the form stays in its current state.
        /// </summary>
        public void Init(JObject data)
        {
            try
            {
                // The second argument is passed as the default for each lookup.
                VpsName = data.Value<string>("session.tags.vpsName", string.Empty);
                // A missing vpsDeviceInfo and an empty one are both treated as a third-party
                // device.
                VpsDeviceType = (data.Value<JObject>("vpsDeviceInfo", new JObject()).Count == 0) ? "third" : "own";
                #region 5使用的信息
                clientcsvpath = Guid.NewGuid().ToString().Replace("-", "") + ".csv";
                this.config = data;
                #endregion
                //初始化 界面配置数据
                JObject rdpConfig = data.Value<JObject>("clientRdpConfig", new JObject());
                // Without a session id, a fresh dashless GUID is used, so log paths stay distinct.
                sessionId = data.Value<string>("session.id", Guid.NewGuid().ToString().Replace("-", ""));

                clientRdpConfig = JsonConvert.DeserializeObject<ClientRdpConfig>(rdpConfig.ToJson());

                // Built after SetSize has run, so the settings receive the screen or stored
                // resolution.
                settings = new VPSSettings(clientRdpConfig, desktopWidth, desktopHeight, this.config);
                EventLogPath = Path.Combine(AppHanderHolder.WorkLogPath, VpsId + "_" + sessionId + "_" + TimeModel.CurTime);
                Enum.TryParse(data.Value<string>("securityPolicyConfig.copyContentToLocal", string.Empty), out copyContentToVps);
                Enum.TryParse(data.Value<string>("securityPolicyConfig.uploadFile", string.Empty), out uploadFile);
                // Removing each handler before adding it keeps a single subscription when Init
                // runs again on the same form.
                this.SizeChanged -= RemoteClientForm_SizeChanged;
                this.SizeChanged += new EventHandler(RemoteClientForm_SizeChanged);
                this.Resize -= RemoteClientForm_Resize;
                this.Resize += new EventHandler(RemoteClientForm_Resize);
                this.ControlAdded += RemoteClientForm_ControlAdded;
                // The info file is written before DisposeRemote, which records the end time into
                // info.json under the same log folder.
                WriteInfoFile();
                // Releases any earlier client wrapper and clipboard claim before a new connection
                // is created.
                DisposeRemote();

                var vpsIp = data.Value<string>("session.tags.vpsIp", string.Empty);
                LogHelper.Exception(Tag, "SessionId", "vpsId:" + VpsId + ",sessionId:" + sessionId);

                // When no proxy IP is bound, a placeholder label is shown in the title and in
                // failure messages instead.
                if (string.IsNullOrEmpty(vpsIp))
                {
                    vpsIp = "未绑定代理";
                }

                // Title combines a fixed caption with VpsName and the IP or its placeholder.
                this.Text = "飞鹰云服务器(vps) - 出海企业专用云服务器 - " + VpsName + " - " + vpsIp;
                // The loading overlay from the first constructor is hidden and removed now that
                // the session data is present.
                if (loading != null)
                {
                    loading.Visible = false;
                    this.Controls.Remove(loading);
                }

                //特殊规则判断是否存在上一次有线路选择过

                SeletedLine();
                //配置线路

                AddLineMenu();
                // Major version above 7 uses the version-9 client; otherwise the version-7 client
                // is used.
                if (GetCurrentSysVersion() > 7)
                {
                    CreateRDP9Connect("正在连接中");
                }
                else
                {
                    CreateConnect("正在连接中");
                }

                // The hide strip is raised last so that the newly added client does not cover it.
                this.hideBox.BringToFront();
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "Init", ex.Message);
            }
        }
        /// <summary>
        /// Any control added later, such as dialogs or the RDP control, would otherwise sit above
        /// the pin form, so the pin form is raised again.
        /// </summary>
        private void RemoteClientForm_ControlAdded(object sender, ControlEventArgs e)
        {
            if(pinConnectionForm != null)
            {
                this.pinConnectionForm.BringToFront();
            }
            
        }

        /// <summary>
        /// Creates the pin form once and embeds it as a child window of this form with SetParent,
        /// then centres it and its bar at the top and shows it if hidden. It is called before every
        /// connection, on connect and on disconnect, so repeated calls only reposition and raise
        /// it.
        /// </summary>
        public void InitPinBar()
        {
            try
            {
                if (pinConnectionForm == null)
                {
                    pinConnectionForm = new PinConnectionForm(this);
                    SysApiHelpers.SetParent(pinConnectionForm.Handle, this.Handle);
                }

                pinConnectionForm.Location = new Point((ClientSize.Width - pinConnectionForm.Width) / 2, 0);
                pinConnectionForm.pinConnectionBar.Location = new Point((pinConnectionForm.Width - pinConnectionForm.pinConnectionBar.Width) / 2, 0);
                if (!pinConnectionForm.Visible)
                {
                    pinConnectionForm.pinConnectionBar.Visible = true;
                    pinConnectionForm.Show();
                }
                pinConnectionForm.Enabled = true;
                pinConnectionForm.BringToFront();

            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "InitPinBar", ex.Message);
            }
        }

        /// <summary>
        /// Creates the 100x8 strip once (10 pixels high on Windows versions before 6.2) and keeps
        /// it among this form's controls, centred at the top and in front.
        /// </summary>
        private void InitHideBox()
        {
            try
            {
                if (hideBox == null)
                {
                    hideBox = new System.Windows.Forms.PictureBox();
                    hideBox.Width = 100;
                    hideBox.Height = 8;
                    hideBox.BackColor = Color.FromArgb(58, 67, 79);
                    if (Environment.OSVersion.Version < new Version(6, 2))
                    {
                        hideBox.Height = 10;
                    }
                    // The click and move handlers are attached only when the strip is created
                    // while a pin form exists; callers run InitPinBar first, so this holds on
                    // those paths.
                    if (pinConnectionForm != null)
                    {
                        hideBox.MouseClick += new System.Windows.Forms.MouseEventHandler(HideBox_MouseClick);
                        hideBox.MouseMove += new System.Windows.Forms.MouseEventHandler(HideBox_MouseClick);
                    }
                    this.Controls.Add(hideBox);
                }
                else
                {
                    // When the strip already exists, it is added again only if missing, since
                    // Controls.Clear in WndProc or FormClosing may have removed it; without a pin
                    // form, one is created first.
                    if (pinConnectionForm != null)
                    {
                        this.Controls.Add(hideBox);
                    }
                    else
                    {
                        InitPinBar();
                    }
                    if (!this.Controls.Contains(hideBox))
                    {
                        this.Controls.Add(hideBox);
                    }
                }

                hideBox.Location = new Point((ClientSize.Width - hideBox.Width) / 2, 0);
                hideBox.Enabled = true;
                hideBox.BringToFront();
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "InitHideBox", ex.Message);
            }

        }
        /// <summary>
        /// Wired to both MouseClick and MouseMove, so hovering over the strip is enough: it stops
        /// the pin form's timer and shows the bar again, or creates the bar if none exists.
        /// </summary>
        public void HideBox_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (pinConnectionForm != null)
                {
                    pinConnectionForm.timer.Stop();
                    pinConnectionForm.pinConnectionBar.Enabled = true;
                    pinConnectionForm.pinConnectionBar.Visible = true;
                    pinConnectionForm.Visible = true;
                    pinConnectionForm.pinConnectionBar.BringToFront();
                }
                else
                {
                    InitPinBar();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "HideBox_MouseClick", ex.Message);
            }
        }

        private void RemoteClientForm_Paint(object sender, PaintEventArgs e)
        {
            if (pinConnectionForm != null)
            {
                // Keeps the pin form sized to the whole client area on each paint.
                pinConnectionForm.Size = this.ClientSize;
            }

        }
        public  void WriteInfoFile()
        {
            // Writes session information through OperateLog using the config, package info, log
            // folder and CSV name prepared in Init.
            OperateLog.InfoLog(config, packageInfo, EventLogPath, clientcsvpath);
        }

        /// <summary>
        /// Pins the form to the top-left of the primary screen, registers the clipboard listener
        /// that WndProc relies on, sets up the heartbeat and the scale/audio/video menus, then
        /// toggles TopMost to raise the window without leaving it topmost.
        /// </summary>
        private void RemoteClientForm_Load(object sender, EventArgs e)
        {

            this.StartPosition = FormStartPosition.Manual;//确保可以手动控制窗体显示位置

            // Move form to top left corner 
            this.Location = new Point(0, 0);
            SysApiHelpers.AddClipboardFormatListener(this.Handle);
            timer1.Interval = 10000;
            timer1.Tick += new EventHandler(Timer1_Tick);
            this.BackColor = System.Drawing.Color.Black;
            AddMultiLevelMenuItems(this);                                               //添加缩放菜单
            this.BringToFront();
            this.Bounds = Screen.PrimaryScreen.Bounds;
            this.TopMost = true;
            this.TopMost = false;
        }

        /// <summary>
        ///     正在连接
        /// </summary>
        /// <param name="msg"></param>
        public void ConnectLoadPage(string msg)
        {
            // Shows a black full-size panel with a centred message (the text plus a row of dots);
            // the panel and label are reused across calls, and SizeChanged keeps the label
            // centred.
            try
            {
                this.BackColor = System.Drawing.Color.Black;
                if (panelbg == null)
                {
                    panelbg = new System.Windows.Forms.Panel();
                }
                if (labeltxt == null)
                {
                    labeltxt = new System.Windows.Forms.Label();
                }


                // Handlers are removed before being added so that repeated calls do not stack
                // them.
                panelbg.Dock = DockStyle.Fill;
                panelbg.BackColor = System.Drawing.Color.Black;
                panelbg.SizeChanged -= Panelbg_SizeChanged;
                panelbg.SizeChanged += Panelbg_SizeChanged;
                this.SizeChanged -= RemoteClientForm_SizeChanged;
                this.SizeChanged += new EventHandler(RemoteClientForm_SizeChanged);
                labeltxt.BackColor = Color.FromArgb(17, 17, 17);
                labeltxt.Height = 65;
                // The label spans the whole form width, so its Left always computes to 0, and only
                // Top centres it: a 900-pixel-high form gives Top = (900 - 65) / 2 = 417.
                labeltxt.Width = this.Width;
                panelbg.Controls.Add(labeltxt);
                this.Controls.Add(panelbg);
                labeltxt.Text = msg + ".............";
                labeltxt.Font = new Font(labeltxt.Font.FontFamily, 14, labeltxt.Font.Style);

                labeltxt.AutoSize = false;
                labeltxt.Anchor = AnchorStyles.None;
                labeltxt.ForeColor = System.Drawing.Color.White;
                labeltxt.Left = (this.Width - labeltxt.Width) / 2;
                labeltxt.Top = (this.Height - labeltxt.Height) / 2;
                labeltxt.TextAlign = ContentAlignment.MiddleCenter;
                panelbg.BringToFront();
                hideBox?.BringToFront();
                this.Refresh();
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "ConnectLoadPage", ex.Message);
            }

        }

        /// <summary>
        /// Recomputes the label width and vertical centre whenever the overlay or the form changes
        /// size.
        /// </summary>
        private void Panelbg_SizeChanged(object sender, EventArgs e)
        {
            labeltxt.Width = this.Width;
            labeltxt.Left = (this.Width - labeltxt.Width) / 2;
            labeltxt.Top = (this.Height - labeltxt.Height) / 2;
        }
        #endregion

        #region 事件集合
        /// <summary>
        /// Accepts the close and sets retry to 0 so that the disconnect that follows is not treated
        /// as a failure to retry.
        /// </summary>
        private bool AxMsRdpc_OnConfirmClose(object sender, IMsTscAxEvents_OnConfirmCloseEvent e)
        {
            LogHelper.Warn(Tag, "AxMsRdpc_OnConfirmClose", "Close");
            retry = 0;
            return true;
        }

        /// <summary>
        /// Handles every disconnect: while retries remain and the session is not marked connected,
        /// it reconnects, switching to the next line after an unreachable error; otherwise it marks
        /// the session closed, reports the code and shows the failure dialog.
        /// </summary>
        private void AxMsRdpc_OnDisconnected(object? sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {



            // GetErrorMessage maps the basic disconnect reason to a message and sets code, which
            // decides both the line switch and the failure text.
            var msg = AppConfig.GetErrorMessage((DisconnectReason)e.discReason, out int code);
            InitPinBar();
            InitHideBox();
            // Reconnects are attempted only while IsConnected is false and retries remain.
            if (retry > 0 && !IsConnected)
            {
                try
                {
                    // Line rotation needs the unreachable code and more than one line: with three
                    // lines and the current host at index 2, ++index gives 3, which wraps to 0; if
                    // the current host is not found, FindIndex returns -1 and ++ gives 0.
                    if (code == AppConfig.UNREACHABLE_CODE && settings.clientRdpConfig.linesInfo.Count > 1)
                    {
                        var index = clientRdpConfig.linesInfo.FindIndex(line => line.HostName == clientRdpConfig.Hostname && line.Port == clientRdpConfig.Port);
                        if (++index > clientRdpConfig.linesInfo.Count - 1)
                        {
                            index = 0;
                        }
                        // The new index is stored first because SeletedLine reads it back from
                        // local storage to update Hostname and Port.
                        LocalStorageModel.SetLocalStorage(VpsId + "_Line", index.ToString(), true);
                        LogHelper.Warn(Tag, "SwitchLine", $"vpsId:{VpsId},Server:{clientRdpConfig.Hostname},Port:{clientRdpConfig.Port}");
                        SeletedLine();
                    }

                    // retry is passed as the first argument before it is decremented, so the first
                    // reconnect receives "2" and the second "1".
                    axMsRdpc.Reconnect(retry.ToString(), "正在尝试重新连接");
                    retry--;
                    this.Refresh();
                    labeltxt.Refresh();
                    LogHelper.Warn(Tag, "AxMsRdpc_OnDisconnected_Retry", retry.ToString(), null);
                    return;
                }
                catch (Exception ex)
                {
                    LogHelper.Exception(Tag, "AxMsRdpc_OnDisconnected_Retry", ex.Message);
                }
            }

            // Reached when no retries remain, or when the reconnect call threw.
            IsConnected = false;
            if (this.CanFocus)
            {
                this.FormBorderStyle = FormBorderStyle.Sizable;
            }
            labeltxt.Text = "连接失败，请重新连接！";
            this.Refresh();
            // An empty basic message falls back to the extended disconnect reason, which also
            // replaces code.
            if (string.IsNullOrEmpty(msg))
            {
                msg = AppConfig.GetExtendedErrorMessage(ExtendedDisconnectReason, out code);
            }
            discReason = code;
            // The label in the message is "companyId-VpsId", replaced by the VPS IP whenever one
            // is configured.
            var companyId = string.Format("{0}-{1}", config.Value<string>("session.tags.companyId", ""), VpsId);

            if (!string.IsNullOrEmpty(config.Value<string>("session.tags.vpsIp", "")))
            {
                companyId = config.Value<string>("session.tags.vpsIp", "");
            }
            //更换连接报错提示，创建窗体弹出并继续进行，带着错误码和错误提示弹出窗体控件


            var reMsg = string.Format("服务器（{0}）{1}(错误码:{2})", companyId, msg, code);
            // For third-party devices an unreachable error gets a text asking the user to contact
            // the provider, still carrying the code.
            if (code == AppConfig.UNREACHABLE_CODE && VpsDeviceType.Equals("third"))
            {
                reMsg = string.Format("服务器（{0}）远程失败，请联系服务器供应商客服。（错误码：{1}）", companyId, code);
            }
            RDPControllerManagerModule rdpControllerManagerModule = NativeModuleManager.GetModule<RDPControllerManagerModule>();
            // The controller module receives the code, the message text and the log folder before
            // the dialog is shown.
            rdpControllerManagerModule.RDPConnectionClosed(VpsId, discReason, msg, EventLogPath);
            PopReConnectMsg(reMsg);
            // Input monitoring ends with the session.
            if (hook != null)
            {
                hook.Stop();
            }
            this.Controls.RemoveByKey("RDPRemoteControl");
            // TopMost is toggled to bring the window forward without keeping it on top.
            this.TopMost = true;
            this.TopMost = false;
            this.Refresh();

        }


        /// <summary>
        /// Removes the status overlay once a session is connected.
        /// </summary>
        public void RemoveBgControl()
        {
            if (panelbg != null)
            {
                this.Controls.Remove(panelbg);
            }
            if (labeltxt != null)
            {
                this.Controls.Remove(labeltxt);
            }

        }

        /// <summary>
        /// 连接出错提示，提供的2个按钮事件
        /// </summary>
        /// <param name="msg"></param>
        public void PopReConnectMsg(string msg)
        {
            // Shows the failure dialog over a "connection failed" overlay; cancel closes the form
            // and reconnect asks RDPControllerManagerModule to restart the session for this VpsId.
            try
            {
                FormMsg formMsg = new FormMsg(new JObject{
                    {"title","连接失败" },
                    {"content",msg },
                    {"logo","warn.png" },
                    {"rightbtn","重新连接" },
                    {"leftbtn","取消" },
                    {"position","center" }
                }, this, () =>
                {
                    // Because IsConnected is false at this point, FormClosing takes the teardown
                    // branch instead of asking again.
                    this.Close();//取消按钮操作

                }, () =>
                {
                    //重新连接事件
                    this.FormBorderStyle = FormBorderStyle.Sizable;
                    // Cleared so that a later close of the restarted session asks for confirmation
                    // again.
                    IsClosing = false;
                    NativeModuleManager.GetModule<RDPControllerManagerModule>().RestartConnect(VpsId);
                });
                this.Controls.Add(formMsg);
                formMsg.BackColor = System.Drawing.Color.White;
                // The overlay is added after the dialog, so the dialog is brought to the front
                // again on the next line.
                ConnectLoadPage("连接失败!");
                formMsg.BringToFront();

                this.BackColor = System.Drawing.Color.Black;
                hideBox.BringToFront();
                this.pinConnectionForm.BringToFront();
                this.Refresh();
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "PopReConnectMsg", ex.Message);
            }

        }

        /// <summary>
        /// 远程桌面弹窗消息
        /// </summary>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        /// <param name="right"></param>
        /// <param name="left"></param>
        public void PopMsg(string title, string msg, Action right, Action left, string rightbtn = null, string leftbtn = null)
        {
            // Shows a centred message control; when button texts are not given it uses default
            // "close window" and "keep remote window" captions.
            FormMsg formMsg = new FormMsg(new JObject{
                {"title",title },
                {"content",msg },
                {"logo","warn.png" },
                {"rightbtn",rightbtn ?? "关闭窗口" },
                {"leftbtn",leftbtn?? "保留远程窗口" },
                {"position","center" }
            },
            this,
            left,
            right
            );

            this.Controls.Add(formMsg);
            formMsg.BringToFront();
        }

        #endregion

        #region 远程创建系列


        /// <summary>
        /// Stops any running hook, makes sure the pin bar and hide strip exist, then creates the
        /// version-7 control, wires its connection events to this form and lets the RdpClient7
        /// wrapper start the connection with msg as the status text.
        /// </summary>
        public void CreateConnect(string msg)
        {
            try
            {
                if (hook != null)
                {
                    hook.Stop();//重连先清空
                }

                InitPinBar();
                InitHideBox();


                axMsRdpc7 = new AxMsRdpClient7NotSafeForScripting();//绘制生成
                axMsRdpc7.OnDisconnected += AxMsRdpc_OnDisconnected;
                axMsRdpc7.OnConnected += AxMsRdpc_OnConnected;
                axMsRdpc7.OnRequestGoFullScreen += AxMsRdpc_OnRequestGoFullScreen;
                axMsRdpc7.OnRequestLeaveFullScreen += AxMsRdpc_OnRequestLeaveFullScreen;
                axMsRdpc7.OnConfirmClose += AxMsRdpc_OnConfirmClose;

                // The wrapper gets the settings, and therefore the line chosen by SeletedLine,
                // plus a back reference to this form through remote.
                axMsRdpc = new RdpClient7(settings, axMsRdpc7);
                axMsRdpc.remote = this;
                axMsRdpc.InitRdp(msg);
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "CreateConnectMain", ex.Message);
            }

        }

        private void SeletedLine()
        {
            //检查是否之前选择过线路进行赋值
            var linesIndex = LocalStorageModel.GetLocalStorage(VpsId + "_Line", true);
            // Without a saved choice or a matching line, the last line is used: with three lines
            // the default index is 2.
            int index = settings.clientRdpConfig.linesInfo.Count - 1; //默认线路选择打印线路最后一位

            LogHelper.Exception(Tag, "SeletedLine", settings.clientRdpConfig.Port.ToString());
            //是否有选择过线路如果没有按照默认贴合创建线路映射
            if (String.IsNullOrEmpty(linesIndex))
            {
                // With no saved choice, the first line whose port and host match the configured
                // endpoint is chosen and saved: lines A:3389 and B:3390 with config B:3390 give
                // index 1.
                var i = 0;
                foreach (LineInfo item in settings.clientRdpConfig.linesInfo)
                {
                    if (item.Port.Equals(settings.clientRdpConfig.Port) && item.HostName.Equals(settings.clientRdpConfig.Hostname))
                    {
                        index = i;
                        LocalStorageModel.SetLocalStorage(VpsId + "_Line", index.ToString(), true);
                        break;
                    }
                    i++;
                }

            }
            else
            {
                // A saved index wins over the configured endpoint.
                index = Convert.ToInt32(linesIndex);
            }

            try
            {
                // An index outside the list, such as a value saved when the list was longer,
                // throws here and is ignored, so Hostname and Port stay as configured.
                LineInfo line = settings.clientRdpConfig.linesInfo[index];
                settings.clientRdpConfig.Hostname = line.HostName;
                settings.clientRdpConfig.Port = line.Port;
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Same sequence as CreateConnect but with the version-9 control and the RdpClient9
        /// wrapper; Init takes this path when the OS major version is above 7.
        /// </summary>
        public void CreateRDP9Connect(string msg)
        {
            try
            {
                if (hook != null)
                {
                    hook.Stop();//重连先清空
                }

                InitPinBar();
                InitHideBox();

                axMsRdpc9 = new AxMsRdpClient9NotSafeForScripting();//绘制生成
                axMsRdpc9.OnDisconnected += AxMsRdpc_OnDisconnected;
                axMsRdpc9.OnConnected += AxMsRdpc_OnConnected;
                axMsRdpc9.OnRequestGoFullScreen += AxMsRdpc_OnRequestGoFullScreen;
                axMsRdpc9.OnRequestLeaveFullScreen += AxMsRdpc_OnRequestLeaveFullScreen;
                axMsRdpc9.OnConfirmClose += AxMsRdpc_OnConfirmClose;
                axMsRdpc = new RdpClient9(settings, axMsRdpc9);
                axMsRdpc.remote = this;
                axMsRdpc.InitRdp(msg);
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "CreateConnectMain", ex.Message);
            }

        }

        /// <summary>
        /// 方法用于配置高级设置
        /// </summary>
        /// <param name="AdvancedSettings7"></param>
        /// <param name="AdvancedSettings8"></param>
        private void AdvancedSettings(MSTSCLib.IMsRdpClientAdvancedSettings6? AdvancedSettings7, MSTSCLib.IMsRdpClientAdvancedSettings7? AdvancedSettings8, MSTSCLib.IMsRdpClientAdvancedSettings8 AdvancedSettings9 = null)
        {

            // Sets port, password, audio, credential and performance options on the advanced
            // settings interfaces; the third interface is optional and only receives audio mode
            // and performance flags.
            AdvancedSettings7.RDPPort = clientRdpConfig.Port;
            if (clientRdpConfig.Password != null)
            {
                AdvancedSettings7.ClearTextPassword = clientRdpConfig.Password;
            }
            // Audio capture redirection defaults to on; a stored AudioRedirectionMode of "1" sets
            // AudioRedirectionMode to 1 on every interface and turns capture off.
            AdvancedSettings8.AudioCaptureRedirectionMode = true;
            var AudioRedirectionModeSetting = LocalStorageModel.GetLocalStorage("AudioRedirectionMode", true);
            if (AudioRedirectionModeSetting != null && AudioRedirectionModeSetting.Equals("1"))
            {
                AdvancedSettings7.AudioRedirectionMode = 1;
                AdvancedSettings8.AudioRedirectionMode = 1;
                if (AdvancedSettings9 != null)
                {
                    AdvancedSettings9.AudioRedirectionMode = 1;
                }

                AdvancedSettings8.AudioCaptureRedirectionMode = false;
            }
            AdvancedSettings7.EnableCredSspSupport = true;
            AdvancedSettings7.PublicMode = true;
            AdvancedSettings7.RedirectDevices = true;
            AdvancedSettings7.BitmapCacheSize = 0;
            AdvancedSettings8.BitmapCacheSize = 0;

            AdvancedSettings8.NetworkConnectionType = 1;
            // The listed flags sum to 1+2+4+8+32+64+128+256 = 495, which is applied to both
            // settings interfaces that accept it.
            int performanceFlags = 0;//设置默认性能标志
            performanceFlags += 1;//调色板8位
            performanceFlags += 2;//首选15位高彩色模式
            performanceFlags += 4;//首选16位高彩色模式
            performanceFlags += 8;//首选24位高彩色模式
            performanceFlags += 32;//允许桌面壁纸
            performanceFlags += 64;//启用动态地址更新
            performanceFlags += 128;//启用通知
            performanceFlags += 256;//允许在调整大小时缩放ActiveX控件
            AdvancedSettings7.PerformanceFlags = performanceFlags;
            AdvancedSettings7.ContainerHandledFullScreen = 1;//是否向ActiveX控件发送全屏模式更改动作
            if (AdvancedSettings9 != null)
            {
                AdvancedSettings9.PerformanceFlags = performanceFlags;
            }

            // ConnectToAdministerServer simply mirrors clientRdpConfig.Admin.
            if (clientRdpConfig.Admin)
            {
                AdvancedSettings7.ConnectToAdministerServer = true;
            }
            else
            {
                AdvancedSettings7.ConnectToAdministerServer = false;
            }
        }

        /// <summary>
        /// Treated like a request to leave full screen, restoring the sizable border.
        /// </summary>
        private void AxMsRdpc_OnConnectionBarPullDown(object? sender, EventArgs e)
        {
            AxMsRdpc_OnRequestLeaveFullScreen(sender, e);
        }

        private void AxMsRdpc_OnRequestLeaveFullScreen(object? sender, EventArgs e)
        {
            this.FormBorderStyle = FormBorderStyle.Sizable;
        }

        /// <summary>
        /// A borderless window lets the session fill the screen; TopMost is cleared so other
        /// windows can still come to the front.
        /// </summary>
        private void AxMsRdpc_OnRequestGoFullScreen(object? sender, EventArgs e)
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.TopMost = false;

        }

        private void AxMsRdpc_OnRequestContainerMinimize(object? sender, EventArgs e)
        {

        }
        private void AxMsRdpc_OnAuthenticationWarningDismissed(object? sender, EventArgs e)
        {

        }

        private void AxMsRdpc_OnAuthenticationWarningDisplayed(object? sender, EventArgs e)
        {

        }



        /// <summary>
        /// 给form系统菜单添加二级菜单
        /// </summary>
        /// <param name="form"></param>
        public void AddMultiLevelMenuItems(Form form)
        {
            // 获取系统菜单句柄
            IntPtr systemMenu = GetSystemMenu(form.Handle, false);

            // 创建一个弹出菜单
            IntPtr hSubMenu = CreatePopupMenu();


            // 将二级菜单项添加到弹出菜单中
            InsertMenu(hSubMenu, 2, MF_BYPOSITION, 100, "100%");
            // Scale items use their percentage as the command id (100 to 300), which lets WndProc
            // use the id directly as the scale factor.
            InsertMenu(hSubMenu, 3, MF_BYPOSITION, 125, "125%");
            InsertMenu(hSubMenu, 4, MF_BYPOSITION, 150, "150%");
            InsertMenu(hSubMenu, 5, MF_BYPOSITION, 175, "175%");
            InsertMenu(hSubMenu, 6, MF_BYPOSITION, 200, "200%");
            InsertMenu(hSubMenu, 6, MF_BYPOSITION, 250, "250%");
            InsertMenu(hSubMenu, 7, MF_BYPOSITION, 300, "300%");
            // 将弹出菜单关联到系统菜单项
            InsertMenu(systemMenu, 7, (int)MF_POPUP | MF_BYPOSITION, (int)hSubMenu, "缩放");
            // The scaling submenu is attached by passing its handle as the item id together with
            // MF_POPUP; the audio, camera and smart-resize items use ids 1000, 1001 and 1002.
            InsertMenu(systemMenu, 8, MF_BYPOSITION, 1000, "关闭音频重定向");
            InsertMenu(systemMenu, 9, MF_BYPOSITION, 1001, "关闭摄像头重定向");
            InsertMenu(systemMenu, 10, MF_BYPOSITION, 1002, "智能调整大小");
            // 100% starts checked, matching the initial CurrentCommond set at the end of this
            // method.
            CheckMenuItem(systemMenu, 100, MF_CHECKED);

            var AudioRedirectionModeSetting = LocalStorageModel.GetLocalStorage("AudioRedirectionMode", true);
            var VideoRedirectionModeSetting = LocalStorageModel.GetLocalStorage("VideoRedirectionMode", true);
            // Check marks for audio and camera are restored from the same local storage keys that
            // WndProc writes when the items are toggled.
            if (AudioRedirectionModeSetting != null && AudioRedirectionModeSetting.Equals("1"))
            {
                CheckMenuItem(systemMenu, 1000, MF_CHECKED);
            }
            if (VideoRedirectionModeSetting != null && VideoRedirectionModeSetting.Equals("1"))
            {
                CheckMenuItem(systemMenu, 1001, MF_CHECKED);
            }

            CurrentCommond = 100;

        }

        /// <summary>
        /// 添加线路的二级菜单
        /// </summary>
        public void AddLineMenu()
        {
            // Adds a line submenu only when more than one line exists, and only once per form,
            // since hSubLine stays non-zero after the first build.
            try
            {
                IntPtr systemmenu = GetSystemMenu(this.Handle, false);
                //判断是否存在线路
                if (settings.clientRdpConfig.linesInfo.Count > 1)
                {
                    // The checked line follows the same rule as SeletedLine: the saved index, or
                    // else the last line.
                    if (hSubLine == IntPtr.Zero)
                    {
                        hSubLine = CreatePopupMenu();

                        List<LineInfo> linesInfo = settings.clientRdpConfig.linesInfo;
                        //检查是否之前选择过线路进行赋值
                        var linesIndex = LocalStorageModel.GetLocalStorage(VpsId + "_Line", true);
                        int index = settings.clientRdpConfig.linesInfo.Count - 1; //默认线路选择打印线路最后一位

                        InsertMenu(systemmenu, 9, MF_BYPOSITION | (int)MF_POPUP, (int)hSubLine, "切换线路");

                        if (!String.IsNullOrEmpty(linesIndex))
                        {
                            index = Convert.ToInt32(linesIndex);
                        }

                        for (int j = 0; j < linesInfo.Count; j++)
                        {
                            //添加线路
                            var itemText = "线路" + (j + 1);
                            // Line items get ids 101 + j and captions numbered from 1, so three
                            // lines become ids 101 to 103; WndProc handles ids 101 to 109, so only
                            // the first nine lines can be switched from the menu.
                            InsertMenu(hSubLine, 7 + j, MF_BYPOSITION, 101 + j, itemText);
                            //默认选中的高亮状态
                            if (index == j)
                            {
                                CheckMenuItem(systemmenu, 101 + j, MF_CHECKED);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "AddLineMenu", ex.Message);
            }


        }

        /// <summary>
        /// Sends a HeartBeat message for this VpsId every 10 seconds while the timer runs.
        /// </summary>
        private void Timer1_Tick(object? sender, EventArgs e)
        {
            ClientPipeChannel.BuildResponseMessage("HeartBeat", "HeartBeatModule", new JObject(), VpsId).Send();
        }
        private void AxMsRdpc_OnFatalError(object? sender, IMsTscAxEvents_OnFatalErrorEvent e)
        {

        }

        private void AxMsRdpc_OnLogonError(object? sender, AxMSTSCLib.IMsTscAxEvents_OnLogonErrorEvent e)
        {
            // A logon error is reported to LoginModule as a failed login for this VpsId.
            NativeModuleManager.GetModule<LoginModule>().LoginFail(VpsId);
        }

        /// <summary>
        /// Marks the session connected, claims an unclaimed RDP clipboard window, loads the click
        /// and keyboard policy events, starts the input hook on the thread that owns the remote
        /// input window, reports login success, starts the heartbeat and removes the overlay. A
        /// missing child window makes First throw; the exception is logged and the later steps are
        /// skipped.
        /// </summary>
        private void AxMsRdpc_OnConnected(object? sender, EventArgs e)
        {

            try
            {
                InitPinBar();
                InitHideBox();

                IsConnected = true;
                #region 获取到rdp剪切板重定向的主机
                // The shared dictionary is locked while scanning, so two windows connecting
                // together cannot claim the same clipboard window.
                lock (AppConfig.rdpClipDic)
                {
                    foreach (var item in WindowHandleInfo.GetAllClip())      // 扫描现有窗体，替换掉程序自带的剪切板监听
                    {

                        if (!AppConfig.rdpClipDic.ContainsKey(item))
                        {

                            // The first unclaimed window is taken and its own clipboard listener
                            // removed, so clipboard updates reach it only through
                            // CheckAndModifyClipboard after the policy checks.
                            hWndRdpClipRdr = item;
                            SysApiHelpers.RemoveClipboardFormatListener(item);
                            AppConfig.rdpClipDic.Add(item, this.Handle);
                            break;
                        }

                    }

                }
                #endregion

                // A missing events array becomes an empty list, which leaves both filtered lists
                // empty.
                var events = config.Value<JArray>("securityPolicyConfig.events", new JArray());
                var eventSettings = JsonConvert.DeserializeObject<List<Event>>(events.ToJson());

                mouseEvents = eventSettings.Where(s => s.behavior.Equals(Behavior.CLICK)).ToList();
                keyBoardEvents = eventSettings.Where(s => s.behavior.Equals(Behavior.KEYBOARD_INPUT)).ToList();

                WindowHandleInfo.GetAllChildHandles(axMsRdpc.Handle);
                hook = new GlobalHook();
                var chlidList = WindowInfo.GetAllWindowByIntPtr(axMsRdpc.Handle);
                // The hook targets the thread that owns the IHWindowClass child window, where
                // remote keyboard and mouse input arrives.
                var rdpMainHandle = chlidList.Where(s => s.ClassName == "IHWindowClass").Select(s => s.Handle).First();
                axmsRdpHandler = chlidList.Where(s => s.ClassName == "OPContainerClass").Select(s => s.Handle).First();


                // Only the thread id is used; processId is discarded.
                int threadId = SysApiHelpers.GetWindowThreadProcessId(rdpMainHandle, out var processId);

                hook.Start(threadId, mouseEvents, keyBoardEvents, this);

                JObject data = new JObject();
                data.Add("filepath", EventLogPath);
                ClientPipeChannel.BuildResponseMessage("LoginSuccess", "LoginModule", data, VpsId).Send();
                timer1.Start();
                RemoveBgControl();
                
                // TopMost is toggled to raise the window over others without leaving it topmost.
                this.TopMost = true;
                this.BringToFront();
                this.TopMost = false;
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "AxMsRdpc_OnConnected", ex.Message);

            }
        }

        #endregion

        #region 加载远程览览显
        /// <summary>
        /// Fills the form with the Loading control and a short title until Init replaces both.
        /// </summary>
        public void LoadingConnect()
        {
            loading = new Loading();
            this.Controls.Add(loading);
            loading.Dock = DockStyle.Fill;
            this.Text = "飞鹰远程桌面";
            loading.BringToFront();
        }

        #endregion

        #region RemoteClientForm_FormClosing系列 释放相关连接
        /// <summary>
        /// 页面释放
        /// </summary>
        public void DisposeRemote()
        {
            // Writes the current time into info.json, stops and disposes the heartbeat timer,
            // releases this form's clipboard claim and disposes the client wrapper. Init calls it
            // before each connection, and the close paths call it on exit.
            try
            {
                OperateLog.ChangeInfoLog(TimeModel.CurTime, Path.Combine(EventLogPath, "info.json"));
                timer1?.Stop();
                timer1?.Dispose();

                // Only the key for this form's claimed window is removed, freeing that window for
                // other sessions.
                if (AppConfig.rdpClipDic.ContainsKey(hWndRdpClipRdr))
                {
                    AppConfig.rdpClipDic.Remove(hWndRdpClipRdr);
                }
                axMsRdpc?.Dispose();
                // Nulling the wrapper makes the pass-through properties fall back to axMsRdpc9.
                axMsRdpc = null;


            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "DisposeRemote", ex.Message);
            }
        }

        #endregion

        protected override void OnActivated(EventArgs e)
        {
            // Clearing the hook's key-down list on every focus change means keys pressed before
            // switching windows are not counted later.
            base.OnActivated(e);

            if (hook != null)
            {
                hook.keydownList.Clear();
            }
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);  //当我窗体发生变动 需要将list列表clear掉 不然会出现挂起导致误判
            if (hook != null)
            {
                hook.keydownList.Clear();
            }
        }

        /// <summary>
        /// 窗体关闭时
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unregisters the listener added in Load before the window handle goes away.
            SysApiHelpers.RemoveClipboardFormatListener(Handle);
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// 窗体关闭后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void RemoteClientForm_FormClosed(object? sender, FormClosedEventArgs e)
        {


        }

        /// <summary>
        /// 窗体关闭前触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void RemoteClientForm_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // Decides whether a close may proceed. An open exit or hang-up control is brought
            // forward instead. A live session shows a confirm, hang-up or exit control with the
            // close cancelled, and any other case reports the close, tears down the session and
            // disposes the form.
            try
            {

                Control control = null;
                //判断， GetControl中如果返回为true 就取消关闭改为控制控件所在窗体焦点

                if (GetControl("ExitRemote", ref control) && control != null)
                {
                    // While an exit control is showing, further close requests only bring it
                    // forward, marshalled to the UI thread when needed.
                    e.Cancel = true;
                    var exitRemote = (control as ExitRemote);
                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke(new Action(() => { exitRemote.BringToFront(); }));
                        return;
                    }
                    exitRemote.BringToFront();
                    return;
                }
                else if (GetControl("HangupSetting", ref control) && control != null)
                {
                    // The same applies while the hang-up settings control is open.
                    e.Cancel = true;
                    var hangupSetting = (control as HangupSetting);
                    if (this.InvokeRequired)
                    {
                        this.BeginInvoke(new Action(() => { hangupSetting.BringToFront(); }));
                        return;
                    }
                    hangupSetting.BringToFront();
                    return;
                }
                else if (!IsClosing && axMsRdpc != null && axMsRdpc.Connected == 1 && axMsRdpc.Created)
                {
                    IsClosing = true;
                    e.Cancel = true;
                    // Completed by whichever button the user presses in the hang-up or exit
                    // control; the handler awaits it after the close has already been cancelled.
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                    if (VpsDeviceType.Equals("third"))
                    {
                        // Third-party devices get a plain confirm: confirming closes again, and
                        // cancelling removes the message and allows a later confirm.
                        PopMsg("提示", "确定要断开当前远程连接？", () =>
                        {//关闭窗口
                            IsClosing = true;
                            this.Close();
                        }, () =>
                        {
                            IsClosing = false;//保留远程窗口
                            this.Controls.RemoveByKey("FormMsg");
                        }, "确认", "取消");
                        return;
                    }
                    else
                    {

                        // Own devices with a hang-up time above 1 minute get the hang-up settings
                        // control; confirming stores the chosen time and closes, and cancelling
                        // stores "1" and keeps the window.
                        if (settings != null && settings.HangUpMinutes > 1)
                        {
                            PopHandUpSetting((val) =>
                            {
                                if (settings.HangUpMinutes > 1)
                                {
                                    VpsManagerModule vpsManagerModule = NativeModuleManager.GetModule<VpsManagerModule>();
                                    vpsManagerModule.SetHandUpTime(VpsId, val);

                                }
                                tcs.SetResult(true);//关闭窗口
                                this.Close();

                            }, () =>
                            {
                                if (settings.HangUpMinutes > 1)
                                {
                                    VpsManagerModule vpsManagerModule = NativeModuleManager.GetModule<VpsManagerModule>();
                                    vpsManagerModule.SetHandUpTime(VpsId, "1");
                                }

                                tcs.SetResult(true);//保留远程窗口
                                IsClosing = false;
                            });
                        }
                        else
                        {
                            // Otherwise the exit control is shown centred; confirming shows a
                            // "disconnecting" overlay, stores a non-empty chosen state for the
                            // VPS, releases the session and closes.
                            ExitRemote exitRemote = new ExitRemote((val) =>
                            {
                                ConnectLoadPage("连接正在断开");
                                if (!string.IsNullOrEmpty(val))
                                {
                                    VpsManagerModule vpsManagerModule = NativeModuleManager.GetModule<VpsManagerModule>();

                                    vpsManagerModule.SetVpsState(VpsId, val);
                                }
                                tcs.SetResult(true);//关闭窗口
                                DisposeRemote();
                                this.Close();

                            }, () =>
                            {
                                tcs.SetResult(true);//保留远程窗口
                                IsClosing = false;
                            });
                            exitRemote.Location = new Point((this.Width - exitRemote.Width) / 2, (this.Height - exitRemote.Height) / 2);
                            System.Diagnostics.Trace.WriteLine("Location.X:" + exitRemote.Location.X + ",Location.Y:" + this.Location.Y);
                            this.Controls.Add(exitRemote);
                            exitRemote.Show();
                            exitRemote.BringToFront();
                        }
                    }
                    await tcs.Task;
                    return;
                }
                else
                {
                    // Teardown: reports the close, shows a disconnecting overlay, releases the
                    // client, drops this VpsId from RDPUIHelper.mRDPControllerMap, stops the hook,
                    // clears the controls and disposes the form.
                    RDPControllerManagerModule rdpControllerManagerModule = NativeModuleManager.GetModule<RDPControllerManagerModule>();
                    rdpControllerManagerModule.RDPClientClosed(VpsId, EventLogPath);
                    ConnectLoadPage("连接断开中");
                    DisposeRemote();

                    if (RDPUIHelper.mRDPControllerMap.ContainsKey(VpsId))
                    {
                        RDPUIHelper.mRDPControllerMap.Remove(VpsId);
                    }
                    if (hook != null)
                    {
                        hook.Stop();
                    }
                    LogHelper.Warn(Tag, "RemoteClientForm_FormClosed", "closed");
                    this.Controls.Clear();
                    IsClosing = true;
                    this.Dispose();
                }

            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "RemoteClientForm_FormClosing", ex.Message);
            }

        }

        /// <summary>
        /// 查询当前控件是否存在控制用的窗体如果存在返回控制控件
        /// </summary>
        /// <param name="name"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        private bool GetControl(string name, ref Control control)
        {
            // Looks up a direct child by its Name key and returns the first match through control;
            // on any exception it logs and returns false.
            try
            {
                //param1:查询时用的key param2:查询到后传入的对应的控件 param3:返回是否存在
                control = null;
                bool isResult = false;
                if (this.Controls.ContainsKey(name))
                {
                    var index = this.Controls.IndexOfKey(name);
                    control = this.Controls[index];
                    isResult = true;
                }
                return isResult;
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "GetControl", ex.Message);

                return false;
            }
        }



        #endregion

        #region 服务器通讯
        //远程前，检查远程服务器挂机状态
        public void SyncHangUpTime()
        {
            // Requests a hang-up time sync for this VPS; when hang-up was previously off, it waits
            // up to 3000 ms on a "SyncHandupTime" event that reports a changed state through a
            // warning on the pin bar.
            var oldStatus = settings.IsOpenHandUp;
            var isContinue = true;
            VpsManagerModule vpsManagerModule = NativeModuleManager.GetModule<VpsManagerModule>();
            vpsManagerModule.SyncHandupTime(VpsId);

            if (!oldStatus)
            {
                TaskHelpers.AddEvent("SyncHandupTime", () =>
                {

                    if (oldStatus != settings.IsOpenHandUp)
                    {
                        pinConnectionForm.pinConnectionBar.PopWaringForm("挂机设置", "已为您同步挂机状态", "pictureBox1.Image");
                        if (devicesInfos.isUsingByOther)
                        {
                            isContinue = false;
                            return;

                        }
                    }
                }).Wait(3000);
            }
        }

        /// <summary>
        /// 挂机设置弹窗展示
        /// </summary>
        public void PopHandUpSetting(Action<string> right, Action left)
        {
            // Shows the hang-up settings control centred on the form, seeded with the current
            // HangUpMinutes; right receives the chosen value and left handles cancel.
            try
            {
                HangupSetting hangupSetting = new HangupSetting(right, left, settings.HangUpMinutes);
                hangupSetting.Location = new Point((this.Width - hangupSetting.Width) / 2, (this.Height - hangupSetting.Height) / 2);
                this.Controls.Add(hangupSetting);
                hangupSetting.BringToFront();
                hangupSetting.BackColor = Color.FromArgb(255, 255, 255);
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "PopHandUpSetting", ex.Message);
            }
        }

        #endregion
        /// <summary>
        /// 处理系统菜单命令与剪切板更新消息
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // 缩放处理
            if (m.Msg == 274)
            {
                //取出系统菜单handle标识
                IntPtr hMenu = GetSystemMenu(this.Handle, false);
                // Message 274 carries the system-menu command id in WParam, and the switch matches
                // the ids inserted by AddMultiLevelMenuItems and AddLineMenu.
                int wparam = m.WParam.ToInt32();
                //根据鼠标点击的菜单项获取对应选定的菜单状态
                switch (wparam)
                {

                    // Line items 101 to 109: the choice is saved and applied to the settings, all
                    // controls are removed, and the wrapper is asked to reconnect with a
                    // line-switch message.
                    case 101:
                    case 102:
                    case 103:
                    case 104:
                    case 105:
                    case 106:
                    case 107:
                    case 108:
                    case 109:
                        if (wparam < 110)
                        {
                            CheckLineMenu(wparam);
                            //移除控制面板
                            this.Controls.Clear();
                            axMsRdpc.Reconnect("", "线路切换中，将重新为您连接服务器");
                        }

                        break;
                    // Scale items: the check mark moves from CurrentCommond to the new item, and
                    // the remote session is resized only when the value differs from
                    // lastScaleFactor.
                    case 100:
                    case 125:
                    case 150:
                    case 175:
                    case 200:
                    case 250:
                    case 300:
                        //先将CurrentCommond菜单选项的check状态设置为未选中
                        CheckMenuItem(hMenu, CurrentCommond, MF_UNCHECKED);
                        //新选中的菜单项设置为选中
                        CheckMenuItem(hMenu, wparam, MF_CHECKED);
                        //将当前选中的默认值赋值到CurrentCommond
                        CurrentCommond = wparam;
                        // For example, choosing 150 on a 1600x900 client sends 1600x900 as both
                        // desktop and physical size with a desktop scale of 150 and a device scale
                        // of 100.
                        if (wparam != lastScaleFactor)
                        {
                            try
                            {
                                lastScaleFactor = currentScaleFactor = wparam;
                                IsScale = true;
                                if (currentScaleFactor == 100)
                                {
                                    // Returning to 100 sends MaximumSize minus the caption height
                                    // instead of the client size and clears IsScale, so later
                                    // resizes stop resending settings.
                                    GetMaxScreenRect();
                                    ((MSTSCLib.IMsRdpClient9)this.GetOcx()).UpdateSessionDisplaySettings(
                                      (uint)this.MaximumSize.Width,
                                      (uint)(this.MaximumSize.Height - SystemInformation.CaptionHeight),
                                      (uint)this.MaximumSize.Width,
                                      (uint)(this.MaximumSize.Height - SystemInformation.CaptionHeight),
                                      0, (uint)currentScaleFactor, 100);
                                    IsScale = false;
                                    return;
                                }

                                ((MSTSCLib.IMsRdpClient9)this.GetOcx()).UpdateSessionDisplaySettings(
                                    (uint)ClientSize.Width,
                                    (uint)ClientSize.Height,
                                    (uint)ClientSize.Width,
                                    (uint)ClientSize.Height,
                                    0, (uint)currentScaleFactor, 100);

                            }
                            catch (Exception)
                            {
                                LogHelper.Exception(Tag, "WndProc", currentScaleFactor.ToString());
                            }


                        }
                        break;
                    // Audio and camera items flip their check mark and store "1" or "0"; the
                    // stored audio value is read again by AdvancedSettings and both values by
                    // AddMultiLevelMenuItems.
                    case 1000:
                        bool audioChecked = ToggleMenuItemCheckState(wparam);
                        LocalStorageModel.SetLocalStorage("AudioRedirectionMode", audioChecked ? "1" : "0", true);
                        break;
                    case 1001:
                        bool videoChecked = ToggleMenuItemCheckState(wparam);
                        LocalStorageModel.SetLocalStorage("VideoRedirectionMode", videoChecked ? "1" : "0", true);
                        break;
                    // Smart resize flips IntelligentAdjustment; switching it off sends
                    // desktopWidth/desktopHeight as the desktop size with the current client as
                    // the physical size.
                    case 1002:
                        try
                        {
                            // The flag is flipped before the call, so if the call throws, the flag
                            // stays changed while its check mark is not toggled.
                            IntelligentAdjustment = !IntelligentAdjustment;
                            if (!IntelligentAdjustment)
                            {
                                ((MSTSCLib.IMsRdpClient9)this.GetOcx()).UpdateSessionDisplaySettings((uint)desktopWidth, (uint)desktopHeight, (uint)ClientSize.Width, (uint)ClientSize.Height, 0, (uint)currentScaleFactor, 100);
                            }
                            ToggleMenuItemCheckState(wparam);
                        }
                        catch (Exception)
                        {
                            LogHelper.Exception(Tag, "WndProc_IntelligentAdjustment", IntelligentAdjustment.ToString());
                        }
                        break;
                }

            }
            // Clipboard updates are checked asynchronously, and the message still reaches
            // base.WndProc below.
            if (m.Msg == WM_CLIPBOARDUPDATE)
            {
                CheckAndModifyClipboard(m);
            }
            base.WndProc(ref m);

        }


        /// <summary>
        /// 远程切入第三方线路
        /// </summary>
        /// <param name="id"></param>
        public  void CheckLineMenu(int id)
        {
            //取出系统菜单handle标识
            IntPtr hMenu = GetSystemMenu(this.Handle, false);
            //将线路的菜单全部处理成未勾选状态
            for (int i = 101; i < 110; i++)
            {
                // Clears the check on every line id 101 to 109, applies line id - 101 to the
                // settings, for example id 102 selects index 1, saves that index for SeletedLine
                // and checks the chosen item.
                CheckMenuItem(hMenu, i, MF_UNCHECKED);
            }
            //获取选项的赋值
            int index = id - 101;
            LineInfo lineInfo = settings.clientRdpConfig.linesInfo[index];
            settings.clientRdpConfig.Hostname = lineInfo.HostName;
            settings.clientRdpConfig.Port = lineInfo.Port;

            LocalStorageModel.SetLocalStorage(VpsId + "_Line", (id - 101).ToString(), true);
            // 对于菜单中的每个选项，更新其状态
            CheckMenuItem(hMenu, id, MF_CHECKED);
        }


        /// <summary>
        /// Filters a clipboard update before passing it to the claimed RDP clipboard window, so the
        /// remote side only sees content the policies allow.
        /// </summary>
        public async void CheckAndModifyClipboard(System.Windows.Forms.Message m)
        {

            try
            {
                // The no-permission text is written by IsRemoteToLocal itself; ignoring it stops
                // that write from triggering another round of checks.
                if (System.Windows.Forms.Clipboard.GetText().Equals("抱歉,您无权限操作"))
                {
                    return;
                }
                IDataObject dataObject = null;
                // Reading the clipboard can throw while another process holds it open, so up to 3
                // attempts are made 100 ms apart; if all fail, dataObject stays null and nothing
                // is forwarded.
                var attempts = 3;
                while (attempts > 0)
                {
                    try
                    {
                        dataObject = System.Windows.Forms.Clipboard.GetDataObject();
                        break;
                    }
                    catch (ExternalException ex)
                    {
                        attempts--;
                        await Task.Delay(100); // 延迟一段时间再尝试（可以根据实际情况调整延迟时间）
                        LogHelper.Exception(Tag, "CheckAndModifyClipboard", ex.Message, VpsId);
                    }
                }


                // The update is forwarded only when both directions pass; IsRemoteToLocal runs
                // first and may already have replaced the clipboard.
                if (dataObject != null && this.IsRemoteToLocal(dataObject) && this.IsLocalToRemote(dataObject))
                {
                    SysApiHelpers.PostMessage(hWndRdpClipRdr, (uint)m.Msg, m.LParam, m.WParam);

                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "CheckAndModifyClipboard", ex.Message, VpsId);
            }
        }

        /// <summary>
        /// 检查剪切板内容是否符合本地复制到远程需求内容
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        private bool IsLocalToRemote(IDataObject dataObject)
        {
            // Returns false when the clipboard holds text under an intercepting copy-to-VPS
            // policy, or dropped files under an intercepting upload policy; any other combination
            // passes.
            if (copyContentToVps == SecurityPolicy.INTERCEPT && dataObject.GetDataPresent(DataFormats.Text)
                        || uploadFile == SecurityPolicy.INTERCEPT && dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 生成剪切板事件通知对象
        /// </summary>
        /// <param name="securityPolicy"></param>
        private Event CreateClipBoardEvent(SecurityPolicy securityPolicy)
        {
            // Builds the event handed to ProcessSecurityPolicy: MARK, WARN and INTERCEPT each get
            // their own name, and any other policy leaves the name empty; id is 0 and behavior is
            // KEYBOARD_INPUT.
            var name = string.Empty;
            switch (securityPolicy)
            {
                case SecurityPolicy.MARK:
                    name = "剪切板标记事件";
                    break;
                case SecurityPolicy.WARN:
                    name = "剪切板警告事件";
                    break;
                case SecurityPolicy.INTERCEPT:
                    name = "剪切板拦截事件";
                    break;

            }

            return new Event()
            {
                id = 0,
                name = name,
                effect = securityPolicy,
                target = "",
                behavior = Behavior.KEYBOARD_INPUT
            };
        }
        /// <summary>
        /// 检查剪切板检查是否符合远程传送到本地的数据
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        private bool IsRemoteToLocal(IDataObject dataObject)
        {
            // Decides whether clipboard data coming from the remote side may stay; when it may
            // not, the clipboard is overwritten with a no-permission text and false is returned.
            DataObject noPermissionData = new DataObject(DataFormats.Text, "抱歉,您无权限操作");
            var result = true;
            var fileFmt = "FileGroupDescriptorW";
            var fileContent = "FileContents";
            // Both remote-to-local policies are re-read from config on each call.
            Enum.TryParse(config.Value<string>("securityPolicyConfig.copyContentToLocal", string.Empty), out copyContentToLocal);
            Enum.TryParse(config.Value<string>("securityPolicyConfig.downloadFile", string.Empty), out downloadFile);
            var formats = dataObject.GetFormats().ToList();
            var fileDropList = Clipboard.GetFileDropList();

            // Text is checked only when the formats include all three markers listed here, and the
            // result comes from RDPUIHelper.ProcessSecurityPolicy.
            if (copyContentToLocal != SecurityPolicy.NONE
                  && formats.Contains("CanIncludeInClipboardHistory")
                  && formats.Contains("CanUploadToCloudClipboard") //截图文件标识
                  && formats.Contains("Text") //复制文字标识
                  )
            {
                result = RDPUIHelper.ProcessSecurityPolicy(copyContentToVps, this, CreateClipBoardEvent(copyContentToVps));

            }
            // Remote files are recognised by FileGroupDescriptorW plus FileContents with an empty
            // local file-drop list; this check runs after the text check and overwrites its
            // result.
            if (downloadFile != SecurityPolicy.NONE
                            && dataObject.GetDataPresent(fileFmt)
                            && dataObject.GetDataPresent(fileContent)
                            && fileDropList.Count == 0)
            {
                result = RDPUIHelper.ProcessSecurityPolicy(downloadFile, this, CreateClipBoardEvent(downloadFile));
            }
            if (!result)
            {
                Clipboard.SetDataObject(noPermissionData);
            }
            return result;
        }


        /// <summary>
        /// 将菜单栏选项转为勾选态
        /// </summary>
        /// <param name="command"></param>
        private bool ToggleMenuItemCheckState(int command)
        {
            // Reads the item's state by command id and flips its check mark, returning the new
            // state; if anything throws, it logs and returns false.
            try
            {
                IntPtr hMenu = GetSystemMenu(this.Handle, false);
                int state = GetMenuState(hMenu, command, MF_BYCOMMAND);

                if ((state & MF_CHECKED) == MF_CHECKED)
                {
                    CheckMenuItem(hMenu, command, MF_UNCHECKED); // 设置为未选中状态
                    return false;
                }
                else
                {
                    CheckMenuItem(hMenu, command, MF_CHECKED); // 设置为选中状态
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception(Tag, "ToggleMenuItemCheckState", ex.Message);
            }

            return false;

        }

        private void ShowExitConfirmation(bool isOpenHandUp)
        {
            Task.Run(() =>
            {
            });

        }


        /// <summary>
        /// Creates the warning control once and reuses it, restarting its timer and making it
        /// visible, then places it 50 pixels from the right edge and 10 pixels from the top.
        /// </summary>
        public void PopWaringMsg(string title, string content, string icon)
        {

            if (waringForm == null)
            {
                waringForm = new WaringForm();
                this.Controls.Add(waringForm);
                SysApiHelpers.SetParent(waringForm.Handle, this.Handle);
            }
            else
            {
                waringForm.StartTimer();
                waringForm.Visible = true;
            }
            waringForm.Init(title, content, icon);

            waringForm.Location = new Point(this.Width - waringForm.Width - 50, 10);
            waringForm.BringToFront();
        }


        public void SetForegroundWindow(IntPtr windowHandle)
        {
            // Runs off the UI thread: it restores the window if needed, focuses it unless
            // minimized, then sets and clears the topmost state 50 ms apart to lift it above other
            // windows.
            TaskHelpers.Run(() =>
            {
                WindowPlacement placement = new WindowPlacement();
                SysApiHelpers.GetWindowPlacement(windowHandle, ref placement);
                if (placement.showCmd != 3)
                {
                    SysApiHelpers.ShowWindow(windowHandle, 3);//恢复
                }
                if (placement.showCmd != 2)//不是最小化状态的话 置顶操作
                {
                    SysApiHelpers.SetForegroundWindow(windowHandle);
                }

                Thread.Sleep(50);

                SysApiHelpers.SetWindowPos(windowHandle, -1, 0, 0, 0, 0, 3);//置顶

                Thread.Sleep(50);

                SysApiHelpers.SetWindowPos(windowHandle, -2, 0, 0, 0, 0, 3);//取消置顶状态

            });
        }

        public void StartWaterMark()
        {
            // Adds a watermark window as a child of this form, covering it at 15% opacity.
            WaterMarkWin w = new WaterMarkWin(this);
            w.Dock = DockStyle.Fill;
            SysApiHelpers.SetParent(w.Handle, this.Handle);
            w.Show();
            w.Opacity = 0.15;
            w.Location = new Point(0, 0);

        }

        private static Rectangle GetCurrentWindowScreenBounds()
        {
            // Uses the screen of whichever window currently has the foreground, not necessarily
            // this form.
            return Screen.FromHandle(SysApiHelpers.GetForegroundWindow()).Bounds;
        }

        static public Rectangle GetMaxScreenRect()
        {
            // Takes the working area of the widest screen; on equal widths the first one found
            // wins, and the location stays at 0,0, so only the size is meaningful.
            Rectangle rect = Rectangle.Empty;
            foreach (Screen scr in Screen.AllScreens)
            {
                if (scr.WorkingArea.Width > rect.Width)
                {
                    rect.Width = scr.WorkingArea.Width;
                    rect.Height = scr.WorkingArea.Height;
                }
            }
            return rect;
        }
        public Rectangle GetWorkAreaRectangle()
        {
            // Working area of the screen that contains this form, used by Resize to size a
            // maximised window.
            return Screen.GetWorkingArea(this);
        }

        private void RemoteClientForm_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// 获取select最大的size屏幕
        /// </summary>
        /// <returns></returns>
        private Screen GetMaxScreenSize()
        {
            // Picks the screen with the largest bounds area; on equal areas the earlier screen is
            // kept.
            Screen[] screens = Screen.AllScreens;
            Screen largestScreen = screens[0];

            foreach (Screen screen in screens)
            {
                if (screen.Bounds.Width * screen.Bounds.Height > largestScreen.Bounds.Width * largestScreen.Bounds.Height)
                {
                    largestScreen = screen;
                }
            }
            return largestScreen;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns timer1 and timer2, before the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates both timers in the components container, wires the close, load and key handlers,
        /// and finally runs SetSize, so every constructor leaves the form sized to the largest
        /// working area.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteClientForm));
            timer1 = new System.Windows.Forms.Timer(components);
            timer2 = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            AutoScaleDimensions = new SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            ClientSize = new Size(284, 261);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "RemoteClientForm";
            FormClosing += RemoteClientForm_FormClosing;
            FormClosed += RemoteClientForm_FormClosed;
            Load += RemoteClientForm_Load;
            KeyDown += RemoteClientForm_KeyDown;
            ResumeLayout(false);
            SetSize();
        }


        #region 扩展原始DLL方式
        /// <summary>
        /// Inserts a menu item at a position or command id set by the flags; the text is sent as
        /// Unicode to match CharSet.Unicode.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "InsertMenu", CharSet = CharSet.Unicode)]
        private static extern int InsertMenu(IntPtr hMenu, int position, int flags, int itemId, string itemText);


        /// <summary>
        /// Passing false returns the window's current system menu for editing instead of resetting
        /// it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetSystemMenu", SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Creates the empty submenu that is later attached to the system menu with MF_POPUP.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "CreatePopupMenu", SetLastError = true)]
        private static extern IntPtr CreatePopupMenu();

        /// <summary>
        /// 勾选/取消勾选菜单选项 必须是 转为IntPtr 才可以
        /// </summary>
        /// <param name="hMenu"></param>
        /// <param name="uIDCheckItem"></param>
        /// <param name="uCheck"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "CheckMenuItem", SetLastError = true)]
        public static extern bool CheckMenuItem(IntPtr hMenu, uint uIDCheckItem, uint uCheck);

        /// <summary>
        /// 获取当前焦点
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();
        #endregion

        #region demo开发期间使用的生成桌面菜单的代码

        // 菜单项常量定义
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Makes the position argument of InsertMenu a zero-based index rather than a command id.
        /// </summary>
        private const int MF_BYPOSITION = 0x00000400;

        private const int ID_ZOOM_MENU = 1;
        private const int ID_ZOOM_50 = 2;
        private const int ID_ZOOM_75 = 3;
        private const int ID_ZOOM_100 = 4;

        /// <summary>
        /// Marks an inserted item as a submenu whose item id is the submenu handle.
        /// </summary>
        public const uint MF_POPUP = 0x0010;// 用于创建弹出菜单窗口

        const int MF_STRING = 0;

        const int MF_BYCOMMAND = 0x00000000;
        /// <summary>
        /// Check flags for CheckMenuItem; ToggleMenuItemCheckState tests this bit in the value
        /// returned by GetMenuState.
        /// </summary>
        const int MF_CHECKED = 0x00000008;
        const int MF_UNCHECKED = 0x00000000;


        #endregion


        /// <summary>
        /// Int overload used with this class's int flag constants; with MF_BYCOMMAND, which is 0,
        /// items are found by command id, including items inside submenus.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "CheckMenuItem")]
        static extern int CheckMenuItem(IntPtr hMenu, int uIDCheckItem, int uCheck);


        /// <summary>
        /// Returns the item's state flags, which include the checked bit, and returns -1 when the
        /// item does not exist.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int GetMenuState(IntPtr hMenu, int uIDItem, int uFlags);
    }
}
