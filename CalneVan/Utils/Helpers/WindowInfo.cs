using System.Runtime.InteropServices;
using System.Text;

namespace CalneVan.Utils.Helpers
{
    public class WindowInfo
    {
        public string ClassName { get; set; }

        public IntPtr Handle { get; set; }

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        /// <summary>
        /// 窗口下的所有子孙窗口及其类名
        /// </summary>
        public static List<WindowInfo> GetAllWindowByIntPtr(IntPtr parent)
        {
            var list = new List<WindowInfo>();
            EnumChildWindows(parent, (hWnd, lParam) =>
            {
                var className = new StringBuilder(256);
                GetClassName(hWnd, className, className.Capacity);
                list.Add(new WindowInfo { ClassName = className.ToString(), Handle = hWnd });
                return true;
            }, IntPtr.Zero);
            return list;
        }
    }
}
