using System.Drawing.Imaging;
using System.Text;
using CalneVan.Forms;
using CalneVan.Model;

namespace CalneVan.Utils.Helpers
{
    public static class ScreenCapture
    {
        /// <summary>
        /// 截取屏幕上远程窗口所在的区域
        /// </summary>
        public static Image CaptureScreen(Rectangle area, IntPtr window)
        {
            var image = new Bitmap(Math.Max(area.Width, 1), Math.Max(area.Height, 1));
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.CopyFromScreen(area.Location, Point.Empty, area.Size);
            }
            return image;
        }

        /// <summary>
        /// 保存截图，并在会话的 csv 里记一行事件
        /// </summary>
        public static void SaveCapture(Image image, string fileName, Event ev, RemoteClientForm form)
        {
            image.Save(fileName, ImageFormat.Jpeg);
            image.Dispose();
            string csvPath = Path.Combine(form.EventLogPath, form.clientcsvpath);
            lock (LockHelpers.GetPathLock(csvPath))
            {
                if (!File.Exists(csvPath))
                {
                    File.WriteAllText(csvPath, "time,vpsId,id,name,behavior,target,effect,picture\r\n", Encoding.UTF8);
                }
                var fields = new object[] { TimeModel.CurTime, form.VpsId, ev.id, ev.name, ev.behavior, ev.target, ev.effect, "resource/" + Path.GetFileName(fileName) };
                File.AppendAllText(csvPath, string.Join(",", fields.Select(f => "\"" + (f?.ToString() ?? "").Replace("\"", "\"\"") + "\"")) + "\r\n", Encoding.UTF8);
            }
        }
    }
}
