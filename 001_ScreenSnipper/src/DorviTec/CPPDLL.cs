/*
 * Declares RegisterCrashHandler, a cdecl export of DorviTec.dll taking two bools and an int, which
 * App calls first at startup.
 */
using System.Runtime.InteropServices;

namespace DorviTec
{
    class CPPDLL
    {
        [DllImport("DorviTec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCrashHandler(bool isShowDumpWnd, bool ifRestart, int langType);
    }
}
