using CalneVan.Forms;
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using CalneVan.View;

namespace CalneVan
{
    internal static class Program
    {
        /// <summary>
        /// 由控制端启动，args[0] 是控制端的管道名
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            LogHelper.Init();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var mainForm = new MainForm();
            // 命令到来前主窗口句柄必须已经创建
            _ = mainForm.Handle;
            RDPUIHelper.form = mainForm;
            ClientPipeChannel.Start(args[0]);
            Application.Run(mainForm);
        }
    }
}
