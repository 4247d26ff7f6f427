/*
 * Routes the library's Trace output and unhandled exceptions to a host-supplied ILog. SetLogImp
 * adds an InfoTraceListener, so every Trace write, including TraceError messages, arrives at
 * ILog.Info. It also subscribes a handler for the AppDomain's unhandled exceptions.
 * DebugTraceListener does the same routing to ILog.Debug.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;

namespace SynergyBTLibrary
{
    public interface ILog
    {
        void Debug(string format);
        void Info(string format);
        void Warn(string format);
        void Error(string format);
    }

    class InfoTraceListener : TraceListener
    {
        ILog mLogImp;

        public InfoTraceListener(ILog logImp)
            : base()
        {
            mLogImp = logImp;
        }

        public override void Write(string message)
        {
            mLogImp.Info(message);
        }

        public override void WriteLine(string message)
        {
            mLogImp.Info(message);
        }
    }

    class DebugTraceListener : TraceListener
    {
        ILog mLogImp;

        public DebugTraceListener(ILog logImp)
            : base()
        {
            mLogImp = logImp;
        }

        public override void Write(string message)
        {
            mLogImp.Debug(message);
        }

        public override void WriteLine(string message)
        {
            mLogImp.Debug(message);
        }
    }

    public class Log
    {
        ILog mLogImp;
        /// <summary>
        /// Each call adds another listener and another unhandled-exception handler, so calling it
        /// twice duplicates output. A null logImp skips the listener but still hooks the handler.
        /// </summary>
        public void SetLogImp(ILog logImp)
        {
            if (null != logImp)
            {
                mLogImp = logImp;
                Trace.Listeners.Add(new InfoTraceListener(logImp));
            }
            HookUnhandledException();
        }

        private void HookUnhandledException()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Logs through mLogImp at Error level when one is set; otherwise it falls back to Trace
        /// and flushes the Trace listeners.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = (Exception)e.ExceptionObject;
            if (null != mLogImp)
            {
                mLogImp.Error("Bluetooth File Transfer UnhandledException!!");
                mLogImp.Error(exception.ToString());
            }
            else
            {
                Trace.TraceError(exception.ToString());
                Trace.Flush();
            }
        }
    }
}
