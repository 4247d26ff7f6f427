/*
 * Applies saved display color settings at startup through the native SetColorDll.dll library, and
 * records the user's locale in a text file. Main stops the native logger first. It then runs the
 * language step and the color step, each inside its own empty catch, so a failure in one never
 * blocks the other and never reaches the caller. The color step opens a native color session and
 * reads slider and eye-protection values from an INI file through the kernel32 profile functions.
 * It converts the slider position, applies it, and closes the session on every path once the
 * session is open.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;
using Util.Tools;

namespace MonitorManageStart
{
    class Program
    {

        /// <summary>
        /// Win32 INI profile functions, reached only through Read and Write below.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(
            string section,
            string key,
            string val,
            string filePath);

        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(
            string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath);

        /// <summary>
        /// Native color functions. Enter/ExitColorObject bracket the SetTemperature and
        /// SetColor_Adjust calls made in SetColorDll.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnterColorObject();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ExitColorObject();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetDeviceID();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetSharping(int iSharpness);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColor_Adjust(uint uColorTemp, uint uColorBlue);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTemperature(uint uColorTemp, uint uColorBlue);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColor_Enhance(bool bEnhance);

        [DllImport("SetColorDll.dll", EntryPoint = "GetPanelVendor", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPanelVendorProc();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int InstallProfile(char* cCimFilePath);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTemperatureForIntel(float r, float g, float b, uint uColorBlue, double dProtect);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopLogger();

        static void Main(string[] args)
        {
            // Runs before either step and outside both try blocks, so an exception here ends Main
            // before any setting is applied.
            StopLogger();
            SetMouseRightMenuName smrm = new SetMouseRightMenuName();
            try
            {
                smrm.ModifyMouseRightMenuName();
            }
            catch (Exception)
            {
            }
            // Separate try so an exception from the language step cannot skip applying the color
            // settings.
            try
            {
                SetColorDll();
            }
            catch (Exception)
            {
            }
        }

        private static readonly int circle_radius = 80;

        /// <summary>
        /// Casts to uint before the integer division, so the difference stays non-negative only for
        /// values up to 366. Worked examples: value 0 gives 93330/366 = 255, and value 100 gives
        /// 67830/366 = 185 after truncation.
        /// </summary>
        private static uint ChangePositionToColorTemp(int value)
        {
            return (uint)(93330 - 255 * value) / 366;
        }

        private static void SetColorDll()
        {
            // 添加设置色温的代码
            EnterColorObject();
            try
            {
                // The directory comes from the StartCommUri app setting.
                string configfilePath = ConfigurationManager.AppSettings["StartCommUri"] + @"\SetColor.ini";
                if (!File.Exists(configfilePath))
                {
                    // Closes the session opened above before leaving early, keeping Enter and Exit
                    // paired.
                    ExitColorObject();
                    return;
                }
                DISPLAY_TYPE panelType = DisplayQuery.GetDisplayType();
                // Only this panel type gets the stored values. Any other type leaves the display
                // untouched, but the session is still closed.
                if (panelType == DISPLAY_TYPE.EVRITRA_ThirdMonitor)
                {
                    string tempPosition = Read("TEMPERATURE", "CurrentTemperatureSlider", "", configfilePath);
                    string isEyeProtect = Read("EYEPROTECT", "IsEnableEyeProtect", "", configfilePath);
                    // A missing key makes Read return the empty default, and int.Parse then throws
                    // FormatException. The catch below swallows it, and ExitColorObject at the end
                    // still runs.
                    if (int.Parse(isEyeProtect) == 0)
                    {
                        // Both native calls get the same converted temperature. The second
                        // argument is 0 when eye protection is off and 255 for any other parsed
                        // value.
                        SetTemperature(ChangePositionToColorTemp(int.Parse(tempPosition)), 0);
                        SetColor_Adjust(ChangePositionToColorTemp(int.Parse(tempPosition)), 0);
                    }
                    else
                    {
                        SetTemperature(ChangePositionToColorTemp(int.Parse(tempPosition)), 255);
                        SetColor_Adjust(ChangePositionToColorTemp(int.Parse(tempPosition)), 255);
                    }
                }


            }
            catch (Exception)
            {
            }

            // Sits after the catch so the session closes whether the settings were applied or an
            // exception was swallowed.
            ExitColorObject();
        }

        /// <summary>
        /// 读INI文件
        /// </summary>
        /// <param name="Section">项目名称(如 [TypeName] )</param>
        /// <param name="Key">键</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="iniFilePath">文件路径</param>
        /// <returns>读取的值</returns>
        public static string Read(string Section, string Key, string defaultValue, string iniFilePath)
        {
            if (File.Exists(iniFilePath))
            {
                StringBuilder temp = new StringBuilder(1024);
                // The 1024-character buffer caps the returned value. When the key is absent,
                // defaultValue is copied into the buffer instead.
                GetPrivateProfileString(Section, Key, defaultValue, temp, 1024, iniFilePath);
                return temp.ToString();
            }
            else
            {
                // Fallback used only when the given path does not exist. If neither file exists,
                // the result is an empty string, not defaultValue.
                string secondPath = @"C:\Program Files\Galvorio\HwLcdEnhancement\SetColor.ini";
                if (File.Exists(secondPath))
                {
                    StringBuilder temp = new StringBuilder(1024);
                    GetPrivateProfileString(Section, Key, defaultValue, temp, 1024, secondPath);
                    return temp.ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// 写INI文件
        /// </summary>
        /// <param name="Section">项目名称(如 [TypeName] )</param>
        /// <param name="Key">键</param>
        /// <param name="Value">值</param>
        /// <param name="iniFilePath">文件路径</param>
        /// <returns>true 表示成功，false 表示失败</returns>
        public static bool Write(string Section, string Key, string Value, string iniFilePath)
        {
            int result;
            // Both branches write only to a file that already exists, so this method never creates
            // a new INI file. It returns false when neither path exists.
            if (File.Exists(iniFilePath))
            {
                result = WritePrivateProfileString(Section, Key, Value, iniFilePath);
                // WritePrivateProfileString returns zero on failure and nonzero on success.
                if (result == 0)
                {
                    return false;
                }
                return true;
            }
            else
            {
                string secondPath = @"C:\Program Files\Galvorio\HwLcdEnhancement\SetColor.ini";
                if (File.Exists(secondPath))
                {
                    result = WritePrivateProfileString(Section, Key, Value, secondPath);
                    if (result == 0)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 设置菜单菜单
        /// </summary>
        public class SetMouseRightMenuName
        {
            /// <summary>
            /// 修改菜单选项
            /// </summary>
            public void ModifyMouseRightMenuName()
            {
                // 获取语言配置确定菜单显示的基准
                string configPath = ConfigurationManager.AppSettings["StartUri"] + @"\Language.xml";
                // The directory comes from the StartUri app setting. The XML file is only checked
                // for existence, never read.
                if (!File.Exists(configPath))
                {
                    return;
                }
                // The returned locale is discarded. The useful effect of this call is the
                // language.txt file it writes.
                GetCurrentLanguage();
            }

            /// <summary>
            /// 获取当前系统语言
            /// </summary>
            /// <returns></returns>
            private string GetCurrentLanguage()
            {
                string langValue = "";

                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();

                // The SID of the process identity is used to find that user's hive under
                // HKEY_USERS. If the hive is not loaded, the lookup returns null and the else
                // branch is taken.
                string userSid = currentUser.User.ToString();

                RegistryKey mUser = Registry.Users;

                // Opened writable, so the caller needs write access to the key.
                // Registry.OpenSubKey throws when access is denied, and the exception ends up in
                // Main's catch.
                RegistryKey mUserRegLang = mUser.OpenSubKey(userSid + @"\Control Panel\International", true);
                string sLangPath = "C:\\ProgramData\\Comms\\HwLcdEnhancement\\language.txt";
                if (mUserRegLang != null)
                {
                    // This line is outside the try, so a missing LocaleName value makes ToString
                    // throw and ends the method.
                    langValue = mUserRegLang.GetValue("LocaleName").ToString();
                    mUserRegLang.Close();
                    try
                    {
                        // Overwrites any previous content. Failures such as a missing directory
                        // are ignored.
                        File.WriteAllText(sLangPath, langValue);
                    }
                    catch (Exception)
                    { }
                }
                else
                {
                    RegistryKey mCurrentUser = Registry.CurrentUser;

                    RegistryKey mCurrentUserRegLang = mCurrentUser.OpenSubKey(@"Control Panel\International", true);

                    try
                    {
                        // Falls back to the current user's own key; "en-US" only when it is missing.
                        if (mCurrentUserRegLang != null)
                            File.WriteAllText(sLangPath, mCurrentUserRegLang.GetValue("LocaleName").ToString());
                        else
                            File.WriteAllText(sLangPath, "en-US");
                    }
                    catch (Exception)
                    { }
                }
                // Closes only the HKEY_USERS handle. Both branches already handled their own
                // subkeys.
                mUser.Close();
                // Empty when the fallback branch ran, even though that branch still wrote a locale
                // to the file.
                return langValue;
            }

            /// <summary>
            /// 判断是否已经添加菜单
            /// </summary>
            /// <returns></returns>
            private bool IsRegeditItemExist()
            {
                // Starts false and is set only on a match, so a missing Shell key also yields
                // false.
                bool bExist = false;

                RegistryKey software = Registry.ClassesRoot;
                RegistryKey key = software.OpenSubKey("DesktopBackground\\Shell");
                if (key != null)
                {
                    string[] allItemNames = key.GetSubKeyNames();
                    foreach (string itemName in allItemNames)
                    {
                        // Exact, case-sensitive comparison against each subkey name. The loop
                        // keeps scanning after a match, which does not change the result.
                        if (itemName == "HwLcdEnhancement")
                        {
                            bExist = true;
                        }
                    }
                    key.Close();
                }
                software.Close();

                return bExist;
            }


        }

    }
}
