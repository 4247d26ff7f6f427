using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ScreenSnipper.Common
{
    /// <summary>
    /// Must match the native RECT field order for interop. Right and Bottom lie just outside the
    /// rectangle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Field order and sizes must match the native structure. cbSize has to be set before
    /// GetWindowInfo is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWINFO
    {
        public uint cbSize;
        public RECT rcWindow;
        public RECT rcClient;
        public uint dwStyle;
        public uint dwExStyle;
        public uint dwWindowStatus;
        public uint cxWindowBorders;
        public uint cyWindowBorders;
        public ushort atomWindowType;
        public ushort wCreatorVersion;
    }

    /// <summary>
    /// A class wrapper, so the struct field can be passed by ref and the caller gets one shared
    /// copy.
    /// </summary>
    public class WindowInfo
    {
        public WINDOWINFO WndInfo;
    }

    public static class Const
    {
        public const int SW_SHOW = 5;
    }

    public static class Win32
    {
        public enum ShowWindowCommand
        {
            SW_HIDE = 0
        }

        /// <summary>
        /// -1 as a handle is the special "topmost" insert-after value for SetWindowPos.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_SHOWWINDOW = 0x0040;
        private const int DWMWA_CLOAKED = 14;
        private const int GWL_EXSTYLE = -20, WS_EX_TRANSPARENT = 0x20;

        internal delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetClassNameW")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextW")]
        internal static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        [DllImport("user32.dll")]
        private static extern bool GetWindowInfo(IntPtr hWnd, ref WINDOWINFO pwi);
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
        [DllImport("user32.dll")]
        internal static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(int nIndex);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint RegisterWindowMessage(string lpString);
        [DllImport("user32.dll")]
        internal static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hWnd, int dwAttribute, out int pvAttribute, int cbAttribute);

        //置顶窗口
        public static void SetWindowUp(IntPtr hWnd)
        {
            // With NOMOVE and NOSIZE the zero position and size are ignored. Only the Z-order
            // changes, and the window is shown.
            SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
        }

        public static string GetClassName(IntPtr hWnd)
        {
            // Class names longer than the 256-character buffer come back cut short.
            StringBuilder sb = new StringBuilder(256);
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        public static WindowInfo GetWindowInfo(IntPtr hWnd)
        {
            WindowInfo info = new WindowInfo();
            // If the call fails, every field except cbSize stays zero.
            info.WndInfo.cbSize = (uint)Marshal.SizeOf(typeof(WINDOWINFO));
            GetWindowInfo(hWnd, ref info.WndInfo);
            return info;
        }

        /// <summary>
        /// Top-level windows in Z-order, topmost first.
        /// </summary>
        internal static List<IntPtr> GetTopWindows()
        {
            List<IntPtr> list = new List<IntPtr>();
            // Returning true keeps the enumeration going. The lambda only has to live for this
            // synchronous call.
            EnumWindows((h, l) => { list.Add(h); return true; }, IntPtr.Zero);
            return list;
        }

        /// <summary>
        /// The topmost window under the screen point (physical pixels), passing over the overlay
        /// itself. visibleOnly skips hidden, minimised, cloaked and click-through windows; child is
        /// false at every call, so the top-level window is returned. Zero when none is found.
        /// </summary>
        public static IntPtr GetWindowFromPoint(int x, int y, IntPtr self, bool visibleOnly, bool child)
        {
            // Topmost first, so the first window whose rectangle contains the point is the one on
            // top there. Only the outer rectangle is tested, not the window's shape.
            foreach (IntPtr h in GetTopWindows())
            {
                RECT rc;
                if (h == self || (visibleOnly && !IsShown(h)) || !GetWindowRect(h, out rc))
                    continue;
                // The right and bottom edges are exclusive: a window spanning 0..1920 contains x =
                // 1919 but not x = 1920.
                if (x < rc.Left || x >= rc.Right || y < rc.Top || y >= rc.Bottom)
                    continue;
                return h;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The topmost shown window whose outer rectangle has the line as its diagonal, each edge
        /// within a fifth of the shorter side (at least 40 pixels). Zero when none matches.
        /// </summary>
        public static IntPtr GetNearWindowFromLine(int x1, int y1, int x2, int y2, IntPtr self)
        {
            // Normalised, so the line may be drawn in any direction.
            int left = Math.Min(x1, x2), top = Math.Min(y1, y2), right = Math.Max(x1, x2), bottom = Math.Max(y1, y2);
            // Example: a line from (100,100) to (900,500) gives an 800x400 box, so tol = 400/5 =
            // 80. For a 150x100 box, 100/5 = 20, which is raised to 40.
            int tol = Math.Max(40, Math.Min(right - left, bottom - top) / 5);
            foreach (IntPtr h in GetTopWindows())
            {
                RECT rc;
                if (h == self || !IsShown(h) || !GetWindowRect(h, out rc))
                    continue;
                // All four edges must be within tol, so a window only near one corner does not
                // match.
                if (Math.Abs(rc.Left - left) <= tol && Math.Abs(rc.Top - top) <= tol &&
                    Math.Abs(rc.Right - right) <= tol && Math.Abs(rc.Bottom - bottom) <= tol)
                    return h;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Visible, not minimised, not cloaked by DWM, and not click-through.
        /// </summary>
        private static bool IsShown(IntPtr h)
        {
            int cloaked = 0;
            // Before Windows 8 the cloak attribute does not exist; the call fails and 0 stays.
            DwmGetWindowAttribute(h, DWMWA_CLOAKED, out cloaked, sizeof(int));
            // Click-through (transparent) windows are not what the user points at.
            return IsWindowVisible(h) && !IsIconic(h) && cloaked == 0 && (GetWindowLong(h, GWL_EXSTYLE) & WS_EX_TRANSPARENT) == 0;
        }
    }
}
