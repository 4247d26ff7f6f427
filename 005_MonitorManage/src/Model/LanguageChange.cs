/*
 * Picks the UI language and text direction from the current user's Windows locale.
 * GetCurrentLanguage reads LocaleName from the registry. ChangeLanguage maps that name to a
 * Language/<name>.xaml resource dictionary, falling back to root when the name is not in the
 * supported list, and makes that dictionary the application's only merged dictionary. The
 * SetLayoutFromLanguage overloads use the same locale to set right-to-left flow on a Page or
 * Window.
 */
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace MonitorManage.Model
{
    public class LanguageChange
    {

        public static void ChangeLanguage(Application app)
        {
            string lang = GetCurrentLanguage();
            // An empty locale name, returned when the registry key is missing, is not listed
            // either, so it also falls back to root.
            if (!HasLanguageFile(lang))
            {
                lang = "root";
            }

            // Any exception, such as a missing dictionary file, is swallowed; because loading
            // happens before Clear, a failed load leaves the current strings in place.
            try
            {
                var dictionary = Application.LoadComponent(new Uri(@"Language/" + lang + @".xaml", UriKind.Relative)) as ResourceDictionary;

                if (dictionary != null)
                {
                    // Clearing drops every merged dictionary in the application resources, not
                    // only a previous language; controls that use resource references, such as
                    // UserOnOff's label, then pick up the new strings.
                    if (app.Resources.MergedDictionaries.Count > 0)
                    {
                        app.Resources.MergedDictionaries.Clear();
                    }

                    app.Resources.MergedDictionaries.Add(dictionary);
                }
            }
            catch
            {
            }
        }

        public static void SetLayoutFromLanguage(Page win)
        {
            string lang = GetCurrentLanguage();
            // This is a substring match anywhere in the name, so ar-SA or he-IL gives
            // right-to-left. Of such names only ar-SA has a dictionary, so the others get
            // right-to-left layout with root strings.
            if (lang.IndexOf("ar-") != -1 || lang.IndexOf("fa-") != -1 || lang.IndexOf("he-") != -1 || lang.IndexOf("iw-") != -1 || lang.IndexOf("ur-") != -1)
            {
                win.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                win.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        public static void SetLayoutFromLanguage(Window win)
        {
            string lang = GetCurrentLanguage();
            if (lang.IndexOf("ar-") != -1 || lang.IndexOf("fa-") != -1 || lang.IndexOf("he-") != -1 || lang.IndexOf("iw-") != -1 || lang.IndexOf("ur-") != -1)
            {
                win.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                win.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        // 获取当前系统语言
        public static string GetCurrentLanguage()
        {
            string str = "";

            RegistryKey rkey = Registry.CurrentUser;
            RegistryKey rk = rkey.OpenSubKey(@"Control Panel\International", true);

            if (rk != null)
            {
                str = rk.GetValue("LocaleName").ToString();
                rk.Close();
            }

            // Any name ending in BY or by becomes ru-RU, for example be-BY; the length check keeps
            // Substring from failing on names shorter than two characters, including the empty
            // string.
            if (str.Length >= 2 && ((str.Substring(str.Length - 2, 2) == "BY") || (str.Substring(str.Length - 2, 2) == "by")))
            {
                str = "ru-RU";
            }
            rkey.Close();

            return str;
        }


        /// <summary>
        /// Whitelist of locale names that have a dictionary under Language. The match is exact and
        /// case-sensitive, so en-AU returns false.
        /// </summary>
        private static bool HasLanguageFile(string language)
        {
            switch (language)
            {
                case "zh-CN":
                    return true;
                case "de-DE":
                    return true;
                case "ru-RU":
                    return true;
                case "fr-FR":
                    return true;
                case "da-DK":
                    return true;
                case "el-GR":
                    return true;
                case "it-IT":
                    return true;
                case "es-ES":
                    return true;
                case "fr-CA":
                    return true;
                case "fi-FI":
                    return true;
                case "nb-NO":
                    return true;
                case "nl-NL":
                    return true;
                case "en-GB":
                    return true;
                case "en-US":
                    return true;
                case "pt-PT":
                    return true;
                case "cs-CZ":
                    return true;
                case "sv-SE":
                    return true;
                case "pl-PL":
                    return true;
                case "th-TH":
                    return true;
                case "ja-JP":
                    return true;
                case "ko-KR":
                    return true;
                case "tr-TR":
                    return true;
                case "ar-SA":
                    return true;
                case "zz-ZX":
                    return true;
                case "es-MX":
                    return true;
            }
            return false;
        }

    }
}
