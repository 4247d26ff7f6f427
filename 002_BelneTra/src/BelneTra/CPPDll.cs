/*
 * Exposes the native RegisterCrashHandler export of BelneTra.dll to managed code through P/Invoke.
 */
using System.Runtime.InteropServices;

namespace BelneTra
{
    class CPPDLL
    {
        /// <summary>
        /// Cdecl must match the native export; both bool arguments marshal by default as 4-byte
        /// Win32 BOOL values.
        /// </summary>
        [DllImport("BelneTra.dll", EntryPoint = "RegisterCrashHandler", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCrashHandler(bool isShowDumpWnd, bool ifRestart, int langType);
    }
}
