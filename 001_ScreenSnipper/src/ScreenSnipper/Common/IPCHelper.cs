using System;

namespace ScreenSnipper.Common
{
    /// <summary>
    /// Tells the host that the snipper window has closed: the registered window message
    /// "ScreenSnipperUIClose" is posted to all top-level windows, so the host needs no handle.
    /// </summary>
    public static class IPCHelper
    {
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        public static void SendUICloseMsg()
        {
            uint msg = Win32.RegisterWindowMessage("ScreenSnipperUIClose");
            bool ret = Win32.PostMessage(HWND_BROADCAST, msg, IntPtr.Zero, IntPtr.Zero);
            LogerHelper.Debug("SendUICloseMsg ret=" + ret);
        }
    }
}
