/*
 * Loads display-color settings from an INI file into static fields that the rest of the app reads,
 * opens and closes a native color object around the app's lifetime, and handles a second running
 * copy. OnStartup runs first. It looks for another process with the same name that started no
 * later than this one. If a window with the localized tray title also exists, it shuts down and
 * brings that process forward. Otherwise it kills that process and goes on to the base startup and
 * language setup. Read and Write fall back to a fixed system INI path when the configured file
 * does not exist.
 */
using DorviTec;
using MonitorManage.Model;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace MonitorManage
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 开启色彩对象
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnterColorObject();

        /// <summary>
        /// 关闭色彩对象
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ExitColorObject();
        /// <summary>
        /// 写Ini文件权限读取
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Ini文件读取权限读取
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <param name="retVal"></param>
        /// <param name="size"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key,
           string def, StringBuilder retVal, int size, string filePath);
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// These defaults stay in use when the CIRCLE section is missing or unparsable. Keys parsed
        /// before a failing key still overwrite them, so a failure can leave them half-updated.
        /// </summary>
        public static float CircleAngle = 0;
        public static float CircleRadiusScale = 0;
        public static float CircleR = 1f;
        public static float CircleG = 1f;
        public static float CircleB = 1f;

        /// <summary>
        /// Not assigned anywhere in this file, so these initial values are what other code reads.
        /// </summary>
        public static float AlphaR_Intel = 0.93f;
        public static float AlphaG_Intel = 0.92f;
        public static float AlphaB_Intel = 0.88f;
        public static float AlphaC_Intel = 0.92f;
        public static float AlphaM_Intel = 0.93f;
        public static float AlphaY_Intel = 0.9f;

        public static float AlphaR_AMD = 0.95f;
        public static float AlphaG_AMD = 0.94f;
        public static float AlphaB_AMD = 0.82f;
        public static float AlphaC_AMD = 0.93f;
        public static float AlphaM_AMD = 0.94f;
        public static float AlphaY_AMD = 0.9f;

        /// <summary>
        /// Also never assigned in this file.
        /// </summary>
        public static float WAngle = 2.6168f;
        public static float WRadiusScale = 0.6653f;
        public static float CAngle = 5.7584f;
        public static float CRadiusScale = 0.6653f;

        /// <summary>
        /// Set only from the INI in Application_Startup. Each keeps 0 if an earlier key in that
        /// block fails to parse.
        /// </summary>
        public static int IsDefault { get; set; }
        public static int CurrentTemperature { get; set; }
        public static int CurrentTemperatureSlider { get; set; }

        public static int CurrentTemperatureDefault { get; set; }
        public static int CurrentTemperatureSliderDefault { get; set; }

        public static int IsEnableEyeProtect { get; set; }
        public static int EyeProtectValue { get; set; }
        public static int IsEnableEyeProtectDefault { get; set; }
        public static int EyeProtectDefaultValue { get; set; }

        /// <summary>
        /// Kept at 1/0/0 unless the CIRCLE block parses as far as these keys.
        /// </summary>
        public static int IsIntelDefault = 1;
        public static int IsIntelWarm = 0;
        public static int IsIntelCold = 0;

        public static bool IsCircleLoaded { get; set; }

        /// <summary>
        /// These initial values survive whenever any earlier key in the first block fails, because
        /// that block stops at the first exception.
        /// </summary>
        public static int currentBlueProtect = 820;
        public static int currentBlueProtectSlider = 185;
        /// <summary>
        /// icc文件存放路径
        /// </summary>
        public static string ICCFilePath
        {
            get
            {
                // Example: StartUri "D:\App" and icc "ICC" give "D:\App\ICC\". The trailing
                // separator lets callers append a file name directly.
                return ConfigurationManager.AppSettings["StartUri"] + "\\" + ConfigurationManager.AppSettings["icc"] + "\\";
            }
        }
        /// <summary>
        /// ini文件存放路径
        /// </summary>
        public static string INIFilePath
        {
            get
            {
                // Built from StartCommUri rather than StartUri, and has no trailing separator
                // because it names the file itself.
                return ConfigurationManager.AppSettings["StartCommUri"] + "\\" + ConfigurationManager.AppSettings["SetColor"];
            }
        }
        /// <summary>
        /// 配置文件存放路径
        /// </summary>
        public static string ConfigFilePath
        {
            get
            {
                return ConfigurationManager.AppSettings["StartUri"] + "\\" + ConfigurationManager.AppSettings["Config"];
            }
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Called before the color object is opened and before any INI read.
            CPPDLL.RegisterCrashHandler(true, true, CPPDLL.MINI_DUMP_TYPE.MiniDumpWithDataSegs);
            EnterColorObject();
            try
            {
                // Read returns an empty string when the key or file is missing, and int.Parse then
                // throws. For example, if CurrentTemperature is absent, IsDefault is still set,
                // but it and every later field in this block keep their previous values.
                IsDefault = int.Parse(Read("DEFAULT", "IsDefault", "", INIFilePath));
                CurrentTemperature = int.Parse(Read("TEMPERATURE", "CurrentTemperature", "", INIFilePath));
                CurrentTemperatureSlider = int.Parse(Read("TEMPERATURE", "CurrentTemperatureSlider", "", INIFilePath));
                CurrentTemperatureDefault = int.Parse(Read("TEMPERATURE", "CurrentTemperatureDefault", "", INIFilePath));
                CurrentTemperatureSliderDefault = int.Parse(Read("TEMPERATURE", "CurrentTemperatureSliderDefault", "", INIFilePath));

                IsEnableEyeProtect = int.Parse(Read("EYEPROTECT", "IsEnableEyeProtect", "", INIFilePath));
                EyeProtectValue = int.Parse(Read("EYEPROTECT", "EyeProtectValue", "", INIFilePath));
                IsEnableEyeProtectDefault = int.Parse(Read("EYEPROTECT", "IsEnableEyeProtectDefault", "", INIFilePath));
                EyeProtectDefaultValue = int.Parse(Read("EYEPROTECT", "EyeProtectDefaultValue", "", INIFilePath));

                currentBlueProtect = int.Parse(Read("BLUEPROTECT", "CurrentBlueProtect", "", INIFilePath));
                currentBlueProtectSlider = int.Parse(Read("BLUEPROTECT", "CurrentBlueProtectSlider", "", INIFilePath));
            }
            catch (Exception)
            {
            }
            try
            {
                // float.Parse uses the current culture's decimal separator, so the stored text
                // must match it.
                CircleAngle = float.Parse(Read("CIRCLE", "Angle", "", INIFilePath));
                CircleRadiusScale = float.Parse(Read("CIRCLE", "RadiusScale", "", INIFilePath));
                CircleR = float.Parse(Read("CIRCLE", "R", "", INIFilePath));
                CircleG = float.Parse(Read("CIRCLE", "G", "", INIFilePath));
                CircleB = float.Parse(Read("CIRCLE", "B", "", INIFilePath));
                IsIntelDefault = int.Parse(Read("CIRCLE", "IsIntelDefault", "", INIFilePath));
                IsIntelWarm = int.Parse(Read("CIRCLE", "IsIntelWarm", "", INIFilePath));
                IsIntelCold = int.Parse(Read("CIRCLE", "IsIntelCold", "", INIFilePath));
                // Reached only when all eight CIRCLE keys parse. Any failure lands in the catch
                // and leaves this false.
                IsCircleLoaded = true;

            }
            catch (Exception)
            {
                IsCircleLoaded = false;
            }

            // The color object is closed and reopened after the settings load, so it is open when
            // startup ends. Application_Exit makes the matching close.
            ExitColorObject();
            EnterColorObject();
        }


        private void Application_Exit(object sender, ExitEventArgs e)
        {
            ExitColorObject();
        }
        /// <summary>
        /// 读Ini文件
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="iniFilePath"></param>
        /// <returns></returns>
        public static string Read(string Section, string Key, string defaultValue, string iniFilePath)
        {
            // Tries the configured file first, then the fixed system file. If neither exists, it
            // returns an empty string, not defaultValue.
            if (File.Exists(iniFilePath))
            {
                StringBuilder strValue = new StringBuilder(1024);
                // Values longer than the 1024-character buffer come back truncated. defaultValue is
                // returned when the key is absent.
                GetPrivateProfileString(Section, Key, defaultValue, strValue, 1024, iniFilePath);
                // The result is cut off at the 1024-character buffer.
                return strValue.ToString();
            }
            else
            {
                // Fixed fallback location shared with Write, so reads and writes reach the same
                // file when the configured one is absent.
                string sysFile = @"C:\Program Files\ExampleVendor\HwLcdEnhancement\SetColor.ini";
                if (File.Exists(sysFile))
                {
                    StringBuilder strValue = new StringBuilder(1024);
                    GetPrivateProfileString(Section, Key, defaultValue, strValue, 1024, sysFile);
                    return strValue.ToString();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// 写入ini文件
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool Write(string Section, string Key, string Value, string iniFilePath)
        {
            // Writes only into a file that already exists and never creates one. It returns false
            // when neither file exists or the API reports 0.
            if (File.Exists(iniFilePath))
            {
                int result = WritePrivateProfileString(Section, Key, Value, iniFilePath);

                if (result == 0)
                {
                    return false;
                }
                return true;
            }
            else
            {
                string sysFile = @"C:\Program Files\ExampleVendor\HwLcdEnhancement\SetColor.ini";
                if (File.Exists(sysFile))
                {
                    int result = WritePrivateProfileString(Section, Key, Value, sysFile);
                    if (result == 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // The chosen process is a same-named one whose start time is at or before this
                // process's. For example, one started five seconds earlier gives a negative
                // difference and is picked.
                Process instance = null;
                Process currentProcess = Process.GetCurrentProcess();
                foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
                {
                    // Reading StartTime can throw for processes this one cannot query. The
                    // per-process catch skips such a process and keeps scanning.
                    try
                    {
                        // Ignore the current process
                        if (process.Id != currentProcess.Id)
                        {
                            if ((process.StartTime - currentProcess.StartTime).TotalMilliseconds <= 0)
                            {
                                instance = process;
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                //存活进程的窗口和托盘窗口标题一致退出
                bool isInstance = false;
                // The title comes from Language.xml for the current language. An empty title
                // matches no window, so isInstance stays false.
                string windowTitle = this.GetCurrentWindowTitle();
                // Scans the enumerated windows for an exact title match with the tray window
                // title.
                Util.TaskBar.Windows wins = new Util.TaskBar.Windows();
                foreach (Util.TaskBar.Window win in wins)
                {
                    if (!string.IsNullOrEmpty(windowTitle) && windowTitle.Equals(win.Title))
                    {
                        isInstance = true;
                        break;
                    }
                }
                try
                {
                    // Both an older process and its titled window must exist. Returning here skips
                    // base.OnStartup and the language change, so this copy does no further startup
                    // work.
                    if (isInstance && instance != null)
                    {
                        Application.Current.Shutdown();
                        ShowWindowAsync(instance.MainWindowHandle, 9);
                        SetForegroundWindow(instance.MainWindowHandle);
                        return;
                    }
                    else if(instance != null)
                    {
                        // An older process without a matching window is terminated, and this copy
                        // carries on.
                        instance.Kill();
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }

            // Reached after the duplicate check, and also when that check throws, since the outer
            // catch swallows errors. Base startup raises the Startup event.
            base.OnStartup(e);

            // Runs after base startup on every path that does not return early.
            LanguageChange.ChangeLanguage(this);
        }

        /// <summary>
        /// 获取当前窗口标题即托盘窗口标题
        /// </summary>
        /// <returns></returns>
        internal string GetCurrentWindowTitle()
        {
            // Expects each child of "root" to hold a language id as its first child and a title as
            // its last child. For example, if the current language equals a node's first-child
            // text, that node's last-child text is returned. No match returns an empty string.
            string path = ConfigurationManager.AppSettings["StartUri"] + "\\" + "Language.xml";
            //路径错误
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            //标题
            string currentLanguage = LanguageChange.GetCurrentLanguage();
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            //加载XML文件 
            xml.Load(path);
            foreach (System.Xml.XmlNode node in xml.SelectSingleNode("root").ChildNodes)
            {
                //选择语言标识节点
                if (currentLanguage.Equals(node.FirstChild.InnerText))
                {
                    return node.LastChild.InnerText;
                }
            }
            return string.Empty;
        }
    }
}
