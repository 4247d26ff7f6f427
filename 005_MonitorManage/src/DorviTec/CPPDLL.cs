using System.Runtime.InteropServices;

namespace DorviTec
{
    class CPPDLL
    {
        /// <summary>
        /// Win32 MINIDUMP_TYPE values for the dump the crash handler writes.
        /// </summary>
        public static class MINI_DUMP_TYPE
        {
            public const int MiniDumpWithDataSegs = 0x0001;
        }

        /// <summary>
        /// Each bool parameter is marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("DorviTec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCrashHandler(bool isShowDumpWnd,bool ifRestart,int dumpType);
    }
}
