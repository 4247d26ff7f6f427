/*
 * Four data classes: a start-up payload that carries every value at once, and three payloads that
 * each carry a single setting. None of them has any logic.
 */
namespace Util.Trace
{
    // Usage-report payloads; each property name is the JSON key.
    public class OnStartJson
    {
        public int IntelOrAMD { get; set; }
        public int EyeProtect { get; set; }
        public string AMDValue { get; set; }
        public string IntelValue { get; set; }
    }

    public class EyeProtectJson
    {
        public int EyeProtect { get; set; }
    }

    public class AMDValueJson
    {
        public string AMDValue { get; set; }
    }

    public class IntelValueJson
    {
        public string IntelValue { get; set; }
    }
}
