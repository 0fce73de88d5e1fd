using System;
using System.Runtime.InteropServices;

namespace Telnoto.FeedReader
{
    /// <summary>
    /// The Windows API functions that the bar calls.
    /// </summary>
    internal static class WinAPI
    {
        public const int ABM_NEW = 0x00;
        public const int ABM_REMOVE = 0x01;
        public const int ABM_QUERYPOS = 0x02;
        public const int ABM_SETPOS = 0x03;
        /// <summary>
        /// A notification code, not an ABM_ message. It arrives in wParam of the registered
        /// callback message, so sharing the value 0x01 with ABM_REMOVE causes no clash.
        /// </summary>
        public const int ABN_POSCHANGED = 0x01;
        public const int ABE_LEFT = 0;
        public const int ABE_RIGHT = 2;

        /// <summary>
        /// While the hook is installed, the delegate passed to SetWindowsHookEx must stay
        /// referenced. If the collector frees it, the native callback calls freed memory.
        /// </summary>
        public delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Sequential layout keeps the native field order. cbSize must hold Marshal.SizeOf of this
        /// struct before each SHAppBarMessage call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        /// <summary>
        /// GetWindowLongPtr in a 64-bit process, GetWindowLong otherwise.
        /// </summary>
        public static IntPtr GetWindowLong(IntPtr hWnd, int nIndex)
        {
            // 32-bit user32 exports no GetWindowLongPtr, so calling it there throws
            // EntryPointNotFoundException.
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, nIndex) : GetWindowLong32(hWnd, nIndex);
        }

        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            return IntPtr.Size == 8 ? SetWindowLongPtr64(hWnd, nIndex, dwNewLong) : SetWindowLong32(hWnd, nIndex, dwNewLong);
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLong32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern IntPtr SetWindowLong32(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("shell32.dll")]
        public static extern IntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// Returns IntPtr.Zero on failure. SetLastError makes Marshal.GetLastWin32Error report the
        /// cause.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        /// <summary>
        /// A hook procedure passes every event on through this, and must when nCode is negative.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);
    }
}
