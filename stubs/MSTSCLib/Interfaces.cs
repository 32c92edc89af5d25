// Stand-in for Microsoft's RDP ActiveX control (MSTSCLib / AxMSTSCLib), with only the members CalneVan uses.
// 接口：IMsRdpClient9 和 RemoteClientForm.AdvancedSettings(...) 用到的设置接口。

namespace MSTSCLib
{
    /// <summary>
    /// GetOcx() 转成这个接口后调用 UpdateSessionDisplaySettings
    /// </summary>
    public interface IMsRdpClient9
    {
        void UpdateSessionDisplaySettings(uint desktopWidth, uint desktopHeight, uint physicalWidth, uint physicalHeight,
            uint orientation, uint desktopScaleFactor, uint deviceScaleFactor);
    }

    public interface IMsRdpClientAdvancedSettings6
    {
        int RDPPort { get; set; }
        string ClearTextPassword { get; set; }
        int AudioRedirectionMode { get; set; }
        bool EnableCredSspSupport { get; set; }
        bool PublicMode { get; set; }
        bool RedirectDevices { get; set; }
        int BitmapCacheSize { get; set; }
        int PerformanceFlags { get; set; }
        int ContainerHandledFullScreen { get; set; }
        bool ConnectToAdministerServer { get; set; }
    }

    public interface IMsRdpClientAdvancedSettings7 : IMsRdpClientAdvancedSettings6
    {
        bool AudioCaptureRedirectionMode { get; set; }
        int NetworkConnectionType { get; set; }
    }

    public interface IMsRdpClientAdvancedSettings8 : IMsRdpClientAdvancedSettings7
    {
    }
}
