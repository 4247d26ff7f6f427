/*
 * Collects the titles of visible top-level windows through the Win32 EnumWindows call, all in the
 * constructor. The callback keeps each handle that has a non-empty title and is visible, storing a
 * Window with that title. Enumerating the object then walks the stored list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Util.TaskBar
{
    public class Window
    {
        public Window(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
    }

    /// <summary>
    /// The visible top-level windows that have a title, as taken when the list is made.
    /// </summary>
    public class Windows : IEnumerable
    {
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        private readonly List<Window> windows = new List<Window>();

        public Windows()
        {
            EnumWindows(delegate (IntPtr hWnd, IntPtr lParam)
            {
                int length = GetWindowTextLength(hWnd);
                if (length > 0 && IsWindowVisible(hWnd))
                {
                    // One extra slot is needed because GetWindowText counts the terminating null
                    // in nMaxCount. For example, length 5 gives capacity 6, so up to 5 characters
                    // are copied.
                    StringBuilder title = new StringBuilder(length + 1);
                    GetWindowText(hWnd, title, title.Capacity);
                    windows.Add(new Window(title.ToString()));
                }
                // Returning true keeps the enumeration going through all top-level windows.
                return true;
            }, IntPtr.Zero);
        }

        public IEnumerator GetEnumerator()
        {
            return windows.GetEnumerator();
        }
    }
}
