/*
 * Sends messages to the native LogMessage function in LogHelper.dll at debug, warn or error level,
 * each suffixed with the calling method as (Type::Method). The caller is found two stack frames
 * up, so each public method calls GetStackTraceMethod directly.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;


namespace ScreenSnipper
{
    public sealed class LogerHelper
    {
        [DllImport("LogHelper.dll")]
        extern static void LogMessage(LOG_MESSAGE_LEVEL level, [MarshalAs(UnmanagedType.LPWStr)] string message);
        private LogerHelper()
        { }
        public static void Debug(string message)
        {
            MethodBase mb = GetStackTraceMethod();
            LogMessage(LOG_MESSAGE_LEVEL.LOG_MESSAGE_LEVEL_DEBUG, message + "(" + mb.ReflectedType.Name + "::" + mb.Name + ")");
        }
        public static void Warn(String message)
        {
            MethodBase mb = GetStackTraceMethod();
            LogMessage(LOG_MESSAGE_LEVEL.LOG_MESSAGE_LEVEL_WARN, message + "(" + mb.ReflectedType.Name + "::" + mb.Name + ")");
        }
        public static void Error(String message)
        {
            MethodBase mb = GetStackTraceMethod();
            LogMessage(LOG_MESSAGE_LEVEL.LOG_MESSAGE_LEVEL_ERROR, message + "(" + mb.ReflectedType.Name + "::" + mb.Name + ")");
        }

        private static MethodBase GetStackTraceMethod()
        {
            StackTrace st = new StackTrace();
            // Frame 0 is this method and frame 1 the public log method, so frame 2 is its caller;
            // Debug("x") from App.Application_Startup logs x(App::Application_Startup).
            StackFrame sf = st.GetFrame(2);
            return sf.GetMethod();
        }
    }
}
