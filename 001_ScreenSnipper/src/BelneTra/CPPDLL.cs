/*
 * Exposes the crash-handler registration in BelneTra.dll, using the cdecl calling convention, to
 * managed code, with dump-window, restart and language-type options.
 */
using System.Runtime.InteropServices;

namespace BelneTra
{
    internal class CPPDLL
    {
        [DllImport("BelneTra.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCrashHandler(bool isShowDumpWnd, bool ifRestart, int langType);
    }
}
