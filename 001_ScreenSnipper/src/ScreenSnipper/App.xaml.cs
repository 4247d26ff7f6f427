/*
 * Starts the snipping tool from its command-line arguments. It registers a native crash handler
 * and a dispatcher exception handler, kills any other running copy of the same executable, and
 * merges a language resource dictionary. It then picks a capture mode and output path and shows
 * MainWindow. Argument lists that match no known form end the process, and two single-switch forms
 * only launch another program and exit. Mode, paths and the foreground window handle are public
 * static fields that any code can read.
 */
using ScreenSnipper.Common;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;

namespace ScreenSnipper
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public bool hasHide = false;
        /// <summary>
        /// Set only when the normalized language is exactly ar_SA; other right-to-left cultures set
        /// only wndTextRightToLeft.
        /// </summary>
        public static bool reverseDirection = false;
        /// <summary>
        /// Defaults to WINDOW, which also stays in effect when a two-argument launch gives an
        /// unrecognized mode switch.
        /// </summary>
        public static CAPTURE_TYPE capture_type = CAPTURE_TYPE.WINDOW;
        public static bool wndTextRightToLeft = false;

        /// <summary>
        /// Format pattern with one placeholder; both capture launch paths overwrite it with the
        /// second argument.
        /// </summary>
        public static string image_path = @"d:\capture_{0}.bmp";
        /// <summary>
        /// Set only by the three-argument touch launch; stays empty otherwise.
        /// </summary>
        public static string tempPicPath = String.Empty;

        public enum CAPTURE_TYPE
        {
            RECTANGLE,
            WINDOW,
            FULLSCREEN,
            ARBITARY,
            TOUCH
        }

        /// <summary>
        /// Holds the foreground window handle read by JumpOutFullScreen, whether or not that window
        /// was hidden; reset to zero only when it is this app's own window.
        /// </summary>
        public static IntPtr foreWnd = IntPtr.Zero;

        /// <summary>
        /// Returns another process with the same process name whose main module path equals this
        /// assembly's location (forward slashes turned into backslashes), or null if none; the
        /// first match wins.
        /// </summary>
        public static Process GetRunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

            //遍历正在有相同名字运行的例程
            foreach (Process process in processes)
            {
                //忽略现有的进程
                if (process.Id != currentProcess.Id)
                {
                    //确保读取进程与当前程序文件在同一个地方
                    if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == process.MainModule.FileName)
                    {
                        return process;
                    }
                }
            }
            return null;
        }

        //异常捕获
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Logs only the message text, marks the exception handled so the dispatcher does not
            // rethrow it, then shuts down, so any UI-thread exception ends the run.
            LogerHelper.Error("unknown error:" + e.Exception.Message);
            e.Handled = true;
            this.Shutdown();
        }

        //程序入口
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //进行外部Native Crash捕获
            DorviTec.CPPDLL.RegisterCrashHandler(true, false, 1);

            //加载c++日志模块
            Util.InitCppLogger();

            //注册异常处理事件
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            LogerHelper.Debug("Application_Startup");


            /*
             程序调用流程
             单程序三类参数
             */
            //检测已启动实例
            Process instance = GetRunningInstance();
            //结束以前启动的实例
            if (instance != null)
            {
                // The older copy is killed rather than this one, so the newest launch with its
                // arguments is the one that runs.
                instance.Kill();
            }

            //加载语言资源
            LoadLanguageResource();

            LogerHelper.Debug("e.Args Num:" + e.Args.Length);

            for (int i = 0; i < e.Args.Length; i++)
            {
                LogerHelper.Debug("e.Args[i]=" + e.Args[i]);
            }

            // Two arguments: a mode switch, then the image path. Switches are compared lowercased,
            // so \F and \f both select FULLSCREEN; e.g. args \r and out.bmp give RECTANGLE with
            // image_path out.bmp.
            if (e.Args.Length == 2)
            {
                if (e.Args[0].ToLower() == @"\f")
                {
                    capture_type = CAPTURE_TYPE.FULLSCREEN;
                }
                else if (e.Args[0].ToLower() == @"\r")
                {
                    capture_type = CAPTURE_TYPE.RECTANGLE;
                }
                else if (e.Args[0].ToLower() == @"\w")
                {
                    capture_type = CAPTURE_TYPE.WINDOW;
                }
                else if (e.Args[0].ToLower() == @"\t")
                {
                    capture_type = CAPTURE_TYPE.TOUCH;
                }
                else if (e.Args[0].ToLower() == @"\a")
                {
                    capture_type = CAPTURE_TYPE.ARBITARY;
                }

                //截图路径
                image_path = e.Args[1];

                // The window is created only after the mode and path are stored in the static
                // fields.
                MainWindow mwindow = new MainWindow();
                mwindow.Show();

                //当前窗口置顶
                bool ret = Common.Win32.SetForegroundWindow(new WindowInteropHelper(ScreenSnipper.MainWindow.Global_MainWindow).Handle);
                LogerHelper.Debug("SetForegroundWindow res is" + ret.ToString());
                Common.Win32.SetWindowUp(new WindowInteropHelper(ScreenSnipper.MainWindow.Global_MainWindow).Handle);

                // Focus is set through WPF and then again through Win32 SetFocus on the same
                // window's handle.
                mwindow.Focus();
                Common.Win32.SetFocus(new WindowInteropHelper(mwindow).Handle);

                LogerHelper.Debug("window has show");
            }
            else if (e.Args.Length == 3 && e.Args[0].ToLower() == @"\t")
            {
                // Three arguments with \t first: touch mode, the second argument is the image path
                // and the third goes to tempPicPath; any other three-argument form falls through
                // to exit.
                capture_type = CAPTURE_TYPE.TOUCH;
                tempPicPath = e.Args[2];

                image_path = e.Args[1];
                MainWindow mwindow = new MainWindow();
                mwindow.Show();
                LogerHelper.Debug("window has show");

                // Runs after the first Show so the window has a handle to compare with the
                // foreground window; Show and Focus are called again afterwards to bring this
                // window up once another window may have been hidden.
                JumpOutFullScreen();
                mwindow.Show();
                mwindow.Focus();
            }
            else if (e.Args.Length == 1 && e.Args[0].ToLower() == @"\c")//计算器
            {
                // A single \c or \n switch starts calc or notepad and exits without showing a
                // window.
                System.Diagnostics.Process.Start("calc");
                System.Environment.Exit(0);
            }
            else if (e.Args.Length == 1 && e.Args[0].ToLower() == @"\n")//记事本
            {
                System.Diagnostics.Process.Start("notepad");
                System.Environment.Exit(0);
            }
            else
            {
                // No arguments, or any unmatched count or switch, ends the process with exit code
                // 0.
                System.Environment.Exit(0);
            }
        }

        //加载语言
        private void LoadLanguageResource()
        {
            LogerHelper.Debug("LoadLanguageResource");

            // Normalizes the culture name to a lowercase prefix and an uppercase last two
            // characters, e.g. en-us becomes en_us and then en_US.
            string language = Util.GetCurrentLanguage();
            language = language.Replace('-', '_');
            language = language.Substring(0, language.Length - 2).ToLower() + language.Substring(language.Length - 2, 2).ToUpper();

            if (language == "ar_SA")
            {
                App.reverseDirection = true;
            }

            // Turns the underscore back into a hyphen for CultureInfo, so en_US becomes en-US;
            // passing false ignores user overrides of that culture's settings.
            CultureInfo ci = new CultureInfo(language.Replace('_', '-'), false);
            wndTextRightToLeft = (ci.TextInfo.IsRightToLeft);
            LogerHelper.Debug("language is " + language);
            ResourceDictionary resDict = null;
            try
            {
                // Looks for a file named like Language/en_US.xaml; any load exception falls back
                // to Language/root.xaml and logs the error.
                resDict = Application.LoadComponent(new Uri(@"Language/" + language + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch (Exception e)
            {
                resDict = Application.LoadComponent(new Uri(@"Language/root.xaml", UriKind.Relative)) as ResourceDictionary;
                LogerHelper.Error("LoadComponent fail,error:" + e.Message);
            }

            if (resDict != null)
            {
                // Existing merged dictionaries are cleared so the loaded one is the only merged
                // dictionary; if the cast gave null, resources are left unchanged.
                if (Application.Current.Resources.MergedDictionaries.Count > 0)
                {
                    Application.Current.Resources.MergedDictionaries.Clear();
                }

                Application.Current.Resources.MergedDictionaries.Add(resDict);
            }
        }

        //窗口跳出全屏状态
        private void JumpOutFullScreen()
        {
            // This handle identifies the app's own window when compared with the foreground window
            // below.
            IntPtr thisWnd = new WindowInteropHelper(ScreenSnipper.MainWindow.Global_MainWindow).Handle;
            var desktopWindow = ScreenSnipper.Common.Win32.GetDesktopWindow();
            foreWnd = Common.Win32.GetForegroundWindow();

            // Nothing is hidden when the foreground is the desktop window itself.
            if (foreWnd == desktopWindow)
            {
                return;
            }

            var foreClassName = ScreenSnipper.Common.Win32.GetClassName(foreWnd);
            var deskClassName = ScreenSnipper.Common.Win32.GetClassName(desktopWindow);

            LogerHelper.Debug("desk classname=" + deskClassName);
            LogerHelper.Debug("foreWnd classname=" + foreClassName);

            //桌面
            if (foreClassName == "Progman" || foreClassName == "SysListView32")
            {
                // Windows of class Progman or SysListView32 are left as they are, and so is a zero
                // handle.
                return;
            }

            if (thisWnd != foreWnd)
            {
                if (foreWnd == IntPtr.Zero)
                {
                    LogerHelper.Debug("foreWnd == IntPtr.Zero");
                    return;
                }

                // Hides any other nonzero foreground window; it is not shown again here, and its
                // handle stays in foreWnd.
                int ret = Common.Win32.ShowWindow(foreWnd, (int)Common.Win32.ShowWindowCommand.SW_HIDE);
                LogerHelper.Debug("ShowWindow SW_HIDE ret=" + ret.ToString());
            }
            else
            {
                // If this app already holds the foreground, nothing is hidden and foreWnd is
                // cleared.
                foreWnd = IntPtr.Zero;
                LogerHelper.Debug("foreWnd=thisWnd");
            }
        }

        //判断是否管理员权限
        private bool IsAdministrator()
        {
            // Returns true when the current Windows identity is in the built-in Administrators
            // role.
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
