using System.Runtime.InteropServices;

namespace Util.Tools
{
    /// <summary>
    /// The kind of panel, which decides the colour path: the Intel colour wheel, or the
    /// temperature slider that the logon helper re-applies.
    /// </summary>
    public enum DISPLAY_TYPE
    {
        Intel = 0,
        AMD = 1,
        EVRITRA_ThirdMonitor = 2,
    }

    public static class DisplayQuery
    {
        [DllImport("SetColorDll.dll", EntryPoint = "GetPanelVendor", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetPanelVendor();

        /// <summary>Asks the colour driver which panel this is.</summary>
        public static DISPLAY_TYPE GetDisplayType()
        {
            return (DISPLAY_TYPE)GetPanelVendor();
        }
    }
}
