using System.Runtime.InteropServices;
using CalneVan.Enums;
using CalneVan.Forms;
using CalneVan.Model;
using CalneVan.View;

namespace CalneVan.Utils.Helpers
{
    /// <summary>
    /// 远程控件线程上的键盘、鼠标钩子：命中安全策略事件时执行策略，拦截时吞掉输入
    /// </summary>
    public class GlobalHook
    {
        private static readonly string Tag = "GlobalHook";

        private const int WH_KEYBOARD = 2;
        private const int WH_MOUSE = 7;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int threadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// 当前按下的键（虚拟键码）
        /// </summary>
        public List<int> keydownList = new List<int>();

        private List<Event> mouseEvents;
        private List<Event> keyboardEvents;
        private RemoteClientForm form;
        private IntPtr keyboardHook = IntPtr.Zero;
        private IntPtr mouseHook = IntPtr.Zero;
        // 钩子回调要一直被引用，不能被回收
        private HookProc keyboardProc;
        private HookProc mouseProc;

        public void Start(int threadId, List<Event> mouseEvents, List<Event> keyboardEvents, RemoteClientForm form)
        {
            this.mouseEvents = mouseEvents;
            this.keyboardEvents = keyboardEvents;
            this.form = form;
            keyboardProc = KeyboardProc;
            mouseProc = MouseProc;
            keyboardHook = SetWindowsHookEx(WH_KEYBOARD, keyboardProc, IntPtr.Zero, threadId);
            mouseHook = SetWindowsHookEx(WH_MOUSE, mouseProc, IntPtr.Zero, threadId);
        }

        public void Stop()
        {
            if (keyboardHook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(keyboardHook);
                keyboardHook = IntPtr.Zero;
            }
            if (mouseHook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(mouseHook);
                mouseHook = IntPtr.Zero;
            }
            keydownList.Clear();
        }

        /// <summary>
        /// 按下的组合键正好是某个键盘事件的 keyboardInputKeycodes 时返回该事件
        /// </summary>
        public Event MatchKeyboardEvent()
        {
            return keyboardEvents?.FirstOrDefault(e => e.keyboardInputKeycodes != null
                && e.keyboardInputKeycodes.Count == keydownList.Count
                && e.keyboardInputKeycodes.All(k => keydownList.Contains((int)k)));
        }

        private IntPtr KeyboardProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                if (nCode >= 0)
                {
                    int key = wParam.ToInt32();
                    // lParam 第 31 位为 0 表示按下
                    if ((lParam.ToInt64() & 0x80000000) == 0)
                    {
                        if (!keydownList.Contains(key))
                        {
                            keydownList.Add(key);
                        }
                        var ev = MatchKeyboardEvent();
                        if (ev != null && !RDPUIHelper.ProcessSecurityPolicy(ev.effect, form, ev))
                        {
                            return new IntPtr(1);
                        }
                    }
                    else
                    {
                        keydownList.Remove(key);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Exception(Tag, "KeyboardProc", e.Message);
            }
            return CallNextHookEx(keyboardHook, nCode, wParam, lParam);
        }

        private IntPtr MouseProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                int msg = wParam.ToInt32();
                if (nCode >= 0 && (msg == WM_LBUTTONDOWN || msg == WM_RBUTTONDOWN))
                {
                    bool allow = true;
                    foreach (var ev in mouseEvents ?? new List<Event>())
                    {
                        allow &= RDPUIHelper.ProcessSecurityPolicy(ev.effect, form, ev);
                    }
                    if (!allow)
                    {
                        return new IntPtr(1);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Exception(Tag, "MouseProc", e.Message);
            }
            return CallNextHookEx(mouseHook, nCode, wParam, lParam);
        }
    }
}
