using System;
using System.Collections.Generic;
using System.Text;

namespace ScreenSnipper.Common
{
    /// <summary>
    /// Finds the visible top-level windows whose title contains the given text.
    /// </summary>
    public class GetWndHwnd
    {
        /// <summary>
        /// Matched as a substring, case-sensitive; must not be null, because string.Contains throws
        /// on null.
        /// </summary>
        private string title;

        public GetWndHwnd(string title)
        {
            this.title = title;
        }

        public List<IntPtr> GetHwnd()
        {
            List<IntPtr> found = new List<IntPtr>();
            StringBuilder sb = new StringBuilder(512);
            // Windows come in Z-order, topmost first, so the list keeps that order.
            foreach (IntPtr h in Win32.GetTopWindows())
            {
                Win32.GetWindowText(h, sb, sb.Capacity);
                // An empty title matches every visible window, because Contains("") is always
                // true.
                if (Win32.IsWindowVisible(h) && sb.ToString().Contains(title))
                    found.Add(h);
            }
            return found;
        }
    }
}
