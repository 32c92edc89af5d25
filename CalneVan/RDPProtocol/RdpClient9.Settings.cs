using CalneVan.Utils.Helpers;

namespace CalneVan.RDPProtocol
{
    public partial class RdpClient9
    {
        /// <summary>
        /// 按本地存储的选择关闭音频、摄像头重定向（系统菜单“关闭音频重定向”“关闭摄像头重定向”）
        /// </summary>
        public override void RedirectDevice()
        {
            if ("1".Equals(LocalStorageModel.GetLocalStorage("AudioRedirectionMode", true)))
            {
                rdpClient.AdvancedSettings7.AudioRedirectionMode = 1;
                rdpClient.AdvancedSettings8.AudioCaptureRedirectionMode = false;
            }
            if ("1".Equals(LocalStorageModel.GetLocalStorage("VideoRedirectionMode", true)))
            {
                rdpClient.AdvancedSettings7.RedirectDevices = false;
            }
        }

        /// <summary>
        /// 设置登录参数
        /// </summary>
        public override void InitAdvancedSettings()
        {
            RdpInitServerInfo();
        }
    }
}
