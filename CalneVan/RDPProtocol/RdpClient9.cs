/*
 * Drives a version-9 Remote Desktop ActiveX control behind the BaseRdpClient contract. InitRdp
 * posts one job to RDPUIHelper.form's thread. That job shows the loading page, adds the control to
 * remote, applies server, static, connection-bar, redirect, display and performance settings in
 * that order, and then connects. Properties forward to the control, and server details, size and
 * IsAdmin come from the base class built from VPSSettings. Unlike the version-7 wrapper, Connect
 * calls the control on the caller's thread, performance flags are written through both
 * AdvancedSettings9 and AdvancedSettings7, and RdpClientDispose rethrows disposal errors.
 */
using AxMSTSCLib;
using CalneVan.Forms;
using CalneVan.Model;
using CalneVan.Utils.Helpers;
using CalneVan.View;
using CalneVan.View.Controls;
using MSTSCLib;
using System;
using System.Windows.Forms;

namespace CalneVan.RDPProtocol
{
    /// <summary>
    /// rdp9 的实现逻辑
    /// </summary>
    public partial class RdpClient9 : BaseRdpClient
    {
        private static readonly string Tag = "RdpClient9";
#pragma warning disable CA1416 // 验证平台兼容性
        /// <summary>
        /// Handed in by the constructor; Dispose, RdpClientDispose and Reconnect all dispose it.
        /// </summary>
        public AxMsRdpClient9NotSafeForScripting rdpClient;
        /// <summary>
        /// Must be assigned before InitRdp, CreateRdpClient or Reconnect, each of which
        /// dereferences it.
        /// </summary>
        public override RemoteClientForm remote { get; set; }
        public RdpClient9(VPSSettings settings, AxMsRdpClient9NotSafeForScripting axMsRdpClient9NotSafe) : base(settings)
        {
            rdpClient = axMsRdpClient9NotSafe;
		}
        public override ExtendedDisconnectReasonCode ExtendedDisconnectReason => rdpClient.ExtendedDisconnectReason;
        public override bool FullScreen
        {
            get => rdpClient.FullScreen;
            set => rdpClient.FullScreen = value;
        }
        public override short Connected => rdpClient.Connected;
        /// <summary>
        /// Returns false once RdpClientDispose has set rdpClient to null.
        /// </summary>
        public override bool Created => rdpClient?.Created ?? false;
         public override IntPtr Handle => rdpClient.Handle;
        public override void Connect()
        {
           // Not posted to the UI thread, so the control is reached from whichever thread calls
           // this. It does nothing once rdpClient is null.
           rdpClient?.Connect();
        }
        public override void Dispose()
        {
            rdpClient?.Dispose();
        }
        public override object GetOcx()
        {
            return rdpClient.GetOcx();
        }
        public override void AddWaringForm(WaringForm waringForm)
        {
            // The warning form becomes a child control and is disposed along with the RDP control.
            rdpClient.Controls.Add(waringForm);
        }
        /// <summary>
        /// Disposes the control, then synchronously on remote's thread passes msg and retry, joined
        /// by a space, to CreateRDP9Connect. For example, "Connecting" and "3" give "Connecting 3".
        /// Errors are logged and not rethrown.
        /// </summary>
        public override void Reconnect(string retry, string msg)
        {
            try
            {
                rdpClient.Dispose();
                remote.Invoke(() =>
                {
                    remote.CreateRDP9Connect(msg + " " + retry);
                });
            }
            catch (Exception e)
            {
                LogHelper.Exception(Tag, nameof(Reconnect), e.Message);
            }
        }
        public override void RdpInitConnBar()
        {
            rdpClient.AdvancedSettings6.DisplayConnectionBar = false;
            rdpClient.AdvancedSettings7.PinConnectionBar = false;
            rdpClient.AdvancedSettings6.BitmapVirtualCache32BppSize = 48;
        }
        public override void RdpInitRedirect()
        {
            RedirectDevice();
        }
        public override void RdpInitDisplay()
        {
            rdpClient.AdvancedSettings6.ContainerHandledFullScreen = 1;
            // The remote desktop size is fixed from the base Height and Width at setup time.
            rdpClient.DesktopHeight = Height;
            rdpClient.DesktopWidth = Width;
            // This and CachePersistenceActive = 0 switch off the persisted bitmap cache.
            rdpClient.AdvancedSettings8.BitmapPersistence = 0;
            rdpClient.AdvancedSettings8.CachePersistenceActive = 0;
        }
        public override void RdpInitPerformance()
        {
            rdpClient.AdvancedSettings8.NetworkConnectionType = 1;
            // Distinct bits, so the sum equals a bitwise OR: 1+2+4+8+32+64+128+256 = 495 (0x1EF),
            // with 0x10 unset. A flag added twice would carry into a different bit.
            int performanceFlags = 0;
            performanceFlags += 0x01; // TS_PERF_DISABLE_WALLPAPER 			0x00000001
            performanceFlags += 0x02; // TS_PERF_DISABLE_FULLWINDOWDRAG		0x00000002
            performanceFlags += 0x04; // TS_PERF_DISABLE_MENUANIMATIONS		0x00000004
            performanceFlags += 0x08; // TS_PERF_DISABLE_THEMING			    0x00000008
            performanceFlags += 0x20; // TS_PERF_DISABLE_CURSOR_SHADOW		0x00000020
            performanceFlags += 0x40; // TS_PERF_DISABLE_CURSORSETTINGS		0x00000040
            performanceFlags += 0x80; // TS_PERF_ENABLE_FONT_SMOOTHING		0x00000080
            performanceFlags += 0x100;  // TS_PERF_ENABLE_DESKTOP_COMPOSITION	0x00000100
            // The same value is written through both the version-9 and version-7 settings
            // interfaces.
            rdpClient.AdvancedSettings9.PerformanceFlags = performanceFlags;
            rdpClient.AdvancedSettings7.PerformanceFlags = performanceFlags;
            rdpClient.AdvancedSettings7.ContainerHandledFullScreen = 1;
        }
        public override void CreateRdpClient()
        {
            // lock(this) keeps concurrent calls on one instance from interleaving. BeginInit and
            // EndInit wrap the setup while the control is added to remote, which brings the
            // ActiveX control into existence for the settings that follow.
            lock (this)
            {
                this.rdpClient.BeginInit();
                this.rdpClient.Dock = DockStyle.Fill;
                rdpClient.Enabled = true;
                // The fixed name allows the control to be located by name among remote's children.
                rdpClient.Name = "RDPRemoteControl";
                remote.Controls.Add(this.rdpClient);
                this.rdpClient.EndInit();
            }
        }
        public override void RdpInitServerInfo()
        {
            this.rdpClient.Server = this.Server;
            this.rdpClient.UserName = this.UserName;
            this.rdpClient.AdvancedSettings7.RDPPort = this.RDPPort;
            // The password is passed to the control as clear text from the base class.
            this.rdpClient.AdvancedSettings7.ClearTextPassword = this.PassWord;
        }
        public override void RdpInitStatic()
        {
            // KeyboardHookMode 0 applies Windows key combinations locally instead of sending them
            // to the remote session.
            rdpClient.SecuredSettings3.KeyboardHookMode = 0;
            rdpClient.AdvancedSettings7.ContainerHandledFullScreen = 1;
            rdpClient.AdvancedSettings8.AudioCaptureRedirectionMode = true;
            rdpClient.ColorDepth = 32;
            rdpClient.FullScreen = false;
            rdpClient.AdvancedSettings7.PublicMode = true;
            rdpClient.AdvancedSettings7.RedirectDevices = true;
            rdpClient.AdvancedSettings8.BitmapPeristence = 0;
            // keepAliveInterval is in milliseconds (30 s); overallConnectionTimeout is in seconds
            // (600 s).
            rdpClient.AdvancedSettings2.keepAliveInterval = 30000;
            rdpClient.AdvancedSettings2.overallConnectionTimeout = 600;
            rdpClient.AdvancedSettings7.EnableCredSspSupport = true;
            rdpClient.AdvancedSettings5.AuthenticationLevel = 2;
            rdpClient.AdvancedSettings5.EnableAutoReconnect = true;
            // This assignment runs after the AdvancedSettings7 PublicMode line above.
            rdpClient.AdvancedSettings6.PublicMode = false;
            rdpClient.AdvancedSettings5.GrabFocusOnConnect = true;
            rdpClient.AdvancedSettings7.ConnectToAdministerServer = IsAdmin;
        }
        /// <summary>
        /// The returned IAsyncResult completes even if setup fails, because exceptions inside the
        /// job are logged and not propagated. null comes back only when BeginInvoke itself throws,
        /// such as before RDPUIHelper.form has a handle.
        /// </summary>
        public override IAsyncResult InitRdp(string msg)
        {
            try
            {
                return RDPUIHelper.form.BeginInvoke(() =>
                {
                    try
                    {
                        remote.ConnectLoadPage(msg);
                        // Creation and parenting must come before any setting is written, and
                        // Connect stays last so it uses every value set above.
                        this.CreateRdpClient();

                        this.RdpInitServerInfo();
                        this.RdpInitStatic();
                        this.RdpInitConnBar();
                        this.RdpInitRedirect();
                        this.RdpInitDisplay();
                        this.RdpInitPerformance();
                        this.rdpClient.Connect();
                    }
                    catch (Exception e)
                    {
                        LogHelper.Exception(Tag, nameof(InitRdp), e.Message);
                    }
                });
            }
            catch (Exception e)
            {
                LogHelper.Exception(Tag, nameof(InitRdp), e.Message);
                return null;
            }
            
        }

        public override void RdpClientDispose()
        {
            try
            {
                // On success the field is cleared so Created reports false. If Dispose throws, the
                // exception is rethrown unchanged and rdpClient stays set.
                rdpClient?.Dispose();
                rdpClient = null;
            }
            catch (Exception)
            {
                throw;
            }
        }
#pragma warning restore CA1416 // 验证平台兼容性
    }

}
