using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace Telnoto.FeedReader
{
    /// <summary>
    /// While intercepting, the mouse wheel scrolls the given ScrollViewer through a low-level mouse
    /// hook, and the wheel message is not passed on to the window that has the focus.
    /// </summary>
    public class InterceptMouse
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_MOUSEWHEEL = 0x020A;

        private readonly ScrollViewer _scrollViewer;
        // Kept in a field so that the delegate lives as long as the hook.
        private readonly WinAPI.LowLevelMouseProc _hookProc;
        private IntPtr _hookId = IntPtr.Zero;

        public InterceptMouse(ScrollViewer scrollViewer)
        {
            _scrollViewer = scrollViewer;
            _hookProc = HookCallback;
        }

        public void StartIntercepting()
        {
            if (_hookId != IntPtr.Zero)
                return;

            using (ProcessModule module = Process.GetCurrentProcess().MainModule)
            {
                _hookId = WinAPI.SetWindowsHookEx(WH_MOUSE_LL, _hookProc, WinAPI.GetModuleHandle(module.ModuleName), 0);
            }
        }

        public void StopIntercepting()
        {
            if (_hookId == IntPtr.Zero)
                return;

            WinAPI.UnhookWindowsHookEx(_hookId);
            _hookId = IntPtr.Zero;
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && wParam.ToInt32() == WM_MOUSEWHEEL)
            {
                // MSLLHOOKSTRUCT.mouseData follows the POINT; its high word is the wheel delta.
                short delta = (short)(Marshal.ReadInt32(lParam, 8) >> 16);

                _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - delta);

                return (IntPtr)1;
            }

            return WinAPI.CallNextHookEx(_hookId, nCode, wParam, lParam);
        }
    }
}
