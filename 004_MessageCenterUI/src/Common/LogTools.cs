/*
 * Sends log text at one of four levels to a native logging library, with the calling class and
 * method appended to the message. Each public LOGGER_* method passes a fixed level to LogOut.
 * LogOut walks the stack to find the caller, builds the tagged message and hands it to the native
 * Log export as a UTF-16 string. StopLogger is passed straight through to the same library, and
 * this class keeps no managed state.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MessageCenterUI.Common
{
    public class LogTools
    {
        //日志打印等级
        enum LOG_LEVEL
        {
            /// <summary>
            /// The native side receives these values as plain integers, so their order and numbers
            /// must match what MessageCenterUITrans.dll expects.
            /// </summary>
            LOG_LEVEL_DEBUG = 0,
            LOG_LEVEL_INFO = 1,
            LOG_LEVEL_WARN = 2,
            LOG_LEVEL_ERROR = 3
        }
        //日志调用dll打印
        [DllImport("MessageCenterUITrans.dll", CharSet = CharSet.Unicode)]
        static extern void Log(LOG_LEVEL level, [MarshalAs(UnmanagedType.LPWStr)]string message);
        /// <summary>
        /// No managed cleanup happens here. Messages logged after this call still go to the native
        /// Log export.
        /// </summary>
        [DllImport("MessageCenterUITrans.dll")]
        public static extern void StopLogger();

        //输出调试日志
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LOGGER_DEBUG(string message)
        {
            LogOut(LOG_LEVEL.LOG_LEVEL_DEBUG, message);
        }
        //输出信息日志
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LOGGER_INFO(string message)
        {
            LogOut(LOG_LEVEL.LOG_LEVEL_INFO, message);
        }
        //输出警告日志
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LOGGER_WARN(string message)
        {
            LogOut(LOG_LEVEL.LOG_LEVEL_WARN, message);
        }
        //输出错误日志
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LOGGER_ERROR(string message)
        {
            LogOut(LOG_LEVEL.LOG_LEVEL_ERROR, message);
        }
        //调用方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogOut(LOG_LEVEL level, string message)
        {
            StackTrace st = new StackTrace();
            // Frame 0 is LogOut itself, frame 1 the LOGGER_* wrapper and frame 2 its caller;
            // neither LogOut nor the wrapper is inlined. Adding another wrapper layer changes
            // which method is named.
            MethodBase method = st.GetFrame(2).GetMethod();
            String className = method.ReflectedType.Name;
            String methodName = method.Name;
            // The tag follows the text, so LOGGER_INFO("started") called from MainWindow.OnLoad
            // produces "started[MainWindow.OnLoad]". The 1024 is only the builder's starting
            // capacity, not a length limit.
            StringBuilder sMessage = new StringBuilder(1024);
            sMessage.Append(message);
            sMessage.Append("[");
            sMessage.Append(className);
            sMessage.Append(".");
            sMessage.Append(methodName);
            sMessage.Append("]");
            Log(level, sMessage.ToString());
        } 
    }

}
