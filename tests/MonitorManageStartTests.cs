using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class MonitorManageStartTests
    {
        // Runs a copy of the program whose config points StartUri and StartCommUri at a fresh folder,
        // holding SetColor.ini when a slider value is given; returns the colour driver stand-in's log.
        static string Run(string panel, string slider, string eyeProtect = "0")
        {
            var dir = Mono.TempDir();
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var f in new[] { "MonitorManageStart.exe", "Util.dll" })
                File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
            File.WriteAllText(Path.Combine(dir, "MonitorManageStart.exe.config"), "<configuration><appSettings><add key=\"StartUri\" value=\""
                + dir + "\" /><add key=\"StartCommUri\" value=\"" + dir + "\" /></appSettings></configuration>");
            if (slider != null)
                File.WriteAllText(Path.Combine(dir, "SetColor.ini"),
                    "[TEMPERATURE]\r\nCurrentTemperatureSlider=" + slider + "\r\n[EYEPROTECT]\r\nIsEnableEyeProtect=" + eyeProtect + "\r\n");
            var log = Path.Combine(dir, "driver.log");
            Assert.Equal(0, Mono.Run(Path.Combine(dir, "MonitorManageStart.exe"), "", dir, new Dictionary<string, string>
            {
                ["LD_LIBRARY_PATH"] = Path.GetFullPath(Path.Combine(bin, "../../../../stubs/native/build")),
                ["SETCOLORDLL_LOG"] = log,
                ["SETCOLORDLL_PANEL"] = panel,
            }));
            return File.ReadAllText(log).Replace('\n', ' ').Trim();
        }

        [Theory]
        [InlineData("0", 0)]
        [InlineData("1", 255)]
        public void ReappliesTheSavedTemperatureOnAThirdPartyMonitor(string eyeProtect, int blue)
        {
            Assert.Equal($"StopLogger() EnterColorObject() GetPanelVendor() SetTemperature(185,{blue}) SetColor_Adjust(185,{blue}) ExitColorObject()",
                Run("2", "100", eyeProtect));
        }

        [Theory]
        [InlineData("0", "100", "StopLogger() EnterColorObject() GetPanelVendor() ExitColorObject()")]
        [InlineData("2", null, "StopLogger() EnterColorObject() ExitColorObject()")]
        [InlineData("2", "warm", "StopLogger() EnterColorObject() GetPanelVendor() ExitColorObject()")]
        public void ExitsTheColourObjectWithoutSettingAColour(string panel, string slider, string expected)
        {
            Assert.Equal(expected, Run(panel, slider));
        }
    }
}
