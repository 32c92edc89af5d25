// Stand-in for Microsoft's RDP ActiveX control (MSTSCLib / AxMSTSCLib), with only the members CalneVan uses.
// 设置对象：只保存设置的值。控件的 AdvancedSettings2..9 都返回同一个对象。

namespace MSTSCLib
{
    public class MsRdpClientAdvancedSettings : IMsRdpClientAdvancedSettings8
    {
        // 连接
        public int RDPPort { get; set; } = 3389;
        public string ClearTextPassword { get; set; }
        public bool EnableCredSspSupport { get; set; }
        public bool ConnectToAdministerServer { get; set; }
        public int AuthenticationLevel { get; set; }
        public bool EnableAutoReconnect { get; set; }
        public bool GrabFocusOnConnect { get; set; }
        public bool PublicMode { get; set; }

        // 超时和心跳（caller 用小写名字）
        public int keepAliveInterval { get; set; }
        /// <summary>
        /// 连接超时（秒），0 表示用默认值
        /// </summary>
        public int overallConnectionTimeout { get; set; }

        // 重定向
        public int AudioRedirectionMode { get; set; }
        public bool AudioCaptureRedirectionMode { get; set; }
        public bool RedirectDevices { get; set; }

        // 显示和性能
        public int ContainerHandledFullScreen { get; set; }
        public bool DisplayConnectionBar { get; set; } = true;
        public bool PinConnectionBar { get; set; }
        public int PerformanceFlags { get; set; }
        public int NetworkConnectionType { get; set; }

        // 缓存
        public int BitmapCacheSize { get; set; }
        public int BitmapVirtualCache32BppSize { get; set; }
        public int BitmapPersistence { get; set; }
        /// <summary>
        /// caller 里的拼写就是这样，和 BitmapPersistence 存同一个值
        /// </summary>
        public int BitmapPeristence
        {
            get => BitmapPersistence;
            set => BitmapPersistence = value;
        }
        public int CachePersistenceActive { get; set; }
    }

    public class MsRdpClientSecuredSettings
    {
        public int KeyboardHookMode { get; set; }
    }
}
