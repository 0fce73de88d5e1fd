using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Telnoto.FeedReader
{
    /// <summary>
    /// Docks a window as a shell app bar on the left or right edge of the primary screen.
    /// </summary>
    public static class AppBarFunctions
    {
        private const double MinWidth = 50;

        private class RegisterInfo
        {
            public AppBarAnchor Edge;
            public HwndSourceHook Hook;
        }

        private static readonly Dictionary<Window, RegisterInfo> _registeredWindows = new Dictionary<Window, RegisterInfo>();

        public static void SetAppBar(Window window, AppBarAnchor anchor)
        {
            var data = NewAppBarData(window);
            var source = HwndSource.FromHwnd(data.hWnd);
            RegisterInfo info;
            _registeredWindows.TryGetValue(window, out info);

            if (anchor == AppBarAnchor.None)
            {
                if (info != null)
                {
                    WinAPI.SHAppBarMessage(WinAPI.ABM_REMOVE, ref data);
                    source.RemoveHook(info.Hook);
                    _registeredWindows.Remove(window);
                }

                return;
            }

            if (info == null)
            {
                info = new RegisterInfo();
                int callbackId = WinAPI.RegisterWindowMessage("Telnoto.FeedReader.AppBarMessage");

                // The shell tells of a change to the work area (another bar, the taskbar); the bar
                // then asks for its place again.
                info.Hook = (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    if (msg == callbackId && wParam.ToInt32() == WinAPI.ABN_POSCHANGED)
                    {
                        DockAppBar(window, info.Edge);
                        handled = true;
                    }

                    return IntPtr.Zero;
                };

                data.uCallbackMessage = callbackId;
                WinAPI.SHAppBarMessage(WinAPI.ABM_NEW, ref data);
                source.AddHook(info.Hook);
                _registeredWindows.Add(window, info);

                window.WindowStyle = WindowStyle.None;
                window.ResizeMode = ResizeMode.NoResize;
                window.Topmost = true;
            }

            info.Edge = anchor;
            DockAppBar(window, anchor);
        }

        /// <summary>
        /// The bar follows the mouse while the button is down, and is docked again at its new width
        /// when it is released.
        /// </summary>
        public static void ResizeAppBar(Window window, AppBarAnchor anchor)
        {
            double startX = window.Left + Mouse.GetPosition(window).X;
            double startLeft = window.Left;
            double startWidth = window.ActualWidth;
            MouseEventHandler move = null;
            MouseButtonEventHandler up = null;

            move = (sender, e) =>
            {
                double offset = window.Left + e.GetPosition(window).X - startX;
                double width = Math.Max(MinWidth, anchor == AppBarAnchor.Left ? startWidth + offset : startWidth - offset);

                if (anchor == AppBarAnchor.Right)
                {
                    window.Left = startLeft + startWidth - width;
                }

                window.Width = width;
            };

            up = (sender, e) =>
            {
                window.MouseMove -= move;
                window.MouseLeftButtonUp -= up;
                window.ReleaseMouseCapture();
                SetAppBar(window, anchor);
            };

            window.MouseMove += move;
            window.MouseLeftButtonUp += up;
            window.CaptureMouse();
        }

        private static WinAPI.APPBARDATA NewAppBarData(Window window)
        {
            var data = new WinAPI.APPBARDATA();
            data.cbSize = Marshal.SizeOf(typeof(WinAPI.APPBARDATA));
            data.hWnd = new WindowInteropHelper(window).Handle;

            return data;
        }

        /// <summary>
        /// Asks the shell for a strip as wide as the window along the edge and as tall as the
        /// screen, and moves the window into the strip it is given.
        /// </summary>
        private static void DockAppBar(Window window, AppBarAnchor anchor)
        {
            var target = PresentationSource.FromVisual(window).CompositionTarget;
            Matrix toDevice = target.TransformToDevice;
            int width = (int)Math.Round(window.Width * toDevice.M11);
            int screenWidth = (int)Math.Round(SystemParameters.PrimaryScreenWidth * toDevice.M11);

            var data = NewAppBarData(window);
            data.uEdge = anchor == AppBarAnchor.Left ? WinAPI.ABE_LEFT : WinAPI.ABE_RIGHT;
            data.rc.top = 0;
            data.rc.bottom = (int)Math.Round(SystemParameters.PrimaryScreenHeight * toDevice.M22);
            data.rc.left = anchor == AppBarAnchor.Left ? 0 : screenWidth - width;
            data.rc.right = data.rc.left + width;

            // The shell may move the strip away from other bars; the width is kept from that edge.
            WinAPI.SHAppBarMessage(WinAPI.ABM_QUERYPOS, ref data);

            if (anchor == AppBarAnchor.Left)
            {
                data.rc.right = data.rc.left + width;
            }
            else
            {
                data.rc.left = data.rc.right - width;
            }

            WinAPI.SHAppBarMessage(WinAPI.ABM_SETPOS, ref data);

            Matrix fromDevice = target.TransformFromDevice;
            Point topLeft = fromDevice.Transform(new Point(data.rc.left, data.rc.top));
            Point bottomRight = fromDevice.Transform(new Point(data.rc.right, data.rc.bottom));
            window.Left = topLeft.X;
            window.Top = topLeft.Y;
            window.Width = bottomRight.X - topLeft.X;
            window.Height = bottomRight.Y - topLeft.Y;
        }
    }
}
