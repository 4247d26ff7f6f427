using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ScreenSnipper.Common
{
    public static class Util
    {
        //首次使用标志（注册表 DWORD，缺省为首次）
        public const string FirstTriFinger = "FirstTriFinger";
        public const string FirstMouseSnipperTouch = "FirstMouseSnipperTouch";
        public const string FirstMouseSnipperUnTouch = "FirstMouseSnipperUnTouch";
        private const string FlagKey = @"Software\ScreenSnipper";
        private const int SM_MAXIMUMTOUCHES = 95;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Loads the native logger (LogHelper.dll beside the program) that LogerHelper calls.
        /// </summary>
        public static void InitCppLogger()
        {
            // The handle is not kept, so the DLL stays loaded for the life of the process.
            LoadLibrary(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogHelper.dll"));
        }

        /// <summary>
        /// The user's locale name, e.g. "zh-CN", from the registry, else the UI culture, else
        /// "en-US".
        /// </summary>
        public static string GetCurrentLanguage()
        {
            string language = null;
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Control Panel\International"))
            {
                // rk is null when the key is missing, and "as string" gives null for a value that
                // is not a string. Both fall through to the UI culture.
                language = rk?.GetValue("LocaleName") as string;
            }
            if (String.IsNullOrEmpty(language))
                language = CultureInfo.CurrentUICulture.Name;
            // This catches a name shorter than two characters, such as the invariant culture's.
            if (language.Length < 2)
                language = "en-US";
            return language;
        }

        public static bool IsFirstTriFinger()
        {
            return IsFirst(FirstTriFinger);
        }

        public static bool IsFirstMouseSnipperTouch()
        {
            return IsFirst(FirstMouseSnipperTouch);
        }

        public static bool IsFirstMouseSnipperUnTouch()
        {
            return IsFirst(FirstMouseSnipperUnTouch);
        }

        //提示关闭后清除首次标志
        public static void ClearFirstFlag(string flag)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(FlagKey))
            {
                // CreateSubKey also creates the key if it is absent. Once 0 is stored, IsFirst
                // returns false for this flag from then on.
                rk.SetValue(flag, 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Reads the flag as a registry DWORD. "First" holds unless a DWORD 0 is stored, whether
        /// the value is missing, has another type or is nonzero.
        /// </summary>
        private static bool IsFirst(string flag)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(FlagKey))
            {
                // rk is null when the key does not exist yet, which counts as first.
                return !(rk?.GetValue(flag) is int value) || value != 0;
            }
        }

        public static bool SupportTouchDevice()
        {
            // A value greater than 0 means the system reports a touch digitizer that can take at
            // least one contact.
            return Win32.GetSystemMetrics(SM_MAXIMUMTOUCHES) > 0;
        }

        //Windows 11 的内部版本号从 22000 开始
        public static bool IsWindows11System()
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                int build;
                // The build number is stored as a string. A missing key or value, or text that
                // does not parse, gives false.
                return int.TryParse(rk?.GetValue("CurrentBuildNumber") as string, out build) && build >= 22000;
            }
        }

        /// <summary>
        /// Saves the part of the screenshot inside the polygon of the first count points (screenshot
        /// pixels) to the path. False when the polygon has no area or the save fails.
        /// </summary>
        public static bool CalcAndSavePicture(int[] xs, int[] ys, int count, string path)
        {
            try
            {
                // These sentinels are replaced by the first point. With count 0 the loop does not
                // run and the check below rejects the input.
                int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
                // xs and ys must hold at least count items. A shorter array throws, and the catch
                // below turns that into false.
                for (int i = 0; i < count; i++)
                {
                    left = Math.Min(left, xs[i]);
                    top = Math.Min(top, ys[i]);
                    right = Math.Max(right, xs[i]);
                    bottom = Math.Max(bottom, ys[i]);
                }
                // At least three points are needed, and the box must have width and height: all
                // points on one row or column give false.
                if (count < 3 || right <= left || bottom <= top)
                    return false;
                System.Drawing.Point[] polygon = new System.Drawing.Point[count];
                for (int i = 0; i < count; i++)
                {
                    // Points are shifted so the box's top-left becomes the origin. For example
                    // (100,50), (300,50), (200,250) give the box 100,50 200x200 and the polygon
                    // (0,0), (200,0), (100,200).
                    polygon[i] = new System.Drawing.Point(xs[i] - left, ys[i] - top);
                }
                BitmapCreator.SavePolygon(polygon, new Rectangle(left, top, right - left, bottom - top), path);
                return true;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("CalcAndSavePicture fail,error:" + ex.Message);
                return false;
            }
        }
    }
}
