using System.Runtime.InteropServices;

namespace CalneVan.Utils.Helpers
{
    public static class WindowHandleInfo
    {
        /// <summary>
        /// 远程控件的剪切板重定向窗口（消息窗口）的类名
        /// </summary>
        private const string ClipClassName = "RdpClipRdrWindowClass";

        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        /// <summary>
        /// 所有剪切板重定向窗口
        /// </summary>
        public static IEnumerable<IntPtr> GetAllClip()
        {
            var list = new List<IntPtr>();
            IntPtr hWnd = IntPtr.Zero;
            while ((hWnd = FindWindowEx(HWND_MESSAGE, hWnd, ClipClassName, null)) != IntPtr.Zero)
            {
                list.Add(hWnd);
            }
            return list;
        }

        public static List<IntPtr> GetAllChildHandles(IntPtr parent)
        {
            return WindowInfo.GetAllWindowByIntPtr(parent).Select(w => w.Handle).ToList();
        }
    }
}
