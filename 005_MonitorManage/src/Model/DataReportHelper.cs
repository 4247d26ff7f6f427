/*
 * Sends usage reports through the native DataReportUpload export of SetColorDll.dll. Each method
 * pairs one fixed code string with a payload. Some methods serialize a small object filled from
 * App's static state with JsonHelper; the others send an empty string. DataReportOnStart gathers
 * the values that the narrower reports send separately, plus the display type.
 */
using System;
using System.Runtime.InteropServices;
using Util.Json;
using Util.Tools;
using Util.Trace;

namespace MonitorManage.Model
{
    public class DataReportHelper
    {
        /// <summary>
        /// Fixed codes, one per kind of report; each method passes exactly one of them as the first
        /// argument.
        /// </summary>
        private static readonly string codeOnStart = "626000003";
        private static readonly string codeEyeProtect = "626000004";
        private static readonly string codeReset = "626000005";
        private static readonly string codeSetting = "626000006";
        private static readonly string codeAMDValue = "626000007";
        private static readonly string codeIntelValue = "626000008";
        private static readonly string codeIntelDefault = "626000009";
        private static readonly string codeIntelCold = "626000010";
        private static readonly string codeIntelWarm = "626000011";

        /// <summary>
        /// Every method here ignores the int result of the native call.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataReportUpload(string code, string value);

        public static void DataReportOnStart()
        {
            OnStartJson jObj = new OnStartJson();
            DISPLAY_TYPE type = DisplayQuery.GetDisplayType();
            // The DISPLAY_TYPE enum is stored as its integer value.
            jObj.IntelOrAMD = (int)type;
            jObj.EyeProtect = App.IsEnableEyeProtect;
            jObj.AMDValue = App.CurrentTemperature.ToString();
            // The three circle channels are joined with a pipe, so R=255, G=128, B=0 becomes
            // 255|128|0; DataReportIntelValue builds the same string.
            jObj.IntelValue = App.CircleR.ToString() + "|" + App.CircleG.ToString() + "|" + App.CircleB.ToString();

            string json = JsonHelper.GetJson<OnStartJson>(jObj);
            DataReportUpload(codeOnStart, json);
            // Only this report also echoes its JSON to the console.
            Console.WriteLine(json);
        }

        public static void DataReportEyeProtect()
        {
            EyeProtectJson jObj = new EyeProtectJson();
            jObj.EyeProtect = App.IsEnableEyeProtect;
            string json = JsonHelper.GetJson<EyeProtectJson>(jObj);
            DataReportUpload(codeEyeProtect, json);
        }

        public static void DataReportReset()
        {
            // Reset, Setting and the three Intel preset reports carry only their code, with an
            // empty payload.
            DataReportUpload(codeReset, "");
        }

        public static void DataReportSetting()
        {
            DataReportUpload(codeSetting, "");
        }

        public static void DataReportAMDValue()
        {
            AMDValueJson jObj = new AMDValueJson();
            jObj.AMDValue = App.CurrentTemperature.ToString();
            string json = JsonHelper.GetJson<AMDValueJson>(jObj);
            DataReportUpload(codeAMDValue, json);
        }

        public static void DataReportIntelValue()
        {
            IntelValueJson jObj = new IntelValueJson();
            jObj.IntelValue = App.CircleR.ToString() + "|" + App.CircleG.ToString() + "|" + App.CircleB.ToString();
            string json = JsonHelper.GetJson<IntelValueJson>(jObj);
            DataReportUpload(codeIntelValue, json);
        }

        public static void DataReportIntelDefault()
        {
            DataReportUpload(codeIntelDefault, "");
        }

        public static void DataReportIntelWarm()
        {
            DataReportUpload(codeIntelWarm, "");
        }

        public static void DataReportIntelCold()
        {
            DataReportUpload(codeIntelCold, "");
        }
       
       
              
    }
}
