/*
 * Reads the screen DPI through GDI each time ScaleX or ScaleY is read, so nothing is cached
 * between reads.
 */
using System;
using System.Runtime.InteropServices;

namespace MessageCenterUI.Common
{
    /// <summary>
    /// DPI scale of the primary screen (device DPI / 96), e.g. 1.5 at 144 DPI.
    /// </summary>
    public class PrimaryScreen
    {
        const int LOGPIXELSX = 88;
        const int LOGPIXELSY = 90;
        [DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        public static float ScaleX => GetDpi(LOGPIXELSX) / 96f;
        public static float ScaleY => GetDpi(LOGPIXELSY) / 96f;

        /// <summary>
        /// Gets the device context of the whole screen through a null window handle, reads the
        /// requested axis's logical pixels per inch and releases the context before returning.
        /// </summary>
        static int GetDpi(int index)
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            int dpi = GetDeviceCaps(hdc, index);
            ReleaseDC(IntPtr.Zero, hdc);
            return dpi;
        }
    }
}
