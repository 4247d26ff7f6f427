using System.Runtime.InteropServices;

namespace DorviTec
{
    class CPPDLL
    {
        /// <summary>
        /// Each bool parameter is marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("DorviTec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCrashHandler(bool isShowDumpWnd,bool ifRestart,int langType);
    }
}
