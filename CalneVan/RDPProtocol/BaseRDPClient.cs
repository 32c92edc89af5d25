/*
 * Holds the connection details shared by RDP client wrappers and declares the members each
 * concrete client must implement. The constructor reads a stored "resolution_ratio" string. When
 * that string is non-empty, it overrides the width and height on the incoming settings. It then
 * copies the host, user, port, password and size into this object's properties. Connecting,
 * reconnecting, display, redirection, performance and disposal are all left abstract for derived
 * classes.
 */
using CalneVan.Forms;
using CalneVan.Model;
using CalneVan.Utils.Helpers;
using CalneVan.View.Controls;
using MSTSCLib;
using System;
using CalneVan.View;
namespace CalneVan.RDPProtocol
{
    public abstract class BaseRdpClient : IDisposable
    {
        /// <summary>
        /// IsAdmin and ParentPtr are not set here, so they start as false and IntPtr.Zero until a
        /// caller assigns them.
        /// </summary>
        public BaseRdpClient(VPSSettings settings)
        {
            string ratio = LocalStorageModel.GetLocalStorage("resolution_ratio", true);
            if (!string.IsNullOrEmpty(ratio))
            {
                // The stored value must have the form "width,height", for example "1920,1080",
                // which sets Width 1920 and Height 1080. Convert.ToInt32 throws if either part is
                // not a number, and indexing throws if there is no comma.
                string[] list = ratio.Split(',');
                settings.Width = Convert.ToInt32(list[0]);
                settings.Height = Convert.ToInt32(list[1]);
            }
            // Values are copied once, so later changes to settings are not seen by this object.
            this.Server = settings.clientRdpConfig.Hostname;
            this.UserName = settings.clientRdpConfig.Username;
            this.RDPPort = settings.clientRdpConfig.Port;
            this.PassWord = settings.clientRdpConfig.Password;
            // These lines run after the override above, so a saved ratio takes precedence over the
            // size passed in.
            this.Height = settings.Height;
            this.Width = settings.Width;
        }
        

        /// <summary>
        /// 主机地址
        /// </summary>
        public string Server { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// RDP端口
        /// </summary>
        public int RDPPort { get; set; }
        /// <summary>
        /// 登录密码
        /// </summary>
        public string PassWord { get; set; }
        /// <summary>
        /// 是否管理员连接
        /// </summary>
        public bool IsAdmin { get; set; }
        /// <summary>
        /// 设备高度
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// 设备宽度
        /// </summary>
        public int Width { get; set; }
        public IntPtr ParentPtr { get; set; }
        public abstract RemoteClientForm remote { get; set; }
        /// <summary>
        /// Connect Action
        /// </summary>
        public abstract void Connect();
        /// <summary>
        /// Dispose Action
        /// </summary>
        public abstract void Dispose();
        /// <summary>
        /// get or set to fullscreen
        /// </summary>
        public abstract bool FullScreen { get; set; }
        /// <summary>
        /// Returns object, so callers must cast the result to the control type they expect.
        /// </summary>
        public abstract object GetOcx();
        /// <summary>
        ///  return connect status
        /// </summary>
        public abstract short Connected { get; }
        public abstract bool Created { get; }
        public abstract IntPtr Handle { get; }
        /// <summary>
        /// return error code
        /// </summary>
        public abstract ExtendedDisconnectReasonCode ExtendedDisconnectReason { get; }

        public abstract void AddWaringForm(WaringForm waringForm);
        public abstract void Reconnect(string retry, string msg);
        /// <summary>
        /// set login param
        /// </summary>
        public abstract void InitAdvancedSettings();
        public abstract void RdpInitServerInfo();
        /// <summary>
        /// 顶部悬浮工具栏是否显示
        /// </summary>
        public abstract void RdpInitConnBar();
        /// <summary>
        /// 设置映射选项
        /// </summary>
        public abstract void RdpInitRedirect();
        /// <summary>
        /// 设置映射选项
        /// </summary>
        public abstract void RedirectDevice();
        /// <summary>
        /// 设备宽高
        /// </summary>
        public abstract void RdpInitDisplay();
        /// <summary>
        /// 性能优化
        /// </summary>
        public abstract void RdpInitPerformance();
        public abstract void CreateRdpClient();
        public abstract void RdpInitStatic();
        public abstract IAsyncResult InitRdp(string msg);

        public abstract void RdpClientDispose();

    }
}
