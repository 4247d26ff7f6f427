using System.Windows;

namespace MessageCenterUI
{
    public partial class App : Application
    {
        /// <summary>
        /// Culture name of the loaded language ("en-US" form); set by UICommonTools.SetLanguage.
        /// </summary>
        public static string currentLang = "en-US";
        /// <summary>
        /// True when the device reports power in watts (battery chart); false for CPU usage (%).
        /// </summary>
        public static bool is_support_power = false;
    }
}
